/*
 * Declares one static ConfigEntry field per tunable Stardust ability setting and fills all of them
 * in Bind. Bind registers each setting with the given BepInEx ConfigFile under a section per
 * ability, with a key, a default and the description text users see. Until Bind runs every field
 * is null, so reading Value from one before then throws a NullReferenceException. After Bind, each
 * entry's Value holds the user's saved setting or else the default. Nothing in this class checks
 * or clamps a value.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// A static holder with no instances; calling Bind again with another ConfigFile replaces every
    /// field with entries from that file.
    /// </summary>
    internal static class ScCfg
    {
        /// <summary>
        /// Star Platinum settings; SpHits sits on its own line because one declaration can hold
        /// only one type, and ConfigEntry&lt;int&gt; differs from ConfigEntry&lt;float&gt;.
        /// </summary>
        internal static ConfigEntry<float> SpCooldown, SpSeconds, SpDamage, SpLength, SpWidth, SpFinalKnock,
            SpBulletSpeed, SpMoverFraction, SpSwatRadius;
        internal static ConfigEntry<int> SpHits;

        // Star Finger (its stab carries per-copy scaling)
        internal static ConfigEntry<float> SfCooldown, SfDamage, SfLength, SfWidth, SfKnock,
            SfCooldownPerCopy, SfDamagePerCopy;
        /// <summary>
        /// Copies are counted as whole numbers, so the cap is bound as an int rather than a float.
        /// </summary>
        internal static ConfigEntry<int> SfMaxCopies;

        // Platinum The World
        internal static ConfigEntry<float> PwCooldown, PwStopSeconds, PwRushSeconds, PwDamage, PwFinalKnock,
            PwMoverFraction, PwCloseRange, PwCloseSpeed;
        /// <summary>
        /// The Platinum The World punch count, an int like SpHits.
        /// </summary>
        internal static ConfigEntry<int> PwHits;

        // The World
        internal static ConfigEntry<float> TwCooldown, TwStopSeconds, TwKnifeDamage, TwKnifeSpeed,
            TwKnifeSpread, TwShotDamage, TwMoverFraction, TwStopMoveSpeed;
        internal static ConfigEntry<int> TwKnives;

        // Road Roller
        internal static ConfigEntry<float> RrCooldown, RrDamage, RrRange, RrWidth, RrLaunch,
            RrBlastRadius, RrBlastDamage;

        // Road Roller Da
        internal static ConfigEntry<float> RdDamage, RdHover;
        /// <summary>
        /// The only bool setting here; BepInEx stores it in the file as true or false.
        /// </summary>
        internal static ConfigEntry<bool> RdUnblockable;

        // Magician's Red
        internal static ConfigEntry<float> MrCooldown, MrShotDamage, MrShotSpeed, MrBurnDamage,
            MrBurnSeconds, MrFireRadius, MrFireSeconds, MrFireDamage;

        // Red Bind and its Crossfire Special
        internal static ConfigEntry<float> RbCooldown, RbRange, RbSeconds, RbSecondsPerCopy, RbDamage, RbBurnDamage;
        /// <summary>
        /// Red Bind's copy cap; the Crossfire Special fields after it sit under the same header
        /// comment but bind to their own section.
        /// </summary>
        internal static ConfigEntry<int> RbMaxCopies;
        internal static ConfigEntry<float> CsCooldown, CsAnkhDamage, CsAnkhSpeed, CsBindSeconds;
        internal static ConfigEntry<int> CsAnkhs;

        // Hierophant's Emerald Splash and Emerald Barrier
        internal static ConfigEntry<float> HgCooldown, HgDamage, HgSpeed, HgSpread,
            HgBarrierCooldown, HgBarrierSeconds, HgBarrierRadius, HgTripEvery;
        /// <summary>
        /// Three separate counts (splash shards, shards per trip, trips per barrier), all whole
        /// numbers.
        /// </summary>
        internal static ConfigEntry<int> HgShards, HgTripShards, HgTripsPerBarrier;

        // Silver Chariot
        internal static ConfigEntry<float> ScCooldown, ScDashDistance, ScDashSpeed, ScDamage, ScFinalKnock,
            ScAttackSpeed, ScParryCooldown, ScParrySeconds, ScParryRadius;
        internal static ConfigEntry<int> ScHits;

        // Armor Off
        internal static ConfigEntry<float> AoThreshold, AoSeconds, AoSecondsPerCopy,
            AoMoveSpeed, AoFireRate, AoChariotCooldown;
        /// <summary>
        /// Armor Off's copy cap, read with AoSecondsPerCopy.
        /// </summary>
        internal static ConfigEntry<int> AoMaxCopies;

        // Hermit Purple
        internal static ConfigEntry<float> HpCooldown, HpDamage, HpPull, HpLift, HpReach, HpGrappleSpeed, HpHamonBonus;

        // Emperor
        internal static ConfigEntry<float> EmTurnRate, EmRange, EmCone, EmDamage;
        internal static ConfigEntry<int> EmAmmo;

        // The Fool
        internal static ConfigEntry<float> FoFallSpeed, FoAirAccel, FoWallCooldown, FoWallSeconds, FoWallLength;
        /// <summary>
        /// Extra jumps are whole jumps, hence the int entry.
        /// </summary>
        internal static ConfigEntry<int> FoJumps;

        /// <summary>
        /// For each setting, c.Bind uses the saved value for that section and key if the file has
        /// one and otherwise the default, and returns the entry. Section plus key is the identity,
        /// so repeated keys such as Cooldown, Hits or MoveInEnemyStops stay distinct because their
        /// sections differ. Renaming either string leaves a user's saved value unread and brings
        /// the default back.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // The section string is written out in full on every call, so a typo in one copy would
            // file that setting under a separate section heading.
            SpCooldown = c.Bind("STARDUST CRUSADERS - Star Platinum", "Cooldown", 4f,
                "Seconds between Star Platinum rushes (block to start one).");
            SpHits = c.Bind("STARDUST CRUSADERS - Star Platinum", "Hits", 16,
                "Punches in one rush.");
            SpSeconds = c.Bind("STARDUST CRUSADERS - Star Platinum", "RushSeconds", 1.1f,
                "How long the rush lasts.");
            // Only the base figure is stored; no damage multiplier is applied here.
            SpDamage = c.Bind("STARDUST CRUSADERS - Star Platinum", "DamagePerHit", 4f,
                "Damage per punch, times your gun damage multiplier (vanilla bullet = 55).");
            SpLength = c.Bind("STARDUST CRUSADERS - Star Platinum", "Reach", 3.2f,
                "Length of the rush box in front of you.");
            SpWidth = c.Bind("STARDUST CRUSADERS - Star Platinum", "Width", 2.2f,
                "Width of the rush box.");
            SpFinalKnock = c.Bind("STARDUST CRUSADERS - Star Platinum", "FinalLaunch", 18f,
                "Launch speed of the last punch.");
            // A factor, not a speed: 1.25 means a quarter faster than the bullet would otherwise
            // be.
            SpBulletSpeed = c.Bind("STARDUST CRUSADERS - Star Platinum", "BulletSpeedMultiplier", 1.25f,
                "Permanent bullet speed multiplier (Star Platinum's precision).");
            // Zero passes through unchecked, and the description names it as the off switch.
            SpSwatRadius = c.Bind("STARDUST CRUSADERS - Star Platinum", "BulletSwatRadius", 1.25f,
                "During a rush the fists swat enemy bullets this close to the barrage line (0 = off).");
            // A share between 0 and 1 by its wording: with a 2.5 s enemy stop and the default
            // 0.25, the last 0.625 s would be movable.
            SpMoverFraction = c.Bind("STARDUST CRUSADERS - Star Platinum", "MoveInEnemyStops", 0.25f,
                "Share of an enemy time stop (its last part) you can move in (Jotaro moving in stopped time).");

            SfCooldown = c.Bind("STARDUST CRUSADERS - Star Finger", "Cooldown", 2.5f,
                "At most one Star Finger per this many seconds (the first shot after it recharges).");
            SfDamage = c.Bind("STARDUST CRUSADERS - Star Finger", "Damage", 26f,
                "Stab damage, times your gun damage multiplier.");
            SfLength = c.Bind("STARDUST CRUSADERS - Star Finger", "Reach", 11f,
                "How far the finger extends (stops at walls).");
            SfWidth = c.Bind("STARDUST CRUSADERS - Star Finger", "HitWidth", 0.7f,
                "Hit width of the stab (the drawn core is this wide).");
            SfKnock = c.Bind("STARDUST CRUSADERS - Star Finger", "Knockback", 7f,
                "Push along the stab (added to the target's velocity).");
            // Read with SfDamagePerCopy and SfMaxCopies. With the defaults, 3 copies mean 2 extra,
            // giving 2.5 × 0.85 × 0.85 ≈ 1.81 s of cooldown and 26 × 1.4 = 36.4 damage. The cap of
            // 4 copies limits this to 3 extra, about 1.54 s.
            SfCooldownPerCopy = c.Bind("STARDUST CRUSADERS - Star Finger", "CooldownMultiplierPerExtraCopy", 0.85f,
                "Each extra copy multiplies the cooldown by this.");
            SfDamagePerCopy = c.Bind("STARDUST CRUSADERS - Star Finger", "DamagePerExtraCopy", 0.2f,
                "Each extra copy adds this share of damage (0.2 = +20%).");
            SfMaxCopies = c.Bind("STARDUST CRUSADERS - Star Finger", "MaxCopiesCounted", 4,
                "Copies past this add nothing more.");

            PwCooldown = c.Bind("STARDUST CRUSADERS - Platinum The World", "Cooldown", 6f,
                "Seconds between uses (block to stop time, close in and rush).");
            // The description gives a limit of 3 seconds, but this Bind does not enforce it; a
            // larger number is stored as written.
            PwStopSeconds = c.Bind("STARDUST CRUSADERS - Platinum The World", "StopSeconds", 2.5f,
                "Length of the time stop (max 3; it starts after the ZA WARUDO cinematic).");
            PwHits = c.Bind("STARDUST CRUSADERS - Platinum The World", "Hits", 18,
                "Punches in the rush inside the stop.");
            // With the defaults the rush runs from 0.4 s to 1.4 s, well inside the 2.5 s stop.
            PwRushSeconds = c.Bind("STARDUST CRUSADERS - Platinum The World", "RushSeconds", 1f,
                "How long the rush lasts (it starts 0.4 s into the stop, after the close-in).");
            // Together with CloseInSpeed, the defaults give at most 12 / 36 ≈ 0.33 s of stepping,
            // which fits before the rush's 0.4 s start.
            PwCloseRange = c.Bind("STARDUST CRUSADERS - Platinum The World", "CloseInRange", 12f,
                "In the stop you step up to the nearest foe within this distance before the rush.");
            PwCloseSpeed = c.Bind("STARDUST CRUSADERS - Platinum The World", "CloseInSpeed", 36f,
                "Speed of that step.");
            PwDamage = c.Bind("STARDUST CRUSADERS - Platinum The World", "DamagePerHit", 4.5f,
                "Damage per punch, times your gun damage multiplier.");
            PwFinalKnock = c.Bind("STARDUST CRUSADERS - Platinum The World", "FinalLaunch", 22f,
                "Launch speed of the last punch (lands when time resumes).");
            // The same key as Star Platinum's, kept apart by the section name; its default share
            // is twice as large.
            PwMoverFraction = c.Bind("STARDUST CRUSADERS - Platinum The World", "MoveInEnemyStops", 0.5f,
                "Share of an enemy time stop (its last part) you can move in.");

            TwCooldown = c.Bind("STARDUST CRUSADERS - The World", "Cooldown", 6f,
                "Seconds between time stops (block to stop time).");
            TwStopSeconds = c.Bind("STARDUST CRUSADERS - The World", "TimeStopSeconds", 2.5f,
                "Length of the time stop (max 3; it starts after the ZA WARUDO cinematic).");
            TwKnives = c.Bind("STARDUST CRUSADERS - The World", "Knives", 6,
                "Knives the Stand throws as time stops (they hang until it resumes).");
            TwKnifeDamage = c.Bind("STARDUST CRUSADERS - The World", "KnifeDamage", 9f,
                "Damage per knife, times your gun damage multiplier.");
            TwKnifeSpeed = c.Bind("STARDUST CRUSADERS - The World", "KnifeSpeed", 40f,
                "Knife speed once time resumes.");
            // A total fan angle across all knives, not the gap between two of them.
            TwKnifeSpread = c.Bind("STARDUST CRUSADERS - The World", "KnifeSpreadDegrees", 40f,
                "Total fan angle of the knives.");
            // A factor (1.25 means 25% more), unlike the flat damage figures beside it.
            TwShotDamage = c.Bind("STARDUST CRUSADERS - The World", "ShotDamageMultiplier", 1.25f,
                "Your shots fired while time is stopped become knives with this damage multiplier.");
            TwMoverFraction = c.Bind("STARDUST CRUSADERS - The World", "MoveInEnemyStops", 0.5f,
                "Share of an enemy time stop (its last part) you can move in.");
            TwStopMoveSpeed = c.Bind("STARDUST CRUSADERS - The World", "MoveSpeedInOwnStop", 1.3f,
                "Movement speed multiplier while your own time stop runs.");

            RrCooldown = c.Bind("STARDUST CRUSADERS - Road Roller", "Cooldown", 6f,
                "Seconds between Road Rollers (jump in mid-air with no jumps left).");
            RrDamage = c.Bind("STARDUST CRUSADERS - Road Roller", "Damage", 50f,
                "Crush damage, times your gun damage multiplier.");
            // The fallback target when no enemy lies within this range is the point under the
            // player's aim.
            RrRange = c.Bind("STARDUST CRUSADERS - Road Roller", "TargetRange", 30f,
                "It drops on the nearest enemy within this range (else under your aim).");
            RrWidth = c.Bind("STARDUST CRUSADERS - Road Roller", "Width", 4.2f,
                "Width of the Road Roller (its crush box).");
            RrLaunch = c.Bind("STARDUST CRUSADERS - Road Roller", "Launch", 20f,
                "Launch speed when crushed.");
            RrBlastRadius = c.Bind("STARDUST CRUSADERS - Road Roller", "ImpactRadius", 3.2f,
                "Radius of the shockwave where it lands.");
            // Flat damage before the gun multiplier, applied only to those the crush box missed.
            RrBlastDamage = c.Bind("STARDUST CRUSADERS - Road Roller", "ImpactDamage", 20f,
                "Shockwave damage for anyone the roller itself missed.");

            // This section has no cooldown entry of its own; only damage, hover height and the
            // block rule are bound.
            RdDamage = c.Bind("STARDUST CRUSADERS - Road Roller Da", "Damage", 55f,
                "Crush damage of the merged Road Roller, times your gun damage multiplier.");
            RdHover = c.Bind("STARDUST CRUSADERS - Road Roller Da", "HoverHeight", 3.5f,
                "How high above the foe the roller hangs while time is stopped.");
            RdUnblockable = c.Bind("STARDUST CRUSADERS - Road Roller Da", "Unblockable", true,
                "The merged Road Roller ignores block.");

            MrCooldown = c.Bind("STARDUST CRUSADERS - Magicians Red", "Cooldown", 3.5f,
                "Seconds after a Crossfire Hurricane shot before the next shot is one again.");
            MrShotDamage = c.Bind("STARDUST CRUSADERS - Magicians Red", "ShotDamageMultiplier", 1.5f,
                "Damage multiplier of the flaming ankh shot.");
            MrShotSpeed = c.Bind("STARDUST CRUSADERS - Magicians Red", "ShotSpeedMultiplier", 0.85f,
                "Speed multiplier of the flaming ankh shot.");
            // A total spread over BurnSeconds, not a rate: 30 over 2 s works out to 15 per second.
            MrBurnDamage = c.Bind("STARDUST CRUSADERS - Magicians Red", "BurnDamage", 30f,
                "Total burn damage after an ankh hit, times your gun damage multiplier.");
            MrBurnSeconds = c.Bind("STARDUST CRUSADERS - Magicians Red", "BurnSeconds", 2f,
                "Burn duration.");
            MrFireRadius = c.Bind("STARDUST CRUSADERS - Magicians Red", "FireRadius", 1.8f,
                "Where the ankh lands (a foe, a wall or the floor) flames keep burning in this radius.");
            MrFireSeconds = c.Bind("STARDUST CRUSADERS - Magicians Red", "FireSeconds", 2f,
                "How long those flames burn.");
            // Also a total: 24 over the default 2 s of flames is 12 per second for a foe who stays
            // inside.
            MrFireDamage = c.Bind("STARDUST CRUSADERS - Magicians Red", "FireDamage", 24f,
                "Total damage to a foe standing in the flames the whole time, times your gun damage multiplier.");

            RbCooldown = c.Bind("STARDUST CRUSADERS - Red Bind", "Cooldown", 4f,
                "Seconds between binds (block with a foe in range).");
            RbRange = c.Bind("STARDUST CRUSADERS - Red Bind", "Range", 9f,
                "Reach of the flame ropes (needs a clear line from the Stand).");
            RbSeconds = c.Bind("STARDUST CRUSADERS - Red Bind", "BindSeconds", 1.2f,
                "How long the foe is bound (heavily slowed).");
            // With the defaults, 3 copies add 2 × 0.3 s, giving 1.8 s; because of the cap of 3,
            // that is also the longest bind.
            RbSecondsPerCopy = c.Bind("STARDUST CRUSADERS - Red Bind", "BindSecondsPerExtraCopy", 0.3f,
                "Extra bind time per extra copy.");
            RbMaxCopies = c.Bind("STARDUST CRUSADERS - Red Bind", "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            RbDamage = c.Bind("STARDUST CRUSADERS - Red Bind", "Damage", 10f,
                "Damage when the ropes land, times your gun damage multiplier.");
            RbBurnDamage = c.Bind("STARDUST CRUSADERS - Red Bind", "BurnDamage", 24f,
                "Total burn damage over the bind, times your gun damage multiplier.");

            CsCooldown = c.Bind("STARDUST CRUSADERS - Crossfire Special", "Cooldown", 2.5f,
                "Recharge of the empowered ankh shot while you own the combo.");
            // An int count; the other fields in this section are floats.
            CsAnkhs = c.Bind("STARDUST CRUSADERS - Crossfire Special", "Ankhs", 4,
                "Homing flame ankhs the Stand fires with each empowered shot.");
            CsAnkhDamage = c.Bind("STARDUST CRUSADERS - Crossfire Special", "AnkhDamage", 10f,
                "Damage per homing ankh, times your gun damage multiplier.");
            CsAnkhSpeed = c.Bind("STARDUST CRUSADERS - Crossfire Special", "AnkhSpeed", 24f,
                "Homing ankh speed.");
            CsBindSeconds = c.Bind("STARDUST CRUSADERS - Crossfire Special", "BindSeconds", 0.8f,
                "Bind per ankh hit (the burn comes with it).");

            HgCooldown = c.Bind("STARDUST CRUSADERS - Hierophant Green", "Cooldown", 2.5f,
                "At most one Emerald Splash per this many seconds (the first shot after it recharges).");
            HgShards = c.Bind("STARDUST CRUSADERS - Hierophant Green", "Shards", 8,
                "Emerald shards per splash.");
            HgDamage = c.Bind("STARDUST CRUSADERS - Hierophant Green", "ShardDamage", 7f,
                "Damage per shard, times your gun damage multiplier.");
            HgSpeed = c.Bind("STARDUST CRUSADERS - Hierophant Green", "ShardSpeed", 36f,
                "Shard speed.");
            // The total angle covering all 8 default shards.
            HgSpread = c.Bind("STARDUST CRUSADERS - Hierophant Green", "SpreadDegrees", 26f,
                "Total spread of the splash.");
            HgBarrierCooldown = c.Bind("STARDUST CRUSADERS - Hierophant Green", "BarrierCooldown", 5f,
                "Seconds between barriers (block).");
            HgBarrierSeconds = c.Bind("STARDUST CRUSADERS - Hierophant Green", "BarrierSeconds", 3.5f,
                "How long the barrier of threads stays.");
            HgBarrierRadius = c.Bind("STARDUST CRUSADERS - Hierophant Green", "BarrierRadius", 6f,
                "Radius of the ring of threads around where you blocked.");
            // The three trip settings limit each barrier. With the defaults, at most 3 trips, each
            // firing 4 shards, for 12 shards in all. Trips come at least 0.5 s apart, which fits
            // inside the 3.5 s barrier.
            HgTripShards = c.Bind("STARDUST CRUSADERS - Hierophant Green", "TripShards", 4,
                "Shards fired at a foe who touches a thread.");
            HgTripEvery = c.Bind("STARDUST CRUSADERS - Hierophant Green", "TripEvery", 0.5f,
                "At most one triggered splash per this many seconds.");
            HgTripsPerBarrier = c.Bind("STARDUST CRUSADERS - Hierophant Green", "TripsPerBarrier", 3,
                "Triggered splashes per barrier.");

            ScCooldown = c.Bind("STARDUST CRUSADERS - Silver Chariot", "Cooldown", 3.5f,
                "Seconds between lunges (jump in mid-air with no jumps left).");
            ScDashDistance = c.Bind("STARDUST CRUSADERS - Silver Chariot", "LungeDistance", 7f,
                "Lunge distance.");
            ScDashSpeed = c.Bind("STARDUST CRUSADERS - Silver Chariot", "LungeSpeed", 40f,
                "Lunge speed.");
            ScHits = c.Bind("STARDUST CRUSADERS - Silver Chariot", "Thrusts", 10,
                "Rapier thrusts during the lunge.");
            ScDamage = c.Bind("STARDUST CRUSADERS - Silver Chariot", "DamagePerThrust", 4f,
                "Damage per thrust, times your gun damage multiplier.");
            ScFinalKnock = c.Bind("STARDUST CRUSADERS - Silver Chariot", "FinalLaunch", 15f,
                "Launch speed of the last thrust.");
            // A lower value is faster: 1 / 0.8 = 1.25, which is where the description's +25% comes
            // from.
            ScAttackSpeed = c.Bind("STARDUST CRUSADERS - Silver Chariot", "AttackSpeedStat", 0.8f,
                "Gun attack speed stat (lower = faster; 0.8 = +25% fire rate).");
            ScParryCooldown = c.Bind("STARDUST CRUSADERS - Silver Chariot", "ParryCooldown", 4f,
                "Seconds between rapier parries (block).");
            ScParrySeconds = c.Bind("STARDUST CRUSADERS - Silver Chariot", "ParrySeconds", 1.5f,
                "How long the rapier cuts enemy bullets around you.");
            ScParryRadius = c.Bind("STARDUST CRUSADERS - Silver Chariot", "ParryRadius", 2.2f,
                "Bullets that come this close are cut apart.");

            // A share of health from 0 to 1, not an absolute health amount.
            AoThreshold = c.Bind("STARDUST CRUSADERS - Armor Off", "HealthThreshold", 0.5f,
                "Sheds the armor once per point when health drops below this share.");
            AoSeconds = c.Bind("STARDUST CRUSADERS - Armor Off", "Seconds", 4f,
                "Buff duration.");
            // With the defaults, 3 copies give 4 + 2 × 1 = 6 s, and more copies add nothing past
            // the cap of 3.
            AoSecondsPerCopy = c.Bind("STARDUST CRUSADERS - Armor Off", "SecondsPerExtraCopy", 1f,
                "Extra duration per extra copy.");
            AoMaxCopies = c.Bind("STARDUST CRUSADERS - Armor Off", "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            AoMoveSpeed = c.Bind("STARDUST CRUSADERS - Armor Off", "MoveSpeedMultiplier", 1.35f,
                "Movement speed multiplier while unarmored.");
            // The gun cooldown is divided by this, so 0.3 s becomes 0.2 s at the default 1.5.
            AoFireRate = c.Bind("STARDUST CRUSADERS - Armor Off", "FireRateMultiplier", 1.5f,
                "Fire rate multiplier while unarmored (gun cooldown divided by this).");
            // A multiplier on ScCooldown: 3.5 s becomes 1.75 s at the default.
            AoChariotCooldown = c.Bind("STARDUST CRUSADERS - Armor Off", "LungeCooldownMultiplier", 0.5f,
                "Silver Chariot lunge cooldown multiplier while unarmored.");

            HpCooldown = c.Bind("STARDUST CRUSADERS - Hermit Purple", "Cooldown", 3f,
                "Seconds between vine casts (block). A miss only costs a moment.");
            HpReach = c.Bind("STARDUST CRUSADERS - Hermit Purple", "Reach", 13f,
                "How far the vines reach along your aim.");
            HpDamage = c.Bind("STARDUST CRUSADERS - Hermit Purple", "Damage", 10f,
                "Vine damage on a foe, times your gun damage multiplier.");
            HpPull = c.Bind("STARDUST CRUSADERS - Hermit Purple", "PullSpeed", 18f,
                "Speed a caught foe is yanked toward you.");
            HpLift = c.Bind("STARDUST CRUSADERS - Hermit Purple", "Lift", 5f,
                "Upward part of the yank.");
            HpGrappleSpeed = c.Bind("STARDUST CRUSADERS - Hermit Purple", "GrappleSpeed", 30f,
                "Speed the vines pull you to the wall or ceiling they caught.");
            // A share added on top of the damage: 10 base damage becomes 15 at the default 0.5.
            HpHamonBonus = c.Bind("STARDUST CRUSADERS - Hermit Purple", "HamonBonus", 0.5f,
                "With Hamon Breathing the vines conduct the Ripple: this much extra vine damage (0.5 = +50%).");

            EmTurnRate = c.Bind("STARDUST CRUSADERS - Emperor", "TurnDegreesPerSecond", 240f,
                "How hard your bullets bend toward a foe.");
            EmRange = c.Bind("STARDUST CRUSADERS - Emperor", "Range", 30f,
                "Bullets seek foes within this distance.");
            EmCone = c.Bind("STARDUST CRUSADERS - Emperor", "ConeDegrees", 100f,
                "Bullets only seek foes within this angle of their heading.");
            // A stat multiplier where 1 leaves damage unchanged, unlike the flat damage entries
            // elsewhere.
            EmDamage = c.Bind("STARDUST CRUSADERS - Emperor", "GunDamage", 1f,
                "Gun damage stat (1 = unchanged; the gun replacer slot is the price of homing rounds).");
            EmAmmo = c.Bind("STARDUST CRUSADERS - Emperor", "ExtraAmmo", 3,
                "Extra rounds: a default gun's 3 become the revolver's 6-round cylinder.");

            FoFallSpeed = c.Bind("STARDUST CRUSADERS - The Fool", "GlideFallSpeed", 3f,
                "Maximum fall speed while gliding (hold jump in mid-air).");
            // The range of 0 to 0.3 in the description is not enforced here.
            FoAirAccel = c.Bind("STARDUST CRUSADERS - The Fool", "GlideSteer", 0.06f,
                "How strongly your movement input steers the glide (0..0.3 per physics tick).");
            FoJumps = c.Bind("STARDUST CRUSADERS - The Fool", "ExtraJumps", 1,
                "Extra jumps.");
            FoWallCooldown = c.Bind("STARDUST CRUSADERS - The Fool", "SandWallCooldown", 4.5f,
                "Seconds between sand walls (block).");
            FoWallSeconds = c.Bind("STARDUST CRUSADERS - The Fool", "SandWallSeconds", 2.5f,
                "How long the sand wall stands and eats enemy bullets.");
            FoWallLength = c.Bind("STARDUST CRUSADERS - The Fool", "SandWallLength", 3.4f,
                "Length of the wall (raised across your aim, in front of you).");
        }
    }
}
