/*
 * Registers the JoJolion cards, one of them an upgrade of Soft & Wet, and resets their state
 * between rounds. Build tints each Stand, calls JlReturn.Hook, builds the cards and logs a
 * summary. Both round hooks call Clear, which releases world effects and runs JlReset at every
 * point end and battle start. It re-arms the Soft & Wet and Go Beyond effects only at battle
 * start.
 */
using BepInEx.Configuration;
using StandverseCards.Core;
using StandverseCards.Sections.JoJolion;
using UnboundLib.Cards;

/* JoJolion — Stand data from standverse-jojolion.html: eight Stands plus ONE
   upgrade card (Soft & Wet → "Go Beyond"). No Requires edges. */
namespace StandverseCards.Sections
{
    internal static class JoJolionSection
    {
        internal const string Name = "JOJOLION";

        internal static void BindConfig(ConfigFile cfg) => JoJolion.JlCfg.Bind(cfg);

        internal static void Build()
        {
            // Colors: each Stand card has its own tint.
            StandRules.Base("Soft & Wet", JoJolion.JlColors.Bubble);
            // Go Beyond is declared as an upgrade of the "Soft & Wet" base named on the line
            // above, using the same string.
            StandRules.Upgrade("Go Beyond", "Soft & Wet", JoJolion.JlColors.BubblePink);
            StandRules.Base("Paisley Park", new UnityEngine.Color(0.91f, 0.53f, 0.60f));
            StandRules.Base("Wonder of U", new UnityEngine.Color(0.78f, 0.88f, 0.74f));
            StandRules.Base("Nut King Call", JoJolion.JlColors.Nut);
            StandRules.Base("Fun Fun Fun", JoJolion.JlColors.Puppet);
            StandRules.Base("Speed King", JoJolion.JlColors.Heat);
            StandRules.Base("Doobie Wah!", JoJolion.JlColors.Dust);
            StandRules.Base("Vitamin C", JoJolion.JlColors.Melt);

            // Hook runs before any card is built, each time Build is called.
            JoJolion.JlReturn.Hook();

            CustomCard.BuildCard<JoJolion.JlSoftWetCard>();
            CustomCard.BuildCard<JoJolion.JlGoBeyondCard>();
            CustomCard.BuildCard<JoJolion.JlPaisleyParkCard>();
            CustomCard.BuildCard<JoJolion.JlWonderCard>();
            CustomCard.BuildCard<JoJolion.JlNutKingCard>();
            CustomCard.BuildCard<JoJolion.JlFunFunCard>();
            CustomCard.BuildCard<JoJolion.JlSpeedKingCard>();
            CustomCard.BuildCard<JoJolion.JlDoobieCard>();
            CustomCard.BuildCard<JoJolion.JlVitaminCard>();

            Plugin.Log?.LogInfo(
                $"[{Name}] Section built: 9 cards (8 Stands + 1 upgrade).");
        }

        // On Battle
        internal static void OnBattleStart()
        {
            // Steps inside Clear are guarded by Try, so this catch only logs failures outside
            // them, with the full exception.
            try { Clear(battleStart: true); }
            catch (System.Exception ex) { Plugin.Log?.LogWarning($"[{Name}] battle start: {ex}"); }
        }

        // On PointEnd
        internal static void OnPointEnd()
        {
            try { Clear(battleStart: false); }
            catch (System.Exception ex) { Plugin.Log?.LogWarning($"[{Name}] point end: {ex}"); }
        }

        // Per-round hygiene: world effects are released here, and re-armed
        // only at battle start.
        private static void Clear(bool battleStart)
        {
            Try(JoJolion.JlOrb.ClearAll);
            Try(JoJolion.JlSoftWet.Clear);
            Try(JoJolion.JlStatus.ClearAll);
            Try(JoJolion.JlMotion.Clear);
            Try(JoJolion.JlBubbleShield.ClearAll);
            Try(JoJolion.JlHeatSpot.ClearAll);
            Try(JoJolion.JlDustDevil.ClearAll);
            Try(JoJolion.JlPrintMark.ClearAll);
            // JlReset is the one step here that is told which hook called it.
            Try(() => JoJolion.JlReset.Run(battleStart));
            // Steps above this return run on both hooks; anything placed below it runs only at
            // battle start.
            if (!battleStart) return;
            Try(JoJolion.JlSoftWetEffect.RearmAll);
            Try(JoJolion.JlGoBeyondEffect.RearmAll);
        }

        // Per-hook guard — one failing step must not skip the rest of the
        // reset.
        private static void Try(System.Action a)
        {
            // Logs only ex.Message under a "reset_" plus method-name key, so the stack trace is
            // dropped. The outer catches, by contrast, log the whole exception.
            try { a(); }
            catch (System.Exception ex) { JoJolion.JlLog.Warn("reset_" + a.Method.Name, "Round reset: " + ex.Message); }
        }
    }
}
