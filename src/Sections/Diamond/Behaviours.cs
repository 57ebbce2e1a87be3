/*
 * DiBlast.Explode hits every enemy whose centre lies within the blast radius plus its own body
 * radius, applying damage and optional knockback through DiNet. It then plays the blast effects on
 * this client and, in a networked game, sends the same DiBlastFx call to the other clients. DiFade
 * lowers a sprite's alpha linearly and destroys its GameObject when its lifetime ends. DiFx draws
 * a jagged segmented bolt between two points, or a rising sprite pop that falls back to a star.
 */
using System;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    // Radius detonation shared by the Diamond Stands.
    public class DiBlast : MonoBehaviour
    {
        /// <summary>
        /// The style crosses the network as its integer value, so the order of these members fixes
        /// the number each client receives. Bubble changes the colour, spark count, sound and
        /// shake.
        /// </summary>
        internal enum Style { Bomb, Tank, Bubble }

        // The one detonation: damage (optionally unblockable), knockback and matching fx.
        internal static void Explode(Player owner, Vector2 at, float radius, float damage,
            float knock, bool unblockable, Style style)
        {
            if (owner == null) return;
            // The radius floors at 0.3, so a zero or negative radius still reaches 0.3 plus the
            // target's body radius; the effects use the same floored value.
            float r = Mathf.Max(0.3f, radius);
            foreach (Player pl in DiAim.Enemies(owner))
            {
                Vector2 rel = (Vector2)pl.transform.position;
                // The test adds the target's body radius: with r = 2 and a body radius of 0.5, a
                // player 2.4 away is hit and one 2.6 away is not.
                if (Vector2.Distance(rel, at) > r + Players.Radius(pl)) continue;
                Vector2 d = rel - at;
                // A target within 0.1 of the blast point has no usable direction, so it is pushed
                // straight up instead of normalizing a near-zero vector.
                d = d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up;

                if (unblockable) DiNet.Unblockable(owner, pl, d, damage);
                else
                {
                    // A blocking enemy skips the rest of the loop, so it takes neither damage nor
                    // knockback. The unblockable branch does not check blocking at all.
                    if (DiAim.Blocking(pl)) continue;
                    DiNet.Damage(owner, pl, d, damage);
                }
                // Adding half an up vector tilts the push upward: a target directly to the right
                // gets (1, 0.5) normalized, about (0.89, 0.45), times knock.
                if (knock > 0f) DiNet.Launch(pl, (d + Vector2.up * 0.5f).normalized * knock, 0.5f);
            }

            // The effects play here and are sent only to the other clients, so each one draws the
            // blast once.
            DiBlastFx(at.x, at.y, r, (int)style);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiBlast), nameof(DiBlastFx), at.x, at.y, r, (int)style);
        }

        [UnboundRPC]
        public static void DiBlastFx(float x, float y, float radius, int style)
        {
            Vector2 at = new Vector2(x, y);
            // The int is cast back to Style here, so it must match the cast in Explode. Bubble
            // draws in lilac, and the other styles use the blast colour.
            Color blast = (Style)style == Style.Bubble ? DiColors.Lilac : DiColors.Blast;
            Fx.Flash(at, radius * 2.4f, new Color(1f, 0.95f, 0.85f, 0.95f), 0.16f); // hot core
            Fx.Flash(at, radius * 2f, DiColors.A(blast, 0.85f), 0.3f);
            Fx.Ring(at, 0.3f, radius * 2.2f, DiColors.A(blast, 0.9f), 0.3f);
            Fx.Ring(at, 0.2f, radius * 1.4f, new Color(1f, 1f, 1f, 0.7f), 0.2f);
            Fx.Sparks(at, Vector2.up, 360f, (Style)style == Style.Bubble ? 12 : 20,
                6f, 16f, DiColors.A(blast, 0.95f), 0.35f, 0.14f);
            // A puff of drifting smoke.
            Sprite smoke = Fx.Sprite("di_smoke", 0.5f, 0.5f) ?? Visuals.GlowSprite;
            // Six smoke puffs start within 40% of the radius from the centre and drift at a random
            // velocity biased upward by 1.5.
            for (int k = 0; k < 6; k++)
            {
                Vector2 drift = (UnityEngine.Random.insideUnitCircle) * 2.5f + Vector2.up * 1.5f;
                Fx.Drift(smoke, at + UnityEngine.Random.insideUnitCircle * radius * 0.4f, drift,
                    radius * 0.6f, new Color(0.35f, 0.3f, 0.32f, 0.55f), 0.7f,
                    UnityEngine.Random.Range(-90f, 90f), 14);
            }
            Sfx.Play("di_boom", (Style)style == Style.Bubble ? 0.6f : 0.9f,
                (Style)style == Style.Bubble ? 1.25f : UnityEngine.Random.Range(0.95f, 1.05f));
            // Bubble blasts shake the screen half as hard.
            Fx.Shake(Vector2.up * ((Style)style == Style.Bubble ? 0.5f : 1f));
        }
    }

    // Fades a sprite out over its lifetime, then removes itself.
    public class DiFade : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float life;
        private float age;
        private Color color;

        internal void Init(SpriteRenderer r, float lifetime)
        {
            sr = r;
            // The starting colour is kept so that each frame scales its original alpha rather than
            // the already faded one.
            color = r != null ? r.color : Color.white;
            // The 0.02 floor keeps age / life from dividing by zero in Update.
            life = Mathf.Max(0.02f, lifetime);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // This removes the whole GameObject, not just this component, and it also does so once
            // the renderer is gone.
            if (sr == null || age >= life) { UnityEngine.Object.Destroy(gameObject); return; }
            Color c = color;
            // Alpha falls linearly: with a life of 1 and an age of 0.25, it is 75% of the starting
            // alpha.
            c.a = color.a * (1f - age / life);
            sr.color = c;
        }
    }

    // Shared effect helpers for the Diamond Stands.
    internal static class DiFx
    {
        internal static void Lightning(Vector2 a, Vector2 b, Color c, float width, float life, int segments = 7)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return;
            // This is the unit vector perpendicular to the bolt, used to push inner points
            // sideways.
            Vector2 perp = new Vector2(-d.y, d.x) / len;
            Vector2 prev = a;
            for (int i = 1; i <= segments; i++)
            {
                float k = (float)i / segments;
                // Inner points shift sideways by up to 0.35 times min(1.5, len / 4): a 4-unit bolt
                // jitters by up to 0.35. The last point is pinned to b, so the bolt ends exactly
                // there.
                Vector2 p = i == segments ? b : a + d * k + perp * UnityEngine.Random.Range(-0.35f, 0.35f)
                    * Mathf.Min(1.5f, len * 0.25f);
                Fx.Beam(prev, p, width, c, life);
                // A thinner white core with the same alpha is drawn over each segment and fades a
                // little sooner.
                Fx.Beam(prev, p, width * 0.4f, new Color(1f, 1f, 1f, c.a), life * 0.8f);
                prev = p;
            }
        }

        internal static void Pop(string sprite, Vector2 at, float size, Color c, float life, float spin = 0f)
        {
            Sprite s = Fx.Sprite(sprite, 0.5f, 0.5f);
            // If the sprite is missing, a star is drawn instead of the drifting sprite.
            if (s == null) { Fx.Star(at, size, c, life); return; }
            Fx.Drift(s, at, Vector2.up * 1.2f, size, c, life, spin, 18);
        }
    }
}
