/*
 * Draws orbiting pips around a player, one ring per mark kind. Set creates a ring or updates its
 * count and timer, growing its pool of sprite pips as needed. LateUpdate then places every active
 * pip each frame. Each pip is set by evenly spaced angles, and its radius, scale and spin depend
 * on the kind. Rings hide when their timer runs out, the body is hidden or the object is disabled.
 * The pip objects are destroyed together with this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>Mode marks orbiting a character: bombs, saw blades or leaves (up to eight
    /// per ring), each ring shown until its timer runs out.</summary>
    public class SfMarkFx : MonoBehaviour
    {
        /// <summary>
        /// Rings are keyed by kind and stay in the dictionary after they expire, ready for the next
        /// Set.
        /// </summary>
        private readonly Dictionary<int, Ring> rings = new Dictionary<int, Ring>();
        private Player player;
        private float clock;

        private sealed class Ring
        {
            public int Count;
            public float Until;
            public readonly List<SpriteRenderer> Pips = new List<SpriteRenderer>();
        }

        private void Awake()
        {
            player = GetComponent<Player>();
        }

        internal void Set(int kind, int count, float seconds)
        {
            if (!rings.TryGetValue(kind, out Ring ring)) rings[kind] = ring = new Ring();
            // Count is clamped to 0 to 8, and duration to 0.05 to 10 seconds.
            ring.Count = Mathf.Clamp(count, 0, 8);
            ring.Until = Cine.Now + Mathf.Clamp(seconds, 0.05f, 10f);
            // The pool only grows. A smaller count disables the extra pips instead of destroying
            // them.
            while (ring.Pips.Count < ring.Count)
            {
                // Each kind has a fallback sprite, used when Fx.Sprite returns null.
                Sprite s = kind == SfMarks.Serration ? Fx.Sprite("sf_saw", 0.5f, 0.5f) ?? Visuals.StarSprite
                    : kind == SfMarks.Thermal ? Fx.Sprite("sf_bomb", 0.5f, 0.5f) ?? Visuals.DotSprite
                    : Fx.Sprite("sf_leaf", 0.5f, 0.5f) ?? Visuals.DotSprite;
                ring.Pips.Add(Fx.MakeSprite("SV_SfMark", s, Color.white, 19, transform));
            }
            for (int i = 0; i < ring.Pips.Count; i++)
                if (ring.Pips[i] != null) ring.Pips[i].enabled = i < ring.Count;
        }

        private void LateUpdate()
        {
            clock += Time.deltaTime;
            bool visible = player != null && BodyVisibility.Visible(player);
            // The inverse of the parent's horizontal world scale keeps each pip at a fixed world
            // size. For example, lossyScale.x 2 gives inv 0.5, so a 0.4 pip gets local scale 0.2.
            // Abs keeps a flipped parent from mirroring pips, and the 0.001 floor avoids division
            // by zero.
            float inv = 1f / Mathf.Max(0.001f, Mathf.Abs(transform.lossyScale.x));
            foreach (KeyValuePair<int, Ring> kv in rings)
            {
                Ring r = kv.Value;
                // A ring shows only while the body is visible, its timer is running and it has at
                // least one mark.
                bool on = visible && Cine.Now < r.Until && r.Count > 0;
                // Spin is in degrees: 260 per second for Serration and 120 for other kinds. Adding
                // kind times 40 offsets the rings so their pips do not line up.
                float spin = clock * (kv.Key == SfMarks.Serration ? 260f : 120f) + kv.Key * 40f;
                float radius = kv.Key == SfMarks.Thermal ? 1.05f : kv.Key == SfMarks.Serration ? 1.3f : 1.55f;
                for (int i = 0; i < r.Pips.Count; i++)
                {
                    SpriteRenderer p = r.Pips[i];
                    if (p == null) continue;
                    p.enabled = on && i < r.Count;
                    if (!p.enabled) continue;
                    // Pips are spaced evenly around the circle: 4 marks sit 90 degrees apart.
                    float a = (spin + i * (360f / Mathf.Max(1, r.Count))) * Mathf.Deg2Rad;
                    // Positions are set in world space every frame, so the parent's rotation does
                    // not turn the ring.
                    p.transform.position = transform.position + new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0f);
                    // Thermal pips pulse between 0.315 and 0.525 (0.42 times 1 plus or minus
                    // 0.25), each with a phase offset by its index.
                    float s = kv.Key == SfMarks.Thermal ? 0.42f * (1f + 0.25f * Mathf.Sin(clock * 14f + i))
                        : kv.Key == SfMarks.Serration ? 0.4f : 0.34f;
                    p.transform.localScale = new Vector3(s * inv, s * inv, 1f);
                    // Serration blades spin at 720 degrees per second; the other kinds turn to
                    // match their angle on the ring.
                    p.transform.rotation = Quaternion.Euler(0f, 0f, kv.Key == SfMarks.Serration ? clock * 720f : a * Mathf.Rad2Deg);
                }
            }
        }

        private void OnDisable()
        {
            // Expiring every ring keeps stale marks from reappearing on re-enable before the next
            // Set.
            foreach (Ring r in rings.Values) r.Until = 0f;
        }

        private void OnDestroy()
        {
            // Pips live on separate objects under this transform and are destroyed explicitly.
            foreach (Ring r in rings.Values)
                foreach (SpriteRenderer p in r.Pips)
                    if (p != null) UnityEngine.Object.Destroy(p.gameObject);
        }
    }
}
