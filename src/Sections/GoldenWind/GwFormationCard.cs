/*
 * Card definition for the GwFormation component. It sets fixed display metadata and a yellow
 * theme, and builds stat rows in which only the fourth-shot multiplier comes from config.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwFormationCard : ComponentCard<GwFormation>
    {
        protected override string Art => "gw_formation";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Pistols Formation";
        protected override string GetDescription() => "Combo. Shots 1-3 get kicked; the 4th gets all six Pistols: x3, homing.";
        protected override CardInfoStat[] GetStats()
        {
            // The 4th-shot row multiplies TeLuckyDamage by PfDamage before formatting, so values
            // of 1.5 and 2 give 3. The first and third rows are fixed text that config never
            // changes.
            return new[]
            {
                S.Good("Shots 1-3", "Kicked"),
                S.Good("4th Shot", GwFmt.Mult(GwCfg.TeLuckyDamage.Value * GwCfg.PfDamage.Value)),
                S.Good("Pistols", "All 6")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
