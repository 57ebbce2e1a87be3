/*
 * Card definition that ties the GwAriAri component type to fixed title, art key, section, rarity
 * and theme, and builds its stat rows from GwCfg values read each time GetStats runs.
 */
using StandverseCards.Cards;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwAriAriCard : ComponentCard<GwAriAri>
    {
        protected override string Art => "gw_ariari";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Ari Ari Ari";
        protected override string GetDescription() => "Combo. Block: zip-dash into a barrage; every third punch zips the foe.";
        protected override CardInfoStat[] GetStats()
        {
            // The punch count is clamped to 1..30 for display only, so a configured AaHits of 45
            // reads as 30 and 0 reads as 1. The burst row puts a plus sign before the formatted
            // percentage.
            return new[]
            {
                S.Good("Punches", GwFmt.Num(Mathf.Clamp(GwCfg.AaHits.Value, 1, 30))),
                S.Good("Burst", "+" + GwFmt.Pct(GwCfg.AaBurstBonus.Value)),
                S.Good("Cooldown", GwFmt.Secs(GwCfg.AaCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
