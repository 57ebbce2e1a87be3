/*
 * Card definition for GwStickyFingers, bound through the ComponentCard type argument, with
 * Uncommon rarity and a blue theme. GetStats reads zip distance, unzip damage and cooldown from
 * GwCfg on each call; the distance is formatted directly with one optional decimal instead of
 * through GwFmt.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwStickyFingersCard : ComponentCard<GwStickyFingers>
    {
        protected override string Art => "gw_sticky";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Sticky Fingers";
        protected override string GetDescription() =>
            "Block: zip through walls, cutting foes. Block again to zip back.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Zip Distance", GwCfg.SfDistance.Value.ToString("0.#")),
            S.Good("Unzip Damage", GwFmt.Num(GwCfg.SfDamage.Value)),
            S.Good("Cooldown", GwFmt.Secs(GwCfg.SfCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
