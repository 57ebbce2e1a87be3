/*
 * Builds small sprites pixel by pixel on the CPU the first time each property is read, then
 * returns the same Sprite from a static field on every later read. Each getter evaluates a shape
 * function per pixel in normalised coordinates, writes colour and alpha with SetPixel, and hands
 * the texture to Make. Edge alpha is a clamped distance to the shape's edge scaled by the texture
 * size, giving about one pixel of anti-aliasing.
 */
using UnityEngine;

namespace StandverseCards.Core
{
    // Sprites drawn in code on first use and cached afterwards.
    internal static class ProcSprites
    {
        /// <summary>
        /// Cache slots, one per sprite, where null means not built yet. Unity's overloaded null
        /// check also reports a destroyed sprite as null, so that sprite is rebuilt on the next
        /// read.
        /// </summary>
        private static Sprite arrow, wing, horn, pod, scorch, jet;

        /// <summary>
        /// Apply must come after every SetPixel call, since it uploads the pixels the sprite
        /// samples, and Clamp keeps bilinear filtering from bleeding the opposite edge in.
        /// Pixels-per-unit equals the width, so every sprite is one unit wide and height/width
        /// units tall.
        /// </summary>
        private static Sprite Make(Texture2D tex, Vector2 pivot, string name)
        {
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.Apply();
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, tex.width);
            s.name = name;
            return s;
        }

        // White arrow pointing along +Y: a triangular head over a short shaft.
        internal static Sprite ArrowUp
        {
            get
            {
                if (arrow != null) return arrow;
                const int S = 64;
                var t = new Texture2D(S, S, TextureFormat.RGBA32, false);
                for (int y = 0; y < S; y++)
                {
                    for (int x = 0; x < S; x++)
                    {
                        float u = (x + 0.5f) / S - 0.5f, v = (y + 0.5f) / S;
                        float a = 0f;
                        // u runs from -0.5 to 0.5 and v from 0 upward. The head's half-width falls
                        // from 0.45 at v = 0.45 to 0 at v = 0.95, so at v = 0.7 it is 0.225.
                        // Scaling by 0.9·S turns about one pixel of overlap into full alpha.
                        if (v >= 0.45f && v <= 0.95f)   // head: widens down to its base
                            a = Mathf.Clamp01((0.45f * (0.95f - v) / (0.95f - 0.45f) - Mathf.Abs(u)) * S * 0.9f);
                        // The shaft has a half-width of 0.15 and fades in over one pixel above v =
                        // 0.06. Max merges it with the head where the ranges overlap at 0.45–0.47,
                        // so no gap appears.
                        if (v >= 0.06f && v < 0.47f)   // shaft
                            a = Mathf.Max(a, Mathf.Clamp01((0.15f - Mathf.Abs(u)) * S * 0.9f) * Mathf.Clamp01((v - 0.06f) * S));
                        t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                }
                return arrow = Make(t, new Vector2(0.5f, 0.5f), "SV_ProcArrow");
            }
        }

        // Wing sweeping up-right, pivot at the root.
        internal static Sprite Wing
        {
            get
            {
                if (wing != null) return wing;
                const int W = 64, H = 48;
                var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
                Color membrane = new Color(0.20f, 0.05f, 0.08f, 1f), rib = new Color(0.07f, 0.01f, 0.03f, 1f);
                for (int y = 0; y < H; y++)
                {
                    for (int x = 0; x < W; x++)
                    {
                        float u = (x + 0.5f) / W, v = (y + 0.5f) / H;
                        // The filled band lies between bottom and top. At the root (u = 0) it
                        // spans only v 0.42–0.5, and it widens as the leading edge rises to 0.95
                        // at u = 1.
                        float top = 0.5f + 0.45f * Mathf.Sqrt(u);             // leading edge sweeping up
                        float bottom = 0.42f + 0.30f * u + 0.16f * Mathf.Abs(Mathf.Sin(u * Mathf.PI * 3f)); // scalloped trailing edge
                        // With bottom equal to top, Min(top - v, v - bottom) is never positive, so
                        // the last 3% of columns stay transparent and the tip ends in a point.
                        if (u > 0.97f) bottom = top;                           // pinched tip
                        float a = Mathf.Clamp01(Mathf.Min(top - v, v - bottom) * H * 0.8f);
                        if (a <= 0f) { t.SetPixel(x, y, Color.clear); continue; }
                        // Ribs are the strip within 0.05 below the leading edge, plus thin spokes
                        // where 3u lies within 0.06 above a whole number, just right of u = 0, 1/3
                        // and 2/3.
                        bool isRib = (top - v < 0.05f) || Mathf.Abs(((u * 3f) % 1f) - 0.0f) < 0.06f;
                        Color c = isRib ? rib : membrane;
                        c.a = a;
                        t.SetPixel(x, y, c);
                    }
                }
                return wing = Make(t, new Vector2(0f, 0.5f), "SV_ProcWing");
            }
        }

        // Horn pointing up (+Y), pivot at the root.
        internal static Sprite Horn
        {
            get
            {
                if (horn != null) return horn;
                const int W = 24, H = 40;
                var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
                for (int y = 0; y < H; y++)
                {
                    for (int x = 0; x < W; x++)
                    {
                        float u = (x + 0.5f) / W - 0.5f, v = (y + 0.5f) / H;
                        // The centre line drifts from -0.05 at the base to 0.20 at the tip while
                        // the half-width narrows from 0.40 to 0.02, so the horn bends toward +u as
                        // it rises.
                        float center = 0.25f * v * v - 0.05f;                 // slight backward curve
                        float halfw = 0.38f * (1f - v) + 0.02f;
                        float a = Mathf.Clamp01((halfw - Mathf.Abs(u - center)) * W * 0.9f);
                        Color c = Color.Lerp(new Color(0.35f, 0.07f, 0.06f, 1f), new Color(0.10f, 0.02f, 0.02f, 1f), v);
                        c.a = a;
                        t.SetPixel(x, y, c);
                    }
                }
                return horn = Make(t, new Vector2(0.5f, 0f), "SV_ProcHorn");
            }
        }

        // Pod body: round cap at the bottom, straight body, tapering top, a red band, pivot at the bottom.
        internal static Sprite Pod
        {
            get
            {
                if (pod != null) return pod;
                const int W = 32, H = 64;
                var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
                for (int y = 0; y < H; y++)
                {
                    for (int x = 0; x < W; x++)
                    {
                        float u = (x + 0.5f) / W - 0.5f, v = (y + 0.5f) / H;
                        // Below v = 0.25 the half-width follows a square root from 0 to 0.45,
                        // which rounds the cap. For example, v = 0.0625 gives 0.225.
                        float half = v < 0.25f ? 0.45f * Mathf.Sqrt(Mathf.Clamp01(v / 0.25f)) : 0.45f; // round cap, straight body
                        // Above v = 0.9 the half-width shrinks by 1.5 per unit of v and reaches
                        // 0.30 at the top, so the end is blunt rather than pointed.
                        if (v > 0.90f) half = 0.45f - (v - 0.9f) * 1.5f;              // tapering end
                        float a = Mathf.Clamp01((half - Mathf.Abs(u)) * W);
                        Color c = new Color(0.32f, 0.33f, 0.36f, a);
                        // Later assignments win, so the seam overrides the band where the two
                        // cross at the centre. Both keep the shape alpha a.
                        if (Mathf.Abs(v - 0.55f) < 0.05f) c = new Color(0.85f, 0.15f, 0.1f, a);   // the marking band
                        if (Mathf.Abs(u) < 0.08f && v > 0.3f && v < 0.85f) c = new Color(0.22f, 0.23f, 0.25f, a); // a seam
                        t.SetPixel(x, y, c);
                    }
                }
                return pod = Make(t, new Vector2(0.5f, 0f), "SV_ProcPod");
            }
        }

        // Scorch decal: a soft dark burst, irregular edges, strongest in the middle.
        internal static Sprite Scorch
        {
            get
            {
                if (scorch != null) return scorch;
                const int S = 64;
                var t = new Texture2D(S, S, TextureFormat.RGBA32, false);
                // c is the centre in pixel indices, so u and v span exactly -1 to 1 from the first
                // pixel to the last.
                float c = (S - 1) * 0.5f;
                for (int y = 0; y < S; y++)
                    for (int x = 0; x < S; x++)
                    {
                        float u = (x - c) / c, v = (y - c) / c;
                        float ang = Mathf.Atan2(v, u);
                        // The angle-dependent sines warp the outline radius between 0.62 and 0.98
                        // of the half-size, giving five large lobes and eleven small ones.
                        float wob = 0.8f + 0.12f * Mathf.Sin(ang * 5f) + 0.06f * Mathf.Sin(ang * 11f + 1.3f);
                        float d = Mathf.Sqrt(u * u + v * v) / wob;
                        // The 1.6 factor keeps the core opaque until d ≈ 0.375, and alpha then
                        // fades to zero at the outline. For d = 0.5 this gives 0.8, and 0.68 after
                        // the 0.85 factor. Corners outside the outline stay transparent.
                        float a = Mathf.Clamp01(1f - d) * 1.6f;
                        t.SetPixel(x, y, new Color(0.06f, 0.04f, 0.03f, Mathf.Clamp01(a) * 0.85f));
                    }
                return scorch = Make(t, new Vector2(0.5f, 0.5f), "SV_ProcScorch");
            }
        }

        // Aircraft-style jet: a slim fuselage with a wedged nose on the right, wings toward the middle,
        // a tail on the left. Pivot dead centre; the nose points +X before rotation.
        internal static Sprite Jet
        {
            get
            {
                if (jet != null) return jet;
                const int W = 96, H = 40;
                var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
                for (int y = 0; y < H; y++)
                {
                    for (int x = 0; x < W; x++)
                    {
                        float u = (x + 0.5f) / W, v = (y + 0.5f) / H;
                        float a = 0f;
                        Color c = new Color(0.45f, 0.48f, 0.52f, 1f);
                        // fuselage
                        float bodyHalf = u < 0.8f ? 0.11f : 0.11f * Mathf.Clamp01((1f - u) / 0.2f);
                        // Layers are painted in order, and each later one overwrites colour and
                        // alpha. The fuselage runs along v = 0.45 with a half-height of 0.11 that
                        // narrows to zero over the last 20% toward the nose. The first 4% of
                        // columns is left empty.
                        if (u > 0.04f) a = Mathf.Clamp01((bodyHalf - Mathf.Abs(v - 0.45f)) * H);
                        // wings: a swept trapezoid near the middle
                        if (u > 0.30f && u < 0.66f && v < 0.45f)
                        {
                            // t2 goes from 0 to 1 across the wing. The leading edge climbs from v
                            // = 0.05 to 0.45, so the wing fills only the area below the fuselage's
                            // centre line.
                            float t2 = (u - 0.30f) / 0.36f;
                            float lead = 0.45f - 0.40f * (1f - t2);           // leading edge sweeps down-left
                            if (v > lead) { a = 1f; c = new Color(0.38f, 0.41f, 0.45f, 1f); }
                        }
                        // tail fin
                        if (u > 0.04f && u < 0.20f && v > 0.45f)
                        {
                            // The fin top falls from v = 0.95 at u = 0.04 to the centre line at u
                            // = 0.20. Like the wing, cockpit and glow, it sets alpha to 1, giving
                            // hard edges.
                            float tail = 0.45f + 0.50f * (1f - (u - 0.04f) / 0.16f);
                            if (v < tail) { a = 1f; c = new Color(0.40f, 0.43f, 0.47f, 1f); }
                        }
                        // cockpit window
                        if (u > 0.66f && u < 0.80f && v > 0.50f && v < 0.62f) { a = 1f; c = new Color(0.15f, 0.22f, 0.30f, 1f); }
                        // engine glow at the tail
                        if (u <= 0.06f && Mathf.Abs(v - 0.45f) < 0.08f) { a = 1f; c = new Color(1f, 0.6f, 0.2f, 1f); }
                        c.a = a;
                        t.SetPixel(x, y, c);
                    }
                }
                return jet = Make(t, new Vector2(0.5f, 0.5f), "SV_ProcJet");
            }
        }
    }
}
