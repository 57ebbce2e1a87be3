/*
 * Holds the settings for four Stone Ocean stands and the four cards that show them. Bind registers
 * every setting under a section built from one shared prefix. The cards read those settings each
 * time they build their description and stat lines, and some values are clamped only for display.
 * Only the Jumpin' Jack Flash card changes gun stats itself; the other cards only supply text.
 * Bind has to run before any card reads a value, because the static entries stay null until then.
 */
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    /// <summary>
    /// There is one static entry per setting, and any of them read before Bind runs is null and
    /// throws on .Value. Floats hold seconds, distances, speeds, fractions or multipliers as the
    /// descriptions in Bind say; the two ints count shots or actions.
    /// </summary>
    internal static class SoMoreCfg
    {
        /// <summary>Jumpin' Jack Flash.</summary>
        public static BepInEx.Configuration.ConfigEntry<float> JjBulletGravity;
        /// <summary>
        /// These are the bullet-hit settings; the card's Stats method clamps only gravity and
        /// speed, and the other values are passed on unclamped wherever they are read.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> JjBulletSpeed;
        public static BepInEx.Configuration.ConfigEntry<float> JjSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> JjCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> JjLift;

        /// <summary>Jumpin' Jack Flash block: zero-G burst.</summary>
        public static BepInEx.Configuration.ConfigEntry<float> JjBurstCooldown;
        /// <summary>
        /// These are the settings for the block burst: the radius that catches foes, how long they
        /// float, and how long the blocker floats; JjBurstCooldown spaces the bursts.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> JjBurstRadius;
        public static BepInEx.Configuration.ConfigEntry<float> JjBurstSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> JjSelfSeconds;

        /// <summary>Kiss.</summary>
        public static BepInEx.Configuration.ConfigEntry<float> KiDelay;
        /// <summary>
        /// This is a fraction, not a percent: the Kiss card multiplies it by 100 and rounds, so 0.6
        /// shows as 60% and 0.655 as 66%.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> KiShare;
        public static BepInEx.Configuration.ConfigEntry<float> KiJolt;
        public static BepInEx.Configuration.ConfigEntry<float> KiMaxSnap;
        public static BepInEx.Configuration.ConfigEntry<float> KiMarkSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> KiRecallCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> KiCrushDamage;

        /// <summary>Manhattan Transfer.</summary>
        public static BepInEx.Configuration.ConfigEntry<int> MtEvery;
        public static BepInEx.Configuration.ConfigEntry<float> MtDamageMult;
        public static BepInEx.Configuration.ConfigEntry<float> MtRange;
        public static BepInEx.Configuration.ConfigEntry<float> MtReach;
        public static BepInEx.Configuration.ConfigEntry<float> MtLead;

        /// <summary>Jail House Lock.</summary>
        public static BepInEx.Configuration.ConfigEntry<float> JhSeconds;
        public static BepInEx.Configuration.ConfigEntry<float> JhCooldown;
        public static BepInEx.Configuration.ConfigEntry<float> JhForgetSeconds;
        /// <summary>
        /// This is how many actions a locked foe keeps before the next one is forgotten; the card
        /// shows it plus one, so the default 3 reads as the 4th action.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> JhMemories;

        /// <summary>
        /// This is the prefix joined to each stand name, so sections come out as "STONE OCEAN -
        /// Kiss" and so on; the Jumpin Jack Flash section has no apostrophe, while the card title
        /// keeps it.
        /// </summary>
        public const string S = "STONE OCEAN - ";

        /// <summary>
        /// BepInEx ConfigFile.Bind returns an entry that holds the value already saved in the
        /// config file when the key exists, so the defaults here apply only to missing keys.
        /// </summary>
        public static void Bind(BepInEx.Configuration.ConfigFile c)
        {
            // The default gravity of zero keeps shots straight; whatever is stored, the card's
            // Stats method clamps it to 0..2 before it reaches the gun.
            JjBulletGravity = c.Bind(S + "Jumpin Jack Flash", "BulletGravity", 0f,
                "Gun bullet gravity multiplier (0 = shots fly straight in zero gravity).");
            JjBulletSpeed = c.Bind(S + "Jumpin Jack Flash", "BulletSpeed", 1.25f,
                "Gun projectile speed multiplier.");
            JjSeconds = c.Bind(S + "Jumpin Jack Flash", "ZeroGSeconds", 1.2f,
                "A bullet hit throws the foe into zero gravity for this long.");
            JjCooldown = c.Bind(S + "Jumpin Jack Flash", "Cooldown", 2.5f,
                "The same foe can't be thrown into zero gravity again for this long.");
            JjLift = c.Bind(S + "Jumpin Jack Flash", "Lift", 4f,
                "Upward drift speed while weightless.");
            JjBurstCooldown = c.Bind(S + "Jumpin Jack Flash", "BurstCooldown", 4f,
                "Seconds between zero-gravity bursts (one per block).");
            JjBurstRadius = c.Bind(S + "Jumpin Jack Flash", "BurstRadius", 6f,
                "Foes this close to you when you block float away weightless.");
            JjBurstSeconds = c.Bind(S + "Jumpin Jack Flash", "BurstZeroGSeconds", 1.5f,
                "How long the burst keeps foes weightless.");
            JjSelfSeconds = c.Bind(S + "Jumpin Jack Flash", "SelfZeroGSeconds", 1.5f,
                "You are weightless this long after a burst: no gravity, every jump refreshes in mid-air.");

            KiDelay = c.Bind(S + "Kiss", "SnapDelay", 1f,
                "Seconds until a sticker peels and the copy snaps back into the foe.");
            KiShare = c.Bind(S + "Kiss", "SnapDamageShare", 0.6f,
                "The snap repeats this share of the hit's damage (unblockable).");
            KiJolt = c.Bind(S + "Kiss", "SnapJolt", 6f,
                "Jolt speed of the snap.");
            KiMaxSnap = c.Bind(S + "Kiss", "MaxSnapDamage", 70f,
                "Cap on one snap's damage (raw damage).");
            KiMarkSeconds = c.Bind(S + "Kiss", "RecallMarkSeconds", 2.5f,
                "Block sticks a Kiss where you stand (your copy waits there); it peels after this long, or when you block again, and you snap back to it.");
            KiRecallCooldown = c.Bind(S + "Kiss", "RecallCooldown", 4f,
                "Seconds after a snap back before the next mark.");
            KiCrushDamage = c.Bind(S + "Kiss", "RecallCrushDamage", 14f,
                "Foes on the line you snap back along are crushed for this much. Blockable.");

            // This is bound as an int, like Memories; every other setting in this method is a
            // float.
            MtEvery = c.Bind(S + "Manhattan Transfer", "ShotsPerRelay", 3,
                "Every this many trigger pulls, the shot is relayed: it leaves the drone straight at the foe.");
            MtDamageMult = c.Bind(S + "Manhattan Transfer", "RelayDamageMultiplier", 1.25f,
                "Damage multiplier of a relayed shot.");
            MtRange = c.Bind(S + "Manhattan Transfer", "RelayRange", 30f,
                "The drone relays toward the nearest foe within this range (else along your aim).");
            MtReach = c.Bind(S + "Manhattan Transfer", "DroneReach", 6f,
                "Most distance the drone floats out from you toward the foe.");
            MtLead = c.Bind(S + "Manhattan Transfer", "Lead", 0.5f,
                "How much the relayed shot leads a moving foe (0 = aims at where they are, 1 = full lead).");

            JhSeconds = c.Bind(S + "Jail House Lock", "LockSeconds", 3f,
                "A bullet hit locks the foe's memory this long.");
            JhCooldown = c.Bind(S + "Jail House Lock", "LockPerFoeCooldown", 5f,
                "Seconds (from the lock) before the same foe can be locked again.");
            JhMemories = c.Bind(S + "Jail House Lock", "Memories", 3,
                "A locked foe keeps this many actions in mind: the next shot, jump or block after them is forgotten.");
            JhForgetSeconds = c.Bind(S + "Jail House Lock", "ForgetSeconds", 0.35f,
                "A forgotten action stays forgotten this long (holding the button does nothing).");
        }
    }

    /// <summary>
    /// The hit and bullet-setup patches in SoMove.cs look for a SoJumpinJackFlash component on the
    /// shooter's GameObject, which is the type named here.
    /// </summary>
    public class SoJumpinJackFlashCard : ComponentCard<SoJumpinJackFlash>
    {
        protected override string Art { get { return "so_jjflash"; } }
        protected override string Section { get { return "STONE OCEAN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        /// <summary>
        /// For example, a stored gravity of 5 becomes 2 and a stored speed of 0.1 becomes 0.2. None
        /// of the other three cards here overrides Stats, so they leave the gun unchanged.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.gravity = Mathf.Clamp(SoMoreCfg.JjBulletGravity.Value, 0f, 2f);
            gun.projectileSpeed = Mathf.Clamp(SoMoreCfg.JjBulletSpeed.Value, 0.2f, 4f);
        }

        protected override string GetTitle() { return "Jumpin' Jack Flash"; }
        protected override string GetDescription()
        {
            return "Stand. Weightless bullets; hits float foes. Block: zero-G burst.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Bullet Drop reads "None" when the setting is at or below 0.01 and otherwise shows a
            // multiplier. These lines format the config values directly, not the clamped values
            // that Stats writes to the gun.
            return new CardInfoStat[]
            {
                S.Good("Bullet Drop", SoMoreCfg.JjBulletGravity.Value <= 0.01f ? "None" : SoFmt.Mult(SoMoreCfg.JjBulletGravity.Value)),
                S.Good("Bullet Speed", SoFmt.Mult(SoMoreCfg.JjBulletSpeed.Value)),
                S.Good("Zero-G", SoFmt.Secs(SoMoreCfg.JjSeconds.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }

    /// <summary>
    /// Kiss changes no gun stats. Its component receives the shooter, the target, the hit point and
    /// the scaled hit damage from SoMoreBulletHitPatch.
    /// </summary>
    public class SoKissCard : ComponentCard<SoKiss>
    {
        protected override string Art { get { return "so_kiss"; } }
        protected override string Section { get { return "STONE OCEAN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Kiss"; }
        protected override string GetDescription()
        {
            return "Stand. Stickers re-hit foes. Block: a copy stays; you snap back to it.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // The "Ignores Block" line is fixed text. Snap Back shows the mark lifetime, which is
            // the longest your copy waits before you snap back to it.
            return new CardInfoStat[]
            {
                S.Good("Snap Damage", Mathf.RoundToInt(SoMoreCfg.KiShare.Value * 100f) + "%"),
                S.Good("Ignores Block", "Yes"),
                S.Good("Snap Back", SoFmt.Secs(SoMoreCfg.KiMarkSeconds.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.MagicPink;
        }
    }

    /// <summary>
    /// This card is text only. The relay damage multiplier shown below is clamped to 0.5..3 for
    /// display; for example, a stored 5 reads as 3 and a stored 0.2 reads as 0.5.
    /// </summary>
    public class SoManhattanCard : ComponentCard<SoManhattanEffect>
    {
        protected override string Art { get { return "so_manhattan"; } }
        protected override string Section { get { return "STONE OCEAN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Manhattan Transfer"; }
        protected override string GetDescription()
        {
            // This uses the same 1..20 clamp as GetStats, so the description and the Relayed Shot
            // line show the same count.
            return "Stand. A drone floats toward the foe; every "
                + SoFmt.Ord(Mathf.Clamp(SoMoreCfg.MtEvery.Value, 1, 20)) + " shot refires from it.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Relayed Shot", SoFmt.Ord(Mathf.Clamp(SoMoreCfg.MtEvery.Value, 1, 20))),
                S.Good("Relay Damage", SoFmt.Mult(Mathf.Clamp(SoMoreCfg.MtDamageMult.Value, 0.5f, 3f))),
                S.Good("Auto-Aim", "Yes")
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }

    /// <summary>A hit locks the foe's memory: now and then a shot, jump or block is forgotten.</summary>
    public class SoJailHouseCard : ComponentCard<SoJailHouseEffect>
    {
        protected override string Art { get { return "so_jailhouse"; } }
        protected override string Section { get { return "STONE OCEAN"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Jail House Lock"; }
        protected override string GetDescription()
        {
            // One is added to the clamped memory count because the action after the kept ones is
            // the one forgotten. Memories 1..9 give 2..10, and the default 3 gives 4.
            return "Stand. Hits lock memory: every "
                + SoFmt.Ord(Mathf.Clamp(SoMoreCfg.JhMemories.Value, 1, 9) + 1)
                + " shot, jump or block is forgotten.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // The lock seconds and the per-foe cooldown are shown unclamped; the cooldown is
            // counted from the moment of the lock, as its description says.
            return new CardInfoStat[]
            {
                S.Good("Memory Lock", SoFmt.Secs(SoMoreCfg.JhSeconds.Value)),
                S.Good("Forgets", SoFmt.Ord(Mathf.Clamp(SoMoreCfg.JhMemories.Value, 1, 9) + 1)),
                S.Good("Per-Foe CD", SoFmt.Secs(SoMoreCfg.JhCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }
}
