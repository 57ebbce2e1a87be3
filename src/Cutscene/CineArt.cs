using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// Everything the engine shows and looks like: the sorting layer and z-orders a
    /// cinematic draws on, and the embedded art and the game's own fonts.
    /// </summary>
    internal static class CineArt
    {
        /// <summary>
        /// The sorting layer to draw cinematic UI on: "MostFront" if the game has it,
        /// else "Front", else "Default".
        /// </summary>
        private static string sorting;
        internal static string SortingLayer
        {
            get
            {
                // The first read settles the layer for the rest of the session; later changes to
                // the game's layers are never seen.
                if (sorting != null) return sorting;
                sorting = "Default";
                foreach (UnityEngine.SortingLayer l in UnityEngine.SortingLayer.layers)
                {
                    // "MostFront" wins outright, while "Front" is only kept as a fallback in case
                    // "MostFront" turns up later in the list.
                    if (l.name == "MostFront") { sorting = l.name; break; }
                    if (l.name == "Front") sorting = l.name;
                }
                return sorting;
            }
        }

        /// <summary>
        /// An order in the sorting layer from a layer rank rather than an absolute
        /// position, capped so it stays inside the layer's range.
        /// </summary>
        internal static int Order(int rank)
        {
            // Each rank is four orders apart, leaving room for sub-layers between ranks. For
            // example, rank 0 gives 31001, rank 10 gives 31041, and anything from rank 220 up is
            // held at 31880. Negative ranks count as 0.
            return Math.Min(31001 + 4 * Math.Max(0, rank), 31880);
        }

        /// <summary>
        /// A decoded texture from inside the engine's own assembly, keyed on its
        /// resource name. Cached — a sprite is decoded once and shared.
        ///
        /// Art that is shared between cutscenes is stored once and found through the
        /// "_shared/" prefix rather than under the cutscene's own folder. Anything
        /// missing is warned about rather than going quiet.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> Tex = new Dictionary<string, Texture2D>();
        internal static Texture2D Sprite(string id, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // The substring skips the eight characters of "_shared/", so "_shared/spark" resolves
            // to Root + ".Cine._shared.spark.png".
            string res = name.StartsWith("_shared/") ?
                Cine.Root + ".Cine._shared." + name.Substring(8) + ".png" :
                Cine.Root + ".Cine." + id + "." + name + ".png";
            Texture2D t;
            // A missing sprite is cached as null too, so its warning and resource lookup happen
            // once, not every frame.
            if (Tex.TryGetValue(res, out t)) return t;
            t = null;
            try
            {
                using (Stream s = typeof(CineArt).Assembly.GetManifestResourceStream(res))
                {
                    if (s != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        s.CopyTo(ms);
                        // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                        // image's own size.
                        t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        t.wrapMode = TextureWrapMode.Clamp;
                        t.filterMode = FilterMode.Bilinear;
                        // The final true makes the texture non-readable after upload, which frees
                        // its CPU copy. It cannot be read back with GetPixels afterwards.
                        if (!ImageConversion.LoadImage(t, ms.ToArray(), true)) t = null;
                    }
                }
            }
            catch (Exception ex) { Cine.Warn("tex:" + res, "[CINE] sprite " + res + " failed: " + ex.Message); t = null; }
            if (t == null) Cine.Warn("tex:" + res,
                "[CINE] " + Cine.ModName + ": missing cinematic sprite " + res + " (layer drawn without it).");
            // Failures are stored as well, so a broken resource is never retried.
            Tex[res] = t;
            return t;
        }

        /// <summary>
        /// The game's own fonts, found by looking for them among the loaded assets
        /// rather than by path: the Gravity family at its bold and regular weights,
        /// falling back to LiberationSans or whatever font is loaded.
        /// </summary>
        internal static TMP_FontAsset Font(string kind)
        {
            if (!fontsLooked)
            {
                // This is set before the search, so an empty result is not searched again; fonts
                // loaded later are never picked up.
                fontsLooked = true;
                TMP_FontAsset anyFont = null, liberation = null, gravity = null;
                List<string> seen = new List<string>();
                foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                {
                    if (f == null) continue;
                    seen.Add(f.name);
                    if (anyFont == null) anyFont = f;
                    if (f.name.StartsWith("LiberationSans")) liberation = f;
                    if (f.name.IndexOf("Gravity", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The last bold Gravity font found wins, but only the first non-bold one
                        // becomes the regular weight.
                        if (f.name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0) bold = f;
                        else if (regular == null) regular = f;
                        if (gravity == null) gravity = f;
                    }
                }
                // If there is no Gravity font, both weights fall back to the same LiberationSans
                // or first-seen font. Both stay null only when no TMP font is loaded at all.
                if (bold == null) bold = gravity ?? liberation ?? anyFont;
                if (regular == null) regular = bold;
                Cine.Log.LogInfo("[CINE] fonts: bold '" + (bold != null ? bold.name : "none") +
                    "', regular '" + (regular != null ? regular.name : "none") + "' (game has: " +
                    string.Join(", ", seen.ToArray()) + ").");
            }
            // Any kind other than "bold" gets the regular weight.
            return kind == "bold" ? bold : (regular ?? bold);
        }

        private static bool fontsLooked;
        private static TMP_FontAsset bold;
        private static TMP_FontAsset regular;


        /// <summary>
        /// A colour from 0..1 channel values.
        /// </summary>
        internal static Color32 C32(double r, double g, double b, double a)
        {
            return new Color32(B(r), B(g), B(b), B(a));
        }
        private static byte B(double v)
        {
            // Inputs are clamped to 0..1 and rounded to the nearest step. For example, 0.5 gives
            // 128 and 1.2 gives 255.
            return (byte)(v <= 0 ? 0 : v >= 1 ? 255 : v * 255 + 0.5);
        }

        /// <summary>
        /// Triangle indices for a simple polygon with ear clipping, because star and
        /// stroke shapes are not convex and a plain fan would draw them through their
        /// own holes. Returns nothing if the ring is degenerate rather than guessing.
        /// </summary>
        internal static int[] Triangulate(double[] p)
        {
            int n = p.Length / 2;
            List<int> tris = new List<int>();
            // Fewer than three points, including an odd trailing coordinate dropped by the
            // halving, gives no triangles.
            if (n < 3) return tris.ToArray();
            double area = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // This is twice the signed area by the shoelace sum, positive when the ring is
                // counter-clockwise.
                area += p[2 * i] * p[2 * j + 1] - p[2 * j] * p[2 * i + 1];
            }
            // Work in counter-clockwise order, reversing the ring if it is wound the
            // other way, so the ear test below reads the same for every input.
            List<int> idx = new List<int>();
            for (int i = 0; i < n; i++) idx.Add(area >= 0 ? i : n - 1 - i);
            int guard = 0;
            // The guard caps the passes at 4n so a ring that keeps finding no ear cannot loop
            // forever.
            while (idx.Count > 3 && guard++ < 4 * n)
            {
                bool clipped = false;
                for (int k = 0; k < idx.Count; k++)
                {
                    int a = idx[(k + idx.Count - 1) % idx.Count], b = idx[k], c = idx[(k + 1) % idx.Count];
                    // A zero cross product marks a collinear corner, which is skipped as well as a
                    // reflex one.
                    if (Cross(p, a, b, c) <= 0) continue; // reflex: not an ear
                    bool blocked = false;
                    foreach (int v in idx)
                    {
                        if (v == a || v == b || v == c) continue;
                        // A point on the candidate's edge also blocks it, because In counts zero
                        // as inside.
                        if (In(p, v, a, b, c)) { blocked = true; break; }
                    }
                    if (blocked) continue;
                    tris.Add(a); tris.Add(b); tris.Add(c);
                    // Only one ear is clipped per pass before rescanning, since removing a corner
                    // changes its neighbours' ears.
                    idx.RemoveAt(k);
                    clipped = true;
                    break;
                }
                if (!clipped) break; // self-intersecting outline: keep what is there
            }
            // Whatever remains is closed as one more fan from its first corner.
            if (idx.Count == 3)
            {
                tris.Add(idx[0]); tris.Add(idx[1]); tris.Add(idx[2]);
            }
            else if (idx.Count > 3)
            {
                // This fan is only reached when clipping stopped early, so it may overlap on a
                // self-intersecting outline.
                for (int i = 1; i + 1 < idx.Count; i++)
                {
                    tris.Add(idx[0]); tris.Add(idx[i]); tris.Add(idx[i + 1]);
                }
            }
            return tris.ToArray();
        }
        private static double Cross(double[] p, int a, int b, int c)
        {
            return (p[2 * b] - p[2 * a]) * (p[2 * c + 1] - p[2 * a + 1])
                 - (p[2 * b + 1] - p[2 * a + 1]) * (p[2 * c] - p[2 * a]);
        }
        private static bool In(double[] p, int m, int a, int b, int c)
        {
            double c1 = Cross(p, a, b, m), c2 = Cross(p, b, c, m), c3 = Cross(p, c, a, m);
            return c1 >= 0 && c2 >= 0 && c3 >= 0;
        }
    }
}
