/*
 * Draws a pulsing glow and ring aura around a player for a limited time. The static Show call
 * either lengthens an aura already following that player or builds a new holder object with three
 * sprite parts. Each aura's LateUpdate then follows the player, pulses and fades the parts and
 * drops trailing glow particles. It destroys itself once its deadline passes or the player dies,
 * is disabled or goes null. A shared static list lets Show, End and ClearAll find auras, and
 * OnDestroy takes each aura off it.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    public class GfEraseAura : MonoBehaviour
    {
        /// <summary>
        /// Registry of live auras, which Show scans so that a player gets one aura at a time.
        /// </summary>
        private static readonly List<GfEraseAura> All = new List<GfEraseAura>();
        private readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();
        private Player target;
        private Color color;
        private float start;
        private float until;
        private float next;

        internal static void Show(Player t, float seconds, Color c)
        {
            if (t == null)
            {
                return;
            }
            foreach (GfEraseAura a in All)
            {
                if (a != null && a.target == t)
                {
                    // A repeat call can only lengthen the aura, never shorten it, and the colour
                    // passed the second time is ignored.
                    a.until = Mathf.Max(a.until, Cine.Now + seconds);
                    return;
                }
            }
            GameObject holder = new GameObject("SV_GfEraseAura");
            GfEraseAura aura = holder.AddComponent<GfEraseAura>();
            aura.target = t;
            aura.color = c;
            aura.start = Cine.Now;
            // The 0.05 second floor means a zero or negative duration still shows the aura briefly
            // rather than destroying it on the first frame.
            aura.until = Cine.Now + Mathf.Max(0.05f, seconds);
            // Part order matters: LateUpdate treats index 0 as the glow, 1 as the steady ring and
            // 2 as the expanding ring.
            aura.Part(Visuals.GlowSprite, 11);
            aura.Part(Fx.RingSprite, 12);
            aura.Part(Fx.RingSprite, 12);
            All.Add(aura);
        }

        internal static void End(Player t)
        {
            foreach (GfEraseAura a in All.ToArray())
            {
                if (a != null && a.target == t)
                {
                    // Setting the deadline to zero makes the next LateUpdate destroy the aura, and
                    // OnDestroy then removes it from the list.
                    a.until = 0f;
                }
            }
        }

        internal static void ClearAll()
        {
            foreach (GfEraseAura a in All.ToArray())
            {
                if (a != null)
                {
                    Destroy(a.gameObject);
                }
            }
            All.Clear();
        }

        private void Part(Sprite s, int order)
        {
            parts.Add(Visuals.MakeWorldSprite("SV_GfAuraPart", transform, s, Color.clear, 0, order));
        }

        private void LateUpdate()
        {
            float now = Cine.Now;
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy || now >= until)
            {
                Destroy(gameObject);
                return;
            }
            bool vis = BodyVisibility.Visible(target);
            foreach (SpriteRenderer p in parts)
            {
                if (p != null)
                {
                    p.enabled = vis;
                }
            }
            if (!vis)
            {
                return;
            }
            Vector2 pos = target.transform.position;
            float radius = Players.Radius(target);
            float t = now - start;
            float left = until - now;
            // The aura fades in over 0.12 seconds and out over the last 0.2: at t = 0.06 with 0.1
            // seconds left, the fade is 0.5 * 0.5 = 0.25.
            float fade = Mathf.Clamp01(t / 0.12f) * Mathf.Clamp01(left / 0.2f);
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float pulse = 1f + 0.12f * Mathf.Sin(t * 22f);
            Place(parts[0], radius * 4.2f * pulse, GfColors.A(color, 0.28f * fade));
            Place(parts[1], radius * 3.2f * pulse, GfColors.A(color, 0.85f * fade));
            // Burst cycles from 0 to 1 every 0.4 seconds, so the third ring grows from 2.2 to 5.2
            // radii while its alpha drops to zero, then restarts.
            float burst = Mathf.Repeat(t * 2.5f, 1f);
            Place(parts[2], radius * (2.2f + 3f * burst), GfColors.A(Color.Lerp(color, Color.white, 0.4f), 0.6f * (1f - burst) * fade));
            // Next starts at zero, so the first visible frame spawns a particle, and later ones
            // come at most every 0.05 seconds.
            if (now >= next)
            {
                next = now + 0.05f;
                Fx.Spawn(Visuals.GlowSprite, pos, 0f, radius * 2.4f, radius * 1.2f, GfColors.A(color, 0.35f), 0.35f, 10);
            }
        }

        private static void Place(SpriteRenderer sr, float scale, Color c)
        {
            if (sr == null)
            {
                return;
            }
            sr.transform.localPosition = Vector3.zero;
            sr.transform.localRotation = Quaternion.identity;
            sr.transform.localScale = new Vector3(scale, scale, 1f);
            sr.color = c;
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }
}
