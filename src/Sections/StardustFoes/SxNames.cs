/*
 * Ten display-name constants. StoneMask matches PbNames.StoneMask and RedStone matches
 * BtNames.RedStone, so those pairs must be kept in step by hand.
 */
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StardustFoes
{
    internal static class SxNames
    {
        internal const string Cream = "Cream";
        internal const string Bastet = "Bastet";
        internal const string Geb = "Geb";
        internal const string HangedMan = "Hanged Man";
        internal const string Justice = "Justice";
        internal const string YellowTemperance = "Yellow Temperance";
        internal const string Anubis = "Anubis";
        internal const string TheSun = "The Sun";
        internal const string StoneMask = "Stone Mask";
        internal const string RedStone = "Red Stone of Aja";
    }
}
