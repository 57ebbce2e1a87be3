/*
 * Card definition for the GwBulletRelay component. It sets display metadata and a yellow theme,
 * allows more than one copy, and builds per-copy stat rows from GwCfg.
 */
using StandverseCards.Cards;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwBulletRelayCard : ComponentCard<GwBulletRelay>
    {
        protected override string Art => "gw_relay";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// This is the only card in these files that overrides AllowMultiple to true, which matches
        /// the stat rows being labelled per copy.
        /// </summary>
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Bullet Relay";
        protected override string GetDescription() => "Kicked shots get kicked again, harder each pass. Stacks.";
        protected override CardInfoStat[] GetStats()
        {
            // Extra Kicks is floored at zero, so a BrKicksPerCopy of -2 shows as "+0". The
            // recharge row goes through S.Pct and has no leading plus, unlike the two rows above
            // it.
            return new[]
            {
                S.Good("Extra Kicks", "+" + Mathf.Max(0, GwCfg.BrKicksPerCopy.Value)),
                S.Good("Per Kick", "+" + GwFmt.Pct(GwCfg.BrDamagePerKick.Value)),
                S.Good("Recharge", S.Pct(GwCfg.BrRechargePerCopy.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
