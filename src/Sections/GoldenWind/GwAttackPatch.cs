/*
 * Hooks two game methods with Harmony so the Golden Wind abilities react to bullet hits and gun
 * attacks. The hit postfix works out the shooter and plays wall effects for terrain hits. Then,
 * only where the bullet is under control, it bursts virus capsules and sends the hit to the
 * terrain handler or to the enemy on-hit abilities. The attack prefix and postfix wrap each local,
 * non-forced attack: abilities arm before it, then spend after it, and count and record only when
 * the attack fired. Each handler call has its own try, so one failing ability does not stop the
 * ones after it.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Every bullet hit: wall effects for terrain hits, the virus capsule's burst,
    /// terrain hooks, and the on-hit abilities when an enemy is struck unblocked.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class GwBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
                                    Vector2 hitPoint, Vector2 hitNormal,
                                    int viewID, bool wasBlocked)
        {
            if (__instance == null) return;
            try
            {
                // When ownPlayer is null, the shooter comes from the StandShot component's Owner
                // instead. If neither gives a player with data, nothing below runs.
                Player shooter = __instance.ownPlayer;
                if (shooter == null)
                {
                    StandShot shot = __instance.GetComponent<StandShot>();
                    shooter = shot != null ? shot.Owner : null;
                }
                if (shooter == null || shooter.data == null) return;
                // A viewID of -1 means the bullet struck terrain, not a networked object. This
                // sits before the control check, so every instance running this hit shows the wall
                // effect.
                if (viewID == -1) GwSpiceGirl.WallFx(shooter, hitPoint, hitNormal);
                // Everything after this point runs only on the instance that has control, so
                // bursts, terrain hooks and on-hit abilities happen once rather than on each
                // instance.
                if (!___hasControl) return;
                // CapsuleKind stays -1 until it is registered, so the first test stops a match
                // against an unset kind. The burst comes before the hit is resolved, so a capsule
                // bursts on terrain, on players and even when blocked.
                if (GwPurpleHaze.CapsuleKind >= 0 && StandGun.KindOf(__instance.gameObject) == GwPurpleHaze.CapsuleKind)
                    GwPurpleHaze.Burst(shooter, __instance.gameObject, hitPoint, hitNormal);

                Player hit = null;
                if (viewID != -1)
                {
                    PhotonView pv = PhotonView.Find(viewID);
                    hit = pv != null ? pv.GetComponent<Player>() : null;
                }
                // A missing PhotonView, or one without a Player component, is treated the same as
                // terrain.
                if (hit == null)
                {
                    GwGoldExperience.OnTerrainHit(shooter, hitPoint, hitNormal);
                    return;
                }
                // Blocked hits and hits on allies get no on-hit abilities, though a capsule burst
                // above has already happened.
                if (wasBlocked || !GwAim.IsEnemy(shooter, hit)) return;
                GwArrivederci.OnBulletHit(shooter, hit);
                GwLadybug.OnBulletHit(shooter, hit, hitPoint);
            }
            catch (Exception ex) { GwLog.Warn("Bullet hit", ex); }
        }
    }

    /// <summary>
    /// Every gun attack by the local player: Pistols' arm and spend, Tetraphobia's
    /// arm and count, and Moody Blues' recording of the shot.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class GwAttackPatch
    {
        private static void Prefix(Gun __instance, bool forceAttack)
        {
            // Forced attacks are skipped, as are attacks by players who are not local, so only the
            // owner's own trigger pulls arm abilities.
            if (forceAttack || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            try { GwSexPistols.BeforeShot(owner); }
            catch (Exception ex) { GwLog.Warn("Pistols arm", ex); }
            try { GwTetraphobia.BeforeShot(owner); }
            catch (Exception ex) { GwLog.Warn("Tetraphobia arm", ex); }
        }

        /// <summary>
        /// Runs after other postfixes on Gun.Attack, so __result holds its final value before
        /// Pistols spends and the shot is counted and recorded.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Gun __instance, bool forceAttack, bool __result)
        {
            if (forceAttack || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            try { GwSexPistols.AfterShot(owner, __result); }
            catch (Exception ex) { GwLog.Warn("Pistols spend", ex); }
            // __result is false when the attack did not fire. Pistols still gets told, but
            // Tetraphobia and Moody Blues see only real shots.
            if (!__result) return;
            try { GwTetraphobia.AfterShot(owner); }
            catch (Exception ex) { GwLog.Warn("Tetraphobia count", ex); }
            try { GwMoodyBlues.Record(owner, __instance); }
            catch (Exception ex) { GwLog.Warn("Moody Blues record", ex); }
        }
    }
}
