/*
 * Holds one dash per player ID in a static dictionary. StartDash adds or replaces a dash. A prefix
 * on PlayerVelocity.FixedUpdate then overwrites that body's velocity each physics step through
 * Tick, and a prefix on Gravity.FixedUpdate skips gravity while the dash lasts. Both act only on
 * locally controlled character data. Active lets both patches return at once when no dash exists.
 */
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>
    /// Finite, gravity-free dashes. Velocity is overridden and gravity skipped before each
    /// FixedUpdate, for the local body only. The patches never throw.
    /// </summary>
    internal static class SfMove
    {
        private sealed class Dash
        {
            public Vector2 Dir;
            public float Speed;
            public float Left;
            public float TimeLeft;
        }

        private static readonly Dictionary<int, Dash> Dashes = new Dictionary<int, Dash>();

        internal static int Active { get { return Dashes.Count; } }

        internal static void StartDash(Player p, Vector2 dir, float speed, float distance)
        {
            if (p == null || dir.sqrMagnitude < 0.0001f) return;
            float sp = Mathf.Max(5f, speed);
            float dist = Mathf.Max(0.5f, distance);
            // Speed has a floor of 5 and distance a floor of 0.5, and a new dash replaces any
            // running one for that player. For example, speed 20 and distance 10 give a time
            // budget of 10/20 × 1.6 + 0.05 = 0.85 s.
            Dashes[p.playerID] = new Dash { Dir = dir.normalized, Speed = sp, Left = dist, TimeLeft = dist / sp * 1.6f + 0.05f };
        }

        internal static bool IsDashing(Player p) { return p != null && Dashes.ContainsKey(p.playerID); }

        internal static void EndDash(Player p) { if (p != null) Dashes.Remove(p.playerID); }

        internal static void ClearAll() { Dashes.Clear(); }

        internal static void Tick(CharacterData data, ref Vector2 v)
        {
            Player p = data.player;
            // Only the local body is driven, and only if it has a dash recorded.
            if (p == null || !Players.IsLocal(data) || !Dashes.TryGetValue(p.playerID, out Dash d)) return;
            // Death or a time freeze cancels the dash without touching this step's velocity.
            if (data.dead || TimeStop.IsFrozen(p)) { Dashes.Remove(p.playerID); return; }
            v = d.Dir * d.Speed;
            d.Left -= d.Speed * Time.fixedDeltaTime;
            d.TimeLeft -= Time.fixedDeltaTime;
            // Both budgets shrink each physics step, and the dash continues while both stay
            // positive.
            if (d.Left > 0f && d.TimeLeft > 0f) return;
            Dashes.Remove(p.playerID);
            // On the final step only 40% of the dash velocity is kept as exit momentum: speed 20
            // leaves the body moving at 8.
            v *= 0.4f;
        }

        internal static bool SkipGravity(CharacterData data)
        {
            Player p = data != null ? data.player : null;
            // Uses the same local-body check as Tick, so gravity is skipped only where velocity is
            // being overridden.
            return p != null && Players.IsLocal(data) && Dashes.ContainsKey(p.playerID);
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class SfVelocityPatch
    {
        private static void Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
        {
            // With no active dashes, this returns before the try block and any lookup.
            if (SfMove.Active == 0 || ___data == null) return;
            try
            {
                // Velocity is not overridden while the player is not playing, not simulated or
                // kinematic.
                if ((!___data.isPlaying || !___simulated) || ___isKinematic) return;
                SfMove.Tick(___data, ref ___velocity);
            }
            catch (System.Exception ex) { SfLog.Warn("vel", "Movement patch: " + ex.Message); }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class SfGravityPatch
    {
        private static bool Prefix(CharacterData ___data)
        {
            if (SfMove.Active == 0 || ___data == null) return true;
            // Returning false skips the original Gravity.FixedUpdate. On an exception this returns
            // true, so gravity runs as usual.
            try { return !SfMove.SkipGravity(___data); }
            catch (System.Exception ex) { SfLog.Warn("grav", "Gravity patch: " + ex.Message); return true; }
        }
    }
}
