/*
 * Declares the Little Feet card, whose description and stat lines are built from GfCfg shrink
 * entries.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== LITTLE FEET =====================

    public class GfLittleFeetCard : ComponentCard<GfLittleFeet>
    {
        protected override string GetTitle() => "Little Feet";
        /// <summary>
        /// The stack count in the text is clamped to 1–6, so a config value of 0 still reads as 1
        /// cut.
        /// </summary>
        protected override string GetDescription() => "Stand. Hits shrink the foe and their damage. " + Mathf.Clamp(GfCfg.LfMaxStacks.Value, 1, 6) + " cuts: mouse-sized.";
        protected override string Art => "gf_littlefeet";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Both percentages clamp the fraction to 0–0.3, the same range GfShrink uses, and then
        /// round. A value of 0.15 shows -15%, and 0.5 shows -30%.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Shrink/Hit", "-" + Mathf.RoundToInt(Mathf.Clamp(GfCfg.LfShrinkPerStack.Value, 0f, 0.3f) * 100f) + "%"), S.Good("Weaker/Hit", "-" + Mathf.RoundToInt(Mathf.Clamp(GfCfg.LfDamagePerStack.Value, 0f, 0.3f) * 100f) + "%"), S.Good("Mouse Size", GfFmt.Secs(GfCfg.LfMouseSeconds.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }
}
