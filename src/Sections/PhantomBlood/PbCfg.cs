/*
 * Declares the Phantom Blood settings, one section per card, and binds them to a BepInEx
 * ConfigFile. Every entry is null until Bind runs, so Bind must come before any .Value is read.
 * Callers read .Value at the moment of use, for example in PbZoomPunchEffect, so a changed value
 * applies to the next action. The described limits are applied by the readers, not here.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>Live-editable settings for the Phantom Blood section.</summary>
    internal static class PbCfg
    {
        /// <summary>
        /// These strings are the section headings in the config file. BepInEx stores each value
        /// under its section and key pair, so renaming a heading or a key drops the saved value
        /// back to its default.
        /// </summary>
        private const string A = "PHANTOM BLOOD - Hamon Breathing";
        /// <summary>
        /// HbVampire is read outside Hamon Breathing as well. Zoom Punch multiplies its damage by
        /// it against sun-weak targets.
        /// </summary>
        internal static ConfigEntry<float> HbBreath, HbDamage, HbDamagePerCopy, HbVampire;
        /// <summary>
        /// The copy caps are ints, unlike the float entries beside them.
        /// </summary>
        internal static ConfigEntry<int> HbMaxCopies;

        private const string B = "PHANTOM BLOOD - Stone Mask";
        internal static ConfigEntry<float> SmLifeSteal, SmRegen, SmRoofHeight;

        private const string C = "PHANTOM BLOOD - Scarlet Overdrive";
        internal static ConfigEntry<float> SoBurn, SoSeconds, SoBurnPerCopy, SoBreathCut;
        internal static ConfigEntry<int> SoMaxCopies;

        private const string D = "PHANTOM BLOOD - Sunlight Overdrive";
        internal static ConfigEntry<float> SyCooldown, SyDistance, SySpeed, SyDamage, SyLaunch;
        // The ripple that runs along the ground after the landing - part of the Overdrive's impact, so
        // it sits next to the dive's own damage and is shared by the Sunlight Yellow Overdrive gun.
        internal static ConfigEntry<float> SySendoDamage, SySendoRange, SySendoLaunch;

        private const string E = "PHANTOM BLOOD - Zoom Punch";
        internal static ConfigEntry<float> ZpCooldown, ZpReach, ZpDamage, ZpLaunch;

        private const string F = "PHANTOM BLOOD - Space Ripper Eyes";
        internal static ConfigEntry<float> SrInterval, SrRange, SrDamage;

        /// <summary>
        /// Each Bind returns the existing entry if one is already stored, so values saved in the
        /// file override the defaults given here.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            HbBreath = c.Bind(A, "BreathSeconds", 2.5f, "Seconds of breathing that charge the next shot with the Ripple (the timer restarts with every Ripple shot).");
            HbDamage = c.Bind(A, "RippleDamageMultiplier", 1.5f, "Damage multiplier of a Ripple shot.");
            HbDamagePerCopy = c.Bind(A, "RippleDamagePerExtraCopy", 0.2f, "Each extra Hamon Breathing copy adds this to the Ripple multiplier.");
            HbMaxCopies = c.Bind(A, "MaxCopiesCounted", 4, "Copies past this add nothing more.");
            HbVampire = c.Bind(A, "VampireMultiplier", 2f, "Ripple damage multiplier against vampires (Stone Mask and Pillar Men owners).");
            SmLifeSteal = c.Bind(B, "LifeSteal", 0.35f, "Life steal added (vanilla stat, share of damage dealt).");
            SmRegen = c.Bind(B, "Regeneration", 5f, "Health regenerated per second while a roof is above you.");
            SmRoofHeight = c.Bind(B, "RoofHeight", 30f, "Map geometry within this many units straight above you shields you from the sun.");
            SoBurn = c.Bind(C, "BurnDamage", 24f, "Burn damage a Ripple shot hit deals over the burn time.");
            SoSeconds = c.Bind(C, "BurnSeconds", 2f, "Burn duration.");
            SoBurnPerCopy = c.Bind(C, "BurnPerExtraCopy", 12f, "Extra burn damage for each extra copy.");
            SoMaxCopies = c.Bind(C, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            SoBreathCut = c.Bind(C, "BreathSecondsCut", 0.4f, "Hamon Breathing charges this many seconds faster.");
            // SyCooldown, SyDistance and the rest of section D are only declared and bound here.
            SyCooldown = c.Bind(D, "Cooldown", 3.5f, "Seconds between dives (jump in mid-air with no jumps left).");
            SyDistance = c.Bind(D, "Distance", 9f, "Longest dive.");
            SySpeed = c.Bind(D, "Speed", 55f, "Dive speed.");
            SyDamage = c.Bind(D, "PunchDamage", 55f, "Damage of the Overdrive punch, times your gun damage multiplier (x VampireMultiplier on vampires).");
            SyLaunch = c.Bind(D, "PunchLaunchSpeed", 30f, "Speed the punch throws the enemy at.");
            SySendoDamage = c.Bind(D, "SendoDamage", 25f, "Damage of the ripple that runs along the ground where you land, times your gun damage multiplier.");
            SySendoRange = c.Bind(D, "SendoRange", 7f, "How far the ground ripple runs each way.");
            SySendoLaunch = c.Bind(D, "SendoLaunchSpeed", 22f, "Upward speed the ground ripple throws enemies at.");
            // Zoom Punch never uses less than 0.5 s, whatever is set here. The cooldown starts on
            // every throw, hit or miss.
            ZpCooldown = c.Bind(E, "Cooldown", 3.5f, "Seconds between Zoom Punches (block to throw one).");
            // Zoom Punch clamps the reach to 2 to 12 units, and it is shortened further by the
            // first wall hit.
            ZpReach = c.Bind(E, "Reach", 6f, "How far the dislocated arm reaches along your aim (walls stop it).");
            // Zoom Punch floors this at 0 and scales it by the gun damage multiplier clamped to
            // 0.5 to 3. On sun-weak targets it also applies VampireMultiplier, floored at 1. For
            // example, 24 at a gun scale of 2 gives 48, and 96 against a vampire.
            ZpDamage = c.Bind(E, "PunchDamage", 24f, "Punch damage (blockable), times your gun damage multiplier (x VampireMultiplier on vampires).");
            // Floored at 0. The throw points along the aim tilted upward, and it is skipped when
            // the target was blocking.
            ZpLaunch = c.Bind(E, "LaunchSpeed", 14f, "Speed the punch throws the enemy at.");
            SrInterval = c.Bind(F, "SecondsBetweenJets", 3f, "Seconds before the next shot fires the eye jets again.");
            SrRange = c.Bind(F, "Range", 16f, "How far the jets reach (walls stop them).");
            SrDamage = c.Bind(F, "JetDamage", 22f, "Damage to every enemy on the line (blockable), times your gun damage multiplier.");
        }
    }
}
