/*
 * Declares the Notorious B.I.G, King Crimson and Green Day cards. Each has a fixed title,
 * description, art key, section and theme, and builds its stat lines from GfCfg entries. King
 * Crimson is set to Rare, while the other two are Uncommon.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== NOTORIOUS B.I.G =====================

    public class GfNotoriousBigCard : ComponentCard<GfNotoriousBig>
    {
        protected override string GetTitle() => "Notorious B.I.G";
        /// <summary>
        /// The threshold fraction becomes a rounded percent in the text, so 0.25 reads as "Below
        /// 25% HP".
        /// </summary>
        protected override string GetDescription() => "Stand. Below " + Mathf.RoundToInt(GfCfg.NbThreshold.Value * 100f) + "% HP a blob wakes: it eats bullets and bites foes.";
        protected override string Art => "gf_notoriousbig";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Per Point is the fixed text "Once", not a config value.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Bite", GfFmt.Num(GfCfg.NbBite.Value)), S.Good("Duration", GfFmt.Secs(GfCfg.NbSeconds.Value)), S.Good("Per Point", "Once"), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // ===================== KING CRIMSON =====================

    public class GfKingCrimsonCard : ComponentCard<GfKingCrimsonEffect>
    {
        protected override string GetTitle() => "King Crimson";
        protected override string GetDescription() => "Stand. Block: erase time; hits skip you, you speed up, then strike.";
        protected override string Art => "gf_king_crimson";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Time Erase", GfFmt.Secs(GfCfg.KcErase.Value)), S.Good("Epitaph Hit", GfFmt.Num(GfCfg.KcStrikeDamage.Value)), S.Good("Cooldown", GfFmt.Secs(GfCfg.KcCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    // ===================== GREEN DAY =====================

    public class GfGreenDayCard : ComponentCard<GfGreenDay>
    {
        protected override string GetTitle() => "Green Day";
        protected override string GetDescription() => "Stand. Foes below you rot while they move down. Your hits seed mold.";
        protected override string Art => "gf_greenday";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The hit-mold count is clamped to 0–8 and written before an x and the formatted tick
        /// damage. A count of 5 reads "+5x" followed by the damage, and a count of 12 is shown as
        /// 8.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Mold", GfFmt.Num(GfCfg.GrMoldDps.Value) + "/s"), S.Good("Hit Mold", "+" + Mathf.Clamp(GfCfg.GrHitTicks.Value, 0, 8) + "x" + GfFmt.Num(GfCfg.GrHitTickDamage.Value)), S.Good("Range", GfFmt.Num(GfCfg.GrRange.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
