/*
 * Keeps a timed shrink debuff on a player and reports its effects, and also defines the Kraft Work
 * card. Set attaches or reuses a GfShrink on the target and stamps the stack and mouse end times
 * on the Cutscene.Cine.Now clock. The static queries compare against those times, so an expired
 * effect reads as neutral even while the component is still alive. Each LateUpdate eases the
 * player's scale toward the current target. The component removes itself once back at full size,
 * and OnDestroy restores the health-based natural scale. The static All list lets ClearAll remove
 * every instance in one call.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ---------- Stand-side (target-side) state: shrink ----------
    // Lives on the player being SHRUNK (foe-side debuffs). Keyed by player.
    public class GfShrink : MonoBehaviour
    {
        /// <summary>
        /// Every instance adds itself here in Awake and removes itself in OnDestroy. While the list
        /// is empty, Of skips GetComponent entirely.
        /// </summary>
        private static readonly List<GfShrink> All = new List<GfShrink>();
        private Player player; private int stacks; private float stacksUntil;
        private float shown = 1f; private float mouseUntil;

        /// <summary>
        /// Replaces the stack count rather than adding to it, clamped to 0–10, and restarts the
        /// stack timer. The mouse window is restamped only when mouseSeconds is positive, so
        /// passing 0 leaves a running window alone.
        /// </summary>
        internal static void Set(Player p, int stacks, float stackSeconds, float mouseSeconds)
        {
            if (p == null || p.data == null || p.data.dead) return;
            GfShrink s = p.GetComponent<GfShrink>() ?? p.gameObject.AddComponent<GfShrink>();
            s.player = p; s.stacks = Mathf.Clamp(stacks, 0, 10);
            s.stacksUntil = Cutscene.Cine.Now + Mathf.Max(0f, stackSeconds);
            if (mouseSeconds > 0f) s.mouseUntil = Cutscene.Cine.Now + mouseSeconds;
        }

        // Match end: destroy every live shrink.
        internal static void ClearAll()
        {
            foreach (GfShrink s in All.ToArray()) if (s != null) Destroy(s);
            All.Clear();
        }

        private static GfShrink Of(Player p) { return (p != null && All.Count > 0) ? p.GetComponent<GfShrink>() : null; }
        internal static bool IsMouse(Player p) { var s = Of(p); return s != null && Cutscene.Cine.Now < s.mouseUntil; }
        internal static int Stacks(Player p) { var s = Of(p); return (s != null && Cutscene.Cine.Now < s.stacksUntil) ? s.stacks : 0; }
        /// <summary>
        /// Mouse state takes precedence over stacks. With 0.15 per stack and 4 stacks the result is
        /// 1 − 0.6 = 0.4. Ten stacks at 0.3 would give a negative value, so the floor holds it at
        /// 0.1.
        /// </summary>
        internal static float DamageMult(Player p)
        {
            var s = Of(p); if (s == null) return 1f;
            if (Cutscene.Cine.Now < s.mouseUntil)
                return 1f - Mathf.Clamp(GfCfg.LfMouseDamage.Value, 0f, 0.9f);
            if (Cutscene.Cine.Now >= s.stacksUntil) return 1f;
            return Mathf.Max(0.1f, 1f - Mathf.Clamp(GfCfg.LfDamagePerStack.Value, 0f, 0.3f) * s.stacks);
        }
        internal static float JumpMult(Player p)
        {
            if (!IsMouse(p)) return 1f;
            return 1f - Mathf.Clamp(GfCfg.LfMouseJump.Value, 0f, 0.9f);
        }

        private void Awake() { All.Add(this); player = GetComponent<Player>(); }

        private float Target()
        {
            float now = Cutscene.Cine.Now;
            if (now < mouseUntil) return Mathf.Clamp(GfCfg.LfMouseScale.Value, 0.2f, 1f);
            if (now < stacksUntil) return Mathf.Clamp(1f - Mathf.Clamp(GfCfg.LfShrinkPerStack.Value, 0f, 0.3f) * stacks, 0.2f, 1f);
            return 1f;
        }

        /// <summary>
        /// At 100 max health and a size multiplier of 1, this gives 1.2 × 1.2^0.2 ≈ 1.24. It is
        /// recomputed every frame, so changes to health or size carry through.
        /// </summary>
        private static Vector3 Natural(Player p)
        {
            // Health-based size formula x their own sizeMultiplier stat.
            CharacterData d = p.data;
            float health = d != null ? Mathf.Max(1f, d.maxHealth) : 100f;
            float sizeMult = d != null && d.stats != null ? d.stats.sizeMultiplier : 1f;
            return Vector3.one * (1.2f * Mathf.Pow((health / 100f) * 1.2f, 0.2f) * sizeMult);
        }

        private void LateUpdate()
        {
            if (player == null) { Destroy(this); return; }
            float t = Target();
            // At 2.5 units per second, easing from full size to 0.5 takes 0.2 s.
            shown = Mathf.MoveTowards(shown, t, Time.deltaTime * 2.5f);
            player.transform.localScale = Natural(player) * shown;
            if (t >= 0.999f && shown >= 0.999f) Destroy(this);
        }

        /// <summary>
        /// Disabling the component destroys it, so OnDestroy still runs and puts back the natural
        /// scale.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            All.Remove(this);
            // Restore the natural scale.
            if (player != null) player.transform.localScale = Natural(player);
        }
    }

    // ===================== KRAFT WORK =====================

    public class GfKraftWorkCard : ComponentCard<GfKraftWork>
    {
        protected override string GetTitle() => "Kraft Work";
        protected override string GetDescription() => "Stand. Block: fix shots in mid-air, yours and theirs. Block: fire!";
        protected override string Art => "gf_kraftwork";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Fix Time", GfFmt.Secs(GfCfg.KwFixSeconds.Value)), S.Good("Release Dmg", GfFmt.Mult(GfCfg.KwReleaseDamage.Value)), S.Good("Cooldown", GfFmt.Secs(GfCfg.KwCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
