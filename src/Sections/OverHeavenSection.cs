using System;
using BepInEx.Configuration;
using StandverseCards.Core;
using StandverseCards.Sections.OverHeaven;
using StandverseCards.Sections.SteelBallRun;
using UnboundLib.Cards;

/* The OVER HEAVEN section — card data from the source pool
 * standverse-over-heaven.html. Eight cards: the Stand Arrow plus seven
 * upgrades of existing Stands; Made in Heaven upgrades Whitesnake or
 * C-Moon. */
namespace StandverseCards.Sections
{
    internal static class OverHeavenSection
    {
        internal const string Name = "OVER HEAVEN";
        /// <summary>
        /// Guards the event subscriptions below so that several Build calls never attach the same
        /// handlers twice.
        /// </summary>
        static bool subscribed;

        internal static void BindConfig(ConfigFile cfg)
        {
            OverHeaven.OhCfg.Bind(cfg);
        }

        internal static void Build()
        {
            // The director is ensured first, before any upgrade, mover or hook that comes after it
            // is registered.
            OverHeaven.OhDirector.Ensure();

            // Per-card colors.
            StandRules.Upgrade("Gold Experience Requiem", "Gold Experience",
                new UnityEngine.Color(1.00f, 0.85f, 0.30f));                    // OH01 (gold)
            StandRules.Upgrade("Silver Chariot Requiem", "Silver Chariot",
                new UnityEngine.Color(0.82f, 0.85f, 1.00f));                    // OH02 (Requiem silver)
            StandRules.Upgrade("Bites the Dust", "Killer Queen",
                new UnityEngine.Color(1.00f, 0.50f, 0.75f));                    // OH03 (pink)
            StandRules.Upgrade("The World Over Heaven", "The World",
                new UnityEngine.Color(1.00f, 0.92f, 0.62f));                    // OH04 (gold-adjacent)
            // This overload takes several bases, so Made in Heaven counts as an upgrade of either
            // Whitesnake or C-Moon.
            StandRules.Upgrade("Made in Heaven", new[] { "Whitesnake", "C-Moon" },
                new UnityEngine.Color(0.55f, 0.85f, 1.00f));                    // OH05 (blue)
            StandRules.Upgrade("Tusk Act 4", "Tusk Act 1",
                new UnityEngine.Color(1.00f, 0.80f, 0.38f));                    // OH06 (amber)
            StandRules.Upgrade("D4C Love Train", "D4C",
                new UnityEngine.Color(1.00f, 0.96f, 0.84f));                           // OH08 (ivory)
            StandRules.OverHeaven(
                "Gold Experience Requiem", "Silver Chariot Requiem", "Bites the Dust",
                "The World Over Heaven", "Made in Heaven", "Tusk Act 4", "D4C Love Train");

            // Time-stop movers: The World Over Heaven and Tusk Act 4 from
            // config, plus per-player rules.
            TimeStop.RegisterMover("The World Over Heaven", UnityEngine.Mathf.Clamp01(OhCfg.TwMover.Value));
            TimeStop.RegisterMover("Tusk Act 4", UnityEngine.Mathf.Clamp01(OhCfg.TkMover.Value));
            // Per-player rules are added next to the fixed config movers above.
            TimeStop.RegisterMoverRule(OhMihEffect.MoverFor);
            TimeStop.RegisterMoverRule(OhTuskEffect.MoverFor);

            // Tusk Act 4 nails are not stopped by time stop.
            TimeStop.RegisterUnstoppable(e => OhShots.IsTuskNail(e.Go, e.Owner));
            OhCine.Init();

            // The world erase ignores dealers holding Gold Experience Requiem.
            StandCounters.RegisterEraseIgnorer(dealer => CardGate.Has(dealer, "Gold Experience Requiem"));

            // The registrations above are made on every Build, but these three handlers are
            // attached only once, through the flag, not by removing and re-adding them.
            if (!subscribed)
            {
                subscribed = true;
                StandCounters.ReturnedToZero += OhRotations.OnReturned;
                StandCounters.ReturnedToZero += OhBtdEffect.OnReturned;  // Bites the Dust
                SbTusk.NailLanded += OhTuskEffect.OnNailLanded;
            }

            // Requirements: the base Stand plus the Stand Arrow (and, for
            // Tusk Act 4 and D4C Love Train, one more card).
            CardGate.RequireEach("Gold Experience Requiem", new[] { "Gold Experience" }, new[] { "Stand Arrow" });
            CardGate.RequireEach("Silver Chariot Requiem", new[] { "Silver Chariot" }, new[] { "Stand Arrow" });
            CardGate.RequireEach("Bites the Dust", new[] { "Killer Queen" }, new[] { "Stand Arrow" });
            CardGate.RequireEach("The World Over Heaven", new[] { "The World" }, new[] { "Stand Arrow" });
            CardGate.RequireEach("Made in Heaven", new[] { "Whitesnake", "C-Moon" }, new[] { "Stand Arrow" });
            // Each extra array is a further condition, so Tusk Act 4 needs Tusk Act 1 and also
            // both Stand Arrow and Golden Spin.
            CardGate.RequireEach("Tusk Act 4", new[] { "Tusk Act 1" }, new[] { "Stand Arrow", "Golden Spin" });
            CardGate.RequireEach("D4C Love Train", new[] { "D4C" }, new[] { "Stand Arrow", "Saint's Corpse" });

            OhShots.Register();

            CustomCard.BuildCard<OverHeaven.OhArrowCard>();
            CustomCard.BuildCard<OverHeaven.OhGerCard>();
            CustomCard.BuildCard<OverHeaven.OhScrCard>();      // Silver Chariot Requiem
            CustomCard.BuildCard<OverHeaven.OhBtdCard>();
            CustomCard.BuildCard<OverHeaven.OhTwohCard>();
            CustomCard.BuildCard<OverHeaven.OhMihCard>();      // C-Moon + Whitesnake
            CustomCard.BuildCard<OverHeaven.OhTuskCard>();
            CustomCard.BuildCard<OverHeaven.OhLoveTrainCard>();

            Plugin.Log?.LogInfo(
                $"[{Name}] Section built: 8 cards (StandGun kinds arrow {OhShots.ArrowKind}, " +
                $"stand {OhShots.StandKind}).");
        }

        // On Battle
        internal static void OnBattleStart()
        {
            try { Clear(battleStart: true); }
            catch (Exception ex) { Plugin.Log?.LogWarning($"[{Name}] battle start: {ex}"); }
        }

        // On PointEnd
        internal static void OnPointEnd()
        {
            try { Clear(battleStart: false); }
            catch (Exception ex) { Plugin.Log?.LogWarning($"[{Name}] point end: {ex}"); }
        }

        // The section round pass: reset, re-arm at battle start, then clear
        // the per-round registries.
        static void Clear(bool battleStart)
        {
            // The reset runs first and cinematics are re-armed straight after it at battle start;
            // the registry clears below run at both battle start and point end.
            Try(() => OhReset.Run(battleStart));
            if (battleStart)
            {
                Try(OhCine.Rearm);
            }

            // EndAll gets the flag so Love Train can end differently at battle start and at point
            // end.
            Try(() => OhLoveTrainEffect.EndAll(battleStart));
            Try(OhLock.ReleaseAll);
            Try(OhAura.ClearAll);
            Try(OhHistory.ClearAll);
            Try(OhRotations.ClearAll);
            Try(OhMirror.ClearAll);
            Try(OhPass.ClearAll);
        }

        // Per-step isolation, matching siblings
        // (a throwing step must not skip the remaining clears).
        static void Try(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                OhLog.Warn(
                    "clear_" + a.Method.Name, "Round reset: " + ex);
            }
        }
    }
}
