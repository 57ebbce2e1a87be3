/*
 * Two block techniques. ScStarPlatinum turns a block into a punch rush built from config, with an
 * optional bullet-swatting guard and a cooldown. ScPlatinumWorld turns a block into a time stop,
 * then drives a timed sequence in Update. At 0.22 seconds into the stop it dashes toward the
 * nearest enemy, and at 0.4 seconds it starts a rush based on ScStarPlatinum.Spec with its own
 * values. For a player with Star Platinum evolved, LetsBaseRush decides whether the Star Platinum
 * rush may still fire.
 */
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScStarPlatinum : BlockTechnique
    {
        /// <summary>
        /// Live instances, so RearmAll can reset every cooldown.
        /// </summary>
        internal static readonly List<ScStarPlatinum> All = new List<ScStarPlatinum>();
        /// <summary>
        /// The time on Cine.Now's clock when the next rush is allowed; 0 means ready.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            if (player != null) { ScGuard.ClearPlayer(player); }
        }

        internal static void RearmAll()
        {
            // Clears every cooldown so the next block fires at once.
            foreach (var p in All) { if (p != null) { p.readyAt = 0f; } }
        }

        /// <summary>
        /// Reads the rush values from config, clamped to safe ranges: 1 to 60 hits over 0.2 to 4
        /// seconds, with length at least 1 and width at least 0.5.
        /// </summary>
        internal static RushSpec Spec()
        {
            return new RushSpec
            {
                Hits = Mathf.Clamp(ScCfg.SpHits.Value, 1, 60),
                Seconds = Mathf.Clamp(ScCfg.SpSeconds.Value, 0.2f, 4f),
                Damage = Mathf.Max(0f, ScCfg.SpDamage.Value),
                Length = Mathf.Max(1f, ScCfg.SpLength.Value),
                Width = Mathf.Max(0.5f, ScCfg.SpWidth.Value),
                Knock = 1.2f,
                FinalKnock = Mathf.Max(0f, ScCfg.SpFinalKnock.Value),
                HitSound = "sc_ora",
                FollowAim = true,
            };
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) { return; }
            // With Star Platinum evolved, this rush fires only when LetsBaseRush allows it.
            if (StandRules.Evolved(player, "Star Platinum") && !ScPlatinumWorld.LetsBaseRush(player)) { return; }
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) { return; }

            var spec = Spec();
            // The cooldown is set only when the rush actually starts, so a refused start costs
            // nothing. The cooldown is clamped to 0.5 to 7 seconds.
            if (!StandRush.Start(player, AimOwner(), spec)) { return; }
            readyAt = Cine.Now + Mathf.Clamp(ScCfg.SpCooldown.Value, 0.5f, 7f);

            float swat = Mathf.Clamp(ScCfg.SpSwatRadius.Value, 0f, 3f);
            // A swat radius of 0.05 or less turns the guard off; otherwise it covers the rush's
            // length for the rush's duration.
            if (swat > 0.05f)
            {
                ScGuard.Begin(player, ScGuard.Swat, Vector2.zero, Vector2.zero, swat, spec.Length, spec.Seconds);
            }
            ScLog.Once("sp_rush", string.Format("Star Platinum rush fired for the first time ({0} punches, bullet swat {1:0.0}).", spec.Hits, swat));
        }
    }

    public class ScPlatinumWorld : BlockTechnique
    {
        internal static readonly List<ScPlatinumWorld> All = new List<ScPlatinumWorld>();

        /// <summary>
        /// Seconds into the stop when the close-in dash runs.
        /// </summary>
        private const float CloseAt = 0.22f;
        /// <summary>
        /// Seconds into the stop when the rush starts; it must come after CloseAt so the dash
        /// happens first.
        /// </summary>
        private const float RushAt = 0.4f;

        private float readyAt;
        /// <summary>
        /// A value of -1 means no stop sequence is running.
        /// </summary>
        private float stopAt = -1f;
        /// <summary>
        /// The frame a stop began, so that frame's block does not also fire the base rush.
        /// </summary>
        private int stopFrame = -1;
        private bool closed;
        private bool rushed;
        private Vector2 stopAim = Vector2.right;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            if (player != null) { ScGuard.ClearPlayer(player); }
        }

        /// <summary>
        /// Besides clearing cooldowns, this cancels any stop sequence in progress.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (var p in All)
            {
                if (p == null) { continue; }
                p.readyAt = 0f;
                p.stopAt = -1f;
            }
        }

        /// <summary>
        /// True only when this player has a ScPlatinumWorld that is not evolved, did not start a
        /// stop this frame, is on cooldown and is not stopping time. In other words, the base rush
        /// fills the gap while the time stop recharges.
        /// </summary>
        internal static bool LetsBaseRush(Player p)
        {
            var w = p != null ? p.GetComponent<ScPlatinumWorld>() : null;
            if (w == null || StandRules.Evolved(p, "Platinum: The World")) { return false; }
            return w.stopFrame != Time.frameCount && Cine.Now < w.readyAt && !TimeStop.IsStopping(p);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) { return; }
            if (StandRules.Evolved(player, "Platinum: The World")) { return; }
            if (TimeStop.IsFrozen(player) || Cine.Now < readyAt) { return; }

            // The stop lasts 0.6 to 3 seconds.
            float hold = Mathf.Clamp(ScCfg.PwStopSeconds.Value, 0.6f, 3f);
            var options = new TimeStopOptions
            {
                HangOwnShots = true,
                FreezeBullets = true,
                DeferKnockback = true,
                ScreenTint = true,
                Tint = new Color(0.56f, 0.5f, 0.74f, 1f),
                BeginSound = "sc_stop",
                EndSound = "sc_resume",
            };
            // Nothing else changes unless TimeStop accepts the stop.
            if (!TimeStop.Begin(player, hold, options)) { return; }

            readyAt = Cine.Now + Mathf.Clamp(ScCfg.PwCooldown.Value, 0.5f, 7f);
            stopFrame = Time.frameCount;
            stopAt = Cine.Now;
            // The aim is stored now, as the fallback rush direction when no enemy is near later.
            stopAim = AimOwner();
            // Both phases are re-armed for this stop.
            closed = rushed = false;

            ScLog.Once("pw_stop", string.Format("Platinum: The World stopped time for the first time ({0:0.0}s).", hold));
        }

        private void Update()
        {
            if (stopAt < 0f || !IsLocal) { return; }
            // If the player dies or the stop ends early, the sequence is dropped.
            if (!Alive || !TimeStop.IsStopping(player))
            {
                stopAt = -1f;
                return;
            }

            // Time elapsed since the stop began, on the same clock as readyAt.
            float t = Cine.Now - stopAt;

            if (!closed && t >= CloseAt)
            {
                closed = true;
                CloseIn();
            }

            if (!rushed && t >= RushAt)
            {
                rushed = true;
                // Ends the sequence, so Update does nothing more until the next stop.
                stopAt = -1f;
                var target = ScAim.Nearest(player, transform.position, 6f, true);
                // Aims at the nearest enemy within 6 units, or at the stored block aim if there is
                // none.
                Vector2 dir = target != null ? ((Vector2)target.transform.position - (Vector2)transform.position).normalized : stopAim;

                // Starts from the Star Platinum spec, keeping its sound and FollowAim, then
                // overrides hits, time, damage and shape.
                var spec = ScStarPlatinum.Spec();
                spec.Hits = Mathf.Clamp(ScCfg.PwHits.Value, 1, 60);
                spec.Seconds = Mathf.Clamp(ScCfg.PwRushSeconds.Value, 0.2f, 4f);
                spec.Damage = Mathf.Max(0f, ScCfg.PwDamage.Value);
                spec.Length = 3.4f;
                spec.Width = 2.3f;
                spec.Knock = 1.0f;
                spec.FinalKnock = Mathf.Max(0f, ScCfg.PwFinalKnock.Value);

                if (StandRush.Start(player, dir, spec))
                {
                    // Uses the same swat radius setting as Star Platinum.
                    float swat = Mathf.Clamp(ScCfg.SpSwatRadius.Value, 0f, 3f);
                    if (swat > 0.05f)
                    {
                        ScGuard.Begin(player, ScGuard.Swat, Vector2.zero, Vector2.zero, swat, spec.Length, spec.Seconds);
                    }
                    ScLog.Once("pw_rush", string.Format("Platinum: The World rushed inside its stop for the first time ({0} punches).", spec.Hits));
                }
            }
        }

        /// <summary>
        /// Dashes toward the nearest enemy in range, which is at least 2. The dash stops 2.2 units
        /// short of the enemy and 0.7 units short of terrain, and is skipped when the result is
        /// under 0.6.
        /// </summary>
        private void CloseIn()
        {
            var from = (Vector2)transform.position;
            float range = Mathf.Max(2f, ScCfg.PwCloseRange.Value);
            var target = ScAim.Nearest(player, from, range, true);
            if (target == null) { return; }

            var to = (Vector2)target.transform.position - from;
            float gap = to.magnitude;
            float dist = gap - 2.2f;
            if (dist < 0.6f) { return; }

            Vector2 dir = to.normalized;
            // The cast is padded by 0.7 and the same 0.7 comes off its result. Example: an enemy 7
            // units away gives a dist of 4.8. A cast that reports 3.0 cuts that to 2.3, and that
            // is the dash.
            float wall = Technique.CastTerrain(from, dir, dist + 0.7f, out _) - 0.7f;
            dist = Mathf.Min(dist, wall);
            if (dist < 0.6f) { return; }

            // Dash speed is at least 10.
            ScMove.StartDash(player, dir, Mathf.Max(10f, ScCfg.PwCloseSpeed.Value), dist);
            ScLog.Once("pw_close", string.Format("Platinum: The World closed in inside its stop for the first time ({0:0.0} units).", dist));
        }
    }
}
