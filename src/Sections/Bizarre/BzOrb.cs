/*
 * Simulates small thrown projectiles as client-side objects that every client builds identically.
 * Volley takes a volley number and a random seed, runs BzOrbVolleyRpc locally and sends the same
 * arguments to others. Each client then derives the same fan from System.Random(seed), and every
 * orb is keyed by owner, volley and index. Each orb moves, homes, hits walls and tests enemies on
 * its own. Only the owner's client deals damage, in OwnerHit, then reports through BzOrbGoneRpc.
 * Other clients hide the orb on contact and wait for that report, dropping it after 0.6 s.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Bullets = StandverseCards.Core.Bullets;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Little projectiles thrown and fired out of hand: chill bursts, needles and razors.
    /// An orb is a hit zone plus a shell the rest of the table sees, so everyone agrees where
    /// it flies and everyone gets the feedback.
    /// </summary>
    public class BzOrb : MonoBehaviour
    {
        private static readonly List<BzOrb> All = new List<BzOrb>();
        /// <summary>
        /// A per-client counter, so orbs are told apart by the pair of owner id and volley rather
        /// than by the volley alone.
        /// </summary>
        private static int nextVolley = 1;

        /// <summary>
        /// Bit flags combined with OR; for example 5 means chill plus homing.
        /// </summary>
        internal const int FlagChill = 1;
        internal const int FlagBleed = 2;
        internal const int FlagHoming = 4;

        private Player owner;
        private Player target;
        private int ownerId;
        private int volley;
        private int index;
        private int flags;
        private BzOrbKind kind;

        private bool isOwner;
        private bool hidden;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float damage;
        private float flown;
        private float life;
        private float radius;
        private float hiddenFor;
        private float trailTimer;
        private float spin;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>Fans a salvo of orbs from the owner in the shape the effect asked for.</summary>
        internal static void Volley(Player owner, BzOrbKind kind, Vector2 origin, Vector2 aim, int count, float spreadDeg, float speed, float damage, Player target, int flags)
        {
            if (owner == null || count <= 0)
            {
                return;
            }

            var volley = nextVolley++;
            // Starts at 1, so the seed is never zero.
            var seed = UnityEngine.Random.Range(1, int.MaxValue);
            var targetId = target != null ? target.playerID : -1;
            // A near-zero aim falls back to pointing along +x.
            var to = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;

            // The owner's client spawns through the same handler as everyone else, so all copies
            // come from one code path.
            BzOrbVolleyRpc(owner.playerID, volley, (int)kind, seed, origin.x, origin.y, to.x, to.y, count, spreadDeg, speed, damage, targetId, flags);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzOrb), nameof(BzOrbVolleyRpc), new object[] { owner.playerID, volley, (int)kind, seed, origin.x, origin.y, to.x, to.y, count, spreadDeg, speed, damage, targetId, flags });
            }
        }

        internal static void ClearAll()
        {
            foreach (var live in All.ToArray())
            {
                if (live != null)
                {
                    Destroy(live.gameObject);
                }
            }

            All.Clear();
        }

        /// <summary>Spawns a whole fan: same seed and counter on every client, so they all build the same shots.</summary>
        [UnboundRPC]
        public static void BzOrbVolleyRpc(int ownerID, int volley, int kind, int seed, float ox, float oy, float dx, float dy, int count, float spread, float speed, float damage, int targetID, int flags)
        {
            var p = Players.ById(ownerID);
            if (p == null || p.data == null)
            {
                return;
            }

            // The same seed yields the same NextDouble sequence everywhere, and each orb draws
            // exactly two values in index order, so fans match across clients.
            var rng = new System.Random(seed);
            // An out-of-range kind is clamped to 0..2, and the count to 1..24.
            var k = (BzOrbKind)Mathf.Clamp(kind, 0, 2);
            var aim = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            var n = Mathf.Clamp(count, 1, 24);
            var from = new Vector2(ox, oy);

            for (var i = 0; i < n; i++)
            {
                // step spreads orbs evenly from 0 to 1, with a single orb at the centre. Example:
                // 3 orbs, spread 30 and aim 0 give -15, 0 and 15 degrees, each jittered by up to
                // ±0.5*min(spread,60)*0.15 = ±2.25.
                var step = n == 1 ? 0.5f : i / (n - 1f);
                var bearing = aim + (step - 0.5f) * spread + ((float)rng.NextDouble() - 0.5f) * Mathf.Min(spread, 60f) * 0.15f;
                // Speed is at least 4, then scaled by a random 0.9..1.1.
                var pace = Mathf.Max(4f, speed) * (0.9f + 0.2f * (float)rng.NextDouble());
                var dir = new Vector2(Mathf.Cos(bearing * Mathf.Deg2Rad), Mathf.Sin(bearing * Mathf.Deg2Rad));
                Spawn(p, volley, i, k, from, dir, pace, damage, Players.ById(targetID), flags);
            }

            Fx.Flash(from, 1.4f, BzColors.A(Glow(k), 0.8f), 0.14f);
            Sfx.Play(k == BzOrbKind.Ice ? "bz_shatter" : k == BzOrbKind.Razor ? "bz_razor" : "bz_pop", 0.75f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        /// <summary>An orb hit a player, or was blocked.</summary>
        [UnboundRPC]
        public static void BzOrbGoneRpc(int ownerID, int volley, int index, float x, float y, bool blocked)
        {
            // Needle is the fallback kind for colour when this client no longer has the orb.
            var kind = BzOrbKind.Needle;
            // Destroys every matching entry, working on a snapshot of the list.
            foreach (var live in All.ToArray())
            {
                if (live == null || live.ownerId != ownerID || live.volley != volley || live.index != index)
                {
                    continue;
                }

                kind = live.kind;
                Destroy(live.gameObject);
            }

            var at = new Vector2(x, y);
            // A blocked hit shows white sparks only.
            if (blocked)
            {
                Fx.Sparks(at, Vector2.up, 360f, 5, 4f, 9f, BzColors.A(Color.white, 0.9f), 0.18f, 0.09f);
                return;
            }

            Fx.Flash(at, 1.2f, BzColors.A(Glow(kind), 0.9f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 4, 4f, 10f, BzColors.A(Glow(kind), 0.9f), 0.2f, 0.1f);
        }

        private static Color Glow(BzOrbKind k)
        {
            switch (k)
            {
                case BzOrbKind.Ice:
                    return BzColors.Ice;
                case BzOrbKind.Razor:
                    return BzColors.Blood;
                default:
                    return BzColors.Iron;
            }
        }

        private static void Spawn(Player owner, int volley, int index, BzOrbKind kind, Vector2 from, Vector2 dir, float speed, float damage, Player target, int flags)
        {
            var go = new GameObject("SV_BzOrb");
            var c = go.AddComponent<BzOrb>();
            c.owner = owner;
            c.ownerId = owner.playerID;
            c.volley = volley;
            c.index = index;
            c.kind = kind;
            c.isOwner = Players.IsLocal(owner.data);
            c.pos = from;
            c.dir = dir;
            c.speed = speed;
            c.damage = damage;
            c.target = target;
            c.flags = flags;
            // Ice orbs last 1.6 s and the others 1.1 s; razors are slightly larger and spin at 900
            // degrees per second.
            c.life = kind == BzOrbKind.Ice ? 1.6f : 1.1f;
            c.radius = kind == BzOrbKind.Razor ? 0.32f : 0.26f;
            c.spin = kind == BzOrbKind.Razor ? 900f : 0f;

            var glowCol = Glow(kind);
            c.glow = BzSprites.Make("OrbGlow", Visuals.GlowSprite, BzColors.A(glowCol, 0.5f), 15, go.transform);
            var art = kind == BzOrbKind.Ice ? BzSprites.IceShard : kind == BzOrbKind.Razor ? BzSprites.Razor : BzSprites.Needle;
            c.body = BzSprites.Make("OrbBody", art, Color.white, 17, go.transform);
            var r = kind == BzOrbKind.Ice ? 0.8f : kind == BzOrbKind.Razor ? 0.7f : 0.9f;
            c.body.transform.localScale = new Vector3(r, r, 1f);
            c.glow.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            All.Add(c);
            // Places the object before its first frame.
            c.Draw(0f);
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }

            // On other clients a hit only shows once the owner reports it; meanwhile the shell
            // stays hidden and goes away on its own if no report comes.
            if (hidden)
            {
                // A hidden shell waits up to 0.6 s for the owner's report, then removes itself.
                hiddenFor += dt;
                if (hiddenFor > 0.6f)
                {
                    Destroy(gameObject);
                }

                return;
            }

            // Orbs of a frozen owner hold still while time is stopped.
            if (TimeStop.Active && TimeStop.IsFrozen(owner))
            {
                Draw(0f);
                return;
            }

            // Lifetime counts only unfrozen, unhidden time.
            flown += dt;
            if (flown >= life)
            {
                Fx.Flash(pos, 0.7f, BzColors.A(Glow(kind), 0.55f), 0.12f);
                Destroy(gameObject);
                return;
            }

            // Steering runs before the move, so this frame already travels the new direction.
            Steer(dt);

            var from = pos;
            var to = pos + dir * speed * dt;

            // Walls are tested over this frame's travel before enemies, so terrain shields a foe
            // behind it.
            if (Technique.CastTerrainHit(from, dir, speed * dt, out var wall, out _))
            {
                Fx.Sparks(wall, -dir, 120f, 4, 3f, 8f, BzColors.A(Glow(kind), 0.9f), 0.18f, 0.09f);
                Destroy(gameObject);
                return;
            }

            foreach (var foe in BzAim.Enemies(owner))
            {
                // Measures each enemy against the segment travelled this frame, so a fast orb
                // cannot pass through a player between frames.
                if (Bullets.DistanceToSegment(foe.transform.position, from, to) > Players.Radius(foe) + radius)
                {
                    continue;
                }

                if (isOwner)
                {
                    // The owner's orb is removed through OwnerHit's gone message rather than
                    // directly.
                    OwnerHit(foe, to);
                    return;
                }

                // Non-owners only hide the shell here; damage and effects come from the owner's
                // report.
                hidden = true;
                if (body != null)
                {
                    body.enabled = false;
                }

                if (glow != null)
                {
                    glow.enabled = false;
                }

                return;
            }

            // Position is committed only after no wall or enemy was hit.
            pos = to;
            if (!MapBounds.Contains(pos, 8f))
            {
                Destroy(gameObject);
                return;
            }

            Draw(dt);
            Trail(dt);
        }

        /// <summary>Homing orbs turn towards their target.</summary>
        private void Steer(float dt)
        {
            // Homing starts after 0.06 s of flight, so the fan can spread first.
            if ((flags & FlagHoming) == 0 || flown < 0.06f)
            {
                return;
            }

            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
            {
                return;
            }

            var to = (Vector2)target.transform.position - pos;
            if (to.sqrMagnitude < 0.01f)
            {
                return;
            }

            var have = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            var want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
            // Turns at most 360 degrees per second, about 5.8 degrees in a 16 ms frame.
            var turn = Mathf.MoveTowardsAngle(have, want, 360f * dt);
            dir = new Vector2(Mathf.Cos(turn * Mathf.Deg2Rad), Mathf.Sin(turn * Mathf.Deg2Rad));
        }

        private void OwnerHit(Player t, Vector2 at)
        {
            // A blocked hit skips damage, chill and bleed but is still reported so every client
            // removes the orb.
            var blocked = BzNet.Blocking(t);
            if (!blocked)
            {
                BzNet.Damage(t, owner, dir, damage);
                if ((flags & FlagChill) != 0)
                {
                    BzWhiteAlbum.Chill(owner, t);
                }

                if ((flags & FlagBleed) != 0)
                {
                    BzBleed.Apply(owner, t, damage * 0.8f, 1.5f);
                }

                BzLog.Once("orb_hit_" + kind, string.Format("{0} hit an enemy for the first time ({1:0.0} damage).", kind, damage));
            }

            // Handles the report locally, then sends it to the other clients.
            BzOrbGoneRpc(ownerId, volley, index, at.x, at.y, blocked);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzOrb), nameof(BzOrbGoneRpc), new object[] { ownerId, volley, index, at.x, at.y, blocked });
            }
        }

        private void Draw(float dt)
        {
            transform.position = new Vector3(pos.x, pos.y, 0f);
            var a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (body != null)
            {
                // Razors keep spinning; the other kinds face their direction of travel.
                if (spin != 0f)
                {
                    body.transform.Rotate(0f, 0f, spin * dt);
                }
                else
                {
                    body.transform.rotation = Quaternion.Euler(0f, 0f, a);
                }
            }
        }

        private void Trail(float dt)
        {
            trailTimer -= dt;
            if (trailTimer > 0f)
            {
                return;
            }

            // Drops a trail spark every 0.035 s, about 28 a second.
            trailTimer = 0.035f;
            Fx.Spark(pos - dir * 0.25f, -dir * 2f, 0.09f, BzColors.A(Color.Lerp(Glow(kind), Color.white, 0.4f), 0.7f), 0.16f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }
}
