/*
 * Card definition for GwPurpleHaze, bound through the ComponentCard type argument, with Uncommon
 * rarity and a purple theme. GetStats reads cloud damage per second, capsule recharge and punch
 * cooldown from GwCfg on each call, formatting them as a number and two durations, so the card
 * follows current config.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwPurpleHazeCard : ComponentCard<GwPurpleHaze>
    {
        protected override string Art => "gw_purplehaze";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Purple Haze";
        protected override string GetDescription() =>
            "Shots carry virus capsules (hurt all). Block: punch one open on a foe.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Cloud DPS", GwFmt.Num(GwCfg.PhDps.Value)),
            S.Good("Capsule Every", GwFmt.Secs(GwCfg.PhRecharge.Value)),
            S.Good("Punch Cooldown", GwFmt.Secs(GwCfg.PhPunchCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
