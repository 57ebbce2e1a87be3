using System;
using Photon.Pun;
using StandverseCards.Sections.StardustFoes;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StardustFoes
{
  /// <summary>Every bullet that leaves a barrel is offered to active strongholds.</summary>
  [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
  internal static class SxBulletSetupPatch
  {
    private static void Postfix(Gun __instance, GameObject obj)
    {
      // Nothing is done until a stronghold is live, so an empty arena pays only this compare per
      // bullet.
      if (SxLive.Count == 0 || obj == null || __instance == null) return;
      Player o = __instance.player;
      if (o == null) return;
      try
      {
        // The check for an existing magnet keeps a bullet set up twice from getting a second
        // component.
        if (o.GetComponent<SxBastet>() != null && obj.GetComponent<SxMagnetBullet>() == null)
          obj.AddComponent<SxMagnetBullet>().Init(o);
      }
      catch (Exception e) { SxLog.Warn("bullet_setup", "Bullet setup: " + e); }
    }
  }

  /// <summary>The single, authoritative call when a bullet actually hits (RPCA_DoHit runs once, locally and
  /// over the network): a hit on no player glints for the Hanged Man; a controlled hit on an enemy reaches
  /// Bastet and Justice; Yellow Temperance scales the damage a player takes.</summary>
  [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
  internal static class SxBulletHitPatch
  {
    private static Player Target(int viewID)
    {
      // A view id of -1 means the hit touched no player, so PhotonView.Find is never asked for it.
      PhotonView v = viewID != -1 ? PhotonView.Find(viewID) : null;
      return v != null ? v.GetComponent<Player>() : null;
    }

    /// <summary>Yellow Temperance soaks before the hit lands. RPCA_DoHit reads dealDamageMultiplierr to
    /// scale damage; multiplying it here makes the hit soak, and the postfix restores it.</summary>
    private static void Prefix(ProjectileHit __instance, int viewID, bool wasBlocked, out float __state)
    {
      // 1 means "no soak applied"; the postfix divides only when the state lies strictly between 0
      // and 1.
      __state = 1f;
      if (SxLive.Count == 0 || __instance == null || wasBlocked || SxYellowTemperance.All.Count == 0) return;
      try
      {
        Player t = Target(viewID);
        if (t == null || t == __instance.ownPlayer) return;   // glint or self-hit: no soak
        float m = SxYellowTemperance.TakenMultiplier(t);
        // A multiplier at or near 1 changes nothing, so the field is left untouched and no restore
        // is needed.
        if (m >= 0.999f) return;
        // Example: a multiplier of 0.6 turns a 1.0 damage multiplier into 0.6 for this one hit.
        __instance.dealDamageMultiplierr *= m;
        __state = m;
        SxLog.Once("yt_soak", "Yellow Temperance soaked part of a bullet hit for the first time.");
      }
      catch (Exception e) { SxLog.Warn("yt_soak", "Flesh armor: " + e.Message); }
    }

    private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
                                Vector2 hitNormal, int viewID, bool wasBlocked, float __state)
    {
      if (__instance == null) return;
      // Undo the prefix exactly, before any early return, or the scaled multiplier would carry
      // into later hits of the same projectile. Example: 0.6 / 0.6 gives back 1.0. A zero state is
      // skipped so the division can never be by zero.
      if (__state < 0.999f && __state > 0f) __instance.dealDamageMultiplierr /= __state;   // clean up the soak
      if (SxLive.Count == 0) return;
      try
      {
        Player owner = __instance.ownPlayer;
        if (owner == null) return;

        Player target = Target(viewID);
        // Wall glints need no control check, so they show on every peer that runs the hit.
        if (target == null)                                    // a reflected bullet glints off a wall
        {
          SxHangedMan hangedMan = SxHangedMan.All.Count > 0 ? owner.GetComponent<SxHangedMan>() : null;
          if (hangedMan != null) hangedMan.AddGlint(hitPoint, hitNormal);
          return;
        }
        // Bastet and Justice run only where the hit is controlled, so their effects fire once, not
        // once per peer.
        if (!___hasControl || wasBlocked) return;              // only the controlling side reacts
        if (!SxNet.IsEnemy(owner, target) || SxNet.Blocking(target)) return;

        SxBastet bastet = owner.GetComponent<SxBastet>();
        if (bastet != null) bastet.OnHit(owner, target);
        SxJustice justice = SxJustice.All.Count > 0 ? owner.GetComponent<SxJustice>() : null;
        if (justice != null) justice.OnHit(owner, target);
      }
      catch (Exception e) { SxLog.Warn("bullet_hit", "Bullet hit: " + e); }
    }
  }

  /// <summary>BulletInit runs on every peer that receives a bullet — Geb's hearing on all of them.</summary>
  [HarmonyLib.HarmonyPatch(typeof(Gun), "BulletInit")]
  internal static class SxBulletInitPatch
  {
    private static void Postfix(Gun __instance)
    {
      if (SxGeb.All.Count == 0 || __instance == null || __instance.player == null) return;
      try { SxGeb.Heard(__instance.player); }
      catch (Exception e) { SxLog.Warn("geb_hear", "Geb hearing: " + e); }
    }
  }

  /// <summary>Only an actual first block reaches Geb — a call that only shows block effects must not count
  /// as hearing the sound.</summary>
  [HarmonyLib.HarmonyPatch(typeof(Block), "RPCA_DoBlock")]
  internal static class SxBlockHeardPatch
  {
    private static void Postfix(Block __instance, bool firstBlock, bool onlyBlockEffects)
    {
      if (SxGeb.All.Count == 0 || __instance == null || !firstBlock || onlyBlockEffects) return;
      try
      {
        if (!SxCfg.GeHearBlocks.Value) return;
        Player p = __instance.GetComponent<Player>();
        if (p != null) SxGeb.Heard(p);
      }
      catch (Exception e) { SxLog.Warn("geb_block", "Geb hearing a block: " + e.Message); }
    }
  }

  /// <summary>Gun.Attack reads only its own forceShootDir — rotate it once for a pending puppet shot, run
  /// the vanilla attack, and restore it. A successful shot is spent through SxPuppet.Spend.</summary>
  [HarmonyLib.HarmonyPatch(typeof(Gun), "Attack")]
  internal static class SxPuppetAttackPatch
  {
    private static readonly HarmonyLib.AccessTools.FieldRef<Gun, Vector3> ForceDir =
      HarmonyLib.AccessTools.FieldRefAccess<Gun, Vector3>("forceShootDir");

    private static void Prefix(Gun __instance, bool forceAttack, out bool __state)
    {
      __state = false;
      if (SxPuppet.Count == 0 || forceAttack || __instance == null || __instance.player == null) return;
      try
      {
        float o = SxPuppet.Pending(__instance.player);
        // A forceShootDir that is already set belongs to someone else and is never overwritten. An
        // offset of 0 means no puppet shot is pending.
        if (o == 0f || ForceDir(__instance) != Vector3.zero) return;
        if (__instance.shootPosition == null) return;
        Vector2 b = SxAim.Rotate(__instance.shootPosition.forward, o);
        ForceDir(__instance) = new Vector3(b.x, b.y, 0f);
        __state = true;
      }
      catch (Exception e) { SxLog.Warn("puppet_pre", "Puppet shot: " + e.Message); }
    }

    private static void Postfix(Gun __instance, bool __result, bool __state)
    {
      // Only a shot this prefix rotated is restored and spent, so a vanilla forced direction
      // survives.
      if (!__state || __instance == null) return;
      try
      {
        // The direction is cleared whether or not the attack fired, so a rotation never leaks into
        // the next shot.
        ForceDir(__instance) = Vector3.zero;
        if (__result)
        {
          // A pending offset is consumed only by an attack that actually fired; a failed attack
          // keeps it for the next try.
          SxPuppet.Spend(__instance.player);
          SxLog.Once("puppet_shot", "Justice: a puppet's shot fired off its aim for the first time.");
        }
      }
      catch (Exception e) { SxLog.Warn("puppet_post", "Puppet shot: " + e.Message); }
    }
  }
}
