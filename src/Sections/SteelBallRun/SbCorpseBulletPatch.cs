/*
 * Harmony postfix on Gun.ApplyProjectileStats: once the gun has set up a new projectile object,
 * its ProjectileHit damage is multiplied by the shooting player's SbHoly.DamageMult.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// While a player holds corpse parts, the damage of their bullets is scaled
    /// by SbHoly.DamageMult.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    static class SbCorpseBulletPatch
    {
        static void Postfix(Gun __instance, GameObject obj)
        {
            // The SbHoly.AnyHeld check comes first, so the multiplier lookup and the try block are
            // skipped while nobody holds a part.
            if (!SbHoly.AnyHeld || obj == null || __instance == null || __instance.player == null)
            {
                return;
            }
            try
            {
                float mult = SbHoly.DamageMult(__instance.player);
                // A multiplier at or barely above 1 leaves damage as it is, so the GetComponent
                // lookup is skipped.
                if (mult <= 1.0001f)
                {
                    return;
                }
                ProjectileHit hit = obj.GetComponent<ProjectileHit>();
                if (hit != null)
                {
                    hit.damage *= mult;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here, so it does not leave the patched
                // method.
                SbLog.Warn("sc_bullet", "Corpse empowerment: " + ex.Message);
            }
        }
    }
}
