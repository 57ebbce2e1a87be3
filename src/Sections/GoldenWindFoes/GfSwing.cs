/*
 * Declares the Grateful Dead and Man in the Mirror cards. Each supplies fixed text, art, section,
 * rarity and theme, plus stat lines built from GfCfg entries.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== GRATEFUL DEAD =====================

    public class GfGratefulDeadCard : ComponentCard<GfGratefulDead>
    {
        protected override string GetTitle() => "The Grateful Dead";
        protected override string GetDescription() => "Stand. Foes near you age: slower moves, shots and hits. Cold stops it.";
        protected override string Art => "gf_gratefuldead";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Slow and damage loss are clamped to 0–1 and shown as rounded percents. A value of 0.4
        /// reads -40%, and anything above 1 reads -100%.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Aging Aura", GfFmt.Num(GfCfg.GdRadius.Value)), S.Good("Foe Speed", "-" + Mathf.RoundToInt(Mathf.Clamp01(GfCfg.GdMoveSlow.Value) * 100f) + "%"), S.Good("Foe Damage", "-" + Mathf.RoundToInt(Mathf.Clamp01(GfCfg.GdDamageLoss.Value) * 100f) + "%"), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // ===================== MAN IN THE MIRROR =====================

    public class GfManInTheMirrorCard : ComponentCard<GfMirror>
    {
        protected override string GetTitle() => "Man in the Mirror";
        protected override string GetDescription() => "Stand. Block: pull a foe into the mirror. They can't shoot or block.";
        protected override string Art => "gf_mirror";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Your Shots is the fixed text "Pierce"; only mirror time and cooldown come from config.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Mirror Time", GfFmt.Secs(GfCfg.MmSeconds.Value)), S.Good("Your Shots", "Pierce"), S.Good("Cooldown", GfFmt.Secs(GfCfg.MmCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
