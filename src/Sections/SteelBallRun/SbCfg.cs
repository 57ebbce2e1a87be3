/*
 * Declares the BepInEx config entries for the Steel Ball Run cards and binds them all in one call.
 * Bind pairs each static field with a section, a key, a default and a description. The fields stay
 * null until Bind runs, so reading one earlier throws. Entries are told apart by section plus key,
 * which lets several sections reuse keys such as DrillTicks, HoleDamage and Cooldown. Each field's
 * generic type follows the default literal given to Bind.
 */
using HarmonyLib;
using InControl;
using System;
using System.Linq;
using UnboundLib;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx;


namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbCfg
    {
        /// <summary>
        /// The type argument of each field must match its default in Bind, because ConfigFile.Bind
        /// infers T from that literal: 1.3f gives float, 3 gives int and true gives bool. Writing
        /// 3f where an int is expected makes the assignment fail to compile.
        /// </summary>
        internal static ConfigEntry<float> T1Speed;
        internal static ConfigEntry<float> T1DrillDamage, T1DrillInterval;
        /// <summary>
        /// These three int entries all use the key "DrillTicks" under three different sections, so
        /// each is a separate setting with its own saved value (defaults 3, 4 and 5).
        /// </summary>
        internal static ConfigEntry<int> T1DrillTicks, T2DrillTicks, T3DrillTicks;
        /// <summary>
        /// The hole cap is an int, so a fractional maximum cannot be set through the file.
        /// </summary>
        internal static ConfigEntry<int> T2HoleMax;
        internal static ConfigEntry<float> T2HoleDamage, T2CrawlSpeed, T2CrawlSeconds, T2HoleEvery, T3HoleDamage;
        internal static ConfigEntry<float> T3Cooldown;
        /// <summary>
        /// This is a count of trigger pulls, not a time, unlike the cooldown floats around it.
        /// </summary>
        internal static ConfigEntry<int> SpinEvery;
        internal static ConfigEntry<float> SpinDamage, SpinSpeed, SpinStun, SpinKnock, SpinKnockback;
        internal static ConfigEntry<float> GrDamage, GrSpeed, GrStun, GrDrillMult;
        internal static ConfigEntry<int> GrDrillBonus;
        internal static ConfigEntry<float> BbDamage, BbSpeed, BbAgeSlow, BbBlockLock, BbSilence;
        internal static ConfigEntry<float> WbCooldown, WbDamage, WbPerCopy, WbSpeed, WbSatDamage, WbBlockLock, WbSlow;
        internal static ConfigEntry<int> WbSatellites, WbMaxCopies;
        internal static ConfigEntry<float> D4Cooldown, D4DoubleSeconds, D4ShotGap, D4Range;
        internal static ConfigEntry<int> D4Shots;
        internal static ConfigEntry<float> ScFastSpeed, ScTurn, ScClawDamage, ScClawRange, ScClawCooldown, ScClawTrigger;
        internal static ConfigEntry<float> MdRewind, MdCooldown, MdWindow;
        /// <summary>
        /// The only bool entry; its default is true.
        /// </summary>
        internal static ConfigEntry<bool> MdRewindFoes;

        /// <summary>
        /// Creates or loads every entry in the given file. A value already saved under the same
        /// section and key takes the place of the default, and the default is used only when none
        /// is found. Run this before anything reads the fields.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // The section strings are literals repeated on every line. Renaming one, or a typo in
            // one, creates a new entry with the default value, and the value saved under the old
            // name is no longer read.
            T1Speed = c.Bind("STEEL BALL RUN - Tusk Act 1", "BulletSpeedMultiplier", 1.3f, "Projectile speed multiplier (card stat).");
            T1DrillTicks = c.Bind("STEEL BALL RUN - Tusk Act 1", "DrillTicks", 3, "Extra damage ticks a nail bullet drills into the foe it hits (blockable).");
            T1DrillDamage = c.Bind("STEEL BALL RUN - Tusk Act 1", "DrillDamage", 5f, "Damage per drill tick, times your gun damage multiplier.");
            T1DrillInterval = c.Bind("STEEL BALL RUN - Tusk Act 1", "DrillInterval", 0.15f, "Seconds between drill ticks.");
            T2DrillTicks = c.Bind("STEEL BALL RUN - Tusk Act 2", "DrillTicks", 4, "Drill ticks per hit with Act 2.");
            // The description says the hole damage is multiplied by the gun damage multiplier.
            // Only the raw 13 is stored here.
            T2HoleDamage = c.Bind("STEEL BALL RUN - Tusk Act 2", "HoleDamage", 13f, "Damage of a spin hole that reaches the foe, times your gun damage multiplier (was 16: the holes got faster).");
            T2CrawlSpeed = c.Bind("STEEL BALL RUN - Tusk Act 2", "HoleCrawlSpeed", 15f, "How fast a spin hole races along the ground, platforms and walls toward its foe (Act 3: x1.3; was 9).");
            T2CrawlSeconds = c.Bind("STEEL BALL RUN - Tusk Act 2", "HoleCrawlSeconds", 3.5f, "How long a spin hole crawls before it closes.");
            // This spacing in float seconds works together with the int cap MaxHoles on the next
            // line.
            T2HoleEvery = c.Bind("STEEL BALL RUN - Tusk Act 2", "SecondsBetweenHoles", 0.35f, "At most one new hole per this many seconds.");
            T2HoleMax = c.Bind("STEEL BALL RUN - Tusk Act 2", "MaxHoles", 3, "Spin holes alive at once.");
            T3DrillTicks = c.Bind("STEEL BALL RUN - Tusk Act 3", "DrillTicks", 5, "Drill ticks per hit with Act 3.");
            T3HoleDamage = c.Bind("STEEL BALL RUN - Tusk Act 3", "HoleDamage", 20f, "Spin hole damage with Act 3.");
            // Only this cooldown and the hole damage and drill ticks above are bound for Act 3 in
            // this method.
            T3Cooldown = c.Bind("STEEL BALL RUN - Tusk Act 3", "Cooldown", 5f, "Seconds between spin-void forms, counted from the burst-out (the rest of Act 3 is in SbSbrConfig.cs).");
            SpinEvery = c.Bind("STEEL BALL RUN - Golden Spin", "EveryNthShot", 3, "Every Nth trigger pull is a spin shot (also used by Golden Rotation and Ball Breaker).");
            SpinDamage = c.Bind("STEEL BALL RUN - Golden Spin", "DamageMultiplier", 1.6f, "Steel Ball damage multiplier.");
            SpinSpeed = c.Bind("STEEL BALL RUN - Golden Spin", "SpeedMultiplier", 0.9f, "Steel Ball speed multiplier.");
            SpinStun = c.Bind("STEEL BALL RUN - Golden Spin", "StunSeconds", 0.3f, "The Spin locks the foe up for this long on a hit.");
            SpinKnock = c.Bind("STEEL BALL RUN - Golden Spin", "Knockback", 12f, "Extra push along the shot on a hit.");
            SpinKnockback = c.Bind("STEEL BALL RUN - Golden Spin", "GunKnockbackMultiplier", 1.25f, "Gun knockback multiplier (card stat).");
            GrDamage = c.Bind("STEEL BALL RUN - Golden Rotation", "DamageMultiplier", 2f, "Golden Rotation shot damage multiplier.");
            GrSpeed = c.Bind("STEEL BALL RUN - Golden Rotation", "SpeedMultiplier", 1.25f, "Golden Rotation shot speed multiplier.");
            GrStun = c.Bind("STEEL BALL RUN - Golden Rotation", "StunSeconds", 0.3f, "Spin lock on a hit.");
            GrDrillBonus = c.Bind("STEEL BALL RUN - Golden Rotation", "ExtraDrillTicks", 2, "Drill ticks on top of your Tusk act's.");
            GrDrillMult = c.Bind("STEEL BALL RUN - Golden Rotation", "DrillDamageMultiplier", 1.5f, "Drill tick damage multiplier for golden nails.");
            BbDamage = c.Bind("STEEL BALL RUN - Ball Breaker", "DamageMultiplier", 1.9f, "Super Spin shot damage multiplier.");
            BbSpeed = c.Bind("STEEL BALL RUN - Ball Breaker", "SpeedMultiplier", 0.85f, "Super Spin shot speed multiplier.");
            // Unlike the two entries after it, AgingSlow is a slow amount and not a number of
            // seconds.
            BbAgeSlow = c.Bind("STEEL BALL RUN - Ball Breaker", "AgingSlow", 1.1f, "Vanilla slow applied by aging (decays about 0.3 per second).");
            BbBlockLock = c.Bind("STEEL BALL RUN - Ball Breaker", "BlockLockSeconds", 1.5f, "Aged foes can't block for this long.");
            BbSilence = c.Bind("STEEL BALL RUN - Ball Breaker", "SilenceSeconds", 0.35f, "Aged foes can't shoot for this long.");
            WbCooldown = c.Bind("STEEL BALL RUN - Wrecking Ball", "Cooldown", 4f, "Seconds between throws (on block).");
            WbDamage = c.Bind("STEEL BALL RUN - Wrecking Ball", "Damage", 20f, "Ball damage, times your gun damage multiplier.");
            // A float share per copy. The int cap on copies counted is bound separately, on the
            // MaxCopiesCounted line.
            WbPerCopy = c.Bind("STEEL BALL RUN - Wrecking Ball", "DamagePerExtraCopy", 0.3f, "Each extra copy adds this share of ball and satellite damage.");
            WbMaxCopies = c.Bind("STEEL BALL RUN - Wrecking Ball", "MaxCopiesCounted", 4, "Copies past this add nothing more.");
            WbSpeed = c.Bind("STEEL BALL RUN - Wrecking Ball", "Speed", 30f, "Throw speed.");
            // An int count of satellite balls; the damage per satellite is a separate float.
            WbSatellites = c.Bind("STEEL BALL RUN - Wrecking Ball", "Satellites", 4, "Satellite balls that break off when it lands.");
            WbSatDamage = c.Bind("STEEL BALL RUN - Wrecking Ball", "SatelliteDamage", 5f, "Damage per satellite.");
            WbBlockLock = c.Bind("STEEL BALL RUN - Wrecking Ball", "BlockLockSeconds", 1.2f, "A satellite hit jams the foe's block for this long.");
            WbSlow = c.Bind("STEEL BALL RUN - Wrecking Ball", "SatelliteSlow", 0.35f, "Vanilla slow per satellite hit.");
            D4Cooldown = c.Bind("STEEL BALL RUN - D4C", "Cooldown", 4f, "Seconds between dimension hops (planting the flag is free).");
            D4DoubleSeconds = c.Bind("STEEL BALL RUN - D4C", "DoubleSeconds", 1.6f, "How long the Double from the next world stays.");
            // An int shot count. The gap and range that go with it are floats in seconds and
            // units.
            D4Shots = c.Bind("STEEL BALL RUN - D4C", "DoubleShots", 3, "Shots of YOUR gun the Double fires at the nearest foe.");
            D4ShotGap = c.Bind("STEEL BALL RUN - D4C", "SecondsBetweenShots", 0.45f, "Gap between the Double's shots.");
            D4Range = c.Bind("STEEL BALL RUN - D4C", "DoubleRange", 35f, "The Double only fires at foes this close.");
            // Both FastSpeed (6) and ClawTriggerSpeed (12) are speed thresholds in units per
            // second. With these defaults, a foe has to move twice as fast to trigger the claw as
            // to be homed on.
            ScFastSpeed = c.Bind("STEEL BALL RUN - Scary Monsters", "FastSpeed", 6f, "Foes moving faster than this (units/s) are seen: your bullets home onto them.");
            ScTurn = c.Bind("STEEL BALL RUN - Scary Monsters", "HomingDegreesPerSecond", 300f, "Bullet turn rate toward a foe moving at full speed (scales down for slower foes).");
            ScClawTrigger = c.Bind("STEEL BALL RUN - Scary Monsters", "ClawTriggerSpeed", 12f, "A foe moving faster than this near you triggers the claw snap.");
            ScClawRange = c.Bind("STEEL BALL RUN - Scary Monsters", "ClawRange", 5f, "Claw snap reach.");
            ScClawDamage = c.Bind("STEEL BALL RUN - Scary Monsters", "ClawDamage", 15f, "Claw snap damage, times your gun damage multiplier (blockable).");
            ScClawCooldown = c.Bind("STEEL BALL RUN - Scary Monsters", "ClawCooldown", 3f, "Seconds between claw snaps.");
            MdRewind = c.Bind("STEEL BALL RUN - Mandom", "RewindSeconds", 2f, "How far back the rewind goes.");
            MdCooldown = c.Bind("STEEL BALL RUN - Mandom", "Cooldown", 6f, "Seconds between rewinds.");
            // A window in seconds between two block presses, separate from the 6 second cooldown
            // above.
            MdWindow = c.Bind("STEEL BALL RUN - Mandom", "DoubleTapWindow", 0.3f, "Max seconds between the two block presses.");
            // A bool toggle, bound like the other entries under the Mandom section.
            MdRewindFoes = c.Bind("STEEL BALL RUN - Mandom", "RewindFoes", true, "Foes are rewound to where they were too (your HP rewinds either way).");
        }
    }
}
