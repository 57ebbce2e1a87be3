/*
 * Runs after Gun.ApplyProjectileStats for each projectile and attaches Bizarre behaviour according
 * to the components on the shooting player. BzLive.Count is a shared counter of live rider
 * components; while it is zero the postfix returns at once. Otherwise it hands the bullet to each
 * rider present on the player and adds per-bullet components. Exceptions are logged rather than
 * thrown into the gun's code.
 */
using System;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>Count of live Bizarre bullet riders, so the common Gun.ApplyProjectileStats patch does nothing when idle.</summary>
    internal static class BzLive
    {
        internal static int Count;

        internal static void Add()
        {
            Count++;
        }

        internal static void Remove()
        {
            // Floors at zero, so an unmatched Remove cannot leave the counter negative.
            Count = Mathf.Max(0, Count - 1);
        }
    }

    /// <summary>Every bullet a gun spawns. The Bizarre bullet riders attach here.</summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class BzBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj)
        {
            // The counter check comes first, so the patch costs almost nothing while no rider is
            // live.
            if (BzLive.Count == 0 || obj == null || __instance == null)
            {
                return;
            }

            var p = __instance.player;
            if (p == null)
            {
                return;
            }

            try
            {
                var go = p.gameObject;

                if (go.GetComponent<BzKraftWork>() != null || go.GetComponent<BzFixedFooting>() != null)
                {
                    BzKraftHold.OnBullet(obj, p);
                }

                var dream = go.GetComponent<BzDragonsDream>();
                if (dream != null)
                {
                    dream.OnBullet(obj);
                }

                var ebony = go.GetComponent<BzEbonyDevil>();
                if (ebony != null)
                {
                    ebony.OnBullet(obj);
                }

                var camo = go.GetComponent<BzIronCamouflage>();
                if (camo != null)
                {
                    camo.OnBullet(obj);
                }

                // The existence check avoids adding a second component to the same bullet object.
                if (go.GetComponent<BzBastet>() != null && obj.GetComponent<BzMagnetBullet>() == null)
                {
                    obj.AddComponent<BzMagnetBullet>().Init(p);
                }

                if (go.GetComponent<BzJumpinJackFlash>() != null && obj.GetComponent<BzWeightlessTrail>() == null)
                {
                    obj.AddComponent<BzWeightlessTrail>();
                }
            }
            catch (Exception e)
            {
                BzLog.Warn("bullet_setup", "Bullet setup: " + e);
            }
        }
    }
}
