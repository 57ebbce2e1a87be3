/*
 * Stages one player's stand figure over several frames: Teleport loads a script into a per-player
 * driver component and hides the figure, then Update walks the steps Appear, Playing and Home and
 * ends in Idle. Every path that leaves a script early (Stop, OnDisable, a missing spirit after
 * Update's check, or an exception in Update) drops to Idle, and all but the missing-spirit case
 * show the figure again. SnapHome cuts a running clip short and reuses the Home step. Clip timing
 * runs on Cine.Now and is pushed back while the owner is frozen in stopped time.
 */
using System;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StardustFoes
{
    // Runs one player's StandSpirit figure through a small script: appear at a spot and play a
    // clip, optionally play a follow-up clip toward a target, then optionally snap back home.
    // The spirit is looked up by player and never stored, so when it is gone the driver simply
    // finds nothing to do.
    public class SxFigureDriver : MonoBehaviour
    {
        /// <summary>
        /// Idle is the resting state: Update does nothing until Teleport or SnapHome sets another
        /// step.
        /// </summary>
        private enum Step
        {
            Idle,
            Appear,
            Playing,
            Home,
        }

        private Player player;
        private Step step;
        private string clip, next;
        /// <summary>
        /// endAt is the Cine.Now deadline of the clip that is playing in the Playing step.
        /// </summary>
        private float secs, nextSecs, endAt;

        /// <summary>
        /// point is where the figure appears; dir runs from point to the follow-up target as it
        /// stood when Teleport ran.
        /// </summary>
        private Vector2 point, dir;
        private Player nextTarget;
        private bool home;

        // The Appear and Home steps wait until the frame after they were set.
        private int stepFrame;

        /// <summary>
        /// Calling again on a player with a running script replaces it, including any follow-up
        /// clip that has not played yet.
        /// </summary>
        internal static void Teleport(Player p, string clipName, float seconds, Vector2 at,
            bool snapHome, string then = null, float thenSeconds = 0f,
            Player thenTarget = null)
        {
            if (p == null || StandSpirit.Of(p) == null)
                return;
            var d = p.GetComponent<SxFigureDriver>() ?? p.gameObject.AddComponent<SxFigureDriver>();
            d.player = p;
            d.clip = clipName;
            // The clip length is clamped to 0.1 to 30 seconds, so a 0.03 request plays for 0.1.
            d.secs = Mathf.Clamp(seconds, 0.1f, 30f);
            d.point = at;
            d.home = snapHome;
            d.next = then;
            d.nextSecs = Mathf.Clamp(thenSeconds, 0.1f, 5f);
            d.nextTarget = thenTarget;
            // Without a target dir stays zero, so a fallback follow-up plays at point itself.
            d.dir = thenTarget != null ? (Vector2)thenTarget.transform.position - at : Vector2.zero;
            StandSpirit.Of(p).Hide();
            d.step = Step.Appear;
            d.stepFrame = Time.frameCount;
        }

        /// <summary>
        /// Without a driver this only cancels the clip and leaves the figure visible.
        /// </summary>
        internal static void SnapHome(Player p)
        {
            var d = p != null ? p.GetComponent<SxFigureDriver>() : null;
            var spirit = StandSpirit.Of(p);
            if (spirit == null) return;
            spirit.Cancel();
            if (d == null) return;
            spirit.Hide();
            d.step = Step.Home;
            d.stepFrame = Time.frameCount;
        }

        // Stand down: no walk home, but no stale activity either.
        internal static void Stop(Player p)
        {
            var d = p != null ? p.GetComponent<SxFigureDriver>() : null;
            if (d == null) return;
            d.step = Step.Idle;
            var spirit = StandSpirit.Of(p);
            if (spirit != null) spirit.Show();
        }

        private void Update()
        {
            if (step == Step.Idle) return;
            var spirit = StandSpirit.Of(player);
            if (spirit == null || player == null)
            {
                step = Step.Idle;
                return;
            }
            try
            {
                // While the owner is frozen, endAt moves later by TimeStop.Shift of the frame
                // time, so the clip waits out the stop.
                if (TimeStop.IsFrozen(player)) endAt += TimeStop.Shift(Time.deltaTime);
                if ((step == Step.Appear || step == Step.Home) && Time.frameCount <= stepFrame)
                    return;
                switch (step)
                {
                    case Step.Appear:
                        StandSpirit.PlayAt(player, clip, secs, point);
                        spirit.Show();
                        endAt = Cine.Now + secs;
                        step = Step.Playing;
                        break;
                    case Step.Playing:
                        if (Cine.Now < endAt) break;
                        if (next != null)
                        {
                            // If the target is gone or dead, the clip plays at the spot where it
                            // stood when Teleport ran.
                            bool pointed = nextTarget != null && SxNet.Alive(nextTarget)
                                ? StandSpirit.Play(player, next, nextSecs, dir, nextTarget)
                                : StandSpirit.PlayAt(player, next, nextSecs, point + dir);
                            next = null;
                            // A follow-up that did not point leaves no wait, so the next frame
                            // goes straight on to Home or Idle.
                            endAt = Cine.Now + (pointed ? nextSecs : 0f);
                        }
                        else if (home)
                        {
                            spirit.Cancel();
                            spirit.Hide();
                            step = Step.Home;
                            stepFrame = Time.frameCount;
                        }
                        else
                        {
                            step = Step.Idle;              // the figure stays where it went
                        }
                        break;
                    case Step.Home:
                        spirit.Show();
                        step = Step.Idle;
                        break;
                }
            }
            catch (Exception e)
            {
                step = Step.Idle;
                spirit.Show();                             // a body hidden by hand must never stay hidden
                SxLog.Warn("figure_driver", "Stand figure move: " + e.Message);
            }
        }

        /// <summary>
        /// Disabling mid-script ends it and shows the figure; an idle driver leaves the figure
        /// alone.
        /// </summary>
        private void OnDisable()
        {
            if (step == Step.Idle) return;
            step = Step.Idle;
            var spirit = StandSpirit.Of(player);
            if (spirit != null) spirit.Show();
        }
    }
}
