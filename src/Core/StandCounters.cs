using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Core
{
    // Timed per-player states (ERASED, SILENCED), per-frame guarded-hit marks and the
    // return-to-zero event. Times are compared against Cine.Now.
    internal static class StandCounters
    {
        // ---- ERASED --------------------------------------------------------------------
        // Player ID -> time until which the player is erased.
        private static readonly Dictionary<int, float> ErasedUntil = new Dictionary<int, float>();

        internal static void SetErased(int playerID, float until) { ErasedUntil[playerID] = until; }
        internal static void ClearErased(int playerID) { ErasedUntil.Remove(playerID); }
        internal static void ClearAllErased() { ErasedUntil.Clear(); }

        internal static bool IsErased(Player p)
        {
            float until;
            // The Count check skips the lookup when nobody is erased; an entry only counts while
            // Now is strictly before its time.
            return p != null && ErasedUntil.Count > 0 && ErasedUntil.TryGetValue(p.playerID, out until)
                   && global::StandverseCards.Cutscene.Cine.Now < until;
        }

        internal static float ErasedFor(Player p)
        {
            float until;
            // Never negative: an expired entry gives 0.
            return p != null && ErasedUntil.TryGetValue(p.playerID, out until)
                ? Mathf.Max(0f, until - global::StandverseCards.Cutscene.Cine.Now) : 0f;
        }

        // Rules that let a dealer's hits through an ERASED victim; one returning true is enough.
        private static readonly List<Func<Player, bool>> EraseIgnorers = new List<Func<Player, bool>>();
        internal static void RegisterEraseIgnorer(Func<Player, bool> rule)
        {
            // The same delegate is registered once only.
            if (rule != null && !EraseIgnorers.Contains(rule)) EraseIgnorers.Add(rule);
        }

        internal static bool IgnoresErase(Player dealer)
        {
            if (dealer == null || EraseIgnorers.Count == 0) return false;
            foreach (Func<Player, bool> rule in EraseIgnorers)
                try { if (rule(dealer)) return true; } catch (Exception e) { StandLog.Warn("erase_ignorer", "Erase ignorer rule: " + e.Message); }
            return false;
        }

        // A hit is skipped when the victim is erased and the dealer has no ignore rule.
        internal static bool SkipsHit(Player victim, Player dealer)
        {
            return IsErased(victim) && !IgnoresErase(dealer);
        }

        internal static event Action<Vector2> ErasedHitSkipped;
        internal static void RaiseErasedHitSkipped(Vector2 at)
        {
            // A throwing handler is logged instead of breaking the hit.
            try { ErasedHitSkipped?.Invoke(at); }
            catch (Exception e) { StandLog.Warn("erased_skip_cb", "ErasedHitSkipped handler: " + e.Message); }
        }

        // Hits marked as guarded during the current frame.
        private static readonly HashSet<int> Guarded = new HashSet<int>();
        private static int guardedFrame = -1;
        internal static int Guards;
        internal static void MarkGuarded(ProjectileHit h)
        {
            if (h == null) return;
            // The mark set is cleared lazily on the first mark of a new frame, so marks never
            // carry across frames.
            if (guardedFrame != Time.frameCount) { Guarded.Clear(); guardedFrame = Time.frameCount; }
            Guarded.Add(h.GetInstanceID());
        }
        internal static bool WasGuarded(ProjectileHit h)
        {
            // The frame check makes marks from an earlier frame report false even when the set was
            // not cleared.
            return guardedFrame == Time.frameCount && h != null && Guarded.Contains(h.GetInstanceID());
        }

        // ---- RTZ -------------------------------------------------------------------------
        // Raised when a player returns to zero; handlers get the returner and the attacker.
        internal static event Action<Player, Player> ReturnedToZero;
        internal static void RaiseReturnedToZero(Player returner, Player attacker)
        {
            try { ReturnedToZero?.Invoke(returner, attacker); }
            catch (Exception e) { StandLog.Warn("rtz_cb", "ReturnedToZero handler: " + e.Message); }
        }

        // ---- SILENCED --------------------------------------------------------------------
        // Player ID -> time until which the player's Stand is silenced; only ever extended.
        private static readonly Dictionary<int, float> SilencedUntil = new Dictionary<int, float>();

        internal static void SilenceStand(int playerID, float until)
        {
            float cur;
            // A shorter silence never cuts an existing longer one.
            if (!SilencedUntil.TryGetValue(playerID, out cur) || until > cur) SilencedUntil[playerID] = until;
        }

        internal static bool IsStandSilenced(Player p)
        {
            float until;
            return p != null && SilencedUntil.Count > 0 && SilencedUntil.TryGetValue(p.playerID, out until)
                   && global::StandverseCards.Cutscene.Cine.Now < until;
        }

        /// <summary>
        /// Expired entries stay until ResetPoint, so this can be true when nobody is still
        /// silenced.
        /// </summary>
        internal static bool AnySilenced { get { return SilencedUntil.Count > 0; } }

        // Point boundary: timers and guard marks don't carry over.
        internal static void ResetPoint()
        {
            ErasedUntil.Clear();
            SilencedUntil.Clear();
            Guarded.Clear();
            // Resetting the frame makes WasGuarded false until the next mark.
            guardedFrame = -1;
        }
    }
}
