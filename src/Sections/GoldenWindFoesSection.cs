/*
 * Registers the second Golden Wind card folder and resets its round state. Build tints each Stand,
 * declares which cards gate others, registers two shot kinds, wires the King Crimson skipped-hit
 * handler, then builds the cards and logs a summary. OnBattleStart and OnPointEnd both go through
 * Clear, which runs every per-round reset one step at a time through Try. Battle start then
 * re-arms the card effects after that pass. Name prefixes the section's Plugin.Log lines.
 */
using BepInEx.Configuration;
using StandverseCards.Core;
using StandverseCards.Sections.GoldenWindFoes;
using UnboundLib.Cards;

/* Parallel second folder — the "foes" half of Golden Wind.
 * Stand data: standverse-golden-wind.html FOES section. The section shares
 * its name ("GOLDEN WIND") with its twin. It builds 17 cards: 11 Stands,
 * 3 techniques and 3 combos. */
namespace StandverseCards.Sections
{
    internal static class GoldenWindFoesSection
    {
        internal const string Name = "GOLDEN WIND";

        /// <summary>
        /// Hands the plugin's ConfigFile to GfCfg.Bind; the section keeps no settings of its own.
        /// </summary>
        internal static void BindConfig(ConfigFile cfg)
        {
            GoldenWindFoes.GfCfg.Bind(cfg);
        }

        /// <summary>
        /// The steps run in this order for a reason. Colors and gates are set first. The shot kinds
        /// are registered before the summary log reads their Kind values. The handler and driver
        /// are in place before any card is built.
        /// </summary>
        internal static void Build()
        {
            StandRules.Base("Kraft Work", new UnityEngine.Color(0.62f, 0.67f, 0.38f)); // W01 (pastel khaki)
            StandRules.Base("Metallica",
                GoldenWindFoes.GfColors.Iron); // W02 (metallic silver)
            StandRules.Base("White Album",
                GoldenWindFoes.GfColors.Ice); // W04/W06 (pastel ice blue)
            StandRules.Base("Notorious B.I.G",
                GoldenWindFoes.GfColors.Flesh); // W05 (pastel flesh)
            StandRules.Base("King Crimson",
                new UnityEngine.Color(0.86f, 0.10f, 0.22f)); // W07 (crimson)
            StandRules.Base("Beach Boy",
                GoldenWindFoes.GfColors.Reel); // W09 (pastel aqua reel)
            StandRules.Base("The Grateful Dead",
                GoldenWindFoes.GfColors.Aging); // W10 (pastel rust)
            StandRules.Base("Man in the Mirror",
                GoldenWindFoes.GfColors.Mirror); // W07b
            StandRules.Base("Green Day",
                GoldenWindFoes.GfColors.Mold); // W10-green (pastel green)
            StandRules.Base("Oasis",
                GoldenWindFoes.GfColors.Mud); // W11 (pastel olive)
            StandRules.Base("Little Feet",
                GoldenWindFoes.GfColors.Shrink); // W12

            // Conditional techniques (one Stand card each).
            CardGate.RequireAny("Gently Weeps", "White Album");          // W04
            CardGate.RequireAny("Iron Camouflage", "Metallica");         // W02
            CardGate.RequireAny("Fixed Footing", "Kraft Work");          // W01

            // Combined cards: the Stand and its technique.
            CardGate.RequireEach("Absolute Zero",
                new[] { "White Album" }, new[] { "Gently Weeps" });
            CardGate.RequireEach("Razor Ambush",
                new[] { "Metallica" }, new[] { "Iron Camouflage" });
            CardGate.RequireEach("Fixed Bullet Hail",
                new[] { "Kraft Work" }, new[] { "Fixed Footing" });

            // StandGun kinds.
            GoldenWindFoes.GfKingCrimsonShots.Register();
            GoldenWindFoes.GfMirrorShots.Register();

            // Unsubscribe first so a rebuild never doubles the handler.
            StandCounters.ErasedHitSkipped -=
                GoldenWindFoes.GfKingCrimsonEffect.SkippedFx;
            // In C#, removing a handler that was never added does nothing. The first Build is
            // therefore unaffected, and on a later Build this pair still leaves exactly one
            // subscription.
            StandCounters.ErasedHitSkipped +=
                GoldenWindFoes.GfKingCrimsonEffect.SkippedFx;
            GoldenWindFoes.GfDriver.Ensure();

            // There is one BuildCard per card class, seventeen in all, which matches the count the
            // summary log states. Adding or removing a card means updating that message too.
            CustomCard.BuildCard<GoldenWindFoes.GfKraftWorkCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfMetallicaCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfWhiteAlbumCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfNotoriousBigCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfKingCrimsonCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfGentlyWeepsCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfIronCamouflageCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfFixedFootingCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfAbsoluteZeroCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfRazorAmbushCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfFixedBulletHailCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfBeachBoyCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfGratefulDeadCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfManInTheMirrorCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfGreenDayCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfOasisCard>();
            CustomCard.BuildCard<GoldenWindFoes.GfLittleFeetCard>();

            // When Plugin.Log is null the whole call is skipped, including the interpolation, so
            // the Kind properties are not read.
            Plugin.Log?.LogInfo(
                $"[{Name}] Second folder built: 17 cards (11 Stands, 3 techniques, 3 combos; " +
                $"crimson kind {GoldenWindFoes.GfKingCrimsonShots.Kind}, mirror kind " +
                $"{GoldenWindFoes.GfMirrorShots.Kind}).");
        }

        // On Battle: one reset pass for the section's round state.
        internal static void OnBattleStart()
        {
            // Every step already runs under Try, so this catch only sees failures outside those
            // wrappers, for example one thrown by the warning logger itself.
            try
            {
                Clear(battleStart: true);
                // Arming runs after Clear.
                Try(GoldenWindFoes.GfKraftWork.RearmAll);
                Try(GoldenWindFoes.GfFixedFooting.RearmAll);
                Try(GoldenWindFoes.GfGentlyWeeps.RearmAll);
                Try(GoldenWindFoes.GfAbsoluteZero.RearmAll);
                Try(GoldenWindFoes.GfNotoriousBig.RearmAll);
                Try(GoldenWindFoes.GfMirror.RearmAll);
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning($"[{Name}] (second folder) battle start: {ex}");
            }
        }

        // On PointEnd: the point-scoped reset pass.
        internal static void OnPointEnd()
        {
            try
            {
                // Point end runs the same clear pass with the flag false and re-arms nothing.
                Clear(battleStart: false);
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogWarning($"[{Name}] (second folder) point end: {ex}");
            }
        }

        /// <summary>
        /// Runs each reset in turn under Try. Only the King Crimson, Metallica, Beach Boy and Oasis
        /// resets receive battleStart, so they alone can act differently between battle start and
        /// point end. The rest run the same way on both hooks.
        /// </summary>
        private static void Clear(bool battleStart)
        {
            Try(GoldenWindFoes.GfKraftHold.ClearAll);
            Try(GoldenWindFoes.GfMove.ClearAll);
            Try(GoldenWindFoes.GfBleed.ClearAll);
            Try(GoldenWindFoes.GfOrb.ClearAll);
            Try(GoldenWindFoes.GfBlob.ClearAll);
            Try(GoldenWindFoes.GfWhiteAlbum.ResetAll);
            Try(GoldenWindFoes.GfIronCamouflage.ResetAll);
            Try(GoldenWindFoes.GfEraseAura.ClearAll);
            Try(() => GoldenWindFoes.GfKingCrimsonEffect.ResetAll(battleStart));
            Try(GoldenWindFoes.GfKraftSlugs.ClearAll);
            Try(() => GoldenWindFoes.GfMetallica.ResetAll(battleStart));
            Try(() => GoldenWindFoes.GfBeachBoy.ResetAll(battleStart));
            Try(() => GoldenWindFoes.GfOasis.ResetAll(battleStart));
            Try(GoldenWindFoes.GfStates.ClearAll);
            Try(GoldenWindFoes.GfHiddenBody.ClearAll);
            Try(GoldenWindFoes.GfShrink.ClearAll);
            Try(GoldenWindFoes.GfGratefulDead.ResetAll);
            Try(GoldenWindFoes.GfGreenDay.ResetAll);
            Try(GoldenWindFoes.GfLittleFeet.ResetAll);
        }

        // Per-hook isolation — a failure in one clear does not cancel the
        // rest of the pass.
        private static void Try(System.Action a)
        {
            // The warning key is "reset_" plus the delegate's method name, for example
            // "reset_ClearAll" for GfOrb.ClearAll. The message carries the full exception with its
            // stack trace.
            try { a(); }
            catch (System.Exception ex)
            {
                GoldenWindFoes.GfLog.Warn(
                    "reset_" + a.Method.Name, "Round reset: " + ex);
            }
        }
    }
}
