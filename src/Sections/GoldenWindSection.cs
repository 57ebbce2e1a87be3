/*
 * Build registers seven base Stands and the Purple Haze Feedback upgrade, each with a tint colour,
 * and declares card prerequisites. It then registers three gun kinds, builds sixteen card types
 * and logs the three kind values. Battle start and point end both run the same Clear, which makes
 * six reset calls; the string passed in only labels warnings. Each call runs in its own try, so
 * one that fails is logged and the rest continue.
 */
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using StandverseCards.Core;
using StandverseCards.Sections.GoldenWind;
using UnboundLib.Cards;
using UnityEngine;

namespace StandverseCards.Sections
{
    // GOLDEN WIND — registers the section's Stands, the Purple Haze upgrade and the card
    // prerequisites, builds its sixteen cards, and clears their state at battle start and
    // point end.
    internal static class GoldenWindSection
    {
        internal const string Name = "GOLDEN WIND";

        internal static void BindConfig(ConfigFile cfg) => GwCfg.Bind(cfg);

        internal static void Build()
        {
            // Each tint is given as RGB only, so Color's alpha stays at 1; Gold Experience and Sex
            // Pistols use close but different yellows.
            StandRules.Base("Gold Experience",  new Color(1.00f, 0.80f, 0.25f));
            StandRules.Base("Sticky Fingers",   new Color(0.55f, 0.72f, 1.00f));
            StandRules.Base("Sex Pistols",      new Color(1.00f, 0.85f, 0.35f));
            StandRules.Base("Purple Haze",      new Color(0.70f, 0.35f, 1.00f));
            StandRules.Base("Moody Blues",      new Color(0.60f, 0.55f, 1.00f));
            StandRules.Base("Aerosmith",        new Color(1.00f, 0.50f, 0.20f));
            StandRules.Base("Spice Girl",       new Color(1.00f, 0.55f, 0.78f));
            // The upgrade names Purple Haze as its base and passes its colour through the named
            // argument tint.
            StandRules.Upgrade("Purple Haze Feedback", "Purple Haze",
                tint: new Color(1.00f, 0.45f, 0.85f));

            CardGate.RequireAny("Muda Muda Muda",      "Gold Experience");
            CardGate.RequireAny("Arrivederci",         "Sticky Fingers");
            CardGate.RequireAny("Bullet Relay",        "Sex Pistols");
            CardGate.RequireAny("Volare Via",          "Aerosmith");
            CardGate.RequireEach("Ari Ari Ari",        new[] { "Sticky Fingers" }, new[] { "Arrivederci" });
            // Pistols Formation needs both Sex Pistols and Tetraphobia; Tetraphobia itself is
            // built below with no gate declared here.
            CardGate.RequireEach("Pistols Formation",  new[] { "Sex Pistols" },    new[] { "Tetraphobia" });

            // The kinds are registered before the closing log line, which prints PistolKind,
            // LuckyKind and CapsuleKind.
            GwSexPistols.RegisterKind();
            GwTetraphobia.RegisterKind();
            GwPurpleHaze.RegisterKind();

            CustomCard.BuildCard<GwGoldExperienceCard>();
            CustomCard.BuildCard<GwStickyFingersCard>();
            CustomCard.BuildCard<GwSexPistolsCard>();
            CustomCard.BuildCard<GwPurpleHazeCard>();
            CustomCard.BuildCard<GwMoodyBluesCard>();
            CustomCard.BuildCard<GwAerosmithCard>();
            CustomCard.BuildCard<GwSpiceGirlCard>();
            CustomCard.BuildCard<GwTetraphobiaCard>();
            CustomCard.BuildCard<GwLadybugCard>();
            CustomCard.BuildCard<GwMudaCard>();
            CustomCard.BuildCard<GwArrivederciCard>();
            CustomCard.BuildCard<GwBulletRelayCard>();
            CustomCard.BuildCard<GwFeedbackCard>();
            CustomCard.BuildCard<GwVolareViaCard>();
            CustomCard.BuildCard<GwAriAriCard>();
            CustomCard.BuildCard<GwFormationCard>();
            Plugin.Log?.LogInfo("[GOLDEN WIND] Section built: 16 cards (gun kinds "
                + $"{GwSexPistols.PistolKind}/{GwTetraphobia.LuckyKind}/{GwPurpleHaze.CapsuleKind}).");
        }

        /// <summary>
        /// The two hooks differ only in their label; a failure at point end logs "[GOLDEN WIND]
        /// point end: " followed by the exception.
        /// </summary>
        internal static void OnBattleStart() => Clear("battle start");
        internal static void OnPointEnd()    => Clear("point end");

        private static void Clear(string when)
        {
            Try(when, () => GwTechnique.ResetAll());
            Try(when, () => GwBlockTechnique.ResetAll());
            Try(when, () => GwArrivederci.ClearAll());
            Try(when, () => GwZipMarks.ClearAll());
            Try(when, () => GwAura.ClearAll());
            Try(when, () => GwTransient.ClearAll());
        }

        /// <summary>
        /// The exception is concatenated whole, so the logged text includes its stack trace.
        /// </summary>
        private static void Try(string when, Action a)
        {
            try { a(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[GOLDEN WIND] " + when + ": " + e); }
        }
    }
}
