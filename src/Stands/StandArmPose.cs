/*
 * Plain value with a Set flag and two floats; a default instance has Set false and both floats at
 * 0.
 */
using UnityEngine;
using StandverseCards.Stands;

namespace StandverseCards.Stands
{
    internal struct StandArmPose
    {
        internal bool Set;
        internal float Upper;
        internal float Lower;
    }
}
