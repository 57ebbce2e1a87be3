using System;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// ProjectileHit.RPCA_DoHit, on every client, as the hit is applied. A bullet that hit a wall
    /// lets a balloon shot pop; a bullet that hit an unblocking foe is handed to the dealer's cards.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class BzBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            // Nothing runs until some card of this section is live; the count check keeps every
            // other hit on the cheap path.
            if (BzLive.Count == 0 || __instance == null) return;
            try
            {
                // A viewID of -1 carries no view, so it is treated as a hit with no player behind
                // it.
                PhotonView view = viewID != -1 ? PhotonView.Find(viewID) : null;
                Player hitPlayer = view != null ? view.GetComponent<Player>() : null;

                // A bullet that struck a wall rather than a player.
                if (hitPlayer == null)
                {
                    // Wall pops run on every client, with hasControl passed through so the balloon
                    // can tell the owning client apart.
                    BzBalloon balloon = __instance.GetComponent<BzBalloon>();
                    if (balloon != null) balloon.WallPop(___hasControl);
                    return;
                }

                // From here on only the client that controls the bullet acts, so each card's
                // effect is raised once rather than once per client.
                if (!___hasControl || wasBlocked) return;
                Player dealer = __instance.ownPlayer;
                // Friendly hits and hits on a blocking foe give the dealer's cards nothing.
                if (!BzNet.IsEnemy(dealer, hitPlayer) || BzNet.Blocking(hitPlayer)) return;
                GameObject g = dealer.gameObject;

                // Read once up front because both Metallica and Iron Camouflage depend on it.
                bool ambush = __instance.GetComponent<BzAmbushShot>() != null;
                var metallica = g.GetComponent<BzMetallica>();
                if (metallica != null) metallica.OnHit(dealer, hitPlayer, hitPoint, ambush);
                if (ambush) BzIronCamouflage.OnAmbushHit(dealer, hitPlayer, hitPoint);
                var bastet = g.GetComponent<BzBastet>();
                if (bastet != null) bastet.OnHit(dealer, hitPlayer);
                var flash = g.GetComponent<BzJumpinJackFlash>();
                if (flash != null) flash.OnHit(dealer, hitPlayer);
                // Read damage here, after block has been ruled out, so a blocked bullet adds nothing.
                var kiss = g.GetComponent<BzKiss>();
                // A negative multiplier is floored to zero, so the damage handed to Kiss is never
                // negative. For example, 55 damage at a 0.5 multiplier hands over 27.5.
                if (kiss != null) kiss.OnHit(dealer, hitPlayer, hitPoint, __instance.damage * Mathf.Max(0f, __instance.dealDamageMultiplierr));
                if (g.GetComponent<BzWhiteAlbum>() != null) BzWhiteAlbum.Chill(dealer, hitPlayer);
            }
            catch (Exception e) { BzLog.Warn("bullet_hit", "Bullet hit: " + e); }
        }
    }

    /// <summary>
    /// Gun.Attack, after a firing action that actually happened (not a forced one): Tubular Bells
    /// counts the shot.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class BzAttackPatch
    {
        private static void Postfix(Gun __instance, bool __result, bool forceAttack)
        {
            // Forced attacks and attempts that did not fire return early, so only real shots count
            // toward Tubular Bells.
            if (BzLive.Count == 0 || !__result || forceAttack || __instance == null || __instance.player == null) return;
            try
            {
                var bells = __instance.player.GetComponent<BzTubularBells>();
                if (bells != null) bells.OnFired();
            }
            catch (Exception e) { BzLog.Warn("attack", "Attack count: " + e); }
        }
    }

    /// <summary>
    /// HealthHandler.DoDamage, which every source of damage goes through. Health is read in the
    /// Prefix and again in the Postfix, so only what actually came off health counts.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class BzDamagePatch
    {
        private static void Prefix(CharacterData ___data, out float __state)
        {
            // Passed to the Postfix through __state; with no data it is 0, which makes applied
            // come out at or below zero there.
            __state = ___data != null ? ___data.health : 0f;
        }

        private static void Postfix(CharacterData ___data, Player damagingPlayer, float __state)
        {
            if (BzLive.Count == 0 || ___data == null || ___data.player == null) return;
            // Measured as the drop in health, so anything that softened or cancelled the hit in
            // between is already taken into account. For example, 100 before and 70 after gives
            // 30.
            float applied = __state - ___data.health;
            // Zero or negative means no damage landed, or the player was healed, so nothing is
            // reported.
            if (applied <= 0f) return;
            try
            {
                GameObject g = ___data.player.gameObject;
                var ebony = g.GetComponent<BzEbonyDevil>();
                if (ebony != null) ebony.OnDamaged(damagingPlayer, applied);
                var camo = g.GetComponent<BzIronCamouflage>();
                if (camo != null) camo.OnDamaged();
                var big = g.GetComponent<BzNotoriousBig>();
                if (big != null) big.OnDamaged();
            }
            catch (Exception e) { BzLog.Warn("damage", "Damage hook: " + e); }
        }
    }

    /// <summary>
    /// Gun.BulletInit, once per bullet as it fires. This is what Geb listens with.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    internal static class BzBulletInitPatch
    {
        private static void Postfix(Gun __instance)
        {
            // Gated on Geb's own list, not BzLive, so bullets cost nothing while no Geb is in
            // play.
            if (BzGeb.All.Count == 0 || __instance == null || __instance.player == null) return;
            try { BzGeb.Heard(__instance.player); }
            catch (Exception e) { BzLog.Warn("geb_hear", "Geb hearing: " + e); }
        }
    }
}
