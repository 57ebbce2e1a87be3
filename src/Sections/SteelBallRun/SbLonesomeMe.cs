/*
 * Implements a lasso block ability. When the owner blocks, it casts a line along the aim: the
 * nearest enemy on the line is caught (damaged, then reeled toward the owner); otherwise a far
 * enough wall makes the owner zip to it; otherwise the rope misses. Each outcome runs locally
 * through its static RPC method and is then sent to other clients. SbReel keeps pull entries per
 * target, and a PlayerVelocity.FixedUpdate prefix applies them only to locally controlled players.
 * SbRopeFx draws one rope per owner. SbHistory separately samples every player's position and
 * health so callers can look up a past state by time.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    public class SbLonesomeEffect : BlockTechnique
    {
        /// <summary>
        /// Time.time after which the next cast is allowed.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            // While any of these components exists, SbGuard.Live stays positive and the guard
            // patches are active.
            SbGuard.Live++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SbGuard.Live--;
            // Removes any rope still drawn for this player so it does not outlive the ability.
            SbRopeFx.EndFor(player);
        }

        internal void Rearm()
        {
            // Zero makes the next block cast at once, whatever cooldown was left.
            this.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Only the local owner casts, and only when alive, off cooldown, not time-frozen or
            // stunned, and not once the stand has evolved.
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player) || data.isStunned
                || StandRules.Evolved(player, "Oh! Lonesome Me"))
            {
                return;
            }

            Vector2 origin = transform.position;
            Vector2 aim = this.AimOwner();
            // Reach is kept between 4 and 40 units whatever the config says.
            float reach = Mathf.Clamp(SbSbrCfg.OlRange.Value, 4f, 40f);

            bool hitWall = Technique.CastTerrainHit(origin, aim, reach, out Vector2 wallPoint, out Vector2 wallNormal);
            // A wall shortens the line, so enemies behind it cannot be caught.
            float distance = hitWall ? Vector2.Distance(origin, wallPoint) : reach;
            Player foe = FirstOnLine(origin, aim, distance);

            // A hit or zip uses this cooldown, at least 0.5 seconds; a miss uses a fixed 1 second.
            float cd = Mathf.Max(0.5f, SbSbrCfg.OlCooldown.Value);
            StandSpirit.Play(player, "throw", 0.4f, aim);

            if (foe != null)
            {
                readyAt = Time.time + cd;
                Catch(foe, aim);
                return;
            }

            // A wall must be farther than 2.5 player radii to zip to it; with radius 1, a wall 2
            // units away counts as a miss.
            if (hitWall && distance > Players.Radius(player) * 2.5f)
            {
                readyAt = Time.time + cd;
                Zip(origin, wallPoint, aim);
                return;
            }

            readyAt = Time.time + 1f;
            // The miss point is the wall point, or the end of full reach when no wall was hit.
            Vector2 miss = origin + aim * distance;
            SbOlMiss(player.playerID, miss.x, miss.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbLonesomeEffect), nameof(SbOlMiss), new object[]
                {
                    player.playerID, miss.x, miss.y
                });
            }
        }

        /// <summary>
        /// Projects each enemy onto the aim line: t is the distance along it and offset is the
        /// sideways distance from the cross product, when dir is unit length. Enemies behind the
        /// caster or past reach plus their radius are skipped. The tolerance widens with distance,
        /// radius + 0.6 + 0.08t, so radius 1 at t = 10 allows 2.4. The smallest t wins.
        /// </summary>
        private Player FirstOnLine(Vector2 from, Vector2 dir, float reach)
        {
            Player best = null;
            float bestT = float.MaxValue;
            foreach (Player foe in SbSbrUtil.Enemies(player))
            {
                Vector2 to = (Vector2)foe.transform.position - from;
                float t = Vector2.Dot(to, dir);
                if (t < 0f || t > reach + Players.Radius(foe))
                {
                    continue;
                }

                float offset = Mathf.Abs(to.x * dir.y - to.y * dir.x);
                if (offset > Players.Radius(foe) + 0.6f + t * 0.08f)
                {
                    continue;
                }

                if (t < bestT)
                {
                    best = foe;
                    bestT = t;
                }
            }

            return best;
        }

        private void Catch(Player foe, Vector2 aim)
        {
            float damage = Mathf.Max(0f, SbSbrCfg.OlDamage.Value) * SbAim.DamageScale(player);
            // Blocking is read before the damage is sent, so a blocking foe still takes damage but
            // is not reeled.
            bool blocked = SbAim.Blocking(foe);
            SbNet.Damage(player, foe, damage, -aim, false);

            // A blocked catch sends 0 seconds. SbOlCatch then shows only a brief rope and starts
            // no reel.
            float seconds = blocked ? 0f : Mathf.Clamp(SbSbrCfg.OlReelSeconds.Value, 0f, 2f);
            float speed = Mathf.Clamp(SbSbrCfg.OlReelSpeed.Value, 2f, 40f);
            SbOlCatch(player.playerID, foe.playerID, seconds, speed);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbLonesomeEffect), nameof(SbOlCatch), new object[]
                {
                    player.playerID, foe.playerID, seconds, speed
                });
            }
            SbLog.Once("ol_catch", "Oh! Lonesome Me: lassoed player " + foe.playerID
                + " (" + damage.ToString("0") + " damage, reeled " + seconds.ToString("0.0")
                + "s" + (blocked ? ", blocked" : "") + ").");
        }

        private void Zip(Vector2 from, Vector2 wallPoint, Vector2 aim)
        {
            // Duration is distance over speed, stretched under slow motion (timescale kept between
            // 0.1 and 1) and clamped to 0.05–0.8 s. For example, 12 units at speed 30 and scale 1
            // gives 0.4 s, while 20 units at speed 20 gives 1.0 s, clamped to 0.8.
            float speed = Mathf.Clamp(SbSbrCfg.OlZipSpeed.Value, 8f, 60f);
            // Stop just short of the wall so the caster is not pinned inside the collider
            Vector2 to = wallPoint - aim * (Players.Radius(player) + 0.3f);

            float scale = Mathf.Clamp(TimeHandler.timeScale, 0.1f, 1f);
            float duration = Mathf.Clamp(Vector2.Distance(from, to) / (speed * scale), 0.05f, 0.8f);

            SbHold.Start(player, SbHold.Dash, duration, aim * speed);
            // Clients receive the wall point as the rope end, not the stop point the dash aims
            // for.
            SbOlZip(player.playerID, from.x, from.y, wallPoint.x, wallPoint.y, duration);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbLonesomeEffect), nameof(SbOlZip), new object[]
                {
                    player.playerID, from.x, from.y, wallPoint.x, wallPoint.y, duration
                });
            }
            SbLog.Once("ol_zip", "Oh! Lonesome Me: split along the rope and zipped "
                + Vector2.Distance(from, to).ToString("0.#") + " units.");
        }

        /// <summary>
        /// Runs on every client. The rope shows for at least 0.3 seconds. The reel entry is stored
        /// everywhere, but only the client controlling the foe moves it.
        /// </summary>
        [UnboundRPC]
        public static void SbOlCatch(int ownerID, int foeID, float seconds, float speed)
        {
            Player owner = Players.ById(ownerID);
            Player foe = Players.ById(foeID);
            if (owner == null || foe == null)
            {
                return;
            }

            SbRopeFx.Show(owner, foe, Vector2.zero, Mathf.Max(0.3f, seconds), SbRopeFx.Mode.Reel, Vector2.zero);
            if (seconds > 0f)
            {
                SbReel.Start(foe, owner, seconds, speed);
            }
            Sfx.Play("sb_lasso", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void SbOlZip(int ownerID, float fx, float fy, float tx, float ty, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }

            // The owner stays untouchable 0.1 seconds past the dash, and the rope lingers 0.15
            // seconds past it.
            SbSbrGuard.SetUntouchable(ownerID, seconds + 0.1f);
            SbRopeFx.Show(owner, null, new Vector2(tx, ty), seconds + 0.15f, SbRopeFx.Mode.Zip, new Vector2(fx, fy));
            StandSpirit.Play(owner, "zip", seconds + 0.15f, new Vector2(tx - fx, ty - fy));
            Sfx.Play("sb_lasso", 0.8f, 1.2f);
        }

        [UnboundRPC]
        public static void SbOlMiss(int ownerID, float x, float y)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null)
            {
                return;
            }

            SbRopeFx.Show(owner, null, new Vector2(x, y), 0.35f, SbRopeFx.Mode.Miss, Vector2.zero);
            Sfx.Play("sb_lasso", 0.6f, 0.9f);
        }
    }

    /// <summary>
    /// Holds one pull per target playerID; a later Start for the same target replaces the earlier
    /// one.
    /// </summary>
    internal static class SbReel
    {
        private sealed class Entry
        {
            public Player Puller;
            public float Until;
            public float Speed;
        }

        private static readonly Dictionary<int, Entry> ByTarget = new Dictionary<int, Entry>();

        /// <summary>
        /// Lets the velocity patch skip all work when no reel is active.
        /// </summary>
        internal static int Count { get { return ByTarget.Count; } }

        internal static void Start(Player target, Player puller, float seconds, float speed)
        {
            if (target == null || puller == null)
            {
                return;
            }

            ByTarget[target.playerID] = new Entry { Puller = puller, Until = Time.time + seconds, Speed = speed };
        }

        internal static void Clear()
        {
            ByTarget.Clear();
        }

        /// <summary>
        /// Returns true only when it overwrote the velocity. The entry is dropped on expiry, target
        /// death, or a missing or dead puller.
        /// </summary>
        internal static bool Tick(CharacterData data, ref Vector2 v)
        {
            Player target = data.player;
            Entry entry;
            if (target == null || !ByTarget.TryGetValue(target.playerID, out entry))
            {
                return false;
            }

            Player puller = entry.Puller;
            if (Time.time >= entry.Until || data.dead || puller == null || puller.data == null || puller.data.dead)
            {
                ByTarget.Remove(target.playerID);
                return false;
            }

            // Blocking, or having blocked in the last 0.3 seconds, breaks the lasso and removes
            // the puller's rope.
            if (data.block != null && (data.block.sinceBlock < 0.3f || data.block.IsBlocking()))
            {
                ByTarget.Remove(target.playerID);
                SbRopeFx.EndFor(puller);
                return false;
            }

            // A frozen target keeps its entry but is not pulled; Until keeps running, so frozen
            // time uses up the reel.
            if (TimeStop.IsFrozen(target))
            {
                return false;
            }

            Vector2 to = (Vector2)puller.transform.position - (Vector2)target.transform.position;
            // The pull stops once the two are within their radii plus 1.2 units of each other.
            if (to.magnitude < Players.Radius(puller) + Players.Radius(target) + 1.2f)
            {
                ByTarget.Remove(target.playerID);
                return false;
            }

            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            // Velocity is replaced outright, not added to. With fixedDeltaTime 0.02 and timescale
            // 1, the upward term is 0.4. Resetting sinceGrounded treats the target as just
            // grounded while it is pulled.
            v = to.normalized * entry.Speed + Vector2.up * (20f * dt);
            data.sinceGrounded = 0f;
            return true;
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SbReelPatch
    {
        private static void Prefix(ref Vector2 ___velocity, CharacterData ___data)
        {
            // Only the controlling client moves a player, which avoids fighting with networked
            // positions.
            if (SbReel.Count == 0 || ___data == null || !Players.IsLocal(___data))
            {
                return;
            }

            try
            {
                if (SbReel.Tick(___data, ref ___velocity))
                {
                    SbLog.Once("ol_reel", "Oh! Lonesome Me: a lassoed local player is reeled in.");
                }
            }
            catch (Exception e)
            {
                SbLog.Warn("ol_reel", "Lasso reel: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Draws the lasso rope and loop, plus, in Zip mode, a dotted trail standing in for the hidden
    /// owner's body. Show ends any earlier rope of the same owner, so each owner has at most one.
    /// </summary>
    public class SbRopeFx : MonoBehaviour
    {
        internal enum Mode { Reel, Zip, Miss }

        private const int Pieces = 4;
        internal static readonly Color Hemp = new Color(0.86f, 0.66f, 0.38f, 1f);
        internal static readonly Color HempDark = new Color(0.45f, 0.28f, 0.12f, 1f);

        /// <summary>
        /// Registry used by EndFor and ClearAll; each entry removes itself in OnDestroy.
        /// </summary>
        private static readonly List<SbRopeFx> All = new List<SbRopeFx>();

        private Player owner;
        private Player foe;
        private Mode mode;
        private Vector2 end;
        private Vector2 start;
        private float age;
        private float life;
        private SpriteRenderer rope;
        private SpriteRenderer ropeCore;
        private SpriteRenderer loop;
        private readonly SpriteRenderer[] pieces = new SpriteRenderer[Pieces];

        /// <summary>
        /// Builds two stretched lines and a loop sprite at sort orders 15–17, then draws once at
        /// once so the first frame is already placed. In Zip mode it adds the trail dots and hides
        /// the owner's body until this object is destroyed.
        /// </summary>
        internal static void Show(Player owner, Player foe, Vector2 end, float seconds, Mode mode, Vector2 start = default(Vector2))
        {
            EndFor(owner);

            GameObject go = new GameObject("SV_SbRope");
            SbRopeFx fx = go.AddComponent<SbRopeFx>();
            fx.owner = owner;
            fx.foe = foe;
            fx.end = end;
            fx.start = start;
            fx.mode = mode;
            fx.life = seconds;

            fx.rope = SbSbrUtil.Line("SV_SbRopeLine", HempDark, 15, go.transform);
            fx.ropeCore = SbSbrUtil.Line("SV_SbRopeCore", Hemp, 16, go.transform);
            // Falls back to the ring sprite when Fx.Sprite returns null.
            fx.loop = Fx.MakeSprite("SV_SbRopeLoop", Fx.Sprite("sb_lasso", 0.5f, 0.5f) ?? Fx.RingSprite,
                Color.white, 17, go.transform);

            if (mode == Mode.Zip)
            {
                Color body = SbPwBody.SkinOf(owner, out Color sheet);
                for (int i = 0; i < Pieces; i++)
                {
                    fx.pieces[i] = Fx.MakeSprite("SV_SbRopePiece", Visuals.DotSprite,
                        i % 2 == 0 ? body : Color.Lerp(body, sheet, 0.35f), 18, go.transform);
                }
                SbHiddenBody.Hide(owner);
            }

            All.Add(fx);
            fx.Draw();
        }

        internal static void EndFor(Player owner)
        {
            if (owner == null)
            {
                return;
            }

            // Loops over a copy of All; entries leave All only when OnDestroy runs.
            foreach (SbRopeFx fx in All.ToArray())
            {
                if (fx != null && fx.owner == owner)
                {
                    UnityEngine.Object.Destroy(fx.gameObject);
                }
            }
        }

        internal static void ClearAll()
        {
            foreach (SbRopeFx fx in All.ToArray())
            {
                if (fx != null)
                {
                    UnityEngine.Object.Destroy(fx.gameObject);
                }
            }
            // The registry is emptied at once rather than waiting for each OnDestroy.
            All.Clear();
        }

        private void LateUpdate()
        {
            age += Time.deltaTime;
            // The rope ends when its life runs out or its owner is gone or dead. A Reel rope also
            // ends when its foe is gone or dead.
            if (owner == null || owner.data == null || owner.data.dead || age >= life
                || (this.mode == Mode.Reel && (this.foe == null || this.foe.data == null || this.foe.data.dead)))
            {
                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }

            this.Draw();
        }

        private void Draw()
        {
            float mult = SbAim.Scale(owner);
            Vector2 to = owner.transform.position;
            // A Zip rope stays anchored at its start point while the owner moves; the other modes
            // start at the owner.
            Vector2 from = this.mode == Mode.Zip ? this.start : to;

            Vector2 point;
            switch (this.mode)
            {
                case Mode.Reel:
                    point = this.foe != null ? (Vector2)this.foe.transform.position : this.end;
                    break;
                case Mode.Miss:
                    // k runs from 0 to 1 over the rope's life, so sin(kπ) sends the loop out to
                    // the end point at half life and back to the owner at the end.
                    float k = Mathf.Clamp01(this.age / Mathf.Max(0.05f, this.life));
                    point = Vector2.Lerp(to, this.end, Mathf.Sin(k * Mathf.PI));
                    break;
                default:
                    point = this.end;
                    break;
            }

            Fx.Stretch(this.rope, from, point, 0.2f * mult);
            Fx.Stretch(this.ropeCore, from, point, 0.1f * mult);

            this.loop.transform.position = new Vector3(point.x, point.y, 0f);
            // A Reel loop circles the foe at 2.6 of its radius. In Miss mode the loop spins 720
            // degrees per second; in the other modes it wobbles ±8 degrees.
            float ring = this.mode == Mode.Reel && this.foe != null ? Players.Radius(foe) * 2.6f : 0.8f * mult;
            this.loop.transform.localScale = Vector3.one * ring;
            this.loop.transform.rotation = Quaternion.Euler(0f, 0f, this.mode == Mode.Miss
                ? this.age * 720f
                : Mathf.Sin(this.age * 9f) * 8f);

            if (this.mode != Mode.Zip)
            {
                return;
            }

            // Trail dots sit behind the owner, opposite the rope, spaced 1.1 radii apart and
            // shrinking from 1.25 to 0.89 radii by the fourth dot. A zero-length direction falls
            // back to right.
            Vector2 dir = point - from;
            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            float r = Players.Radius(owner);
            for (int i = 0; i < Pieces; i++)
            {
                if (this.pieces[i] == null)
                {
                    continue;
                }
                Vector2 at = to - dir * (i * r * 1.1f);
                this.pieces[i].transform.position = new Vector3(at.x, at.y, 0f);
                this.pieces[i].transform.localScale = Vector3.one * r * (1.25f - i * 0.12f);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // Undoes the body hiding done in Show for Zip ropes.
            if (this.mode == Mode.Zip && this.owner != null)
            {
                SbHiddenBody.Show(this.owner);
            }
        }
    }

    // ------- History: where a player stood, when

    internal static class SbHistory
    {
        /// <summary>
        /// One snapshot of a player at time T on the Cine clock.
        /// </summary>
        private struct Sample
        {
            public float T;
            public Vector2 Pos;
            public float Hp;
        }

        /// <summary>
        /// Samples every 0.05 time units and keeps 4 units of past, about 80 samples per player.
        /// </summary>
        private const float Step = 0.05f;
        private const float Keep = 4f;

        private static readonly Dictionary<int, List<Sample>> ByPlayer = new Dictionary<int, List<Sample>>();
        private static float next;

        /// <summary>
        /// Rate-limited by next, which moves forward even when no PlayerManager exists. Samples are
        /// appended in time order, so old ones are trimmed from the front.
        /// </summary>
        internal static void Tick()
        {
            if (Cine.Now < next)
            {
                return;
            }
            next = Cine.Now + Step;

            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return;
            }

            float now = Cine.Now;
            foreach (Player p in pm.players)
            {
                if (p == null || p.data == null)
                {
                    continue;
                }

                List<Sample> stack;
                if (!ByPlayer.TryGetValue(p.playerID, out stack))
                {
                    ByPlayer[p.playerID] = stack = new List<Sample>();
                }

                // Death and round reset invalidate the past.
                if (p.data.dead || !p.gameObject.activeInHierarchy)
                {
                    stack.Clear();
                    continue;
                }

                stack.Add(new Sample { T = now, Pos = p.transform.position, Hp = p.data.health });

                int drop = 0;
                while (drop < stack.Count && now - stack[drop].T > Keep)
                {
                    drop++;
                }
                if (drop > 0)
                {
                    stack.RemoveRange(0, drop);
                }
            }
        }

        /// <summary>
        /// Gives the latest sample at or before time. With samples at 1.00, 1.05 and 1.10, a time
        /// of 1.07 gives the 1.05 sample, and a time of 0.5 gives the oldest sample, 1.00. Returns
        /// false only when the player has no samples.
        /// </summary>
        internal static bool At(Player p, float time, out Vector2 pos, out float hp)
        {
            pos = Vector2.zero;
            hp = 0f;

            List<Sample> stack;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out stack) || stack.Count == 0)
            {
                return false;
            }

            Sample best = stack[0];
            foreach (Sample s in stack)
            {
                if (s.T > time)
                {
                    break;
                }
                best = s;
            }

            pos = best.Pos;
            hp = best.Hp;
            return true;
        }

        internal static void Clear()
        {
            ByPlayer.Clear();
        }
    }
}
