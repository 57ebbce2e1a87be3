/*
 * Intercepts incoming bullets and damage through Harmony prefixes and lets OhGuard decide, for
 * each enemy hit, whether it is skipped, returned through OhGerEffect, redirected through
 * OhLoveTrainEffect, or partly absorbed as passive damage. The bullet and damage guards run at
 * high priority and only do work while AnyGuard holds. A stopped bullet is marked blocked and
 * destroyed, and its original hit is skipped. Stopped hits are recorded for the current frame so
 * WasErased and WasReturned can be asked afterwards. OhPass grants one-shot tokens that make a
 * dealer's next hit on a victim count as pure, and OhBtdPatch runs last so OhBtdEffect can
 * intercept damage.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;
namespace StandverseCards.Sections.OverHeaven
{
    static class OhGuard
    {
        /// <summary>
        /// Instance IDs of bullets returned during returnedFrame; they only count for that frame
        /// and are cleared lazily by the next MarkReturned.
        /// </summary>
        private static readonly HashSet<int> Returned = new HashSet<int>();
        private static int returnedFrame = -1;
        internal static int Guards;
        /// <summary>
        /// The patches skip all guard work unless this counter or Core.StandCounters.Guards is
        /// above zero.
        /// </summary>
        internal static bool AnyGuard => Guards > 0 || Core.StandCounters.Guards > 0;
        private static void MarkErased(ProjectileHit h) =>
            Core.StandCounters.MarkGuarded(h);

        internal static bool WasErased(ProjectileHit h) =>
            Core.StandCounters.WasGuarded(h);
        /// <summary>
        /// True only when h was marked during this same frame; marks from earlier frames count as
        /// absent even before the set is cleared.
        /// </summary>
        internal static bool WasReturned(ProjectileHit h)
        {
            return returnedFrame == Time.frameCount && h != null && Returned.Contains(h.GetInstanceID());
        }
        private static void MarkReturned(ProjectileHit h)
        {
            // The first mark on a new frame discards the previous frame's IDs, so the set never
            // holds more than one frame of returns.
            if (returnedFrame != Time.frameCount)
            {
                Returned.Clear();
                returnedFrame = Time.frameCount;
            }
            Returned.Add(h.GetInstanceID());
        }
        /// <summary>
        /// A dealer counts as an enemy only if present, not the victim and on another team, so null
        /// dealers and teammates never trigger guard effects here.
        /// </summary>
        private static bool Enemy(Player victim, Player dealer) =>
            dealer != null && dealer != victim && dealer.teamID != victim.teamID;
        /// <summary>
        /// Returns true when the bullet must not land. Checks run in a fixed order: unstoppable
        /// bullets, skipped hits, a ready return, then an active redirect; the first that applies
        /// wins.
        /// </summary>
        internal static bool StopBullet(ProjectileHit hit, Player target, Vector2 point)
        {
            Player dealer = hit.ownPlayer;
            if (target == null || target.data == null || target.data.dead || !Enemy(target, dealer))
                return false;
            // Effective damage, never negative: damage 50 with multiplier 1.5 gives 75, which is
            // what Ready and Redirect judge.
            float d = Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr);
            if (Core.Unstoppable.Is(hit))
            {
                OhGerEffect u = target.GetComponent<OhGerEffect>();
                if (u == null || !u.Ready(d, true))
                    return false;
                u.Return(dealer, point);
                MarkErased(hit);
                MarkReturned(hit);
                return true;
            }
            if (Core.StandCounters.SkipsHit(target, dealer))
            {
                Core.StandCounters.RaiseErasedHitSkipped(point);
                MarkErased(hit);
                return true;
            }
            OhGerEffect ger = target.GetComponent<OhGerEffect>();
            if (ger != null && ger.Ready(d, false))
            {
                ger.Return(dealer, point);
                MarkErased(hit);
                MarkReturned(hit);
                return true;
            }
            // Skipped while OhNet.Redirecting is set, so a hit arising during a redirect passes
            // through instead of being redirected again.
            if (!OhNet.Redirecting && OhLoveTrainEffect.IsActive(target))
            {
                OhLoveTrainEffect lt = target.GetComponent<OhLoveTrainEffect>();
                if (lt != null)
                {
                    lt.Redirect(dealer, d, point);
                    MarkErased(hit);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returning true lets HealthHandler.DoDamage run with the possibly reduced damage; false
        /// cancels it. Zero, self-inflicted, blocked, respawning or non-playing cases pass
        /// untouched.
        /// </summary>
        internal static bool AllowDamage(CharacterData data, ref Vector2 damage, Player dealer, bool ignoreBlock)
        {
            Player p = data.player;
            if (p == null || damage == Vector2.zero || !data.isPlaying || data.dead)
                return true;
            if (data.healthHandler != null && data.healthHandler.isRespawning)
                return true;
            if (data.block != null && data.block.IsBlocking() && !ignoreBlock)
                return true;
            if (dealer == p)
                return true;
            float d = damage.magnitude;
            Vector2 dp = p.transform.position;
            // Pure damage bypasses skipping, redirecting and the passive reduction, and is
            // returned only if Ready accepts the pure flag.
            bool pure = OhNet.TuskHit || Core.Unstoppable.Damaging;
            if (!pure && Core.StandCounters.SkipsHit(p, dealer))
            {
                Core.StandCounters.RaiseErasedHitSkipped(dp);
                return false;
            }
            OhGerEffect ger = p.GetComponent<OhGerEffect>();
            if (ger != null && Enemy(p, dealer) && ger.Ready(d, pure))
            {
                ger.Return(dealer, dp);
                return false;
            }
            if (OhNet.Redirecting)
                return true;
            OhLoveTrainEffect lt = p.GetComponent<OhLoveTrainEffect>();
            if (lt == null)
                return true;
            // The pass token is consumed before checking whether the redirect is active, so it is
            // spent on this hit either way.
            if (!pure && OhPass.Consume(p, dealer))
                pure = true;
            if (OhLoveTrainEffect.IsActive(p))
            {
                if (pure)
                    return true;
                lt.Redirect(dealer, d, dp);
                return false;
            }
            // Passive path: an inactive redirect still absorbs fraction f of enemy damage.
            // Example: damage (30, 40) has magnitude 50; with f 0.25 the hit becomes (22.5, 30)
            // and Passive receives 12.5.
            if (pure || !Enemy(p, dealer))
                return true;
            float f = Mathf.Clamp01(OhCfg.LtPassive.Value);
            if (f <= 0f)
                return true;
            damage = damage * (1f - f);
            lt.Passive(dealer, d * f, dp);
            return true;
        }
    }
    static class OhPass
    {
        private static readonly Dictionary<long, float> Tokens = new Dictionary<long, float>();
        /// <summary>
        /// Packs the victim ID into the high 32 bits and the dealer ID into the low 32, using -1
        /// for null; victim 2 and dealer 5 give 0x0000000200000005.
        /// </summary>
        private static long Key(Player v, Player d) =>
            ((v != null ? (long)v.playerID : -1L) << 32) ^ (uint)(d != null ? d.playerID : -1);
        /// <summary>
        /// A token lasts one second of Cine.Now; calling again for the same pair replaces its
        /// expiry.
        /// </summary>
        internal static void Allow(Player victim, Player dealer) =>
            Tokens[Key(victim, dealer)] = Cine.Now + 1f;
        internal static bool Consume(Player victim, Player dealer)
        {
            if (Tokens.Count == 0)
                return false;
            long k = Key(victim, dealer);
            float t;
            if (!Tokens.TryGetValue(k, out t))
                return false;
            // The token is removed even when expired, so each Allow grants at most one pure hit.
            Tokens.Remove(k);
            return Cine.Now <= t;
        }
        internal static void ClearAll() => Tokens.Clear();
    }
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    static class OhBulletGuardPatch
    {
        [HarmonyPriority(Priority.High)]
        static bool Prefix(ProjectileHit __instance, Vector2 hitPoint, int viewID, ref bool wasBlocked, bool __runOriginal)
        {
            // An earlier prefix already skipped the original; keep it skipped.
            if (!__runOriginal)
                return false;
            // With no active guard, viewID -1 or an already blocked hit, the original runs
            // unchanged.
            if (!OhGuard.AnyGuard || __instance == null || viewID == -1 || wasBlocked)
                return true;
            try
            {
                PhotonView pv = PhotonView.Find(viewID);
                Player target = pv != null ? pv.GetComponent<Player>() : null;
                if (target == null || !OhGuard.StopBullet(__instance, target, hitPoint))
                    return true;
                // Setting wasBlocked, destroying the bullet and returning false keeps the original
                // hit from applying.
                wasBlocked = true;
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
            catch (Exception e)
            {
                OhLog.Warn("guard_bullet", "Bullet guard: " + e);
                return true;
            }
        }
    }
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    static class OhDamageGuardPatch
    {
        [HarmonyPriority(Priority.High)]
        static bool Prefix(CharacterData ___data, ref Vector2 damage, Player damagingPlayer, bool ignoreBlock, bool __runOriginal)
        {
            if (!__runOriginal)
                return false;
            if (!OhGuard.AnyGuard || ___data == null)
                return true;
            try
            {
                return OhGuard.AllowDamage(___data, ref damage, damagingPlayer, ignoreBlock);
            }
            catch (Exception e)
            {
                OhLog.Warn("guard_damage", "Damage guard: " + e);
                return true;
            }
        }
    }
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    static class OhBtdPatch
    {
        /// <summary>
        /// Very low priority runs this after the high-priority damage guard, so it sees damage
        /// already cut by the passive path and stays inert if the guard cancelled the call.
        /// </summary>
        [HarmonyPriority(Priority.VeryLow)]
        static bool Prefix(HealthHandler __instance, CharacterData ___data, Vector2 damage, Player damagingPlayer, bool lethal, bool ignoreBlock, bool __runOriginal)
        {
            if (!__runOriginal)
                return false;
            if (___data == null || __instance == null || __instance.isRespawning)
                return true;
            OhBtdEffect btd = ___data.GetComponent<OhBtdEffect>();
            if (btd == null)
                return true;
            try
            {
                return btd.Intercept(damage, lethal, ignoreBlock, damagingPlayer);
            }
            catch (Exception e)
            {
                OhLog.Warn("btd_patch", "Bites the Dust: " + e);
                return true;
            }
        }
    }
}
