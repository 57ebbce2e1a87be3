/*
 * Defines the card faces for the Bizarre Adventure section. Each class pairs a card with a
 * behaviour component through the ComponentCard generic argument, and supplies an art key, the
 * shared section name, a rarity, a title, a description, a stats table and a theme colour. Stat
 * lines and several descriptions read BzCfg values each time they are built, so the shown numbers
 * follow the current config. BzFmt and the S helpers format those values. Three cards also
 * override Stats to write clamped config values straight into the gun or character stats. Three
 * cards turn on AllowMultiple and show a per-copy line.
 */
using System.Linq;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    // Cream: the stand. Block: vanish into the void and roll, erasing what you touch.
    public class BzCreamCard : ComponentCard<BzCream>
    {
        /// <summary>
        /// Art key read by the base class. Every card in this file has its own key, so copying a
        /// class without changing this makes two cards share art.
        /// </summary>
        protected override string Art { get { return "bz_cream"; } }
        /// <summary>
        /// Every card here returns this exact section string. Changing it on one card alone would
        /// put that card in a separate group from the rest.
        /// </summary>
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        /// <summary>
        /// Every card in this file, combos included, uses Uncommon as its normal rarity.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Cream"; }
        protected override string GetDescription() { return "Stand. Block: vanish into the void and roll, erasing all you touch."; }
        /// <summary>
        /// The Erases line is picked from the CrCarve flag. True shows "Walls" and false shows
        /// "Shots"; no numeric value is shown for it.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Void Damage", BzFmt.Num(BzCfg.CrDamage.Value)),
                S.Good("Erases", BzCfg.CrCarve.Value ? "Walls" : "Shots"),
                S.Good("Cooldown", BzFmt.Secs(BzCfg.CrCooldown.Value))
            };
        }
        /// <summary>
        /// Theme colours repeat across cards, so colour alone does not identify a card. EvilPurple
        /// is also used by Notorious B.I.G.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    // Kraft Work: the stand. Block: your shots hold still where you aim; block again, all fire.
    public class BzKraftWorkCard : ComponentCard<BzKraftWork>
    {
        protected override string Art { get { return "bz_kraftwork"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Kraft Work"; }
        protected override string GetDescription() { return "Stand. Block: fix your shots in mid-air. Block again: all hit the foe."; }
        /// <summary>
        /// All three lines are marked Good. The release damage goes through BzFmt.Mult, so it reads
        /// as a multiplier rather than a flat number.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Fix Time", BzFmt.Secs(BzCfg.KwFixSeconds.Value)),
                S.Good("Release Dmg", BzFmt.Mult(BzCfg.KwReleaseDamage.Value)),
                S.Good("Cooldown", BzFmt.Secs(BzCfg.KwCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    // Dragon's Dream: the stand. Luck points at the foe -> hits hit harder; look away -> weaker.
    public class BzDragonsDreamCard : ComponentCard<BzDragonsDream>
    {
        protected override string Art { get { return "bz_dragonsdream"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Dragon's Dream"; }
        protected override string GetDescription() { return "Stand. Shots toward the lucky compass point hit much harder."; }
        /// <summary>
        /// Unlucky damage is the only line in this table built with S.Bad, so it shows as a
        /// drawback next to the two lucky bonuses.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Lucky Damage", BzFmt.Mult(BzCfg.DdLuckyDamage.Value)),
                S.Good("Lucky Speed", BzFmt.Mult(BzCfg.DdLuckySpeed.Value)),
                S.Bad("Unlucky Dmg", BzFmt.Mult(BzCfg.DdUnluckyDamage.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    // Bastet: the stand. Hits charge magnetism on foes; your bullets bend toward the charged.
    public class BzBastetCard : ComponentCard<BzBastet>
    {
        protected override string Art { get { return "bz_bastet"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Bastet"; }
        protected override string GetDescription() { return "Stand. Hits magnetize foes. Your bullets curve onto magnetized foes."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Magnetize", BzFmt.Secs(BzCfg.BaSeconds.Value)),
                S.Good("Max Stacks", BzFmt.Num(BzCfg.BaMaxStacks.Value)),
                S.Good("Full: Snap", BzFmt.Num(BzCfg.BaPull.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // Ebony Devil: the stand. Hits taken load a grudge; your next shot repays it.
    public class BzEbonyDevilCard : ComponentCard<BzEbonyDevil>
    {
        protected override string Art { get { return "bz_ebonydevil"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Ebony Devil"; }
        protected override string GetDescription() { return "Stand. Each hit you take is a grudge your next shot repays."; }
        /// <summary>
        /// Only two stat lines: a per-grudge bonus formatted with BzFmt.Plus and the grudge cap
        /// formatted as a plain number.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Per Grudge", BzFmt.Plus(BzCfg.EdPerGrudge.Value)),
                S.Good("Max Grudge", BzFmt.Num(BzCfg.EdMaxGrudge.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    // Metallica: the stand. Hits burst razors out of the foe: they bleed and slow.
    public class BzMetallicaCard : ComponentCard<BzMetallica>
    {
        protected override string Art { get { return "bz_metallica"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Metallica"; }
        protected override string GetDescription() { return "Stand. Bullet hits burst razors out of the foe: they bleed and slow."; }
        /// <summary>
        /// Iron Slow is stored as a fraction and shown as a rounded percent. For example, 0.25 ×
        /// 100 gives "25%" and 0.333 gives "33%".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bleed", BzFmt.Num(BzCfg.MeBleed.Value)),
                S.Good("Bleed Time", BzFmt.Secs(BzCfg.MeBleedSeconds.Value)),
                S.Good("Iron Slow", Mathf.RoundToInt(BzCfg.MeSlow.Value * 100f) + "%")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    // Jumpin' Jack Flash: bullets weigh nothing and arc nowhere; a hit throws the target into zero-G.
    public class BzJumpinJackFlashCard : ComponentCard<BzJumpinJackFlash>
    {
        protected override string Art { get { return "bz_jjflash"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Writes clamped config values directly into the gun's gravity and projectile speed. For
        /// example, a configured gravity of 3 becomes 2, and a speed of 0.1 becomes 0.2.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.gravity = Mathf.Clamp(BzCfg.JjBulletGravity.Value, 0f, 2f);
            gun.projectileSpeed = Mathf.Clamp(BzCfg.JjBulletSpeed.Value, 0.2f, 4f);
        }
        protected override string GetTitle() { return "Jumpin' Jack Flash"; }
        protected override string GetDescription() { return "Stand. Weightless bullets. Hits throw foes into zero gravity."; }
        /// <summary>
        /// Bullet Drop reads "None" when the configured gravity is at most 0.01, so 0 or 0.005
        /// shows "None". Otherwise it uses the multiplier format, for example for 0.5.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bullet Drop", BzCfg.JjBulletGravity.Value <= 0.01f ? "None" : BzFmt.Mult(BzCfg.JjBulletGravity.Value)),
                S.Good("Bullet Speed", BzFmt.Mult(BzCfg.JjBulletSpeed.Value)),
                S.Good("Zero-G", BzFmt.Secs(BzCfg.JjSeconds.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // Kiss: the stand. A hit sticks a sticker; stickers snap back and the hit lands again.
    public class BzKissCard : ComponentCard<BzKiss>
    {
        protected override string Art { get { return "bz_kiss"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Kiss"; }
        protected override string GetDescription() { return "Stand. Hits stick a sticker; it snaps back and the hit repeats."; }
        /// <summary>
        /// Snap Damage turns the KiShare fraction into a rounded percent, so 0.5 shows "50%".
        /// "Ignores Block" is a fixed label that does not depend on config.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Snap Damage", Mathf.RoundToInt(BzCfg.KiShare.Value * 100f) + "%"),
                S.Good("Snap Delay", BzFmt.Secs(BzCfg.KiDelay.Value)),
                S.Good("Ignores Block", "Yes")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // Tubular Bells: every Nth shot is a metal balloon that pops into needles.
    public class BzTubularBellsCard : ComponentCard<BzTubularBells>
    {
        protected override string Art { get { return "bz_tubularbells"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Tubular Bells"; }
        /// <summary>
        /// Clamps TbEvery to 1–10 before building the text, so a configured 0 reads "Every 1st
        /// shot" and 15 reads "Every 10th shot".
        /// </summary>
        protected override string GetDescription()
        {
            int n = Mathf.Clamp(BzCfg.TbEvery.Value, 1, 10);
            return "Stand. Every " + Ordinal(n) + " shot is a metal balloon that pops into needles.";
        }

        /// <summary>
        /// Handles 1, 2 and 3 specially and appends "th" to everything else. Because the only
        /// caller clamps to 1–10, the fallback only ever sees 4 through 10, and those all take
        /// "th".
        /// </summary>
        static string Ordinal(int n)
        {
            switch (n) { case 1: return "1st"; case 2: return "2nd"; case 3: return "3rd"; }
            return n + "th";
        }
        /// <summary>
        /// Needles and needle damage are shown as plain counts, while balloon damage is shown as a
        /// multiplier.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Needles", BzFmt.Num(BzCfg.TbNeedles.Value)),
                S.Good("Needle Dmg", BzFmt.Num(BzCfg.TbNeedleDamage.Value)),
                S.Good("Balloon Dmg", BzFmt.Mult(BzCfg.TbDamage.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // Geb: the stand. Foes who fire near you get a water claw from the ground.
    public class BzGebCard : ComponentCard<BzGeb>
    {
        protected override string Art { get { return "bz_geb"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Geb"; }
        protected override string GetDescription() { return "Stand. Foes who fire near you get a water claw from the ground."; }
        /// <summary>
        /// Hearing shows the GeRange config value as a plain number next to the claw damage and
        /// cooldown.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Claw Damage", BzFmt.Num(BzCfg.GeDamage.Value)),
                S.Good("Hearing", BzFmt.Num(BzCfg.GeRange.Value)),
                S.Good("Cooldown", BzFmt.Secs(BzCfg.GeCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DefensiveWhite; }
    }

    // White Album: skate across the snow; hits chill; enough chills freeze the foe solid.
    public class BzWhiteAlbumCard : ComponentCard<BzWhiteAlbum>
    {
        protected override string Art { get { return "bz_whitealbum"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Writes the movement speed as a clamped value, limited to 0.5–2.5. For example, a config
        /// of 3 gives 2.5, and the Move Speed stat line below formats the raw config value.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.movementSpeed = Mathf.Clamp(BzCfg.WaMoveSpeed.Value, 0.5f, 2.5f);
        }
        protected override string GetTitle() { return "White Album"; }
        /// <summary>
        /// The chill count in the text is clamped to 1–10, so a configured 0 reads "1 chills" and 4
        /// reads "4 chills".
        /// </summary>
        protected override string GetDescription()
        {
            return string.Format("Stand. You skate. Hits chill; {0} chills freeze the foe solid.",
                Mathf.Clamp(BzCfg.WaChills.Value, 1, 10));
        }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Move Speed", BzFmt.Mult(BzCfg.WaMoveSpeed.Value)),
                S.Good("Freeze", BzFmt.Secs(BzCfg.WaFreezeSeconds.Value)),
                S.Good("Chill Slow", Mathf.RoundToInt(BzCfg.WaSlow.Value * 100f) + "%")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // Notorious B.I.G: below threshold HP, a living blob wakes. It eats bullets and bites.
    public class BzNotoriousBigCard : ComponentCard<BzNotoriousBig>
    {
        protected override string Art { get { return "bz_notoriousbig"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Notorious B.I.G"; }
        /// <summary>
        /// NbThreshold is a fraction of HP shown as a rounded percent, so 0.3 gives "Below 30% HP".
        /// </summary>
        protected override string GetDescription()
        {
            return string.Format("Stand. Below {0}% HP a blob wakes: it eats bullets and bites foes.",
                Mathf.RoundToInt(BzCfg.NbThreshold.Value * 100f));
        }
        /// <summary>
        /// "Per Point" with "Once" is a fixed label. Only the bite and duration lines come from
        /// config.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bite", BzFmt.Num(BzCfg.NbBite.Value)),
                S.Good("Duration", BzFmt.Secs(BzCfg.NbSeconds.Value)),
                S.Good("Per Point", "Once")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    // Paisley Park: bullets bounce in extra, and one that does swings toward the foe.
    public class BzPaisleyParkCard : ComponentCard<BzPaisleyPark>
    {
        protected override string Art { get { return "bz_paisleypark"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Sets the gun's bounce count to the config value clamped to 0–10. The Bounces line uses
        /// the same clamp, so a config of 12 both applies and reads as "+10".
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.reflects = Mathf.Clamp(BzCfg.PpBounces.Value, 0, 10);
        }
        protected override string GetTitle() { return "Paisley Park"; }
        protected override string GetDescription() { return "Stand. Extra bounce. A shot that bounces finds the way to the foe."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bounces", "+" + Mathf.Clamp(BzCfg.PpBounces.Value, 0, 10)),
                S.Good("Guided Dmg", BzFmt.Mult(BzCfg.PpGuidedDamage.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    // Gently Weeps: block to freeze the air around you. Nearby enemy shots
    // shatter into ice shards. Stacks: each copy widens the field.
    public class BzGentlyWeepsCard : ComponentCard<BzGentlyWeeps>
    {
        protected override string Art { get { return "bz_gentlyweeps"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// One of three cards in this file, with Iron Camouflage and Fixed Footing, that return
        /// true here. Each of them shows a Per Copy stat line.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Gently Weeps"; }
        protected override string GetDescription() { return "Block: freeze the air. Nearby enemy shots shatter into ice shards."; }
        /// <summary>
        /// Per Copy is prefixed with "+" and formatted with "0.#", which keeps at most one decimal.
        /// For example, 1.5 shows "+1.5" and 2 shows "+2".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Radius", BzFmt.Num(BzCfg.GwRadius.Value)),
                S.Good("Per Copy", "+" + BzCfg.GwRadiusPerCopy.Value.ToString("0.#")),
                S.Good("Cooldown", BzFmt.Secs(BzCfg.GwCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // Iron Camouflage: stand still to vanish into iron dust. The first
    // shot out while still hits harder. Stacks: each copy adds to it.
    public class BzIronCamouflageCard : ComponentCard<BzIronCamouflage>
    {
        protected override string Art { get { return "bz_ironcamo"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Iron Camouflage"; }
        protected override string GetDescription() { return "Stand still: vanish into iron dust. Your first shot out hits harder."; }
        /// <summary>
        /// Here the per-copy amount goes through BzFmt.Plus instead of a hand-built "+" prefix as
        /// in Gently Weeps.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Ambush Dmg", BzFmt.Mult(BzCfg.IcAmbushDamage.Value)),
                S.Good("Per Copy", BzFmt.Plus(BzCfg.IcAmbushPerCopy.Value)),
                S.Good("Still For", BzFmt.Secs(BzCfg.IcStillSeconds.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // Fixed Footing: a mid-air jump with no jumps left fixes you in the air for a while.
    // Stacks: each copy adds hang time.
    public class BzFixedFootingCard : ComponentCard<BzFixedFooting>
    {
        protected override string Art { get { return "bz_fixedfooting"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Fixed Footing"; }
        protected override string GetDescription() { return "Mid-air jump with no jumps left: fix yourself in the air. Stacks."; }
        /// <summary>
        /// The per-copy hang time is built by putting "+" in front of the seconds format, for
        /// example "+" followed by BzFmt.Secs of the per-copy value.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Hang Time", BzFmt.Secs(BzCfg.FfSeconds.Value)),
                S.Good("Per Copy", "+" + BzFmt.Secs(BzCfg.FfSecondsPerCopy.Value)),
                S.Good("Cooldown", BzFmt.Secs(BzCfg.FfCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /** Combo: Absolute Zero. A block sends a freezing wave that shatters enemy shots
     *  and freezes foes solid. */
    public class BzAbsoluteZeroCard : ComponentCard<BzAbsoluteZero>
    {
        /// <summary>
        /// The three combo cards below do not override AllowMultiple or Stats. They only supply
        /// text, stats and theme for their components.
        /// </summary>
        protected override string Art { get { return "bz_absolutezero"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Absolute Zero"; }
        protected override string GetDescription() { return "Combo. Block: a freezing wave shatters shots and freezes foes solid."; }
        /// <summary>
        /// The Chills line appends " Hits" to the formatted count, so a value of 3 reads "3 Hits".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Freeze", BzFmt.Secs(BzCfg.AzFreezeSeconds.Value)),
                S.Good("Radius", BzFmt.Num(BzCfg.AzRadius.Value)),
                S.Good("Chills", BzFmt.Num(BzCfg.AzChills.Value) + " Hits")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    /** Combo: Razor Ambush. Iron Camouflage speeds up, and the ambush hit that comes out of
     *  camouflage bursts a razor storm. */
    public class BzRazorAmbushCard : ComponentCard<BzRazorAmbush>
    {
        protected override string Art { get { return "bz_razorambush"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Razor Ambush"; }
        protected override string GetDescription() { return "Combo. Faster camouflage; your ambush hit bursts a razor storm."; }
        /// <summary>
        /// Ambush Bleed is built as "x" plus the multiplier in "0.#" format, so 2 shows "x2" and
        /// 1.5 shows "x1.5". It does not use BzFmt.Mult.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Razors", BzFmt.Num(BzCfg.RaRazors.Value)),
                S.Good("Ambush Bleed", "x" + BzCfg.RaBleedMultiplier.Value.ToString("0.#")),
                S.Good("Still For", BzFmt.Secs(BzCfg.RaStillSeconds.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /** Combo: Fixed Bullet Hail. Hanging in the air, every shot you fire fixes in place;
     *  dropping fires them all. */
    public class BzFixedBulletHailCard : ComponentCard<BzFixedBulletHail>
    {
        protected override string Art { get { return "bz_bullethail"; } }
        protected override string Section { get { return "BIZARRE ADVENTURE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Fixed Bullet Hail"; }
        protected override string GetDescription() { return "Combo. Hanging in the air fixes your shots; dropping fires them all."; }
        /// <summary>
        /// Only the release damage comes from config. "Shots Fixed" with "Auto" is a fixed label.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Release Dmg", BzFmt.Mult(BzCfg.FhReleaseDamage.Value)),
                S.Good("Shots Fixed", "Auto")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
