/*
 * Mode values numbered 0 to 6 in declared order, with None as the default.
 */
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.OverHeaven
{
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
