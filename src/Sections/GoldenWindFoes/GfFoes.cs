/*
 * Declares the Metallica, Iron Camouflage and Razor Ambush cards. Each sets a title, description,
 * art key, section, rarity and theme, and builds its stat lines from GfCfg entries. Of the three,
 * only Iron Camouflage can be taken more than once.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== METALLICA =====================

    public class GfMetallicaCard : ComponentCard<GfMetallica>
    {
        protected override string GetTitle() => "Metallica";
        protected override string GetDescription() => "Stand. Hits bleed the foe's iron. Block: it bursts out as razors.";
        protected override string Art => "gf_metallica";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Bleed", GfFmt.Num(GfCfg.MeBleed.Value)), S.Good("Razor Burst", GfFmt.Num(GfCfg.MeBurstDamage.Value)), S.Good("Cooldown", GfFmt.Secs(GfCfg.MeBurstCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
    // ===================== IRON CAMOUFLAGE =====================

    public class GfIronCamouflageCard : ComponentCard<GfIronCamouflage>
    {
        protected override string GetTitle() => "Iron Camouflage";
        protected override string GetDescription() => "Stand still: vanish into iron dust. Your first shot out hits harder.";
        protected override string Art => "gf_ironcamo";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The only card in this group that returns true here, which pairs with its Per Copy stat
        /// line.
        /// </summary>
        protected override bool AllowMultiple => true;
        /// <summary>
        /// Ambush damage is formatted with GfFmt.Mult and the per-copy bonus with GfFmt.Plus, so
        /// the two lines use different formats.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Ambush Dmg", GfFmt.Mult(GfCfg.IcAmbushDamage.Value)), S.Good("Per Copy", GfFmt.Plus(GfCfg.IcAmbushPerCopy.Value)), S.Good("Still For", GfFmt.Secs(GfCfg.IcStillSeconds.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // ===================== RAZOR AMBUSH =====================

    public class GfRazorAmbushCard : ComponentCard<GfRazorAmbush>
    {
        protected override string GetTitle() => "Razor Ambush";
        /// <summary>
        /// Razor Ambush reads its own stillness time from RaStillSeconds, separate from Iron
        /// Camouflage's IcStillSeconds.
        /// </summary>
        protected override string GetDescription() => "Combo. Faster camouflage; your ambush hit bursts a razor storm.";
        protected override string Art => "gf_razorambush";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The bleed multiplier is formatted locally with "0.#" after a literal x, so 2 shows as x2
        /// and 1.5 as x1.5, using the current culture's decimal separator.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Razors", GfFmt.Num(GfCfg.RaRazors.Value)), S.Good("Ambush Bleed", "x" + GfCfg.RaBleedMultiplier.Value.ToString("0.#")), S.Good("Still For", GfFmt.Secs(GfCfg.RaStillSeconds.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
