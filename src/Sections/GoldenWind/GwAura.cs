using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Shared "this player is currently doing a thing" readout — one tinted glow
    // + ring pair clung to a player's body while an aura is up, so an opponent
    // can always see *who* is about to do what. Non-networked: every client just
    // reads the same player's state and draws its own copy. Keyed by
    // (target, key) so an aura can stack another for the same body under a
    // different key.
    public class GwAura : MonoBehaviour
    {
        private static readonly List<GwAura> All = new List<GwAura>();

        private Player target;
        private string key;
        private float until;
        private float age;
        private float size;
        private Color color;
        private SpriteRenderer glow, ringA, ringB;

        // Show (or refresh) an aura on `target`; repeat calls extend the timer
        // up to `seconds` from now and replace the color/size.
        internal static void Show(Player target, string key, Color color, float seconds, float size = 2f)
        {
            if (target == null) return;
            // Matching uses both target and key. A new key adds a second aura on the same body.
            var a = All.Find(x => x != null && x.target == target && x.key == key);
            if (a == null)
            {
                var go = new GameObject("SV_GwAura");
                GwTransient.Add(go);
                a = go.AddComponent<GwAura>();
                a.target = target;
                a.key = key;
                a.glow = Fx.MakeSprite("SV_GwAuraGlow", Visuals.GlowSprite, Color.clear, 11, go.transform);
                a.ringA = Fx.MakeSprite("SV_GwAuraRing", Fx.RingSprite, Color.clear, 12, go.transform);
                a.ringB = Fx.MakeSprite("SV_GwAuraRing", Fx.RingSprite, Color.clear, 12, go.transform);
                All.Add(a);
            }
            a.color = color;
            a.size = size;
            // Max keeps a longer timer already running, so a shorter repeat never cuts the aura
            // short. Duration is clamped to between 0.1 and 6 s.
            a.until = Mathf.Max(a.until, Cine.Now + Mathf.Clamp(seconds, 0.1f, 6f));
        }

        internal static void ClearAll()
        {
            foreach (var a in All.ToArray())
                if (a != null) Destroy(a.gameObject);
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (target == null || target.data == null || target.data.dead
                || !target.gameObject.activeInHierarchy || Cine.Now >= until)
            {
                Destroy(gameObject);
                return;
            }
            bool vis = BodyVisibility.Visible(target);
            glow.enabled = ringA.enabled = ringB.enabled = vis;
            // While the body is hidden, the aura is neither moved nor animated, but it still
            // expires.
            if (!vis) return;

            transform.position = target.transform.position;
            // Fades in over 0.12 s and fades out over the last 0.3 s.
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.3f) * Mathf.Clamp01(age / 0.12f);
            float s = size * (1f + 0.06f * Mathf.Sin(age * 6f));
            glow.transform.localScale = new Vector3(s, s, 1f);
            glow.color = GwColors.A(color, 0.28f * fade);
            ringA.transform.localScale = new Vector3(s * 0.85f, s * 0.55f, 1f);
            ringA.transform.rotation = Quaternion.Euler(0f, 0f, age * 140f);
            ringA.color = GwColors.A(Color.Lerp(color, Color.white, 0.3f), 0.75f * fade);
            ringB.transform.localScale = new Vector3(s * 0.6f, s * 0.95f, 1f);
            ringB.transform.rotation = Quaternion.Euler(0f, 0f, -age * 95f);
            ringB.color = GwColors.A(color, 0.55f * fade);
        }

        private void OnDestroy() { All.Remove(this); }
    }
}
