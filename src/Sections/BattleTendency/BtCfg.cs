/*
 * Declares the tunable settings for the Battle Tendency cards as static BepInEx config entries and
 * registers them all in one Bind call. Each card gets its own config section, named with a shared
 * prefix, and each entry has a key, a default and a description that shows in the config file.
 * Every field stays null until Bind has run, so Bind must be called before any effect reads a
 * value. Card effects read the values each time they use them and clamp some of them at the point
 * of use.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using InControl;
using Sirenix.Serialization;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using TMPro;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;

namespace StandverseCards.Sections.BattleTendency
{
    internal static class BtCfg
    {
        /// <summary>
        /// Prefix for every section name, so these entries are grouped together in the config file.
        /// BepInEx stores an entry by its section and key, so renaming either one leaves any value
        /// already saved in a player's file unused and falls back to the default.
        /// </summary>
        internal const string S = "BATTLE TENDENCY - ";

        /// <summary>
        /// These fields have no initializer and are null until Bind assigns them, so reading a
        /// Value before Bind throws.
        /// </summary>
        internal static ConfigEntry<float> CvCooldown, CvDamage, CvSpeed, CvSeconds, CvLaunch, CvGravity, CvHamonBonus;
        internal static ConfigEntry<int>   CvBounces, CvPairsPerCopy, CvMaxPairs;
        internal static ConfigEntry<int>   BcBubbles, BcPerCopy, BcMax;
        internal static ConfigEntry<float> BcDamage, BcInterval, BcSpeed, BcTurn, BcSeconds;
        internal static ConfigEntry<float> NlWindow, NlCooldown, NlDamage;
        internal static ConfigEntry<float> RsDamage, RsWidth, RsLength, RsBreath;
        internal static ConfigEntry<bool>  RsNoSunWeakness;
        internal static ConfigEntry<float> CbOut, CbReturnSpeed, CbDamage;
        internal static ConfigEntry<int>   BlBubbles, BlExtraVolley;
        internal static ConfigEntry<float> BlDamage, BlRadius, BlTurn;
        internal static ConfigEntry<float> DsCooldown, DsTap, DsSeconds, DsLength, DsWidth, DsTick, DsTickDamage, DsLaunch;
        internal static ConfigEntry<bool>  DsErase;
        internal static ConfigEntry<float> BvCooldown, BvRange, BvDamage, BvBurn, BvBurnSeconds, BvBurnPerCopy;
        internal static ConfigEntry<int>   BvMaxCopies;
        internal static ConfigEntry<float> SaDamage, SaSpeed, SaBlind;
        internal static ConfigEntry<int>   SaEvery;
        internal static ConfigEntry<bool>  PmExclusive;

        /// <summary>
        /// Binds every entry of every card. Each call returns the value already saved in the file
        /// if there is one, and otherwise writes the default given here.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // The descriptions say the throw comes from blocking and the cooldown is counted in
            // seconds. Reading the config does nothing to stop the cooldown from being set to
            // zero.
            CvCooldown   = c.Bind(S + "Clacker Volley", "Cooldown", 3f, "Seconds between throws (block to throw).");
            CvDamage     = c.Bind(S + "Clacker Volley", "Damage", 28f, "Damage per clacker pair, times your gun damage multiplier.");
            CvSpeed      = c.Bind(S + "Clacker Volley", "Speed", 32f, "Throw speed.");
            CvSeconds    = c.Bind(S + "Clacker Volley", "Seconds", 1.6f, "How long a pair flies before it drops.");
            CvLaunch     = c.Bind(S + "Clacker Volley", "LaunchSpeed", 14f, "Speed a struck enemy is knocked away at.");
            CvGravity    = c.Bind(S + "Clacker Volley", "Gravity", 10f, "Downward pull on the pair (units per second squared).");
            CvBounces    = c.Bind(S + "Clacker Volley", "WallBounces", 3, "Times a pair ricochets off walls.");
            // Together with MaxPairs this caps a throw at three pairs by default. The base count
            // and the way copies are counted belong to the consumer of these entries.
            CvPairsPerCopy = c.Bind(S + "Clacker Volley", "PairsPerExtraCopy", 1, "Extra pairs per throw for each extra copy.");
            CvMaxPairs   = c.Bind(S + "Clacker Volley", "MaxPairs", 3, "Most pairs per throw.");
            // The multiplier applies only while the owner also holds Hamon Breathing.
            CvHamonBonus = c.Bind(S + "Clacker Volley", "HamonDamageMultiplier", 1.2f, "Damage multiplier while you also own Hamon Breathing (the clackers carry the Ripple).");

            BcBubbles    = c.Bind(S + "Bubble Cutter", "Bubbles", 2, "Bubble cutters released per volley.");
            BcPerCopy    = c.Bind(S + "Bubble Cutter", "BubblesPerExtraCopy", 1, "Extra bubbles per volley for each extra copy.");
            // The per-copy bonus and the Bubble Launcher's extra bubbles both add to the volley,
            // so this cap is the limit on a volley's size.
            BcMax        = c.Bind(S + "Bubble Cutter", "MaxBubbles", 5, "Most bubbles per volley.");
            BcDamage     = c.Bind(S + "Bubble Cutter", "Damage", 10f, "Damage per bubble, times your gun damage multiplier.");
            // The description promises a rate limit that holds however fast the player shoots, so
            // it must be enforced where volleys are fired.
            BcInterval   = c.Bind(S + "Bubble Cutter", "SecondsBetweenVolleys", 0.45f, "At most one volley per this many seconds, however fast you shoot.");
            BcSpeed      = c.Bind(S + "Bubble Cutter", "Speed", 17f, "Bubble launch speed (they slow to two thirds of it).");
            BcTurn       = c.Bind(S + "Bubble Cutter", "TurnDegreesPerSecond", 200f, "How hard bubbles curve toward the nearest enemy.");
            BcSeconds    = c.Bind(S + "Bubble Cutter", "Seconds", 2.2f, "Bubble lifetime.");

            // BtNextLineEffect raises this window to at least 0.3 seconds before using it.
            NlWindow     = c.Bind(S + "Your Next Line Is", "WindowSeconds", 2f, "After a foe blocks, your next shot within this many seconds is a called shot.");
            // BtNextLineEffect waits for whichever is larger, this value or the window. With the
            // defaults of 2 and 2.5 the next call opens 2.5 seconds after the last one. If this is
            // set to 1, the wait is still 2 seconds, so a new call can never begin while a shot is
            // still armed.
            NlCooldown   = c.Bind(S + "Your Next Line Is", "Cooldown", 2.5f, "Seconds before another call can be made.");
            // The description says a called shot that gets blocked still deals its damage, so
            // whatever applies this multiplier also has to get past the block.
            NlDamage     = c.Bind(S + "Your Next Line Is", "DamageMultiplier", 1.5f, "Damage multiplier of a called shot. A called shot that gets blocked still deals its damage.");

            RsDamage     = c.Bind(S + "Red Stone of Aja", "BeamDamage", 40f, "Solar beam damage, times your gun damage multiplier (x VampireMultiplier on vampires).");
            RsWidth      = c.Bind(S + "Red Stone of Aja", "BeamWidth", 1.1f, "Beam thickness (the drawn core is exactly this wide).");
            RsLength     = c.Bind(S + "Red Stone of Aja", "BeamLength", 40f, "Beam length. It goes through walls.");
            RsBreath     = c.Bind(S + "Red Stone of Aja", "BreathMultiplier", 0.75f, "Hamon Breathing charge time multiplier.");
            // A true value changes vampire rules for a player who owns the stone, not the beam,
            // which is why it sits in this section.
            RsNoSunWeakness = c.Bind(S + "Red Stone of Aja", "NoSunWeakness", true, "A vampire who owns the stone is an Ultimate Being: regen under open sky and no double Ripple damage.");

            CbOut        = c.Bind(S + "Clacker Boomerang", "OutSeconds", 0.5f, "Seconds the clackers fly out before swinging back.");
            CbReturnSpeed = c.Bind(S + "Clacker Boomerang", "ReturnSpeed", 38f, "Speed they swing back at.");
            // The description says a hit counts as a Ripple hit on the way out and also on the way
            // back.
            CbDamage      = c.Bind(S + "Clacker Boomerang", "DamageMultiplier", 1.3f, "Clacker damage multiplier (every hit is a Ripple hit, on the way out and back).");

            BlBubbles    = c.Bind(S + "Bubble Launcher", "BarrageBubbles", 6, "Hamon bubbles a Ripple shot launches.");
            BlDamage     = c.Bind(S + "Bubble Launcher", "BurstDamage", 16f, "Burst damage per barrage bubble, times your gun damage multiplier.");
            BlRadius     = c.Bind(S + "Bubble Launcher", "BurstRadius", 2.2f, "Radius of each bubble burst.");
            BlTurn       = c.Bind(S + "Bubble Launcher", "TurnMultiplier", 1.8f, "Barrage bubbles home this much harder.");
            // This adds to ordinary Bubble Cutter volleys, not to the barrage a Ripple shot
            // launches.
            BlExtraVolley = c.Bind(S + "Bubble Launcher", "ExtraBubblesPerVolley", 1, "Normal Bubble Cutter volleys get this many more bubbles.");

            // BtSandstormEffect raises this to at least 1 second, both on the caster's side and in
            // the RPC handler.
            DsCooldown   = c.Bind(S + "Divine Sandstorm", "Cooldown", 5f, "Seconds between sandstorms.");
            // BtSandstormEffect raises this to at least 0.1 seconds. It is the longest gap allowed
            // between two block presses for them to count as a double tap.
            DsTap        = c.Bind(S + "Divine Sandstorm", "DoubleTapSeconds", 0.35f, "Max time between the two block presses.");
            DsSeconds    = c.Bind(S + "Divine Sandstorm", "Seconds", 1f, "How long the sandstorm rages.");
            DsLength     = c.Bind(S + "Divine Sandstorm", "Length", 15f, "Sandstorm length.");
            // The description says the storm widens from half of this width at its start to the
            // full width at its far end.
            DsWidth      = c.Bind(S + "Divine Sandstorm", "Width", 4f, "Sandstorm width at its far end (it starts at half of this).");
            // With the defaults, a 1-second storm ticks about six or seven times at 0.15 seconds
            // per tick, for 7 damage per tick before the gun multiplier.
            DsTick       = c.Bind(S + "Divine Sandstorm", "SecondsPerTick", 0.15f, "Seconds between damage ticks.");
            DsTickDamage = c.Bind(S + "Divine Sandstorm", "TickDamage", 7f, "Damage per tick, times your gun damage multiplier.");
            DsLaunch     = c.Bind(S + "Divine Sandstorm", "LaunchSpeed", 24f, "Speed enemies still inside are thrown at when it ends.");
            DsErase      = c.Bind(S + "Divine Sandstorm", "EraseBullets", true, "Enemy bullets inside the sandstorm are shredded.");

            BvCooldown   = c.Bind(S + "Boiling Blood Veins", "Cooldown", 2.5f, "Seconds between lashes (taking damage triggers one).");
            BvRange      = c.Bind(S + "Boiling Blood Veins", "Range", 11f, "The veins reach the attacker (or the nearest enemy) within this range.");
            BvDamage     = c.Bind(S + "Boiling Blood Veins", "Damage", 14f, "Lash damage, times your gun damage multiplier.");
            BvBurn       = c.Bind(S + "Boiling Blood Veins", "BurnDamage", 20f, "Scald damage over the burn time.");
            BvBurnSeconds = c.Bind(S + "Boiling Blood Veins", "BurnSeconds", 2f, "Scald duration.");
            // The description adds 8 extra scald damage per extra copy, and MaxCopiesCounted stops
            // the growth. By that description, three copies would scald for 20 plus 2 times 8,
            // which is 36 damage over the burn time.
            BvBurnPerCopy = c.Bind(S + "Boiling Blood Veins", "BurnPerExtraCopy", 8f, "Extra scald damage for each extra copy.");
            BvMaxCopies  = c.Bind(S + "Boiling Blood Veins", "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            SaDamage     = c.Bind(S + "Shining Arm Blades", "DamageMultiplier", 1.25f, "Gun damage multiplier.");
            SaSpeed      = c.Bind(S + "Shining Arm Blades", "BulletSpeedMultiplier", 1.35f, "Bullet speed multiplier.");
            // The description puts a blind on every third bullet hit on enemies by default. Where
            // the hits are counted belongs to the code that uses this value.
            SaEvery      = c.Bind(S + "Shining Arm Blades", "BlindEveryHits", 3, "Every this many bullet hits on enemies, the light blinds them.");
            SaBlind      = c.Bind(S + "Shining Arm Blades", "BlindSeconds", 0.8f, "Seconds a blinded enemy cannot shoot (vanilla silence).");

            // By its description, turning this on keeps the three Pillar Man mode cards out of a
            // player's picks once one of them is owned.
            PmExclusive  = c.Bind(S + "Pillar Men", "ModesExclusive", true,
                "A Pillar Man has one mode: Divine Sandstorm, Boiling Blood Veins and Shining Arm Blades keep each other out of your picks.");
        }
    }
}
