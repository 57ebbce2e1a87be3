/*
 * Card definition for GwMoodyBlues, bound through the ComponentCard type argument, with Uncommon
 * rarity and a pink theme. GetStats reads the replay window, replayed shot damage and cooldown
 * from GwCfg on each call, formatting them as seconds, a percentage and seconds, so the card
 * follows current config.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwMoodyBluesCard : ComponentCard<GwMoodyBlues>
    {
        protected override string Art => "gw_moody";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Moody Blues";
        protected override string GetDescription() =>
            "Block: replay your last 2s of shots. Block again to swap with it.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Replay", GwFmt.Secs(GwCfg.MbWindow.Value)),
            S.Good("Shot Damage", GwFmt.Pct(GwCfg.MbDamage.Value)),
            S.Good("Cooldown", GwFmt.Secs(GwCfg.MbCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }
}
