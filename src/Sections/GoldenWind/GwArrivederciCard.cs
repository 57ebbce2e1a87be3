/*
 * Card definition for the GwArrivederci component. It sets fixed display metadata and a cold blue
 * theme, and builds its three stat rows from GwCfg values whenever GetStats is called.
 */
using StandverseCards.Cards;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwArrivederciCard : ComponentCard<GwArrivederci>
    {
        protected override string Art => "gw_arrivederci";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Arrivederci";
        protected override string GetDescription() => "Your hits zip foes. Enough zips and they come apart in a burst.";
        protected override CardInfoStat[] GetStats()
        {
            // Zips Needed is clamped to 1..10 before formatting, so 12 shows as 10 and 0 shows as
            // 1. Burst damage and the zip window are shown unclamped.
            return new[]
            {
                S.Good("Zips Needed", GwFmt.Num(Mathf.Clamp(GwCfg.ArZips.Value, 1, 10))),
                S.Good("Burst Damage", GwFmt.Num(GwCfg.ArDamage.Value)),
                S.Good("Zip Window", GwFmt.Secs(GwCfg.ArWindow.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
