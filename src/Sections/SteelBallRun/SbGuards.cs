/*
 * Guards players against enemy bullets and damage while Steel Ball Run stand effects are active,
 * using three Harmony prefixes. The RPCA_DoHit prefix asks StopBullet whether to cancel a bullet
 * hit; if so it marks the hit blocked and destroys the projectile. The DoDamage prefix sends
 * damage through Filter, which can cancel the call or shrink the damage vector. The Gun.Attack
 * prefix stops an armored player from firing. All three do nothing while SbGuard.Live is zero or
 * below; components such as SbLonesomeEffect raise that counter in Awake and lower it in
 * OnDestroy.
 */
using System;
using HarmonyLib;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbGuard
    {
        /// <summary>
        /// Count of live effects that need the guards; each patch returns early when it is zero or
        /// below.
        /// </summary>
        internal static int Live;

        /// <summary>
        /// True only for a non-null dealer on a different team from the victim, so self-damage and
        /// teammates never count as enemy hits.
        /// </summary>
        private static bool Enemy(Player victim, Player dealer)
        {
            return dealer != null
                && dealer != victim
                && !(dealer.teamID == victim.teamID);
        }

        /// <summary>
        /// A dealer holding the "Tusk Act 4" card pierces the guards; a null dealer never does.
        /// </summary>
        internal static bool Pierces(Player dealer)
        {
            return dealer != null
                && StandverseCards.Core.CardGate.Has(dealer, "Tusk Act 4");
        }

        /// <summary>
        /// Returns true to cancel the hit. The checks run in this order: dead or missing target or
        /// a non-enemy shooter, then piercing, armor, phase and untouchable. The first one that
        /// matches decides the result.
        /// </summary>
        internal static bool StopBullet(ProjectileHit hit, Player target)
        {
            Player dealer = hit.ownPlayer;
            if (target == null || target.data == null
                || target.data.dead || !Enemy(target, dealer))
            {
                return false;
            }

            // Piercing only gets through when StandGun.KindOf gives a non-negative value for the
            // projectile; any other bullet from that dealer is still checked against the guards.
            if (Pierces(dealer) && StandverseCards.Core.StandGun.KindOf(hit.gameObject) >= 0)
            {
                return false;
            }

            // Damage the armor soaks up, never negative; for example damage 55 with multiplier 0.5
            // gives 27.5.
            float damage = UnityEngine.Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr);

            SbTwentiethBoyEffect armor = target.GetComponent<SbTwentiethBoyEffect>();
            if (armor != null && armor.Armored)
            {
                armor.Absorb(damage, hit.transform.position);
                return true;
            }

            SbD4CEffect phase = target.GetComponent<SbD4CEffect>();
            if (phase != null && phase.Phased)
            {
                return true;
            }

            if (SbSbrGuard.Untouchable(target))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returning false makes DoDamage skip entirely, and returning true lets it run with the
        /// damage as changed here. Damage with no player, a zero vector, a player not in play, a
        /// dead or respawning player, or self-inflicted damage always goes through unchanged.
        /// </summary>
        internal static bool Filter(CharacterData data, ref UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position, Player dealer, bool ignoreBlock)
        {
            Player player = data.player;
            if (player == null || damage == UnityEngine.Vector2.zero
                || !data.isPlaying || data.dead)
            {
                return true;
            }

            if (data.healthHandler != null && data.healthHandler.isRespawning)
            {
                return true;
            }

            if (dealer == player)
            {
                return true;
            }

            // The guards are skipped only when the damage both ignores block and comes from a
            // piercing dealer; piercing alone does not bypass them.
            if (!ignoreBlock || !Pierces(dealer))
            {
                SbTwentiethBoyEffect armor = player.GetComponent<SbTwentiethBoyEffect>();
                if (armor != null && armor.Armored)
                {
                    armor.Absorb(damage.magnitude, position);
                    return false;
                }

                SbD4CEffect phase = player.GetComponent<SbD4CEffect>();
                if (phase != null && phase.Phased)
                {
                    return false;
                }

                if (SbSbrGuard.Untouchable(player))
                {
                    return false;
                }

                SbRainbowEffect rain = player.GetComponent<SbRainbowEffect>();
                if (rain != null && rain.RainBody && Enemy(player, dealer))
                {
                    // Clamp01 keeps this a reduction; with CrRainBody at 0.4, a vector of (10, 0)
                    // becomes (4, 0).
                    damage = damage * UnityEngine.Mathf.Clamp01(SbP7Cfg.CrRainBody.Value);
                }
            }

            // Grazing sits outside the guard block, so it still applies to piercing,
            // block-ignoring damage.
            SbHeyYaEffect hy = player.GetComponent<SbHeyYaEffect>();
            if (hy != null && Enemy(player, dealer) && hy.Grazes(damage, position))
            {
                damage = damage * UnityEngine.Mathf.Clamp01(SbP7Cfg.HyGraze.Value);
                hy.OnGraze(position);
            }

            return true;
        }
    }

    /// <summary>
    /// Higher Harmony priority runs earlier, so this prefix runs before default-priority prefixes.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class SbBulletGuardPatch
    {
        [HarmonyPriority(600)]
        private static bool Prefix(ProjectileHit __instance, int viewID, ref bool wasBlocked, bool __runOriginal)
        {
            // Unstoppable projectiles return true before __runOriginal is checked, so the hit goes
            // ahead even if an earlier prefix skipped it.
            if (StandverseCards.Core.Unstoppable.Is(__instance))
            {
                return true;
            }

            // Keeps an earlier prefix's skip in place.
            if (!__runOriginal)
            {
                return false;
            }

            if (SbGuard.Live <= 0 || __instance == null || viewID == -1 || wasBlocked)
            {
                return true;
            }

            try
            {
                // viewID identifies the hit object; -1 means nothing with a view was hit, which
                // was already excluded above.
                Photon.Pun.PhotonView view = Photon.Pun.PhotonView.Find(viewID);
                Player target = view != null ? view.GetComponent<Player>() : null;
                if (target == null || !SbGuard.StopBullet(__instance, target))
                {
                    return true;
                }

                // The hit is cancelled: wasBlocked is set, the projectile is marked, it is
                // destroyed, and the original is skipped.
                wasBlocked = true;
                StandCounters.MarkGuarded(__instance);
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
            catch (Exception e)
            {
                SbLog.Warn("guard_bullet", "Bullet guard: " + e.Message);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class SbDamageGuardPatch
    {
        [HarmonyPriority(600)]
        private static bool Prefix(CharacterData ___data, ref UnityEngine.Vector2 damage,
            UnityEngine.Vector2 position, Player damagingPlayer, bool ignoreBlock, bool __runOriginal)
        {
            if (StandverseCards.Core.Unstoppable.Damaging)
            {
                return true;
            }

            if (!__runOriginal)
            {
                return false;
            }

            // The HealthHandler's private data field comes through Harmony's ___data injection.
            if (SbGuard.Live <= 0 || ___data == null)
            {
                return true;
            }

            try
            {
                return SbGuard.Filter(___data, ref damage, position, damagingPlayer, ignoreBlock);
            }
            catch (Exception e)
            {
                SbLog.Warn("guard_damage", "Damage guard: " + e.Message);
                return true;
            }
        }
    }

    /// <summary>
    /// At priority 800 this runs before the 600-priority guards above; setting __result to false
    /// and skipping reports the attack as not fired.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class SbArmorShootPatch
    {
        [HarmonyPriority(800)]
        private static bool Prefix(Gun __instance, ref bool __result)
        {
            if (SbGuard.Live <= 0 || __instance == null || __instance.player == null)
            {
                return true;
            }

            SbTwentiethBoyEffect armor = __instance.player.GetComponent<SbTwentiethBoyEffect>();
            if (armor == null || !armor.Armored)
            {
                return true;
            }

            __result = false;
            return false;
        }
    }
}
