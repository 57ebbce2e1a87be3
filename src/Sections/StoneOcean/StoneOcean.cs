/*
 * Defines the card face for each Stone Ocean Stand, block and combo card. Every class here is a
 * ComponentCard bound to an effect type that carries the behaviour, while the card supplies the
 * art key, title, description, section label, rarity, colour theme and stat lines. Stat lines are
 * rebuilt from live SoCfg values each time GetStats runs, so a config change shows on the card
 * without code changes. Weather Report and Foo Fighters also override Stats to write gun or
 * character modifiers, and their displays repeat the same clamps so that what is shown matches
 * what is applied.
 */
using System.Linq;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.StoneOcean
{
    // ==================== Stand core ====================

    // Stand. Block: string yanks foes or grapples walls.
    public class SoStoneFreeCard : ComponentCard<SoStoneFreeEffect>
    {
        protected override string Art { get => "so_stonefree"; }
        protected override string GetTitle() => "Stone Free";
        protected override string GetDescription() => "Stand. Block: string yanks foes or grapples walls; up close, ORA rush.";
        /// <summary>
        /// Every card in this file uses this same section label, so changing it on one card alone
        /// would set that card apart from the rest.
        /// </summary>
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Lash damage, range and cooldown are shown straight from config with no clamping, unlike
        /// the clamped values on Weather Report and Foo Fighters.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Lash Damage", SoFmt.Num(SoCfg.SfDamage.Value)), S.Good("Range", SoFmt.Num(SoCfg.SfRange.Value)), S.Good("Cooldown", SoFmt.Secs(SoCfg.SfCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    // Weather Report — wind speeds your bullets. Block: a gale blows.
    public class SoWeatherReportCard : ComponentCard<SoWeatherReportEffect>
    {
        protected override string Art { get => "so_weather"; }
        protected override string GetTitle() => "Weather Report";
        protected override string GetDescription() => "Stand. Wind speeds bullets; hits call lightning. Block: a gale blows.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Only projectileSpeed is written here; the stats and block arguments are not touched.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.projectileSpeed = BulletSpeed;
        }
        /// <summary>
        /// Clamps to 0.5–3 and is read by both Stats and GetStats, so the applied speed and the
        /// displayed value cannot drift apart. A config value of 5 is applied and shown as 3, and
        /// one of 0.2 as 0.5.
        /// </summary>
        static float BulletSpeed => Mathf.Clamp(SoCfg.WrBulletSpeed.Value, 0.5f, 3f);
        /// <summary>
        /// Bolt damage comes unclamped from config, while Hits / Bolt is floored at 1, so a
        /// configured 0 or negative value reads as 1.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Bullet Speed", S.Pct(BulletSpeed)), S.Good("Bolt Damage", SoFmt.Num(SoCfg.WrBoltDamage.Value)), S.Good("Hits / Bolt", Mathf.Max(1, SoCfg.WrEvery.Value).ToString()) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // Whitesnake — silence. Block: fog eats shots.
    public class SoWhitesnakeCard : ComponentCard<SoWhitesnakeEffect>
    {
        protected override string Art { get => "so_whitesnake"; }
        protected override string GetTitle() => "Whitesnake";
        protected override string GetDescription() => "Stand. Disc shots silence and heal. Block: melting fog eats shots.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Disc Every is formatted as seconds, a time interval, unlike the shot counts on Stand
        /// Disc and Memory Disc.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Silence", SoFmt.Secs(SoCfg.WsSilence.Value)), S.Good("Heal", "+" + SoFmt.Num(SoCfg.WsHeal.Value)), S.Good("Disc Every", SoFmt.Secs(SoCfg.WsInterval.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // Foo Fighters — plankton. Block: drink to reload. Low HP: leech.
    public class SoFooFightersCard : ComponentCard<SoFooFightersEffect>
    {
        protected override string Art { get => "so_foofighters"; }
        protected override string GetTitle() => "Foo Fighters";
        protected override string GetDescription() => "Stand. Your gun: plankton. Block: drink to reload. Low HP: heals you.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Ammo is clamped to 0–20 and life steal to 0–2 before assignment, so an FfAmmo of 25
            // sets 20.
            gun.ammo = Mathf.Clamp(SoCfg.FfAmmo.Value, 0, 20);
            stats.lifeSteal = Mathf.Clamp(SoCfg.FfLifeSteal.Value, 0f, 2f);
        }
        /// <summary>
        /// The same clamps are repeated inline rather than shared, so a change to either range in
        /// Stats must be copied here, or the card will show a value it does not apply. For example,
        /// an FfAmmo of 25 shows "+20". "Your Gun" is a fixed label that is not read from config.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Your Gun", "F.F."), S.Good("Ammo", "+" + Mathf.Clamp(SoCfg.FfAmmo.Value, 0, 20)), S.Good("Life Steal", SoFmt.Pct(Mathf.Clamp(SoCfg.FfLifeSteal.Value, 0f, 2f))) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    // Diver Down — hits become traps. Block: dive in and heal.
    public class SoDiverDownCard : ComponentCard<SoDiverDownEffect>
    {
        protected override string Art { get => "so_diverdown"; }
        protected override string GetTitle() => "Diver Down";
        protected override string GetDescription() => "Stand. Hits you take sink in as traps. Block: dive in, heal half hits.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Hit Returned turns the DdShare fraction into a whole percentage. A share of 0.35 passes
        /// Max unchanged, becomes 35 after the ×100, rounds to 35 and shows "35%". Any negative
        /// share shows "0%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Hit Returned", Mathf.RoundToInt(Mathf.Max(0f, SoCfg.DdShare.Value) * 100f) + "%"), S.Good("Extra Damage", "+" + SoFmt.Num(SoCfg.DdFlat.Value)), S.Good("Dive", SoFmt.Secs(SoCfg.DdDiveSeconds.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // Stand Disc — your shots also become a spinning disc.
    public class SoStandDiscCard : ComponentCard<SoStandDiscEffect>
    {
        protected override string Art { get => "so_standdisc"; }
        protected override string GetTitle() => "Stand Disc";
        protected override string GetDescription() => "Your shots also fling a spinning Stand Disc that cuts out and back.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Shots / Disc is floored at 1, so a configured 0 shows "1"; damage and range are shown as
        /// configured.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Disc Damage", SoFmt.Num(SoCfg.SdDamage.Value)), S.Good("Shots / Disc", Mathf.Max(1, SoCfg.SdEvery.Value).ToString()), S.Good("Disc Range", SoFmt.Num(SoCfg.SdRange.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // ==================== Blocks ====================

    // Green Dolphin Street — prison bars. Stacks.
    public class SoDolphinCard : ComponentCard<SoDolphinEffect>
    {
        protected override string Art { get => "so_dolphin"; }
        protected override string GetTitle() => "Green Dolphin Street";
        protected override string GetDescription() => "Block: prison bars slam down around the nearest foe. Stacks.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Lets a player take this card more than once; SoDolphinEffect counts the copies to
        /// lengthen the cage.
        /// </summary>
        protected override bool AllowMultiple { get => true; }
        /// <summary>
        /// Cage shows only the base GdSeconds. The effect adds Per Copy for each copy beyond the
        /// first, with the count passed through Copies.Capped against GdMaxCopies, and clamps the
        /// total to 0.2–4 seconds. With a base of 1, a per-copy value of 0.5 and three copies, the
        /// cage lasts 1 + 0.5 × 2 = 2 seconds. Per Copy is floored at 0 here, as in the effect.
        /// Cooldown is shown raw, while the effect applies a 0.5 second minimum.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Cage", SoFmt.Secs(SoCfg.GdSeconds.Value)), S.Good("Per Copy", "+" + SoFmt.Secs(Mathf.Max(0f, SoCfg.GdSecondsPerCopy.Value))), S.Good("Cooldown", SoFmt.Secs(SoCfg.GdCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    // Heavy Weather — past Weather Report.
    public class SoHeavyWeatherCard : ComponentCard<SoHeavyWeatherEffect>
    {
        protected override string Art { get => "so_heavyweather"; }
        protected override string GetTitle() => "Heavy Weather";
        protected override string GetDescription() => "Weather Report awakens: more lightning. Block: rainbow makes snails.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Hits / Bolt floors HwEvery at 1, the same way Weather Report floors WrEvery; Snail shows
        /// HwNoJump formatted as seconds.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Bolt Damage", SoFmt.Num(SoCfg.HwBoltDamage.Value)), S.Good("Hits / Bolt", Mathf.Max(1, SoCfg.HwEvery.Value).ToString()), S.Good("Snail", SoFmt.Secs(SoCfg.HwNoJump.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    // C-Moon. Hits flip gravity; a field bends shots.
    public class SoCMoonCard : ComponentCard<SoCMoonEffect>
    {
        protected override string Art { get => "so_cmoon"; }
        protected override string GetTitle() => "C-Moon";
        protected override string GetDescription() => "Hits flip gravity, a 2nd hit turns foes inside out. Field bends shots.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// All three values are shown raw from config, with no floors or clamps.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Gravity Flip", SoFmt.Secs(SoCfg.CmFlipSeconds.Value)), S.Good("Inside Out", SoFmt.Num(SoCfg.CmInsideOut.Value)), S.Good("Block Wave", SoFmt.Secs(SoCfg.CmWaveCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    // String Barrier. Stacks.
    public class SoStringBarrierCard : ComponentCard<SoStringBarrierEffect>
    {
        protected override string Art { get => "so_stringbarrier"; }
        protected override string GetTitle() => "String Barrier";
        protected override string GetDescription() => "A string web catches an enemy bullet, then re-weaves. Stacks.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Allows stacking. Per Copy is clamped to 0.1–1 before display, so 0.05 shows as 0.1 and
        /// 1.5 shows as 1.
        /// </summary>
        protected override bool AllowMultiple { get => true; }
        /// <summary>
        /// Web Radius uses the "0.#" format, which keeps at most one decimal: 1.5 shows "1.5" and
        /// 2.0 shows "2".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Recharge", SoFmt.Secs(SoCfg.BrRecharge.Value)), S.Good("Per Copy", S.Pct(Mathf.Clamp(SoCfg.BrRechargePerCopy.Value, 0.1f, 1f))), S.Good("Web Radius", SoCfg.BrRadius.Value.ToString("0.#")) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    // Frog Rain. Stacks.
    public class SoFrogRainCard : ComponentCard<SoFrogRainEffect>
    {
        protected override string Art { get => "so_frograin"; }
        protected override string GetTitle() => "Frog Rain";
        protected override string GetDescription() => "Poison dart frogs rain on the nearest foe every few seconds. Stacks.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Allows stacking, which the Frogs stat line reflects as a base count plus a per-copy
        /// count.
        /// </summary>
        protected override bool AllowMultiple { get => true; }
        /// <summary>
        /// Frogs joins the base count, floored at 1, with the per-copy addition, floored at 0, into
        /// one string. FrFrogs 3 with FrFrogsPerCopy 1 gives "3 +1", and 0 with -2 gives "1 +0".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Frogs", Mathf.Max(1, SoCfg.FrFrogs.Value) + " +" + Mathf.Max(0, SoCfg.FrFrogsPerCopy.Value)), S.Good("Frog Damage", SoFmt.Num(SoCfg.FrDamage.Value)), S.Good("Every", SoFmt.Secs(SoCfg.FrInterval.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    // ==================== Combo ====================

    // Stone Ocean (Combo). Block: a seeking string cages a foe.
    public class SoStoneOceanCard : ComponentCard<SoStoneOceanEffect>
    {
        protected override string Art { get => "so_stoneocean"; }
        /// <summary>
        /// This title matches the string SoDolphinEffect passes to Has before caging, and that
        /// effect returns early when the check holds, so any rename should be checked against that
        /// call.
        /// </summary>
        protected override string GetTitle() => "Stone Ocean";
        protected override string GetDescription() => "Combo. Block: a seeking string cages a foe. Caged foes take more.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Caged Damage floors the bonus at 0 before SoFmt.Pct formats it; cage length and cooldown
        /// are shown unclamped.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("String Cage", SoFmt.Secs(SoCfg.SoCageSeconds.Value)), S.Good("Caged Damage", SoFmt.Pct(Mathf.Max(0f, SoCfg.SoCagedBonus.Value))), S.Good("Cooldown", SoFmt.Secs(SoCfg.SoCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    // Memory Disc (Combo). Stand hurls a memory disc.
    public class SoMemoryDiscCard : ComponentCard<SoMemoryDiscEffect>
    {
        protected override string Art { get => "so_memorydisc"; }
        protected override string GetTitle() => "Memory Disc";
        protected override string GetDescription() => "Combo. Your Stand hurls homing discs as you shoot: silence and heal.";
        protected override string Section { get => "STONE OCEAN"; }
        protected override CardInfo.Rarity NormalRarity { get => CardInfo.Rarity.Uncommon; }
        /// <summary>
        /// Shots / Disc is floored at 1, like the other every-N counters in this file; silence and
        /// heal are shown as configured.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Shots / Disc", Mathf.Max(1, SoCfg.MdEvery.Value).ToString()), S.Good("Silence", SoFmt.Secs(SoCfg.MdSilence.Value)), S.Good("Heal", "+" + SoFmt.Num(SoCfg.MdHeal.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
