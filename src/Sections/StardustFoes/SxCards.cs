/*
 * Defines the card classes for the Stardust Crusaders section. Each card binds ComponentCard to
 * its stand component and supplies a title, a description, an art key, a section label, a rarity,
 * three stat lines and a theme colour. The stat values are read from SxCfg when the stats are
 * built and formatted through SxFmt. Only Anubis also changes the player's stats, raising movement
 * speed.
 */
using UnityEngine;
using StandverseCards.Cards;
using static StandverseCards.Cards.S;

namespace StandverseCards.Sections.StardustFoes
{
    /// <summary>Cream — the void roll.</summary>
    public class SxCreamCard : ComponentCard<SxCream>
    {
        protected override string GetTitle() { return "Cream"; }
        protected override string GetDescription() { return "Stand. Block: swallow yourself into the void and roll, erasing all."; }
        /// <summary>
        /// Art key for the card image; the other cards give theirs the same way.
        /// </summary>
        protected override string Art
        {
            get
            {
                return "sx_cream";
            }

        }

        /// <summary>
        /// Section label shared by every card here.
        /// </summary>
        protected override string Section
        {
            get
            {
                return "STARDUST CRUSADERS";
            }

        }

        /// <summary>
        /// Every card in this file is Uncommon.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override CardInfoStat[] GetStats()

        {
            // Shows the configured void damage, the length of the steered roll and the block
            // cooldown.
            return new CardInfoStat[]
            {
            Good("Void Damage", SxFmt.Num(SxCfg.CrDamage.Value)), Good("Steered Roll", SxFmt.Secs(SxCfg.CrSeconds.Value)),
            Good("Cooldown", SxFmt.Secs(SxCfg.CrCooldown.Value))
            };
        }

        /// <summary>
        /// Cream and Justice share the purple theme.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    /// <summary>Bastet — magnetism, plus the outlet.</summary>
    public class SxBastetCard : ComponentCard<SxBastet>
    {
        protected override string GetTitle() { return "Bastet"; }
        protected override string GetDescription() { return "Stand. Hits magnetize; shots curve to them. Block: plug in an outlet."; }
        protected override string Art { get { return "sx_bastet"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // Full: Scrap shows bolts times per-bolt damage straight from config, e.g. 4 bolts of
            // 5 show 20; the clamps and SxNet.Scale factor that Scrap applies are not part of this
            // figure.
            return new CardInfoStat[]
            {
            Good("Magnetize", SxFmt.Secs(SxCfg.BaSeconds.Value)), Good("Full: Scrap", SxFmt.Num(SxCfg.BaScrapBolts.Value * SxCfg.BaScrapDamage.Value)),
            Good("Outlet CD", SxFmt.Secs(SxCfg.BaPlugCooldown.Value))
            };
        }

        /// <summary>
        /// Each card picks its own theme colour; there is no shared default.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    /// <summary>Geb — the underwater wound.</summary>
    public class SxGebCard : ComponentCard<SxGeb>
    {
        protected override string GetTitle() { return "Geb"; }
        protected override string GetDescription() { return "Stand. Foes who fire or block near you: a water claw from below."; }
        protected override string Art { get { return "sx_geb"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // Claw damage, hearing range as a plain number, and how long the block listens.
            return new CardInfoStat[]
            {
            Good("Claw Damage", SxFmt.Num(SxCfg.GeDamage.Value)), Good("Hearing", SxFmt.Num(SxCfg.GeRange.Value)),
            Good("Block: Listen", SxFmt.Secs(SxCfg.GeListenSeconds.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }

    /// <summary>Hanged Man — the in-and-out knife.</summary>
    public class SxHangedManCard : ComponentCard<SxHangedMan>
    {
        protected override string GetTitle() { return "Hanged Man"; }
        protected override string GetDescription() { return "Stand. Shots on walls leave glints. Block: leap out of one, slashing."; }
        protected override string Art { get { return "sx_hangedman"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // Slash damage, the glint count from config and the block cooldown.
            return new CardInfoStat[]
            {
            Good("Slash", SxFmt.Num(SxCfg.HmDamage.Value)), Good("Glints", SxFmt.Num(SxCfg.HmMaxGlints.Value)),
            Good("Cooldown", SxFmt.Secs(SxCfg.HmCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    /// <summary>Justice — the fog and the skew.</summary>
    public class SxJusticeCard : ComponentCard<SxJustice>
    {
        protected override string GetTitle() { return "Justice"; }
        protected override string GetDescription() { return "Stand. Hits in your fog wound. Block: yank wounded foes, skew aim."; }
        protected override string Art { get { return "sx_justice"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
            Good("Fog Radius", SxFmt.Num(SxCfg.JuFog.Value)), Good("Aim Skew", Mathf.RoundToInt(SxCfg.JuAimOff.Value).ToString() + "deg"),
            Good("Cooldown", SxFmt.Secs(SxCfg.JuCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    /// <summary>Yellow Temperance — the engulf.</summary>
    public class SxYellowTemperanceCard : ComponentCard<SxYellowTemperance>
    {
        protected override string GetTitle() { return "Yellow Temperance"; }
        protected override string GetDescription() { return "Stand. Flesh armor eats foes who touch you. Block: engulf a foe."; }
        protected override string Art { get { return "sx_yellowtemp"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // Bullet damage taken is shown as a reduction, and contact damage as a per-second
            // rate.
            return new CardInfoStat[]
            {
            Good("Bullet Dmg", SxFmt.Less(SxCfg.YtTaken.Value)), Good("Contact", SxFmt.Num(SxCfg.YtContactDps.Value) + "/s"),
            Good("Engulf", SxFmt.Secs(SxCfg.YtEngulfSeconds.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>Anubis — the sword gun.</summary>
    public class SxAnubisCard : ComponentCard<SxAnubis>
    {
        protected override string GetTitle() { return "Anubis"; }
        /// <summary>
        /// Movement speed is multiplied by 1 plus the config value clamped to 0..1, e.g. 0.25 gives
        /// 1.25 times and anything above 1 caps at double.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.movementSpeed *= 1f + Mathf.Clamp(SxCfg.AnSpeed.Value, 0f, 1f);
        }

        protected override string GetDescription() { return "Your gun: a possessed sword. Cuts walls apart; blocks teach it."; }
        protected override string Art { get { return "sx_anubis"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // The speed line uses the same 0..1 clamp as Stats, so the card shows the bonus
            // actually applied.
            return new CardInfoStat[]
            {
            Good("Slash", SxFmt.Num(SxCfg.AnDamage.Value)), Good("Speed", SxFmt.Plus(Mathf.Clamp(SxCfg.AnSpeed.Value, 0f, 1f))),
            Bad("Your Gun", "Sword")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /// <summary>The Sun — the arena's sky-bright star.</summary>
    public class SxSunCard : ComponentCard<SxSun>
    {
        protected override string GetTitle() { return "The Sun"; }
        protected override string GetDescription() { return "Stand. A sun over the arena scorches foes in the open and beams them."; }
        protected override string Art { get { return "sx_sun"; } }
        protected override string Section { get { return "STARDUST CRUSADERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override CardInfoStat[] GetStats()
        {
            // Heat is per second; the beam's damage and its interval come from separate config
            // values.
            return new CardInfoStat[]
            {
            Good("Heat", SxFmt.Num(SxCfg.SuHeat.Value) + "/s"), Good("Beam", SxFmt.Num(SxCfg.SuBeamDamage.Value)),
            Good("Beam Every", SxFmt.Secs(SxCfg.SuBeamEvery.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
