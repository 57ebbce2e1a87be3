/*
 * Shared support for the OVER HEAVEN cards: card-name constants with a check for holding any of
 * the seven arrow combo cards, logging that fires once per key, a colour palette with an alpha
 * helper, short number formats for display text, and a reset registry. Any IOhReset placed in
 * OhReset.All receives ResetPoint whenever OhReset.Run is called, and one that throws is reported
 * through OhLog.Warn while the rest still run.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Sections.OverHeaven
{
    // Card names of every OVER HEAVEN Stand.
    internal static class OhNames
    {
        internal const string Arrow = "Stand Arrow";
        internal const string Ger = "Gold Experience Requiem";
        internal const string Scr = "Silver Chariot Requiem";
        internal const string Btd = "Bites the Dust";
        internal const string Twoh = "The World Over Heaven";
        internal const string Mih = "Made in Heaven";
        internal const string Tusk4 = "Tusk Act 4";
        internal const string LoveTrain = "D4C Love Train";

        // True when the player holds any of the arrow's combo cards.
        internal static bool OwnsArrowCombo(Player p)
        {
            // Returns at the first held card, so the array's order only changes how many lookups
            // run.
            foreach (string c in ArrowCombos)
                if (CardGate.Has(p, c)) return true;
            return false;
        }

        internal static readonly string[] ArrowCombos =
        {
            Ger, Scr, Btd, Twoh, Mih, Tusk4, LoveTrain,
        };

        internal const string GoldExperience = "Gold Experience";
        internal const string SilverChariot = "Silver Chariot";
        internal const string KillerQueen = "Killer Queen";
        internal const string TheWorld = "The World";
        internal const string Whitesnake = "Whitesnake";
        internal const string CMoon = "C-Moon";
        internal const string Tusk1 = "Tusk Act 1";
        internal const string GoldenSpin = "Golden Spin";
        internal const string D4C = "D4C";
        internal const string SaintsCorpse = "Saint's Corpse";
    }

    internal static class OhLog
    {
        /// <summary>
        /// Separate from Warned, so one key can give one info line and one warning.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static readonly HashSet<string> Warned = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key already present, so repeats are silent; the key
            // counts as seen even when Plugin.Log is null and nothing is written.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[OVER HEAVEN] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Warned.Add(key)) Plugin.Log?.LogWarning("[OVER HEAVEN] " + message + " (further errors of this kind hidden)");
        }
    }

    // Palette.
    internal static class OhColors
    {
        internal static readonly Color Gold = new Color(1f, 0.82f, 0.28f, 1f);
        internal static readonly Color Crimson = new Color(0.9f, 0.08f, 0.2f, 1f);
        internal static readonly Color Silver = new Color(0.82f, 0.86f, 0.98f, 1f);
        internal static readonly Color Ivory = new Color(0.86f, 0.92f, 0.8f, 1f);
        internal static readonly Color Moss = new Color(0.35f, 0.62f, 0.45f, 1f);
        internal static readonly Color Sky = new Color(0.5f, 0.85f, 1f, 1f);
        internal static readonly Color Light = new Color(1f, 0.97f, 0.84f, 1f);
        internal static readonly Color Pink = new Color(1f, 0.42f, 0.72f, 1f);
        internal static readonly Color Heaven = new Color(1f, 0.93f, 0.62f, 1f);

        internal static Color A(Color c, float a)
        {
            // Keeps the RGB and replaces only alpha: A(Gold, 0.5f) gives (1, 0.82, 0.28, 0.5).
            return new Color(c.r, c.g, c.b, a);
        }
    }

    internal static class OhFmt
    {
        /// <summary>
        /// One optional decimal below ten seconds: 3.5 gives "3.5s", 3 gives "3s", 12.4 gives
        /// "12s".
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        internal static string Num(float v) { return v.ToString("0"); }
        internal static string Mult(float v) { return "x" + v.ToString("0.#"); }
    }

    // Every OVER HEAVEN core that holds per-point state resets through this.
    internal interface IOhReset
    {
        void ResetPoint(bool battleStart);
    }

    internal static class OhReset
    {
        internal static readonly List<IOhReset> All = new List<IOhReset>();

        internal static void Run(bool battleStart)
        {
            // Loops over a copy, so a core that changes All during its reset cannot disturb this
            // pass.
            IOhReset[] cores = All.ToArray();
            for (int i = 0; i < cores.Length; i++)
            {
                IOhReset core = cores[i];
                // Each exception is caught so later cores still reset; the key holds the type
                // name, so each failing core type is warned once.
                try { if (core != null) core.ResetPoint(battleStart); }
                catch (Exception e) { OhLog.Warn("reset_" + core?.GetType().Name, "Reset: " + e); }
            }
        }
    }
}
