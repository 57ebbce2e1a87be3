/*
 * Shared helpers for the Diamond section: one-shot logging, a fixed colour palette, number
 * formatting for card text, and enemy targeting checks. DiAim checks for living, active players on
 * another team. Nearest and SafeOrigin defer terrain tests to Technique, and CanAct also asks
 * TimeStop whether a player is frozen.
 */
using System.Collections;
using System.Collections.Generic;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    internal static class DiLog
    {
        /// <summary>
        /// Seen and Warned are separate sets, so the same key can be logged once as info and once
        /// as a warning. Add returns false for a key already present, which suppresses repeats.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // The key is added before the logger is checked, so a message sent while Plugin.Log is
            // null is not retried later.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[DIAMOND IS UNBREAKABLE] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[DIAMOND IS UNBREAKABLE] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class DiColors
    {
        internal static readonly Color Pink     = new Color(1.00f, 0.50f, 0.85f, 1.00f);
        internal static readonly Color Diamond  = new Color(0.75f, 0.95f, 1.00f, 1.00f);
        internal static readonly Color Lilac    = new Color(0.85f, 0.55f, 1.00f, 1.00f);
        internal static readonly Color Blast    = new Color(1.00f, 0.60f, 0.25f, 1.00f);
        internal static readonly Color Void     = new Color(0.35f, 0.55f, 1.00f, 1.00f);
        internal static readonly Color Green    = new Color(0.45f, 1.00f, 0.45f, 1.00f);
        internal static readonly Color Teal     = new Color(0.35f, 0.95f, 0.75f, 1.00f);
        internal static readonly Color Moss     = new Color(0.30f, 0.85f, 0.35f, 1.00f);
        internal static readonly Color Paper    = new Color(1.00f, 0.92f, 0.72f, 1.00f);
        internal static readonly Color Ink      = new Color(1.00f, 0.78f, 0.35f, 1.00f);
        internal static readonly Color Volt     = new Color(1.00f, 0.92f, 0.30f, 1.00f);
        internal static readonly Color Olive    = new Color(0.60f, 0.78f, 0.35f, 1.00f);
        internal static readonly Color Amber    = new Color(1.00f, 0.74f, 0.22f, 1.00f);
        internal static readonly Color Highway  = new Color(0.72f, 0.56f, 0.95f, 1.00f);
        internal static readonly Color Bronze   = new Color(0.86f, 0.60f, 0.30f, 1.00f);
        internal static readonly Color Ratt     = new Color(0.62f, 0.70f, 0.36f, 1.00f);
        internal static readonly Color Melt     = new Color(0.70f, 0.86f, 0.30f, 1.00f);
        internal static readonly Color Enigma   = new Color(0.86f, 0.50f, 0.86f, 1.00f);

        /// <summary>
        /// Returns a copy of c with only the alpha replaced, for example a translucent Pink.
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }

    internal static class DiFmt
    {
        /// <summary>
        /// Values below 10 keep at most one decimal and larger ones round to whole numbers. So 2.5
        /// gives "2.5s", 3 gives "3s" and 12.4 gives "12s". Negative values always fall in the
        /// first branch.
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString(v < 10f ? "0.#" : "0");
        /// <summary>
        /// The sign is always written: 0.4 gives "+40%", -0.25 gives "-25%", and 0 gives "+0%".
        /// </summary>
        internal static string Pct(float frac) =>
            (frac >= 0f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(frac) * 100f) + "%";
        internal static string Ordinal(int n)
        {
            // 11, 12 and 13 (and 111–113) take "th" even though their last digit would pick
            // st/nd/rd. So 11 gives "11th", 22 gives "22nd" and 103 gives "103rd".
            int m = n % 100;
            string s = (m >= 11 && m <= 13) ? "th" :
                       n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th";
            return n + s;
        }
    }

    // ============================ AIM / TARGETING ==========================

    internal static class DiAim
    {
        /// <summary>
        /// Excludes the owner, teammates, dead players and inactive objects. A null owner or null
        /// target never counts as an enemy.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p) =>
            owner != null && p != null && p != owner && p.data != null
            && !p.data.dead && p.teamID != owner.teamID && p.gameObject.activeInHierarchy;

        internal static IEnumerable<Player> Enemies(Player owner)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) yield break;
            // Iterates over a copy of the player list, so the list can change while callers are
            // still enumerating. The method is lazy, and the PlayerManager checks run on the first
            // MoveNext.
            foreach (var p in new List<Player>(pm.players))
                if (IsEnemy(owner, p)) yield return p;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range, bool needClear = false)
        {
            Player best = null;
            // The search starts at the squared range, so only enemies within range qualify. With
            // range 5, anyone farther than 25 squared units is skipped. An equal distance replaces
            // the earlier pick.
            float bestd = range * range;
            foreach (var p in Enemies(owner))
            {
                Vector2 off = (Vector2)p.transform.position - from;
                float d = off.sqrMagnitude;
                if (d > bestd) continue;
                // The line-of-sight test is skipped when the enemy is within 0.1 units, where
                // normalizing the offset would be unreliable. A terrain hit on the straight line
                // disqualifies that enemy.
                if (needClear && d > 0.01f)
                {
                    if (Technique.CastTerrainHit(from, off.normalized, off.magnitude,
                                                 out Vector2 _, out Vector2 __)) continue;
                }
                bestd = d;
                best = p;
            }
            return best;
        }

        /// <summary>
        /// Counts as blocking for 0.3 seconds after the most recent block.
        /// </summary>
        internal static bool Blocking(Player p) =>
            p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;

        internal static Gun GunOf(Player p) =>
            p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;

        internal static float Scale(Player p) => Technique.DamageScale(GunOf(p));

        internal static bool Has(Player p, string title) => CardGate.Has(p, title);

        // The point, nudged onto open floor if the exact spot is inside terrain.
        internal static Vector2 SafeOrigin(Player p, Vector2 point)
        {
            if (p == null) return point;
            Vector2 from = p.transform.position;
            Vector2 off = point - from;
            float len = off.magnitude;
            // When the point is within 0.05 of the player, it returns the player's own position
            // instead of dividing by a near-zero length.
            return len < 0.05f ? from : Technique.Ahead(from, off / len, len);
        }

        /// <summary>
        /// Like IsEnemy's alive and active checks, but also fails while TimeStop reports the player
        /// frozen.
        /// </summary>
        internal static bool CanAct(Player p) =>
            p != null && p.data != null && !p.data.dead
            && p.gameObject.activeInHierarchy && !TimeStop.IsFrozen(p);
    }
}
