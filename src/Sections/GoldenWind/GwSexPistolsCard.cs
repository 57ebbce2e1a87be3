/*
 * Card definition for GwSexPistols, bound through the ComponentCard type argument, with Uncommon
 * rarity and a yellow theme. GetStats reads kick damage, recharge and pass cooldown from GwCfg on
 * each call; kick damage goes through S.Pct, while the two timings use GwFmt.Secs.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwSexPistolsCard : ComponentCard<GwSexPistols>
    {
        protected override string Art => "gw_pistols";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Sex Pistols";
        protected override string GetDescription() =>
            "Six Pistols kick your shots at foes. Block: they re-kick shots in air.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Kick Damage", S.Pct(GwCfg.SpKickDamage.Value)),
            S.Good("Recharge", GwFmt.Secs(GwCfg.SpRecharge.Value)),
            S.Good("Pass Cooldown", GwFmt.Secs(GwCfg.SpPassCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
