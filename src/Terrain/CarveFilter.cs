/*
 * Two filter modes; All is 0 and so is the default value.
 */
using HarmonyLib;
using UnboundLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib.Cards;

namespace StandverseCards.Terrain
{
    public enum CarveFilter
    {
        All,
        ThinOnly,
    }
}
