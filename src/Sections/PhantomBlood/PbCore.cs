/*
 * Shared presentation helpers for the Phantom Blood cards: a fixed color palette, log lines
 * printed once per key, and formatters for card stat text. PbColors.A returns a copy of a palette
 * color with a new alpha. PbLog keeps one static key set for the life of the process, so a given
 * key is logged at most once.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.PhantomBlood
{
    internal static class PbColors
    {
        internal static readonly Color Ripple = new Color(1f, 0.82f, 0.22f, 1f);
        internal static readonly Color RippleHot = new Color(1f, 0.96f, 0.7f, 1f);
        internal static readonly Color Sun = new Color(1f, 0.66f, 0.1f, 1f);
        internal static readonly Color Scarlet = new Color(1f, 0.28f, 0.12f, 1f);
        internal static readonly Color Blood = new Color(0.78f, 0.04f, 0.12f, 1f);
        internal static readonly Color BloodHot = new Color(1f, 0.32f, 0.3f, 1f);
        internal static readonly Color Stone = new Color(0.62f, 0.6f, 0.56f, 1f);
        internal static readonly Color Smoke = new Color(0.55f, 0.55f, 0.58f, 1f);
        internal static readonly Color Aja = new Color(1f, 0.14f, 0.2f, 1f);
        internal static readonly Color Sand = new Color(0.86f, 0.72f, 0.46f, 1f);
        internal static readonly Color SandDark = new Color(0.6f, 0.46f, 0.26f, 1f);
        internal static readonly Color Light = new Color(0.95f, 0.98f, 1f, 1f);
        internal static readonly Color Bubble = new Color(0.72f, 0.92f, 1f, 1f);
        internal static readonly Color Steel = new Color(0.78f, 0.8f, 0.86f, 1f);
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }

    internal static class PbLog
    {
        /// <summary>
        /// Once and WarnOnce share this set. Warnings are stored as "warn:" plus the key, so one
        /// key can log one info line and one warning.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        internal static void Once(string key, string message) { if (Seen.Add(key)) Plugin.Log?.LogInfo("[PHANTOM BLOOD] " + message); }
        internal static void WarnOnce(string key, string message) { if (Seen.Add("warn:" + key)) Plugin.Log?.LogWarning("[PHANTOM BLOOD] " + message); }
    }

    internal static class PbText
    {
        /// <summary>
        /// Values under 10 keep up to two decimals (2.5 gives "2.5s"). Larger values are rounded to
        /// whole seconds (12.4 gives "12s").
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.##" : "0") + "s"; }
        internal static string Num(float v) { return v.ToString("0.#"); }
        /// <summary>
        /// The share is a fraction with an explicit sign: 0.25 gives "+25%", -0.1 gives "-10%", and
        /// zero gives "+0%".
        /// </summary>
        internal static string Pct(float share) { return (share >= 0f ? "+" : "-") + Mathf.Abs(share * 100f).ToString("0") + "%"; }
        /// <summary>
        /// For example, (3, 1) gives "3 +1".
        /// </summary>
        internal static string PerCopy(int baseN, int perCopy) { return baseN + " +" + perCopy; }
    }
}
