/*
 * Static counter that section components raise in Awake and lower in OnDestroy; lowering clamps at
 * zero, so extra removals never make it negative.
 */
using UnityEngine;

namespace StandverseCards.Sections.StardustFoes
{
    /// <summary>How many live Stardust-Foes section objects exist.</summary>
    internal static class SxLive
    {
        internal static int Count;

        internal static void Add()
        {
            Count++;
        }

        internal static void Remove()
        {
            Count = Mathf.Max(0, Count - 1);
        }
    }
}
