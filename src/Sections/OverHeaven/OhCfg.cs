/*
 * Declares the tunable numbers of the OVER HEAVEN cards as BepInEx config entries and resets them
 * when the section's defaults are retuned. Bind must run once with the plugin's ConfigFile before
 * any field is read, since the static fields stay null until then. Each entry is made through the
 * private Bind helper, which also records it in a local list; after all are bound, a stored
 * SectionVersion below the constant resets every recorded entry to its default, writes the new
 * version and saves. The version entry itself is bound outside that list, so it is never reset.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace StandverseCards.Sections.OverHeaven
{
    internal static class OhCfg
    {
        // Bump when defaults are RETUNED; every OVER HEAVEN value returns to its new default
        // on an update (.cfg hand-edits outside OVER HEAVEN persist).
        private const int SectionVersion = 4;

        /// <summary>
        /// Each field group is bound in Bind under the section of one card; these go under "OVER
        /// HEAVEN - Stand Arrow".
        /// </summary>
        internal static ConfigEntry<float> ArDamage, ArBulletSpeed, ArEvery, ArShotDamage, ArShotSpeed;
        /// <summary>
        /// By GerMinHit's description and default 5, a 3-damage poison tick leaves Return to Zero
        /// unused while a 5-damage hit uses it.
        /// </summary>
        internal static ConfigEntry<float> GerRecharge, GerRewind, GerMinHit, GerShotDamage, GerHoming, GerSilence;
        internal static ConfigEntry<int> GerShots;
        /// <summary>
        /// ScrAttackSpeed multiplies the attack cooldown, so the default 0.8 gives 1 / 0.8 = 1.25
        /// times the fire rate, the +25% its description states.
        /// </summary>
        internal static ConfigEntry<float> ScrAttackSpeed, ScrBulletSpeed, ScrCooldown, ScrRange, ScrDaze, ScrMirror;
        internal static ConfigEntry<float> ScrShotDamage, ScrShotSpeed;
        internal static ConfigEntry<int> ScrShots;
        internal static ConfigEntry<int> BtdCharges;
        /// <summary>
        /// BtdMinHealth is a share of max health: with 0.5 and 100 max health the player comes back
        /// with at least 50.
        /// </summary>
        internal static ConfigEntry<float> BtdRewind, BtdMinHealth, BtdInvulnerable;
        /// <summary>
        /// BtdBomb is scaled by the gun damage multiplier, so the default 45 with a multiplier of 2
        /// deals 90.
        /// </summary>
        internal static ConfigEntry<float> BtdBomb, BtdFuse, BtdLaunch;
        /// <summary>
        /// TwCooldown counts from the end of a stop, so with the defaults 3 + 3 a new stop can
        /// start every 6 seconds, as its description states.
        /// </summary>
        internal static ConfigEntry<float> TwCooldown, TwSeconds, TwPunch, TwRange, TwLaunch;
        /// <summary>
        /// Reality Overwrite heals the damage taken in the last TwHealWindow seconds up to
        /// TwHealCap: with the defaults, 55 taken over 3 seconds gives back 40.
        /// </summary>
        internal static ConfigEntry<float> TwHealWindow, TwHealCap, TwShotDamage, TwHoming, TwMover;
        /// <summary>
        /// MhAttackSpeed also multiplies the cooldown, so 0.5 gives 1 / 0.5 = 2 times the fire rate
        /// while accelerated.
        /// </summary>
        internal static ConfigEntry<float> MhCooldown, MhSeconds, MhAttackSpeed, MhMove, MhBulletSpeed;
        /// <summary>
        /// By their descriptions, an enemy bullet within MhSlowRange 8 moves at MhSlow 0.6 of its
        /// speed, so 50 becomes 30.
        /// </summary>
        internal static ConfigEntry<float> MhSlowRange, MhSlow, MhMover;
        /// <summary>
        /// Horse Power defaults: a point starts at 0.5, and the passive fill of 6 seconds for a
        /// full meter covers the other half in 0.5 × 6 = 3 seconds standing still, the "about 3s"
        /// of its description.
        /// </summary>
        internal static ConfigEntry<float> TkChargeSeconds, TkPassiveSeconds, TkStartCharge, TkRunShare, TkFallSpeed;
        /// <summary>
        /// By their descriptions, a rotation deals TkTickDamage per stack every TkTickGap seconds,
        /// so two stacks at the defaults give 2 × 6 / 0.5 = 24 damage per second before the gun
        /// damage multiplier.
        /// </summary>
        internal static ConfigEntry<float> TkShotDamage, TkBlockShare, TkTickDamage, TkTickGap, TkDrag, TkMover;
        internal static ConfigEntry<float> TkWallSeconds, TkWallSpeed;
        internal static ConfigEntry<int> TkStacks;
        /// <summary>
        /// With TkPerHit 0.25, four landed hits fill an empty meter on hits alone.
        /// </summary>
        internal static ConfigEntry<float> TkPerHit, TkFallBoost, TkSeekTurn;
        internal static ConfigEntry<bool> TkBreakStops, TkCollapseDomains;
        /// <summary>
        /// By the descriptions, a 100-damage hit at LtRedirect 1 would send 100 to the enemy, cut
        /// to 80 by LtRedirectCap; between trains LtPassive 0.15 sends 6 of a 40-damage hit back to
        /// its dealer.
        /// </summary>
        internal static ConfigEntry<float> LtCooldown, LtSeconds, LtRedirect, LtRedirectCap, LtPassive;
        /// <summary>
        /// LtMisfortune is flat damage scaled by the gun damage multiplier: with a multiplier of
        /// 1.5, 6 × 1.5 = 9 per hit.
        /// </summary>
        internal static ConfigEntry<float> LtShotDamage, LtMisfortune;

        /// <summary>
        /// The list passed to every helper call collects exactly the keys that the version check at
        /// the end may reset.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Only entries added to this list are reset on a version bump; an entry bound with
            // c.Bind directly keeps its stored value.
            var mine = new List<ConfigEntryBase>();
            // Keys such as BulletSpeedMultiplier and Cooldown repeat across cards but stay
            // distinct entries because their sections differ.
            ArDamage = Bind(c, "OVER HEAVEN - Stand Arrow", "DamageMultiplier", 1.15f,
                "Gun damage multiplier (card stat).", mine);
            ArBulletSpeed = Bind(c, "OVER HEAVEN - Stand Arrow", "BulletSpeedMultiplier", 1.25f,
                "Bullet speed multiplier (card stat).", mine);
            ArEvery = Bind(c, "OVER HEAVEN - Stand Arrow", "ArrowShotEvery", 3.5f,
                "Seconds after an arrow shot before your next shot is a golden arrow again.", mine);
            ArShotDamage = Bind(c, "OVER HEAVEN - Stand Arrow", "ArrowShotDamageMultiplier", 1.5f,
                "Damage multiplier of the golden arrow shot.", mine);
            ArShotSpeed = Bind(c, "OVER HEAVEN - Stand Arrow", "ArrowShotSpeedMultiplier", 1.35f,
                "Speed multiplier of the golden arrow shot.", mine);

            GerRecharge = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "Recharge", 4f,
                "Seconds after a Return to Zero before the next one is ready.", mine);
            GerRewind = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "AttackerRewindSeconds", 2f,
                "The attacker is sent back to where they were this many seconds ago.", mine);
            GerMinHit = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "MinimumHit", 5f,
                "Hits smaller than this (poison ticks...) don't use up Return to Zero. Infinite Rotation always does.", mine);
            GerSilence = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "AttackerStandSilenceSeconds", 1f,
                "The returned attacker's Stand is silenced this long: no block, armed Stand shots dropped.", mine);
            // The int literal makes the helper's T int, matching the ConfigEntry<int> field; a
            // float literal here would not compile against that field.
            GerShots = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "RequiemShots", 4,
                "Shots empowered after each Return to Zero (gold, homing).", mine);
            GerShotDamage = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "RequiemShotDamageMultiplier", 1.4f,
                "Damage multiplier of the Requiem shots.", mine);
            GerHoming = Bind(c, "OVER HEAVEN - Gold Experience Requiem", "RequiemShotTurnDegrees", 260f,
                "How hard Requiem shots home (degrees per second).", mine);

            ScrAttackSpeed = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "AttackCooldownMultiplier", 0.8f,
                "Gun attack cooldown multiplier (card stat; 0.8 = +25% fire rate).", mine);
            ScrBulletSpeed = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "BulletSpeedMultiplier", 1.3f,
                "Bullet speed multiplier (card stat).", mine);
            ScrCooldown = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "SoulSwapCooldown", 4.5f,
                "Seconds between soul swaps (block triggers it).", mine);
            ScrRange = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "SoulSwapRange", 16f,
                "You swap places with the nearest enemy within this range.", mine);
            ScrDaze = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "DazeSeconds", 0.3f,
                "The swapped enemy's input is locked this long.", mine);
            ScrMirror = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "SwappedSoulSeconds", 1.5f,
                "Then their soul is swapped this long: their left/right and aim are mirrored.", mine);
            ScrShots = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "RapierShots", 4,
                "Shots empowered after each swap.", mine);
            ScrShotDamage = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "RapierShotDamageMultiplier", 1.35f,
                "Damage multiplier of the rapier shots.", mine);
            ScrShotSpeed = Bind(c, "OVER HEAVEN - Silver Chariot Requiem", "RapierShotSpeedMultiplier", 1.4f,
                "Speed multiplier of the rapier shots.", mine);

            BtdCharges = Bind(c, "OVER HEAVEN - Bites the Dust", "RewindsPerPoint", 1,
                "Killing blows undone per point (1..3).", mine);
            BtdRewind = Bind(c, "OVER HEAVEN - Bites the Dust", "RewindSeconds", 2f,
                "You go back to where you were (and the health you had) this many seconds ago.", mine);
            BtdMinHealth = Bind(c, "OVER HEAVEN - Bites the Dust", "MinimumHealth", 0.5f,
                "You come back with at least this share of max health.", mine);
            BtdInvulnerable = Bind(c, "OVER HEAVEN - Bites the Dust", "InvulnerableSeconds", 1f,
                "Invulnerability after the rewind.", mine);
            BtdBomb = Bind(c, "OVER HEAVEN - Bites the Dust", "BombDamage", 45f,
                "Damage of the bomb planted on whoever dealt the killing blow, times your gun damage multiplier. It ignores block once the fuse has burnt.", mine);
            BtdFuse = Bind(c, "OVER HEAVEN - Bites the Dust", "BombFuseSeconds", 1f,
                "Seconds before the bomb goes off.", mine);
            BtdLaunch = Bind(c, "OVER HEAVEN - Bites the Dust", "BombLaunch", 20f,
                "Speed the bomb throws the enemy at.", mine);

            TwCooldown = Bind(c, "OVER HEAVEN - The World Over Heaven", "Cooldown", 3f,
                "Seconds after a time stop ENDS before the next one (block triggers it; 3 s stop + 3 s = The World's 6 s cycle).", mine);
            TwSeconds = Bind(c, "OVER HEAVEN - The World Over Heaven", "TimeStopSeconds", 3f,
                "How long time stays stopped (the Stand core caps it at 3).", mine);
            TwPunch = Bind(c, "OVER HEAVEN - The World Over Heaven", "OverwritePunchDamage", 50f,
                "Damage of the reality-overwrite punch (ignores block), times your gun damage multiplier.", mine);
            TwRange = Bind(c, "OVER HEAVEN - The World Over Heaven", "OverwritePunchRange", 9f,
                "The punch hits the nearest enemy within this range.", mine);
            TwLaunch = Bind(c, "OVER HEAVEN - The World Over Heaven", "OverwritePunchLaunch", 22f,
                "Speed the punch throws the enemy at when time resumes.", mine);
            TwHealWindow = Bind(c, "OVER HEAVEN - The World Over Heaven", "RealityOverwriteSeconds", 3f,
                "A landed punch also overwrites your wounds: it heals the damage you took in this many seconds.", mine);
            TwHealCap = Bind(c, "OVER HEAVEN - The World Over Heaven", "RealityOverwriteHealCap", 40f,
                "Most health one Reality Overwrite gives back.", mine);
            TwShotDamage = Bind(c, "OVER HEAVEN - The World Over Heaven", "OverwriteShotDamageMultiplier", 1.4f,
                "Damage multiplier of every shot fired while time is stopped.", mine);
            TwHoming = Bind(c, "OVER HEAVEN - The World Over Heaven", "OverwriteShotTurnDegrees", 420f,
                "How hard those shots home once time resumes (degrees per second).", mine);
            TwMover = Bind(c, "OVER HEAVEN - The World Over Heaven", "MoveInEnemyTimeStops", 1f,
                "Share (0..1) of an ENEMY's time stop at the end of which you can already move (1 = never frozen).", mine);

            MhCooldown = Bind(c, "OVER HEAVEN - Made in Heaven", "Cooldown", 5f,
                "Seconds after an acceleration ENDS before the next one (block triggers it).", mine);
            MhSeconds = Bind(c, "OVER HEAVEN - Made in Heaven", "AccelerateSeconds", 3.5f,
                "How long time accelerates.", mine);
            MhAttackSpeed = Bind(c, "OVER HEAVEN - Made in Heaven", "AttackCooldownMultiplier", 0.5f,
                "Gun attack cooldown multiplier while accelerated (0.5 = twice the fire rate).", mine);
            MhMove = Bind(c, "OVER HEAVEN - Made in Heaven", "MovementSpeedMultiplier", 1.8f,
                "Movement speed multiplier while accelerated.", mine);
            MhBulletSpeed = Bind(c, "OVER HEAVEN - Made in Heaven", "BulletSpeedMultiplier", 1.5f,
                "Speed multiplier of the shots fired while accelerated.", mine);
            MhSlowRange = Bind(c, "OVER HEAVEN - Made in Heaven", "EnemyBulletSlowRange", 8f,
                "While accelerated, enemy bullets within this distance of you...", mine);
            MhSlow = Bind(c, "OVER HEAVEN - Made in Heaven", "EnemyBulletSpeedMultiplier", 0.6f,
                "...move at this share of their speed (time runs differently for you).", mine);
            MhMover = Bind(c, "OVER HEAVEN - Made in Heaven", "MoveInEnemyTimeStops", 0.5f,
                "Share (0..1) of an enemy's time stop you can move in; while accelerated you are never frozen.", mine);

            TkChargeSeconds = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerSeconds", 3f,
                "Seconds of momentum alone (a full-speed run on the ground or in the air, a wall ride; falls count faster) that fill Horse Power. Full: hold fire and press block to fire the Infinite Rotation. It never fills in an enemy time stop.", mine);
            TkPassiveSeconds = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerPassiveSeconds", 6f,
                "Seconds Horse Power takes to fill on its own, standing still (like a domain's meter); momentum and landed hits fill it faster.", mine);
            TkStartCharge = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerAtPointStart", 0.5f,
                "Share of Horse Power every point starts with (0.5 with the defaults: ready about 3s in, like a domain).", mine);
            TkRunShare = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerRunShare", 0.8f,
                "Share of full running speed that counts as momentum on the ground.", mine);
            TkFallSpeed = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerFallSpeed", 14f,
                "Falling at least this fast counts as momentum (a fall from a height).", mine);
            TkShotDamage = Bind(c, "OVER HEAVEN - Tusk Act 4", "InfiniteShotDamageMultiplier", 1.6f,
                "Damage multiplier of the Infinite Rotation shot.", mine);
            TkBlockShare = Bind(c, "OVER HEAVEN - Tusk Act 4", "BlockPierceDamageShare", 1f,
                "Share (0..1) of the Infinite Rotation shot's damage that lands through a block or a Stand guard (the rotation starts anyway).", mine);
            TkTickDamage = Bind(c, "OVER HEAVEN - Tusk Act 4", "RotationDamage", 6f,
                "Infinite Rotation: damage per stack every RotationGap (ignores block), times your gun damage multiplier. Lasts the rest of the point.", mine);
            TkTickGap = Bind(c, "OVER HEAVEN - Tusk Act 4", "RotationGap", 0.5f,
                "Seconds between Infinite Rotation hits.", mine);
            TkStacks = Bind(c, "OVER HEAVEN - Tusk Act 4", "RotationMaxStacks", 2,
                "Infinite Rotation stacks per target (another landed shot adds one).", mine);
            TkDrag = Bind(c, "OVER HEAVEN - Tusk Act 4", "RotationDrag", 3.5f,
                "Speed the rotation drags its target back toward the spot the shot hit.", mine);
            TkMover = Bind(c, "OVER HEAVEN - Tusk Act 4", "MoveInEnemyTimeStops", 0.6f,
                "Share (0..1) of an enemy's time stop you can move in (all of it while Horse Power is full). The Infinite Rotation shot and its rotation never stop.", mine);
            TkWallSeconds = Bind(c, "OVER HEAVEN - Tusk Act 4", "WallRideSeconds", 1.5f,
                "Hold toward a wall in the air to ride up it (along a ceiling): this long per landing.", mine);
            TkWallSpeed = Bind(c, "OVER HEAVEN - Tusk Act 4", "WallRideSpeedMultiplier", 1f,
                "Wall ride speed as a share of your running speed.", mine);
            TkPerHit = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerPerHit", 0.25f,
                "Share of Horse Power each fingernail or spin hole hit you land adds on top of the fill (it fills on its own too).", mine);
            TkFallBoost = Bind(c, "OVER HEAVEN - Tusk Act 4", "HorsePowerFallMultiplier", 1.6f,
                "A fall from a height fills Horse Power this many times faster than running.", mine);
            TkSeekTurn = Bind(c, "OVER HEAVEN - Tusk Act 4", "InfiniteShotHomingTurn", 720f,
                "Degrees per second the Infinite Rotation shot turns toward its foe (it flies through walls and terrain).", mine);
            // Bool entries go through the same helper, so they are reset on a version bump like
            // the numbers.
            TkBreakStops = Bind(c, "OVER HEAVEN - Tusk Act 4", "InfiniteShotBreaksTimeStops", true,
                "The Infinite Rotation shot can be fired inside an enemy time stop with a full Horse Power, flies in it, and a hit on the time stopper ends their stop at once.", mine);
            TkCollapseDomains = Bind(c, "OVER HEAVEN - Tusk Act 4", "InfiniteShotCollapsesDomains", true,
                "A hit of the Infinite Rotation shot on an enemy with a domain open (Jujutsu Kaisen) collapses the domain.", mine);

            LtCooldown = Bind(c, "OVER HEAVEN - D4C Love Train", "Cooldown", 5f,
                "Seconds between Love Trains (block triggers it).", mine);
            LtSeconds = Bind(c, "OVER HEAVEN - D4C Love Train", "Seconds", 3f,
                "How long the wall of light lasts (its timer pauses while you are frozen in a time stop).", mine);
            LtRedirect = Bind(c, "OVER HEAVEN - D4C Love Train", "RedirectFraction", 1f,
                "Share of every hit you'd take that lands on your enemy instead (ignores block). Tusk Act 4 goes through.", mine);
            LtRedirectCap = Bind(c, "OVER HEAVEN - D4C Love Train", "RedirectCap", 80f,
                "Most damage one redirected hit can deal.", mine);
            LtPassive = Bind(c, "OVER HEAVEN - D4C Love Train", "SaintsCorpseShare", 0.15f,
                "Between trains, this share of each enemy hit on you is redirected to its dealer.", mine);
            LtShotDamage = Bind(c, "OVER HEAVEN - D4C Love Train", "MisfortuneShotDamageMultiplier", 1.2f,
                "Damage multiplier of your shots during the Love Train.", mine);
            LtMisfortune = Bind(c, "OVER HEAVEN - D4C Love Train", "MisfortuneHitDamage", 6f,
                "Extra damage (ignores block) when one of those shots hits, times your gun damage multiplier.", mine);

            // Bound straight on c rather than through the helper, so it is absent from mine and
            // keeps its value; its default 0 means a file without this key counts as older than
            // any SectionVersion.
            var version = c.Bind("OVER HEAVEN - Config", "SectionVersion", 0,
                "Internal. Lets updates reset OVER HEAVEN's tuned defaults.");
            // Example: a file saved at version 3 with Recharge edited to 6 has that edit put back
            // to 4 here; the stored version becomes 4, so on the next launch 4 < 4 is false and
            // later edits are kept. A first launch also passes this check, but every value is then
            // already its default.
            if (version.Value < SectionVersion)
            {
                // BoxedValue lets one loop assign entries of different types (float, int, bool)
                // from their untyped defaults.
                foreach (var entry in mine)
                    entry.BoxedValue = entry.DefaultValue;
                // Raising the stored version after the reset makes this migration run once per
                // section version.
                version.Value = SectionVersion;
                // Writes the reset values and the new version to the .cfg file at once.
                c.Save();
                Plugin.Log?.LogInfo($"[OVER HEAVEN] Config defaults updated to section version {SectionVersion}.");
            }
        }

        /// <summary>
        /// Generic so each field keeps its own entry type; it returns the entry from
        /// ConfigFile.Bind unchanged after recording it in mine.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(ConfigFile c, string section, string key, T value, string description,
            List<ConfigEntryBase> mine)
        {
            var entry = c.Bind(section, key, value, description);
            mine.Add(entry);
            return entry;
        }
    }
}
