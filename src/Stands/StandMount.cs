/*
 * Shows a design as a mount beside a player for a limited time, through a component added to the
 * player's object when first needed. Show finds the design by key and calls Begin, which builds
 * the figure under its own root object and sets the end time. Each LateUpdate then eases the seat
 * toward a saddle point, sets facing from the player's smoothed velocity, fills the poser's
 * inputs, solves it and applies colours. The mount is torn down when time runs out, the player
 * dies or is missing, the component is disabled or destroyed, Hide is called, or an update throws.
 */
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Stands
{
    /// <summary>
    /// A Stand shown as a mount: the shape rides a saddle offset from the holder, turned by which way the
    /// holder is going.
    /// </summary>
    public class StandMount : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        private StandDesign design;
        private StandFigure figure;
        private GameObject root;
        /// <summary>
        /// Index of the design's ride clip, or -1 when it has none.
        /// </summary>
        private int clip = -1;
        private float facing = 1f;
        /// <summary>
        /// Cine.Now time at which the mount ends.
        /// </summary>
        private float until;
        /// <summary>
        /// clock keeps running across showings, while poseClock restarts whenever Begin builds a
        /// new figure.
        /// </summary>
        private float clock;
        private float poseClock;
        private float nextSort;
        /// <summary>
        /// When set, the next visible frame jumps to the saddle and clears velocities instead of
        /// easing.
        /// </summary>
        private bool snap = true;
        private Vector2 pos, vel, lastOwner, ownerVel;

        /// <summary>Shows the design's mount for a while; false if that design is unknown or its art is missing.</summary>
        internal static bool Show(Player p, string key, float seconds)
        {
            if (p == null) return false;
            var d = StandDesigns.ByKey(key);
            if (d == null) { Core.StandLog.Once("mount_missing_" + key, "No Stand mount design '" + key + "' (sv/art/stands/" + key + ".py)."); return false; }
            // Reuses an existing component on the player, so a player has at most one mount from
            // Show.
            return (p.GetComponent<StandMount>() ?? p.gameObject.AddComponent<StandMount>()).Begin(d, seconds);
        }

        internal static void Hide(Player p)
        {
            var m = p != null ? p.GetComponent<StandMount>() : null;
            if (m != null) m.Teardown();
        }

        internal static bool Showing(Player p)
        {
            var m = p != null ? p.GetComponent<StandMount>() : null;
            return m != null && m.root != null && Cine.Now < m.until;
        }

        private bool Begin(StandDesign d, float seconds)
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            // The length is clamped to 0.1 to 60 seconds and replaces any earlier end time.
            until = Cine.Now + Mathf.Clamp(seconds, 0.1f, 60f);
            // The same design already shown only gets the new end time, keeping its figure and
            // pose.
            if (design == d && root != null) return true;
            Teardown();
            design = d;
            Sprite[] parts, glows;
            // If the sprites fail, root stays null, so Showing is false and a later Begin rebuilds
            // even for this design.
            if (!d.TryGetSprites(d.Atlas, out parts, out glows)) return false;
            root = new GameObject("SV_StandMount");
            figure = new StandFigure(d, root.transform, parts, glows);
            clip = d.ClipIndex("ride");
            poseClock = 0f;
            nextSort = 0f;
            snap = true;
            Core.StandLog.Once("mount_" + d.Key, string.Format("Stand mount '{0}' shown for the first time ({1} parts).", d.Key, d.Count));
            return true;
        }

        private void Teardown()
        {
            if (root != null) Destroy(root);
            root = null; figure = null; design = null;
        }

        private void OnDisable() { Teardown(); }
        private void OnDestroy() { Teardown(); }

        private void LateUpdate()
        {
            try
            {
                if (root == null) return;
                // Expiry, death or a lost player removes the figure.
                if (Cine.Now >= until || player == null || data == null || data.dead) { Teardown(); return; }

                bool visible = Core.BodyVisibility.Visible(player);
                if (root.activeSelf != visible) root.SetActive(visible);
                // Hidden frames set snap, so the mount reappears at the saddle instead of sliding
                // from where it vanished.
                if (!visible) { snap = true; return; }

                // While time is frozen for the player, dt is 0, so the clocks stop and the
                // smoothing below is skipped.
                float dt = Core.TimeStop.IsFrozen(player) ? 0f : Time.deltaTime;
                clock += dt;
                poseClock += dt;
                var style = design.Style;
                // The player's scale is clamped before the style size applies; a lossy scale of 3
                // counts as 2.2.
                float s = Mathf.Clamp(Mathf.Abs(player.transform.lossyScale.x), 0.7f, 2.2f) * style.Size;
                var owner = (Vector2)player.transform.position;

                // The seat follows the holder's recent velocity, smoothed so a stutter of speed does not turn the shape.
                if (snap) ownerVel = Vector2.zero;
                else if (dt > 0f) ownerVel = Vector2.Lerp(ownerVel, (owner - lastOwner) / dt, 1f - Mathf.Exp(-10f * dt));
                lastOwner = owner;
                // Between -0.6 and 0.6 facing keeps its last value, so slow drift does not flip
                // the mount.
                if (ownerVel.x > 0.6f) facing = 1f;
                else if (ownerVel.x < -0.6f) facing = -1f;

                // The saddle sits SaddleX behind the holder on the facing side and SaddleY below,
                // scaled by s.
                var want = owner - new Vector2(facing * style.SaddleX, style.SaddleY) * s;
                var prev = pos;
                // A snap also resets the poser, so no motion carries over from an earlier showing.
                if (snap) { pos = want; vel = Vector2.zero; figure.P.Reset(); }
                else if (dt > 0f)
                {
                    // The seat catches up quickly, at about 0.39 of the gap per frame at 60 fps,
                    // while its velocity is smoothed more slowly.
                    pos = Vector2.Lerp(pos, want, 1f - Mathf.Exp(-30f * dt));
                    vel = Vector2.Lerp(vel, (pos - prev) / dt, 1f - Mathf.Exp(-8f * dt));
                }
                snap = false;

                root.transform.position = new Vector3(pos.x, pos.y, 0f);
                // A negative x scale mirrors the whole figure when facing left.
                root.transform.localScale = new Vector3(facing * s, s, 1f);

                var p = figure.P;
                p.T = clock;
                p.Dt = dt;
                p.Pose = clip >= 0 ? StandPoser.Clip : StandPoser.Idle;   // No ridden clip: the idle pose holds.
                p.ClipIndex = clip;
                p.Turn = 0f;
                p.PoseTime = poseClock;
                // Remaining time plus elapsed time gives the full showing length, with 0.1 as a
                // floor.
                p.PoseLen = Mathf.Max(0.1f, until - Cine.Now + poseClock);
                p.U = 0f;
                p.Aim = Vector2.right;
                p.RushDir = Vector2.right;
                // Velocity is divided by s and turned by facing, so moving forward reads as
                // positive x in the figure's space.
                p.Vel = new Vector2(vel.x / s * facing, vel.y / s);
                p.Solve();

                var theme = Core.StandRules.Theme(player);
                // With no opacity setting, full opacity is used.
                float op = Mathf.Clamp01(Core.StandCore.SpiritOpacity != null ? Core.StandCore.SpiritOpacity.Value : 1f);
                // The glow uses the theme colour moved a quarter of the way toward white.
                figure.Apply(style.Alpha * op, Color.Lerp(theme, Color.white, 0.25f), style.Glow * op, 1f, theme, op);
                // The mount is re-sorted twice a second and always behind the body.
                if (Cine.Now >= nextSort) { nextSort = Cine.Now + 0.5f; figure.Sort(player, false); }
            }
            catch (System.Exception e)
            {
                Core.StandLog.Warn("mount", "Stand mount update failed: " + e.Message);
                // A failed frame removes the mount rather than retrying on every later frame.
                Teardown();
            }
        }
    }
}
