/*
 * Runs the Soft & Wet and Go Beyond Stands. Each technique, on its owner's machine, waits for its
 * timer and then aims at the nearest player in range. It calls SbSoftWet.Volley, which launches
 * bubble orbs in a fan from the Stand's position. SbSoftWet also handles shot hits: it slows the
 * target through SbNet.Status and plays the steal effect locally and on other clients. That RPC is
 * addressed to SbSoftWetEffect, so its body lives there. NextSteal holds the per-pair throttle
 * times, and Clear empties them.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbSoftWet
    {
        private static readonly Dictionary<long, float> NextSteal = new Dictionary<long, float>();

        /// <summary>
        /// True when the player holds either technique and that Stand has not evolved.
        /// </summary>
        internal static bool ShotsSteal(Player p) =>
            p != null && ((p.GetComponent<SbSoftWetEffect>() != null
                               && !StandRules.Evolved(p, "Soft & Wet"))
                          || (p.GetComponent<SbGoBeyondEffect>() != null
                               && !StandRules.Evolved(p, "Go Beyond")));

        // A shot hit steals the target's friction, at most once every 0.25 s
        // per owner and target.
        internal static void OnShotHit(Player owner, Player t, Vector2 at)
        {
            if (TimeStop.IsFrozen(owner)) { return; }
            // Packs both ids into one key, unique while target ids stay below 4096: owner 2 and
            // target 5 give 8197.
            long key = owner.playerID * 4096L + t.playerID;
            // A missing key leaves at0 at 0, so the first hit on a pair always passes.
            NextSteal.TryGetValue(key, out float at0);
            if (Time.time < at0) { return; }
            NextSteal[key] = Time.time + 0.25f;

            // Only the first status value is set, from SwShotSlow clamped to zero or more; the
            // other three are zero.
            SbNet.Status(t, Mathf.Max(0f, SbCfg.SwShotSlow.Value), 0f, 0f, 0f);
            // Played locally because RPC_Others skips the sender.
            SbStealFx(owner.playerID, t.playerID);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbSoftWetEffect), nameof(SbSoftWetEffect.SbStealFx), owner.playerID, t.playerID);
            }
            SbLog.Once("sw_steal", $"Soft & Wet: a shot stole player {t.playerID}'s friction for the first time.");
        }

        // RPC body lives on the technique class.
        private static void SbStealFx(int ownerID, int targetID) =>
            SbSoftWetEffect.SbStealFx(ownerID, targetID);

        internal static void Clear() { NextSteal.Clear(); }

        // Blow plunder bubbles at the target from the Stand's position: they
        // scatter in a small fan.
        internal static void Volley(Player owner, Player target, SbOrbKind kind, int n, float speed)
        {
            Vector2 from = StandSpirit.PositionOf(owner);
            Vector2 toward = (Vector2)target.transform.position - from;
            float baseAngle = Mathf.Atan2(toward.y, toward.x) * Mathf.Rad2Deg;
            for (int i = 0; i < n; i++)
            {
                // Spreads n bubbles evenly over ±28°: n = 3 gives −28°, 0° and +28°. A single
                // bubble flies straight, which also avoids dividing by n − 1 = 0.
                float a = (baseAngle + (n > 1 ? Mathf.Lerp(-28f, 28f, (float)i / (n - 1)) : 0f)) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                SbOrb.Launch(owner, kind, from, dir * speed, target);
            }
        }
    }

    // Soft & Wet technique: blows bubbles on a timer; hosts the steal effect RPC.
    public class SbSoftWetEffect : Technique
    {
        private static readonly List<SbSoftWetEffect> AllSw = new List<SbSoftWetEffect>();
        private float nextVolley;
        protected override void Awake() { base.Awake(); AllSw.Add(this); }
        private void OnDestroy() { AllSw.Remove(this); }

        internal static void RearmAll()
        {
            // Re-arming delays the first volley by 1 s after the battle starts.
            foreach (var sw in AllSw) { if (sw != null) { sw.nextVolley = Time.time + 1f; } }
        }

        private void Update()
        {
            if (!IsLocal || !Alive || Time.time < nextVolley) { return; }
            if (StandRules.Evolved(player, "Soft & Wet") || TimeStop.IsFrozen(player)) { return; }
            Player target = SbAim.Nearest(player, transform.position, Mathf.Max(3f, SbCfg.SwRange.Value));
            // With no target in range it retries in 0.25 s instead of waiting a full interval.
            if (target == null) { nextVolley = Time.time + 0.25f; return; }
            // Interval floored at 0.5 s; bubbles clamped to 1–6 and speed to at least 1.
            nextVolley = Time.time + Mathf.Max(0.5f, SbCfg.SwInterval.Value);
            SbSoftWet.Volley(player, target, SbOrbKind.Bubble,
                Mathf.Clamp(SbCfg.SwBubbles.Value, 1, 6), Mathf.Max(1f, SbCfg.SwSpeed.Value));
            SbLog.Once("sw_volley", "Soft & Wet: plunder bubbles blown for the first time.");
        }

        [UnboundRPC]
        public static void SbStealFx(int ownerID, int targetID)
        {
            Player o = Players.ById(ownerID);
            Player t = Players.ById(targetID);
            // Skipped when the target's body is hidden.
            if (o == null || t == null || !BodyVisibility.Visible(t)) { return; }
            Vector2 at = t.transform.position;
            Fx.Ring(at, 0.3f, 1.8f, SbColors.A(SbColors.Bubble, 0.85f), 0.22f);
            var bubble = Fx.Sprite("sb_bubble") ?? Visuals.GlowSprite;
            Vector2 dir = StandSpirit.PositionOf(o) - at;
            // A bubble drifts from the target toward the Stand, its speed 2.2 times the gap and
            // capped at 14.
            Fx.Drift(bubble, at, dir.normalized * Mathf.Min(14f, dir.magnitude * 2.2f), 0.45f,
                SbColors.A(Color.white, 0.85f), 0.6f, 90f, 15);
            Sfx.Play("sb_bubble", 0.4f, UnityEngine.Random.Range(1.1f, 1.3f));
        }
    }

    // Go Beyond technique: fires a single spinning bubble on a timer.
    public class SbGoBeyondEffect : Technique
    {
        private static readonly List<SbGoBeyondEffect> AllGb = new List<SbGoBeyondEffect>();
        private float nextShot;
        protected override void Awake() { base.Awake(); AllGb.Add(this); }
        private void OnDestroy() { AllGb.Remove(this); }

        internal static void RearmAll()
        {
            // Go Beyond waits 0.8 s after the battle starts.
            foreach (var gb in AllGb) { if (gb != null) { gb.nextShot = Time.time + 0.8f; } }
        }

        private void Update()
        {
            if (!IsLocal || !Alive || Time.time < nextShot) { return; }
            if (StandRules.Evolved(player, "Go Beyond") || TimeStop.IsFrozen(player)) { return; }
            Player target = SbAim.Nearest(player, transform.position, Mathf.Max(3f, SbCfg.GbRange.Value));
            if (target == null) { nextShot = Time.time + 0.25f; return; }
            nextShot = Time.time + Mathf.Max(0.5f, SbCfg.GbInterval.Value);
            // With one bubble Volley's fan collapses to a straight shot; speed is floored at 2.
            SbSoftWet.Volley(player, target, SbOrbKind.GoBeyond, 1, Mathf.Max(2f, SbCfg.GbSpeed.Value));
            SbLog.Once("gb_shot", "Go Beyond: a spinning bubble fired for the first time.");
        }
    }
}
