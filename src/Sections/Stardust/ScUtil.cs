/*
 * Small shared helpers for the Stardust code. ScLog writes an info line or a warning at most once
 * per key for the whole process. ScColors holds the ability palette with alpha and whitening
 * helpers, and ScFmt turns floats into short card text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // Logging dedupe: each key is logged only once, so repeated errors don't spam the log.
    internal static class ScLog
    {
        /// <summary>
        /// Once and Warn keep separate sets, so one key can still yield one info line and one
        /// warning.
        /// </summary>
        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a known key. The key is recorded even when Plugin.Log
            // is null, so that message is never written later.
            if (Seen.Add(key))
                Plugin.Log?.LogInfo("[STARDUST CRUSADERS] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key))
                Plugin.Log?.LogWarning("[STARDUST CRUSADERS] " + message +
                    " (further errors of this kind hidden)");
        }

        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();
    }

    internal static class ScColors
    {
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        internal static Color Lit(Color c, float whiten, float a)
        {
            // Color.Lerp clamps whiten to 0..1: Flame with 0.5 gives (1, 0.725, 0.55).
            Color k = Color.Lerp(c, Color.white, whiten);
            k.a = a;
            return k;
        }

        internal static readonly Color Platinum = new Color(0.58f, 0.38f, 1.00f, 1f);
        internal static readonly Color PlatinumWorld = new Color(0.78f, 0.55f, 1.00f, 1f);
        internal static readonly Color Gold = new Color(1.00f, 0.80f, 0.22f, 1f);
        internal static readonly Color Flame = new Color(1.00f, 0.45f, 0.10f, 1f);
        internal static readonly Color Ember = new Color(1.00f, 0.82f, 0.35f, 1f);
        internal static readonly Color Emerald = new Color(0.20f, 0.95f, 0.45f, 1f);
        internal static readonly Color Silver = new Color(0.86f, 0.90f, 0.98f, 1f);
        internal static readonly Color Thorn = new Color(0.78f, 0.32f, 0.92f, 1f);
        internal static readonly Color Bronze = new Color(0.95f, 0.60f, 0.28f, 1f);
        internal static readonly Color Sand = new Color(0.94f, 0.80f, 0.52f, 1f);
    }

    // Card wording: numbers rounded for display.
    internal static class ScFmt
    {
        /// <summary>
        /// 2.5 gives "2.5s", 4 gives "4s" and 12.7 gives "13s"; the current culture sets the
        /// decimal mark.
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }

        internal static string Num(float v) { return v.ToString("0"); }

        internal static string Pct(float frac)
        {
            // A plus sign is always added. 0.2 gives "+20%", while 0.125 gives "+12%" because
            // RoundToInt rounds halves to even.
            return "+" + Mathf.RoundToInt(frac * 100f) + "%";
        }
    }
}
