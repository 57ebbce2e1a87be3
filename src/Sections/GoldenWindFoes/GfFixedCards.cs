/*
 * Declares the two Fixed cards. Fixed Footing shows hang time, a per-copy increase and a cooldown.
 * The Fixed Bullet Hail combo shows its release damage multiplier. Both read their numbers from
 * GfCfg entries when the stat lines are built.
 */
using BepInEx.Configuration;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // ===================== FIXED FOOTING =====================

    public class GfFixedFootingCard : ComponentCard<GfFixedFooting>
    {
        protected override string GetTitle() => "Fixed Footing";
        protected override string GetDescription() => "Mid-air jump with no jumps left: fix yourself in the air. Stacks.";
        protected override string Art => "gf_fixedfooting";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Returns true, which matches the "Stacks" text and the Per Copy stat line.
        /// </summary>
        protected override bool AllowMultiple => true;
        /// <summary>
        /// The per-copy time gets a literal "+" in front of whatever GfFmt.Secs returns for
        /// FfSecondsPerCopy.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Hang Time", GfFmt.Secs(GfCfg.FfSeconds.Value)), S.Good("Per Copy", "+" + GfFmt.Secs(GfCfg.FfSecondsPerCopy.Value)), S.Good("Cooldown", GfFmt.Secs(GfCfg.FfCooldown.Value)), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // ===================== FIXED BULLET HAIL =====================

    public class GfFixedBulletHailCard : ComponentCard<GfFixedBulletHail>
    {
        protected override string GetTitle() => "Fixed Bullet Hail";
        protected override string GetDescription() => "Combo. Hanging in the air fixes your shots; dropping fires them all.";
        protected override string Art => "gf_bullethail";
        protected override string Section => "GOLDEN WIND";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Shots Fixed is the fixed text "Auto", not a config value.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Release Dmg", GfFmt.Mult(GfCfg.FhReleaseDamage.Value)), S.Good("Shots Fixed", "Auto"), };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
