/*
 * Declares the Oasis card, whose swim time, surface hit damage and cooldown are read from GfCfg
 * entries when the stat lines are built.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== OASIS =====================

    public class GfOasisCard : ComponentCard<GfOasis>
    {
        protected override string GetTitle() => "Oasis";
        protected override string GetDescription() => "Stand. Double-tap block: swim through the ground, then burst out.";
        protected override string Art => "gf_oasis";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Swim time and cooldown are formatted with GfFmt.Secs, and surface damage with GfFmt.Num.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Swim", GfFmt.Secs(GfCfg.OaSeconds.Value)), S.Good("Surface Hit", GfFmt.Num(GfCfg.OaSurfaceDamage.Value)), S.Good("Cooldown", GfFmt.Secs(GfCfg.OaCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }
}
