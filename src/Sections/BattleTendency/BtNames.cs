/*
 * Display-name constants for nine cards. RedStone has the same text as SxNames.RedStone but is a
 * separate literal, so changing one leaves the other unchanged.
 */
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.BattleTendency
{
    internal static class BtNames
    {
        internal const string Clacker = "Clacker Volley";
        internal const string Bubble = "Bubble Cutter";
        internal const string NextLine = "Your Next Line Is";
        internal const string RedStone = "Red Stone of Aja";
        internal const string Boomerang = "Clacker Boomerang";
        internal const string Launcher = "Bubble Launcher";
        internal const string Sandstorm = "Divine Sandstorm";
        internal const string Veins = "Boiling Blood Veins";
        internal const string Blades = "Shining Arm Blades";
    }
}
