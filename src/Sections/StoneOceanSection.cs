/*
 * Registers and resets the Stone Ocean section. BindConfig binds its two config groups. Build sets
 * stand colours and two upgrades, adds card gates, registers gun kinds and a driver, builds the
 * cards and logs the gun kind ids. OnPointEnd only runs Clear, while OnBattleStart runs Clear and
 * then rearms or resets several effects, each in its own guarded call.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnboundLib.Cards;
using StandverseCards.Core;
using StandverseCards.Sections.StoneOcean;

namespace StandverseCards.Sections {
    internal static class StoneOceanSection {
        internal const string Name = "STONE OCEAN";

        internal static void BindConfig(ConfigFile cfg) {
            SoCfg.Bind(cfg);
            SoMoreCfg.Bind(cfg);
        }

        internal static void Build() {
            StandRules.Base("Stone Free", new Color(0.35f, 0.72f, 1f));
            StandRules.Base("Weather Report", new Color(0.8f, 0.88f, 1f));
            StandRules.Base("Whitesnake", new Color(0.8f, 0.72f, 0.98f));
            StandRules.Base("Foo Fighters", new Color(0.3f, 0.95f, 0.65f));
            StandRules.Base("Diver Down", new Color(0.62f, 0.38f, 0.95f));
            // Heavy Weather upgrades Weather Report and C-Moon upgrades Whitesnake, and both bases
            // are registered first.
            StandRules.Upgrade("Heavy Weather", "Weather Report", new Color(1f, 0.82f, 0.55f));
            StandRules.Upgrade("C-Moon", "Whitesnake", new Color(0.4f, 1f, 0.55f));
            StandRules.Base("Jumpin' Jack Flash", SoColors.Space);
            StandRules.Base("Kiss", SoColors.Kiss);
            StandRules.Base("Manhattan Transfer", SoColors.Relay);
            StandRules.Base("Jail House Lock", SoColors.Lock);
            // Foo Fighters is only offered while no other weapon is owned
            CardGate.RequireRule("Foo Fighters", p => !SoGunRule.OwnsOtherWeapon(p));

            CardGate.RequireAny("String Barrier", new[] { "Stone Free" });
            CardGate.RequireAny("Frog Rain", new[] { "Weather Report" });
            // Stone Ocean needs both Stone Free and Green Dolphin Street, and Memory Disc below
            // needs Whitesnake and Stand Disc.
            CardGate.RequireEach("Stone Ocean", new[] { new[] { "Stone Free" }, new[] { "Green Dolphin Street" } });
            CardGate.RequireEach("Memory Disc", new[] { new[] { "Whitesnake" }, new[] { "Stand Disc" } });

            // These registrations come before the cards are built, and the summary log reads
            // SoDiscRip.Kind and SoManhattanEffect.Kind that they provide.
            SoDiscRip.Register();
            SoManhattanEffect.Register();
            SoDriver.Ensure();

            CustomCard.BuildCard<SoStoneFreeCard>();
            CustomCard.BuildCard<SoWeatherReportCard>();
            CustomCard.BuildCard<SoWhitesnakeCard>();
            CustomCard.BuildCard<SoFooFightersCard>();
            CustomCard.BuildCard<SoDiverDownCard>();
            CustomCard.BuildCard<SoStandDiscCard>();
            CustomCard.BuildCard<SoDolphinCard>();
            CustomCard.BuildCard<SoHeavyWeatherCard>();
            CustomCard.BuildCard<SoCMoonCard>();

            CustomCard.BuildCard<SoStringBarrierCard>();
            CustomCard.BuildCard<SoFrogRainCard>();
            CustomCard.BuildCard<SoStoneOceanCard>();
            CustomCard.BuildCard<SoMemoryDiscCard>();

            CustomCard.BuildCard<SoJumpinJackFlashCard>();
            CustomCard.BuildCard<SoKissCard>();
            CustomCard.BuildCard<SoManhattanCard>();
            CustomCard.BuildCard<SoJailHouseCard>();

            Plugin.Log?.LogInfo($"[{Name}] Section built: 17 cards (gun kinds: Whitesnake Disc {SoDiscRip.Kind}, Manhattan Relay {SoManhattanEffect.Kind}).");
        }

        internal static void OnBattleStart() {
            try {
                // Clearing runs first, so the rearm and reset calls that follow start from emptied
                // state.
                Clear();
                // Each effect has its own try with a named log tag, so one failing rearm does not
                // skip the rest.
                try { SoStoneFreeEffect.RearmAll(); } catch (Exception e) { SoLog.Warn("Stone Free", e); }
                try { SoStoneOceanEffect.RearmAll(); } catch (Exception e) { SoLog.Warn("Green Dolphin", e); }
                try { SoDolphinEffect.RearmAll(); } catch (Exception e) { SoLog.Warn("Green Dolphin rearm", e); }
                try { SoHeavyWeatherEffect.ResetAll(); } catch (Exception e) { SoLog.Warn("Heavy Weather", e); }
                try { SoCMoonEffect.ResetAll(); } catch (Exception e) { SoLog.Warn("C-Moon", e); }
                try { SoFrogRainEffect.RearmAll(); } catch (Exception e) { SoLog.Warn("Frog Rain", e); }
                try { SoFooFightersEffect.RearmAll(); } catch (Exception e) { SoLog.Warn("Foo Fighters", e); }
            } catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] battle start: {e}"); }
        }

        internal static void OnPointEnd() {
            // A point end only clears state, and rearming is left to battle start.
            try { Clear(); } catch (Exception e) { Plugin.Log?.LogWarning($"[{Name}] point end: {e}"); }
        }

        private static void Clear() {
            // Motion is cleared before the cages, and SoCage.ClearAll destroys the cage visuals
            // and empties its list.
            Try(() => SoMotion.ClearAll());
            Try(() => SoCage.ClearAll());
            Try(() => SoFx.ClearAll());
            Try(() => SoStringBarrierEffect.ResetAll());
            Try(() => SoWeatherReportEffect.ResetAll());
            Try(() => SoWhitesnakeEffect.ResetAll());
            Try(() => SoDiverDownEffect.ResetAll());
            Try(() => SoStandDiscEffect.ResetAll());
            Try(() => SoMemoryDiscEffect.ResetAll());
            Try(() => SoMove.ClearAll());
            Try(() => SoKiss.ResetAll());
            Try(() => SoJumpinJackFlash.ResetAll());
            Try(() => SoManhattanEffect.ResetAll());
            Try(() => SoJailHouseEffect.ResetAll());
            Try(() => SoMemory.ClearAll());
        }

        /// <summary>
        /// Exceptions are logged under "Round reset", and the remaining clear steps still run.
        /// </summary>
        private static void Try(Action a) { try { a(); } catch (Exception e) { SoLog.Warn("Round reset", e); } }
    }
}
