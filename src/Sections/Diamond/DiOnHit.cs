/*
 * A Harmony postfix on ProjectileHit.RPCA_DoHit passes each bullet impact to every DiOnHit
 * component on the firing player. Terrain impacts, blocked hits and hits on enemies each go to
 * their own virtual method. DiOnHit is the base class for such techniques. DiBlockHit instead
 * subscribes to the player's Block.BlockAction in Start and unsubscribes in OnDestroy. Each
 * technique's call has its own try/catch, so one failure doesn't stop the others.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class DiHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 hitNormal, int viewID, bool wasBlocked)
        {
            // Runs only on instances whose hasControl field is true.
            if (!___hasControl || __instance == null) return;
            try
            {
                Player firer = __instance.ownPlayer;
                // Nothing happens unless the firer has at least one DiOnHit and DiAim.CanAct
                // allows it.
                if (firer == null || firer.GetComponent<DiOnHit>() == null || !DiAim.CanAct(firer)) return;
                if (viewID == -1)
                {
                    // A viewID of -1 marks a terrain impact with no victim.
                    foreach (DiOnHit cs in firer.GetComponents<DiOnHit>())
                    {
                        try { cs.OnBulletTerrain(hitPoint, hitNormal, __instance); }
                        catch (Exception e) { DiLog.Warn("onterrain_" + cs.GetType().Name, cs.GetType().Name + " on-terrain: " + e); }
                    }
                    return;
                }
                PhotonView view = PhotonView.Find(viewID);
                Player target = view != null ? view.GetComponent<Player>() : null;
                // A missing target, or one DiAim does not count as an enemy, ends dispatch here.
                if (!DiAim.IsEnemy(firer, target)) return;
                foreach (DiOnHit cs in firer.GetComponents<DiOnHit>())
                {
                    try
                    {
                        // A blocked hit goes to OnBulletBlocked instead of OnBulletHit, never
                        // both.
                        if (wasBlocked) cs.OnBulletBlocked(target, hitPoint, __instance);
                        else cs.OnBulletHit(target, hitPoint, __instance);
                    }
                    catch (Exception e) { DiLog.Warn("onhit_" + cs.GetType().Name, cs.GetType().Name + " on-hit: " + e); }
                }
            }
            catch (Exception e) { DiLog.Warn("hit", "Bullet hit dispatch: " + e.Message); }
        }
    }

    public abstract class DiOnHit : Technique
    {
        internal virtual void OnBulletTerrain(Vector2 point, Vector2 normal, ProjectileHit bullet) { }
        internal virtual void OnBulletBlocked(Player target, Vector2 point, ProjectileHit bullet) { }
        /// <summary>
        /// The only required override; the terrain and blocked hooks default to doing nothing.
        /// </summary>
        internal abstract void OnBulletHit(Player target, Vector2 point, ProjectileHit bullet);
    }

    // Fires from the block trigger rather than the bullet, at most once per 0.1 s.
    public abstract class DiBlockHit : DiOnHit
    {
        private Block block;
        /// <summary>
        /// Starting at -10 lets the first block through the 0.1 s gap check.
        /// </summary>
        private float lastBlock = -10f;

        protected abstract void OnBlock();

        protected virtual void Start()
        {
            // data comes from the base Technique; with no block found, OnBlock never fires.
            block = data != null ? data.block : null;
            if (block != null) block.BlockAction += HandleBlock;
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribing stops the block from calling into a destroyed component.
            if (block != null) block.BlockAction -= HandleBlock;
        }

        private void HandleBlock(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                if (data == null || player == null || Cine.Now - lastBlock < 0.1f) return;
                // The time is stored before OnBlock runs, so a throwing OnBlock still counts
                // toward the gap.
                lastBlock = Cine.Now;
                OnBlock();
            }
            catch (Exception e) { DiLog.Warn("block_" + GetType().Name, GetType().Name + " block: " + e); }
        }
    }
}
