/*
 * Binds every section's settings, moves stored values forward through numbered config versions,
 * then starts the map, patch and cutscene support. Awake binds first and migrates second, so every
 * key exists when the migration reads or resets it. Start runs after Awake: it builds the card
 * sections and registers two game-mode hooks. Each hook passes the same event to the core, the
 * counters and each section in a fixed order, and all of that work finishes synchronously.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Maps;
using StandverseCards.Sections;
using StandverseCards.Sections.Stardust;
using StandverseCards.Sections.SteelBallRun;
using StandverseCards.Sections.OverHeaven;
using StandverseCards.Sections.StandFusion;

namespace StandverseCards
{
    // UnboundLib is required; MapsExtended is optional and only used by the stage support.
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("io.olavim.rounds.mapsextended", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    // 13 sections on 11 card categories (one per JoJo part, plus OVER HEAVEN and STAND FUSION).
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// ModId is also the Harmony instance id used in Awake.
        /// </summary>
        public const string ModId = "com.dalvovik.rounds.standversecards";
        public const string ModName = "Standverse Cards";
        public const string Version = "0.5.0";

        // Test build: every Standverse card is Common.
        public const bool AllCommon = true;

        internal static Plugin Instance;
        internal static ManualLogSource Log;

        // Volume of this mod's sounds, on top of the game's SFX slider.
        internal static ConfigEntry<float> SoundVolume;

        /// <summary>
        /// Raise this with each new migration step. A stored version below it runs the matching
        /// blocks once and is then stamped with this value.
        /// </summary>
        private const int ConfigVersion = 5;

        // Config versions: when an update moves tuned defaults, values still at the old default move
        // with them; values that had been edited stay.

        internal static CardInfo.Rarity Rarity(CardInfo.Rarity normal) { return AllCommon ? CardInfo.Rarity.Common : normal; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            SoundVolume = Config.Bind("Sound", "Volume", 1f, "Volume of this mod's sounds, on top of the game's SFX slider.");

            // These bindings must come before the version check, because the reset below walks
            // Config.Keys and only sees entries that are already bound.
            StandCore.BindConfig(Config);
            StardustSection.BindConfig(Config);
            StardustFoesSection.BindConfig(Config);
            DiamondSection.BindConfig(Config);
            GoldenWindSection.BindConfig(Config);
            GoldenWindFoesSection.BindConfig(Config);
            StoneOceanSection.BindConfig(Config);
            SteelBallRunSection.BindConfig(Config);
            JoJolionSection.BindConfig(Config);
            JoJolandsSection.BindConfig(Config);
            OverHeavenSection.BindConfig(Config);
            StandFusionSection.BindConfig(Config);
            PhantomBloodSection.BindConfig(Config);
            BattleTendencySection.BindConfig(Config);

            // A config with no Meta entry reads 0 here and gets the full reset. A new install does
            // too, and there the reset only rewrites defaults.
            var cfgVersion = Config.Bind("Meta", "ConfigVersion", 0, "Internal. Lets updates reset tuned defaults.");
            if (cfgVersion.Value < 1)
            {
                // Unversioned config: move the whole file to the current defaults once.
                foreach (var def in new List<ConfigDefinition>(Config.Keys))
                {
                    // Skipping Meta keeps ConfigVersion itself from being reset before it is
                    // stamped below.
                    if (def.Section == "Meta") continue;
                    Config[def].BoxedValue = Config[def].DefaultValue;
                }
            }
            else if (cfgVersion.Value < 2)
            {
                // v1->v2: stop durations off their old defaults.
                MoveDefault(ScCfg.TwStopSeconds, 1.6f);
                MoveDefault(ScCfg.PwStopSeconds, 1.6f);
                MoveDefault(SbP7Cfg.DwStop, 1.4f);
                MoveDefault(OhCfg.TwSeconds, 2.5f);
                MoveDefault(SfCfg.ZwStopSeconds, 2.5f);
            }
            // The steps after the reset add up. A stored version 2 skips the first two blocks and
            // runs the v2->v3, v3->v4 and v4->v5 steps in turn. Version 0 gets only the full
            // reset, since its values are already the current defaults.
            if (cfgVersion.Value >= 1 && cfgVersion.Value < 3)
            {
                // v2->v3: Requiem's heal floors at 1, and its safe window moves off its old default.
                var reqHealV3 = SbPwCfg.NvHealth;
                // Raises any heal below 1 to exactly 1, whatever the default was; for example, 0.5
                // becomes 1. A null entry is skipped.
                if (reqHealV3 != null && reqHealV3.Value < 1f) reqHealV3.Value = 1f;
                MoveDefault(SbPwCfg.NvSafe, 0.6f);
            }
            if (cfgVersion.Value >= 1 && cfgVersion.Value < 4)
            {
                // v3->v4: OVER HEAVEN and STAND FUSION cooldowns off their old defaults.
                MoveDefault(OhCfg.TwCooldown, 5f);
                MoveDefault(SfCfg.ZwCooldown, 5f);
            }
            if (cfgVersion.Value >= 1 && cfgVersion.Value < 5)
            {
                // v4->v5: Tier-2 hole damage and crawl speed off their old defaults.
                MoveDefault(SbCfg.T2HoleDamage, 16f);
                MoveDefault(SbCfg.T2CrawlSpeed, 9f);
            }
            // Saves only when the stamp changes, so an up-to-date config is not rewritten on every
            // launch.
            if (cfgVersion.Value < ConfigVersion)
            {
                cfgVersion.Value = ConfigVersion;
                Config.Save();
            }

            MapKit.Init(this, Config, Logger, "StandverseCards");

            // PatchAll applies every Harmony patch class in this assembly. That includes the
            // prefix that skips WeaponHandler.Attack while a live claim holds the trigger.
            new Harmony(ModId).PatchAll();
            Cine.Init(this, "sv");
            ScCine.Init(this);

            if (AllCommon) Logger.LogWarning("TEST BUILD: every Standverse card is Common.");
        }

        /// <summary>Moves a setting still at a previous default to the current default.</summary>
        private static void MoveDefault(ConfigEntry<float> entry, float oldDefault)
        {
            // Approximately allows for small float differences. For example, TwStopSeconds stored
            // as 1.6 moves to its current default, while an edited 2.0 stays. Null entries are
            // ignored.
            if (entry != null && Mathf.Approximately(entry.Value, oldDefault)) entry.Value = (float)entry.DefaultValue;
        }

        private void Start()
        {
            // Core setup runs ahead of every section build, and MapKit.Start runs after all of
            // them.
            StandCore.Init();
            StardustSection.Build();
            StardustFoesSection.Build();
            DiamondSection.Build();
            GoldenWindSection.Build();
            GoldenWindFoesSection.Build();
            StoneOceanSection.Build();
            SteelBallRunSection.Build();
            JoJolionSection.Build();
            JoJolandsSection.Build();
            OverHeavenSection.Build();
            StandFusionSection.Build();
            PhantomBloodSection.Build();
            BattleTendencySection.Build();
            MapKit.Start();
            // Both hooks are added once here, and UnboundLib runs them as coroutines at each
            // battle start and point end.
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);

            Logger.LogInfo($"{ModName} {Version} loaded: 13 section folders, 11 card categories (one per JoJo part, plus OVER HEAVEN and STAND FUSION).");
        }

        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            StandCore.OnBattleStart();
            // The counters are reset here and again in OnPointEnd, so each point starts counting
            // from zero.
            StandCounters.ResetPoint();
            StardustSection.OnBattleStart();
            StardustFoesSection.OnBattleStart();
            DiamondSection.OnBattleStart();
            GoldenWindSection.OnBattleStart();
            GoldenWindFoesSection.OnBattleStart();
            StoneOceanSection.OnBattleStart();
            SteelBallRunSection.OnBattleStart();
            JoJolionSection.OnBattleStart();
            JoJolandsSection.OnBattleStart();
            OverHeavenSection.OnBattleStart();
            StandFusionSection.OnBattleStart();
            PhantomBloodSection.OnBattleStart();
            BattleTendencySection.OnBattleStart();
            // The hook signature needs an IEnumerator; yield break ends it right after the
            // synchronous calls.
            yield break;
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            // Follows OnBattleStart section for section, in the same order.
            StandCore.OnPointEnd();
            StandCounters.ResetPoint();
            StardustSection.OnPointEnd();
            StardustFoesSection.OnPointEnd();
            DiamondSection.OnPointEnd();
            GoldenWindSection.OnPointEnd();
            GoldenWindFoesSection.OnPointEnd();
            StoneOceanSection.OnPointEnd();
            SteelBallRunSection.OnPointEnd();
            JoJolionSection.OnPointEnd();
            JoJolandsSection.OnPointEnd();
            OverHeavenSection.OnPointEnd();
            StandFusionSection.OnPointEnd();
            PhantomBloodSection.OnPointEnd();
            BattleTendencySection.OnPointEnd();
            yield break;
        }
    }
}
