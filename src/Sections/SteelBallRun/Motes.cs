/*
 * Two separate effect systems share this file. SbSwirlPool is one lazily created pool of 64
 * reusable swirl slots: Spawn creates the pool on first use, Use overwrites the next slot in turn,
 * and Update ages each live slot and calls Apply to set its scale, spin and fade. SbNeedleOrb runs
 * replicated projectiles. Volley picks a volley id and a random seed, runs SbNeedleVolleyRpc
 * locally and sends it to the other clients, so each client spawns orbs from the same seed. Only
 * the owner's client resolves a hit; it calls SbNeedleGoneRpc everywhere, which finds and destroys
 * the orb by owner, volley and index through the static All list.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
namespace StandverseCards.Sections.SteelBallRun
{
    /// Pooled ring of short-lived sprite swirls that grow, spin and fade by their own clocks. Bounded and allocation-light.
    public class SbSwirlPool : MonoBehaviour
    {
        /// <summary>
        /// Slot count. The ring reuses slots in order whether or not they are still live, so a 65th
        /// swirl spawned before the first has expired cuts the first one short.
        /// </summary>
        private const int Max = 64;
        /// <summary>
        /// Created on the first Spawn and shared by every caller.
        /// </summary>
        private static SbSwirlPool inst;

        /// <summary>
        /// Parallel arrays indexed by slot number: each slot's objects, its timing, its scale
        /// range, spin, x squash, base color and live flag.
        /// </summary>
        private readonly Transform[] holder = new Transform[Max];
        private readonly SpriteRenderer[] sr = new SpriteRenderer[Max];
        private readonly float[] age = new float[Max];
        private readonly float[] life = new float[Max];
        private readonly float[] from = new float[Max];
        private readonly float[] to = new float[Max];
        private readonly float[] spin = new float[Max];
        private readonly float[] squash = new float[Max];
        private readonly Color[] color = new Color[Max];
        private readonly bool[] live = new bool[Max];
        /// <summary>
        /// Slot to hand out on the next Use; it cycles 0 to 63.
        /// </summary>
        private int next;

        internal static void Spawn(Sprite sprite, Vector2 at, float angle, float squash,
            float fromScale, float toScale, float degPerSec, Color c, float lifetime, int order)
        {
            // A null sprite is ignored before the pool is created, so no empty pool object
            // appears.
            if (sprite == null) return;
            if (inst == null) inst = new GameObject("SV_SbSwirlPool").AddComponent<SbSwirlPool>();
            inst.Use(sprite, at, angle, squash, fromScale, toScale, degPerSec, c, lifetime, order);
        }

        private void Use(Sprite sprite, Vector2 at, float angle, float sq, float fromScale,
            float toScale, float degPerSec, Color c, float lifetime, int order)
        {
            int i = next;
            next = (next + 1) % Max;
            // Game objects are built only the first time a slot is used; later uses only
            // reconfigure them.
            if (holder[i] == null)
            {
                holder[i] = new GameObject("SV_SbSwirl").transform;
                holder[i].SetParent(transform, false);
                sr[i] = Fx.MakeSprite("SV_SbSwirlSprite", sprite, c, order, holder[i]);
            }
            holder[i].gameObject.SetActive(true);
            holder[i].position = new Vector3(at.x, at.y, 0f);
            holder[i].rotation = Quaternion.Euler(0f, 0f, angle);
            sr[i].sprite = sprite;
            sr[i].sortingOrder = order;
            // Resets the inner rotation that Apply spins, while the holder keeps the fixed angle
            // given by the caller.
            sr[i].transform.localRotation = Quaternion.identity;
            age[i] = 0f;
            // Floors life at 0.05 s so that age / life in Apply never divides by zero; a lifetime
            // of 0 gives a 0.05 s swirl.
            life[i] = Mathf.Max(0.05f, lifetime);
            from[i] = fromScale; to[i] = toScale;
            spin[i] = degPerSec; squash[i] = sq;
            color[i] = c;
            live[i] = true;
            // Applied at once so the first frame shows the start state: scale fromScale and full
            // alpha.
            Apply(i);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            for (int i = 0; i < Max; i++)
            {
                if (!live[i]) continue;
                // A slot whose objects were destroyed elsewhere is dropped rather than touched.
                if (holder[i] == null || sr[i] == null) { live[i] = false; continue; }
                age[i] += dt;
                // Expired slots are deactivated, not destroyed, so Use can reuse them.
                if (age[i] >= life[i])
                {
                    live[i] = false;
                    holder[i].gameObject.SetActive(false);
                    continue;
                }
                Apply(i);
            }
        }

        private void Apply(int i)
        {
            // t stays in [0, 1), because Update retires the slot once age reaches life.
            float t = age[i] / life[i];
            // Reaches 75% of the way at t = 0.5; from 0.5 to 1.5, that gives a scale of 1.25.
            float grow = Mathf.Lerp(from[i], to[i], 1f - (1f - t) * (1f - t));   // ease out
            // Squash stretches only the x axis.
            holder[i].localScale = new Vector3(grow * squash[i], grow, 1f);
            // The angle is spin × age, recomputed each frame rather than added up.
            sr[i].transform.localRotation = Quaternion.Euler(0f, 0f, spin[i] * age[i]);
            Color c = color[i];
            // Alpha falls as 1 − t², so at t = 0.5 the swirl keeps 75% of its base alpha.
            c.a *= 1f - t * t;
            sr[i].color = c;
        }
    }
    /// Replicated needle, knife and drop projectiles. Every client flies the same seeded volley; only the owner resolves hits, and observers hide a needle on contact until the owner's outcome removes it.
    public class SbNeedleOrb : MonoBehaviour
    {
        /// <summary>
        /// Bit flags: Steer tests FlagHoming, OwnerHit tests FlagPin and Held tests FlagHang.
        /// </summary>
        internal const int FlagHoming = 4;
        internal const int FlagPin = 8;
        internal const int FlagHang = 16;
        /// <summary>
        /// In seconds. It is the flight time after which hang needles stop, the base drop delay,
        /// and the duration of the hit flash.
        /// </summary>
        const float HangAfter = 0.12f;

        /// <summary>
        /// Live orbs on this client. SbNeedleGoneRpc searches it by (owner, volley, index),
        /// ClearAll empties it, and OnDestroy keeps it current.
        /// </summary>
        private static readonly List<SbNeedleOrb> All = new List<SbNeedleOrb>();
        /// <summary>
        /// Incremented on each Volley call made on this client, starting at 1.
        /// </summary>
        private static int nextVolley = 1;

        private Player owner, target;
        private int ownerId, volley, index, flags;
        private SbNeedleKind kind;
        private bool isOwner, hidden;
        private Vector2 pos, dir;
        private float speed, damage, flown, life, radius, hiddenFor;
        private float trailTimer, spin, delay;
        private SpriteRenderer body, glow;

        /// Seeds a volley, runs it locally and replicates it to the other clients.
        internal static void Volley(Player owner, SbNeedleKind kind, Vector2 origin, Vector2 aim,
            int count, float spreadDeg, float speed, float damage, Player target, int flags)
        {
            // No owner or a non-positive count spawns nothing and sends nothing.
            if (owner == null || count <= 0) return;
            int volley = nextVolley++;
            // The seed travels in the RPC, so every client draws the same jitter sequence for
            // spread and speed.
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            int targetID = target != null ? target.playerID : -1;
            // An aim of near-zero length falls back to facing right.
            Vector2 d = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
            // Runs the volley locally first, then sends it with RPC_Others so the sender does not
            // spawn it twice.
            SbNeedleVolleyRpc(owner.playerID, volley, (int)kind, seed, origin.x, origin.y,
                d.x, d.y, count, spreadDeg, speed, damage, targetID, flags);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbNeedleOrb), nameof(SbNeedleVolleyRpc),
                owner.playerID, volley, (int)kind, seed, origin.x, origin.y, d.x, d.y,
                count, spreadDeg, speed, damage, targetID, flags);
        }

        /// Destroys every live needle, frozen ones included.
        internal static void ClearAll()
        {
            // Iterates a snapshot. Destroy takes effect at the end of the frame, so Clear empties
            // the list straight away.
            foreach (SbNeedleOrb o in All.ToArray()) if (o != null) Destroy(o.gameObject);
            All.Clear();
        }

        [UnboundRPC]
        public static void SbNeedleVolleyRpc(int ownerID, int volley, int kind, int seed, float ox, float oy,
            float dx, float dy, int count, float spread, float speed, float damage, int targetID, int flags)
        {
            Player owner = Players.ById(ownerID);
            // An unknown owner id makes the whole volley a no-op on this client.
            if (owner == null || owner.data == null) return;
            System.Random rng = new System.Random(seed);
            // Kind codes: 1 is a knife, 2 is a drop and any other value is a needle.
            SbNeedleKind k = kind == 1 ? SbNeedleKind.Knife : (kind == 2 ? SbNeedleKind.DiscoDrop : SbNeedleKind.Needle);
            float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            // Caps a volley at 24 orbs, whatever count was sent.
            int n = Mathf.Clamp(count, 1, 24);
            Vector2 origin = new Vector2(ox, oy);
            Player target = Players.ById(targetID);
            for (int i = 0; i < n; i++)
            {
                // Spreads t evenly from 0 to 1; for n = 5 it gives 0, 0.25, 0.5, 0.75 and 1, and a
                // single orb sits at the centre, 0.5.
                float t = n == 1 ? 0.5f : (float)i / (n - 1);
                if (k == SbNeedleKind.DiscoDrop)
                {
                    // drops fan out around the origin and hang for a staggered beat before they fall.
                    float width = Mathf.Clamp(spread / 10f, 0.5f, 4f);
                    // x is placed evenly across the width with up to ±0.125 of jitter, and y from
                    // 0 to 0.6 above the origin.
                    Vector2 from = origin + new Vector2(
                        (t - 0.5f) * width + ((float)rng.NextDouble() - 0.5f) * 0.25f,
                        (float)rng.NextDouble() * 0.6f);
                    // Drops all fly along the raw aim direction, with a speed floor of 4.
                    SbNeedleOrb orb = Spawn(owner, volley, i, k, from, new Vector2(dx, dy),
                        Mathf.Max(4f, speed), damage, target, flags);
                    // Staggers the hang: drop 0 waits 0.12 s, drop 1 waits 0.18 s, drop 2 waits
                    // 0.24 s, and so on.
                    if (orb != null) orb.delay = HangAfter + 0.06f * i;
                    continue;
                }
                // The angle is the aim plus a fan offset plus jitter of up to ±7.5% of min(spread,
                // 60); with spread 40 and n = 3, offsets are −20, 0 and +20, each ±3°.
                float a = angle + (t - 0.5f) * spread + ((float)rng.NextDouble() - 0.5f) * Mathf.Min(spread, 60f) * 0.15f;
                // Speed is at least 4, then scaled by a seeded factor from 0.9 to 1.1.
                float speedNow = Mathf.Max(4f, speed) * (0.9f + 0.2f * (float)rng.NextDouble());
                Vector2 along = new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad));
                Spawn(owner, volley, i, k, origin, along, speedNow, damage, target, flags);
            }
            // Drops get no muzzle flash or sound.
            if (k == SbNeedleKind.DiscoDrop) return;
            Fx.Flash(origin, 1.4f, SbColors.A(Glow(k), 0.8f), 0.14f);
            Sfx.Play(k == SbNeedleKind.Knife ? "sb_knife" : "sb_pop", 0.75f,
                UnityEngine.Random.Range(0.95f, 1.1f), 0f);
        }

        [UnboundRPC]
        public static void SbNeedleGoneRpc(int ownerID, int volley, int index, float x, float y, bool blocked)
        {
            // Stays Needle if this client has no matching orb left, which only changes the effect
            // color.
            SbNeedleKind k = SbNeedleKind.Needle;
            // Every orb with the same owner, volley and index is destroyed.
            foreach (SbNeedleOrb o in All.ToArray())
            {
                if (o == null || o.ownerId != ownerID || o.volley != volley || o.index != index) continue;
                k = o.kind;
                Destroy(o.gameObject);
            }
            Vector2 at = new Vector2(x, y);
            // A blocked hit shows white sparks only, with no colored flash.
            if (blocked)
            {
                Fx.Sparks(at, Vector2.up, 360f, 5, 4f, 9f, SbColors.A(Color.white, 0.9f), 0.18f, 0.09f);
                return;
            }
            Fx.Flash(at, 1.2f, SbColors.A(Glow(k), 0.9f), HangAfter);
            Fx.Sparks(at, Vector2.up, 360f, 4, 4f, 10f, SbColors.A(Glow(k), 0.9f), 0.2f, 0.1f);
        }

        private static Color Glow(SbNeedleKind k)
        { return k == SbNeedleKind.DiscoDrop ? SbColors.Grid : (k == SbNeedleKind.Knife ? SbColors.Diego : SbColors.Iron); }

        private static Sprite SpriteOf(SbNeedleKind k)
        {
            // The ?? falls back to another sprite when Fx.Sprite returns null.
            if (k == SbNeedleKind.Knife) return Fx.Sprite("sb_knife", 0.5f, 0.5f) ?? SbMoreSprites.Needle;
            if (k == SbNeedleKind.DiscoDrop) return Fx.Sprite("sb_slug", 0.5f, 0.5f) ?? Visuals.GlowSprite;
            return SbMoreSprites.Needle;
        }

        private static SbNeedleOrb Spawn(Player owner, int volley, int index, SbNeedleKind kind,
            Vector2 from, Vector2 dir, float speed, float damage, Player target, int flags)
        {
            GameObject go = new GameObject("SV_SbNeedleOrb");
            SbNeedleOrb o = go.AddComponent<SbNeedleOrb>();
            o.owner = owner; o.ownerId = owner.playerID; o.volley = volley; o.index = index;
            // Only the local owner's copy resolves hits; the others wait for SbNeedleGoneRpc.
            o.kind = kind; o.isOwner = Players.IsLocal(owner.data);
            // A zero direction falls back to straight down.
            o.pos = from; o.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.down;
            o.speed = speed; o.damage = damage; o.target = target; o.flags = flags;
            // Flight time in seconds; flown advances only while the orb moves, so hanging and
            // frozen time do not use it up.
            o.life = kind == SbNeedleKind.DiscoDrop ? 1.4f : 1.1f;
            o.radius = kind == SbNeedleKind.Knife ? 0.3f : 0.26f;
            o.spin = 0f;
            Color c = Glow(kind);
            // The glow is drawn at order 15, under the body at 17.
            o.glow = SbMoreSprites.Make("OrbGlow", Visuals.GlowSprite, SbColors.A(c, 0.5f), 15, go.transform);
            o.body = SbMoreSprites.Make("OrbBody", SpriteOf(kind), Color.white, 17, go.transform);
            float scale = kind == SbNeedleKind.DiscoDrop ? 0.7f : (kind == SbNeedleKind.Knife ? 1.05f : 0.9f);
            o.body.transform.localScale = new Vector3(scale, scale, 1f);
            o.glow.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            All.Add(o);
            // Placed at its spawn point before its first Update.
            o.Draw(0f);
            return o;
        }

        private bool Held()
        {
            if (!TimeStop.Active) return false;
            if (TimeStop.IsFrozen(owner)) return true;
            // hang needles also stop during their owner's own time stop once they have flown a moment.
            return (flags & FlagHang) != 0 && flown >= HangAfter && TimeStop.IsStopping(owner);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // An orb whose owner is gone removes itself.
            if (owner == null) { Destroy(gameObject); return; }
            // A hidden observer copy waits up to 0.6 s for the owner's outcome, then removes
            // itself.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }
            // The delay runs before any flight, so a drop's life starts only after it has hung.
            if (delay > 0f)
            {
                // hanging drop: the body stays hidden while the glow swells in.
                delay -= dt;
                // The body appears only in the last 0.05 s of the delay.
                if (body != null) body.enabled = delay < 0.05f;
                // Glow scale grows from 0.4 to 1.6 as the delay falls from 1/6 s to 0; at delay
                // 0.08 it is about 1.02.
                if (glow != null) glow.transform.localScale = Vector3.one * (0.4f + 1.2f * Mathf.Clamp01(1f - delay * 6f));
                return;
            }
            // Held orbs are redrawn in place and use none of their life.
            if (Held())
            {
                Draw(0f);
                return;
            }
            flown += dt;
            if (flown >= life)
            {
                Fx.Flash(pos, 0.7f, SbColors.A(Glow(kind), 0.55f), HangAfter);
                Destroy(gameObject);
                return;
            }
            // Steers before moving, so this frame's swept segment already uses the new direction.
            Steer(dt);
            Vector2 from = pos;
            Vector2 to = pos + dir * speed * dt;
            // Terrain along this frame's step is checked before players, so a wall stops a needle
            // before an enemy behind it.
            if (Technique.CastTerrainHit(from, dir, speed * dt, out Vector2 tp, out Vector2 tn))
            {
                Fx.Sparks(tp, -dir, 120f, 4, 3f, 8f, SbColors.A(Glow(kind), 0.9f), 0.18f, 0.09f);
                Destroy(gameObject);
                return;
            }
            // Only the first enemy within reach is handled, and the orb stops there.
            foreach (Player p in SbMoreAim.Enemies(owner))
            {
                // Swept test against the from→to segment, so a fast needle cannot pass through a
                // player between frames.
                if (Bullets.DistanceToSegment(p.transform.position, from, to) > Players.Radius(p) + radius) continue;
                // The owner's copy is then destroyed through SbNeedleGoneRpc, called inside
                // OwnerHit.
                if (isOwner) OwnerHit(p, to);      // also covers the shielded target
                else
                {
                    // observers hide the needle and wait for the owner's outcome.
                    hidden = true;
                    if (body != null) body.enabled = false;
                    if (glow != null) glow.enabled = false;
                }
                return;
            }
            pos = to;
            // Removes orbs more than 8 units outside the map bounds.
            if (!MapBounds.Contains(pos, 8f))
            {
                Destroy(gameObject);
                return;
            }
            Draw(dt);
            Trail(dt);
        }

        private void Steer(float dt)
        {
            // Homing starts only after 0.06 s of flight and needs a live, active target.
            if ((flags & FlagHoming) == 0 || flown < 0.06f) return;
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy) return;
            Vector2 want = (Vector2)target.transform.position - pos;
            if (want.sqrMagnitude < 0.01f) return;
            float cur = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            float to = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
            // Turning is capped at 360°/s, which at 60 fps is 6° per frame.
            float now = Mathf.MoveTowardsAngle(cur, to, 360f * dt);
            dir = new Vector2(Mathf.Cos(now * Mathf.Deg2Rad), Mathf.Sin(now * Mathf.Deg2Rad));
        }

        private void OwnerHit(Player t, Vector2 at)
        {
            // A blocked hit deals no damage and no pin, but still removes the needle.
            bool blocked = SbAim.Blocking(t);
            if (!blocked)
            {
                SbNet.Damage(owner, t, damage, dir, false);
                // Pin slow comes from config, clamped to 0–2.
                if ((flags & FlagPin) != 0) SbNet.Status(t, Mathf.Clamp(SbP7Cfg.TbPinSlow.Value, 0f, 2f), 0f, 0f, 0f);
                SbLog.Once("orb_hit_" + kind, string.Format("{0} hit an enemy for the first time ({1:0.0} damage).", kind, damage));
            }
            // Run locally and then broadcast, so every client, the owner included, destroys the
            // same orb and plays the same effect.
            SbNeedleGoneRpc(ownerId, volley, index, at.x, at.y, blocked);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbNeedleOrb), nameof(SbNeedleGoneRpc), ownerId, volley, index, at.x, at.y, blocked);
        }

        private void Draw(float dt)
        {
            base.transform.position = new Vector3(pos.x, pos.y, 0f);
            float a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (body != null)
            {
                // Spawn sets spin to 0, so the body normally faces the flight direction.
                if (spin != 0f) body.transform.Rotate(0f, 0f, spin * dt);
                else body.transform.rotation = Quaternion.Euler(0f, 0f, a);
            }
        }

        private void Trail(float dt)
        {
            // Emits one trail spark every 0.035 s, about 28 per second, 0.25 units behind the orb
            // and drifting backward.
            trailTimer -= dt;
            if (trailTimer > 0f) return;
            trailTimer = 0.035f;
            Fx.Spark(pos - dir * 0.25f, -dir * 2f, 0.09f,
                SbColors.A(Color.Lerp(Glow(kind), Color.white, 0.4f), 0.7f), 0.16f, FlagHang);
        }

        /// <summary>
        /// Keeps All in step however the orb is destroyed.
        /// </summary>
        private void OnDestroy() { All.Remove(this); }
    }
}
