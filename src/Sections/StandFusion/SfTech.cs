using UnityEngine;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>Small value helpers shared by the effect classes.</summary>
    internal static class SfBullet
    {
        /// <summary>Let a beam bullet's trail pass through walls.</summary>
        internal static void PierceWalls(GameObject bullet)
        {
            RayCastTrail beam = bullet == null ? null : bullet.GetComponent<RayCastTrail>();
            if (beam != null) beam.mask = beam.ignoreWallsMask;
        }

        internal static float Dealt(ProjectileHit hit)
        {
            if (!(hit != null)) return 0f;
            // Never negative, so a negative damage multiplier reads as no damage.
            return Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr);
        }

        /// <summary>Heading of the bullet at the moment it connects.</summary>
        internal static Vector2 Dir(ProjectileHit hit, Player target)
        {
            MoveTransform m = hit == null ? null : hit.GetComponent<MoveTransform>();
            Vector2 v = m == null ? Vector2.zero : (Vector2)m.velocity;
            // A bullet that is nearly stopped takes its heading from the bullet toward the target.
            if (v.sqrMagnitude < 0.01f && hit != null && target != null)
                v = (Vector2)target.transform.position - (Vector2)hit.transform.position;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.right;
        }
    }

    /* Every projectile a player fires runs through the gun stat changes and the techniques
       carried by that player, found on the player's own components.

       This is the machinery several stands share; each effect still only acts on its own power. */
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class SfBulletSetupPatch
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(Gun __instance, GameObject obj)
        {
            // Returns early when no technique and no gun stat change is live anywhere, so the
            // common case costs nothing.
            if (obj == null || __instance == null || (SfTechnique.All.Count == 0 && SfGunBuff.Count == 0)) return;
            try
            {
                Player owner = __instance.player;
                if (owner == null) return;
                // Gun stat changes apply before the techniques, so a technique reads the damage
                // and speed already boosted.
                SfGunBuff.ApplyToBullet(owner, obj);
                // Live gun stat changes apply to every shot in the same bullet setup pass.
                if (SfTechnique.All.Count == 0) return;
                int kind = Core.StandGun.KindOf(obj);
                foreach (SfTechnique t in owner.GetComponents<SfTechnique>())
                {
                    // Each technique gets its own try, so one failing effect does not stop the
                    // others from setting up the bullet.
                    try { t.OnBulletSetup(obj, kind); }
                    catch (System.Exception e) { SfLog.Warn("setup_" + t.GetType().Name, t.GetType().Name + " bullet setup: " + e); }
                }
            }
            catch (System.Exception e) { SfLog.Warn("bullet_setup", "Bullet setup: " + e.Message); }
        }
    }

    /* Runs the moment a shot connects. The bullet is `this`, hasControl is its own field, and the
       player that was hit is found from viewID. */
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SfBulletHitPatch
    {
        /// <summary>
        /// The hit can land on any client; techniques get hasControl so they can act only on the
        /// controlling one.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (__instance == null || SfTechnique.All.Count == 0) return;
            try
            {
                Player owner = __instance.ownPlayer;
                if (owner == null) return;
                SfTechnique[] list = owner.GetComponents<SfTechnique>();
                if (list.Length == 0) return;
                // The player resolved from viewID is the one struck, passed on to techniques as
                // their target.
                Player target = SfAim.FromView(viewID);
                foreach (SfTechnique t in list)
                {
                    try { t.OnBulletHit(__instance, target, hitPoint, ___hasControl, wasBlocked); }
                    catch (System.Exception e) { SfLog.Warn("hit_" + t.GetType().Name, t.GetType().Name + " bullet hit: " + e); }
                }
            }
            catch (System.Exception e) { SfLog.Warn("bullet_hit", "Bullet hit: " + e.Message); }
        }
    }

    /* Fires when the local player pulls the trigger for a weapon-gun attack.
       forceAttack attacks (internal chain fires) are skipped. */
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class SfAttackPatch
    {
        private static void Postfix(Gun __instance, bool __result, bool forceAttack)
        {
            // Only successful, player-initiated attacks count as trigger pulls.
            if (!__result || forceAttack || SfTechnique.All.Count == 0 || __instance == null) return;
            try
            {
                Player owner = __instance.player;
                // Only the local owner fires trigger pull hooks, so a trigger pull is handled once
                // and not on every client.
                if (owner == null || owner.data == null || !Util.Players.IsLocal(owner.data)) return;
                foreach (SfTechnique t in owner.GetComponents<SfTechnique>())
                {
                    try { t.OnTriggerPull(); }
                    catch (System.Exception e) { SfLog.Warn("pull_" + t.GetType().Name, t.GetType().Name + " trigger pull: " + e); }
                }
            }
            catch (System.Exception e) { SfLog.Warn("attack", "Attack hook: " + e.Message); }
        }
    }

    /* Gun stat change 1: fire rate. Dividing the used cooldown scales the weapon gun for every
       effect and card at once. */
    [HarmonyPatch(typeof(Gun), "usedCooldown", MethodType.Getter)]
    internal static class SfCooldownPatch
    {
        private static void Postfix(Gun __instance, ref float __result)
        {
            if (SfGunBuff.Count == 0 || __instance == null || __instance.player == null) return;
            try
            {
                float mult = SfGunBuff.Mult(__instance.player, SfGunBuff.FireRate);
                // A multiplier of 2 halves the cooldown, so fire rate doubles; 1 and non-positive
                // values leave it unchanged.
                if (mult != 1f && mult > 0f) __result /= mult;
            }
            catch (System.Exception e) { SfLog.Warn("cooldown", "Cooldown patch: " + e.Message); }
        }
    }
}
