using System;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>Marks a static class whose static Build() returns a MapKitMap; MapKit.Init finds it by reflection.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class MapKitDataAttribute : Attribute { }

    /// <summary>
    /// A map in design units. DressId is null for a real map; an art dress names the custom map id it dresses.
    /// RefObject/RefX/RefY: the piece that anchors the art and its design position.
    /// </summary>
    internal sealed class MapKitMap
    {
        public string Key, Id, Name, DressId;
        public int WidthPx, HeightPx, ViewportPx, ObjectCount, RefObject;
        public float RefX, RefY;
        public bool HideThemeParticles;
        public Color PadColor;
        public MapKitPiece[] Pieces;
        public MapKitRope[] Ropes;
        public MapKitSpawn[] Spawns;
        public MapKitBreakSpec[] Breaks;
        public MapKitPad[] Pads;
        public MapKitLayer[] Layers;
    }

    /// <summary>One map object: Kind is a MapKitKind, X/Y its centre, W/H its size, Rot degrees; Keys animate it.</summary>
    internal sealed class MapKitPiece
    {
        public int Kind;
        public float X, Y, W, H, Rot;
        public MapKitKey[] Keys;
        public bool Damageable;
    }

    /// <summary>An animation keyframe; Curve is MapsExtended's CurveType.</summary>
    internal sealed class MapKitKey
    {
        public float X, Y, W, H, Rot, Duration;
        public int Curve;
    }

    internal sealed class MapKitSpawn
    {
        public int Id, Team;
        public float X, Y;
    }

    internal sealed class MapKitRope
    {
        public float X1, Y1, X2, Y2;
    }

    /// <summary>A jump pad on piece Piece: Rise in units, Speed the launch speed for it; an aimed pad sets (Vx, Vy) and locks input for Lock seconds.</summary>
    internal sealed class MapKitPad
    {
        public int Piece;
        public float Speed, Rise, CapH, Vx, Vy, Lock;
        public string File;
        public bool Aimed;
    }

    /// <summary>A breakable piece: Hp damage breaks it, Regrow seconds bring it back (0 or less: never); Crack names its stage textures.</summary>
    internal sealed class MapKitBreakSpec
    {
        public int Piece;
        public float Hp, Regrow;
        public string Crack;
        public bool Marks;
        public Color Debris;
    }

    /// <summary>An art layer: Kind is a MapKitLayerKind, File its texture, X/Y/W/H/Rot in design units; Piece is the piece a skin follows; Motion (a MapKitLayerKind animation) takes M1..M3.</summary>
    internal sealed class MapKitLayer
    {
        public int Kind, Order, Piece, Motion;
        public string File;
        public float X, Y, W, H, Rot, M1, M2, M3;
        public Color Tint;
    }
}
