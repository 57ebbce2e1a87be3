/*
 * Shared look and text helpers: fixed opaque Color constants, two helpers that derive translucent
 * or lighter variants, and BzFmt for seconds, counts and percentages.
 */
using UnityEngine;

namespace StandverseCards.Sections.Bizarre {
    /// <summary>
    /// Every constant has alpha 1; use A or Lit for translucent variants.
    /// </summary>
    internal static class BzColors {
        internal static readonly Color Void = new Color(0.62f, 0.30f, 0.95f, 1f);
        internal static readonly Color VoidDeep = new Color(0.04f, 0.02f, 0.08f, 1f);
        internal static readonly Color Kraft = new Color(0.95f, 0.72f, 0.30f, 1f);
        internal static readonly Color Jade = new Color(0.30f, 0.95f, 0.62f, 1f);
        internal static readonly Color Lucky = new Color(1.00f, 0.82f, 0.25f, 1f);
        internal static readonly Color Magnet = new Color(0.45f, 0.80f, 1.00f, 1f);
        internal static readonly Color Grudge = new Color(0.90f, 0.08f, 0.16f, 1f);
        internal static readonly Color Iron = new Color(0.72f, 0.76f, 0.84f, 1f);
        internal static readonly Color Blood = new Color(0.78f, 0.05f, 0.10f, 1f);
        internal static readonly Color Space = new Color(0.55f, 0.60f, 1.00f, 1f);
        internal static readonly Color Kiss = new Color(1.00f, 0.42f, 0.66f, 1f);
        internal static readonly Color Balloon = new Color(0.98f, 0.36f, 0.42f, 1f);
        internal static readonly Color Water = new Color(0.25f, 0.62f, 1.00f, 1f);
        internal static readonly Color Ice = new Color(0.72f, 0.92f, 1.00f, 1f);
        internal static readonly Color Flesh = new Color(0.92f, 0.50f, 0.55f, 1f);
        internal static readonly Color Route = new Color(0.40f, 1.00f, 0.85f, 1f);

        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        /// <summary>
        /// Color.Lerp clamps whiten to 0..1 and also moves alpha toward white's 1, so alpha is set
        /// afterwards: Lit(Ice, 0.5, 0.4) gives (0.86, 0.96, 1, 0.4).
        /// </summary>
        internal static Color Lit(Color c, float whiten, float a) {
            Color l = Color.Lerp(c, Color.white, whiten);
            l.a = a;
            return l;
        }
    }

    internal static class BzFmt {
        /// <summary>
        /// Values under 10 keep one optional decimal: 2.5 gives "2.5s", 3 gives "3s" and 12.7 gives
        /// "13s"; the current culture picks the decimal separator.
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        internal static string Num(float v) { return v.ToString("0"); }
        internal static string Plus(float frac) { return "+" + Mathf.RoundToInt(frac * 100f) + "%"; }
        /// <summary>
        /// Shows a multiplier as its change from 1: 1.4 gives "+40%" and 0.75 gives "-25%".
        /// </summary>
        internal static string Mult(float m) { return (m >= 1f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(m - 1f) * 100f) + "%"; }
    }
}
