/*
 * Defines six Stand cards, each pairing its title, description and stat lines with an effect
 * component through ComponentCard, plus a static holder that binds their BepInEx config entries.
 * The cards run no gameplay here. Their text and stats are rebuilt from SbP7Cfg values on every
 * call, so they show whatever the config holds when read. The entry fields stay null until
 * SbP7Cfg.Bind has run with a ConfigFile, so Bind must come before any card text is built. Some
 * stats clamp the raw value before showing it, while others show it as bound.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using ModdingUtils.Extensions;
using ModdingUtils.MonoBehaviours;
using ModdingUtils.RoundsEffects;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Card for SbCreamStarterEffect; it holds no state and only reports spray numbers taken from
    /// config.
    /// </summary>
    public class SbCreamStarterCard : ComponentCard<SbCreamStarterEffect>
    {
        protected override string Art => "sb_creamstarter";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Cream Starter";
        protected override string GetDescription() =>
            "Stand. Gun: flesh-foam spray that heals you too. Block: seal wounds.";
        /// <summary>
        /// Spray DPS is the tick rate, clamped to 1..30, times the tick damage floored at 0, so the
        /// defaults give 12 × 2.5 = 30. Range clamps to 1..16: the default 9 shows unchanged and a
        /// bound 20 would show 16. Heal is floored at 0 and given a plus sign, so the default reads
        /// +8/s.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Spray DPS", SbFmt.Num(Mathf.Clamp(SbP7Cfg.CsTickRate.Value, 1f, 30f) * Mathf.Max(0f, SbP7Cfg.CsTickDamage.Value))),
            S.Good("Spray Range", SbFmt.Num(Mathf.Clamp(SbP7Cfg.CsRange.Value, 1f, 16f))),
            S.Good("Spray Heal", "+" + SbFmt.Num(Mathf.Max(0f, SbP7Cfg.CsSprayHeal.Value)) + "/s"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    /// <summary>
    /// Card for SbChocolateDiscoEffect; text only, no state.
    /// </summary>
    public class SbChocolateDiscoCard : ComponentCard<SbChocolateDiscoEffect>
    {
        protected override string Art => "sb_disco";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Chocolate Disco";
        protected override string GetDescription() =>
            "Stand. Block: enemy bullets near you warp above the foe and fall.";
        /// <summary>
        /// Only the damage share is clamped, to 0..2, and shown as a rounded percent: the default
        /// 0.6 becomes 60%, and a bound 2.5 would cap at 200%. Warp range and cooldown are shown as
        /// bound.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Warp Range", SbFmt.Num(SbP7Cfg.CdRange.Value)),
            S.Good("Drop Damage", Mathf.RoundToInt(Mathf.Clamp(SbP7Cfg.CdDamageShare.Value, 0f, 2f) * 100f) + "%"),
            S.Good("Cooldown", SbFmt.Secs(SbP7Cfg.CdCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    /// <summary>
    /// Card for SbDiegoWorldEffect; text only.
    /// </summary>
    public class SbDiegoWorldCard : ComponentCard<SbDiegoWorldEffect>
    {
        protected override string Art => "sb_diego";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "The World (Diego)";
        protected override string GetDescription() =>
            "Stand. Block: stop time as a raptor. Touching a frozen foe bites it.";
        /// <summary>
        /// Stop time clamps to 0.3..3, which matches the max of 3 stated in its config description.
        /// The default 2.5 shows unchanged, and a bound 5 would show 3. Bite and cooldown are shown
        /// raw.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Time Stop", SbFmt.Secs(Mathf.Clamp(SbP7Cfg.DwStop.Value, 0.3f, 3f))),
            S.Good("Bite", SbFmt.Num(SbP7Cfg.DwBite.Value)),
            S.Good("Cooldown", SbFmt.Secs(SbP7Cfg.DwCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    /// <summary>
    /// Card for SbTwentiethBoyEffect; text only.
    /// </summary>
    public class SbTwentiethBoyCard : ComponentCard<SbTwentiethBoyEffect>
    {
        protected override string Art => "sb_20cb";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "20th Century Boy";
        protected override string GetDescription() =>
            "Stand. Block on the ground: armor, no damage. Then it bursts out.";
        /// <summary>
        /// Armor clamps to 0.2..3 seconds, so the default 1.2 is unchanged. Burst share clamps to
        /// 0..2 and shows as a rounded percent, so the default 0.4 reads 40%. Burst cap, radius and
        /// knockback are bound but not listed.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Armor", SbFmt.Secs(Mathf.Clamp(SbP7Cfg.TcArmor.Value, 0.2f, 3f))),
            S.Good("Burst", Mathf.RoundToInt(Mathf.Clamp(SbP7Cfg.TcBurstShare.Value, 0f, 2f) * 100f) + "%"),
            S.Good("Cooldown", SbFmt.Secs(SbP7Cfg.TcCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    /// <summary>
    /// Card for SbRainbowEffect; text only.
    /// </summary>
    public class SbRainbowCard : ComponentCard<SbRainbowEffect>
    {
        protected override string Art => "sb_rainbow";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Catch the Rainbow";
        protected override string GetDescription() =>
            "Stand. Jump with no jumps left: become the rain. Its drops cut foes.";
        /// <summary>
        /// Rain Cuts is cut damage per second: damage floored at 0 divided by the interval clamped
        /// to 0.05..2, so the defaults give 8 / 0.2 = 40/s. The lower clamp keeps the divisor above
        /// zero. Damage Taken shows the reduction, not the share kept: a body share of 0.5 gives (1
        /// − 0.5) × 100 = −50%, and a share of 1 reads −0%.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Rain", SbFmt.Secs(Mathf.Clamp(SbP7Cfg.CrHover.Value, 0.2f, 4f))),
            S.Good("Rain Cuts", SbFmt.Num(Mathf.Max(0f, SbP7Cfg.CrCut.Value) / Mathf.Clamp(SbP7Cfg.CrCutEvery.Value, 0.05f, 2f)) + "/s"),
            S.Good("Damage Taken", "-" + Mathf.RoundToInt((1f - Mathf.Clamp01(SbP7Cfg.CrRainBody.Value)) * 100f) + "%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    /// <summary>
    /// Card for SbHeyYaEffect; unlike the other cards, its description itself embeds a config
    /// value.
    /// </summary>
    public class SbHeyYaCard : ComponentCard<SbHeyYaEffect>
    {
        protected override string Art => "sb_heyya";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Hey Ya!";
        /// <summary>
        /// The chance is clamped to 0..1 before becoming a percent, the same way as the Graze
        /// Chance stat, so both read 25% with the default 0.25.
        /// </summary>
        protected override string GetDescription() =>
            "Stand. " + Mathf.RoundToInt(Mathf.Clamp01(SbP7Cfg.HyChance.Value) * 100f) +
            "% of hits on you only graze. Then your next shot is lucky.";
        /// <summary>
        /// Graze Damage shows the cut rather than the share kept: the default 0.4 gives (1 − 0.4) ×
        /// 100 = −60%. The lucky multiplier is clamped to 0.5..4 before it is formatted.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] {
            S.Good("Graze Chance", Mathf.RoundToInt(Mathf.Clamp01(SbP7Cfg.HyChance.Value) * 100f) + "%"),
            S.Good("Graze Damage", "-" + Mathf.RoundToInt((1f - Mathf.Clamp01(SbP7Cfg.HyGraze.Value)) * 100f) + "%"),
            S.Good("Lucky Shot", S.Pct(Mathf.Clamp(SbP7Cfg.HyLucky.Value, 0.5f, 4f))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    /// <summary>
    /// Static holder of the config entries; the cards read .Value from these fields each time they
    /// build text.
    /// </summary>
    internal static class SbP7Cfg
    {
        /// <summary>
        /// Prefixed to every group name in Bind, so each section in the config file begins with it,
        /// e.g. "STEEL BALL RUN - Hey Ya".
        /// </summary>
        internal const string S = "STEEL BALL RUN - ";

        /// <summary>
        /// These first entries, for Tusk, D4C, Scary Monsters, Mandom and Tubular Bells, are bound
        /// here but read by none of the cards in this file.
        /// </summary>
        internal static ConfigEntry<int> T1Nails;
        internal static ConfigEntry<float> T1NailDamage;
        internal static ConfigEntry<float> T2PinSlow, D4Phase;
        internal static ConfigEntry<float> ScPounceCooldown, ScPounceSpeed, ScPounceRange, ScPounceTime,
            ScInfectWindow, ScDinoSeconds;
        internal static ConfigEntry<float> MdForesight, MdForesightWindow, MdRewindCooldown, TbPinSlow;

        internal static ConfigEntry<float> CsRange, CsHalfAngle, CsTickRate, CsTickDamage, CsSlow,
            CsCanSeconds, CsRefillSeconds, CsHeal, CsHealCooldown, CsSprayHeal;
        internal static ConfigEntry<float> CdRange, CdDamageShare, CdCooldown, CdDropHeight, CdDropSpeed;
        internal static ConfigEntry<float> DwStop, DwCooldown, DwMove, DwBite;
        internal static ConfigEntry<float> DwKnifeDamage, DwKnifeSpeed, DwMover;
        internal static ConfigEntry<int> DwKnives;
        internal static ConfigEntry<float> TcArmor, TcBurstShare, TcBurstCap, TcRadius, TcKnock, TcCooldown;
        internal static ConfigEntry<float> CrHover, CrRadius, CrCut, CrCutEvery, CrCooldown, CrRainBody;
        internal static ConfigEntry<float> HyChance, HyGraze, HyLucky, HyHoming;

        /// <summary>
        /// Each call to ConfigFile.Bind takes a section, key, default and description; the default
        /// applies only when the file has no value for that key. Nothing is range-checked here, and
        /// the card stats above do their own clamping where they clamp at all.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            T1Nails = c.Bind(S + "Tusk Act 1", "Nails", 10,
                "Gun replacer: your magazine is this many fingernails (they regrow on reload).");
            T1NailDamage = c.Bind(S + "Tusk Act 1", "NailDamageMultiplier", 0.6f,
                "Damage of each nail shot (card stat). Tusk's own drills, holes and spins ignore this cut.");
            T2PinSlow = c.Bind(S + "Tusk Act 2", "HolePinSlow", 0.45f,
                "Vanilla slow a spin hole leaves on the foe it reaches (decays about 0.3 per second).");
            D4Phase = c.Bind(S + "D4C", "PhaseSeconds", 0.4f,
                "After a dimension hop you are between worlds this long: no damage.");

            ScPounceCooldown = c.Bind(S + "Scary Monsters", "PounceCooldown", 4f,
                "Block: raptor pounce cooldown.");
            ScPounceSpeed = c.Bind(S + "Scary Monsters", "PounceSpeed", 30f,
                "Pounce dash speed (units/s).");
            ScPounceTime = c.Bind(S + "Scary Monsters", "PounceSeconds", 0.24f,
                "Pounce dash length (seconds).");
            ScPounceRange = c.Bind(S + "Scary Monsters", "PounceRange", 10f,
                "The pounce leaps at the nearest foe this close (else along your aim).");
            ScInfectWindow = c.Bind(S + "Scary Monsters", "InfectWindow", 6f,
                "Two claws on the same foe within this many seconds turn them into a dinosaur (two pounces fit: block cooldown is ~4.7 s).");
            ScDinoSeconds = c.Bind(S + "Scary Monsters", "DinoSeconds", 1f,
                "A dinosaurized foe can't shoot or block for this long.");

            MdRewindCooldown = c.Bind(S + "Mandom", "RewindCooldown", 5f, "Seconds between rewinds.");
            MdForesight = c.Bind(S + "Mandom", "ForesightDamage", 1.4f,
                "Your first shot after a rewind knows where they'll be: homing, this damage multiplier.");
            MdForesightWindow = c.Bind(S + "Mandom", "ForesightSeconds", 3f,
                "How long the foresight shot stays armed.");

            TbPinSlow = c.Bind(S + "Tubular Bells", "NeedlePinSlow", 0.3f,
                "Vanilla slow each needle hit pins on the foe (decays about 0.3 per second).");

            // Of the Cream Starter entries, only reach, spray heal, tick rate and tick damage
            // appear on the card. The rest are bound without being shown there.
            CsRange = c.Bind(S + "Cream Starter", "SprayReach", 9f,
                "Gun replacer: hold fire to spray flesh foam this far.");
            CsSprayHeal = c.Bind(S + "Cream Starter", "SprayHealPerSecond", 8f,
                "Spraying also covers your own wounds: HP healed per second while you spray.");
            CsHalfAngle = c.Bind(S + "Cream Starter", "SprayHalfAngle", 24f,
                "Half the cone's angle (degrees).");
            CsTickRate = c.Bind(S + "Cream Starter", "TicksPerSecond", 12f,
                "Foam hits per second on each foe in the cone.");
            CsTickDamage = c.Bind(S + "Cream Starter", "TickDamage", 2.5f,
                "Damage per foam hit (blockable).");
            CsSlow = c.Bind(S + "Cream Starter", "FoamSlow", 0.3f,
                "Vanilla slow foam leaves (about -25% speed for 1 s).");
            CsCanSeconds = c.Bind(S + "Cream Starter", "CanSeconds", 2.5f,
                "Seconds of spray in a full can.");
            CsRefillSeconds = c.Bind(S + "Cream Starter", "RefillSeconds", 1.2f,
                "Seconds for an empty can to refill (it refills while you don't spray).");
            CsHeal = c.Bind(S + "Cream Starter", "SealHeal", 18f,
                "Block: seal your wounds for this much HP.");
            CsHealCooldown = c.Bind(S + "Cream Starter", "SealCooldown", 4f,
                "Seconds between seals.");

            // Keys such as "Cooldown" repeat across groups; the entries stay distinct because each
            // one's section string differs.
            CdRange = c.Bind(S + "Chocolate Disco", "WarpRange", 12f,
                "Block: enemy bullets in flight this close to you are warped.");
            CdDamageShare = c.Bind(S + "Chocolate Disco", "DropDamageShare", 0.6f,
                "A warped bullet falls on its shooter with this share of its damage.");
            CdCooldown = c.Bind(S + "Chocolate Disco", "Cooldown", 5f,
                "Seconds between warps.");
            CdDropHeight = c.Bind(S + "Chocolate Disco", "DropHeight", 6f,
                "Height of the grid square the bullets fall from.");
            CdDropSpeed = c.Bind(S + "Chocolate Disco", "DropSpeed", 34f,
                "How fast warped bullets fall.");

            // The default 2.5 lies inside the card's 0.3..3 clamp, so the shown value matches the
            // bound one.
            DwStop = c.Bind(S + "The World Diego", "StopSeconds", 2.5f,
                "Block: time stops this long (max 3).");
            DwCooldown = c.Bind(S + "The World Diego", "Cooldown", 6f,
                "Seconds between time stops.");
            DwMove = c.Bind(S + "The World Diego", "RaptorMoveSpeed", 1.4f,
                "Movement speed multiplier while you are a raptor in your stop.");
            DwBite = c.Bind(S + "The World Diego", "BiteDamage", 24f,
                "Your first touch on a frozen foe bites this hard when time resumes.");
            // This is an int entry, unlike the float entries around it, so its value is a whole
            // count of knives.
            DwKnives = c.Bind(S + "The World Diego", "Knives", 4,
                "Knives thrown when time stops (they hang and fly on when time resumes).");
            DwKnifeDamage = c.Bind(S + "The World Diego", "KnifeDamage", 8f, "Damage per knife.");
            DwKnifeSpeed = c.Bind(S + "The World Diego", "KnifeSpeed", 34f, "Knife speed.");
            DwMover = c.Bind(S + "The World Diego", "MoveInEnemyStops", 0.5f,
                "You move during the last part of time stops others cast (0..1).");

            TcArmor = c.Bind(S + "20th Century Boy", "ArmorSeconds", 1.2f,
                "Block on the ground: armour this long (no damage, but you can't move or shoot).");
            TcBurstShare = c.Bind(S + "20th Century Boy", "BurstShare", 0.4f,
                "Share of the absorbed damage that bursts out of the ground when it ends.");
            TcBurstCap = c.Bind(S + "20th Century Boy", "BurstCap", 50f, "Most damage the burst can deal.");
            TcRadius = c.Bind(S + "20th Century Boy", "BurstRadius", 4f, "Burst radius.");
            TcKnock = c.Bind(S + "20th Century Boy", "BurstKnock", 14f, "Burst knockback.");
            TcCooldown = c.Bind(S + "20th Century Boy", "Cooldown", 5f, "Seconds between armours.");

            // RainCutEvery, bound below, is the divisor in the card's Rain Cuts stat and is
            // clamped there to 0.05..2.
            CrHover = c.Bind(S + "Catch the Rainbow", "RainSeconds", 2f,
                "Jump in mid-air with no jumps left: stand on the rain this long.");
            CrRadius = c.Bind(S + "Catch the Rainbow", "RainReach", 6f,
                "Hanging raindrops around you this far cut foes.");
            CrCut = c.Bind(S + "Catch the Rainbow", "RainCutDamage", 8f, "Damage per cut (blockable).");
            CrCutEvery = c.Bind(S + "Catch the Rainbow", "RainCutEvery", 0.2f, "Seconds between cuts.");
            CrCooldown = c.Bind(S + "Catch the Rainbow", "RainCooldown", 3f,
                "Seconds between rains.");
            CrRainBody = c.Bind(S + "Catch the Rainbow", "RainBodyDamageTaken", 0.5f,
                "While the rain hangs you are part of it: share of damage you still take (0..1).");

            // The card reads GrazeChance and GrazeDamage as shares and clamps both to 0..1, so
            // values outside that range only change the shown numbers after clamping.
            HyChance = c.Bind(S + "Hey Ya", "GrazeChance", 0.25f, "Share of hits on you that only graze.");
            HyGraze = c.Bind(S + "Hey Ya", "GrazeDamage", 0.4f, "A graze deals this share of the hit.");
            HyLucky = c.Bind(S + "Hey Ya", "LuckyShotDamage", 1.6f,
                "Each graze makes your next shot lucky: this damage multiplier.");
            HyHoming = c.Bind(S + "Hey Ya", "LuckyHoming", 300f,
                "How hard a lucky shot turns toward the nearest foe (degrees per second).");
        }
    }

}
