/*
 * Declares the tunable numbers for the BIZARRE ADVENTURE abilities as BepInEx config entries, plus
 * a small logger that reports each message key only once. BzCfg.Bind fills every static entry from
 * one ConfigFile, so it has to run before any ability reads a field. Until then each field is
 * null, and reading its Value throws. Entries are grouped into sections named by a shared prefix
 * plus an ability name. Each key takes its saved value from the file, or falls back to the default
 * given here. BzLog keeps two key sets, so a repeated info line or warning reaches Plugin.Log only
 * the first time.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace StandverseCards.Sections.Bizarre {
    /// <summary>
    /// Static handles shared by every caller; Bind assigns all of them, and calling it again
    /// replaces the handles that other code reads.
    /// </summary>
    internal static class BzCfg {
        /// <summary>
        /// Prefix of every section name, so Cream's entries live under "BIZARRE ADVENTURE - Cream";
        /// changing it renames every section, and values users saved under the old names are no
        /// longer read.
        /// </summary>
        internal const string S = "BIZARRE ADVENTURE - ";

        /// <summary>
        /// Cream section; several keys differ from the field names: CrSeconds is RollSeconds,
        /// CrSpeed is RollSpeed, CrReach is TouchRadius and CrEraseRadius is BulletEraseRadius.
        /// </summary>
        internal static ConfigEntry<float> CrCooldown, CrSeconds, CrSpeed, CrDamage, CrReach, CrTunnelRadius, CrEraseRadius;
        /// <summary>
        /// Bool entry keyed EraseWalls, default true.
        /// </summary>
        internal static ConfigEntry<bool> CrCarve;

        /// <summary>
        /// Kraft Work section; KwMinSpeed is keyed ReleaseMinSpeed and KwRange is TargetRange, and
        /// both release entries end in Multiplier in their keys.
        /// </summary>
        internal static ConfigEntry<float> KwCooldown, KwFixSeconds, KwHangAfter, KwReleaseDamage, KwReleaseSpeed, KwMinSpeed, KwRange;

        /// <summary>
        /// Fixed Footing section; FfSecondsPerCopy is keyed SecondsPerExtraCopy.
        /// </summary>
        internal static ConfigEntry<float> FfCooldown, FfSeconds, FfSecondsPerCopy;
        /// <summary>
        /// Int entry, because Bind takes its type from the default, and 3 is an int literal; the
        /// config file therefore holds a whole number here.
        /// </summary>
        internal static ConfigEntry<int> FfMaxCopies;
        /// <summary>
        /// Declared beside Fixed Footing but bound under its own section, Fixed Bullet Hail;
        /// FhRingRadius is keyed HangDistance.
        /// </summary>
        internal static ConfigEntry<float> FhReleaseDamage, FhRingRadius;

        /// <summary>
        /// Dragons Dream section; DdCone is in degrees (key ConeDegrees, default 30), and the three
        /// multipliers carry Multiplier in their keys.
        /// </summary>
        internal static ConfigEntry<float> DdShiftSeconds, DdCone, DdLuckyDamage, DdLuckySpeed, DdUnluckyDamage;

        /// <summary>
        /// Bastet section; BaSeconds is keyed MagnetizeSeconds, BaTurnPerStack is
        /// TurnDegreesPerStack and holds degrees, and BaPull is MaxStackPull.
        /// </summary>
        internal static ConfigEntry<float> BaSeconds, BaTurnPerStack, BaRange, BaPull;
        /// <summary>
        /// Int stack cap, default 3.
        /// </summary>
        internal static ConfigEntry<int> BaMaxStacks;

        /// <summary>
        /// Ebony Devil section; EdPerGrudge is a fraction keyed DamagePerGrudge, EdMinDamage is
        /// MinDamageTaken and EdSize is SizePerGrudge.
        /// </summary>
        internal static ConfigEntry<float> EdPerGrudge, EdMinDamage, EdSize;
        /// <summary>
        /// Int grudge cap, default 5.
        /// </summary>
        internal static ConfigEntry<int> EdMaxGrudge;

        /// <summary>
        /// Metallica section; MeBleed is keyed BleedDamage.
        /// </summary>
        internal static ConfigEntry<float> MeBleed, MeBleedSeconds, MeSlow;

        /// <summary>
        /// Iron Camouflage section; IcAmbushDamage is keyed AmbushDamageMultiplier and
        /// IcAmbushPerCopy is AmbushDamagePerExtraCopy.
        /// </summary>
        internal static ConfigEntry<float> IcStillSeconds, IcStillSpeed, IcBreakSpeed, IcAmbushDamage, IcAmbushPerCopy, IcRecharge;
        /// <summary>
        /// Int entry keyed MaxCopiesCounted; FfMaxCopies and GwMaxCopies use the same key name, and
        /// only their sections tell them apart.
        /// </summary>
        internal static ConfigEntry<int> IcMaxCopies;
        /// <summary>
        /// Bound under its own Razor Ambush section; RaStillSeconds and RaBreakSpeed reuse the key
        /// names StillSeconds and BreakSpeed from Iron Camouflage, and RaBleedMultiplier is keyed
        /// AmbushBleedMultiplier.
        /// </summary>
        internal static ConfigEntry<float> RaStillSeconds, RaBreakSpeed, RaRazorDamage, RaRazorSpeed, RaBleedMultiplier;
        /// <summary>
        /// Int blade count, default 6.
        /// </summary>
        internal static ConfigEntry<int> RaRazors;

        /// <summary>
        /// Jumpin Jack Flash section; JjBulletGravity defaults to 0 and JjSeconds is keyed
        /// ZeroGSeconds.
        /// </summary>
        internal static ConfigEntry<float> JjBulletGravity, JjBulletSpeed, JjSeconds, JjCooldown, JjLift;

        /// <summary>
        /// Kiss section, with keys SnapDelay, SnapDamageShare (a fraction, default 0.6), SnapJolt
        /// and MaxSnapDamage.
        /// </summary>
        internal static ConfigEntry<float> KiDelay, KiShare, KiJolt, KiMaxSnap;

        /// <summary>
        /// Tubular Bells section; TbSpeed and TbDamage end in Multiplier in their keys, and
        /// TbTurnRate is TurnDegreesPerSecond.
        /// </summary>
        internal static ConfigEntry<float> TbSpeed, TbDamage, TbPopSeconds, TbNeedleDamage, TbNeedleSpeed, TbTurnRate;
        /// <summary>
        /// Int entries: TbEvery is keyed EveryNthShot (default 3) and TbNeedles is keyed Needles
        /// (default 6).
        /// </summary>
        internal static ConfigEntry<int> TbEvery, TbNeedles;

        /// <summary>
        /// Geb section; GeRange is keyed HearingRange, and GeWidth holds a half-width.
        /// </summary>
        internal static ConfigEntry<float> GeCooldown, GeRange, GeDelay, GeDamage, GeLaunch, GeWidth;

        /// <summary>
        /// White Album section; WaSlow is keyed ChillSlow.
        /// </summary>
        internal static ConfigEntry<float> WaMoveSpeed, WaSlow, WaWindow, WaFreezeSeconds, WaFreezeCooldown;
        /// <summary>
        /// Int ChillsToFreeze, default 3; Absolute Zero binds its own ChillsToFreeze (AzChills,
        /// default 2) under a different section.
        /// </summary>
        internal static ConfigEntry<int> WaChills;
        /// <summary>
        /// Gently Weeps section, bound as a separate section from White Album.
        /// </summary>
        internal static ConfigEntry<float> GwCooldown, GwRadius, GwRadiusPerCopy, GwShardDamage, GwShardSpeed;
        internal static ConfigEntry<int> GwMaxCopies, GwMaxShards;
        /// <summary>
        /// Absolute Zero section, also separate from White Album.
        /// </summary>
        internal static ConfigEntry<float> AzCooldown, AzRadius, AzFreezeSeconds;
        internal static ConfigEntry<int> AzChills, AzMaxShards;

        /// <summary>
        /// Paisley Park section; PpGuidedDamage is keyed GuidedDamageMultiplier.
        /// </summary>
        internal static ConfigEntry<float> PpGuidedDamage, PpRange;
        /// <summary>
        /// Int Bounces, default 1.
        /// </summary>
        internal static ConfigEntry<int> PpBounces;
        /// <summary>
        /// Bool NeedClearPath, default true.
        /// </summary>
        internal static ConfigEntry<bool> PpNeedPath;

        /// <summary>
        /// Notorious BIG section; NbThreshold is keyed HealthThreshold and holds a fraction (0.35).
        /// NbSpeedPerMeal is SpeedPerBulletEaten, NbGrowPerMeal is GrowPerBulletEaten and NbSeek is
        /// SeekRange. The starting radius default of 0.9 sits below the MaxRadius default of 2.2.
        /// </summary>
        internal static ConfigEntry<float> NbThreshold, NbSeconds, NbSpeed, NbSpeedPerMeal, NbBite, NbBiteEvery,
            NbRadius, NbGrowPerMeal, NbMaxRadius, NbSeek;

        /// <summary>
        /// ConfigFile.Bind infers each entry's type from its default (5f gives float, 3 gives int,
        /// true gives bool). It returns an entry whose Value is the saved setting when the file has
        /// one under that section and key, and the default otherwise. The section and key strings
        /// below are the names users see in the config file.
        /// </summary>
        internal static void Bind(ConfigFile c) {
            // Cream
            CrCooldown = c.Bind(S + "Cream", "Cooldown", 5f, "Seconds between void rolls (block to roll).");
            CrSeconds = c.Bind(S + "Cream", "RollSeconds", 0.5f, "How long you roll inside the void sphere.");
            CrSpeed = c.Bind(S + "Cream", "RollSpeed", 32f, "Roll speed (units per second).");
            CrDamage = c.Bind(S + "Cream", "Damage", 40f, "Unblockable damage to each foe the void sphere touches, times your gun damage multiplier.");
            CrReach = c.Bind(S + "Cream", "TouchRadius", 1.1f, "How far past your body the sphere erases foes and bullets.");
            CrCarve = c.Bind(S + "Cream", "EraseWalls", true, "The roll erases the map along its path (every client carves the same tunnel).");
            CrTunnelRadius = c.Bind(S + "Cream", "TunnelRadius", 1.15f, "Radius of the tunnel the roll erases.");
            CrEraseRadius = c.Bind(S + "Cream", "BulletEraseRadius", 1.6f, "Enemy bullets this close to the sphere are erased.");

            // Kraft Work
            KwCooldown = c.Bind(S + "Kraft Work", "Cooldown", 4f, "Seconds after a release before Kraft Work can fix shots again.");
            KwFixSeconds = c.Bind(S + "Kraft Work", "FixSeconds", 2.5f, "Longest your shots stay fixed (block again to release sooner).");
            KwHangAfter = c.Bind(S + "Kraft Work", "HangAfter", 0.12f, "Shots fired while fixing fly this long, then fix in place.");
            KwReleaseDamage = c.Bind(S + "Kraft Work", "ReleaseDamageMultiplier", 1.4f, "Damage multiplier of released shots.");
            KwReleaseSpeed = c.Bind(S + "Kraft Work", "ReleaseSpeedMultiplier", 1.2f, "Released shots fly this much faster than they were going.");
            KwMinSpeed = c.Bind(S + "Kraft Work", "ReleaseMinSpeed", 40f, "Released shots fly at least this fast.");
            KwRange = c.Bind(S + "Kraft Work", "TargetRange", 45f, "Released shots fly at the nearest foe within this range (else on along your aim).");

            // Fixed Footing
            FfCooldown = c.Bind(S + "Fixed Footing", "Cooldown", 3f, "Seconds between fixes (jump in mid-air with no jumps left).");
            FfSeconds = c.Bind(S + "Fixed Footing", "Seconds", 1.5f, "How long you stay fixed in the air (jump again to drop).");
            FfSecondsPerCopy = c.Bind(S + "Fixed Footing", "SecondsPerExtraCopy", 0.5f, "Extra hang time per extra copy.");
            FfMaxCopies = c.Bind(S + "Fixed Footing", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            FhReleaseDamage = c.Bind(S + "Fixed Bullet Hail", "ReleaseDamageMultiplier", 1.6f, "Damage multiplier of the shots released when your mid-air fix ends.");
            FhRingRadius = c.Bind(S + "Fixed Bullet Hail", "HangDistance", 1.2f, "Shots fired while you hang fix this far out from you.");

            // Dragons Dream
            DdShiftSeconds = c.Bind(S + "Dragons Dream", "ShiftSeconds", 3f, "The lucky direction moves to another compass point this often.");
            DdCone = c.Bind(S + "Dragons Dream", "ConeDegrees", 30f, "Shots within this many degrees of the lucky direction are lucky.");
            DdLuckyDamage = c.Bind(S + "Dragons Dream", "LuckyDamageMultiplier", 1.7f, "Damage multiplier of a lucky shot.");
            DdLuckySpeed = c.Bind(S + "Dragons Dream", "LuckySpeedMultiplier", 1.3f, "Speed multiplier of a lucky shot.");
            DdUnluckyDamage = c.Bind(S + "Dragons Dream", "UnluckyDamageMultiplier", 0.75f, "Damage multiplier of a shot within the cone opposite the lucky one.");

            // Bastet
            BaSeconds = c.Bind(S + "Bastet", "MagnetizeSeconds", 3f, "How long a bullet hit keeps a foe magnetized (each hit refreshes it).");
            BaMaxStacks = c.Bind(S + "Bastet", "MaxStacks", 3, "Magnetism stacks (one per hit).");
            BaTurnPerStack = c.Bind(S + "Bastet", "TurnDegreesPerStack", 110f, "How hard your bullets bend toward a magnetized foe, per stack.");
            BaRange = c.Bind(S + "Bastet", "Range", 26f, "Bullets are drawn to magnetized foes within this distance.");
            BaPull = c.Bind(S + "Bastet", "MaxStackPull", 7f, "Hitting a foe at full magnetism yanks them toward you this hard.");

            // Ebony Devil
            EdPerGrudge = c.Bind(S + "Ebony Devil", "DamagePerGrudge", 0.3f, "Each grudge adds this share of damage to your next shot (0.3 = +30%).");
            EdMaxGrudge = c.Bind(S + "Ebony Devil", "MaxGrudge", 5, "Grudge cap.");
            EdMinDamage = c.Bind(S + "Ebony Devil", "MinDamageTaken", 4f, "Hits smaller than this don't count as a grudge.");
            EdSize = c.Bind(S + "Ebony Devil", "SizePerGrudge", 0.12f, "The spending shot grows this much per grudge.");

            // Metallica
            MeBleed = c.Bind(S + "Metallica", "BleedDamage", 18f, "Bleed damage over the bleed time after a bullet hit, times your gun damage multiplier.");
            MeBleedSeconds = c.Bind(S + "Metallica", "BleedSeconds", 2f, "Bleed duration (a new hit refreshes it).");
            MeSlow = c.Bind(S + "Metallica", "Slow", 0.3f, "Vanilla movement slow added by each hit (iron drained from the blood).");

            // Iron Camouflage + Razor Ambush
            IcStillSeconds = c.Bind(S + "Iron Camouflage", "StillSeconds", 0.6f, "Stand (nearly) still this long to vanish into the iron camouflage.");
            IcStillSpeed = c.Bind(S + "Iron Camouflage", "StillSpeed", 1.5f, "Moving slower than this counts as standing still.");
            IcBreakSpeed = c.Bind(S + "Iron Camouflage", "BreakSpeed", 5f, "Moving faster than this breaks the camouflage (so does shooting or getting hit).");
            IcAmbushDamage = c.Bind(S + "Iron Camouflage", "AmbushDamageMultiplier", 1.6f, "Damage multiplier of the first shot out of camouflage.");
            IcAmbushPerCopy = c.Bind(S + "Iron Camouflage", "AmbushDamagePerExtraCopy", 0.2f, "Extra ambush damage per extra copy.");
            IcMaxCopies = c.Bind(S + "Iron Camouflage", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            IcRecharge = c.Bind(S + "Iron Camouflage", "Recharge", 2f, "After the camouflage breaks, it can't form again for this many seconds.");
            RaStillSeconds = c.Bind(S + "Razor Ambush", "StillSeconds", 0.35f, "With the combo the camouflage forms this fast.");
            RaBreakSpeed = c.Bind(S + "Razor Ambush", "BreakSpeed", 9f, "With the combo you stay hidden while moving slower than this.");
            RaRazors = c.Bind(S + "Razor Ambush", "Razors", 6, "Razor blades that burst out of a foe hit by the ambush shot.");
            RaRazorDamage = c.Bind(S + "Razor Ambush", "RazorDamage", 8f, "Damage per razor blade.");
            RaRazorSpeed = c.Bind(S + "Razor Ambush", "RazorSpeed", 26f, "Razor blade speed.");
            RaBleedMultiplier = c.Bind(S + "Razor Ambush", "AmbushBleedMultiplier", 2.5f, "The ambush hit's Metallica bleed is this much stronger.");

            // Jumpin Jack Flash
            JjBulletGravity = c.Bind(S + "Jumpin Jack Flash", "BulletGravity", 0f, "Gun bullet gravity multiplier (0 = shots fly straight in zero gravity).");
            JjBulletSpeed = c.Bind(S + "Jumpin Jack Flash", "BulletSpeed", 1.25f, "Gun projectile speed multiplier.");
            JjSeconds = c.Bind(S + "Jumpin Jack Flash", "ZeroGSeconds", 1.2f, "A bullet hit throws the foe into zero gravity for this long.");
            JjCooldown = c.Bind(S + "Jumpin Jack Flash", "Cooldown", 2.5f, "The same foe can't be thrown into zero gravity again for this long.");
            JjLift = c.Bind(S + "Jumpin Jack Flash", "Lift", 4f, "Upward drift speed while weightless.");

            // Kiss
            KiDelay = c.Bind(S + "Kiss", "SnapDelay", 1f, "Seconds until a sticker peels and the copy snaps back into the foe.");
            KiShare = c.Bind(S + "Kiss", "SnapDamageShare", 0.6f, "The snap repeats this share of the hit's damage (unblockable).");
            KiJolt = c.Bind(S + "Kiss", "SnapJolt", 6f, "Jolt speed of the snap.");
            KiMaxSnap = c.Bind(S + "Kiss", "MaxSnapDamage", 70f, "Cap on one snap's damage (before nothing else; raw damage).");

            // Tubular Bells
            TbEvery = c.Bind(S + "Tubular Bells", "EveryNthShot", 3, "Every Nth shot is a metal balloon.");
            TbSpeed = c.Bind(S + "Tubular Bells", "BalloonSpeedMultiplier", 0.4f, "Balloon speed multiplier (it floats).");
            TbDamage = c.Bind(S + "Tubular Bells", "BalloonDamageMultiplier", 1.2f, "Balloon hit damage multiplier.");
            TbPopSeconds = c.Bind(S + "Tubular Bells", "PopSeconds", 1.6f, "A balloon that hits nothing pops after this long.");
            TbTurnRate = c.Bind(S + "Tubular Bells", "TurnDegreesPerSecond", 220f, "How hard a balloon drifts toward the nearest foe.");
            TbNeedles = c.Bind(S + "Tubular Bells", "Needles", 6, "Metal needles a popping balloon releases.");
            TbNeedleDamage = c.Bind(S + "Tubular Bells", "NeedleDamage", 8f, "Damage per needle.");
            TbNeedleSpeed = c.Bind(S + "Tubular Bells", "NeedleSpeed", 30f, "Needle speed.");

            // Geb
            GeCooldown = c.Bind(S + "Geb", "Cooldown", 2.5f, "Seconds between water claws.");
            GeRange = c.Bind(S + "Geb", "HearingRange", 22f, "Geb hears foes who fire within this distance of you.");
            GeDelay = c.Bind(S + "Geb", "Delay", 0.3f, "The ground ripples this long before the claw strikes (dodge it).");
            GeDamage = c.Bind(S + "Geb", "Damage", 24f, "Claw damage, times your gun damage multiplier (blockable).");
            GeLaunch = c.Bind(S + "Geb", "Launch", 15f, "Upward launch of the claw.");
            GeWidth = c.Bind(S + "Geb", "Width", 1.6f, "Half-width of the claw's strike column.");

            // White Album + Gently Weeps + Absolute Zero
            WaMoveSpeed = c.Bind(S + "White Album", "MoveSpeed", 1.2f, "Movement speed multiplier (you skate).");
            WaSlow = c.Bind(S + "White Album", "ChillSlow", 0.4f, "Vanilla movement slow added by each chilling hit.");
            WaChills = c.Bind(S + "White Album", "ChillsToFreeze", 3, "Chilling hits within the window that freeze a foe solid.");
            WaWindow = c.Bind(S + "White Album", "ChillWindow", 3f, "Seconds the chill hits count for.");
            WaFreezeSeconds = c.Bind(S + "White Album", "FreezeSeconds", 0.7f, "How long a frozen foe can't move or act.");
            WaFreezeCooldown = c.Bind(S + "White Album", "FreezeCooldown", 2.5f, "The same foe can't be frozen again for this long after thawing.");
            GwCooldown = c.Bind(S + "Gently Weeps", "Cooldown", 4f, "Seconds between air freezes (block).");
            GwRadius = c.Bind(S + "Gently Weeps", "Radius", 6f, "Enemy bullets within this distance of you freeze and shatter.");
            GwRadiusPerCopy = c.Bind(S + "Gently Weeps", "RadiusPerExtraCopy", 1f, "Extra radius per extra copy.");
            GwMaxCopies = c.Bind(S + "Gently Weeps", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            GwMaxShards = c.Bind(S + "Gently Weeps", "MaxShards", 6, "At most this many ice shards fly back (one per shattered bullet).");
            GwShardDamage = c.Bind(S + "Gently Weeps", "ShardDamage", 10f, "Damage per ice shard (each one chills).");
            GwShardSpeed = c.Bind(S + "Gently Weeps", "ShardSpeed", 34f, "Ice shard speed.");
            AzCooldown = c.Bind(S + "Absolute Zero", "Cooldown", 5f, "Seconds between freezing waves (block).");
            AzRadius = c.Bind(S + "Absolute Zero", "Radius", 8f, "Radius of the freezing wave.");
            AzFreezeSeconds = c.Bind(S + "Absolute Zero", "FreezeSeconds", 0.8f, "Foes caught in the wave freeze solid this long.");
            AzChills = c.Bind(S + "Absolute Zero", "ChillsToFreeze", 2, "With the combo, this many chilling hits freeze a foe.");
            AzMaxShards = c.Bind(S + "Absolute Zero", "MaxShards", 8, "At most this many ice shards fly back.");

            // Paisley Park
            PpBounces = c.Bind(S + "Paisley Park", "Bounces", 1, "Extra bullet bounces (gun stat).");
            PpGuidedDamage = c.Bind(S + "Paisley Park", "GuidedDamageMultiplier", 1.15f, "A bounced shot that finds a foe deals this much more.");
            PpRange = c.Bind(S + "Paisley Park", "Range", 40f, "Bounced shots look for foes within this distance.");
            PpNeedPath = c.Bind(S + "Paisley Park", "NeedClearPath", true, "Only turn toward a foe with no wall in between.");

            // Notorious BIG
            NbThreshold = c.Bind(S + "Notorious BIG", "HealthThreshold", 0.35f, "Once a point, dropping below this share of health awakens the blob.");
            NbSeconds = c.Bind(S + "Notorious BIG", "Seconds", 4f, "How long the blob hunts.");
            NbSpeed = c.Bind(S + "Notorious BIG", "Speed", 13f, "Blob speed.");
            NbSpeedPerMeal = c.Bind(S + "Notorious BIG", "SpeedPerBulletEaten", 1.5f, "Every bullet it eats makes it this much faster.");
            NbBite = c.Bind(S + "Notorious BIG", "BiteDamage", 9f, "Damage per bite, times your gun damage multiplier (blockable).");
            NbBiteEvery = c.Bind(S + "Notorious BIG", "BiteEvery", 0.35f, "Seconds between bites on the same foe.");
            NbRadius = c.Bind(S + "Notorious BIG", "Radius", 0.9f, "Starting blob radius.");
            NbGrowPerMeal = c.Bind(S + "Notorious BIG", "GrowPerBulletEaten", 0.12f, "Radius gained per bullet eaten.");
            NbMaxRadius = c.Bind(S + "Notorious BIG", "MaxRadius", 2.2f, "Largest blob radius.");
            NbSeek = c.Bind(S + "Notorious BIG", "SeekRange", 16f, "It chases the fastest thing within this distance of itself.");
        }
    }

    /// <summary>
    /// Limits log output by key. The sets are static and never cleared, so each key logs at most
    /// once per method for the life of the process.
    /// </summary>
    internal static class BzLog {
        /// <summary>
        /// Keys already passed to Once; HashSet.Add returns false for a repeat, so the message is
        /// dropped.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        /// <summary>
        /// Kept apart from Seen, so one key can still yield one info line and one warning.
        /// </summary>
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message) {
            // The key is recorded even when Plugin.Log is null, so a message sent before the
            // logger exists is lost and not retried.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[BIZARRE ADVENTURE] " + message);
        }

        internal static void Warn(string key, string message) {
            // The appended notice tells the reader that later messages with this key are
            // suppressed.
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[BIZARRE ADVENTURE] " + message + " (further errors of this kind hidden)");
        }
    }
}
