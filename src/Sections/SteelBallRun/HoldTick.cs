/*
 * Keeps a table of timed movement overrides, keyed by each local player's velocity component. A
 * Harmony prefix on PlayerVelocity.FixedUpdate calls Tick before every physics step, and Tick
 * rewrites the velocity according to the hold's mode. A hold ends when it expires, when the player
 * dies or is gone, or when the body stops being local.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Overrides the game's per-physics-step velocity for the short time a dash, hover or root must
    /// own the local body. A hold ends on expiry, death, or when the body is no longer local.
    /// </summary>
    internal static class SbHold
    {
        internal const int Dash = 1, Hover = 2, Root = 3;
        private sealed class Hold { public Player P; public int Mode; public Vector2 Vel; public float Until; }
        private static readonly Dictionary<PlayerVelocity, Hold> Active = new Dictionary<PlayerVelocity, Hold>();
        private static readonly List<PlayerVelocity> Done = new List<PlayerVelocity>();
        internal static bool Any { get { return Active.Count > 0; } }

        internal static void Start(Player p, int mode, float seconds, Vector2 velocity = default)
        {
            PlayerVelocity pv = p != null && p.data != null ? p.data.playerVel : null;
            // Only the local body is held.
            if (pv == null || !Util.Players.IsLocal(p.data)) return;
            // The indexer replaces any hold already on this body, so a new Start overrides its
            // mode, velocity and end time. The duration is floored at 0.02 s, so a value of 0 or
            // less still gives one short hold.
            Active[pv] = new Hold { P = p, Mode = mode, Vel = velocity, Until = Time.time + Mathf.Max(0.02f, seconds) };
        }

        internal static void Stop(Player p)
        {
            PlayerVelocity pv = p != null && p.data != null ? p.data.playerVel : null;
            if (pv != null) Active.Remove(pv);
        }

        internal static bool Is(Player p, int mode)
        {
            PlayerVelocity pv = p != null && p.data != null ? p.data.playerVel : null;
            Hold h;
            // This checks the end time itself, so an expired hold that Tick has not yet removed
            // already reads as inactive.
            return pv != null && Active.TryGetValue(pv, out h) && h.Mode == mode && Time.time < h.Until;
        }

        internal static void Clear() { Active.Clear(); }

        internal static void Tick(PlayerVelocity pv)
        {
            Hold h;
            if (!Active.TryGetValue(pv, out h)) return;
            Player p = h.P;
            if (p == null || p.data == null || p.data.dead || Time.time >= h.Until
                || !Util.Players.IsLocal(p.data)) { Active.Remove(pv); return; }
            // While the player is frozen, the hold is kept but not applied. Until is an absolute
            // time, so frozen time still counts toward expiry.
            if (StandverseCards.Core.TimeStop.IsFrozen(p) || SbNet.VelocityField == null) return;

            float dt = Time.fixedDeltaTime;
            Vector2 v = (Vector2)SbNet.VelocityField.GetValue(pv);
            switch (h.Mode)
            {
                // Dash replaces the whole velocity with the stored one plus an upward term of 20 ×
                // step. For example, that term is 0.4 when the step is 0.02 s.
                case Dash: v = h.Vel + Vector2.up * (20f * dt); p.data.sinceGrounded = 0f; break;
                case Hover:
                    // Hover keeps the current horizontal speed, discards the vertical speed and
                    // adds only the same upward term.
                    v = new Vector2(v.x, 0f) + Vector2.up * (20f * dt);
                    p.data.sinceGrounded = 0f; break;
                case Root: v = Vector2.up * (20f * dt); p.data.sinceGrounded = 0f; break;
            }
            SbNet.VelocityField.SetValue(pv, v);
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SbHoldPatch
    {
        private static void Prefix(PlayerVelocity __instance)
        {
            // Any lets the patch skip the dictionary lookup on each physics step when no hold
            // exists. Exceptions are caught, so a failing hold only logs a warning.
            if (!SbHold.Any || __instance == null) return;
            try { SbHold.Tick(__instance); }
            catch (System.Exception e) { SbLog.Warn("hold", "Movement hold failed: " + e.Message); }
        }
    }
}
