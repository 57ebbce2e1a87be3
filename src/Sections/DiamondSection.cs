/*
 * Build registers eleven base Stands and the Echoes Act 2 and Act 3 upgrades with StandRules, then
 * declares card prerequisites, registers two effects and hooks DiReturn, and then builds seventeen
 * card types. At battle start Clear runs first and eleven effects are rearmed after it; at point
 * end only Clear runs. Each step goes through Try, which logs a warning keyed by the delegate's
 * method name, so one failing step does not stop the rest. The outer try blocks in the two hooks
 * log anything that escapes those steps.
 */
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using StandverseCards.Core;
using StandverseCards.Sections.Diamond;
using UnboundLib.Cards;
using UnityEngine;

namespace StandverseCards.Sections
{
    /// <summary>
    /// DIAMOND IS UNBREAKABLE — registers the section's Stands, the Echoes upgrades and
    /// the card prerequisites, builds its seventeen cards, and resets their state at
    /// battle start and point end.
    /// </summary>
    internal static class DiamondSection
    {
        internal const string Name = "DIAMOND IS UNBREAKABLE";

        internal static void BindConfig(ConfigFile cfg) => DiCfg.Bind(cfg);

        internal static void Build()
        {
            StandRules.Base("Crazy Diamond",       DiColors.Pink);
            StandRules.Base("Killer Queen",        DiColors.Lilac);
            StandRules.Base("The Hand",            DiColors.Void);
            StandRules.Base("Echoes Act 1",        DiColors.Green);
            StandRules.Base("Heaven's Door",       DiColors.Paper);
            StandRules.Base("Red Hot Chili Pepper", DiColors.Volt);
            StandRules.Base("Bad Company",         DiColors.Olive);
            StandRules.Base("Harvest",             DiColors.Amber);
            StandRules.Base("Highway Star",        DiColors.Highway);
            StandRules.Base("Ratt",                DiColors.Ratt);
            StandRules.Base("Enigma",              DiColors.Enigma);

            // Each Echoes act upgrades from the one before it.
            StandRules.Upgrade("Echoes Act 2", "Echoes Act 1",            DiColors.Teal);
            // Act 2 names its base as a single string, while Act 3 passes it as a one-entry array.
            StandRules.Upgrade("Echoes Act 3", new[] { "Echoes Act 2" }, DiColors.Moss);

            // Dorarara and Sheer Heart Attack each need their own Stand; Shining Diamond and Stray
            // Cat then need both that Stand and that first unlock, given as one name in each
            // RequireEach list.
            CardGate.RequireAny("Dorarara",    "Crazy Diamond");
            CardGate.RequireAny("Sheer Heart Attack", "Killer Queen");
            CardGate.RequireEach("Shining Diamond", new[] { "Crazy Diamond" }, new[] { "Dorarara" });
            CardGate.RequireEach("Stray Cat", new[] { "Killer Queen" }, new[] { "Sheer Heart Attack" });

            // Both effect registrations and the DiReturn hook run before any card is built.
            DiRhcpEffect.Register();
            DiKillerQueenEffect.Register();
            DiReturn.Hook();

            CustomCard.BuildCard<DiCrazyDiamondCard>();
            CustomCard.BuildCard<DiKillerQueenCard>();
            CustomCard.BuildCard<DiHandCard>();
            CustomCard.BuildCard<DiEchoes1Card>();
            CustomCard.BuildCard<DiHeavensDoorCard>();
            CustomCard.BuildCard<DiRhcpCard>();
            CustomCard.BuildCard<DiBadCompanyCard>();
            CustomCard.BuildCard<DiHarvestCard>();
            CustomCard.BuildCard<DiDoraCard>();
            CustomCard.BuildCard<DiShaCard>();
            CustomCard.BuildCard<DiEchoes2Card>();
            CustomCard.BuildCard<DiEchoes3Card>();
            CustomCard.BuildCard<DiShiningCard>();
            CustomCard.BuildCard<DiStrayCatCard>();
            CustomCard.BuildCard<DiHighwayStarCard>();
            CustomCard.BuildCard<DiRattCard>();
            CustomCard.BuildCard<DiEnigmaCard>();
            // The breakdown in this message is a fixed string that adds up to the seventeen
            // BuildCard calls above, so it has to be edited by hand whenever cards are added or
            // removed.
            Plugin.Log?.LogInfo("[DIAMOND IS UNBREAKABLE] Section built: 17 cards (11 Stands, 4 "
                + "unlocks/acts, 2 combos).");
        }

        internal static void OnBattleStart()
        {
            try
            {
                Clear();
                // These are method groups, so the warning key built in Try comes from the method
                // name alone; every RearmAll step here logs under the same key, "reset_RearmAll".
                Try(DiCrazyDiamondEffect.RearmAll);
                Try(DiDoraEffect.RearmAll);
                Try(DiShiningEffect.RearmAll);
                Try(DiShaEffect.RearmAll);
                Try(DiHandEffect.RearmAll);
                Try(DiEchoes3Effect.RearmAll);
                Try(DiHeavensDoorEffect.RearmAll);
                Try(DiHarvestEffect.RearmAll);
                // Echoes Act 2 rearms through RearmPads; the pads were cleared earlier in this
                // same pass by DiPad.ClearAll inside Clear.
                Try(DiEchoes2Effect.RearmPads);
                Try(DiHighwayStarEffect.RearmAll);
                Try(DiRattEffect.RearmAll);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("[DIAMOND IS UNBREAKABLE] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { Clear(); }
            catch (Exception e) { Plugin.Log?.LogWarning("[DIAMOND IS UNBREAKABLE] point end: " + e); }
        }

        /// <summary>Clears the section's moving parts and resets the Stands' state.</summary>
        private static void Clear()
        {
            // Sixteen steps run in listed order, each isolated by Try: six ClearAll calls first,
            // then ResetAll calls on effect types mixed with further ClearAll calls.
            Try(DiMissile.ClearAll);
            Try(DiHeavy.ClearAll);
            Try(DiBombMark.ClearAll);
            Try(DiGlyph.ClearAll);
            Try(DiBookFx.ClearAll);
            Try(DiSwarmFx.ClearAll);

            Try(DiKillerQueenEffect.ResetAll);
            Try(DiStrayCatEffect.ResetAll);
            Try(DiRhcpEffect.ResetAll);
            Try(DiBadCompanyEffect.ResetAll);
            Try(DiEchoStamp.ResetAll);
            Try(DiStatus.ClearAll);
            Try(DiPad.ClearAll);
            Try(DiRattTurret.ClearAll);
            Try(DiLatchFx.ClearAll);
            Try(DiEnigmaEffect.ResetAll);
        }

        /// <summary>
        /// Only e.Message is logged here, under the key "reset_" plus the delegate's method name;
        /// for example, DiMissile.ClearAll gives "reset_ClearAll", the same key that
        /// DiHeavy.ClearAll gives.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { DiLog.Warn("reset_" + a.Method.Name, "Round reset: " + e.Message); }
        }
    }
}
