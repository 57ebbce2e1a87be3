using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Util
{
    // White sprites drawn in code (the renderer's colour tints them), one world unit wide, and
    // builders for world sprites and particle emitters.
    internal static class Visuals
    {
        private static Sprite glow, dot, star;
        private static Material spriteMat;

        // Soft round glow, brightest in the middle.
        internal static Sprite GlowSprite => glow != null ? glow : glow = Fx.Paint("SV_Glow", 64, 64, new Vector2(0.5f, 0.5f),
            (u, v) => { float a = 1f - Mathf.Sqrt(u * u + v * v); return a * a; });

        // Solid disc with a one-pixel soft rim.
        internal static Sprite DotSprite => dot != null ? dot : dot = Fx.Paint("SV_Dot", 32, 32, new Vector2(0.5f, 0.5f),
            (u, v) => (1f - Mathf.Sqrt(u * u + v * v)) * 16f);

        // Four-pointed sparkle.
        internal static Sprite StarSprite => star != null ? star : star = Fx.Paint("SV_Star", 64, 64, new Vector2(0.5f, 0.5f),
            (u, v) =>
            {
                float r = Mathf.Sqrt(u * u + v * v), c = Mathf.Abs(Mathf.Cos(2f * Mathf.Atan2(v, u)));
                return (0.18f + 0.8f * c * c * c * c * c * c - r) * 24f;
            });

        // A sprite renderer on sortingLayerID 'layer' at 'order', under parent (world root if null).
        internal static SpriteRenderer MakeWorldSprite(string name, Transform parent, Sprite sprite, Color color, int layer, int order)
        {
            SpriteRenderer sr = Fx.MakeSprite(name, sprite, color, order, parent);
            sr.sortingLayerID = layer;
            return sr;
        }

        // A soft-particle emitter: lifetimes and sizes drawn between the two bounds, colours between c0 and c1.
        internal static ParticleSystem MakeEmitter(Transform parent, string name, Color c0, Color c1, float lifeMin, float lifeMax,
            float sizeMin, float sizeMax, float speed, float rate, float maxParticles)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule m = ps.main;
            m.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
            m.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            m.startSpeed = speed;
            m.startColor = new ParticleSystem.MinMaxGradient(c0, c1);
            m.maxParticles = Mathf.RoundToInt(maxParticles);
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            ParticleSystem.EmissionModule e = ps.emission;
            e.rateOverTime = rate;
            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            Material mat = SpriteMaterial(go);
            if (r != null && mat != null) r.material = new Material(mat) { mainTexture = GlowSprite.texture };
            return ps;
        }

        // The material sprites draw with: a sprite renderer's on the object, else Sprites/Default (null without that shader).
        internal static Material SpriteMaterial(GameObject go)
        {
            SpriteRenderer sr = go != null ? go.GetComponentInChildren<SpriteRenderer>() : null;
            if (sr != null && sr.sharedMaterial != null) return sr.sharedMaterial;
            if (spriteMat == null)
            {
                Shader s = Shader.Find("Sprites/Default");
                if (s != null) spriteMat = new Material(s);
            }
            return spriteMat;
        }
    }
}
