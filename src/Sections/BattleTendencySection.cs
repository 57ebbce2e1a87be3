/*
 * Build first declares which cards need others through CardGate and then builds the nine card
 * types. OnBattleStart runs the same Clear that OnPointEnd uses before rearming effects, so within
 * a battle start the rearm steps always come after the clears. Every reset step goes through Try,
 * so a failing step is logged as a warning and the steps after it still run.
 */
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using StandverseCards.Core;
using StandverseCards.Sections.BattleTendency;
using UnboundLib.Cards;
using UnityEngine;

namespace StandverseCards.Sections
{
    /// <summary>
    /// BATTLE TENDENCY — builds the section's nine cards and resets their state at
    /// battle start and point end.
    /// </summary>
    internal static class BattleTendencySection
    {
        internal const string Name = "BATTLE TENDENCY";

        internal static void BindConfig(ConfigFile cfg) => BtCfg.Bind(cfg);

        internal static void Build()
        {
            CardGate.RequireAny("Red Stone of Aja",     "Hamon Breathing");
            CardGate.RequireAny("Divine Sandstorm",     "Stone Mask");
            CardGate.RequireAny("Boiling Blood Veins",  "Stone Mask");
            CardGate.RequireAny("Shining Arm Blades",   "Stone Mask");
            // PmExclusive is read here in Build; when it is on, the three Stone Mask cards are
            // declared mutually exclusive.
            if (BtCfg.PmExclusive.Value)
            {
                CardGate.Exclusive("Divine Sandstorm", "Boiling Blood Veins", "Shining Arm Blades");
            }

            // RequireEach takes two lists, here one card in each, where the RequireAny calls above
            // take a single prerequisite name.
            CardGate.RequireEach("Clacker Boomerang", new[] { "Clacker Volley" }, new[] { "Hamon Breathing" });
            CardGate.RequireEach("Bubble Launcher",   new[] { "Bubble Cutter" },  new[] { "Hamon Breathing" });

            CustomCard.BuildCard<BtClackerCard>();
            CustomCard.BuildCard<BtBubbleCard>();
            CustomCard.BuildCard<BtNextLineCard>();
            CustomCard.BuildCard<BtRedStoneCard>();
            CustomCard.BuildCard<BtSandstormCard>();
            CustomCard.BuildCard<BtVeinsCard>();
            CustomCard.BuildCard<BtBladesCard>();
            CustomCard.BuildCard<BtBoomerangCard>();
            CustomCard.BuildCard<BtLauncherCard>();
            Plugin.Log?.LogInfo("[BATTLE TENDENCY] Section built: 9 cards.");
        }

        internal static void OnBattleStart()
        {
            Clear();
            Try(() => BtClackerEffect.RearmAll());
            Try(() => BtSandstormEffect.RearmAll());
            Try(() => BtVeinsEffect.RearmAll());
            // Bubble effects have no static RearmAll, so each live BtBubbleEffect is found with
            // FindObjectsOfType and rearmed one at a time.
            Try(() => { foreach (var b in UnityEngine.Object.FindObjectsOfType<BtBubbleEffect>()) b.Rearm(); });
        }

        internal static void OnPointEnd() => Clear();

        private static void Clear()
        {
            Try(() => BtNextLineEffect.ResetAll());
            Try(() => BtClacker.ClearAll());
            Try(() => BtBubble.ClearAll());
            Try(() => BtSandstormFx.ClearAll());
        }

        /// <summary>
        /// The warning concatenates the exception itself rather than e.Message, so the stack trace
        /// is logged too.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[BATTLE TENDENCY] round reset: " + e); }
        }
    }
}
