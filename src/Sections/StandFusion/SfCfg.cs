/*
 * Holds each fusion card's tuning value as a static BepInEx config entry and fills them all in one
 * pass. Bind must run once with the plugin's ConfigFile before any entry is read. Until then every
 * field is null, so reading its Value would throw. ConfigFile.Bind returns the stored entry when
 * the file already has that section and key, and otherwise creates one at the default given here.
 * So a value edited in the file takes precedence over these defaults.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.StandFusion
{
    // All tunable numbers of the fusion cards, bound to the config file.
    // Keys are short names and the descriptions explain each value.
    internal static class SfCfg
    {
        /// <summary>
        /// Each two-letter prefix matches one section in Bind, and the Zw fields all go under "Za
        /// Warudo Stopwatch". A field name is not always its key: ZwShotDamage is stored as
        /// ChronoShotDamage.
        /// </summary>
        internal static ConfigEntry<float> ZwCooldown, ZwStopSeconds, ZwShotDamage, ZwKnifeDamage, ZwCaptureRadius,
                                           ZwKnifeSpeed, ZwRedirectSpeed;
        /// <summary>
        /// This is the only int in the Zw group, bound with the int default 8.
        /// </summary>
        internal static ConfigEntry<int> ZwMaxKnives;

        /// <summary>
        /// These fields are bound under "Ora Kamehameha". OkDamagePerHit, OkFinalKnock and
        /// OkKiKnock hold plain amounts, while OkKiDamage and OkKiSpeed hold multipliers.
        /// </summary>
        internal static ConfigEntry<float> OkCooldown, OkRushSeconds, OkDamagePerHit, OkFinalKnock, OkKiDamage, OkKiSpeed, OkKiWindow, OkKiKnock;
        /// <summary>
        /// These are the counts of the Ora group. OkPunchesPerShot is stored under the key
        /// PunchesPerKiShot.
        /// </summary>
        internal static ConfigEntry<int> OkHits, OkPunchesPerShot, OkMaxKiShots;

        /// <summary>
        /// These fields are bound under "Thermal First Bomb".
        /// </summary>
        internal static ConfigEntry<float> TbCooldown, TbDamagePerCharge, TbChargeSeconds, TbLaunch;
        internal static ConfigEntry<int> TbMaxCharges;
        /// <summary>
        /// This bool is stored under the key FullChargeUnblockable.
        /// </summary>
        internal static ConfigEntry<bool> TbFullUnblockable;

        /// <summary>
        /// These fields are bound under "Serrated Nail Spin". SnPerStack is stored as BonusPerStack
        /// and holds a fraction of bullet damage, not a flat amount.
        /// </summary>
        internal static ConfigEntry<float> SnGunDamage, SnPerStack, SnStackSeconds, SnRipDamage;
        internal static ConfigEntry<int> SnMaxStacks;

        /// <summary>
        /// These fields are bound under "Black Flame Ankh". BaBurnPerSecond is stored as
        /// BurnMaxHealthPerSecond.
        /// </summary>
        internal static ConfigEntry<float> BaCooldown, BaShotDamage, BaBurnPerSecond, BaBurnSeconds;

        /// <summary>
        /// The stack count for the "Life Transfiguration" section is kept apart as an int.
        /// </summary>
        internal static ConfigEntry<int> LtHitsToBloom;
        internal static ConfigEntry<float> LtBloomDamage, LtBloomSlow, LtBloomHeal, LtSeedSeconds;

        /// <summary>
        /// These fields are bound under "Fourfold Jackpot". JpChance, JpRefill and JpHeal use the
        /// keys JackpotChance, RefillOnLuckyHit and JackpotHeal.
        /// </summary>
        internal static ConfigEntry<float> JpChance, JpFeverSeconds, JpFeverFireRate, JpFeverDamage, JpHeal;
        internal static ConfigEntry<bool> JpRefill;

        /// <summary>
        /// These fields are bound under "Kyber Rapier". KrHits on the next line is the group's only
        /// int.
        /// </summary>
        internal static ConfigEntry<float> KrCooldown, KrDashDistance, KrDashSpeed, KrDamagePerHit, KrFinalKnock, KrWaveDamage, KrWaveRange;
        internal static ConfigEntry<int> KrHits;

        /// <summary>
        /// These fields are bound under "Riven Disc". RdStealPct is stored as StealPercent even
        /// though it holds a fraction such as 0.25.
        /// </summary>
        internal static ConfigEntry<float> RdCooldown, RdStealPct, RdStealSeconds, RdSilence, RdShotDamage;

        /// <summary>
        /// These fields are bound under "Life Fiber String". All of them are floats.
        /// </summary>
        internal static ConfigEntry<float> LfCooldown, LfRange, LfDamage, LfDrain, LfSlow, LfYank;

        /// <summary>
        /// Each call passes section, key, default and description, and BepInEx identifies an entry
        /// by section plus key. Renaming either string therefore creates a fresh entry at its
        /// default, and the value a player saved under the old name is no longer read.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // The default literal fixes the entry's type. This is why float entries need the f
            // suffix: a bare 3 would produce a ConfigEntry<int> that can't be assigned to this
            // float field.
            ZwCooldown      = c.Bind("STAND FUSION - Za Warudo Stopwatch", "Cooldown", 3f,
                "Seconds after a time stop ENDS before the next one (block; 3 s stop + 3 s = The World's 6 s cycle).");
            ZwStopSeconds   = c.Bind("STAND FUSION - Za Warudo Stopwatch", "StopSeconds", 3f,
                "How long time stays stopped (the Stand core caps it at 3).");
            ZwShotDamage    = c.Bind("STAND FUSION - Za Warudo Stopwatch", "ChronoShotDamage", 1.25f,
                "Damage multiplier of shots fired in your stopped time (they snap toward the foe when time resumes).");
            ZwKnifeDamage   = c.Bind("STAND FUSION - Za Warudo Stopwatch", "KnifeDamage", 18f,
                "Damage of each knife an enemy bullet turns into.");
            // An int default is used here to match the ConfigEntry<int> field.
            ZwMaxKnives     = c.Bind("STAND FUSION - Za Warudo Stopwatch", "MaxKnives", 8,
                "Most enemy bullets turned into knives per stop.");
            ZwCaptureRadius = c.Bind("STAND FUSION - Za Warudo Stopwatch", "CaptureRadius", 12f,
                "Enemy bullets this close to you when time resumes become your knives.");
            ZwKnifeSpeed    = c.Bind("STAND FUSION - Za Warudo Stopwatch", "KnifeSpeed", 40f,
                "Knife speed (units per second).");
            ZwRedirectSpeed = c.Bind("STAND FUSION - Za Warudo Stopwatch", "RedirectSpeed", 1.15f,
                "Speed multiplier of your own hung shots when they snap toward the foe.");

            // "Cooldown" recurs as a key in several sections. This is allowed because keys only
            // have to be unique within their own section.
            OkCooldown      = c.Bind("STAND FUSION - Ora Kamehameha", "Cooldown", 4f,
                "Seconds between ORA barrages (block).");
            OkHits          = c.Bind("STAND FUSION - Ora Kamehameha", "Hits", 14,
                "Punches in one barrage.");
            OkRushSeconds   = c.Bind("STAND FUSION - Ora Kamehameha", "RushSeconds", 1.1f,
                "How long the barrage lasts.");
            OkDamagePerHit  = c.Bind("STAND FUSION - Ora Kamehameha", "DamagePerHit", 4.5f,
                "Damage per punch.");
            OkFinalKnock    = c.Bind("STAND FUSION - Ora Kamehameha", "FinalKnock", 16f,
                "Launch speed of the last punch.");
            // The int default 4 matches OkPunchesPerShot's int type.
            OkPunchesPerShot = c.Bind("STAND FUSION - Ora Kamehameha", "PunchesPerKiShot", 4,
                "Landed punches per extra ki shot (the barrage always charges at least one).");
            OkMaxKiShots    = c.Bind("STAND FUSION - Ora Kamehameha", "MaxKiShots", 4,
                "Most ki shots one barrage can charge.");
            OkKiDamage      = c.Bind("STAND FUSION - Ora Kamehameha", "KiShotDamage", 1.6f,
                "Damage multiplier of a ki shot.");
            OkKiSpeed       = c.Bind("STAND FUSION - Ora Kamehameha", "KiShotSpeed", 1.4f,
                "Speed multiplier of a ki shot (they also fly through walls).");
            OkKiWindow      = c.Bind("STAND FUSION - Ora Kamehameha", "KiWindow", 5f,
                "Seconds the charged ki shots wait for you to fire.");
            OkKiKnock       = c.Bind("STAND FUSION - Ora Kamehameha", "KiKnock", 12f,
                "Knockback speed a ki shot adds on hit.");

            TbCooldown        = c.Bind("STAND FUSION - Thermal First Bomb", "Cooldown", 2.5f,
                "Seconds between detonations (block).");
            TbDamagePerCharge = c.Bind("STAND FUSION - Thermal First Bomb", "DamagePerCharge", 22f,
                "Blast damage per thermal charge on the foe.");
            TbMaxCharges      = c.Bind("STAND FUSION - Thermal First Bomb", "MaxCharges", 3,
                "Most charges one foe can carry.");
            TbChargeSeconds   = c.Bind("STAND FUSION - Thermal First Bomb", "ChargeSeconds", 4.5f,
                "Charges fizzle this long after the last hit.");
            // A bool entry appears in the file as true or false.
            TbFullUnblockable = c.Bind("STAND FUSION - Thermal First Bomb", "FullChargeUnblockable", true,
                "A foe carrying the maximum charges can't block the blast.");
            TbLaunch          = c.Bind("STAND FUSION - Thermal First Bomb", "Launch", 12f,
                "Launch speed of the blast (plus 3 per charge).");

            SnGunDamage   = c.Bind("STAND FUSION - Serrated Nail Spin", "GunDamage", 1.2f,
                "Gun damage multiplier (stat).");
            // 0.1 means each stack adds a tenth of the bullet's damage.
            SnPerStack    = c.Bind("STAND FUSION - Serrated Nail Spin", "BonusPerStack", 0.1f,
                "Extra damage per serration stack on the foe, as a fraction of the bullet's damage.");
            SnMaxStacks   = c.Bind("STAND FUSION - Serrated Nail Spin", "MaxStacks", 5,
                "Stacks needed for the nail to rip.");
            SnStackSeconds = c.Bind("STAND FUSION - Serrated Nail Spin", "StackSeconds", 3f,
                "Stacks fade this long after the last hit.");
            SnRipDamage   = c.Bind("STAND FUSION - Serrated Nail Spin", "RipDamage", 30f,
                "Damage of the rip at full stacks.");

            BaCooldown       = c.Bind("STAND FUSION - Black Flame Ankh", "Cooldown", 2.5f,
                "Seconds between black flame ankh shots.");
            BaShotDamage     = c.Bind("STAND FUSION - Black Flame Ankh", "ShotDamage", 1.3f,
                "Damage multiplier of an ankh shot.");
            // This value is a fraction of the foe's maximum health per second, not a multiplier of
            // the shot.
            BaBurnPerSecond  = c.Bind("STAND FUSION - Black Flame Ankh", "BurnMaxHealthPerSecond", 0.05f,
                "Black flame burn per second, as a fraction of the foe's max health (not scaled by your gun).");
            BaBurnSeconds    = c.Bind("STAND FUSION - Black Flame Ankh", "BurnSeconds", 3f,
                "How long the black flame burns.");

            LtHitsToBloom  = c.Bind("STAND FUSION - Life Transfiguration", "HitsToBloom", 3,
                "Life seeds (bullet hits) needed for a bloom.");
            LtBloomDamage  = c.Bind("STAND FUSION - Life Transfiguration", "BloomDamage", 32f,
                "Damage of the bloom.");
            LtBloomSlow    = c.Bind("STAND FUSION - Life Transfiguration", "BloomSlow", 0.7f,
                "Root strength (ROUNDS slow, fades over about a second).");
            LtBloomHeal    = c.Bind("STAND FUSION - Life Transfiguration", "BloomHeal", 20f,
                "Health you get back from a bloom (not scaled).");
            LtSeedSeconds  = c.Bind("STAND FUSION - Life Transfiguration", "SeedSeconds", 4f,
                "Seeds wither this long after the last hit.");

            // No acceptable-value range is passed, so the file will take any float. The 0..1 bound
            // is stated only in the description text.
            JpChance       = c.Bind("STAND FUSION - Fourfold Jackpot", "JackpotChance", 0.25f,
                "Chance that a lucky shot hit is a jackpot (0..1).");
            JpRefill       = c.Bind("STAND FUSION - Fourfold Jackpot", "RefillOnLuckyHit", true,
                "Every lucky shot hit refills your gun.");
            JpFeverSeconds = c.Bind("STAND FUSION - Fourfold Jackpot", "FeverSeconds", 3f,
                "Jackpot fever length.");
            JpFeverFireRate = c.Bind("STAND FUSION - Fourfold Jackpot", "FeverFireRate", 1.5f,
                "Fire rate multiplier during the fever.");
            JpFeverDamage  = c.Bind("STAND FUSION - Fourfold Jackpot", "FeverDamage", 1.25f,
                "Bullet damage multiplier during the fever.");
            JpHeal         = c.Bind("STAND FUSION - Fourfold Jackpot", "JackpotHeal", 30f,
                "Health a jackpot gives back (not scaled).");

            KrCooldown    = c.Bind("STAND FUSION - Kyber Rapier", "Cooldown", 2.5f,
                "Seconds between lunges (jump in mid-air with no jumps left).");
            KrDashDistance = c.Bind("STAND FUSION - Kyber Rapier", "DashDistance", 8f,
                "Lunge length.");
            KrDashSpeed   = c.Bind("STAND FUSION - Kyber Rapier", "DashSpeed", 46f,
                "Lunge speed.");
            KrHits        = c.Bind("STAND FUSION - Kyber Rapier", "Hits", 8,
                "Rapier thrusts during the lunge.");
            KrDamagePerHit = c.Bind("STAND FUSION - Kyber Rapier", "DamagePerHit", 6f,
                "Damage per thrust.");
            KrFinalKnock  = c.Bind("STAND FUSION - Kyber Rapier", "FinalKnock", 14f,
                "Launch speed of the last thrust.");
            KrWaveDamage  = c.Bind("STAND FUSION - Kyber Rapier", "WaveDamage", 22f,
                "Damage of the kyber wave flung at the end.");
            KrWaveRange   = c.Bind("STAND FUSION - Kyber Rapier", "WaveRange", 10f,
                "How far the wave flies.");

            RdCooldown   = c.Bind("STAND FUSION - Riven Disc", "Cooldown", 3f,
                "Seconds between disc shots.");
            RdShotDamage = c.Bind("STAND FUSION - Riven Disc", "ShotDamage", 1.1f,
                "Damage multiplier of a disc shot.");
            // 0.25 is a fraction of the chosen stat, despite the key name StealPercent.
            RdStealPct   = c.Bind("STAND FUSION - Riven Disc", "StealPercent", 0.25f,
                "A hit moves this much of one gun stat (damage, fire rate or bullet speed) from the foe to you.");
            RdStealSeconds = c.Bind("STAND FUSION - Riven Disc", "StealSeconds", 4f,
                "How long a stolen stat lasts.");
            RdSilence    = c.Bind("STAND FUSION - Riven Disc", "Silence", 0.5f,
                "Silence on the foe (seconds).");

            LfCooldown = c.Bind("STAND FUSION - Life Fiber String", "Cooldown", 3f,
                "Seconds between strings (block).");
            LfRange    = c.Bind("STAND FUSION - Life Fiber String", "Range", 14f,
                "String reach.");
            LfDamage   = c.Bind("STAND FUSION - Life Fiber String", "Damage", 25f,
                "Damage when the string stitches a foe.");
            LfDrain    = c.Bind("STAND FUSION - Life Fiber String", "Drain", 0.5f,
                "Fraction of that damage you heal.");
            LfSlow     = c.Bind("STAND FUSION - Life Fiber String", "Slow", 0.4f,
                "Slow on a stitched foe.");
            LfYank     = c.Bind("STAND FUSION - Life Fiber String", "Yank", 22f,
                "Speed a stitched foe is yanked toward you.");
        }
    }
}
