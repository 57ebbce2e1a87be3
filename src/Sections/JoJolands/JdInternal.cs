/*
 * Shared helpers for this section: logging that fires once per string key, a small colour palette
 * with an alpha override, and number formatting for card stat rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Sections.JoJolands
{
    internal static class JdLog
    {
        static readonly HashSet<string> Seen = new HashSet<string>();
        static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key already present, so each key logs at most once
            // per run. The key is still marked when Plugin.Log is null, and Warn keeps its own
            // set, so one key can be used in both.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[THE JOJOLANDS] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[THE JOJOLANDS] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class JdColors
    {
        internal static readonly Color Rain = new Color(0.55f, 0.70f, 1.0f, 1f);
        internal static readonly Color Robot = new Color(0.93f, 0.86f, 0.52f, 1f);
        internal static readonly Color Muscle = new Color(0.86f, 0.50f, 0.42f, 1f);
        internal static readonly Color Lime = new Color(0.72f, 0.88f, 0.50f, 1f);
        internal static readonly Color Ember = new Color(0.86f, 0.55f, 0.30f, 1f);
        internal static readonly Color Sand = new Color(0.80f, 0.70f, 0.52f, 1f);

        /// <summary>
        /// Keeps the RGB of c and replaces only the alpha.
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }

    internal static class JdFmt
    {
        /// <summary>Sub-10s values keep one decimal (1.2s, 0.8s); otherwise round.</summary>
        internal static string Secs(float v) { return v.ToString(v < 10 ? "0.#" : "0") + "s"; }
        /// <summary>
        /// Rounds to a whole number, so 8.6 shows as "9".
        /// </summary>
        internal static string Num(float v) { return v.ToString("0"); }
        /// <summary>A 0..1 fraction as a whole percentage: 0.25 -> "25%".</summary>
        internal static string Pct(float frac) { return Mathf.RoundToInt(frac * 100f) + "%"; }
    }
}
