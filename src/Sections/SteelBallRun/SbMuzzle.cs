/*
 * Fires the owner's own gun from any point and in any direction. FireFrom raises a static flag and
 * stores the point, uses reflection to set the gun's private forceShootDir, and calls Attack. A
 * finally block then restores the direction and sinceAttack and lowers the flag. While the flag is
 * up, a Harmony prefix on PhotonNetwork.Instantiate replaces the spawn position with the stored
 * point.
 */
using HarmonyLib;
using InControl;
using System;
using System.Reflection;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using StandverseCards.Util;


namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbMuzzle
    {
        /// <summary>
        /// Found through reflection. If the field cannot be found this is null, and FireFrom then
        /// refuses to fire.
        /// </summary>
        private static readonly FieldInfo ForceDir = AccessTools.Field(typeof(Gun), "forceShootDir");

        /// <summary>
        /// Shared by FireFrom and the Instantiate prefix. They are set only for as long as the
        /// Attack call lasts.
        /// </summary>
        internal static bool Active;
        internal static Vector3 At;

        internal static bool FireFrom(Player owner, Vector2 at, Vector2 dir)
        {
            var gun = SbAim.GunOf(owner);
            // Only the client that owns the player fires, which avoids a duplicate shot from each
            // remote copy.
            if (gun == null || owner.data == null || owner.data.dead || !Players.IsLocal(owner.data) || ForceDir == null)
            {
                return false;
            }

            // A direction that is almost zero falls back to Vector2.right.
            var shootDir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            var oldDir = (Vector3)ForceDir.GetValue(gun);
            // The old sinceAttack is saved and put back afterward, so this extra shot leaves the
            // owner's normal fire timing as it was.
            var oldSince = gun.sinceAttack;
            var fired = false;
            Active = true;
            At = new Vector3(at.x, at.y, 0f);
            try
            {
                ForceDir.SetValue(gun, new Vector3(shootDir.x, shootDir.y, 0f));

                // FireFrom returns whatever Attack returns, and the first-fire log uses the same
                // value.
                fired = gun.Attack(0f, true, 1f, 1f, false);
            }
            catch (Exception ex)
            {
                SbLog.Warn("muzzle", "Shot from another point failed: " + ex);
            }
            finally
            {
                Active = false;
                ForceDir.SetValue(gun, oldDir);
                gun.sinceAttack = oldSince;
            }

            if (fired)
            {
                SbLog.Once("muzzle", string.Format("Fired the owner's gun from another point for the first time ({0:0.#},{1:0.#}).", at.x, at.y));
            }

            return fired;
        }
    }

    [HarmonyPatch(typeof(PhotonNetwork), nameof(PhotonNetwork.Instantiate))]
    internal static class SbMuzzlePatch
    {
        /// <summary>
        /// Rewrites the position by ref before Instantiate runs, but only while a FireFrom call is
        /// in progress.
        /// </summary>
        private static void Prefix(ref Vector3 position)
        {
            if (SbMuzzle.Active)
            {
                position = SbMuzzle.At;
            }
        }
    }
}
