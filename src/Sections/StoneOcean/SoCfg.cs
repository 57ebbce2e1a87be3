/*
 * Holds every Stone Ocean tuning value as a static BepInEx ConfigEntry and registers them all in
 * one Bind call against a ConfigFile. Each card gets its own section string, and each entry is
 * created with a key, a default and a description that appears in the config file. Every field
 * stays null until Bind runs, so Bind must be called before any code reads a .Value. Readers such
 * as the disc effects read .Value at the moment of use, so a changed value is seen on the next
 * read.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.StoneOcean
{
    // Stone Ocean tuning.
    internal static class SoCfg
    {
        // --- Stone Free ---------------------------------------------------------------------------
        internal static ConfigEntry<float> SfCooldown, SfRange, SfDamage, SfYank, SfZipSpeed;
        /// <summary>
        /// Stone Free's close-range rush. Going by the descriptions, RushDamage is per punch, so at
        /// the defaults a full rush deals 6 × 4.5 = 27 before the gun multiplier.
        /// </summary>
        internal static ConfigEntry<float> SfCloseRange, SfRushDamage, SfRushSeconds, SfRushKnock;
        /// <summary>
        /// The description makes 0 mean off. That meaning has to be handled wherever the value is
        /// read, because the entry itself is a plain float.
        /// </summary>
        internal static ConfigEntry<float> SfHangSeconds;
        /// <summary>
        /// RushHits counts punches, so it is bound as an int and a fractional value cannot be
        /// entered.
        /// </summary>
        internal static ConfigEntry<int> SfRushHits;
        // --- String Barrier -----------------------------------------------------------------------
        internal static ConfigEntry<float> BrRecharge, BrRechargePerCopy, BrRadius;
        /// <summary>
        /// MaxCopiesCounted caps how many copies feed the per-copy recharge multiplier. At the
        /// defaults, three copies are two extra copies: 3.5 × 0.75 × 0.75 ≈ 1.97 seconds, if the
        /// multiplier is applied once per extra copy as described.
        /// </summary>
        internal static ConfigEntry<int> BrMaxCopies;
        // --- Weather Report -----------------------------------------------------------------------
        internal static ConfigEntry<float> WrBulletSpeed, WrBoltDamage;
        /// <summary>
        /// Weather Report's bolt counter is an int hit count. With the default 3, the third, sixth
        /// and ninth enemy hits each call a bolt, per the description.
        /// </summary>
        internal static ConfigEntry<int> WrEvery;
        /// <summary>
        /// GaleConeDegrees is a half-width, so the default 50 spans 100 degrees in total around the
        /// aim.
        /// </summary>
        internal static ConfigEntry<float> WrGaleCooldown, WrGaleRange, WrGaleAngle, WrGalePush;
        // --- Heavy Weather ------------------------------------------------------------------------
        internal static ConfigEntry<float> HwBoltDamage, HwCooldown, HwRange, HwSlow, HwNoJump;
        /// <summary>
        /// Heavy Weather's HitsPerBolt uses the same key name as Weather Report's. They stay
        /// separate entries because they sit under different section strings.
        /// </summary>
        internal static ConfigEntry<int> HwEvery;
        // --- Frog Rain ----------------------------------------------------------------------------
        internal static ConfigEntry<float> FrInterval, FrRange, FrSeconds, FrDamage, FrSlow;
        /// <summary>
        /// At the defaults a rain drops 8 frogs plus 3 per extra copy, with at most 3 copies
        /// counted: one copy gives 8, two give 11, and three or more give 14.
        /// </summary>
        internal static ConfigEntry<int> FrFrogs, FrFrogsPerCopy, FrMaxCopies;
        // --- Whitesnake ---------------------------------------------------------------------------
        internal static ConfigEntry<float> WsInterval, WsSilence, WsHeal, WsDamageMult;
        /// <summary>
        /// The fog is centred FogAhead along the aim. With the defaults, a 4.5-radius fog centred
        /// 2.5 ahead reaches 2 units behind you. Its 6 damage per second in 0.25 s ticks comes to
        /// 1.5 per tick.
        /// </summary>
        internal static ConfigEntry<float> WsFogCooldown, WsFogRadius, WsFogSeconds, WsFogDamage, WsFogSlow, WsFogAhead;
        // --- C-Moon -------------------------------------------------------------------------------
        internal static ConfigEntry<float> CmFlipSeconds, CmFlipAccel, CmFlipTargetCd;
        internal static ConfigEntry<float> CmWaveCooldown, CmWaveRadius, CmWaveLaunch, CmWaveDamage;
        internal static ConfigEntry<float> CmInsideOut;
        /// <summary>
        /// The passive field uses two radii. At the defaults, bullets start bending at 4.5 units
        /// but foes are only pushed inside 3, so a foe 3 to 4.5 units away has its bullets bent but
        /// is not pushed.
        /// </summary>
        internal static ConfigEntry<float> CmBendRadius, CmBendRate, CmPushRadius, CmPushSpeed;
        // --- Foo Fighters -------------------------------------------------------------------------
        internal static ConfigEntry<int> FfAmmo;
        /// <summary>
        /// FfThreshold is a share of max health, not an amount. At 100 max health, the default 0.35
        /// means the plankton act below 35 health.
        /// </summary>
        internal static ConfigEntry<float> FfLifeSteal, FfThreshold, FfHeal, FfCooldown,
                                           FfRefillCooldown, FfRefillHeal;
        // --- Diver Down ---------------------------------------------------------------------------
        internal static ConfigEntry<float> DdShare, DdFlat, DdMax, DdSeconds, DdRadius, DdLaunch,
                                           DdCooldown, DdMinHit;
        /// <summary>
        /// MaxTraps is a count. Its description says the oldest trap is replaced once the count is
        /// reached.
        /// </summary>
        internal static ConfigEntry<int> DdMaxTraps;
        // --- Diver Down Block Dive ---
        internal static ConfigEntry<float> DdDiveCooldown, DdDiveSeconds, DdDiveHeal;
        // --- Stand Disc ---------------------------------------------------------------------------
        internal static ConfigEntry<int> SdEvery;
        /// <summary>
        /// SdEvery is read by SoStandDiscEffect through its SoShotCounter. Damage is per pass, so a
        /// disc that hits on the way out and on the way back deals 2 × 20 = 40 before the gun
        /// multiplier.
        /// </summary>
        internal static ConfigEntry<float> SdDamage, SdRange, SdSpeed;
        // --- Green Dolphin Street -----------------------------------------------------------------
        internal static ConfigEntry<float> GdCooldown, GdRange, GdSeconds, GdSecondsPerCopy, GdDamage,
                                           GdWidth, GdHeight;
        /// <summary>
        /// At the defaults a cage lasts 1.5 s plus 0.5 s per extra copy, with up to 3 copies
        /// counted: 1.5, 2.0 or 2.5 s.
        /// </summary>
        internal static ConfigEntry<int> GdMaxCopies;
        // --- Stone Ocean --------------------------------------------------------------------------
        internal static ConfigEntry<float> SoCooldown, SoCageSeconds, SoDamage, SoCagedBonus, SoRange;
        // --- Memory Disc --------------------------------------------------------------------------
        internal static ConfigEntry<int> MdEvery;
        /// <summary>
        /// MdRange is raised to at least 3 where the memory disc reads it, so smaller values behave
        /// as 3.
        /// </summary>
        internal static ConfigEntry<float> MdDamage, MdSilence, MdHeal, MdRange, MdSpeed;

        /// <summary>
        /// BepInEx identifies an entry by its section and key. Renaming either string here starts a
        /// new entry at its default, and the value saved under the old name is no longer read.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Section names are local constants, so every key in a group is bound against the same
            // string. The shared "STONE OCEAN - " prefix marks all these sections as one family in
            // the config file.
            const string sf = "STONE OCEAN - Stone Free";
            SfCooldown = c.Bind(sf, "Cooldown", 3f, "Seconds between string lashes (one per block).");
            SfRange = c.Bind(sf, "Range", 14f, "How far the string reaches from the Stand.");
            // A damage described as "times your gun damage multiplier" is a base value. The
            // scaling happens where the hit is dealt, not here.
            SfDamage = c.Bind(sf, "Damage", 15f, "Damage to a foe the string catches, times your gun "
                + "damage multiplier (vanilla bullet = 55). Blockable.");
            SfYank = c.Bind(sf, "YankSpeed", 32f, "Speed a caught foe is yanked toward you.");
            SfZipSpeed = c.Bind(sf, "ZipSpeed", 48f, "Speed you are pulled toward a wall the string hits.");
            SfHangSeconds = c.Bind(sf, "HangSeconds", 1.2f, "After a zip to a wall or ceiling you hang there by "
                + "the string this long (move along it, jump off). 0 = off.");
            SfCloseRange = c.Bind(sf, "CloseRange", 3.2f, "A foe this close when you block gets an ORA rush "
                + "instead of the lash.");
            SfRushHits = c.Bind(sf, "RushHits", 6, "Punches in the close-range ORA rush.");
            SfRushDamage = c.Bind(sf, "RushDamage", 4.5f, "Damage per rush punch, times your gun damage "
                + "multiplier. Blockable.");
            SfRushSeconds = c.Bind(sf, "RushSeconds", 0.7f, "Length of the ORA rush.");
            SfRushKnock = c.Bind(sf, "RushFinalKnock", 15f, "Launch speed of the last punch.");

            const string br = "STONE OCEAN - String Barrier";
            BrRecharge = c.Bind(br, "RechargeSeconds", 3.5f, "Seconds for the web to re-weave after it caught "
                + "a bullet.");
            // Bound as a multiplier, not as seconds. A value above 1 would make extra copies
            // recharge more slowly.
            BrRechargePerCopy = c.Bind(br, "RechargeMultiplierPerExtraCopy", 0.75f,
                "Each extra copy multiplies the recharge by this.");
            BrMaxCopies = c.Bind(br, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            BrRadius = c.Bind(br, "CatchRadius", 2.4f, "Enemy bullets this close to you are caught "
                + "(normal-sized player).");

            const string wr = "STONE OCEAN - Weather Report";
            WrBulletSpeed = c.Bind(wr, "BulletSpeedMultiplier", 1.25f,
                "Gun stat: bullet speed multiplier (the wind at your back).");
            WrEvery = c.Bind(wr, "HitsPerBolt", 3, "Every this many bullet hits on enemies calls a "
                + "lightning bolt down on the target.");
            WrBoltDamage = c.Bind(wr, "BoltDamage", 25f, "Lightning damage, times your gun damage "
                + "multiplier. Blockable.");
            WrGaleCooldown = c.Bind(wr, "GaleCooldown", 4f, "Seconds between gales (one per block).");
            WrGaleRange = c.Bind(wr, "GaleRange", 9f, "How far the gale blows from the Stand along your aim.");
            WrGaleAngle = c.Bind(wr, "GaleConeDegrees", 50f, "Half-width of the gale's cone, in degrees.");
            WrGalePush = c.Bind(wr, "GalePush", 20f, "Speed foes in the gale are blown away at (enemy "
                + "bullets in it are blown back).");

            const string hw = "STONE OCEAN - Heavy Weather";
            HwEvery = c.Bind(hw, "HitsPerBolt", 2, "Replaces Weather Report's lightning: every this many "
                + "hits calls a bolt.");
            HwBoltDamage = c.Bind(hw, "BoltDamage", 30f, "Lightning damage, times your gun damage "
                + "multiplier. Blockable.");
            HwCooldown = c.Bind(hw, "RainbowCooldown", 6f, "Seconds between rainbows (one per block).");
            HwRange = c.Bind(hw, "RainbowRange", 24f, "Foes within this range who can see your Stand turn "
                + "into snails.");
            // The 0..0.9 range in the description is not enforced. Bind is called without an
            // acceptable-value range, so any float is stored, and clamping has to happen where the
            // value is read.
            HwSlow = c.Bind(hw, "SnailSlow", 0.7f, "Vanilla slow applied to snails (0..0.9; it wears off "
                + "over a couple of seconds).");
            HwNoJump = c.Bind(hw, "SnailNoJumpSeconds", 2f, "Seconds a snail cannot jump.");

            const string fr = "STONE OCEAN - Frog Rain";
            FrInterval = c.Bind(fr, "Interval", 5f, "Seconds between frog rains (only while a foe is in "
                + "range).");
            FrRange = c.Bind(fr, "Range", 18f, "The rain falls on the nearest foe within this range.");
            FrSeconds = c.Bind(fr, "RainSeconds", 1.6f, "How long one rain lasts.");
            FrFrogs = c.Bind(fr, "Frogs", 8, "Frogs per rain.");
            FrFrogsPerCopy = c.Bind(fr, "FrogsPerExtraCopy", 3, "Extra frogs per rain for each extra copy.");
            FrMaxCopies = c.Bind(fr, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            FrDamage = c.Bind(fr, "FrogDamage", 7f, "Damage per frog that lands on the foe (poison). "
                + "Blockable.");
            FrSlow = c.Bind(fr, "FrogSlow", 0.15f, "Vanilla slow each poisoned frog adds.");

            const string ws = "STONE OCEAN - Whitesnake";
            WsInterval = c.Bind(ws, "DiscInterval", 4f, "Seconds after a Disc shot fires before the next "
                + "shot holds a Disc again.");
            WsSilence = c.Bind(ws, "SilenceSeconds", 1.2f, "A Disc hit rips the foe's Stand out: silenced "
                + "(no shooting, no blocking) this long.");
            WsHeal = c.Bind(ws, "Heal", 20f, "Health you gain when a Disc hit lands.");
            WsDamageMult = c.Bind(ws, "DiscShotDamageMultiplier", 1.15f,
                "Damage multiplier of the Disc shot.");
            WsFogCooldown = c.Bind(ws, "FogCooldown", 5f, "Seconds between melting fogs (one per block).");
            WsFogRadius = c.Bind(ws, "FogRadius", 4.5f, "Radius of the melting fog.");
            WsFogSeconds = c.Bind(ws, "FogSeconds", 2f, "How long the fog lasts.");
            WsFogAhead = c.Bind(ws, "FogAhead", 2.5f, "The fog's centre sits this far in front of you "
                + "along your aim.");
            // The 0.25 s tick is only stated in the description; this entry holds the per-second
            // rate.
            WsFogDamage = c.Bind(ws, "FogDamagePerSecond", 6f, "Melting damage per second to foes inside "
                + "(blockable, ticks every 0.25 s).");
            WsFogSlow = c.Bind(ws, "FogSlow", 0.3f, "Vanilla slow kept on foes inside the fog (0..0.9). "
                + "Enemy bullets entering the fog melt away.");

            const string cm = "STONE OCEAN - C-Moon";
            CmFlipSeconds = c.Bind(cm, "GravityFlipSeconds", 1.5f, "Your bullet hits turn the foe's gravity "
                + "upside down this long.");
            CmFlipAccel = c.Bind(cm, "FlipLift", 80f, "Upward pull on a flipped foe (units per second "
                + "squared, after cancelling normal gravity; the game's air drag keeps them to ~6 u/s).");
            CmFlipTargetCd = c.Bind(cm, "GravityFlipPerFoeCooldown", 2f,
                "Seconds before the same foe can be flipped again.");
            // This value is raw damage, unlike the gun-multiplied damages elsewhere in this class.
            CmInsideOut = c.Bind(cm, "InsideOutDamage", 25f, "A second hit on a flipped foe turns them "
                + "inside out: this much unblockable damage (raw), and the flip ends. Stone Free users are "
                + "immune (Mobius strip).");
            CmBendRadius = c.Bind(cm, "FieldBendRadius", 4.5f, "Passive gravity field: enemy bullets this "
                + "close bend away from you.");
            CmBendRate = c.Bind(cm, "FieldBendDegreesPerSecond", 320f, "How fast the field turns an enemy "
                + "bullet away (at the centre; less at the edge).");
            CmPushRadius = c.Bind(cm, "FieldPushRadius", 3f, "Passive gravity field: foes this close are "
                + "pushed out.");
            CmPushSpeed = c.Bind(cm, "FieldPushSpeed", 6f, "Speed foes are pushed out of the field at.");
            CmWaveCooldown = c.Bind(cm, "GravityWaveCooldown", 3f,
                "Seconds between gravity waves (one per block).");
            CmWaveRadius = c.Bind(cm, "GravityWaveRadius", 10f, "Gravity wave radius: foes are flung out and "
                + "enemy bullets turned back (they become yours).");
            CmWaveLaunch = c.Bind(cm, "GravityWaveLaunchSpeed", 30f, "Speed foes in the wave are flung away at.");
            CmWaveDamage = c.Bind(cm, "GravityWaveCrushDamage", 15f, "Crush damage to foes in the wave (raw "
                + "damage). Blockable.");

            const string ff = "STONE OCEAN - Foo Fighters";
            FfAmmo = c.Bind(ff, "ExtraAmmo", 3, "Gun stat: extra ammo.");
            FfLifeSteal = c.Bind(ff, "LifeSteal", 0.3f, "Gun stat: life steal (0.3 = 30% of damage dealt).");
            FfThreshold = c.Bind(ff, "LowHealthShare", 0.35f, "Below this share of max health, plankton seal "
                + "your wounds.");
            FfHeal = c.Bind(ff, "PlanktonHeal", 30f, "Health the plankton restore.");
            FfCooldown = c.Bind(ff, "PlanktonCooldown", 5f, "Seconds between plankton heals.");
            FfRefillCooldown = c.Bind(ff, "RefillCooldown", 4f, "Block: Foo Fighters drinks water and "
                + "refills your plankton (a full reload). Seconds between refills.");
            FfRefillHeal = c.Bind(ff, "RefillHeal", 8f, "Health the refill also restores.");

            const string dd = "STONE OCEAN - Diver Down";
            // MinimumHit filters a hit before it is stored. At the default 5, a 4-damage hit
            // stores nothing, so it never gains the flat bonus.
            DdMinHit = c.Bind(dd, "MinimumHit", 5f, "Hits smaller than this are not stored.");
            DdShare = c.Bind(dd, "StoredShare", 1f, "Share of the hit you took that the trap gives back "
                + "(1 = all of it).");
            // Going by the descriptions, a stored 40-damage hit returns 40 × 1 + 15 = 55, which is
            // under the 60 cap. A 50-damage hit would return 65 and be cut to 60.
            DdFlat = c.Bind(dd, "FlatDamage", 15f, "Extra flat damage every trap adds.");
            DdMax = c.Bind(dd, "MaxTrapDamage", 60f, "Most damage one trap can deal.");
            DdSeconds = c.Bind(dd, "TrapSeconds", 4f, "How long a stored hit waits in the ground.");
            DdRadius = c.Bind(dd, "TriggerRadius", 2.2f, "A foe this close to a trap springs it.");
            DdLaunch = c.Bind(dd, "LaunchSpeed", 24f, "Speed a sprung trap throws the foe at "
                + "(out of the surface).");
            DdCooldown = c.Bind(dd, "StoreCooldown", 1.5f, "Seconds between stored hits.");
            DdMaxTraps = c.Bind(dd, "MaxTraps", 2, "Most traps at once (the oldest is replaced).");
            DdDiveCooldown = c.Bind(dd, "DiveCooldown", 4.5f, "Block: Diver Down dives into your body. Seconds between dives.");
            // Per the descriptions, a dive skips the store cooldown and heals part of each hit: at
            // 0.5, a 20-damage hit during a dive is healed back by 10 and is also stored.
            DdDiveSeconds = c.Bind(dd, "DiveSeconds", 1.5f, "How long it stays inside you: every hit you take is stored (no store cooldown) and partly undone.");
            DdDiveHeal = c.Bind(dd, "DiveHealShare", 0.5f, "Share of each hit taken during a dive that is healed right back (0.5 = half).");

            const string sd = "STONE OCEAN - Stand Disc";
            // SoStandDiscEffect passes this to SoShotCounter.Count, so the default 4 fires on
            // every fourth shooting frame.
            SdEvery = c.Bind(sd, "ShotsPerDisc", 4, "Every this many shots also flings a disc.");
            SdDamage = c.Bind(sd, "DiscDamage", 20f, "Damage per pass (out and back), times your gun "
                + "damage multiplier. Blockable.");
            SdRange = c.Bind(sd, "Range", 12f, "How far the disc flies before it comes back.");
            SdSpeed = c.Bind(sd, "Speed", 30f, "Disc flight speed.");

            const string gd = "STONE OCEAN - Green Dolphin Street";
            GdCooldown = c.Bind(gd, "Cooldown", 4f, "Seconds between cages (one per block).");
            GdRange = c.Bind(gd, "Range", 14f, "The bars slam down around the nearest foe within this range.");
            GdSeconds = c.Bind(gd, "CageSeconds", 1.5f, "How long the foe is locked in.");
            GdSecondsPerCopy = c.Bind(gd, "CageSecondsPerExtraCopy", 0.5f, "Extra cage time per extra copy.");
            GdMaxCopies = c.Bind(gd, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            GdDamage = c.Bind(gd, "SlamDamage", 8f, "Damage of the slamming bars, times your gun damage "
                + "multiplier. Blockable (the cage still lands).");
            GdWidth = c.Bind(gd, "CageWidth", 3.2f, "Inside width of the cage.");
            GdHeight = c.Bind(gd, "CageHeight", 3.6f, "Inside height of the cage.");

            const string so = "STONE OCEAN - Stone Ocean";
            SoCooldown = c.Bind(so, "Cooldown", 3f, "Seconds between merged lashes (one per block).");
            // If no foe is in sight within range, the description says the string flies along the
            // aim instead.
            SoRange = c.Bind(so, "Range", 15f, "The string seeks the nearest foe in sight within this range "
                + "(else it flies along your aim).");
            SoDamage = c.Bind(so, "Damage", 18f, "Lash damage, times your gun damage multiplier. Blockable "
                + "(the cage still lands).");
            SoCageSeconds = c.Bind(so, "CageSeconds", 2f, "How long the string cage holds the foe.");
            // The bonus is a fraction: at 0.35, a 20-damage bullet on a caged foe deals 27.
            SoCagedBonus = c.Bind(so, "CagedBulletBonus", 0.35f, "Your bullets deal this much extra damage "
                + "to a caged foe (0.35 = +35%).");

            const string md = "STONE OCEAN - Memory Disc";
            // SoMemoryDiscEffect passes this to SoShotCounter.Count, so the default 3 fires on
            // every third shooting frame.
            MdEvery = c.Bind(md, "ShotsPerDisc", 3, "Every this many shots hurls a homing disc from your "
                + "Stand.");
            MdDamage = c.Bind(md, "DiscDamage", 22f, "Disc damage, times your gun damage multiplier. "
                + "Blockable.");
            MdSilence = c.Bind(md, "SilenceSeconds", 1.5f, "Silence on a disc hit (no shooting, no blocking).");
            MdHeal = c.Bind(md, "Heal", 25f, "Health you gain when a disc hit lands.");
            MdRange = c.Bind(md, "SeekRange", 20f, "The disc seeks the nearest foe within this range.");
            MdSpeed = c.Bind(md, "Speed", 30f, "Disc flight speed.");
        }
    }
}
