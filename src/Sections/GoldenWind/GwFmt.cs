using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Rounding for card stats text: no "24.000002" torture in text boxes.
    internal static class GwFmt
    {
        /// <summary>
        /// Shows one optional decimal under 10 s and whole seconds from 10 s up: 2.5 gives "2.5s"
        /// and 12.4 gives "12s".
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        internal static string Num(float v) { return v.ToString("0"); }
        /// <summary>
        /// Takes a share, not a percent: 0.35 gives "35%".
        /// </summary>
        internal static string Pct(float share) { return Mathf.RoundToInt(share * 100f) + "%"; }
        /// <summary>
        /// Drops a trailing zero: 1.5 gives "x1.5" and 2 gives "x2".
        /// </summary>
        internal static string Mult(float m) { return "x" + m.ToString("0.#"); }
    }
}
