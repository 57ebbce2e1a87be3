/*
 * Registers and resets the Steel Ball Run section. BindConfig binds the section's config groups.
 * Build registers stand colours and upgrade chains, a time-stop mover, card gates and effect
 * hooks, then builds the cards, registers three more card groups and logs a summary. OnBattleStart
 * and OnPointEnd both funnel into Clear, which resets each subsystem in turn and also rearms some
 * effects at battle start.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnboundLib.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Sections.SteelBallRun;

namespace StandverseCards.Sections {
    internal static class SteelBallRunSection {
        internal const string Name = "STEEL BALL RUN";

        /// <summary>
        /// Build reads SbP7Cfg.DwMover.Value, so these config groups need to be bound before Build
        /// runs.
        /// </summary>
        internal static void BindConfig(ConfigFile cfg) {
            SbCfg.Bind(cfg); SbMoreCfg.Bind(cfg); SbP7Cfg.Bind(cfg); SbPwCfg.Bind(cfg); SbSbrCfg.Bind(cfg); SbGyroCfg.Bind(cfg);
        }

        internal static void Build() {
            SbRunner.Ensure();

            StandRules.Base("Tusk Act 1", SbColors.TuskPink);
            // Act 2 upgrades Act 1 and Act 3 upgrades Act 2, forming a three-step chain that
            // starts from the Tusk Act 1 base.
            StandRules.Upgrade("Tusk Act 2", "Tusk Act 1", new Color(1f, 0.78f, 0.50f, 1f));
            StandRules.Upgrade("Tusk Act 3", "Tusk Act 2", new Color(0.95f, 0.60f, 1f, 1f));
            StandRules.Base("D4C", SbColors.Navy);
            StandRules.Base("Scary Monsters", SbColors.Dino);
            StandRules.Base("Mandom", SbColors.Watch);
            StandRules.Base("Tubular Bells", SbColors.Balloon);
            StandRules.Base("Cream Starter", SbColors.Flesh);
            StandRules.Base("Chocolate Disco", SbColors.Grid);
            StandRules.Base("The World (Diego)", SbColors.Diego);
            StandRules.Base("20th Century Boy", SbColors.Armor);
            StandRules.Base("Catch the Rainbow", SbColors.RainBow);
            StandRules.Base("Hey Ya!", SbColors.Lucky);
            // Clamp01 keeps the configured mover value within 0 to 1, so a setting of 1.5 becomes
            // 1 and -0.2 becomes 0.
            TimeStop.RegisterMover("The World (Diego)", Mathf.Clamp01(SbP7Cfg.DwMover.Value));

            // Gates
            CardGate.RequireAny("Wrecking Ball", new[] { "Golden Spin" });
            CardGate.RequireAny("Ball Breaker", new[] { "Golden Spin" });
            // Golden Rotation is gated on two groups: one listing the three Tusk acts and one
            // holding only Golden Spin.
            CardGate.RequireEach("Golden Rotation", new[] {
                new[] { "Tusk Act 1", "Tusk Act 2", "Tusk Act 3" },
                new[] { "Golden Spin" },
            });

            // These registrations run before the BuildCard calls, and the summary log reads
            // SbTubularBells.BalloonKind and SbLucky.Kind after they are set.
            SbSpin.Register();
            SbTubularBells.RegisterKind();
            SbLucky.Register();
            SbReturn.Hook();

            CustomCard.BuildCard<SbTuskAct1Card>();
            CustomCard.BuildCard<SbTuskAct2Card>();
            CustomCard.BuildCard<SbTuskAct3Card>();
            CustomCard.BuildCard<SbGoldenSpinCard>();
            CustomCard.BuildCard<SbWreckingCard>();
            CustomCard.BuildCard<SbD4CCard>();
            CustomCard.BuildCard<SbScaryCard>();
            CustomCard.BuildCard<SbMandomCard>();
            CustomCard.BuildCard<SbTubularBellsCard>();
            CustomCard.BuildCard<SbGoldenRotationCard>();
            CustomCard.BuildCard<SbBallBreakerCard>();
            CustomCard.BuildCard<SbCreamStarterCard>();
            CustomCard.BuildCard<SbChocolateDiscoCard>();
            CustomCard.BuildCard<SbDiegoWorldCard>();
            CustomCard.BuildCard<SbTwentiethBoyCard>();
            CustomCard.BuildCard<SbRainbowCard>();
            CustomCard.BuildCard<SbHeyYaCard>();

            SbPw.Register();
            SbSbr.Register();
            SbGyro.Register();

            Plugin.Log?.LogInfo($"[{Name}] Section built: 29 cards (16 Stands + 2 upgrades, 2 Spin cards, 2 combos, 3 D4C cards, Saint's Corpse, 3 Gyro cards; balloon kind {SbTubularBells.BalloonKind}, lucky kind {SbLucky.Kind}).");
        }

        internal static void OnBattleStart() {
            // The catch turns any exception into a logged warning, so a reset failure does not
            // propagate out of the battle-start hook.
            try { Clear(battleStart: true); } catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] battle start: {e}"); }
        }

        internal static void OnPointEnd() {
            try { Clear(battleStart: false); } catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] point end: {e}"); }
        }

        /// <summary>
        /// Each reset is wrapped in its own Try, so one throwing subsystem does not skip the ones
        /// after it. Some resets receive battleStart so they can tell a new battle from a point
        /// end.
        /// </summary>
        private static void Clear(bool battleStart) {
            Try(() => SbOrb.ClearAll());
            Try(() => SbNeedleOrb.ClearAll());
            Try(() => SbTuskAct3Effect.ResetAll(battleStart));
            Try(() => SbD4CEffect.ResetAll(battleStart));
            Try(() => SbDrill.Clear());
            Try(() => SbTusk.Clear());
            Try(() => SbSpin.Clear());
            Try(() => SbHistory.Clear());
            Try(() => SbMotion.Clear());
            Try(() => SbPlayerFx.ClearAll());
            Try(() => SbHold.Clear());
            Try(() => SbResets.ResetAll(battleStart));
            Try(() => SbPw.Clear(battleStart));
            Try(() => SbSbr.Clear(battleStart));
            Try(() => SbGyro.Clear(battleStart));
            // At point end the method returns here, so the four rearm calls below run only at
            // battle start.
            if (!battleStart) return;       // rearming only happens at battle start
            Try(() => SbWreckingEffect.RearmAll());
            Try(() => SbMandomEffect.RearmAll());
            Try(() => SbTubularBells.RearmAll());
            Try(() => SbPlayerFx.RearmScary());
        }

        /// <summary>
        /// Only the exception message is logged under the "reset" tag, and execution continues with
        /// the next step.
        /// </summary>
        private static void Try(Action a) { try { a(); } catch (Exception e) { SbLog.Warn("reset", "Round reset: " + e.Message); } }
    }
}
