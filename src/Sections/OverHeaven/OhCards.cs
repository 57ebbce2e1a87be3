using UnboundLib.Cards;
using UnityEngine;
using Pigeon;
using StandverseCards.Core;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
    /// <summary>
    /// Called to reset state between points; battleStart marks the first point of a battle.
    /// </summary>
    internal interface IOhReset
    {
        void ResetPoint(bool battleStart);
    }

    /// <summary>
    /// None is 0, so the default value means no mode.
    /// </summary>
    internal enum OhMode
    {
        None,
        Requiem,
        Rapier,
        Overwrite,
        Heaven,
        Rotation,
        Misfortune,
    }
}
