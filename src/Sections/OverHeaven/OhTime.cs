/*
 * Visual effects. RewindTrail draws fading dots along the path OhHistory.Path returns for a
 * player. It adds a beam and flashes between the from and to points, and a spinning clock above
 * the landing point when that sprite exists. Show keeps one OhAura per target and style in a
 * shared list, extending a match or building child sprites whose count and order depend on the
 * style. LateUpdate then poses those sprites by index each frame with a fade factor. It destroys
 * the aura once it expires, or once its target is dead or inactive.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
    // A fading trail of a player's recent path and the flash at a rewound figure's
    // landing point, plus a sprite lookup with a fallback.
    internal static class OhFx
    {
        internal static void RewindTrail(Player p, Vector2 from, Vector2 to, float seconds, Color c)
        {
            // Asks for 0.1 s more than the rewind span; the path comes back oldest first.
            var path = OhHistory.Path(p, seconds + 0.1f);
            var r = (p != null ? Players.Radius(p) : 0.5f) * 0.6f;
            // Integer division: under 72 samples the step stays 1 and every sample gets a dot,
            // while a full 72-sample path gives step 2, or 36 dots.
            var step = Mathf.Max(1, path.Count / 36);
            for (var i = 0; i < path.Count; i += step)
            {
                // k runs from 0 at the oldest point to 1 at the newest, so the three k-dependent
                // values passed to Fx.Spawn are largest at the oldest end of the trail.
                var k = path.Count > 1 ? (float)i / (path.Count - 1) : 1f;
                Fx.Spawn(Visuals.DotSprite, path[i], 0f, r * (0.5f + 0.5f * (1f - k)), r * 0.15f,
                    OhColors.A(c, 0.25f + 0.55f * (1f - k)), 0.3f + 0.5f * (1f - k), 12);
            }
            Fx.Beam(from, to, 0.12f, OhColors.A(c, 0.5f), 0.3f);
            Fx.Flash(from, 1.8f, OhColors.A(c, 0.6f), 0.2f);
            Fx.Flash(to, 2.4f, OhColors.A(Color.Lerp(c, Color.white, 0.5f), 0.85f), 0.25f);
            Fx.Ring(to, 2.8f, 0.3f, OhColors.A(c, 0.9f), 0.3f);
            // The clock sprite is optional; if the lookup gives null, the spinner is skipped.
            var clock = Fx.Sprite("oh_clock", 0.5f, 0.5f);
            if (clock != null)
            {
                Fx.Spinner(clock, to + Vector2.up * 1.6f, 1.4f, OhColors.A(Color.white, 0.9f), 0.6f, -900f, 16);
            }
        }

        /// <summary>
        /// Returns fallback when the named sprite lookup gives null.
        /// </summary>
        internal static Sprite Or(string name, Sprite fallback) => Fx.Sprite(name, 0.5f, 0.5f) ?? fallback;
    }

    // A timed overlay of sprites posed around one player. It removes itself when its
    // time runs out or its target is gone.
    public class OhAura : MonoBehaviour
    {
        /// <summary>
        /// Each style builds its own set of parts in Build and is posed by its own method; the two
        /// must agree on how many parts there are and in what order.
        /// </summary>
        internal enum Style { Train, Bomb, Daze, Heaven, Mirror, Silence }

        /// <summary>
        /// Every live aura, searched by Show for duplicates; OnDestroy removes entries.
        /// </summary>
        static readonly List<OhAura> All = new List<OhAura>();
        Player target;
        Style style;
        Color color;
        /// <summary>
        /// start drives the animation and fade-in, until is the expiry, and next limits how often
        /// Heaven spawns particles.
        /// </summary>
        float start, until, next;
        readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();

        /// <summary>
        /// A repeat call for the same target and style only pushes back the existing aura's end;
        /// its color and start time stay as they were. New auras last at least 0.05 s.
        /// </summary>
        internal static OhAura Show(Player t, Style s, float seconds, Color c)
        {
            if (t == null) { return null; }
            foreach (var existing in All)
            {
                if (existing != null && existing.target == t && existing.style == s)
                {
                    existing.until = Mathf.Max(existing.until, Cine.Now + seconds);
                    return existing;
                }
            }
            var a = new GameObject("SV_OhAura_" + s).AddComponent<OhAura>();
            a.target = t;
            a.style = s;
            a.color = c;
            a.start = Cine.Now;
            a.until = Cine.Now + Mathf.Max(0.05f, seconds);
            a.Build();
            All.Add(a);
            return a;
        }

        /// <summary>
        /// Sets until to 0 instead of destroying, so the next LateUpdate removes the aura.
        /// </summary>
        internal static void End(Player t, Style s)
        {
            foreach (var a in All.ToArray())
            {
                if (a != null && a.target == t && a.style == s) { a.until = 0f; }
            }
        }

        /// <summary>
        /// Destroys the auras and empties the list at once instead of waiting for each OnDestroy.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (var a in All.ToArray()) { if (a != null) { Destroy(a.gameObject); } }
            All.Clear();
        }

        SpriteRenderer Part(Sprite s, int order)
        {
            // Parts start transparent and show nothing until their style method gives them a color
            // in LateUpdate.
            var r = Visuals.MakeWorldSprite("SV_OhAuraPart", transform, s, Color.clear, 0, order);
            parts.Add(r);
            return r;
        }

        void Build()
        {
            // The order of the Part calls fixes the indices the style methods use: for Train, 0 is
            // the glow, 1 to 8 are the beams and 9 is the ring.
            switch (style)
            {
                case Style.Train:
                    Part(Visuals.GlowSprite, 11);
                    for (var i = 0; i < 8; i++) { Part(Fx.BeamSprite, 13); }
                    Part(Fx.RingSprite, 12);
                    break;
                case Style.Bomb:
                    Part(Visuals.GlowSprite, 19);
                    Part(Fx.RingSprite, 20);
                    Part(Visuals.StarSprite, 21);
                    break;
                case Style.Daze:
                    for (var i = 0; i < 3; i++) { Part(Visuals.StarSprite, 21); }
                    break;
                case Style.Heaven:
                    Part(OhFx.Or("oh_clock", Fx.RingSprite), 20);
                    Part(Visuals.GlowSprite, 11);
                    break;
                case Style.Mirror:
                    Part(Fx.RingSprite, 21);
                    Part(Fx.RingSprite, 21);
                    break;
                case Style.Silence:
                    Part(Fx.RingSprite, 21);
                    Part(Fx.BeamSprite, 22);
                    break;
            }
        }

        void LateUpdate()
        {
            var now = Cine.Now;
            if (target == null || target.data == null || target.data.dead
                || !target.gameObject.activeInHierarchy || now >= until)
            {
                Destroy(gameObject);
                return;
            }
            // A hidden body hides the parts but keeps the aura alive, and its timer keeps running.
            var vis = BodyVisibility.Visible(target);
            foreach (var r in parts) { if (r != null) { r.enabled = vis; } }
            if (!vis) { return; }

            var p = (Vector2)target.transform.position;
            var rad = Players.Radius(target);
            var age = now - start;
            var left = until - now;
            // Fades in over the first 0.12 s and out over the last 0.2 s, and k is the product.
            // For example, 0.06 s in gives fadeIn 0.5, and 0.1 s left gives fadeOut 0.5.
            var fadeIn = Mathf.Clamp01(age / 0.12f);
            var fadeOut = Mathf.Clamp01(left / 0.2f);
            var k = fadeIn * fadeOut;
            // The root follows the target, so every part is placed as an offset from its centre.
            transform.position = new Vector3(p.x, p.y, 0f);

            switch (style)
            {
                case Style.Train: Train(rad, age, k); break;
                case Style.Bomb: Bomb(rad, age, left, k); break;
                case Style.Daze: Daze(rad, age, k); break;
                case Style.Heaven: Heaven(p, rad, age, k); break;
                case Style.Mirror: Mirror(rad, age, k); break;
                case Style.Silence: Silence(rad, age, k); break;
            }
        }

        static void Place(SpriteRenderer sr, Vector2 local, float scale, float angle, Color c)
        {
            if (sr == null) { return; }
            sr.transform.localPosition = new Vector3(local.x, local.y, 0f);
            sr.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            sr.transform.localScale = new Vector3(scale, scale, 1f);
            sr.color = c;
        }

        /// <summary>
        /// Eight beams sit 45° apart on a circle of radius 2.1r that turns 70° per second, shifted
        /// 0.9r down. Adding i to the phase makes each beam's alpha pulse at its own time.
        /// </summary>
        void Train(float r, float age, float k)
        {
            Place(parts[0], Vector2.zero, r * 5f * (1f + 0.06f * Mathf.Sin(age * 6f)), 0f,
                OhColors.A(color, 0.35f * k));
            for (var i = 0; i < 8; i++)
            {
                var a = (age * 70f + i * 45f) * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r * 2.1f;
                var s = parts[1 + i];
                s.transform.localPosition = new Vector3(dir.x, dir.y - r * 0.9f, 0f);
                s.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                s.transform.localScale = new Vector3(r * 2.2f, 0.22f, 1f);
                s.color = OhColors.A(Color.Lerp(color, Color.white, 0.4f), (0.45f + 0.35f * Mathf.Sin(age * 9f + i)) * k);
            }
            Place(parts[9], Vector2.zero, r * 4.4f, 0f, OhColors.A(color, 0.8f * k));
        }

        void Bomb(float r, float age, float left, float k)
        {
            // The pulse speeds up as time runs out: 10 + 18/left radians per second. So 2 s left
            // gives 19, and 0.2 s or less gives the cap of 100.
            var beat = 0.5f + 0.5f * Mathf.Sin(age * (10f + 18f / Mathf.Max(0.2f, left)));
            Place(parts[0], new Vector2(0f, r * 1.9f), r * (1.2f + 0.5f * beat), 0f, OhColors.A(color, 0.7f * k));
            // The ring shrinks from 4.4r to 2.4r over the last second; before that, Clamp01 holds
            // it at 4.4r.
            Place(parts[1], Vector2.zero, r * (2.4f + 2f * Mathf.Clamp01(left)), 0f, OhColors.A(color, 0.85f * k));
            Place(parts[2], new Vector2(0f, r * 1.9f), r * (0.8f + 0.4f * beat), age * 200f, OhColors.A(Color.white, k));
        }

        void Daze(float r, float age, float k)
        {
            for (var i = 0; i < 3; i++)
            {
                // Three stars 120° apart circle at 400° per second on a flattened ellipse above
                // the head.
                var a = (age * 400f + i * 120f) * Mathf.Deg2Rad;
                var pos = new Vector2(Mathf.Cos(a) * r * 1.1f, r * 1.7f + Mathf.Sin(a) * r * 0.3f);
                Place(parts[i], pos, r * 0.7f, age * 300f, OhColors.A(Color.Lerp(color, Color.white, 0.5f), k));
            }
        }

        void Heaven(Vector2 c, float r, float age, float k)
        {
            // The clock turns at -1440° per second, four full turns.
            Place(parts[0], new Vector2(0f, r * 2.6f), r * 1.9f, -age * 1440f, OhColors.A(Color.white, 0.9f * k));
            Place(parts[1], Vector2.zero, r * 4f, 0f, OhColors.A(color, 0.3f * k));
            // Particles spawn at most every 0.04 s; next is used only by this style.
            if (Cine.Now < next) { return; }
            next = Cine.Now + 0.04f;
            Fx.Spawn(Visuals.GlowSprite, c, 0f, r * 2.2f, r * 1.4f, OhColors.A(color, 0.4f), 0.3f, 10);
            Fx.Spark(c + UnityEngine.Random.insideUnitCircle * r, UnityEngine.Random.insideUnitCircle * 3f,
                0.1f, OhColors.A(Color.white, 0.8f), 0.3f, 17);
        }

        void Mirror(float r, float age, float k)
        {
            // split swings between 1 and -1, and a negative x scale flips the sprite. The second
            // ring uses the opposite sign, so the two rings mirror each other.
            var split = Mathf.Cos(age * 4f);
            Place(parts[0], new Vector2(0f, r * 1.75f), r * 0.9f, 0f, OhColors.A(color, 0.75f * k));
            // Overwrites the uniform scale Place just set with a squashed, signed one.
            parts[0].transform.localScale = new Vector3(r * 1.1f * split, r * 0.38f, 1f);
            Place(parts[1], new Vector2(0f, r * 1.75f), r * 0.9f, 0f, OhColors.A(Color.Lerp(color, OhColors.Gold, 0.5f), 0.55f * k));
            parts[1].transform.localScale = new Vector3(r * 0.75f * -split, r * 0.26f, 1f);
        }

        void Silence(float r, float age, float k)
        {
            var pulse = 1f + 0.05f * Mathf.Sin(age * 6f);
            Place(parts[0], new Vector2(0f, r * 1.9f), r * 0.75f * pulse, 0f, OhColors.A(color, 0.8f * k));
            var s = parts[1];
            var len = r * 0.85f;
            // Unit vector at 35°, the same angle as the bar's rotation.
            var d = new Vector2(Mathf.Cos(35f * Mathf.Deg2Rad), Mathf.Sin(35f * Mathf.Deg2Rad));
            // Places the bar's centre half its length back along that direction from the ring's
            // centre.
            var mid = new Vector2(0f, r * 1.9f) - d * (len * 0.5f);
            s.transform.localPosition = new Vector3(mid.x, mid.y, 0f);
            s.transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
            s.transform.localScale = new Vector3(len, 0.07f, 1f);
            s.color = OhColors.A(color, 0.85f * k);
        }

        /// <summary>
        /// Keeps All free of destroyed auras, whichever way the aura ended.
        /// </summary>
        void OnDestroy() => All.Remove(this);
    }
}
