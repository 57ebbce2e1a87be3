/*
 * Holds the tunable settings for the Diamond is Unbreakable Stands as static BepInEx config
 * entries, with one group of fields per Stand, and binds all of them in a single Bind call. Every
 * field is null until Bind runs with a ConfigFile, so Bind has to be called before any entry's
 * Value is read. Each entry takes its value from the config file when its section and key are
 * already there, and otherwise from the default passed to Bind. The description string is stored
 * with the entry and is the only place a unit, range or off value is stated.
 */
using BepInEx.Configuration;

namespace StandverseCards.Sections.Diamond
{
	// The Diamond is Unbreakable
	internal static class DiCfg
	{
		// Crazy Diamond
		internal static ConfigEntry<float> CdCooldown;
		/// <summary>
		/// Like every field in this class, this is a static reference that stays null until Bind
		/// assigns it, so reading CdRange.Value before Bind has run throws a
		/// NullReferenceException.
		/// </summary>
		internal static ConfigEntry<float> CdRange;
		internal static ConfigEntry<float> CdDamage;
		internal static ConfigEntry<float> CdKnock;
		internal static ConfigEntry<float> CdRestoreRadius;
		/// <summary>
		/// This is an int entry because its default in Bind is the int literal 3. Changing that
		/// literal to 3f would infer a float entry, and the assignment would no longer compile.
		/// </summary>
		internal static ConfigEntry<int> CdMaxShards;
		internal static ConfigEntry<float> CdShardDamage;
		internal static ConfigEntry<float> CdShardSpeed;
		internal static ConfigEntry<int> CdBounces;
		internal static ConfigEntry<float> CdHomingTurn;
		internal static ConfigEntry<float> CdHomingRange;
		// Dorarara
		internal static ConfigEntry<float> DoWindow;
		internal static ConfigEntry<float> DoCooldown;
		internal static ConfigEntry<int> DoHits;
		internal static ConfigEntry<float> DoSeconds;
		internal static ConfigEntry<float> DoDamage;
		internal static ConfigEntry<float> DoLength;
		internal static ConfigEntry<float> DoWidth;
		internal static ConfigEntry<float> DoFinalKnock;
		// Shining Diamond
		internal static ConfigEntry<float> SdCooldown;
		internal static ConfigEntry<int> SdHits;
		internal static ConfigEntry<float> SdSeconds;
		internal static ConfigEntry<float> SdDamage;
		internal static ConfigEntry<float> SdFinalKnock;
		internal static ConfigEntry<float> SdFuse;
		internal static ConfigEntry<int> SdMaxShards;
		// Killer Queen
		internal static ConfigEntry<float> KqDamage;
		internal static ConfigEntry<float> KqRadius;
		internal static ConfigEntry<float> KqSeconds;
		internal static ConfigEntry<float> KqReplant;
		internal static ConfigEntry<float> KqKnock;
		/// <summary>
		/// This is a bool entry bound from the literal true. In the config file it is read and
		/// written as true or false.
		/// </summary>
		internal static ConfigEntry<bool> KqUnblockable;
		internal static ConfigEntry<float> KqPrimeSeconds;
		internal static ConfigEntry<float> KqMineSeconds;
		internal static ConfigEntry<float> KqMineDamage;
		internal static ConfigEntry<float> KqMineRadius;
		internal static ConfigEntry<float> KqMineTrigger;
		// Sheer Heart Attack
		internal static ConfigEntry<float> ShaCooldown;
		internal static ConfigEntry<float> ShaRange;
		internal static ConfigEntry<float> ShaSpeed;
		internal static ConfigEntry<float> ShaTurn;
		internal static ConfigEntry<float> ShaDamage;
		internal static ConfigEntry<float> ShaLife;
		internal static ConfigEntry<float> ShaRadius;
		internal static ConfigEntry<float> ShaKnock;
		// Stray Cat
		internal static ConfigEntry<float> ScEvery;
		internal static ConfigEntry<float> ScSpeed;
		internal static ConfigEntry<float> ScTurn;
		internal static ConfigEntry<float> ScLife;
		internal static ConfigEntry<float> ScDamage;
		internal static ConfigEntry<float> ScRadius;
		internal static ConfigEntry<int> ScMax;
		// The Hand
		internal static ConfigEntry<float> HaCooldown;
		internal static ConfigEntry<float> HaReach;
		internal static ConfigEntry<float> HaWidth;
		internal static ConfigEntry<float> HaGap;
		internal static ConfigEntry<float> HaDamage;
		internal static ConfigEntry<bool> HaCarve;
		internal static ConfigEntry<float> HaCarveRadius;
		internal static ConfigEntry<float> HaCarveLength;
		internal static ConfigEntry<float> HaSelfPull;
		// Echoes Act 1
		internal static ConfigEntry<int> E1Booms;
		internal static ConfigEntry<float> E1Interval;
		internal static ConfigEntry<float> E1Damage;
		internal static ConfigEntry<float> E1Knock;
		internal static ConfigEntry<float> E1PerFoe;
		internal static ConfigEntry<float> E1HomingTurn;
		internal static ConfigEntry<float> E1HomingRange;
		// Echoes Act 2
		internal static ConfigEntry<float> E2PerFoe;
		internal static ConfigEntry<float> E2BoingDelay;
		internal static ConfigEntry<float> E2BoingLaunch;
		internal static ConfigEntry<float> E2BoingDamage;
		internal static ConfigEntry<float> E2SizzleInterval;
		internal static ConfigEntry<float> E2SizzleDamage;
		internal static ConfigEntry<int> E2SizzleTicks;
		internal static ConfigEntry<float> E2PadCooldown;
		internal static ConfigEntry<float> E2PadSeconds;
		internal static ConfigEntry<float> E2PadBounce;
		internal static ConfigEntry<float> E2PadLaunch;
		internal static ConfigEntry<float> E2PadDamage;
		internal static ConfigEntry<float> E2PadRadius;
		// Echoes Act 3
		internal static ConfigEntry<float> E3Cooldown;
		internal static ConfigEntry<float> E3Range;
		internal static ConfigEntry<float> E3Seconds;
		internal static ConfigEntry<float> E3Weight;
		internal static ConfigEntry<float> E3Bonus;
		internal static ConfigEntry<float> E3BulletRadius;
		// Heaven's Door
		internal static ConfigEntry<float> HdRadius;
		internal static ConfigEntry<float> HdCooldown;
		internal static ConfigEntry<float> HdBlockRange;
		internal static ConfigEntry<float> HdSilence;
		internal static ConfigEntry<float> HdFling;
		internal static ConfigEntry<float> HdDamage;
		// Red Hot Chili Pepper
		internal static ConfigEntry<int> RcHits;
		internal static ConfigEntry<float> RcPassive;
		internal static ConfigEntry<float> RcDamageMult;
		internal static ConfigEntry<float> RcSpeedMult;
		internal static ConfigEntry<float> RcChainRange;
		internal static ConfigEntry<float> RcChainDamage;
		internal static ConfigEntry<float> RcWindow;
		internal static ConfigEntry<float> RcZipCooldown;
		internal static ConfigEntry<float> RcZipRange;
		internal static ConfigEntry<float> RcZipDamage;
		// Bad Company
		internal static ConfigEntry<int> BcEvery;
		internal static ConfigEntry<int> BcShots;
		internal static ConfigEntry<float> BcDamage;
		internal static ConfigEntry<float> BcSpeed;
		internal static ConfigEntry<float> BcSpread;
		internal static ConfigEntry<float> BcRange;
		internal static ConfigEntry<float> BcWallCooldown;
		internal static ConfigEntry<float> BcWallReach;
		internal static ConfigEntry<float> BcWallWidth;
		// Harvest
		internal static ConfigEntry<int> HvAmmo;
		internal static ConfigEntry<float> HvReload;
		internal static ConfigEntry<int> HvStings;
		internal static ConfigEntry<float> HvStingDamage;
		internal static ConfigEntry<float> HvRange;
		internal static ConfigEntry<float> HvCooldown;
		internal static ConfigEntry<float> HvSeconds;
		internal static ConfigEntry<float> HvDrunkSeconds;
		internal static ConfigEntry<float> HvDrunkSway;
		internal static ConfigEntry<float> HvCarryCooldown;
		internal static ConfigEntry<float> HvCarrySeconds;
		internal static ConfigEntry<float> HvCarrySpeed;
		// Highway Star
		internal static ConfigEntry<float> HsEvery;
		internal static ConfigEntry<float> HsRange;
		internal static ConfigEntry<float> HsSpeedMult;
		internal static ConfigEntry<float> HsBaseRun;
		internal static ConfigEntry<float> HsChaseLife;
		internal static ConfigEntry<float> HsLatchSeconds;
		internal static ConfigEntry<float> HsDrainEvery;
		internal static ConfigEntry<float> HsDrain;
		// Ratt
		internal static ConfigEntry<float> RtCooldown;
		internal static ConfigEntry<float> RtSeconds;
		internal static ConfigEntry<float> RtEvery;
		internal static ConfigEntry<float> RtRange;
		internal static ConfigEntry<float> RtDamage;
		internal static ConfigEntry<float> RtSlow;
		internal static ConfigEntry<float> RtSlowSeconds;
		internal static ConfigEntry<float> RtSpeed;
		internal static ConfigEntry<float> RtPlantReach;
		// Enigma
		internal static ConfigEntry<float> EnSeconds;
		internal static ConfigEntry<float> EnPerFoe;
		internal static ConfigEntry<float> EnDamageTaken;

		/// <summary>
		/// Each call binds one field under a section named DIAMOND IS UNBREAKABLE followed by a
		/// dash and the Stand, with a key, a default and a description. BepInEx identifies a
		/// setting by its section and key together, so a key such as Cooldown can appear in many
		/// sections without clashing. Binding the same section and key again returns the entry that
		/// is already bound. Renaming a section or key string leaves any value stored under the old
		/// name unused, and the default applies instead.
		/// </summary>
		internal static void Bind(ConfigFile c)
		{
			// The generic type is inferred from the default literal. 3.0f gives
			// ConfigEntry<float>, which matches the field; dropping the f would infer int and
			// break the assignment.
			CdCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "Cooldown", 3.0f, "Seconds between block strikes.");
			CdRange = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "StrikeRange", 4.2f, "How far from you the Stand's homing fist reaches a foe.");
			// Per its description, 24 is a multiple of the gun damage and not a flat amount. The
			// same reading applies to every default below described as x your gun damage.
			CdDamage = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "StrikeDamage", 24f, "Strike damage (x your gun damage).");
			CdKnock = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "StrikeKnock", 16f, "Strike launch speed.");
			CdRestoreRadius = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "RestoreRadius", 4.5f, "Enemy bullets this close are restored back as diamond shards.");
			// No acceptable-value range is attached, so the file can hold 0 or a negative count
			// and Bind accepts it unchanged. By its description, the default 3 caps one block at
			// three shards.
			CdMaxShards = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "MaxShards", 3, "Most shards one block sends back.");
			CdShardDamage = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "ShardDamage", 12f, "Damage per shard (x your gun damage).");
			CdShardSpeed = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "ShardSpeed", 26f, "Shard flight speed.");
			// By its description, this value feeds a card stat rather than the Stand's own effect,
			// unlike the other Crazy Diamond settings.
			CdBounces = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "Bounces", 1, "Extra bullet bounces (card stat).");
			CdHomingTurn = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "BouncedHomingTurn", 300f, "Degrees per second a bounced bullet turns toward the nearest foe.");
			CdHomingRange = c.Bind("DIAMOND IS UNBREAKABLE - Crazy Diamond", "BouncedHomingRange", 16f, "Range a bounced bullet looks for a foe.");

			// By its description, two block presses 0.35 seconds apart still count as a double
			// tap, while presses 0.36 seconds apart do not.
			DoWindow = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "DoubleTapSeconds", 0.35f, "Max time between the two block presses.");
			DoCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "Cooldown", 5f, "Seconds between barrages.");
			// Hits and Seconds together set the barrage rate. 14 hits over 1.3 seconds averages
			// about 10.8 hits per second, so changing only one of the two also changes the rate.
			DoHits = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "Hits", 14, "Hits per barrage.");
			DoSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "Seconds", 1.3f, "Barrage length.");
			DoDamage = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "HitDamage", 3.5f, "Damage per hit (x your gun damage).");
			DoLength = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "Length", 3f, "Barrage reach in front of you.");
			DoWidth = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "Width", 2.2f, "Barrage width.");
			DoFinalKnock = c.Bind("DIAMOND IS UNBREAKABLE - Dorarara", "FinalKnock", 18f, "Launch speed of the last hit.");

			SdCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "Cooldown", 4f, "Seconds between block barrages.");
			// Shining Diamond keeps its own Hits and Seconds keys, separate from Dorarara's keys
			// of the same names. 18 hits over 1.4 seconds averages about 12.9 hits per second.
			SdHits = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "Hits", 18, "Hits per barrage.");
			SdSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "Seconds", 1.4f, "Barrage length.");
			SdDamage = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "HitDamage", 3.5f, "Damage per hit (x your gun damage).");
			SdFinalKnock = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "FinalKnock", 20f, "Launch speed of the last hit.");
			SdFuse = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "FuseSeconds", 1.2f, "The last hit fuses the foe in place (heavy) this long.");
			// Same key name as the Crazy Diamond MaxShards but bound in another section, so it is
			// a separate entry with its own default of 4.
			SdMaxShards = c.Bind("DIAMOND IS UNBREAKABLE - Shining Diamond", "MaxShards", 4, "Most restored shards one block sends back.");

			KqDamage = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "BombDamage", 30f, "Detonation damage (x your gun damage).");
			KqRadius = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "BlastRadius", 3f, "Detonation radius (other foes caught in it are hit too).");
			KqSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "BombSeconds", 6f, "A planted bomb fizzles after this long.");
			// By their descriptions, a planted bomb lasts 6 seconds and a new one can only be
			// planted 1.5 seconds after a detonation.
			KqReplant = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "ReplantDelay", 1.5f, "After a detonation, hits plant a new bomb only after this long.");
			KqKnock = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "BlastKnock", 14f, "Blast launch speed.");
			KqUnblockable = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "Unblockable", true, "The bomb goes off inside the target: it ignores block.");
			// By its description, the prime is granted only when block is pressed with no bomb
			// out, and it then lasts 5 seconds.
			KqPrimeSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "PrimedShotSeconds", 5f, "Block with no bomb out primes your next shot this long; where it lands becomes a touch bomb.");
			KqMineSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "TouchBombSeconds", 4f, "A touch bomb on the map lasts this long.");
			KqMineDamage = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "TouchBombDamage", 22f, "Touch bomb blast damage (x your gun damage, blockable).");
			KqMineRadius = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "TouchBombRadius", 2.4f, "Touch bomb blast radius.");
			// The trigger distance of 0.9 is smaller than the 2.4 blast radius. Going by the two
			// descriptions, a foe has to come within 0.9 to set the bomb off, but the blast then
			// reaches out to 2.4.
			KqMineTrigger = c.Bind("DIAMOND IS UNBREAKABLE - Killer Queen", "TouchBombTrigger", 0.9f, "A foe this close to a touch bomb sets it off.");

			// The file key LaunchEvery differs from the field name ShaCooldown. Users edit the
			// file key, so the key string, not the field name, is what must stay stable.
			ShaCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "LaunchEvery", 5f, "Seconds between tank launches (one tank at a time).");
			ShaRange = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Range", 18f, "The tank launches only at a foe this close.");
			ShaSpeed = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Speed", 7.5f, "Tank speed.");
			ShaTurn = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Turn", 220f, "Tank turn rate (degrees per second).");
			ShaDamage = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Damage", 22f, "Blast damage (x your gun damage).");
			ShaLife = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Life", 4.5f, "Seconds before an unexploded tank fizzles.");
			ShaRadius = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "BlastRadius", 2.5f, "Blast radius.");
			ShaKnock = c.Bind("DIAMOND IS UNBREAKABLE - Sheer Heart Attack", "Knock", 12f, "Blast launch speed.");

			// ScMax is bound before ScSpeed here, though it is declared after it. The order of
			// Bind calls has no effect on the values the entries receive.
			ScEvery = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "BubbleEvery", 0.5f, "Minimum seconds between bubbles released by your shots.");
			ScMax = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "MaxBubbles", 4, "Most bubbles alive at once.");
			ScSpeed = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "Speed", 4.5f, "Bubble drift speed.");
			ScTurn = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "Turn", 120f, "Bubble homing (degrees per second).");
			ScLife = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "Life", 5f, "Seconds before a bubble pops by itself.");
			ScDamage = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "Damage", 14f, "Blast damage per bubble (x your gun damage).");
			ScRadius = c.Bind("DIAMOND IS UNBREAKABLE - Stray Cat", "BlastRadius", 2.2f, "Blast radius per bubble.");

			HaCooldown = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "Cooldown", 4f, "Seconds between swipes.");
			HaReach = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "Reach", 10f, "Swipe length along your aim.");
			// Per its description this is a half-width, so the default 1.3 gives a swipe band 2.6
			// wide along the 10-unit reach.
			HaWidth = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "Width", 1.3f, "Swipe half-width (a foe inside is pulled).");
			HaGap = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "PullGap", 2f, "Where a pulled foe lands, in front of you.");
			HaDamage = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "GrazeDamage", 10f, "Damage to a pulled foe (x your gun damage).");
			HaCarve = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "EraseTerrain", true, "The swipe erases the map along its path.");
			HaCarveRadius = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "EraseRadius", 0.8f, "Width of the erased tunnel.");
			// The default erase length of 7 is shorter than the 10-unit swipe reach. These are
			// separate settings and neither is clamped to the other.
			HaCarveLength = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "EraseLength", 7f, "Length of the erased tunnel.");
			HaSelfPull = c.Bind("DIAMOND IS UNBREAKABLE - The Hand", "SelfPull", 6f, "No foe in the swipe: the space ahead is erased and you are pulled this far along your aim.");

			// By the descriptions, one stuck sound at the defaults deals 3 booms of 5, which
			// totals 15 times the gun damage.
			E1Booms = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "Booms", 3, "Booms per stuck sound.");
			E1Interval = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "BoomInterval", 0.55f, "Seconds between booms.");
			E1Damage = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "BoomDamage", 5f, "Damage per boom (x your gun damage).");
			E1Knock = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "BoomKnock", 5f, "Nudge per boom.");
			E1PerFoe = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "PerFoeCooldown", 2.5f, "Seconds before the same foe can get another sound.");
			// Bound in the Act 1 section, but its description applies it to a sound from any
			// Echoes act.
			E1HomingTurn = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "HomingTurn", 160f, "Degrees per second your bullets turn toward a foe carrying one of your sounds (any Echoes act).");
			E1HomingRange = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 1", "HomingRange", 18f, "Range at which your bullets hear a stuck sound.");

			// Same key as Act 1's PerFoeCooldown but in the Act 2 section, so the two are separate
			// entries and editing one leaves the other unchanged.
			E2PerFoe = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PerFoeCooldown", 2.5f, "Seconds before the same foe can get another sound.");
			E2BoingDelay = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "BoingDelay", 0.35f, "Seconds before BOING springs.");
			E2BoingLaunch = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "BoingLaunch", 55f, "BOING launch speed (up). Measured in game: 55 lifts about 3.4 units (a jump is 50).");
			E2BoingDamage = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "BoingDamage", 6f, "BOING damage (x your gun damage).");
			// Four ticks of 4 total 16 times the gun damage. With ticks 0.45 seconds apart, four
			// ticks have three gaps, which is 1.35 seconds from the first tick to the last.
			E2SizzleTicks = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "SizzleTicks", 4, "SIZZLE burn ticks.");
			E2SizzleInterval = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "SizzleInterval", 0.45f, "Seconds between burn ticks.");
			E2SizzleDamage = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "SizzleDamage", 4f, "Damage per burn tick (x your gun damage).");
			E2PadCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadCooldown", 3.5f, "Seconds between BOING pads (block).");
			E2PadSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadSeconds", 3.5f, "How long a BOING pad lasts.");
			E2PadBounce = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadBounce", 115f, "Upward speed the pad gives you. Measured in game: 24 lifted 1.1 units; 115 is about 7 (a held jump is 5.7).");
			E2PadLaunch = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadLaunch", 65f, "Upward launch of a foe who steps on the pad (65 lifts about 4 units).");
			E2PadDamage = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadDamage", 6f, "Damage to a foe who steps on the pad (x your gun damage).");
			E2PadRadius = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 2", "PadRadius", 1.3f, "Pad size (radius).");

			E3Cooldown = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "Cooldown", 4.5f, "Seconds between freezes.");
			E3Range = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "Range", 8f, "How far from the Stand a foe can be frozen.");
			E3Seconds = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "FreezeSeconds", 2f, "How long the foe stays heavy.");
			// The 0 to 1 range is stated only in the description. No acceptable-value range is
			// attached, so a value outside it in the file is accepted as is.
			E3Weight = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "Weight", 0.8f, "0..1: how hard the weight pins them (1 = can barely move).");
			// Per its description, 0.4 adds 40 percent, so a shot of 50 against a frozen foe
			// becomes 70.
			E3Bonus = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "ShotBonus", 0.4f, "Extra damage your bullets deal to a frozen foe (0.4 = +40%).");
			// By its description, 0 switches this bullet effect off instead of giving it zero
			// reach.
			E3BulletRadius = c.Bind("DIAMOND IS UNBREAKABLE - Echoes Act 3", "BulletRadius", 4f, "Enemy bullets this close to you turn heavy and drop (0 = off). Sheer Heart Attack tanks in range are pinned.");

			HdRadius = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "TriggerRange", 4f, "A foe this close is opened.");
			// Per its description, one cooldown is shared by the close-range opening and the block
			// opening. There is no second key for the block case.
			HdCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "Cooldown", 4.5f, "Seconds between openings (close-range and block share it).");
			// As with BulletRadius, the description makes 0 the off value for the block opening.
			HdBlockRange = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "BlockRange", 8f, "Block opens the nearest foe in sight this far away (0 = off).");
			HdSilence = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "SilenceSeconds", 1.4f, "Written command: they can't shoot for this long.");
			HdFling = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "FlingSpeed", 70f, "Written command: fly backwards at this speed (70 throws them about 4 units; 20 was a 1-unit shove).");
			HdDamage = c.Bind("DIAMOND IS UNBREAKABLE - Heavens Door", "Damage", 6f, "Damage when opened (x your gun damage).");

			RcHits = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "HitsToCharge", 3, "Bullet hits that fully charge the Stand.");
			// Per its description, 0 turns the passive charge off. The default 3 drains one charge
			// every 3 seconds.
			RcPassive = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "PassiveChargeSeconds", 3f, "The Stand also drains one charge from the air this often (0 = off).");
			// This is a plain multiplier on the lightning shot, 1.7 times its damage. ChainDamage
			// below is instead a multiple of the gun damage for each arc.
			RcDamageMult = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "BoltDamage", 1.7f, "Damage multiplier of the lightning shot.");
			RcSpeedMult = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "BoltSpeed", 2f, "Speed multiplier of the lightning shot.");
			RcChainRange = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ChainRange", 7f, "The bolt arcs to other foes this close to the hit.");
			RcChainDamage = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ChainDamage", 10f, "Damage of each arc (x your gun damage).");
			RcWindow = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ChargedSeconds", 6f, "A full charge waits this long for your next shot.");
			RcZipCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ZipCooldown", 4f, "Seconds between zips (block).");
			RcZipRange = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ZipRange", 7f, "How far a zip carries you along your aim (stops before walls).");
			RcZipDamage = c.Bind("DIAMOND IS UNBREAKABLE - Red Hot Chili Pepper", "ZipDamage", 10f, "Damage to foes you zip through (x your gun damage); each one adds a charge.");

			// An int entry. By its description, the default 3 fires a volley on the 3rd, 6th and
			// 9th trigger pull, and so on.
			BcEvery = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "VolleyEvery", 3, "Every Nth trigger pull fires a volley with it.");
			BcShots = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "SoldierShots", 5, "Bullets per volley.");
			BcDamage = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "ShotDamage", 6f, "Damage per soldier bullet (x your gun damage).");
			BcSpeed = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "ShotSpeed", 40f, "Soldier bullet speed.");
			// Per its description the 12 degrees is the total spread of the volley, not an angle
			// per side.
			BcSpread = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "Spread", 12f, "Volley spread (degrees, total).");
			BcRange = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "Range", 24f, "Soldier bullet range.");
			BcWallCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "WallCooldown", 3.5f, "Seconds between walls of steel (block).");
			BcWallReach = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "WallReach", 7f, "How far along your aim the wall of steel shoots down enemy bullets.");
			BcWallWidth = c.Bind("DIAMOND IS UNBREAKABLE - Bad Company", "WallWidth", 1.6f, "Half-width of the wall of steel.");

			HvAmmo = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "Ammo", 3, "Extra ammo (card stat).");
			// By its description this is a card stat multiplier, so 0.75 scales reload time to
			// three quarters.
			HvReload = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "ReloadTime", 0.75f, "Reload time multiplier (card stat).");
			// By the descriptions, one swarm attack at the defaults deals 8 stings of 3, which
			// totals 24 times the gun damage.
			HvStings = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "Stings", 8, "Stings per swarm attack.");
			HvStingDamage = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "StingDamage", 3f, "Damage per sting (x your gun damage).");
			HvRange = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "Range", 12f, "The swarm flies at the nearest foe this close.");
			HvCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "Cooldown", 3f, "Seconds between swarm attacks.");
			HvSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "SwarmSeconds", 1.2f, "How long the swarm stings.");
			// Per its description, 0 turns the drunk stagger off.
			HvDrunkSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "DrunkSeconds", 1.5f, "The stings inject alcohol: the foe staggers this long (0 = off).");
			HvDrunkSway = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "DrunkSway", 45f, "How hard a drunk foe staggers sideways.");
			HvCarryCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "CarryCooldown", 4.5f, "Seconds between carries (block).");
			HvCarrySeconds = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "CarrySeconds", 1.6f, "How long the swarm carries you (next to a wall it climbs it).");
			// By its description, 17 is nearly twice the roughly 9 a default player runs while
			// carried.
			HvCarrySpeed = c.Bind("DIAMOND IS UNBREAKABLE - Harvest", "CarrySpeed", 17f, "Run speed while carried (a default player runs about 9).");

			HsEvery = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "ChaseEvery", 3f, "Seconds between chases (one chase or latch at a time).");
			HsRange = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "Range", 14f, "Footprints chase the nearest foe this close (by scent: through walls).");
			// By the descriptions, chase speed is this multiple of the foe's run speed. For a
			// default-speed foe that is 11.6 times 1.4, about 16.2 units per second.
			HsSpeedMult = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "SpeedMult", 1.4f, "Chase speed as a multiple of the foe's run speed.");
			HsBaseRun = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "BaseRunSpeed", 11.6f, "Run speed of a default player (scaled by the foe's move speed stat). Measured in game: 11.65 units/s.");
			HsChaseLife = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "ChaseSeconds", 4f, "A chase that has not caught anyone fades after this long.");
			// A latch of 1.5 seconds with drains 0.3 seconds apart spans five drain intervals. At
			// 5 health per tick that is about 25 health drained, and healed by the same amount per
			// its description.
			HsLatchSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "LatchSeconds", 1.5f, "How long a caught foe stays latched (their block shakes it off).");
			HsDrainEvery = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "DrainEvery", 0.3f, "Seconds between drains while latched.");
			HsDrain = c.Bind("DIAMOND IS UNBREAKABLE - Highway Star", "Drain", 5f, "Health drained per tick (heals you the same).");

			RtCooldown = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "Cooldown", 4.5f, "Seconds between plants (block).");
			RtSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "Seconds", 4f, "How long a planted Ratt stays (one at a time).");
			// A Ratt lasting 4 seconds with darts 0.8 seconds apart spans five firing intervals.
			RtEvery = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "FireEvery", 0.8f, "Seconds between darts.");
			RtRange = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "Range", 18f, "Ratt fires at the nearest foe in sight this close.");
			RtDamage = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "DartDamage", 7f, "Dart damage (x your gun damage, blockable).");
			// Per its description, 0.2 makes a melted foe 20 percent slower, so a run speed of 10
			// drops to 8 for the 1-second melt.
			RtSlow = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "MeltSlow", 0.2f, "Melted foes move this much slower (0.2 = -20%).");
			RtSlowSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "MeltSeconds", 1f, "How long the melt slows.");
			RtSpeed = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "DartSpeed", 34f, "Dart speed (a dart bounces off one wall).");
			RtPlantReach = c.Bind("DIAMOND IS UNBREAKABLE - Ratt", "PlantReach", 3.5f, "Ratt is planted on the nearest surface this close (else under you).");

			// By its description, a fold of 0.7 seconds happens only when the foe blocks your
			// bullet, and PerFoeCooldown stops the same foe being folded again for 4 seconds.
			EnSeconds = c.Bind("DIAMOND IS UNBREAKABLE - Enigma", "FoldSeconds", 0.7f, "A foe who blocks your bullet is folded into paper this long (frozen, can not act).");
			EnPerFoe = c.Bind("DIAMOND IS UNBREAKABLE - Enigma", "PerFoeCooldown", 4f, "Seconds before the same foe can be folded again.");
			// Per its description, 0.5 halves damage taken while folded, so a 20-damage hit lands
			// as 10.
			EnDamageTaken = c.Bind("DIAMOND IS UNBREAKABLE - Enigma", "FoldedDamageTaken", 0.5f, "Damage a folded foe takes (0.5 = half: the paper shields them).");
		}
	}
}
