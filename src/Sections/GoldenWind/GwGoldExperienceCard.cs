/*
 * Card definition for GwGoldExperience, bound through the ComponentCard type argument, giving the
 * base its art key, section, Uncommon rarity, text and yellow theme. GetStats reads GeDamage,
 * GeHeal, GeFrogReflect and GeFrogCooldown from GwCfg on each call, so the card follows current
 * config; the Lash / Heal line joins two numbers as damage/+heal.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    public class GwGoldExperienceCard : ComponentCard<GwGoldExperience>
    {
        protected override string Art => "gw_goldexp";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Gold Experience";
        protected override string GetDescription() =>
            "Wall shots sprout life that lashes foes. Block: a frog returns a shot.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Lash / Heal", GwFmt.Num(GwCfg.GeDamage.Value) + "/+" + GwFmt.Num(GwCfg.GeHeal.Value)),
            S.Good("Frog Reflect", GwFmt.Pct(GwCfg.GeFrogReflect.Value)),
            S.Good("Frog Cooldown", GwFmt.Secs(GwCfg.GeFrogCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
