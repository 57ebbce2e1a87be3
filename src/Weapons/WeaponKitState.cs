/*
 * Named integer indices from 0 to 17, with Length set to 24, so indices 18 to 23 have no name
 * here; each name stands for one fixed index.
 */
using HarmonyLib;
using UnboundLib;
using Photon.Pun;
using Sonigon;
using UnityEngine;
using Sonigon.Internal;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnboundLib.GameModes;

namespace StandverseCards.Weapons
{
    internal static class WeaponKitState
    {
        internal const int Mode = 0, Shown = 1;
        internal const int Fill = 2, Lit = 3, Total = 4;
        internal const int Ring = 5;
        internal const int R = 6, G = 7, B = 8, A = 9, Pulse = 10;
        internal const int Shape = 11;
        internal const int Source = 12, Priority = 13;
        internal const int HideAmmo = 14, AutoHide = 15, HideModel = 16;
        internal const int Lift = 17;
        internal const int Length = 24;
    }
}
