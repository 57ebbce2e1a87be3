/*
 * Card definition that binds the GwPurpleHazeFeedback component to its display metadata and a
 * green theme, and turns three GwCfg values into stat rows when GetStats runs.
 */
using StandverseCards.Cards;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwFeedbackCard : ComponentCard<GwPurpleHazeFeedback>
    {
        protected override string Art => "gw_feedback";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Purple Haze Feedback";
        protected override string GetDescription() => "Evolved: faster capsules; the virus spares you, slows and hunts foes.";
        protected override CardInfoStat[] GetStats()
        {
            // No value here is clamped or floored. Each row formats the current GwCfg entry
            // directly, so any configured value, including zero or a negative one, is displayed as
            // is.
            return new[]
            {
                S.Good("Recharge", GwFmt.Secs(GwCfg.PfbRecharge.Value)),
                S.Good("Cloud DPS", GwFmt.Num(GwCfg.PfbDps.Value)),
                S.Good("Slow", GwFmt.Pct(GwCfg.PfbSlow.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
