using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>
    /// Map art textures embedded as "&lt;prefix&gt;&lt;key&gt;.&lt;file&gt;.png", loaded once and shared by the art,
    /// pads and breakables of a map; the last Release of a key frees its textures.
    /// </summary>
    internal static class MapKitTextures
    {
        private static readonly Dictionary<string, int> Users = new Dictionary<string, int>();
        // A missing texture is kept as null too, so it is looked up and warned about once.
        private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        internal static void Acquire(string key)
        {
            Users.TryGetValue(key, out int n);
            Users[key] = n + 1;
        }

        internal static void Release(string key)
        {
            if (!Users.TryGetValue(key, out int n)) return;
            if (n > 1) { Users[key] = n - 1; return; }
            Users.Remove(key);
            string prefix = MapKit.ResourcePrefix + key + ".";
            var gone = new List<string>();
            foreach (var kv in Cache)
                if (kv.Key.StartsWith(prefix, StringComparison.Ordinal)) gone.Add(kv.Key);
            foreach (var res in gone)
            {
                if (Cache[res] != null) UnityEngine.Object.Destroy(Cache[res]);
                Cache.Remove(res);
            }
        }

        internal static Texture2D Get(string key, string file)
        {
            string res = MapKit.ResourcePrefix + key + "." + file + ".png";
            if (Cache.TryGetValue(res, out var t)) return t;
            t = null;
            try
            {
                using (Stream s = typeof(MapKitTextures).Assembly.GetManifestResourceStream(res))
                {
                    if (s != null)
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        // LoadImage resizes the 2x2 texture to the image.
                        t = new Texture2D(2, 2, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = key + "." + file };
                        if (!ImageConversion.LoadImage(t, ms.ToArray(), true)) { UnityEngine.Object.Destroy(t); t = null; }
                    }
                }
            }
            catch (Exception e) { MapKit.Log?.LogWarning("[MAPS] map art " + res + " failed: " + e.Message); t = null; }
            if (t == null) MapKit.Log?.LogWarning("[MAPS] " + MapKit.ModName + ": missing map art " + res);
            Cache[res] = t;
            return t;
        }
    }

    /// <summary>Switches the theme's background particles off (their renderers) and back on.</summary>
    internal static class MapKitParticles
    {
        private static readonly List<Renderer> Off = new List<Renderer>();

        internal static void Apply(bool off)
        {
            if (!off)
            {
                foreach (var r in Off) if (r != null) r.enabled = true;
                Off.Clear();
                return;
            }
            var ah = ArtHandler.instance;
            if (ah == null || ah.arts == null) return;
            // Every frame: renderers the game switched back on are caught again.
            foreach (var art in ah.arts)
                if (art != null && art.parts != null)
                    foreach (var ps in art.parts)
                    {
                        var r = ps != null ? ps.GetComponent<ParticleSystemRenderer>() : null;
                        if (r != null && r.enabled) { r.enabled = false; if (!Off.Contains(r)) Off.Add(r); }
                    }
        }
    }
}
