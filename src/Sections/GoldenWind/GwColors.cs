/*
 * A shared read-only palette for the GOLDEN WIND visuals, plus A, which returns a copy of a colour
 * with only its alpha replaced. Every entry is fully opaque (alpha 1), so code that fades a colour
 * passes it through A. Because Color is a struct, A never changes the stored field.
 */
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // One palette for GOLDEN WIND.
    internal static class GwColors
    {
        internal static readonly Color Gold       = new Color(1f, 0.82f, 0.25f, 1f);
        internal static readonly Color PaleGold   = new Color(1f, 0.95f, 0.7f, 1f);
        internal static readonly Color Leaf       = new Color(0.45f, 0.95f, 0.35f, 1f);
        internal static readonly Color Vine       = new Color(0.3f, 0.75f, 0.25f, 1f);
        internal static readonly Color Zipper     = new Color(0.6f, 0.78f, 1f, 1f); // steel-blue seam
        internal static readonly Color Steel      = new Color(0.88f, 0.92f, 1f, 1f);
        internal static readonly Color Brass      = new Color(1f, 0.88f, 0.35f, 1f);
        internal static readonly Color Virus      = new Color(0.68f, 0.3f, 1f, 1f);
        internal static readonly Color Toxic      = new Color(0.7f, 1f, 0.3f, 1f);
        internal static readonly Color Distortion = new Color(1f, 0.45f, 0.85f, 1f);
        internal static readonly Color Replay     = new Color(0.62f, 0.55f, 1f, 1f);
        internal static readonly Color Digital    = new Color(0.5f, 1f, 0.95f, 1f);
        internal static readonly Color Tracer     = new Color(1f, 0.75f, 0.3f, 1f);
        internal static readonly Color Flame      = new Color(1f, 0.45f, 0.15f, 1f);
        internal static readonly Color Ladybug    = new Color(1f, 0.3f, 0.25f, 1f);
        internal static readonly Color Frog       = new Color(0.55f, 0.85f, 0.35f, 1f);
        internal static readonly Color Soft       = new Color(1f, 0.55f, 0.75f, 1f);
        internal static readonly Color SoftLight  = new Color(1f, 0.82f, 0.9f, 1f);
        internal static readonly Color Radar      = new Color(0.45f, 1f, 0.6f, 1f);

        /// <summary>
        /// Keeps r, g and b and swaps in the alpha: A(Gold, 0.5f) gives (1, 0.82, 0.25, 0.5). The
        /// alpha is not clamped here.
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }
}
