/*
 * Orb kinds numbered from 1, so default(GfOrbKind), which is 0, matches no named member.
 */
using HarmonyLib;
using UnboundLib;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    internal enum GfOrbKind
    {
        Razor = 1,
        Ice = 2,
        Slug = 3,
    }
}
