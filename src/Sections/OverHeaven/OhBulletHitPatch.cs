/*
 * Harmony hooks around ProjectileHit.RPCA_DoHit that act only on the client with control of the
 * bullet. They keep a Tusk Act 4 nail's own hit from dealing damage, then land the same damage
 * through OhTusk.Land. The prefix hands the saved multiplier to the postfix through __state.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Core;
using StandverseCards.Sections.SteelBallRun;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven {
  /// <summary>Tusk Act 4's Over Heaven nails deal no bullet damage of their own: the hit's damage
  /// multiplier is zeroed for the original hit and the damage is landed through the card instead.</summary>
  [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
  internal static class OhBulletHitPatch {
    [HarmonyPriority(Priority.First)]
    private static void Prefix(ProjectileHit __instance, bool ___hasControl,
                               int viewID, out float __state) {
      // -1 means the hit was left alone, so the postfix restores nothing when the prefix returns
      // early or throws.
      __state = -1f;
      if (!___hasControl || __instance == null || viewID == -1) return;
      try {
        if (!OhShots.IsTuskNail(__instance.gameObject, __instance.ownPlayer)) return;
        __state = __instance.dealDamageMultiplierr;
        __instance.dealDamageMultiplierr = 0f;
      } catch (Exception e) { OhLog.Warn("bullethit_pre", "Infinite Rotation hit (prefix): " + e); }
    }

    [HarmonyPriority(Priority.First)]
    private static void Postfix(ProjectileHit __instance, Vector2 hitPoint, Vector2 vel,
                                int viewID, bool wasBlocked, float __state) {
      if (__state < 0f || __instance == null) return;
      // This is restored before anything else, so the bullet keeps its multiplier even if the
      // landing below throws.
      __instance.dealDamageMultiplierr = __state;
      try {
        Player shooter = __instance.ownPlayer;
        if (shooter == null || OhGuard.WasReturned(__instance)) return;
        PhotonView pv = PhotonView.Find(viewID);
        Player victim = pv != null ? pv.GetComponent<Player>() : null;
        if (!OhNet.Hittable(shooter, victim)) return;
        // The landed damage is the bullet's damage times the saved multiplier, e.g. 50 × 1.5 = 75.
        // A hit that was blocked or erased is passed on as blocked.
        OhTusk.Land(shooter, victim, __instance.damage * __state, hitPoint, vel,
                    wasBlocked || OhGuard.WasErased(__instance));
      } catch (Exception e) { OhLog.Warn("bullethit", "Infinite Rotation hit: " + e); }
    }
  }
}
