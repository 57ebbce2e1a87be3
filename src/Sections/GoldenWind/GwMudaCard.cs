/*
 * Card definition for GwMuda, bound through the ComponentCard type argument, with Uncommon rarity
 * and a yellow theme. GetStats reads punch count, punch damage and cooldown from GwCfg on each
 * call; the punch count is shown clamped to 1–40, so a configured 50 displays as 40.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwMudaCard : ComponentCard<GwMuda>
    {
        protected override string Art => "gw_muda";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Muda Muda Muda";
        protected override string GetDescription() =>
            "Block: a golden barrage; hits overload the foe's senses and slow them.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Punches", GwFmt.Num(Mathf.Clamp(GwCfg.MuHits.Value, 1, 40))),
            S.Good("Punch Damage", GwFmt.Num(GwCfg.MuDamage.Value)),
            S.Good("Cooldown", GwFmt.Secs(GwCfg.MuCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
