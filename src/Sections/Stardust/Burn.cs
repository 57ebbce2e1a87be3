/*
 * Tracks damage-over-time burns for each dealer and target pair and draws their flames.
 * ScBurn.Apply records or refreshes an entry, then fires ScFlameFx.ScFlameRpc here and, when
 * networked, on the other clients. ScBurn.Tick is called repeatedly; it deals one PerTick of
 * damage through ScNet.Damage each time an entry's Next time passes, and it drops entries once
 * their window runs out or a player is gone. ScFlameFx sits as a component on the target and emits
 * sparks until its own end time. ClearAll drops every entry at once.
 */
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;
using StandverseCards.Util;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// A burn we dealt, tracked locally. Ticks run on the cinema clock and use the normal damage path.
    /// </summary>
    internal static class ScBurn
    {
        /// <summary>
        /// Interval between damage ticks on the Cine.Now clock; it also sets how many ticks a burn
        /// is split into.
        /// </summary>
        private const float TickEvery = 0.25f;

        /// <summary>
        /// One live burn; at most one exists per dealer and target pair, because Apply reuses a
        /// matching entry.
        /// </summary>
        private sealed class Entry
        {
            public Player Dealer;
            public Player Target;
            public float PerTick;
            /// <summary>
            /// Cine time of the next tick; Tick advances it by TickEvery after each hit.
            /// </summary>
            public float Next;
            /// <summary>
            /// Cine time after which no further tick fires; Tick removes the entry once Next passes
            /// it.
            /// </summary>
            public float Until;
        }

        private static readonly List<Entry> All = new List<Entry>();

        internal static void Apply(Player dealer, Player target, float total, float seconds)
        {
            if (dealer == null || target == null || target.data == null || target.data.dead) return;
            if (total <= 0f || seconds <= 0f) return;
            int ticks = Mathf.Max(1, Mathf.RoundToInt(seconds / TickEvery));
            var e = All.Find(x => x.Dealer == dealer && x.Target == target);
            if (e == null)
            {
                // Next is set only for a new entry, so reapplying a burn keeps the existing tick
                // rhythm.
                e = new Entry { Dealer = dealer, Target = target, Next = Cine.Now + TickEvery };
                All.Add(e);
            }
            // Reapplying takes the stronger per-tick damage rather than adding the two. Example:
            // 40 over 2 s is 8 ticks of 5; a later 12 over 1 s (4 ticks of 3) keeps 5 per tick.
            e.PerTick = Mathf.Max(e.PerTick, total / ticks);
            // The extra 0.01 keeps the last tick inside the window. With 8 ticks, hits land at
            // +0.25 through +2.0 and Until is +2.01, so the entry is dropped only when Next
            // reaches +2.25.
            e.Until = Mathf.Max(e.Until, Cine.Now + ticks * TickEvery + 0.01f);
            ScFlameFx.ScFlameRpc(target.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScFlameFx), nameof(ScFlameFx.ScFlameRpc), target.playerID, seconds);
            ScLog.Once("burn", $"Burn applied for the first time ({total:0} over {seconds:0.0}s).");
        }

        internal static void Tick()
        {
            if (All.Count == 0) return;
            float now = Cine.Now;
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var e = All[i];
                var t = e.Target;
                if (e.Dealer == null || t == null || t.data == null || t.data.dead
                    || !t.gameObject.activeInHierarchy || e.Next > e.Until)
                {
                    All.RemoveAt(i);
                    continue;
                }
                if (now < e.Next) continue;
                // Fires at most one tick per entry per call; if calls fall behind, each later call
                // fires one more until Next catches up.
                e.Next += TickEvery;
                ScNet.Damage(t, e.Dealer, Vector2.down, e.PerTick);
            }
        }

        internal static void ClearAll()
        {
            All.Clear();
        }
    }

    /// <summary>
    /// The burn seen on a target: flame sparks rising off the body while it lasts.
    /// </summary>
    public class ScFlameFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;

        [UnboundLib.Networking.UnboundRPC]
        public static void ScFlameRpc(int targetID, float seconds)
        {
            var p = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead) return;
            // Each player has one ScFlameFx; a repeated burn reuses it and only extends its end
            // time.
            var fx = p.GetComponent<ScFlameFx>() ?? p.gameObject.AddComponent<ScFlameFx>();
            fx.player = p;
            // Duration is clamped to 0.1..6 seconds and can only be lengthened, never shortened.
            fx.until = Mathf.Max(fx.until, Cine.Now + Mathf.Clamp(seconds, 0.1f, 6f));
            Sfx.Play("sc_burst", 0.5f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        private void Update()
        {
            if (player == null || Cine.Now >= until)
            {
                Destroy(this);
                return;
            }
            // Sparks emit at most every 0.04 seconds and only while the body is visible; the
            // component still expires on schedule.
            if (Cine.Now < next || !Core.BodyVisibility.Visible(player)) return;
            next = Cine.Now + 0.04f;
            float r = Players.Radius(player);
            var at = (Vector2)player.transform.position
                     + new Vector2(UnityEngine.Random.Range(-r, r), UnityEngine.Random.Range(-r, r * 0.4f));
            var c = UnityEngine.Random.value < 0.5f ? ScColors.Flame : ScColors.Ember;
            Core.Fx.Spark(at, new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(4f, 8f)),
                0.22f, ScColors.A(c, 0.9f), peakAlpha: 0.35f, layer: 18);
        }

        /// <summary>
        /// Destroys the component when its GameObject is disabled, so the flames do not come back
        /// when it is re-enabled.
        /// </summary>
        private void OnDisable() { Destroy(this); }
    }
}
