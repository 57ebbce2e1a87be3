/*
 * Card definition for GwLadybug: a Common card that may be taken more than once, which also
 * applies a health modifier through Stats. Its stat lines read the heal per hit, the per-copy
 * bonus and the health value from GwCfg on each call.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwLadybugCard : ComponentCard<GwLadybug>
    {
        protected override string Art => "gw_ladybug";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Health is clamped to 0.5–3, so a configured 5 applies as 3.
            stats.health = Mathf.Clamp(GwCfg.LbHealth.Value, 0.5f, 3f);
        }

        protected override string GetTitle() => "Ladybug Brooch";
        protected override string GetDescription() =>
            "Hits send a golden ladybug back to you to heal. Stacks.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Heal Per Hit", GwFmt.Num(GwCfg.LbHeal.Value)),
            S.Good("Per Copy", "+" + GwFmt.Num(GwCfg.LbHealPerCopy.Value)),
            S.Good("Health", S.Pct(GwCfg.LbHealth.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
