/*
 * Effect sprites looked up by key, each falling back to a built-in sprite when Fx.Sprite returns
 * null, and a fader that dims a sprite to nothing and then removes its object.
 */
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>Sprites for the stand effects, each with a built-in fallback.</summary>
    internal static class BzSprites
    {
        internal static Sprite VoidBall => Fx.Sprite("bz_void", 0.5f, 0.5f) ?? Visuals.GlowSprite;
        internal static Sprite Needle => Fx.Sprite("bz_needle", 0.5f, 0.5f) ?? Fx.BeamSprite;
        internal static Sprite Razor => Fx.Sprite("bz_razor", 0.5f, 0.5f) ?? Visuals.StarSprite;
        internal static Sprite Balloon => Fx.Sprite("bz_balloon", 0.5f, 0.5f) ?? Visuals.GlowSprite;
        internal static Sprite Sticker => Fx.Sprite("bz_sticker", 0.5f, 0.5f) ?? Visuals.StarSprite;
        /// <summary>
        /// Claw passes 0 where every other sprite passes 0.5 as its second number.
        /// </summary>
        internal static Sprite Claw => Fx.Sprite("bz_claw", 0.5f, 0f) ?? Visuals.GlowSprite;
        internal static Sprite IceShard => Fx.Sprite("bz_iceshard", 0.5f, 0.5f) ?? Visuals.StarSprite;
        internal static Sprite IceBlock => Fx.Sprite("bz_iceblock", 0.5f, 0.5f) ?? Visuals.GlowSprite;
        internal static Sprite Compass => Fx.Sprite("bz_compass", 0.5f, 0.5f) ?? Fx.RingSprite;
        internal static Sprite Blob => Fx.Sprite("bz_blob", 0.5f, 0.5f) ?? Visuals.GlowSprite;
        internal static Sprite Pin => Fx.Sprite("bz_pin", 0.5f, 0.5f) ?? Visuals.StarSprite;

        /// <summary>
        /// Each object name gets the SV_Bz prefix.
        /// </summary>
        internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null) =>
            Fx.MakeSprite("SV_Bz" + name, s, c, order, parent);
    }

    /// <summary>Self-fading, self-destroying sprite.</summary>
    public class BzFade : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float life;
        private float age;
        private Color baseColor;

        internal BzFade Init(SpriteRenderer r, float lifetime)
        {
            sr = r;
            // Lifetime is at least 0.02 s, which also keeps the division in Update away from zero.
            life = Mathf.Max(0.02f, lifetime);
            baseColor = r != null ? r.color : Color.white;
            // Fades from the renderer's own alpha, not from 1; a component never given Init has
            // life 0 and destroys itself on its first Update.
            from = baseColor.a;
            return this;
        }

        private float from = 1f;

        private void Update()
        {
            age += Time.deltaTime;
            if (sr == null || age >= life)
            {
                // Also removes the object when the renderer has already been destroyed.
                Destroy(gameObject);
                return;
            }

            // Linear fade: with lifetime 0.5 s, at age 0.25 s the alpha is half the starting
            // alpha.
            float k = 1f - age / life;
            sr.color = new Color(baseColor.r, baseColor.g, baseColor.b, from * k);
        }
    }
}
