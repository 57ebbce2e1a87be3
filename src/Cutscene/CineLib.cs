/*
 * Shared constants and plain value structs for cutscenes, plus integer code tables in the Maps
 * namespace; none of this code has behaviour.
 */
using StandverseCards;
using StandverseCards.Maps;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    internal static class CineLib
    {
        internal const double RefPpu = 27d;
    }

    internal struct CinePart
    {
        internal double X, Y, Size;
        internal double R, G, B, A;
        internal double Alpha, Ang;
    }

    internal struct CineSeg
    {
        internal double X0, Y0, X1, Y1, W;
        internal double Alpha;
    }
}

namespace StandverseCards.Maps
{
    /// <summary>
    /// Kind codes are plain ints from 0 to 6 rather than an enum, so any int compiles where a kind
    /// is expected.
    /// </summary>
    internal static class MapKitKind
    {
        internal const int Ground = 0;
        internal const int GroundCircle = 1;
        internal const int Box = 2;
        internal const int BoxDestructible = 3;
        internal const int Saw = 4;
        internal const int SawDynamic = 5;
        internal const int Ball = 6;
    }

    /// <summary>
    /// Holds two groups whose values overlap: Base and None are both 0, and 1, 3, 4 and 5 appear in
    /// both, so the field being read decides which group applies. The first group has no 2.
    /// </summary>
    internal static class MapKitLayerKind
    {
        internal const int Base = 0;
        internal const int Back = 1;
        internal const int Paint = 3;
        internal const int Skin = 4;
        internal const int Front = 5;

        internal const int None = 0;
        internal const int Spin = 1;
        internal const int Bob = 2;
        internal const int Sway = 3;
        internal const int Flicker = 4;
        internal const int Drift = 5;
        internal const int Pulse = 6;
    }
}
