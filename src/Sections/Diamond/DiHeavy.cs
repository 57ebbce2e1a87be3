/*
 * Marks a player as weighted for a limited time. Apply adds or reuses a DiHeavy on the target and
 * only ever raises its expiry and strength. IsHeavy and IsHeavyFrom read that same state. Each
 * Update draws a bobbing weight sprite, a ground glow and falling dust, and destroys the component
 * once it expires or the player dies. The Harmony prefix on PlayerVelocity.FixedUpdate reads the
 * component to slow the local player. A static list of every live instance lets ClearAll remove
 * them at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Extensions;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    public class DiHeavy : MonoBehaviour
    {
        /// <summary>
        /// Id of whoever applied the weight; the latest Apply overwrites it, and IsHeavyFrom and
        /// ClearOn compare against it.
        /// </summary>
        internal int OwnerId = -1;

        /// <summary>
        /// Filled in Awake and emptied in OnDestroy, so ClearAll can reach instances on any player.
        /// </summary>
        private static readonly List<DiHeavy> All = new List<DiHeavy>();
        internal float Until;
        internal float Strength;
        private Player player;
        private SpriteRenderer weight;
        private SpriteRenderer shadow;
        private float nextDust;

        internal static void Apply(Player target, int ownerId, float seconds, float strength)
        {
            if (target == null || target.data == null || target.data.dead) return;
            DiHeavy h = target.GetComponent<DiHeavy>() ?? target.gameObject.AddComponent<DiHeavy>();
            // Expiry can only move later, with the duration clamped to 0.1–4 s; e.g. a weight
            // ending at 10 with a new 1 s Apply at time 8 keeps 10.
            h.Until = Mathf.Max(h.Until, Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f));
            // Keeps the larger strength, capped to 0..1; e.g. 0.4 then 1.5 gives 1.
            h.Strength = Mathf.Clamp01(Mathf.Max(h.Strength, strength));
            // The owner changes even when the older, longer or stronger values are the ones kept.
            h.OwnerId = ownerId;
        }

        internal static bool IsHeavy(Player p)
        {
            DiHeavy h = p != null ? p.GetComponent<DiHeavy>() : null;
            // The enabled check matters because OnDisable zeroes Until, so a disabled or expired
            // weight reads as not heavy before Update destroys it.
            return h != null && h.enabled && Cine.Now < h.Until;
        }

        internal static bool IsHeavyFrom(Player p, int ownerId)
        {
            DiHeavy h = p != null ? p.GetComponent<DiHeavy>() : null;
            return h != null && h.enabled && Cine.Now < h.Until && h.OwnerId == ownerId;
        }

        internal static void ClearAll()
        {
            // Loops over a copy because OnDestroy removes entries from All; the list is cleared
            // right away since Destroy only takes effect later in the frame.
            foreach (DiHeavy h in All.ToArray()) if (h != null) Destroy(h);
            All.Clear();
        }

        internal static void ClearOn(Player target, int ownerId)
        {
            DiHeavy h = target != null ? target.GetComponent<DiHeavy>() : null;
            // Only removes a weight still owned by that id, so a weight re-applied by someone else
            // survives.
            if (h != null && h.OwnerId == ownerId) Destroy(h);
        }

        private void Awake() { player = GetComponent<Player>(); All.Add(this); }

        private void Update()
        {
            if (player == null || Cine.Now >= Until || player.data == null || player.data.dead) { Destroy(this); return; }
            bool shown = BodyVisibility.Visible(player);
            // Sprites are made lazily on the first Update; the weight draws at order 18, above the
            // glow at 17.
            if (weight == null)
            {
                weight = Fx.MakeSprite("SV_DiWeight", Fx.Sprite("di_weight", 0.5f, 0.5f) ?? Visuals.GlowSprite, Color.white, 18);
                shadow = Fx.MakeSprite("SV_DiWeightGlow", Visuals.GlowSprite, DiColors.A(DiColors.Moss, 0.5f), 17);
            }
            weight.enabled = shadow.enabled = shown;
            if (!shown) return;
            Vector2 at = player.transform.position;
            float r = Players.Radius(player);
            // |sin(7t)| × 0.12 bobs the weight down by up to 0.12 units, about twice a second.
            float rise = Mathf.Abs(Mathf.Sin(Cine.Now * 7f)) * 0.12f;
            weight.transform.position = new Vector3(at.x, at.y + r + 0.75f - rise, 0f);
            weight.transform.localScale = Vector3.one * 1.1f;
            shadow.transform.position = new Vector3(at.x, at.y + r * 0.2f, 0f);
            shadow.transform.localScale = new Vector3(2.6f * r, 1.2f * r, 1f);
            // Every 0.08 s a dust spark starts at a random x across the body, one radius above its
            // centre, falling at 5–9 units/s.
            if (Cine.Now >= nextDust)
            {
                nextDust = Cine.Now + 0.08f;
                Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-r, r), r),
                    Vector2.down * UnityEngine.Random.Range(5f, 9f), 0.1f,
                    DiColors.A(DiColors.Moss, 0.85f), 0.25f, 17);
            }
        }

        private void OnDisable()
        {
            // Zeroing Until keeps a re-enabled component from counting as heavy until Apply runs
            // again.
            Until = 0f;
            if (weight != null) weight.enabled = false;
            if (shadow != null) shadow.enabled = false;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites live on their own objects, so they are destroyed explicitly with this
            // component.
            if (weight != null) Destroy(weight.gameObject);
            if (shadow != null) Destroy(shadow.gameObject);
        }
    }

    // While the local player is weighted, damps horizontal speed, caps upward speed
    // and adds extra downward pull, scaled by the weight's strength.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class DiHeavyPatch
    {
        private static void Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            try
            {
                // Only the locally controlled player's velocity is changed here.
                if (___data == null || ___data.player == null || !Players.IsLocal(___data)) return;
                DiHeavy h = ___data.player.GetComponent<DiHeavy>();
                if (h == null || !h.enabled || Cine.Now >= h.Until) return;
                // E.g. strength 0.5: horizontal speed ×0.8, upward speed capped at 6.75, and y
                // loses 20 × fixedDeltaTime each step (0.4 at 0.02 s).
                float m = Mathf.Clamp01(h.Strength);
                ___velocity.x *= Mathf.Lerp(1f, 0.6f, m);
                float ceiling = Mathf.Lerp(12f, 1.5f, m);
                if (___velocity.y > ceiling) ___velocity.y = ceiling;
                ___velocity.y -= 40f * m * Time.fixedDeltaTime;
            }
            catch (Exception e) { DiLog.Warn("heavy", "Heavy hold failed: " + e.Message); }
        }
    }
}
