/*
 * Two stand effects share one pattern: on the owner's client, while the owner is alive and the
 * stand is not evolved, a timer fires bubbles at the nearest enemy in range, and blocking calls
 * JlSoftWet.TryShield with a per-component cooldown field. Firing also pauses while the owner is
 * frozen; when no enemy is in range, the timer retries sooner. Each class keeps a static registry
 * of its live instances so RearmAll can reset the timers when a new Cine timeline begins. The
 * static RPCs play the spirit's blow animation and a stealing effect, in which a bubble drifts
 * from the target back toward the owner's spirit.
 */
using System;
using System.Collections.Generic;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolion
{
    /// <summary>Soft &amp; Wet. While the body can act it blows bubbles at the nearest
    /// enemy on an interval, and blocking raises the bubble shield. The Evolved half
    /// gives both up.</summary>
    public class JlSoftWetEffect : BlockTechnique
    {
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy; RearmAll walks it directly.
        /// </summary>
        private static readonly List<JlSoftWetEffect> AllSw = new List<JlSoftWetEffect>();
        private float nextVolley;
        private float shieldReady;

        protected override void Awake() { base.Awake(); AllSw.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); AllSw.Remove(this); }

        /// <summary>Rearm every attached effect for a fresh Cine timeline, so the
        /// component objects that survive across rounds forget the old timeline.</summary>
        internal static void RearmAll()
        {
            foreach (JlSoftWetEffect e in AllSw)
            {
                if (e == null) continue;
                // The first volley of a new timeline comes at least 1 s in, and the shield field
                // TryShield keeps by reference is zeroed so a value from the old timeline cannot
                // hold it back.
                e.nextVolley = Cine.Now + 1f;
                e.shieldReady = 0f;
            }
        }

        protected override void OnBlock()
        {
            // Only the owner's client decides; other clients see the results through the RPCs.
            if (!IsLocal || !Alive || StandRules.Evolved(player, "Soft & Wet")) return;
            // Passed by reference, so the cooldown that TryShield writes stays on this component
            // between blocks.
            JlSoftWet.TryShield(player, ref shieldReady);
        }

        private void Update()
        {
            // Nothing happens before the volley deadline, so a frame that is not ready costs only
            // this check.
            if (!IsLocal || !Alive || Cine.Now < nextVolley) return;
            if (StandRules.Evolved(player, "Soft & Wet") || TimeStop.IsFrozen(player)) return;
            // The search range is at least 3 units, whatever the config says.
            Player target = JlAim.Nearest(player, (Vector2)transform.position,
                Mathf.Max(3f, JlCfg.SwRange.Value));
            // With no enemy in range, the search runs again in 0.25 s instead of waiting a full
            // interval.
            if (target == null) { nextVolley = Cine.Now + 0.25f; return; }

            // The interval is floored at 0.5 s, so a configured 0.2 still fires every 0.5 s.
            nextVolley = Cine.Now + Mathf.Max(0.5f, JlCfg.SwInterval.Value);
            // Between 1 and 6 bubbles per volley, at a speed of at least 1.
            JlSoftWet.Volley(player, target, JlOrbKind.Bubble,
                Mathf.Clamp(JlCfg.SwBubbles.Value, 1, 6),
                Mathf.Max(1f, JlCfg.SwSpeed.Value));
            JlLog.Once("sw_volley", "Soft & Wet: plunder bubbles blown for the first time.");
        }

        [UnboundRPC]
        public static void JlBlowFx(int ownerID, float dx, float dy, int kind)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            // The orb kind chooses both the animation and its length, 0.6 s for Go Beyond and 0.7
            // s otherwise, and (dx, dy) is passed as its direction.
            StandSpirit.Play(owner, kind == (int)JlOrbKind.GoBeyond ? "go_beyond" : "bubble",
                kind == (int)JlOrbKind.GoBeyond ? 0.6f : 0.7f, new Vector2(dx, dy));
        }

        [UnboundRPC]
        public static void JlStealFx(int ownerID, int targetID)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            // No effect plays when the target's body is hidden.
            if (owner == null || target == null || !BodyVisibility.Visible(target)) return;
            Vector2 at = (Vector2)target.transform.position;
            Fx.Ring(at, 0.3f, 1.8f, JlColors.A(JlColors.Bubble, 0.85f), 0.22f);
            Sprite bubble = Fx.Sprite("jl_bubble");
            // The drift speed toward the spirit is 2.2 times the distance, capped at 14: 4 units
            // away gives 8.8, and 10 away gives 14.
            Fx.Drift(bubble ?? Visuals.GlowSprite, at,
                (StandSpirit.PositionOf(owner) - at).normalized
                    * Mathf.Min(14f, (StandSpirit.PositionOf(owner) - at).magnitude * 2.2f),
                0.45f, JlColors.A(Color.white, 0.85f), 0.6f, 90f);
            Sfx.Play("jl_bubble", 0.4f, UnityEngine.Random.Range(1.1f, 1.3f));
        }
    }

    /// <summary>Go Beyond. Fires a single fast bubble at the nearest enemy on its own
    /// interval, and blocking raises the same bubble shield. The Evolved half gives
    /// both up.</summary>
    public class JlGoBeyondEffect : BlockTechnique
    {
        /// <summary>
        /// Registry used by RearmAll, kept the same way as Soft &amp; Wet's.
        /// </summary>
        private static readonly List<JlGoBeyondEffect> AllGb = new List<JlGoBeyondEffect>();
        private float nextShot;
        private float shieldReady;

        protected override void Awake() { base.Awake(); AllGb.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); AllGb.Remove(this); }

        internal static void RearmAll()
        {
            foreach (JlGoBeyondEffect e in AllGb)
            {
                if (e == null) continue;
                // Go Beyond's first shot on a new timeline comes 0.8 s in.
                e.nextShot = Cine.Now + 0.8f;
                e.shieldReady = 0f;
            }
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || StandRules.Evolved(player, "Go Beyond")) return;
            JlSoftWet.TryShield(player, ref shieldReady);
        }

        private void Update()
        {
            if (!IsLocal || !Alive || Cine.Now < nextShot) return;
            if (StandRules.Evolved(player, "Go Beyond") || TimeStop.IsFrozen(player)) return;
            Player target = JlAim.Nearest(player, (Vector2)transform.position,
                Mathf.Max(3f, JlCfg.GbRange.Value));
            if (target == null) { nextShot = Cine.Now + 0.25f; return; }

            // The interval is floored at 0.5 s and the speed at 2, and each shot is exactly one
            // orb.
            nextShot = Cine.Now + Mathf.Max(0.5f, JlCfg.GbInterval.Value);
            JlSoftWet.Volley(player, target, JlOrbKind.GoBeyond, 1,
                Mathf.Max(2f, JlCfg.GbSpeed.Value));
            JlLog.Once("gb_shot", "Go Beyond: a spinning bubble fired for the first time.");
        }
    }
}
