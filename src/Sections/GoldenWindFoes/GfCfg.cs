using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Cards;
using BepInEx.Configuration;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // Logs each kind of message only the first time its key is seen.
    internal static class GfLog
    {
        /// <summary>
        /// Never cleared, so each key is reported at most once for the life of the process, not
        /// once per round or per match.
        /// </summary>
        static readonly HashSet<string> Seen = new HashSet<string>();
        /// <summary>
        /// Kept apart from Seen, so the same key can still produce one info line and one warning.
        /// </summary>
        static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // The key is recorded even when Plugin.Log is null, so a message skipped before the
            // logger exists is never shown later.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[GOLDEN WIND] " + message);
        }

        // Warns once per key, noting that later ones are hidden.
        internal static void Warn(string key, string message)
        {
            // The suffix is added only to the first warning, the one that actually gets printed.
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[GOLDEN WIND] " + message + " (further errors of this kind hidden)");
        }
    }

    internal static class GfCfg
    {
        /// <summary>
        /// Prefix for every config section name below. The config file keys entries by section and
        /// key text, so changing this prefix or any section or key string leaves saved player
        /// values behind under the old name, and the defaults come back.
        /// </summary>
        internal const string S = "GOLDEN WIND - ";
        // Kraft Work
        internal static ConfigEntry<float> KwCooldown;
        internal static ConfigEntry<float> KwFixSeconds;
        internal static ConfigEntry<float> KwHangAfter;
        internal static ConfigEntry<float> KwReleaseDamage;
        internal static ConfigEntry<float> KwReleaseSpeed;
        internal static ConfigEntry<float> KwMinSpeed;
        internal static ConfigEntry<float> KwRange;
        internal static ConfigEntry<float> KwCatchRadius;    // enemy shots this close early in a fix are caught
        internal static ConfigEntry<float> KwCatchDamage;    // caught shots' damage multiplier
        internal static ConfigEntry<float> KwCatchSeconds;   // catching works this long after the fix starts
        internal static ConfigEntry<int> KwMaxCaught;        // caught shots per fix
        // Fixed Footing (mid-air fix)
        internal static ConfigEntry<float> FfCooldown;
        internal static ConfigEntry<float> FfSeconds;
        internal static ConfigEntry<float> FfSecondsPerCopy;
        internal static ConfigEntry<int> FfMaxCopies;
        // Fixed Bullet Hail (release of the mid-air fix)
        internal static ConfigEntry<float> FhReleaseDamage;
        internal static ConfigEntry<float> FhRingRadius;
        // Metallica
        internal static ConfigEntry<float> MeBleed;          // bleed damage over the bleed time, times gun damage
        internal static ConfigEntry<float> MeBleedSeconds;   // how long the bleed lasts
        internal static ConfigEntry<float> MeSlow;           // vanilla movement slow per hit
        internal static ConfigEntry<float> MeBurstCooldown;  // seconds between iron bursts
        internal static ConfigEntry<float> MeBurstDamage;    // burst damage, times gun damage
        internal static ConfigEntry<float> MeBurstRange;     // foes beyond this are out of reach
        internal static ConfigEntry<float> MeIronWindow;     // a foe holds your iron this long after a hit
        internal static ConfigEntry<float> MeBurstSlow;      // vanilla movement slow of the burst
        // Iron Camouflage
        internal static ConfigEntry<float> IcStillSeconds;   // standing still this long activates
        internal static ConfigEntry<float> IcStillSpeed;     // still = slower than this speed
        internal static ConfigEntry<float> IcBreakSpeed;     // faster than this breaks the camouflage
        internal static ConfigEntry<float> IcAmbushDamage;   // damage multiplier of the first shot
        internal static ConfigEntry<float> IcAmbushPerCopy;  // extra ambush damage per extra copy
        internal static ConfigEntry<int> IcMaxCopies;        // copies counted
        internal static ConfigEntry<float> IcRecharge;       // seconds before reforming can start
        // Razor Ambush: Metallica + Iron Camouflage
        internal static ConfigEntry<float> RaStillSeconds;   // camouflage forms this fast with the combo
        internal static ConfigEntry<float> RaBreakSpeed;     // camouflage holds up to this speed
        internal static ConfigEntry<int> RaRazors;           // blades on hit
        internal static ConfigEntry<float> RaRazorDamage;    // damage per blade
        internal static ConfigEntry<float> RaRazorSpeed;     // blade speed
        internal static ConfigEntry<float> RaBleedMultiplier;// ambush hit bleed multiplier
        // White Album
        internal static ConfigEntry<float> WaMoveSpeed;      // movement multiplier (the skating)
        internal static ConfigEntry<float> WaSlow;           // vanilla slow per chill hit
        internal static ConfigEntry<float> WaWindow;         // chill hits count within this time
        internal static ConfigEntry<float> WaFreezeSeconds;  // freeze duration
        internal static ConfigEntry<float> WaFreezeCooldown; // no refreeze of the same foe for this long
        internal static ConfigEntry<int> WaChills;           // chill hits that freeze a foe
        internal static ConfigEntry<float> WaArmor;          // share of enemy damage stopped
        // Gently Weeps
        internal static ConfigEntry<float> GwCooldown;       // seconds between air freezes
        internal static ConfigEntry<float> GwRadius;         // enemy bullets frozen within this distance
        internal static ConfigEntry<float> GwRadiusPerCopy;  // extra radius per extra copy
        internal static ConfigEntry<float> GwShardDamage;    // damage of the returning shards
        internal static ConfigEntry<float> GwShardSpeed;     // shard speed
        internal static ConfigEntry<int> GwMaxCopies;        // copies counted
        internal static ConfigEntry<int> GwMaxShards;        // at most this many shards fly back
        // Absolute Zero
        internal static ConfigEntry<float> AzCooldown;       // seconds between waves
        internal static ConfigEntry<float> AzRadius;         // wave radius
        internal static ConfigEntry<float> AzFreezeSeconds;  // freeze duration
        internal static ConfigEntry<int> AzChills;           // with the combo: this many chill hits
        internal static ConfigEntry<int> AzMaxShards;        // at most this many shards fly back
        // Notorious BIG
        internal static ConfigEntry<float> NbThreshold;      // health share that awakens the blob
        internal static ConfigEntry<float> NbSeconds;        // how long the blob hunts
        internal static ConfigEntry<float> NbSpeed;          // blob speed
        internal static ConfigEntry<float> NbSpeedPerMeal;   // speed gained per bullet eaten
        internal static ConfigEntry<float> NbBite;           // bite damage, times gun damage multiplier
        internal static ConfigEntry<float> NbBiteEvery;      // seconds between bites on the same foe
        internal static ConfigEntry<float> NbRadius;         // starting blob radius
        internal static ConfigEntry<float> NbGrowPerMeal;    // radius gained per bullet eaten
        internal static ConfigEntry<float> NbMaxRadius;      // largest blob radius
        internal static ConfigEntry<float> NbSeek;           // chases the fastest thing within this range
        internal static ConfigEntry<float> NbBiteSlow;       // vanilla movement slow per bite
        // King Crimson
        internal static ConfigEntry<float> KcCooldown;       // seconds between erasures (block key)
        internal static ConfigEntry<float> KcErase;          // erased time duration
        internal static ConfigEntry<float> KcStrikeDamage;   // epitaph strike damage, times gun
        internal static ConfigEntry<float> KcRange;          // strike reaches the nearest foe within this
        internal static ConfigEntry<float> KcLaunch;         // strike throw speed
        internal static ConfigEntry<float> KcShotDamage;     // damage multiplier of the after-erase shots
        internal static ConfigEntry<float> KcEraseSpeed;     // movement multiplier during the erasure
        internal static ConfigEntry<int> KcShots;            // crimson shots per erasure
        // Beach Boy
        internal static ConfigEntry<float> BbRange;          // how far the line flies (through walls)
        internal static ConfigEntry<float> BbCastSeconds;    // flight time
        internal static ConfigEntry<float> BbTickDamage;     // damage per tick, times gun
        internal static ConfigEntry<float> BbTickEvery;      // seconds between ticks
        internal static ConfigEntry<float> BbHookSeconds;    // longest a foe stays hooked
        internal static ConfigEntry<float> BbReelSpeed;      // pull speed toward you
        internal static ConfigEntry<float> BbRecast;         // seconds between casts
        internal static ConfigEntry<float> BbHookRadius;     // hook radius around the path
        internal static ConfigEntry<float> BbMaxLine;        // the line snaps beyond this distance
        // The Grateful Dead
        internal static ConfigEntry<float> GdRadius;         // aura radius
        internal static ConfigEntry<float> GdMoveSlow;       // movement slow at full age
        internal static ConfigEntry<float> GdFireRateLoss;   // fire rate lost at full age (0.25 = 25%)
        internal static ConfigEntry<float> GdDamageLoss;     // bullet damage lost at full age
        internal static ConfigEntry<float> GdRampSeconds;    // seconds inside the aura to age fully
        // Man in the Mirror
        internal static ConfigEntry<float> MmRange;          // nearest foe within this range
        internal static ConfigEntry<float> MmSeconds;        // mirror duration
        internal static ConfigEntry<float> MmCooldown;       // seconds between pulls
        // Green Day
        internal static ConfigEntry<float> GrRange;          // only foes within this range collect mold
        internal static ConfigEntry<float> GrMoldDps;        // mold damage per second while moving down
        internal static ConfigEntry<float> GrHitTickDamage;  // damage per mold tick added by a bullet hit
        internal static ConfigEntry<float> GrFallSpeed;      // moving down faster than this grows mold
        internal static ConfigEntry<float> GrBelow;          // mold keeps growing on foes below you by this much
        internal static ConfigEntry<int> GrHitTicks;         // mold ticks each bullet hit adds
        // Oasis
        internal static ConfigEntry<float> OaSeconds;        // swim duration
        internal static ConfigEntry<float> OaSpeed;          // swim speed as a multiple of move speed
        internal static ConfigEntry<float> OaSurfaceDamage;  // damage of the surfacing hit, times gun
        internal static ConfigEntry<float> OaSurfaceRadius;  // surfacing radius
        internal static ConfigEntry<float> OaLaunch;         // launch speed of the surfacing hit
        internal static ConfigEntry<float> OaCooldown;       // seconds from swim end to the next swim
        internal static ConfigEntry<float> OaDoubleTap;      // block presses this close in time start a swim
        // Little Feet
        internal static ConfigEntry<float> LfShrinkPerStack;  // size lost per stack
        internal static ConfigEntry<float> LfDamagePerStack;  // damage lost per stack
        internal static ConfigEntry<int> LfMaxStacks;         // stacks until it drops mouse-sized
        internal static ConfigEntry<float> LfStackSeconds;    // stack duration (a new hit refreshes all)
        internal static ConfigEntry<float> LfMouseSeconds;    // mouse-sized duration
        internal static ConfigEntry<float> LfMouseScale;      // mouse size
        internal static ConfigEntry<float> LfMouseDamage;     // damage lost mouse-sized
        internal static ConfigEntry<float> LfMouseJump;       // jump lost mouse-sized

        /// <summary>
        /// Every entry field stays null until this runs, so reading any .Value before Bind throws.
        /// Each entry's type comes from its default: 3 binds an int entry and 4f binds a float
        /// entry. The C# field names can be renamed freely; only the section and key strings tie an
        /// entry to the saved file.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Bind order has no effect on behaviour. Kraft Work's catch entries are bound further
            // down and still belong to the same section.
            KwCooldown = c.Bind(S + "Kraft Work", "Cooldown", 4f, "Seconds after a release before Kraft Work can fix shots again.");
            KwFixSeconds = c.Bind(S + "Kraft Work", "FixSeconds", 2.5f, "Longest your shots stay fixed (block again to release sooner).");
            KwHangAfter = c.Bind(S + "Kraft Work", "HangAfter", 0.12f, "Shots fired while fixing fly this long, then fix in place.");
            KwReleaseDamage = c.Bind(S + "Kraft Work", "ReleaseDamageMultiplier", 1.4f, "Damage multiplier of released shots.");
            KwReleaseSpeed = c.Bind(S + "Kraft Work", "ReleaseSpeedMultiplier", 1.2f, "Released shots fly this much faster than they were going.");
            KwMinSpeed = c.Bind(S + "Kraft Work", "ReleaseMinSpeed", 40f, "Released shots fly at least this fast.");
            KwRange = c.Bind(S + "Kraft Work", "TargetRange", 45f, "Released shots fly at the nearest foe within this range (else on along your aim).");
            // Both the section name "Fixed Footing" and the key "Cooldown" are shared by name with
            // other abilities. Only the pair of section and key has to be unique.
            FfCooldown = c.Bind(S + "Fixed Footing", "Cooldown", 3f, "Seconds between fixes (jump in mid-air with no jumps left).");
            FfSeconds = c.Bind(S + "Fixed Footing", "Seconds", 1.5f, "How long you stay fixed in the air (jump again to drop).");
            // Going by these descriptions and defaults, 3 counted copies hang 1.5 + 2 × 0.5 = 2.5
            // seconds, and a fourth copy adds nothing.
            FfSecondsPerCopy = c.Bind(S + "Fixed Footing", "SecondsPerExtraCopy", 0.5f, "Extra hang time per extra copy.");
            FfMaxCopies = c.Bind(S + "Fixed Footing", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            // Stored under its own section, "Fixed Bullet Hail", even though it tunes the release
            // of the Fixed Footing hang.
            FhReleaseDamage = c.Bind(S + "Fixed Bullet Hail", "ReleaseDamageMultiplier", 1.6f, "Damage multiplier of the shots released when your mid-air fix ends.");
            // The field is named FhRingRadius, but the saved key is "HangDistance".
            FhRingRadius = c.Bind(S + "Fixed Bullet Hail", "HangDistance", 1.2f, "Shots fired while you hang fix this far out from you.");
            // The saved key is "BleedDamage". The value is the total over BleedSeconds, not a
            // per-second rate: 18 × a gun damage multiplier of 1.5 is 27 spread over 2 seconds.
            MeBleed = c.Bind(S + "Metallica", "BleedDamage", 18f, "Bleed damage over the bleed time after a bullet hit, times your gun damage multiplier.");
            MeBleedSeconds = c.Bind(S + "Metallica", "BleedSeconds", 2f, "Bleed duration (a new hit refreshes it).");
            MeSlow = c.Bind(S + "Metallica", "Slow", 0.3f, "Vanilla movement slow added by each hit (iron drained from the blood).");
            IcStillSeconds = c.Bind(S + "Iron Camouflage", "StillSeconds", 0.6f, "Stand (nearly) still this long to vanish into the iron camouflage.");
            IcStillSpeed = c.Bind(S + "Iron Camouflage", "StillSpeed", 1.5f, "Moving slower than this counts as standing still.");
            IcBreakSpeed = c.Bind(S + "Iron Camouflage", "BreakSpeed", 5f, "Moving faster than this breaks the camouflage (so does shooting or getting hit).");
            // With the defaults, 3 counted copies give 1.6 + 2 × 0.2 = 2.0 times damage on the
            // ambush shot.
            IcAmbushDamage = c.Bind(S + "Iron Camouflage", "AmbushDamageMultiplier", 1.6f, "Damage multiplier of the first shot out of camouflage.");
            IcAmbushPerCopy = c.Bind(S + "Iron Camouflage", "AmbushDamagePerExtraCopy", 0.2f, "Extra ambush damage per extra copy.");
            IcMaxCopies = c.Bind(S + "Iron Camouflage", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            IcRecharge = c.Bind(S + "Iron Camouflage", "Recharge", 2f, "After the camouflage breaks, it can't form again for this many seconds.");
            // This and RaBreakSpeed replace StillSeconds and BreakSpeed of Iron Camouflage while
            // the combo is held, so the combo forms faster (0.35 against 0.6) and tolerates more
            // speed (9 against 5).
            RaStillSeconds = c.Bind(S + "Razor Ambush", "StillSeconds", 0.35f, "With the combo the camouflage forms this fast.");
            RaBreakSpeed = c.Bind(S + "Razor Ambush", "BreakSpeed", 9f, "With the combo you stay hidden while moving slower than this.");
            RaRazors = c.Bind(S + "Razor Ambush", "Razors", 6, "Razor blades that burst out of a foe hit by the ambush shot.");
            RaRazorDamage = c.Bind(S + "Razor Ambush", "RazorDamage", 8f, "Damage per razor blade.");
            RaRazorSpeed = c.Bind(S + "Razor Ambush", "RazorSpeed", 26f, "Razor blade speed.");
            // The key is "AmbushBleedMultiplier". It scales Metallica's BleedDamage, so with the
            // defaults the ambush hit bleeds 18 × 2.5 = 45 times gun damage.
            RaBleedMultiplier = c.Bind(S + "Razor Ambush", "AmbushBleedMultiplier", 2.5f, "The ambush hit's Metallica bleed is this much stronger.");
            WaMoveSpeed = c.Bind(S + "White Album", "MoveSpeed", 1.2f, "Movement speed multiplier (you skate).");
            WaSlow = c.Bind(S + "White Album", "ChillSlow", 0.4f, "Vanilla movement slow added by each chilling hit.");
            // A count of hits, so it is an int entry. AzChills binds the same key name under the
            // Absolute Zero section and, going by its description, takes over with the combo: 2
            // hits instead of 3.
            WaChills = c.Bind(S + "White Album", "ChillsToFreeze", 3, "Chilling hits within the window that freeze a foe solid.");
            WaWindow = c.Bind(S + "White Album", "ChillWindow", 3f, "Seconds the chill hits count for.");
            WaFreezeSeconds = c.Bind(S + "White Album", "FreezeSeconds", 0.7f, "How long a frozen foe can't move or act.");
            WaFreezeCooldown = c.Bind(S + "White Album", "FreezeCooldown", 2.5f, "The same foe can't be frozen again for this long after thawing.");
            GwCooldown = c.Bind(S + "Gently Weeps", "Cooldown", 4f, "Seconds between air freezes (block).");
            // Going by the descriptions, 3 counted copies reach 6 + 2 × 1 = 8, the same as
            // Absolute Zero's default wave radius.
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
            // A share of health from 0 to 1, so 0.35 means below 35 percent of max health. Its
            // description says it triggers once per point.
            NbThreshold = c.Bind(S + "Notorious BIG", "HealthThreshold", 0.35f, "Once a point, dropping below this share of health awakens the blob.");
            NbSeconds = c.Bind(S + "Notorious BIG", "Seconds", 4f, "How long the blob hunts.");
            NbSpeed = c.Bind(S + "Notorious BIG", "Speed", 13f, "Blob speed.");
            NbSpeedPerMeal = c.Bind(S + "Notorious BIG", "SpeedPerBulletEaten", 1.5f, "Every bullet it eats makes it this much faster.");
            NbBite = c.Bind(S + "Notorious BIG", "BiteDamage", 10f, "Damage per bite, times your gun damage multiplier (blockable).");
            NbBiteEvery = c.Bind(S + "Notorious BIG", "BiteEvery", 0.35f, "Seconds between bites on the same foe.");
            NbRadius = c.Bind(S + "Notorious BIG", "Radius", 0.9f, "Starting blob radius.");
            NbGrowPerMeal = c.Bind(S + "Notorious BIG", "GrowPerBulletEaten", 0.12f, "Radius gained per bullet eaten.");
            // Growth stops at this cap: from 0.9 at 0.12 per bullet, the cap of 2.2 is passed
            // after 11 bullets, since 0.9 + 11 × 0.12 = 2.22.
            NbMaxRadius = c.Bind(S + "Notorious BIG", "MaxRadius", 2.2f, "Largest blob radius.");
            NbSeek = c.Bind(S + "Notorious BIG", "SeekRange", 16f, "It chases the fastest thing within this distance of itself.");
            KcCooldown = c.Bind(S + "King Crimson", "Cooldown", 4.5f, "Seconds between time erases (block triggers it).");
            // The key is "EraseSeconds", while the field is named KcErase.
            KcErase = c.Bind(S + "King Crimson", "EraseSeconds", 1.5f, "How long time stays erased: every hit on you (bullets, blasts, melee) is skipped, and you can't attack.");
            KcEraseSpeed = c.Bind(S + "King Crimson", "EraseMoveSpeed", 1.4f, "Movement speed multiplier while time is erased (reposition for the strike).");
            KcStrikeDamage = c.Bind(S + "King Crimson", "EpitaphStrikeDamage", 45f, "Damage of the strike when time resumes, times your gun damage multiplier. A block stops it.");
            KcRange = c.Bind(S + "King Crimson", "EpitaphStrikeRange", 7f, "The strike hits the nearest enemy within this range.");
            KcLaunch = c.Bind(S + "King Crimson", "EpitaphStrikeLaunch", 18f, "Speed the strike throws the enemy at.");
            KcShots = c.Bind(S + "King Crimson", "CrimsonShots", 3, "Shots empowered after each erase.");
            KcShotDamage = c.Bind(S + "King Crimson", "CrimsonShotDamageMultiplier", 1.6f, "Damage multiplier of the crimson shots.");
            // These four Kraft Work entries are bound after King Crimson. Their place in this
            // method changes nothing.
            KwCatchRadius = c.Bind(S + "Kraft Work", "CatchRadius", 3.5f, "Enemy shots that come this close early in a fix are caught and fixed in mid-air too.");
            // Counted from the start of the fix, so it only matters while it stays below
            // FixSeconds (0.4 against 2.5 by default).
            KwCatchSeconds = c.Bind(S + "Kraft Work", "CatchSeconds", 0.4f, "For this long after the fix starts, enemy shots entering the catch radius stop dead.");
            KwCatchDamage = c.Bind(S + "Kraft Work", "CaughtShotDamageMultiplier", 1f, "Caught enemy shots fly back at the foe with this times their own damage.");
            KwMaxCaught = c.Bind(S + "Kraft Work", "MaxCaughtShots", 8, "At most this many enemy shots are caught per fix.");
            MeBurstCooldown = c.Bind(S + "Metallica", "BurstCooldown", 4f, "Seconds between iron bursts (block).");
            MeBurstDamage = c.Bind(S + "Metallica", "BurstDamage", 16f, "Razor burst damage on every foe holding your iron, times your gun damage multiplier (blockable).");
            MeBurstRange = c.Bind(S + "Metallica", "BurstRange", 14f, "Foes farther than this are out of Metallica's reach.");
            // The key is "IronSeconds". Only foes hit within this time are "holding your iron" for
            // BurstDamage.
            MeIronWindow = c.Bind(S + "Metallica", "IronSeconds", 3f, "A foe holds your iron this long after your last bullet hit.");
            MeBurstSlow = c.Bind(S + "Metallica", "BurstSlow", 0.6f, "Vanilla movement slow of the burst (their blood loses its iron).");
            // A share from 0 to 1 of incoming damage: 0.2 turns a 50 damage hit into 40.
            WaArmor = c.Bind(S + "White Album", "IceArmor", 0.2f, "Share of enemy damage the ice armor stops (0.2 = you take 20% less).");
            NbBiteSlow = c.Bind(S + "Notorious BIG", "BiteSlow", 0.3f, "Vanilla movement slow added by each bite.");
            BbRange = c.Bind(S + "Beach Boy", "CastRange", 16f, "How far the line flies (through walls).");
            BbCastSeconds = c.Bind(S + "Beach Boy", "CastSeconds", 0.3f, "Flight time of a full cast.");
            BbHookRadius = c.Bind(S + "Beach Boy", "HookRadius", 0.7f, "The hook catches a foe this close to its path.");
            BbTickDamage = c.Bind(S + "Beach Boy", "HookDamage", 7f, "Damage per tick on a hooked foe, times your gun damage multiplier (a block escapes).");
            BbTickEvery = c.Bind(S + "Beach Boy", "HookTickSeconds", 0.25f, "Seconds between hook ticks.");
            BbHookSeconds = c.Bind(S + "Beach Boy", "HookSeconds", 1.5f, "Longest a foe stays hooked.");
            BbReelSpeed = c.Bind(S + "Beach Boy", "ReelSpeed", 10f, "Speed a hooked foe is reeled toward you.");
            BbRecast = c.Bind(S + "Beach Boy", "RecastSeconds", 0.8f, "Seconds between casts.");
            // Kept above CastRange (22 against 16), so a foe hooked at full cast range can be
            // reeled without the line snapping at once.
            BbMaxLine = c.Bind(S + "Beach Boy", "MaxLine", 22f, "The line snaps when a hooked foe gets farther than this.");
            GdRadius = c.Bind(S + "The Grateful Dead", "Radius", 7f, "Foes within this distance of you age.");
            GdMoveSlow = c.Bind(S + "The Grateful Dead", "MoveSlow", 0.25f, "Movement slow on a fully aged foe.");
            // Reaches its full value only after RampSeconds inside the aura. Going by the
            // description, half that time gives about 0.125.
            GdFireRateLoss = c.Bind(S + "The Grateful Dead", "FireRateLoss", 0.25f, "Fire rate lost by a fully aged foe (0.25 = 25% fewer shots).");
            GdDamageLoss = c.Bind(S + "The Grateful Dead", "DamageLoss", 0.15f, "Bullet damage lost by a fully aged foe.");
            GdRampSeconds = c.Bind(S + "The Grateful Dead", "RampSeconds", 1.5f, "Seconds inside the aura to age fully (it wears off as fast outside).");
            MmRange = c.Bind(S + "Man in the Mirror", "Range", 10f, "Block pulls the nearest foe within this range into the mirror.");
            MmSeconds = c.Bind(S + "Man in the Mirror", "MirrorSeconds", 1.5f, "How long the foe stays in the mirror (can't shoot or block; your shots ignore walls).");
            MmCooldown = c.Bind(S + "Man in the Mirror", "Cooldown", 5f, "Seconds between mirror pulls.");
            GrRange = c.Bind(S + "Green Day", "Range", 14f, "Foes within this distance and below you grow mold while they move down.");
            // The key is "BelowMargin". A foe only a little lower than you, less than this margin,
            // does not count as below.
            GrBelow = c.Bind(S + "Green Day", "BelowMargin", 0.5f, "A foe counts as below you when their centre is this much lower than yours.");
            GrFallSpeed = c.Bind(S + "Green Day", "DownSpeed", 1f, "Moving down faster than this (units per second) grows the mold.");
            GrMoldDps = c.Bind(S + "Green Day", "MoldDamagePerSecond", 5f, "Mold damage per second while they move down, times your gun damage multiplier (blockable ticks).");
            GrHitTicks = c.Bind(S + "Green Day", "HitMoldTicks", 2, "Mold ticks each bullet hit adds (they land even while the foe climbs).");
            GrHitTickDamage = c.Bind(S + "Green Day", "HitMoldTickDamage", 3f, "Damage per added mold tick, times your gun damage multiplier.");
            OaSeconds = c.Bind(S + "Oasis", "SwimSeconds", 1.2f, "How long you swim through the ground (untouchable, through walls, no shooting).");
            OaSpeed = c.Bind(S + "Oasis", "SwimSpeed", 1.5f, "Swim speed as a multiple of your movement speed.");
            OaSurfaceDamage = c.Bind(S + "Oasis", "SurfaceDamage", 26f, "Damage when you surface next to a foe, times your gun damage multiplier (blockable).");
            OaSurfaceRadius = c.Bind(S + "Oasis", "SurfaceRadius", 3f, "Foes this close to where you surface are hit and launched.");
            OaLaunch = c.Bind(S + "Oasis", "SurfaceLaunch", 22f, "Upward speed the surfacing hit launches foes at.");
            OaCooldown = c.Bind(S + "Oasis", "Cooldown", 5f, "Seconds from the end of a swim to the next.");
            // Must stay shorter than a deliberate pair of separate blocks, or single blocks meant
            // for other cards will start swims.
            OaDoubleTap = c.Bind(S + "Oasis", "DoubleTapWindow", 0.3f, "Two block presses within this many seconds start a swim.");
            LfShrinkPerStack = c.Bind(S + "Little Feet", "ShrinkPerStack", 0.12f, "Size lost per shrink stack.");
            LfDamagePerStack = c.Bind(S + "Little Feet", "DamageLossPerStack", 0.1f, "Bullet damage lost per shrink stack.");
            // With the defaults, 3 stacks cost 3 × 0.12 = 0.36 size and 3 × 0.1 = 0.3 damage
            // before the foe drops to MouseSize 0.45.
            LfMaxStacks = c.Bind(S + "Little Feet", "MaxStacks", 3, "Stacks needed to make the foe mouse-sized.");
            LfStackSeconds = c.Bind(S + "Little Feet", "StackSeconds", 3f, "Each stack lasts this long (a new hit refreshes them all).");
            LfMouseSeconds = c.Bind(S + "Little Feet", "MouseSeconds", 1.5f, "How long a foe stays mouse-sized.");
            // An absolute size, not a loss like ShrinkPerStack, so 0.45 means 45 percent of normal
            // size.
            LfMouseScale = c.Bind(S + "Little Feet", "MouseSize", 0.45f, "Size of a mouse-sized foe.");
            LfMouseDamage = c.Bind(S + "Little Feet", "MouseDamageLoss", 0.5f, "Bullet damage a mouse-sized foe loses.");
            LfMouseJump = c.Bind(S + "Little Feet", "MouseJumpLoss", 0.3f, "Jump strength a mouse-sized foe loses.");
        }
    }

    /// <summary>
    /// Shared effect tints, all fully opaque. A(...) gives a see-through variant.
    /// </summary>
    internal static class GfColors
    {
        internal static readonly Color Kraft = new Color(0.95f, 0.72f, 0.30f, 1f);
        internal static readonly Color Iron = new Color(0.72f, 0.76f, 0.84f, 1f);
        internal static readonly Color Blood = new Color(0.78f, 0.05f, 0.10f, 1f);
        internal static readonly Color Ice = new Color(0.72f, 0.92f, 1f, 1f);
        internal static readonly Color Flesh = new Color(0.92f, 0.50f, 0.55f, 1f);
        internal static readonly Color Crimson = new Color(0.90f, 0.08f, 0.20f, 1f);
        internal static readonly Color Reel = new Color(0.32f, 0.66f, 0.68f, 1f);
        internal static readonly Color Line = new Color(0.90f, 0.56f, 0.66f, 1f);
        internal static readonly Color Coral = new Color(0.94f, 0.50f, 0.42f, 1f);
        internal static readonly Color Aging = new Color(0.60f, 0.50f, 0.78f, 1f);
        internal static readonly Color Mirror = new Color(0.72f, 0.80f, 0.90f, 1f);
        internal static readonly Color Goggle = new Color(0.92f, 0.60f, 0.26f, 1f);
        internal static readonly Color Mold = new Color(0.46f, 0.74f, 0.52f, 1f);
        internal static readonly Color Mud = new Color(0.66f, 0.54f, 0.36f, 1f);
        internal static readonly Color Shrink = new Color(0.42f, 0.50f, 0.86f, 1f);

        /// <summary>
        /// Color is a struct, so this returns a new value with only alpha replaced, and the shared
        /// readonly colours above are never altered.
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }
}
