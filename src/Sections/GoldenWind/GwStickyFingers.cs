/*
 * Blocking moves the owner to the farthest open spot along the aim and hurts enemies near the
 * path. It can then open a short return window, during which another block press moves the owner
 * back to where the zip started. OnBlock checks state and calls Zip, which searches for a landing
 * point, runs Cut on that segment, then calls GwZipRpc locally and on other clients so every
 * client moves the player and draws the seam. Update watches local input during the window and
 * calls ZipBack, which reuses Cut and the same RPC. returnUntil doubles as the open-window flag,
 * with zero meaning closed.
 */
using System;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Blocking zips the user forward along the aim, cutting enemies on the path. For a short
    /// window afterwards, pressing block again zips back to the starting point.
    /// </summary>
    public class GwStickyFingers : GwBlockTechnique
    {
        /// <summary>
        /// Start position recorded before the zip; ZipBack aims for it.
        /// </summary>
        private Vector2 returnTo;
        /// <summary>
        /// Time the return window closes, or 0 when none is open. While it is open, OnBlock refuses
        /// a fresh zip.
        /// </summary>
        private float returnUntil;
        /// <summary>
        /// Earliest time a press counts as a return, 0.12s after the zip, so a press right after
        /// zipping is not read as a return.
        /// </summary>
        private float returnFrom;

        /// <summary>
        /// The checks run in order: Ari Ari present, evolved or unable to act, return window still
        /// open, cooldown not ready. Any of them ends the call before anything moves.
        /// </summary>
        protected override void OnBlock()
        {
            if (GetComponent<GwAriAri>() != null) return;
            if (StandRules.Evolved(player, "Sticky Fingers") || !CanAct) return;
            if (Cutscene.Cine.Now < returnUntil) return;
            if (!Ready) return;
            Vector2 from = player.transform.position;
            // Return window length is clamped to 0..3 seconds; a config value of 5 gives 3.
            float hold = Mathf.Clamp(GwCfg.SfReturnWindow.Value, 0f, 3f);
            // A failed zip returns before StartCooldown, so a blocked attempt costs no cooldown.
            if (!Zip(player, AimOwner(), false, hold)) return;
            // The window only opens when it is longer than 0.05s. For example, hold 1.5 at Now 10
            // gives presses from 10.12 until 11.5.
            if (hold > 0.05f)
            {
                returnTo = from;
                returnUntil = Cutscene.Cine.Now + hold;
                returnFrom = Cutscene.Cine.Now + 0.12f;
            }
            StartCooldown(GwCfg.SfCooldown.Value);
            GwLog.Once("sf_zip", "Sticky Fingers zipped through (player " + player.playerID + ").");
        }

        /// <summary>Pressing the button again while the window is open turns back through the seam.</summary>
        private void Update()
        {
            // Only the owning client with live input goes past this line; the window check comes
            // first so closed windows cost nothing.
            if (returnUntil <= 0f || !IsLocal || data == null || data.input == null) return;
            if (Cutscene.Cine.Now >= returnUntil) { returnUntil = 0f; return; }
            if (Cutscene.Cine.Now < returnFrom || !data.input.shieldWasPressed || !CanAct) return;
            // The window is cleared before ZipBack runs, so one press uses it up even when the
            // return is refused.
            returnUntil = 0f;
            if (ZipBack())
                GwLog.Once("sf_back", "Sticky Fingers zipped back through the open zipper (player " + player.playerID + ").");
        }

        /// <summary>Zips back to the starting point if it is still open and far enough away.</summary>
        private bool ZipBack()
        {
            Vector2 now = player.transform.position;
            // The return is refused if the start point is now blocked by terrain or falls outside
            // the map bounds, using the same radius and -1.2 margin as Zip.
            if (Technique.OverlapsTerrain(returnTo, Players.Radius(player) * 0.95f) || !MapBounds.Contains(returnTo, -1.2f)) return false;
            Vector2 leg = returnTo - now;
            // A squared length under 0.04 means the owner is within 0.2 units of the start, so
            // there is nothing to zip back across.
            if (leg.sqrMagnitude < 0.04f) return false;
            Cut(player, now, returnTo, leg.normalized, false);
            // Hold 0 is passed so the return leg's seam gets no hold time.
            GwZipRpc(player.playerID, now.x, now.y, returnTo.x, returnTo.y, 0f);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwStickyFingers), nameof(GwZipRpc), new object[] { player.playerID, now.x, now.y, returnTo.x, returnTo.y, 0f });
            return true;
        }

        /// <summary>
        /// Closes any open return window when a point resets.
        /// </summary>
        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            returnUntil = 0f;
        }

        /// <summary>Moves the owner to the farthest open spot along dir, cutting enemies on the way.</summary>
        internal static bool Zip(Player owner, Vector2 dir, bool combo, float hold = 0f)
        {
            // The RPC does the actual move; this method only picks the landing spot and applies
            // cuts.
            Vector2 from = owner.transform.position;
            // A near-zero aim falls back to zipping right.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            float want = Mathf.Clamp(GwCfg.SfDistance.Value, 1.5f, 20f);
            float r = Players.Radius(owner) * 0.95f;
            Vector2 land = from;
            bool found = false;
            // The scan runs from the farthest distance inward in 0.3 steps down to about 1.2 and
            // stops at the first spot inside bounds and clear of terrain. With want 6 it tries 6,
            // 5.7, 5.4 and so on.
            for (float dist = want; dist >= 1.2f; dist -= 0.3f)
            {
                Vector2 c = from + d * dist;
                if (MapBounds.Contains(c, -1.2f) && !Technique.OverlapsTerrain(c, r)) { land = c; found = true; break; }
            }
            if (!found)
            {
                // No open spot: sparks, and the zip does not take.
                Fx.Sparks(from + d * 0.8f, d, 90f, 5, 3f, 7f, GwColors.A(GwColors.Zipper, 0.8f), 0.2f, 0.08f);
                return false;
            }

            // Cut uses the start and landing points before the move happens, so enemies anywhere
            // along the whole path are checked.
            Cut(owner, from, land, d, combo);
            GwZipRpc(owner.playerID, from.x, from.y, land.x, land.y, hold);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwStickyFingers), nameof(GwZipRpc), new object[] { owner.playerID, from.x, from.y, land.x, land.y, hold });
            return true;
        }

        /// <summary>
        /// Enemies near the zip path are cut, or, in a combo, handed on to Arrivederci.
        /// </summary>
        private static void Cut(Player owner, Vector2 origin, Vector2 land, Vector2 d, bool combo)
        {
            // Hit width is at least 0.2, and damage is never negative before the owner's scale is
            // applied.
            float reach = Mathf.Max(0.2f, GwCfg.SfRadius.Value);
            float dmg = Mathf.Max(0f, GwCfg.SfDamage.Value) * GwOwn.Scale(owner);
            foreach (Player e in GwAim.Enemies(owner))
            {
                // An enemy counts as on the path when its distance to the segment is at most reach
                // plus half its radius. With reach 1 and radius 1, that is 1.5.
                if (Bullets.DistanceToSegment(e.transform.position, origin, land) > reach + Players.Radius(e) * 0.5f) continue;
                // In a combo, enemies get no damage here; they are passed to Arrivederci instead.
                if (combo) GwArrivederci.AddZip(owner, e, true);
                else if (GwNet.Hit(owner, e, d, dmg))
                {
                    // The cut effect is shown only when GwNet.Hit reports a hit. It runs locally
                    // and, when networked, on other clients.
                    GwUnzipCutRpc(e.playerID, d.x, d.y);
                    if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwStickyFingers), nameof(GwUnzipCutRpc), new object[] { e.playerID, d.x, d.y });
                }
            }
        }

        /// <summary>Shows the cut on a struck target.</summary>
        [UnboundRPC]
        public static void GwUnzipCutRpc(int targetID, float dx, float dy)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null) return;
            Vector2 at = target.transform.position;
            Vector2 d = new Vector2(dx, dy);
            // The slash is drawn across the direction of travel, 1.1 units to each side of the
            // target.
            Vector2 sideways = new Vector2(-d.y, d.x).normalized;
            GwFx.Lash(at - sideways * 1.1f, at + sideways * 1.1f, GwColors.Zipper, GwColors.Steel, 0.14f, 0.25f);
            Fx.Flash(at, 1.6f, GwColors.A(GwColors.Steel, 0.85f), 0.14f);
            Fx.Sparks(at, d, 70f, 6, 5f, 11f, GwColors.A(GwColors.Zipper, 0.9f), 0.25f, 0.1f);
        }

        /// <summary>
        /// Runs on every client; a missing or dead owner is ignored.
        /// </summary>
        [UnboundRPC]
        public static void GwZipRpc(int ownerID, float ox, float oy, float lx, float ly, float hold)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 from = new Vector2(ox, oy);
            Vector2 land = new Vector2(lx, ly);
            Vector2 d = land - from;
            // Travel direction falls back to right when start and landing coincide, which matches
            // ZipBack's zero-length guard.
            Vector2 dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            try
            {
                // The stand's front position is read before the warp, so the beam runs from the
                // old stand position to the start point.
                Vector2 at = StandSpirit.FrontOf(owner);
                Warp.MoveTo(owner, land);
                // Only the owning client sets the carry velocity, and it is never negative.
                if (Players.IsLocal(owner.data)) GwNet.SetOwnVelocity(owner, dir * Mathf.Max(0f, GwCfg.SfCarry.Value));
                GwZipSeam.Spawn(from, land, Mathf.Clamp(hold, 0f, 3f));
                Fx.Beam(at, from, 0.18f, GwColors.A(GwColors.Steel, 0.8f), 0.12f);
                StandSpirit.Play(owner, "zip", 0.5f, dir, null);
                Sfx.Play("gw_zip", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
            }
            catch (Exception ex) { GwLog.Warn("Zip", ex); }
        }
    }
}
