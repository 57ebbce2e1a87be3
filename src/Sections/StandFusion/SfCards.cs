/*
 * Builds the ten Stand Fusion cards. Each one is a ComponentCard tied to its own effect component
 * and supplies art, title, description, theme and a stat list. SfCard sets the shared section and
 * a default rarity for all of them. Each stat line reads its value from SfCfg at the moment
 * GetStats runs, so the shown text follows the current config. Many of the lines clamp the config
 * value before formatting it. Serrated Nail Spin is the only card here that also changes gun
 * stats, through Stats.
 */
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.StoneOcean;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // The Stand Fusion cards, each granting its own effect component.
    public abstract class SfCard<T> : ComponentCard<T> where T : Component
    {
        /// <summary>
        /// Every card below inherits this section and the Uncommon rarity. Cards that do not
        /// override NormalRarity (Serrated, Black Ankh, Life Transfiguration, Kyber, Fiber) get
        /// Uncommon from here, and the cards that do override it restate the same value.
        /// </summary>
        protected override string Section => "STAND FUSION";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
    }

    public class SfZaWarudoCard : SfCard<SfZaWarudoEffect>
    {
        protected override string Art => "sf_zawarudo";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Za Warudo Stopwatch";
        protected override string GetDescription()
            => "Block: stop time, throw knives. Frozen enemy bullets become knives.";
        /// <summary>
        /// The time stop line is capped at 3 seconds by Mathf.Min, so a config of 5 shows as 3,
        /// while knife damage and cooldown are formatted without a clamp.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Time Stop", SfFmt.Secs(Mathf.Min(3f, SfCfg.ZwStopSeconds.Value))),
            S.Good("Knife Damage", SfFmt.Num(SfCfg.ZwKnifeDamage.Value)),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.ZwCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class SfOraKameCard : SfCard<SfOraKameEffect>
    {
        protected override string Art => "sf_orakame";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Ora Kamehameha";
        protected override string GetDescription()
            => "Block: ORA barrage. Landed punches charge wall-piercing ki shots.";
        /// <summary>
        /// Barrage takes the larger of the Stardust hit count and this card's hit count (clamped to
        /// 1..60), then the larger of the two per-hit damages with one decimal. For example, SpHits
        /// 20, OkHits 100 and damages 8 and 12.34 show as "60x12.3".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Barrage", Mathf.Max(Sections.Stardust.ScCfg.SpHits.Value,
                Mathf.Clamp(SfCfg.OkHits.Value, 1, 60)) + "x" +
                Mathf.Max(Sections.Stardust.ScCfg.SpDamage.Value, SfCfg.OkDamagePerHit.Value)
                .ToString("0.#")),
            S.Good("Ki Shots", SfFmt.Mult(SfCfg.OkKiDamage.Value)),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.OkCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class SfThermalCard : SfCard<SfThermalEffect>
    {
        protected override string Art => "sf_thermal";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Thermal First Bomb";
        protected override string GetDescription()
            => "Hits stick thermal charges. Block: click! Full stacks pierce block.";
        /// <summary>
        /// Max Charges is clamped to 1..8, so a config of 0 shows "1" and 12 shows "8".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Per Charge", SfFmt.Num(SfCfg.TbDamagePerCharge.Value)),
            S.Good("Max Charges", Mathf.Clamp(SfCfg.TbMaxCharges.Value, 1, 8).ToString()),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.TbCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class SfSerratedCard : SfCard<SfSerratedEffect>
    {
        protected override string Art => "sf_serrated";

        protected override string GetTitle() => "Serrated Nail Spin";
        protected override string GetDescription()
            => "Fingernail hits stack serration. A full stack rips the foe open.";
        /// <summary>
        /// This assigns gun.damage instead of multiplying it, and clamps it to 0.5..3, so a config
        /// of 4 sets exactly 3.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
            => gun.damage = Mathf.Clamp(SfCfg.SnGunDamage.Value, 0.5f, 3f);
        /// <summary>
        /// The Damage line uses the same 0.5..3 clamp as Stats, so the shown percentage matches the
        /// value that Stats assigns.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Damage", S.Pct(Mathf.Clamp(SfCfg.SnGunDamage.Value, 0.5f, 3f))),
            S.Good("Per Stack", SfFmt.Pct(SfCfg.SnPerStack.Value)),
            S.Good("Rip", SfFmt.Num(SfCfg.SnRipDamage.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class SfBlackAnkhCard : SfCard<SfBlackAnkhEffect>
    {
        protected override string Art => "sf_blackankh";

        protected override string GetTitle() => "Black Flame Ankh";
        protected override string GetDescription()
            => "Every few seconds your next shot is a black flame ankh: burns max HP.";
        /// <summary>
        /// The burn rate is a per-second fraction scaled to a whole percent, so 0.03 shows "3%/s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Burn", Mathf.RoundToInt(SfCfg.BaBurnPerSecond.Value * 100f) + "%/s"),
            S.Good("Burn Time", SfFmt.Secs(SfCfg.BaBurnSeconds.Value)),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.BaCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class SfLifeTransCard : SfCard<SfLifeTransEffect>
    {
        protected override string Art => "sf_lifetrans";

        protected override string GetTitle() => "Life Transfiguration";
        protected override string GetDescription()
            => "Hits plant life seeds. The last seed blooms: roots, damage, a heal.";
        /// <summary>
        /// Seeds is clamped to 1..8, so a config of 0 still shows one seed.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Seeds", Mathf.Clamp(SfCfg.LtHitsToBloom.Value, 1, 8).ToString()),
            S.Good("Bloom", SfFmt.Num(SfCfg.LtBloomDamage.Value)),
            S.Good("Bloom Heal", SfFmt.Num(SfCfg.LtBloomHeal.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class SfJackpotCard : SfCard<SfJackpotEffect>
    {
        protected override string Art => "sf_jackpot";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Fourfold Jackpot";
        protected override string GetDescription()
            => "Lucky shot hits refill your gun and spin the reels. Jackpot: fever!";
        /// <summary>
        /// The jackpot chance is clamped to 0..1 before scaling, so 1.5 shows "100%" and 0.25 shows
        /// "25%". The fever rate is passed to S.Pct unclamped.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Jackpot", Mathf.RoundToInt(Mathf.Clamp01(SfCfg.JpChance.Value) * 100f) + "%"),
            S.Good("Fever Rate", S.Pct(SfCfg.JpFeverFireRate.Value)),
            S.Good("Fever", SfFmt.Secs(SfCfg.JpFeverSeconds.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class SfKyberCard : SfCard<SfKyberEffect>
    {
        protected override string Art => "sf_kyber";

        protected override string GetTitle() => "Kyber Rapier";
        protected override string GetDescription()
            => "Mid-air jump: a kyber rapier lunge that cuts foes and bullets.";
        /// <summary>
        /// The thrust count is clamped to 1..30 and joined to the per-hit damage, so 40 hits at 5
        /// damage reads "30x" followed by SfFmt's form of 5.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Thrusts", Mathf.Clamp(SfCfg.KrHits.Value, 1, 30) + "x" +
                SfFmt.Num(SfCfg.KrDamagePerHit.Value)),
            S.Good("Kyber Wave", SfFmt.Num(SfCfg.KrWaveDamage.Value)),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.KrCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class SfRivenCard : SfCard<SfRivenEffect>
    {
        protected override string Art => "sf_riven";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Riven Disc";
        protected override string GetDescription()
            => "Every few seconds a shot holds a disc: a hit steals one gun stat.";
        /// <summary>
        /// Steal is clamped to 0..0.8 before it becomes a percent, so 0.95 shows "80%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Steal", Mathf.RoundToInt(Mathf.Clamp(SfCfg.RdStealPct.Value,
                0f, 0.8f) * 100f) + "%"),
            S.Good("Steal Time", SfFmt.Secs(SfCfg.RdStealSeconds.Value)),
            S.Good("Silence", SfFmt.Secs(SfCfg.RdSilence.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class SfFiberCard : SfCard<SfFiberEffect>
    {
        protected override string Art => "sf_fiber";

        protected override string GetTitle() => "Life Fiber String";
        protected override string GetDescription()
            => "Block: a life-fiber string stitches a foe: yank, drain and slow.";
        /// <summary>
        /// Drain is clamped to 0..1, so 0.4 shows "40%". This matches the clamp that SfFiberEffect
        /// applies when it heals.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Damage", SfFmt.Num(SfCfg.LfDamage.Value)),
            S.Good("Drain", Mathf.RoundToInt(Mathf.Clamp01(SfCfg.LfDrain.Value) * 100f) + "%"),
            S.Good("Cooldown", SfFmt.Secs(SfCfg.LfCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
