/*
 * Defines the Beach Boy card: its title, text, art key, section, rarity and theme, plus stat lines
 * whose numbers are read from GfCfg entries when the stats are built.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== BEACH BOY =====================

    public class GfBeachBoyCard : ComponentCard<GfBeachBoy>
    {
        protected override string GetTitle() => "Beach Boy";
        protected override string GetDescription() => "Stand. Your gun: a rod. Cast through walls, hook a foe, reel them in.";
        protected override string Art => "gf_beachboy";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Hook damage is shown per second as tick damage divided by the tick interval, with the
        /// interval clamped to 0.1–1 s. Tick damage 2 every 0.25 s shows 8/s, and an interval of
        /// 0.05 is treated as 0.1, so it shows 20/s.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Hook Damage", GfFmt.Num(GfCfg.BbTickDamage.Value / Mathf.Clamp(GfCfg.BbTickEvery.Value, 0.1f, 1f)) + "/s"), S.Good("Cast Range", GfFmt.Num(GfCfg.BbRange.Value)), S.Bad("Your Gun", "Rod"), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
