using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    /// <summary>The Tusk Act 4 death of a victim caught in "Infinite Rotation": their body spins fast,
    /// pittering thinner, the spin streaks to a line and curls in like a spring that only ever turns
    /// inward, then it vanishes down a hole-pit. Infinity with no way back out.</summary>
    public class OhUnravel : MonoBehaviour
    {
        private const int Pieces = 22;
        private const float Life = 0.9f;
        private readonly SpriteRenderer[] parts = new SpriteRenderer[Pieces];
        private SpriteRenderer body, hole, spiral;
        private Vector2 from, to;
        private float r, age;
        private Color skin;

        /// <summary>
        /// Entry point: builds a self-owning object with no parent, so the effect outlives the
        /// victim it was started for.
        /// </summary>
        internal static void Play(Vector2 from, Vector2 to, float radius, Color skin)
        {
            var go = new GameObject("SV_OhUnravel");
            var fx = go.AddComponent<OhUnravel>();
            fx.from = from;
            fx.to = to;
            // Floors the radius at 0.3 so a zero or tiny radius still gives visible sprites and a
            // non-zero spiral span.
            fx.r = Mathf.Max(0.3f, radius);
            fx.skin = skin;
            fx.Build();
            Util.Sfx.Play("oh_nail", 0.9f, 0.7f, 0f);
            OhLog.Once("tusk_unravel", "Infinite Rotation: a foe died trapped and unravelled into the hole.");
        }

        private void Build()
        {
            body = Fx.MakeSprite("SV_OhUnravelBody", Util.Visuals.GlowSprite, skin, 21, transform);
            // Falls back through two sprite names to the ring sprite, so a missing asset never
            // leaves the hole without a sprite.
            hole = Fx.MakeSprite("SV_OhUnravelHole", Fx.Sprite("sb_hole", .5f, .5f) ?? Fx.Sprite("sb_nailspin", .5f, .5f) ?? Fx.RingSprite, Color.white, 18, transform);
            spiral = Fx.MakeSprite("SV_OhUnravelSpiral", Fx.Sprite("oh_infinite", .5f, .5f) ?? Fx.RingSprite, Color.white, 19, transform);
            for (var i = 0; i < Pieces; i++)
                parts[i] = Fx.MakeSprite("SV_OhUnravelPart", Util.Visuals.GlowSprite, skin, 22, transform);
            // Positions everything once at age 0 so nothing shows at the origin for the first
            // frame.
            Place();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Life)
            {
                // The object destroys itself, which also removes every child sprite made in Build.
                Destroy(gameObject);
                return;
            }
            Place();
        }

        private void Place()
        {
            // Normalised progress: age 0.45 of Life 0.9 gives t = 0.5.
            var t = Mathf.Clamp01(age / Life);
            var pull = Mathf.Clamp01(t / 0.4f);     // pull into the hole over the first 40%

            // 1) the body, spinning, flattening, vanishing into the hole point
            var pos = Vector2.Lerp(from, to, pull * pull);
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, -t * 900f);
            body.transform.localScale = new Vector3(2.4f * r * (1 - pull) * (1 - .4f * pull), 2.4f * r * (1 - pull), 1f);
            body.color = OhColors.A(skin, .95f * (1 - pull));

            // 2) PITTER: thin particles strip off the rim and spiral down into the point
            var span = Mathf.Max((from - to).magnitude + r, 1.2f * r);
            var dir = from - to;
            var ang = Mathf.Atan2(dir.y, dir.x);
            for (var i = 0; i < Pieces; i++)
            {
                // Starts are staggered over the first 45% of the run. Each piece lasts 55%, so the
                // last one, starting at 21/22·0.45 ≈ 0.43, ends at about 0.98, just before Life.
                var life = (i / (float)Pieces) * .45f;            // offset "birth" by piece
                var k = Mathf.Clamp01((t - life) / .55f);
                var p = parts[i];
                // Pieces are hidden both before their start and after they finish.
                if (k <= 0 || k >= 1) { p.enabled = false; continue; }
                p.enabled = true;
                // The 2.4 rad step between pieces spreads their start angles around the circle.
                // -5π over k gives 2.5 turns inward.
                var a = ang + i * 2.4f - k * Mathf.PI * 5f;        // winds inward as it spins
                // The squared sine scales each piece's start radius between 0.6 and 1.0 of span.
                // The 0.7 power makes the pieces close in faster early on.
                var rad = Mathf.Lerp(span * (.6f + .4f * Mathf.Sin(i * 1.7f) * Mathf.Sin(i * 1.7f)), .05f, Mathf.Pow(k, .7f));
                var pp = to + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad;
                p.transform.position = new Vector3(pp.x, pp.y, 0f);
                {
                    // The unit tangent to the circle at angle a, so each stretched piece points
                    // along its path.
                    var tv = new Vector2(Mathf.Sin(a), -Mathf.Cos(a));
                    p.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(tv.y, tv.x) * Mathf.Rad2Deg);
                }
                var ps = Mathf.Lerp(.7f, .1f, k) * r;
                p.transform.localScale = new Vector3(ps * 2.6f, ps * .7f, 1f);
                p.color = OhColors.A(Color.Lerp(skin, OhColors.Gold, k * k), .9f * (1 - k * k));
            }

            // 3) THE SPRING: the spin line curls tighter and tighter, ever inward — a coiled spring. This is the
            //    Cherry spiral rendered as the irreversible descent into the hole.
            var spinO = t < .75f ? 1f : 1f - (t - .75f) / .25f;
            spiral.transform.position = new Vector3(to.x, to.y, 0f);
            spiral.transform.rotation = Quaternion.Euler(0f, 0f, -t * 1100f);
            // Scale goes from 3.6·r at t = 0 to 1.2·r at t = 1. It stays positive, so the spiral's
            // fade comes from its alpha.
            spiral.transform.localScale = Vector3.one * (3.6f - 2.4f * t) * r;   // diameter collapsing
            // Fades in by t = 0.4 and is fully faded out at t = 1.
            spiral.color = OhColors.A(Color.white, .75f * Mathf.Clamp01(t * 2.5f) * (1 - t));

            // 4) HOLE: holds its size, then collapses to a speck over the last quarter.
            hole.transform.position = new Vector3(to.x, to.y, 0f);
            hole.transform.rotation = Quaternion.Euler(0f, 0f, -t * 1400f);
            hole.transform.localScale = Vector3.one * 1.9f * r * Mathf.Max(0, spinO);
            hole.color = OhColors.A(Color.Lerp(Color.white, OhColors.Gold, .4f), .9f * Mathf.Max(0, spinO));
        }
    }

    // ---------------- Tusk binding: blocked nails are spent ----------------
    // a Tusk nail that was blocked is destroyed on block
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class OhTuskBlockSpentPatch
    {
        private static void Prefix(ProjectileHit __instance, bool wasBlocked)
        {
            // Only blocked hits matter here. The flag is set before the original RPCA_DoHit runs,
            // so that same hit already sees it.
            if (!wasBlocked || __instance == null) return;
            if (OhShots.IsTuskNail(__instance.gameObject, __instance.ownPlayer))
                __instance.destroyOnBlock = true;
        }
    }
}
