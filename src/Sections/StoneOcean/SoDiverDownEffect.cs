/*
 * Runs Diver Down's block technique and the visuals that go with it. The owner's component reads
 * its own health every frame. A block opens a timed dive window, and during that window a share of
 * each hit is healed back. A large enough hit with ground below stores a floor trap that damages
 * and launches the first enemy to step near it. Each state change runs locally and is then sent to
 * the other clients through the same static RPC method, and trap visuals are matched across
 * clients by owner ID and trap ID. SoFx tracks the effect objects it spawns so they can be cleared
 * together, and SoFlyFx and SoAttachFx are short-lived sprites that follow or sit on a player.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// Diver Down on the way in. Every block dives the Stand into its user for a short
    /// shimmer; while it is inside, part of each hit is healed back. Every hit big enough
    /// plants a floor trap worth a share of the hit. The trap waits a few seconds: an
    /// enemy who walks over it in that time is sprung up off the ground and takes the
    /// stored damage.
    /// </summary>
    public class SoDiverDownEffect : SoBlockTechnique<SoDiverDownEffect>
    {
        /// <summary>
        /// Bookkeeping record that exists only on the owner's client. Id pairs it with the SoTrapFx
        /// visual on each client, and Until is a deadline on the Cine.Now clock.
        /// </summary>
        private sealed class Trap
        {
            public int Id;
            public Vector2 Pos;
            public Vector2 Normal;
            public float Damage;
            public float Until;
        }

        /// <summary>
        /// Oldest trap first: new traps are appended at the end, and the cap evicts from index 0.
        /// </summary>
        private readonly List<Trap> traps = new List<Trap>();
        private float readyAt;
        private float diveReady;
        private float diveUntil;
        /// <summary>
        /// -1 means there is no baseline yet, so the first reading after a reset counts as a loss
        /// of 0.
        /// </summary>
        private float lastHealth = -1f;
        /// <summary>
        /// ResetAll does not reset this counter, so trap IDs keep rising for the life of the
        /// component.
        /// </summary>
        private int nextId = 1;

        /// <summary>
        /// Clears state on every registered instance, but sends no SoTrapGoneRpc, so any trap
        /// visuals already spawned are left on their own timers.
        /// </summary>
        internal static void ResetAll()
        {
            SoRegistry<SoDiverDownEffect>.ForEach(e =>
            {
                e.traps.Clear();
                e.lastHealth = -1f;
                e.readyAt = 0f;
                e.diveReady = 0f;
                e.diveUntil = 0f;
            });
        }

        /// <summary>
        /// Acts only for the living owner on its own client. An evolved Stand, a frozen player or
        /// an unfinished cooldown ends the call before any state changes.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            if (StandRules.Evolved(player, "Diver Down")) return;
            if (TimeStop.IsFrozen(player) || Cine.Now < diveReady) return;
            // The cooldown has a 0.5 s floor, so a configured 0 still allows at most one dive
            // every half second.
            diveReady = Cine.Now + Mathf.Max(0.5f, SoCfg.DdDiveCooldown.Value);
            // Clamped to 0.2–4 s, so a configured 10 gives a 4 s dive. The same value times the
            // heal window and the shimmer.
            float seconds = Mathf.Clamp(SoCfg.DdDiveSeconds.Value, 0.2f, 4f);
            diveUntil = Cine.Now + seconds;
            // Calling the handler directly and then RPC_Others means every client, this one
            // included, runs the same visuals.
            SoDiveRpc(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoDiverDownEffect), nameof(SoDiveRpc), new object[] { player.playerID, seconds });
            SoLog.Once("dd_dive", "Diver Down dove into its user for the first time.");
        }

        /// <summary>
        /// Watch runs before Springs, so a trap placed this frame can already spring this frame.
        /// Exceptions are logged rather than rethrown, so the next frame runs normally.
        /// </summary>
        private void Update()
        {
            if (!IsLocal) return;
            try
            {
                Watch();
                Springs();
            }
            catch (System.Exception e)
            {
                SoLog.Warn("Diver Down", e);
            }
        }

        private void Watch()
        {
            // Dropping the baseline on death means the first living frame afterwards reports no
            // loss instead of a fake hit or heal.
            if (!Alive) { lastHealth = -1f; return; }
            float health = data.health;
            // A health gain makes lost negative, and a negative value always fails the minimum-hit
            // test below.
            float lost = lastHealth >= 0f ? lastHealth - health : 0f;
            lastHealth = health;
            bool diving = Cine.Now < diveUntil;
            // && binds tighter than ||. Outside a dive the trap cooldown applies, but during a
            // dive readyAt is ignored. Example: minimum hit 5 and lost 3 returns; lost 12 while
            // diving proceeds even with readyAt in the future.
            if (lost < Mathf.Max(0.5f, SoCfg.DdMinHit.Value)
                || !diving && Cine.Now < readyAt || !SoNet.CanAct(player)) return;
            if (StandRules.Evolved(player, "Diver Down")) return;

            if (diving)
            {
                // Example: lost 20 with DdDiveHeal 0.4 heals 8. Values above 1 clamp to a full
                // refund.
                float healed = lost * Mathf.Clamp01(SoCfg.DdDiveHeal.Value);
                if (healed > 0f)
                {
                    SoDiveHealRpc(player.playerID, healed);
                    if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoDiverDownEffect), nameof(SoDiveHealRpc), new object[] { player.playerID, healed });
                    // The baseline becomes the expected health after the heal, so once HealLocal
                    // has raised health the next frame compares against that value.
                    lastHealth = health + healed;
                    SoLog.Once("dd_absorb", $"Diver Down absorbed part of a hit from inside ({healed:0} healed back).");
                }
            }
            // With no ground within 8 units below, no trap is stored and readyAt is not refreshed,
            // though any dive heal above has already gone out.
            if (!SoNet.GroundBelow(transform.position, 8f, out Vector2 pos, out Vector2 normal)) return;

            readyAt = Cine.Now + Mathf.Max(0.2f, SoCfg.DdCooldown.Value);
            // Share of the hit plus a flat amount scaled for the player, capped at DdMax. Example:
            // lost 30, share 0.5, flat 10, scale 1, max 40 gives min(40, 15 + 10) = 25.
            float damage = Mathf.Min(Mathf.Max(0f, SoCfg.DdMax.Value),
                lost * Mathf.Max(0f, SoCfg.DdShare.Value) + Mathf.Max(0f, SoCfg.DdFlat.Value) * SoNet.Scale(player));
            // The cap is clamped to 1–6. Each evicted trap is also removed from every client's
            // screen through Gone.
            int max = Mathf.Clamp(SoCfg.DdMaxTraps.Value, 1, 6);
            while (traps.Count >= max)
            {
                Gone(traps[0].Id);
                traps.RemoveAt(0);
            }
            // A near-zero normal falls back to straight up. Lifetime is clamped to 0.5–8 s.
            var t = new Trap
            {
                Id = nextId++,
                Pos = pos,
                Normal = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up,
                Damage = damage,
                Until = Cine.Now + Mathf.Clamp(SoCfg.DdSeconds.Value, 0.5f, 8f)
            };
            traps.Add(t);
            // The remaining seconds are sent rather than the deadline, so each receiver times its
            // visual from the moment it spawns it.
            float left = t.Until - Cine.Now;
            SoTrapRpc(player.playerID, t.Id, t.Pos.x, t.Pos.y, t.Normal.x, t.Normal.y, left);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoDiverDownEffect), nameof(SoTrapRpc), new object[] { player.playerID, t.Id, t.Pos.x, t.Pos.y, t.Normal.x, t.Normal.y, left });
            SoLog.Once("dd_store", $"Diver Down stored a {lost:0} hit in the ground (trap {damage:0}).");
        }

        /// <summary>
        /// Runs on the owner only. It prunes expired traps, then gives each remaining trap at most
        /// one victim.
        /// </summary>
        private void Springs()
        {
            if (traps.Count == 0) return;
            float now = Cine.Now;
            // Expired traps are dropped without a removal RPC, because their visuals were spawned
            // with the same lifetime and run out by themselves.
            traps.RemoveAll(t => now >= t.Until);
            // While the owner is frozen, traps still expire but none can spring.
            if (TimeStop.IsFrozen(player)) return;
            float radius = Mathf.Max(0.5f, SoCfg.DdRadius.Value);
            // Walking backwards keeps the indices still to be visited valid after RemoveAt(i).
            for (int i = traps.Count - 1; i >= 0; i--)
            {
                Trap t = traps[i];
                Player victim = null;
                // Takes the first enemy in player-list order whose distance to the trap is within
                // the trap radius plus that player's own radius.
                foreach (Player other in PlayerManager.instance.players)
                    if (SoNet.IsEnemy(player, other)
                        && Vector2.Distance(other.transform.position, t.Pos) <= radius + Players.Radius(other))
                    { victim = other; break; }
                if (victim == null) continue;

                traps.RemoveAt(i);
                // A blocking victim still uses up the trap, but takes no damage and no launch.
                // Only the blocked flag reaches the visuals.
                bool blocked = SoNet.Blocking(victim);
                if (!blocked)
                {
                    SoNet.Damage(player, victim, t.Normal, t.Damage);
                    // Launch is the surface normal times DdLaunch plus a fixed 4 upward. On flat
                    // ground with DdLaunch 10 the impulse is (0, 14).
                    SoNet.Launch(victim, t.Normal * Mathf.Max(0f, SoCfg.DdLaunch.Value) + Vector2.up * 4f, 0.5f);
                }
                SoSpringRpc(player.playerID, t.Id, victim.playerID, blocked);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoDiverDownEffect), nameof(SoSpringRpc), new object[] { player.playerID, t.Id, victim.playerID, blocked });
                SoLog.Once("dd_spring", $"Diver Down trap sprang on player {victim.playerID} ({t.Damage:0} damage, blocked {blocked}).");
            }
        }

        /// <summary>
        /// Sends trap-visual removal to every client, used when the cap evicts a trap.
        /// </summary>
        private void Gone(int id)
        {
            SoTrapGoneRpc(player.playerID, id);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoDiverDownEffect), nameof(SoTrapGoneRpc), new object[] { player.playerID, id });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes only this client's visuals for the owner; no RPC is sent. Any error during
            // teardown is swallowed.
            try { if (player != null) SoTrapFx.ClearOwner(player.playerID); } catch { }
        }

        [UnboundRPC]
        public static void SoDiveRpc(int ownerID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            // The animation lasts at least 0.5 s even when the dive is shorter.
            if (!StandSpirit.Play(owner, "dive_in", Mathf.Max(0.5f, seconds)))
            {
                StandSpirit s = StandSpirit.Of(owner);
                if (s != null) s.Flash(1f);
            }
            // The fixed key lets a repeat dive reuse the existing shimmer and restart its timer
            // instead of stacking another one.
            SoAttachFx.Show(owner, "SV_SoDiveShimmer", SoFx.Tex("so_trap", Fx.RingSprite),
                Vector2.zero, 1.9f, SoColors.A(SoColors.Diver, 0.35f), seconds, spin: 50f, bob: 0.02f);
            Fx.Ring(owner.transform.position, 2.4f, 0.4f, SoColors.A(SoColors.Diver, 0.8f));
            Sfx.Play("so_dive", 0.75f, 1.15f);
        }

        [UnboundRPC]
        public static void SoDiveHealRpc(int ownerID, float amount)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            SoNet.HealLocal(owner, amount);
            if (owner.gameObject.activeInHierarchy)
                Fx.Ring(owner.transform.position, 0.3f, 1.8f, SoColors.A(SoColors.Diver, 0.75f), 0.22f);
        }

        [UnboundRPC]
        public static void SoTrapRpc(int ownerID, int id, float x, float y, float nx, float ny, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            var pos = new Vector2(x, y);
            SoTrapFx.Spawn(ownerID, id, pos, new Vector2(nx, ny), seconds);
            StandSpirit s = StandSpirit.Of(owner);
            if (s != null && !StandSpirit.IsPlaying(owner, "dive_in")) s.Strike(pos, 0.35f);
            Sfx.Play("so_dive", 0.8f, 1f);
        }

        [UnboundRPC]
        public static void SoSpringRpc(int ownerID, int id, int targetID, bool blocked)
        {
            SoTrapFx trap = SoTrapFx.Find(ownerID, id);
            Vector2 pos = trap != null ? trap.Pos : Vector2.zero;
            Vector2 normal = trap != null ? trap.Normal : Vector2.up;
            if (trap != null) Object.Destroy(trap.gameObject);
            Player target = Players.ById(targetID);
            if (trap == null && target != null) pos = target.transform.position;

            Sfx.Play("so_spring", 0.95f, Random.Range(0.95f, 1.05f));
            StandSpirit.PlayAt(Players.ById(ownerID), "erupt", 0.55f, pos);
            Fx.Flash(pos, 2.6f, SoColors.A(SoColors.Diver, 0.9f), 0.2f);
            Fx.Ring(pos, 0.3f, 3f, SoColors.A(SoColors.Diver, 0.9f), 0.3f);
            // A blocked spring shows only sparks, with no impact, beams or screen shake.
            if (blocked)
            {
                Fx.Sparks(pos, normal, 120f, 6, 4f, 9f, Color.white, 0.2f, 0.1f);
                return;
            }
            StandFx.Impact(pos + normal * 0.6f, normal, 1.2f,
                SoColors.A(Color.Lerp(SoColors.Diver, Color.white, 0.3f), 0.95f), true);
            // Three beams fan out at -20°, 0° and +20° from the normal, each 2.2–3.2 units long.
            for (int i = 0; i < 3; i++)
                Fx.Beam(pos, pos + SoNet.Rotate(normal, -20f + i * 20f) * Random.Range(2.2f, 3.2f),
                    0.3f, SoColors.A(SoColors.Diver, 0.85f), 0.2f);
            Fx.Shake(normal * 0.7f);
        }

        [UnboundRPC]
        public static void SoTrapGoneRpc(int ownerID, int id)
        {
            SoTrapFx trap = SoTrapFx.Find(ownerID, id);
            if (trap == null) return;
            Fx.Flash(trap.Pos, 1.2f, SoColors.A(SoColors.Diver, 0.5f), 0.15f);
            Object.Destroy(trap.gameObject);
        }
    }

    /// <summary>The floor mine: a breathing sigil that glows on the spot until its time
    /// runs out.</summary>
    public class SoTrapFx : MonoBehaviour
    {
        /// <summary>
        /// Registry of live trap visuals across all owners. Each entry removes itself in OnDestroy.
        /// </summary>
        private static readonly List<SoTrapFx> All = new List<SoTrapFx>();
        private SpriteRenderer sigil;
        private SpriteRenderer glow;
        private float life;
        private float age;
        internal int OwnerID, Id;
        internal Vector2 Pos, Normal;

        /// <summary>
        /// Builds the trap visual. Its normal guard matches the one in Watch, so a sent normal is
        /// treated the same on every client.
        /// </summary>
        internal static void Spawn(int ownerID, int id, Vector2 at, Vector2 normal, float seconds)
        {
            var go = new GameObject("SV_SoDiverTrap");
            var t = go.AddComponent<SoTrapFx>();
            t.OwnerID = ownerID;
            t.Id = id;
            t.Pos = at;
            t.Normal = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
            t.life = Mathf.Max(0.2f, seconds);
            // Lifted 0.05 along the normal and rotated so local up points along the normal. Normal
            // (0,1) gives atan2 90° - 90° = 0°.
            go.transform.position = at + t.Normal * 0.05f;
            go.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(t.Normal.y, t.Normal.x) * Mathf.Rad2Deg - 90f);
            t.glow = Fx.MakeSprite("SV_SoTrapGlow", Visuals.GlowSprite, SoColors.A(SoColors.Diver, 0.45f), 13, go.transform);
            t.glow.transform.localScale = new Vector3(3.2f, 1.2f, 1f);
            t.sigil = Fx.MakeSprite("SV_SoTrapSigil", SoFx.Tex("so_trap", Fx.RingSprite), Color.white, 14, go.transform);
            All.Add(t);
            // Also tracked by SoFx, so ClearAll can destroy it.
            SoFx.Track(go);
            Fx.Ring(at, 0.2f, 2.2f, SoColors.A(SoColors.Diver, 0.8f), 0.3f);
            Fx.Sparks(at, t.Normal, 120f, 8, 3f, 7f, SoColors.Diver, 0.3f, 0.1f);
        }

        internal static SoTrapFx Find(int ownerID, int id)
        {
            // Linear search that returns the first match. The null check skips entries Unity has
            // already destroyed.
            foreach (SoTrapFx t in All)
                if (t != null && t.OwnerID == ownerID && t.Id == id) return t;
            return null;
        }

        internal static void ClearOwner(int ownerID)
        {
            // Loops over a snapshot, so changes to All during the loop cannot disturb the
            // enumeration.
            foreach (SoTrapFx t in All.ToArray())
                if (t != null && t.OwnerID == ownerID) Destroy(t.gameObject);
        }

        private void Update()
        {
            // The visual ends itself once its lifetime passes. It fades in over 0.15 s, fades out
            // over the last 0.4 s, and pulses ±12%. Example: life 3 at age 2.8 gives fade 0.5 and
            // sigil alpha 0.45.
            age += Time.deltaTime;
            if (age >= life) { Destroy(gameObject); return; }
            float breathe = 1f + 0.12f * Mathf.Sin(age * 9f);
            float fade = Mathf.Clamp01((life - age) / 0.4f) * Mathf.Clamp01(age / 0.15f);
            if (sigil != null)
            {
                sigil.transform.localScale = new Vector3(2.6f * breathe, 1.1f * breathe, 1f);
                sigil.color = new Color(1f, 1f, 1f, 0.9f * fade);
            }
            if (glow != null) glow.color = SoColors.A(SoColors.Diver, 0.4f * fade * breathe);
        }

        private void OnDestroy() => All.Remove(this);
    }

    internal static class SoFx
    {
        /// <summary>
        /// Uses the named sprite if Fx provides one, otherwise the given fallback.
        /// </summary>
        internal static Sprite Tex(string name, Sprite fallback) => Fx.Sprite(name) ?? fallback;

        /// <summary>
        /// Effect objects that ClearAll can destroy in one pass.
        /// </summary>
        private static readonly List<GameObject> Live = new List<GameObject>();

        internal static void ClearAll()
        {
            foreach (GameObject go in Live.ToArray())
                if (go != null) Object.Destroy(go);
            // The list is emptied after the objects are destroyed, so a later Track starts fresh.
            Live.Clear();
        }

        internal static void Track(GameObject go)
        {
            // Destroyed entries are pruned on every add, so the list holds only objects still
            // alive.
            Live.RemoveAll(g => g == null);
            Live.Add(go);
        }

        /// <summary>
        /// String Theory's wire between two points: a thick glowing band with a thinner
        /// core, a wavering line running along it, and a few sparks on it.
        /// </summary>
        internal static void StringLine(Vector2 a, Vector2 b, float life, bool hot = false)
        {
            Color core = hot ? SoColors.StringHot : SoColors.A(SoColors.StringHot, 0.95f);
            Fx.Beam(a, b, 0.42f, SoColors.A(SoColors.String, 0.45f), life);
            Fx.Beam(a, b, 0.12f, core, life);
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.1f) return;
            // n is the unit perpendicular to the wire. The segment count is about one per 1.4
            // units, clamped to 2–14: length 7 gives 5, length 1 gives 2.
            Vector2 n = new Vector2(-d.y, d.x) / len;
            int segs = Mathf.Clamp(Mathf.RoundToInt(len / 1.4f), 2, 14);
            Vector2 prev = a;
            for (int i = 1; i <= segs; i++)
            {
                float t = (float)i / segs;
                // sin(3πt) makes one and a half waves along the wire. The amplitude is 0.22 at a
                // and tapers to 0.11 at b.
                Vector2 pt = a + d * t + n * Mathf.Sin(t * Mathf.PI * 3f) * 0.22f * (1f - t * 0.5f);
                Fx.Beam(prev, pt, 0.07f, SoColors.A(SoColors.String, 0.9f), life * 0.9f);
                prev = pt;
            }
            // a few sparks along the wire
            for (int i = 0; i < 4; i++)
                Fx.Spark(a + d * Random.value, n * Random.Range(-5f, 5f), 0.1f, SoColors.StringHot, 0.25f);
        }

        /// <summary>Bolt: a jagged lightning strike from a cloud above down to the target,
        /// with a flash, a ring and sparks where it lands.</summary>
        internal static void Bolt(Vector2 to, float height, float scale)
        {
            // The top is jittered sideways by up to 1.5 units. Every point except the last is
            // jittered, so the bolt always ends exactly on the target.
            Vector2 top = to + new Vector2(Random.Range(-1.5f, 1.5f), height);
            Vector2 prev = top;
            int segs = 9;
            for (int i = 1; i <= segs; i++)
            {
                float t = (float)i / segs;
                Vector2 pt = Vector2.Lerp(top, to, t);
                if (i < segs) pt += new Vector2(Random.Range(-0.9f, 0.9f), Random.Range(-0.3f, 0.3f)) * scale;
                Fx.Beam(prev, pt, 0.7f * scale, SoColors.A(SoColors.Bolt, 0.55f), 0.22f);
                Fx.Beam(prev, pt, 0.2f * scale, new Color(1f, 1f, 1f, 1f), 0.16f);
                // hot forks off the bolt
                if (i == 4 || i == 6)
                {
                    // Forks always branch downward from points 4 and 6 of the 9.
                    Vector2 fork = pt + new Vector2(Random.Range(-2f, 2f), -Random.Range(0.8f, 1.6f)) * scale;
                    Fx.Beam(pt, fork, 0.12f * scale, SoColors.A(SoColors.StringHot, 0.9f), 0.14f);
                }
                prev = pt;
            }
            FxSprite cloud = Fx.Spawn(Tex("so_cloud", Visuals.GlowSprite), top + Vector2.up * 0.4f,
                0f, 3.6f * scale, 4.4f * scale, new Color(0.55f, 0.6f, 0.72f, 0.95f), 0.55f);
            if (cloud != null) Track(cloud.gameObject);
            Fx.Flash(to, 3.4f * scale, new Color(0.85f, 0.92f, 1f, 0.95f), 0.18f);
            Fx.Ring(to, 0.3f, 2.8f * scale, SoColors.A(SoColors.Bolt, 0.9f));
            Fx.Sparks(to, Vector2.up, 160f, 10, 6f, 14f, SoColors.StringHot, 0.25f, 0.12f);
        }

        /// <summary>Wind gust: streaks of wind fan out across the cone, with a small cloud
        /// in front of the origin and a ring.</summary>
        internal static void Gale(Vector2 origin, Vector2 dir, float range, float cos)
        {
            // Half-angle of the cone from its cosine: cos 0.5 gives 60°. Each of the 9 streaks
            // sits in its own ninth of ±54° (90% of the half-angle), jittered within that slice.
            float half = Mathf.Acos(Mathf.Clamp(cos, -1f, 1f)) * Mathf.Rad2Deg;
            for (int i = 0; i < 9; i++)
            {
                float t = (i + Random.Range(0.1f, 0.9f)) / 9f;
                Vector2 d = SoNet.Rotate(dir, Mathf.Lerp(-half, half, t) * 0.9f);
                float r0 = Random.Range(0.8f, 2.2f);
                // Each streak's far end is capped at range.
                float r1 = Mathf.Min(range, r0 + Random.Range(3.5f, 6.5f));
                Fx.Beam(origin + d * r0, origin + d * r1, Random.Range(0.08f, 0.16f),
                    SoColors.A(SoColors.Wind, Random.Range(0.35f, 0.6f)), Random.Range(0.25f, 0.4f));
                Fx.Spark(origin + d * r1, d * Random.Range(8f, 14f), 0.12f,
                    SoColors.A(SoColors.Wind, 0.7f), 0.3f);
            }
            FxSprite cloud = Fx.Spawn(Tex("so_cloud", Visuals.GlowSprite), origin + dir * 1.2f, 0f, 1.2f, 3.2f,
                new Color(0.85f, 0.9f, 0.97f, 0.55f), 0.45f);
            if (cloud != null) Track(cloud.gameObject);
            Fx.Ring(origin, 0.4f, 3f, SoColors.A(SoColors.Wind, 0.5f), 0.3f);
        }

        /// <summary>The riding card peels off and flies home. Arc, not a laser.</summary>
        internal static void DiscRip(Vector2 from, Player to)
        {
            var go = new GameObject("SV_SoDiscRip");
            // SoFlyFx arcs the disc to the player's Stand over 0.55 s and then destroys itself; it
            // is tracked here so ClearAll can also remove it early.
            go.AddComponent<SoFlyFx>().Init(Tex("so_disc", Visuals.DotSprite), from, to, 0.55f, 0.9f, SoColors.Disc);
            Track(go);
            Fx.Flash(from, 2.4f, SoColors.A(SoColors.Snake, 0.9f), 0.2f);
            Fx.Ring(from, 0.2f, 2.2f, SoColors.A(SoColors.Disc, 0.9f), 0.3f);
        }

        /// <summary>Plankton: small white-blue motes that burst out of a point, drift
        /// upward and fade, with a ring.</summary>
        internal static void Plankton(Vector2 at, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Horizontal speed is twice each mote's offset, so motes spread away from the
                // centre as they rise.
                Vector2 at2 = Random.insideUnitCircle * 0.9f;
                Fx.Drift(Visuals.DotSprite, at + at2,
                    new Vector2(at2.x * 2f, Random.Range(2.5f, 5.5f)), Random.Range(0.08f, 0.2f),
                    SoColors.A(Color.Lerp(SoColors.Plankton, Color.white, Random.value * 0.4f), 0.95f),
                    Random.Range(0.5f, 0.9f));
            }
            Fx.Ring(at, 0.4f, 2.4f, SoColors.A(SoColors.Plankton, 0.8f), 0.35f);
        }
    }

    /// <summary>A spinning sprite that flies in an arc from a point to a player's Stand
    /// and flashes on arrival.</summary>
    public class SoFlyFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private SpriteRenderer glow;
        private Vector2 from;
        private Player to;
        private float life, age, size;
        private Color color;

        /// <summary>
        /// Must be called right after AddComponent, since Update reads these fields from the first
        /// frame.
        /// </summary>
        internal void Init(Sprite sprite, Vector2 a, Player target, float lifetime, float s, Color c)
        {
            from = a;
            to = target;
            life = Mathf.Max(0.1f, lifetime);
            size = s;
            color = c;
            glow = Fx.MakeSprite("SV_SoFlyGlow", Visuals.GlowSprite, SoColors.A(c, 0.6f), 15, transform);
            sr = Fx.MakeSprite("SV_SoFly", sprite, c, 16, transform);
            transform.position = a;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The goal is recomputed every frame, so the sprite follows a moving Stand. If the
            // target is gone, it heads 3 units above its start instead.
            Vector2 goal = to != null && to.gameObject.activeInHierarchy
                ? StandSpirit.PositionOf(to) : from + Vector2.up * 3f;
            float u = Mathf.Clamp01(age / life);
            // Smoothstep easing with a sine lift that peaks at 1.6 units mid-flight. Size also
            // peaks there at 1.2× s, starting and ending at 0.6×.
            float eased = u * u * (3f - 2f * u);
            Vector2 pos = Vector2.Lerp(from, goal, eased) + Vector2.up * Mathf.Sin(u * Mathf.PI) * 1.6f;
            transform.position = pos;
            transform.rotation = Quaternion.Euler(0f, 0f, age * 900f);
            float s = size * (0.6f + 0.6f * Mathf.Sin(u * Mathf.PI));
            if (sr != null) sr.transform.localScale = new Vector3(s, s, 1f);
            if (glow != null) glow.transform.localScale = new Vector3(s * 2f, s * 2f, 1f);
            // At u = 1 it flashes at the goal and destroys itself.
            if (u < 1f) return;

            Fx.Flash(goal, 1.6f, SoColors.A(color, 0.85f), 0.15f);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A timed glyph attached to a player's root. Used for Diver Down's dive shimmer.
    /// </summary>
    public class SoAttachFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float life, age, size, spin, bob;
        private Color color;
        private Vector2 offset;

        internal static SoAttachFx Show(Player p, string key, Sprite sprite, Vector2 offset,
            float size, Color c, float seconds, float spin = 0f, float bob = 0.08f)
        {
            if (p == null || sprite == null) return null;
            Transform child = p.transform.Find(key);
            SoAttachFx fx = child != null ? child.GetComponent<SoAttachFx>() : null;
            if (fx == null)
            {
                var go = new GameObject(key);
                go.transform.SetParent(p.transform, false);
                fx = go.AddComponent<SoAttachFx>();
                fx.sr = Fx.MakeSprite("SV_SoAttach", sprite, c, 18, go.transform);
                SoFx.Track(go);
            }
            fx.offset = offset;
            fx.size = size;
            fx.color = c;
            fx.spin = spin;
            fx.bob = bob;
            fx.life = Mathf.Max(0.1f, seconds);
            fx.age = 0f;
            return fx;
        }

        internal static void Hide(Player p, string key)
        {
            Transform child = p != null ? p.transform.Find(key) : null;
            if (child != null) Destroy(child.gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The glyph ends when its time runs out or its renderer is gone.
            if (age >= life || sr == null) { Destroy(gameObject); return; }
            // Undo the owner's scale so the mark keeps its own size and offset.
            float ps = transform.parent != null ? Mathf.Abs(transform.parent.lossyScale.x) : 1f;
            // Example: a parent scale of 2 gives comp 0.5, so offset, bob and size stay the same
            // in world units.
            float comp = ps > 0.01f ? 1f / ps : 1f;
            transform.localPosition = (Vector3)(offset * comp) + Vector3.up * Mathf.Sin(age * 6f) * bob * comp;
            transform.localRotation = Quaternion.Euler(0f, 0f, spin * age);
            // Grows from half to full size over the first 0.12 s, and alpha fades to zero over the
            // last 0.25 s.
            float grow = Mathf.Min(1f, age / 0.12f);
            float s = size * comp * (0.5f + 0.5f * grow);
            transform.localScale = new Vector3(s, s, 1f);
            Color col = color;
            col.a = color.a * Mathf.Clamp01((life - age) / 0.25f);
            sr.color = col;
        }
    }
}
