/*
 * Six display-name constants. StoneMask has the same text as SxNames.StoneMask, so a change to one
 * leaves the other unchanged.
 */
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    internal static class PbNames
    {
        internal const string Hamon = "Hamon Breathing";
        internal const string StoneMask = "Stone Mask";
        internal const string Scarlet = "Scarlet Overdrive";
        internal const string Sunlight = "Sunlight Overdrive";
        internal const string ZoomPunch = "Zoom Punch";
        internal const string SpaceRipper = "Space Ripper Eyes";
    }
}
