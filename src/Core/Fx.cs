using System;
using System.Collections.Generic;
using System.IO;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Core
{
    // The effect toolkit: sprites from embedded art (StandverseCards.Fx.<key>.png) or drawn in code,
    // and short-lived effect objects (FxSprite) that move, grow, spin and fade over their life, then
    // remove themselves. Sprites are one world unit wide, so a scale is a size in world units.
    internal static class Fx
    {
        private static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        private static Sprite ring, beam;

        // White ring, its outer edge on the sprite's rim: scale = diameter.
        internal static Sprite RingSprite => ring != null ? ring : ring = Paint("SV_FxRing", 64, 64, new Vector2(0.5f, 0.5f),
            (u, v) => (0.09f - Mathf.Abs(Mathf.Sqrt(u * u + v * v) - 0.88f)) * 32f);

        // White bar one unit long and one unit thick with soft long edges, pivot at its start.
        internal static Sprite BeamSprite => beam != null ? beam : beam = Paint("SV_FxBeam", 16, 16, new Vector2(0f, 0.5f),
            (u, v) => (1f - Mathf.Abs(v)) * 2f);

        // A w x h white texture whose alpha is f(u, v), u and v running -1..1 over pixel centres.
        internal static Sprite Paint(string name, int w, int h, Vector2 pivot, Func<float, float, float> f)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = name, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    px[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(f((x + 0.5f) / w * 2f - 1f, (y + 0.5f) / h * 2f - 1f)) * 255f));
            t.SetPixels32(px);
            t.Apply();
            var s = UnityEngine.Sprite.Create(t, new Rect(0, 0, w, h), pivot, w);
            s.name = name;
            return s;
        }

        // The embedded texture for a key, or null when the mod ships none (looked up once).
        internal static Texture2D Texture(string key)
        {
            if (key == null) return null;
            if (Textures.TryGetValue(key, out Texture2D t)) return t;
            t = null;
            string res = "StandverseCards.Fx." + key + ".png";
            try
            {
                using (Stream s = typeof(Fx).Assembly.GetManifestResourceStream(res))
                    if (s != null)
                    {
                        var ms = new MemoryStream();
                        s.CopyTo(ms);
                        t = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "SV_" + key, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                        if (!t.LoadImage(ms.ToArray())) t = null;
                    }
            }
            catch (Exception e) { StandLog.Warn("fx_tex_" + key, "Effect art '" + res + "' failed: " + e.Message); t = null; }
            if (t == null) StandLog.Once("fx_missing_" + key, "No effect art '" + res + "': its stand-in is drawn.");
            Textures[key] = t;
            return t;
        }

        // The key's art as a sprite one unit wide with its pivot at (px, py), or null without art.
        internal static Sprite Sprite(string key, float px = 0.5f, float py = 0.5f)
        {
            string id = key + "@" + px + "," + py;
            if (Sprites.TryGetValue(id, out Sprite s)) return s;
            Texture2D t = Texture(key);
            if (t != null)
            {
                s = UnityEngine.Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(px, py), t.width);
                s.name = "SV_" + key;
            }
            return Sprites[id] = s;
        }

        // Art for a strip laid along a line: vertical when the image is taller than wide.
        internal static Sprite StripSprite(string key, out bool vertical)
        {
            Texture2D t = Texture(key);
            vertical = t != null && t.height > t.width;
            return t != null ? Sprite(key) : null;
        }

        internal static SpriteRenderer MakeSprite(string name, Sprite sprite, Color color, int order = 16, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingOrder = order;
            return sr;
        }

        // Lays a sprite from a to b, 'width' thick; Stretch runs the sprite's x axis along the line.
        internal static void Stretch(SpriteRenderer sr, Vector2 a, Vector2 b, float width) { PlaceStrip(sr, false, a, b, width); }

        internal static void PlaceStrip(SpriteRenderer sr, bool vertical, Vector2 a, Vector2 b, float width)
        {
            if (sr == null || sr.sprite == null) return;
            Vector2 d = b - a;
            float len = d.magnitude;
            Vector2 dir = len > 1e-5f ? d / len : Vector2.right;
            Bounds bd = sr.sprite.bounds;
            float kx = (vertical ? width : len) / Mathf.Max(1e-5f, bd.size.x), ky = (vertical ? len : width) / Mathf.Max(1e-5f, bd.size.y);
            Transform t = sr.transform;
            // The sprite's near end (its bounds' minimum along the line) lands on a.
            t.position = a - dir * (vertical ? bd.min.y * ky : bd.min.x * kx);
            t.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - (vertical ? 90f : 0f));
            t.localScale = new Vector3(kx, ky, 1f);
        }

        // A sprite at 'at', turned 'rot' degrees, growing from s0 to s1 while it fades out over 'life'.
        internal static FxSprite Spawn(Sprite sprite, Vector2 at, float rot, float s0, float s1, Color color, float life, int order = 16)
        {
            return Make(sprite, at, rot, s0, s1, color, life, order, Vector2.zero, 0f);
        }

        internal static void Ring(Vector2 at, float r0, float r1, Color color, float life = 0.3f)
        {
            Make(RingSprite, at, 0f, r0 * 2f, r1 * 2f, color, life, 16, Vector2.zero, 0f);
        }

        internal static void Flash(Vector2 at, float size, Color color, float life = 0.15f)
        {
            Make(Visuals.GlowSprite, at, 0f, size * 0.7f, size, color, life, 18, Vector2.zero, 0f);
        }

        internal static void Star(Vector2 at, float size, Color color, float life = 0.2f)
        {
            Make(Visuals.StarSprite, at, UnityEngine.Random.Range(0f, 90f), size, size * 0.4f, color, life, 18, Vector2.zero, 180f);
        }

        internal static void Beam(Vector2 a, Vector2 b, float width, Color color, float life = 0.1f)
        {
            FxSprite fx = Make(BeamSprite, a, 0f, 1f, 1f, color, life, 16, Vector2.zero, 0f);
            Stretch(fx.sr, a, b, width);
        }

        // A small dot flying at 'vel' and shrinking; its colour's alpha is scaled by peakAlpha.
        internal static void Spark(Vector2 at, Vector2 vel, float size, Color color, float life = 0.3f, int layer = 17, float peakAlpha = 1f)
        {
            color.a *= peakAlpha;
            Make(Visuals.DotSprite, at, 0f, size, size * 0.3f, color, life, layer, vel, 0f);
        }

        // n sparks fanned over 'spread' degrees around dir, at speeds vMin..vMax.
        internal static void Sparks(Vector2 at, Vector2 dir, float spread, int n, float vMin, float vMax, Color color, float life = 0.25f, float size = 0.1f)
        {
            float a0 = dir.sqrMagnitude > 1e-8f ? Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg : 0f;
            for (int i = 0; i < n; i++)
            {
                float a = (a0 + UnityEngine.Random.Range(-0.5f, 0.5f) * spread) * Mathf.Deg2Rad;
                Spark(at, new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(vMin, vMax),
                    size * UnityEngine.Random.Range(0.7f, 1.3f), color, life * UnityEngine.Random.Range(0.7f, 1.2f));
            }
        }

        internal static void Drift(Sprite sprite, Vector2 at, Vector2 vel, float size, Color color, float life, float spin = 0f, int order = 16)
        {
            Make(sprite, at, 0f, size, size, color, life, order, vel, spin);
        }

        internal static void Spinner(Sprite sprite, Vector2 at, float size, Color color, float life, float spin, int order = 18)
        {
            Make(sprite, at, 0f, size, size, color, life, order, Vector2.zero, spin);
        }

        // A camera kick along v, through the game's feel.
        internal static void Shake(Vector2 v)
        {
            try { GamefeelManager.GameFeel(v); }
            catch { }
        }

        private static FxSprite Make(Sprite sprite, Vector2 at, float rot, float s0, float s1, Color color, float life, int order, Vector2 vel, float spin)
        {
            if (sprite == null) return null;
            SpriteRenderer sr = MakeSprite("SV_Fx", sprite, color, order);
            Transform t = sr.transform;
            t.position = at;
            t.rotation = Quaternion.Euler(0f, 0f, rot);
            t.localScale = new Vector3(s0, s0, 1f);
            FxSprite fx = sr.gameObject.AddComponent<FxSprite>();
            fx.sr = sr; fx.vel = vel; fx.spin = spin; fx.s0 = s0; fx.s1 = s1; fx.size = s0; fx.alpha = color.a;
            fx.life = Mathf.Max(0.01f, life);
            return fx;
        }
    }

    // One effect sprite: moves at vel, spins, eases from s0 to s1 and fades out over its life, then
    // destroys its object.
    public class FxSprite : MonoBehaviour
    {
        internal SpriteRenderer sr;
        internal Vector2 vel;
        internal float life, age, spin, s0, s1, size, alpha;

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (age >= life || sr == null) { Destroy(gameObject); return; }
            float t = age / life;
            transform.position += (Vector3)(vel * dt);
            if (spin != 0f) transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + spin * dt);
            float s = Mathf.Lerp(s0, s1, 1f - (1f - t) * (1f - t));
            // Scaled by the change only, so a shape set after spawning (a squashed ring, a
            // stretched beam) keeps its proportions.
            Vector3 l = transform.localScale;
            transform.localScale = size > 1e-4f ? new Vector3(l.x * s / size, l.y * s / size, 1f) : new Vector3(s, s, 1f);
            size = s;
            Color c = sr.color;
            c.a = alpha * (1f - t);
            sr.color = c;
        }
    }
}
