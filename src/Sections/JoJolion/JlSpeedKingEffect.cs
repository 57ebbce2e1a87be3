/*
 * Runs only on the owner's client: wall hits reach OnWallHit, which adds or refreshes heat spots,
 * and enemy hits reach OnHit, which records the target and time. Each Update drops expired spots,
 * lets the first enemy within reach of a spot set it off for damage plus queued burn ticks, then
 * applies any burn ticks that are due. OnBlock counts recent hits per target, damages each enemy
 * in proportion to its count and starts a cooldown. Every visual is played by calling a static RPC
 * locally and, when networked, sending the same RPC to other clients. ResetPoint is reached
 * through the JlReset registry between points.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolion
{
    /// <summary>Speed King. Shots striking a wall store heat there; the spots cap, and
    /// past the limit the oldest spot is dropped. An enemy touching a spot takes a hit
    /// and burns for a few ticks. Hits on enemies are remembered, and blocking releases
    /// them all at once as a burst per enemy, then waits out a cooldown. The Evolved
    /// half does none of that.</summary>
    public class JlSpeedKingEffect : BlockTechnique, IJlReset
    {
        /// <summary>
        /// Id is unique per owner and matches the visual kept by JlHeatSpot; Until is the Cine.Now
        /// expiry.
        /// </summary>
        private sealed class Spot
        {
            public int Id;
            public Vector2 At;
            public float Until;
        }

        /// <summary>
        /// Left counts the remaining ticks; Next is the Cine.Now time of the next tick.
        /// </summary>
        private sealed class Burn
        {
            public int Target;
            public int Left;
            public float Next;
        }

        /// <summary>
        /// nextId is the spot id counter, lastSpot is the throttle time for new spots, and readyAt
        /// is the end of the burst cooldown.
        /// </summary>
        private int nextId;
        private float lastSpot;
        private float readyAt;
        private readonly List<Spot> spots = new List<Spot>();
        private readonly List<Burn> burns = new List<Burn>();
        /// <summary>
        /// Pairs of (playerID, hit time) in arrival order, capped at 64 with the oldest dropped.
        /// </summary>
        private readonly List<KeyValuePair<int, float>> hits = new List<KeyValuePair<int, float>>();
        /// <summary>
        /// Scratch tally rebuilt on every release.
        /// </summary>
        private readonly Dictionary<int, int> burstCount = new Dictionary<int, int>();

        protected override void Awake() { base.Awake(); JlReset.All.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); JlReset.All.Remove(this); }

        public void ResetPoint(bool battleStart)
        {
            spots.Clear();
            burns.Clear();
            hits.Clear();
            // The burst cooldown is cleared only at battle start, so it carries over from one
            // point to the next.
            if (battleStart) readyAt = 0f;
        }

        /// <summary>Drop a combatant's pending burns and remembered hits, so stale
        /// ones cannot land later.</summary>
        internal void Forget(int targetId)
        {
            burns.RemoveAll(b => b.Target == targetId);
            hits.RemoveAll(h => h.Key == targetId);
        }

        private bool Acting =>
            IsLocal && Alive && !StandRules.Evolved(player, "Speed King")
            && !TimeStop.IsFrozen(player);

        /// <summary>A shot struck a wall: store heat there, or refresh a spot already
        /// close by. <paramref name="normal"/> is the wall's facing.</summary>
        internal void OnWallHit(Vector2 at, Vector2 normal)
        {
            // Accepts at most one wall hit per 0.12 s; a throttled hit neither adds nor refreshes
            // a spot.
            if (!Acting || Cine.Now - lastSpot < 0.12f) return;
            lastSpot = Cine.Now;
            float horizon = Mathf.Clamp(JlCfg.SkHeatSeconds.Value, 0.5f, 10f);
            // A normal shorter than 0.1 falls back to straight up.
            Vector2 away = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
            foreach (Spot s in spots)
            {
                // 1.44 is 1.2 squared, so a hit within 1.2 units of an existing spot refreshes the
                // first such spot instead of adding a new one.
                if ((s.At - at).sqrMagnitude > 1.44f) continue;
                s.Until = Cine.Now + horizon;
                JlSkSpot(player.playerID, s.Id, s.At.x, s.At.y, away.x, away.y, horizon);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlSpeedKingEffect), nameof(JlSkSpot),
                        player.playerID, s.Id, s.At.x, s.At.y, away.x, away.y, horizon);
                return;
            }
            // The cap is 1 to 8; with a cap of 3 and 3 spots, the oldest is announced as gone
            // untouched and removed before the new spot is added.
            int max = Mathf.Clamp(JlCfg.SkMaxHeat.Value, 1, 8);
            while (spots.Count >= max)
            {
                SendGone(spots[0].Id, false);
                spots.RemoveAt(0);
            }
            // ++nextId makes the first id 1, and the counter wraps so ids stay bounded.
            if (nextId > 900000) nextId = 0;
            Spot spot = new Spot { Id = ++nextId, At = at, Until = Cine.Now + horizon };
            spots.Add(spot);
            JlSkSpot(player.playerID, spot.Id, at.x, at.y, away.x, away.y, horizon);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JlSpeedKingEffect), nameof(JlSkSpot),
                    player.playerID, spot.Id, at.x, at.y, away.x, away.y, horizon);
            JlLog.Once("sk_spot", "Speed King: stored heat in a wall for the first time.");
        }

        internal void OnHit(Player t)
        {
            if (!Acting || t == null) return;
            hits.Add(new KeyValuePair<int, float>(t.playerID, Cine.Now));
            // Keeps at most 64 entries by dropping the oldest.
            if (hits.Count > 64) hits.RemoveAt(0);
        }

        private void SendGone(int id, bool touched)
        {
            // Plays locally and then sends to the others, the same pattern used for every spot,
            // burn and burst message.
            JlSkSpotGone(player.playerID, id, touched);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(JlSpeedKingEffect), nameof(JlSkSpotGone),
                    player.playerID, id, touched);
        }

        private void Update()
        {
            try
            {
                if (!IsLocal) return;
                // A dead owner loses its pending burns, but spots and hits stay.
                if (!Alive) { burns.Clear(); return; }
                // While the owner is frozen, no expiry check, touch or burn tick runs.
                if (TimeStop.IsFrozen(player)) return;
                Touches();
                Burns();
            }
            catch (Exception ex)
            {
                // An exception thrown during a tick is logged with its message instead of
                // propagating out of Update.
                JlLog.Warn("sk_tick", "Speed King: " + ex.Message);
            }
        }

        private void Touches()
        {
            // The loop runs backwards so RemoveAt does not skip the next spot.
            for (int i = spots.Count - 1; i >= 0; i--)
            {
                Spot s = spots[i];
                if (Cine.Now >= s.Until)
                {
                    spots.RemoveAt(i);
                    continue;
                }
                // An evolved stand still lets spots expire, but they never fire.
                if (StandRules.Evolved(player, "Speed King")) continue;
                foreach (Player foe in JlAim.Enemies(player))
                {
                    // The reach is the foe's body radius plus a touch radius of 0.1 to 4, compared
                    // squared to avoid a square root.
                    float reach = Players.Radius(foe) + Mathf.Clamp(JlCfg.SkTouchRadius.Value, 0.1f, 4f);
                    Vector2 off = (Vector2)foe.transform.position - s.At;
                    if (off.sqrMagnitude > reach * reach) continue;
                    float scale = JlAim.DamageScale(player);
                    JlNet.Damage(player, foe, Mathf.Max(0f, JlCfg.SkTouchDamage.Value) * scale, off, false);
                    int ticks = Mathf.Clamp(JlCfg.SkBurnTicks.Value, 0, 10);
                    // The first burn tick lands 0.5 s after the touch, so 3 ticks land at 0.5, 1.0
                    // and 1.5 s.
                    if (ticks > 0)
                        burns.Add(new Burn { Target = foe.playerID, Left = ticks, Next = Cine.Now + 0.5f });
                    // The spot is used up by the first foe that touches it; the break stops other
                    // foes from using it, and the outer loop moves on to lower indexes.
                    SendGone(s.Id, true);
                    spots.RemoveAt(i);
                    JlLog.Once("sk_touch", "Speed King: a foe touched stored heat for the first time.");
                    break;
                }
            }
        }

        private void Burns()
        {
            for (int i = burns.Count - 1; i >= 0; i--)
            {
                Burn b = burns[i];
                if (Cine.Now < b.Next) continue;
                Player target = Players.ById(b.Target);
                // A burn whose target is gone, dead or out of ticks is dropped once it comes due.
                if (target == null || target.data == null || target.data.dead || b.Left <= 0)
                {
                    burns.RemoveAt(i);
                    continue;
                }
                b.Left--;
                b.Next = Cine.Now + 0.5f;
                JlNet.Damage(player, target, Mathf.Max(0f, JlCfg.SkBurnDamage.Value) * JlAim.DamageScale(player),
                    Vector2.up, true);
                JlSkBurnFx(target.playerID, 1);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlSpeedKingEffect), nameof(JlSkBurnFx),
                        target.playerID, 1);
                // The entry is removed right after its last tick.
                if (b.Left <= 0) burns.RemoveAt(i);
            }
        }

        protected override void OnBlock()
        {
            // A block during the cooldown keeps the recorded hits for later.
            if (!Acting || Cine.Now < readyAt) return;
            float window = Mathf.Clamp(JlCfg.SkBurstWindow.Value, 0.5f, 8f);
            burstCount.Clear();
            foreach (KeyValuePair<int, float> h in hits)
            {
                // For example, with a window of 2, hits on A at Now-0.5 and Now-1.5 count 2, and a
                // hit on B at Now-3 is ignored.
                if (Cine.Now - h.Value > window) continue;
                burstCount.TryGetValue(h.Key, out int c);
                burstCount[h.Key] = c + 1;
            }
            // All recorded hits are discarded once the gates pass, even those outside the window.
            hits.Clear();
            if (burstCount.Count == 0) return;
            float per = Mathf.Max(0f, JlCfg.SkBurstDamage.Value) * JlAim.DamageScale(player);
            bool any = false;
            foreach (KeyValuePair<int, int> kv in burstCount)
            {
                Player t = Players.ById(kv.Key);
                // Targets that are no longer enemies are skipped and do not count toward the
                // cooldown.
                if (!JlAim.IsEnemy(player, t)) continue;
                any = true;
                // Damage grows with the count, so A's two hits deal twice the per-hit burst.
                JlNet.Damage(player, t, per * kv.Value, Vector2.up, true);
                JlSkBurst(player.playerID, kv.Key, kv.Value);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(JlSpeedKingEffect), nameof(JlSkBurst),
                        player.playerID, kv.Key, kv.Value);
            }
            // The cooldown, clamped to 0.5–7 s, starts only if at least one enemy was hit.
            if (!any) return;
            readyAt = Cine.Now + Mathf.Clamp(JlCfg.SkCooldown.Value, 0.5f, 7f);
            JlLog.Once("sk_burst", "Speed King: released stored heat from a foe for the first time.");
        }

        [UnboundRPC]
        public static void JlSkSpot(int ownerID, int id, float x, float y, float nx, float ny, float seconds)
        {
            if (Players.ById(ownerID) == null) return;
            // Hands the spot to JlHeatSpot, keyed by owner and id, together with its position,
            // facing and lifetime.
            JlHeatSpot.Show(ownerID, id, new Vector2(x, y), new Vector2(nx, ny), seconds);
        }

        [UnboundRPC]
        public static void JlSkSpotGone(int ownerID, int id, bool touched)
        {
            // Quiet removals, for expiry or the cap, show nothing; a touched spot whose position
            // was known flashes and sizzles.
            Vector2? at = JlHeatSpot.Remove(ownerID, id);
            if (!touched || at == null) return;
            Vector2 spot = at.Value;
            Fx.Flash(spot, 2.2f, JlColors.A(JlColors.Heat, 0.75f), 0.18f);
            Fx.Sparks(spot, Vector2.up, 200f, 12, 3f, 9f, JlColors.A(JlColors.Heat, 0.95f), 0.4f, 0.12f);
            Sfx.Play("jl_sizzle", 0.8f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        [UnboundRPC]
        public static void JlSkBurnFx(int targetID, int ticks)
        {
            Player target = Players.ById(targetID);
            if (target == null || !BodyVisibility.Visible(target)) return;
            Vector2 at = (Vector2)target.transform.position;
            float r = Players.Radius(target);
            // Four sparks are scattered over a box 0.7r wide and 0.5r high around the body.
            for (int i = 0; i < 4; i++)
                Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-r, r) * 0.7f,
                    UnityEngine.Random.Range(-r, r) * 0.5f), Vector2.up * UnityEngine.Random.Range(2f, 5f),
                    0.12f, JlColors.A(JlColors.Heat, 0.85f), 0.45f, 18);
            Sfx.Play("jl_sizzle", 0.3f, 1.3f);
        }

        [UnboundRPC]
        public static void JlSkBurst(int ownerID, int targetID, int count)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            // The spirit plays its release animation toward the target even when the target is
            // hidden; only the burst effect needs the target to be visible.
            if (owner != null && target != null)
                StandSpirit.Play(owner, "release", 0.6f, (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            if (target == null || !BodyVisibility.Visible(target)) return;
            Vector2 at = (Vector2)target.transform.position;
            float r = Players.Radius(target);
            // One flash and ring per hit, capped at 8, and each later one lasts 0.03 s longer.
            for (int i = 0; i < Mathf.Clamp(count, 1, 8); i++)
            {
                Vector2 spot = at + UnityEngine.Random.insideUnitCircle * r * 0.9f;
                Fx.Flash(spot, 1.1f, JlColors.A(JlColors.Heat, 0.8f), 0.14f + 0.03f * i);
                Fx.Ring(spot, 0.1f, 0.9f, JlColors.A(JlColors.Heat, 0.85f), 0.2f + 0.03f * i);
            }
            Fx.Shake(Vector2.up * 0.3f);
            Sfx.Play("jl_heat", 0.85f, 1f);
        }
    }
}
