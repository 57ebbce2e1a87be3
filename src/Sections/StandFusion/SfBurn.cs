/*
 * Add stores one burn per dealer and target in a static list and starts the flame visual locally.
 * When networked, it also broadcasts the visual by RPC. Tick advances the burns every frame from
 * SfDriver and applies each tick as true damage through SfNet. Damage is applied only by the
 * client that called Add, while every client shows the sparks. SfBurnFx lives on the victim and
 * emits sparks until its own timer ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>Damage over time: true damage ticks every half second, paused while the dealer
    /// is time-frozen, with a visible fire burn on the victim.</summary>
    internal static class SfBurn
    {
        /// <summary>
        /// Next is the Cine.Now time of the next tick, and Ticks counts the ticks still owed.
        /// </summary>
        private sealed class Entry
        {
            public Player Dealer;
            public Player Target;
            public float PerTick;
            public float Interval;
            public float Next;
            public int Ticks;
        }

        /// <summary>
        /// A static list shared across all burns; ClearAll empties it.
        /// </summary>
        private static readonly List<Entry> Live = new List<Entry>();

        /// <summary>Split a burn of `total` true damage over `seconds` (one burn per
        /// dealer/target pair; a new one replaces the old). colorIndex is a SfColors color.</summary>
        internal static void Add(Player dealer, Player target, float total, float seconds, int colorIndex)
        {
            if (dealer == null || target == null || total <= 0f) return;
            // The span is clamped to 0.5 to 6 seconds, at one tick per half second. For example,
            // 10 damage over 2 s gives 4 ticks of 2.5. A 0.2 s request becomes one 10-damage tick,
            // and 10 s is cut to 12 ticks.
            float span = Mathf.Clamp(seconds, 0.5f, 6f);
            float interval = 0.5f;
            int ticks = Mathf.Max(1, Mathf.RoundToInt(span / interval));
            // Any running burn for the same pair is dropped first, so its unpaid ticks are lost
            // rather than added to the new burn.
            Live.RemoveAll(e => e.Dealer == dealer && e.Target == target);
            Live.Add(new Entry { Dealer = dealer, Target = target, PerTick = total / ticks, Interval = interval, Next = Cine.Now + interval, Ticks = ticks });
            // The visual is started locally by a direct call, and sent to the other clients only
            // in a networked game.
            SfBurnFxRpc(target.playerID, span, colorIndex);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SfBurn), nameof(SfBurnFxRpc), target.playerID, span, colorIndex);
        }

        internal static void Tick()
        {
            if (Live.Count == 0) return;
            float t = Cine.Now;
            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (int i = Live.Count - 1; i >= 0; i--)
            {
                Entry e = Live[i];
                if (e.Target == null || e.Target.data == null || e.Target.data.dead || e.Dealer == null) { Live.RemoveAt(i); continue; }
                // While the dealer is frozen, Next is not advanced. The pending tick therefore
                // fires on the first frame after the freeze ends.
                if (t < e.Next || TimeStop.IsFrozen(e.Dealer)) continue;
                e.Next = t + e.Interval;
                SfNet.TrueDamage(e.Dealer, e.Target, Vector2.up, e.PerTick);
                // The count drops after damage is dealt, so the entry is removed right after its
                // last tick.
                if (--e.Ticks <= 0) Live.RemoveAt(i);
            }
        }

        internal static void ClearAll() { Live.Clear(); }

        [UnboundRPC]
        public static void SfBurnFxRpc(int targetID, float seconds, int colorIndex)
        {
            Player p = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead) return;
            // An existing SfBurnFx is reused, so a new burn restarts its timer and color instead
            // of stacking a second emitter.
            SfBurnFx fx = p.GetComponent<SfBurnFx>() ?? p.gameObject.AddComponent<SfBurnFx>();
            fx.Begin(seconds, SfColors.Index(colorIndex));
        }
    }

    /// <summary>Rising flame sparks on the victim; removes itself when the burn ends or
    /// the object is disabled.</summary>
    public class SfBurnFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;
        private Color color;

        internal void Begin(float seconds, Color c)
        {
            player = GetComponent<Player>();
            // Only the end time is reset; the spark timer keeps its current value.
            until = Cine.Now + seconds;
            color = c;
        }

        private void Update()
        {
            // The component destroys itself when its time is up or its player is gone.
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            if (Cine.Now < next || !BodyVisibility.Visible(player)) return;
            // While the body is visible, one spark rises every 0.04 s, about 25 per second. About
            // half use the burn color and half use BlackFire.
            next = Cine.Now + 0.04f;
            Fx.Spark((Vector2)player.transform.position + UnityEngine.Random.insideUnitCircle * 0.7f,
                new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(2.5f, 4.5f)), 0.22f,
                SfColors.A(UnityEngine.Random.value < 0.5f ? color : SfColors.BlackFire, 0.95f), 0.4f, 18);
        }

        /// <summary>
        /// Disabling removes the component outright; a later burn adds a fresh one.
        /// </summary>
        private void OnDisable() { Destroy(this); }
    }
}
