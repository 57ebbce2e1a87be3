/*
 * Harmony prefix that skips MoveTransform.Update for each instance in TimeStop.HeldMoves; once
 * unscaled time passes TimeStop.HoldDeadline it calls ForceReleaseAll and lets the update run.
 */
using HarmonyLib;
using UnityEngine;

namespace StandverseCards.Core
{
    [HarmonyPatch(typeof(MoveTransform), "Update")]
    internal static class TsBulletMovePatch
    {
        private static bool Prefix(MoveTransform __instance)
        {
            if (TimeStop.HeldMoves.Count == 0)
            {
                return true;
            }

            if (Time.unscaledTime > TimeStop.HoldDeadline)
            {
                TimeStop.ForceReleaseAll();
                return true;
            }

            return !TimeStop.HeldMoves.Contains(__instance);
        }
    }
}
