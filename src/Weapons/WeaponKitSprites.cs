/*
 * Produces white alpha-mask sprites by sampling a distance function once per pixel: positive
 * inside the shape, negative outside. Colour comes later from the tint on `Image.color`. The ring
 * and bar sprites are built lazily on first access, and each pip shape is cached by its clamped
 * index, so each texture is generated at most once per session.
 */
using UnityEngine;

namespace StandverseCards.Weapons
{
    /// <summary>
    /// Anti-aliased white shapes for the ammo kit, drawn with signed distance
    /// fields.
    /// </summary>
    internal static class WeaponKitSprites
    {
        private const int PipPx = 64;
        private const int RingPx = 128;
        private static Sprite ring, bar;
        /// <summary>
        /// One cache slot per shape index from 0 to 4.
        /// </summary>
        private static readonly Sprite[] Shapes = new Sprite[5];

        internal static Sprite RingSprite
        {
            get
            {
                return ring ?? (ring = Make(RingPx, RingPx, (x, y) =>
                {
                    float r = Mathf.Sqrt(x * x + y * y);
                    // An annulus: the smaller of the distances inside the outer radius 0.48 and
                    // outside the inner radius 0.31. On 128 px that is about 61 px out and 40 px
                    // in.
                    return Mathf.Min(0.48f - r, r - 0.31f);
                }));
            }
        }
        internal static Sprite Bar
        {
            get
            {
                // `Make` scales y by h/w, so y spans ±1.8125 and the half-height of 1.78 just
                // fits.
                return bar ?? (bar = Make(32, 116, (x, y) =>
                    RoundRect(x, y, 0.42f, 1.78f, 0.4f)));
            }
        }

        internal static Sprite Shape(int shape)
        {
            // Out-of-range indices are clamped to the first or last shape rather than rejected.
            shape = Mathf.Clamp(shape, 0, Shapes.Length - 1);
            if (Shapes[shape] != null) return Shapes[shape];
            System.Func<float, float, float> f;
            switch (shape)
            {
                case WeaponKit.Cell:
                    f = (x, y) => RoundRect(x, y, 0.31f, 0.43f, 0.1f);
                    break;
                case WeaponKit.Diamond:
                    // A linear falloff that is zero on a rhombus with half-widths 0.4 and 0.48. It
                    // is scaled, not an exact distance.
                    f = (x, y) => (1f - Mathf.Abs(x) / 0.4f - Mathf.Abs(y) / 0.48f) * 0.22f;
                    break;
                case WeaponKit.Nail: f = Nail; break;
                case WeaponKit.Drop: f = Drop; break;
                // A disc of radius 0.4, used for Dot and any unlisted index.
                default: f = (x, y) => 0.4f - Mathf.Sqrt(x * x + y * y); break;
            }
            return Shapes[shape] = Make(PipPx, PipPx, f);
        }

        /// <summary>
        /// Rounded-box distance with its sign flipped, so it is positive inside a box of half-size
        /// (hx, hy) with corner radius r.
        /// </summary>
        private static float RoundRect(float x, float y, float hx, float hy, float r)
        {
            float qx = Mathf.Abs(x) - (hx - r);
            float qy = Mathf.Abs(y) - (hy - r);
            float outside = new Vector2(Mathf.Max(qx, 0f), Mathf.Max(qy, 0f)).magnitude
                + Mathf.Min(Mathf.Max(qx, qy), 0f);
            return r - outside;
        }
        /// <summary>
        /// The union, via `Max`, of a shaft shifted 0.08 down and a triangular point above y = 0.2
        /// whose apex is at y = 0.47.
        /// </summary>
        private static float Nail(float x, float y)
        {
            float shaft = RoundRect(x, y + 0.08f, 0.15f, 0.38f, 0.1f);
            float point = y > 0.2f ? (0.47f - y) * 0.6f - Mathf.Abs(x) : -1f;
            return Mathf.Max(shaft, point);
        }
        /// <summary>
        /// A circle of radius 0.31 centred at y = -0.14, joined with a cone above that centre that
        /// tapers to y = 0.47.
        /// </summary>
        private static float Drop(float x, float y)
        {
            float head = 0.31f - new Vector2(x, y + 0.14f).magnitude;
            float cone = y > -0.14f ? (0.47f - y) * 0.508f - Mathf.Abs(x) : -1f;
            return Mathf.Max(head, cone);
        }

        private static Sprite Make(int w, int h, System.Func<float, float, float> sdf)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color32[w * h];
            // 1.5 pixels in normalised units. Alpha runs from 0 at -0.75 px to 1 at +0.75 px, and
            // is 50% on the edge.
            float pad = 1.5f / w;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    float x = (i + 0.5f) / w - 0.5f;
                    // Dividing by the width keeps x and y in the same units, so shapes are not
                    // stretched on non-square textures.
                    float y = ((j + 0.5f) / h - 0.5f) * h / w;
                    float a = Mathf.Clamp01(sdf(x, y) / pad + 0.5f);
                    px[j * w + i] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            tex.SetPixels32(px);
            // The second argument drops the CPU copy, so the texture cannot be read back.
            tex.Apply(false, true);
            return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
        }
    }
}
