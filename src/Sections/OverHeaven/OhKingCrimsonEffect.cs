/*
 * Turns a successful block into a timed erasure followed by a delayed strike. OnBlock, on the
 * local owner only, starts a cooldown, records the erasure on every client through OhKcErase, arms
 * queued stand shots and schedules the strike. Update waits for strikeAt and for any time stop to
 * end. Strike then picks the nearest foe in range, applies damage and launch, and broadcasts
 * OhKcStrike, which ends the erasure entry and plays the visuals. OnDisable, OnDestroy, ResetPoint
 * and ClearAll drop a pending strike or erasure entries.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    // ============================================================
    // KING CRIMSON
    //
    // Blocking erases time for a few seconds. When the erasure ends,
    // the Epitaph strikes the nearest foe in range and launches them
    // unless the strike is blocked.
    // ============================================================
    public class OhKingCrimsonEffect : BlockTechnique, IOhReset
    {
        /// <summary>players currently erased, id -> erased until</summary>
        private static readonly Dictionary<int, float> ErasedUntil = new Dictionary<int, float>();

        /// <summary>
        /// Expired entries stay in the table; the time comparison makes them read as not erased.
        /// </summary>
        internal static bool IsErased(Player p)
        {
            float until;
            return p != null && ErasedUntil.Count > 0
                && ErasedUntil.TryGetValue(p.playerID, out until) && Time.time < until;
        }

        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
            // Paired with the decrement in OnDestroy, so the count tracks live instances.
            OhGuard.Guards++;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            OhReset.All.Remove(this);
            OhGuard.Guards--;
            if (player != null)
                ErasedUntil.Remove(player.playerID);
        }
        private void OnDisable()
        {
            strikePending = false;
            if (player != null)
                ErasedUntil.Remove(player.playerID);
        }

        public void ResetPoint(bool battleStart)
        {
            strikePending = false;
            // readyAt is zeroed only at battle start, so a cooldown carries over between points in
            // the same battle.
            if (battleStart)
                readyAt = 0f;
        }
        internal static void ClearAll()
        {
            ErasedUntil.Clear();
        }

        protected override void OnBlock()
        {
            // Only the owning client runs the ability; the others receive the results by RPC.
            if (!IsLocal || !Alive)
                return;
            if (Time.time < readyAt || TimeStop.IsFrozen(player))
                return;

            float erase = Mathf.Clamp(OhCfg.KcErase.Value, 0.2f, 3f);
            // The cooldown is at least the erasure plus 0.5 s. With erase 2 and a configured
            // cooldown of 1, readyAt is now + 2.5, so no block lands while a strike is pending.
            readyAt = Time.time + Mathf.Max(erase + 0.5f, OhCfg.KcCooldown.Value);

            OhKcErase(player.playerID, erase);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhKingCrimsonEffect), nameof(OhKcErase), player.playerID, erase);

            // shots fired during the erasure are the queued ones
            if (OhShots.StandKind >= 0)
                StandGun.Arm(player, OhShots.StandKind,
                             Mathf.Max(1, OhCfg.KcShots.Value), erase + 6f);

            strikePending = true;
            // The strike is due when the erasure ends; Update polls for it.
            strikeAt = Time.time + erase;
            OhLog.Once("kc_erase",
                string.Format("King Crimson erased time ({0:0.0}s).", erase));
        }

        /// <summary>
        /// A value of 0 means the ability is ready at once.
        /// </summary>
        private float readyAt;

        // the Epitaph fires AFTER the erasure, not at the press
        private float strikeAt;
        private bool strikePending;

        private void Update()
        {
            if (!strikePending || !IsLocal)
                return;
            // Death cancels the pending strike rather than delaying it.
            if (!Alive)
            {
                strikePending = false;
                return;
            }
            // A time stop holds the strike until the first unfrozen frame after strikeAt.
            if (Time.time < strikeAt || TimeStop.IsFrozen(player))
                return;
            // Cleared before the call, so a throwing Strike is not retried every frame.
            strikePending = false;
            try { Strike(); }
            catch (Exception e) { OhLog.Warn("kc_strike", "King Crimson strike: " + e); }
        }

        /// <summary>the Epitaph: strikes the nearest foe in range</summary>
        private void Strike()
        {
            // Effects aim from the stand spirit's position, while the foe search uses the owner's
            // transform.
            Vector2 user = StandSpirit.PositionOf(player);

            // the nearest foe in range, if there is one
            Player target = OhNet.Nearest(player, transform.position,
                                          Mathf.Max(1f, OhCfg.KcRange.Value));
            int targetID = -1;
            bool blocked = false;
            if (target != null)
            {
                targetID = target.playerID;
                Vector2 d = OhNet.DirTo(user, target.transform.position);
                // Hit reports false when the strike is blocked, and a blocked strike skips the
                // launch.
                blocked = !OhNet.Hit(player, target,
                    OhCfg.KcStrikeDamage.Value * DamageScale(Gun), d);
                if (!blocked)
                    OhNet.Launch(target,
                        (d + Vector2.up * 0.35f).normalized * OhCfg.KcLaunch.Value, 0.5f);
            }

            // Also ends the erasure on every client, the owner included, because OhKcStrike
            // removes the entry.
            OhKcStrike(player.playerID, targetID, blocked);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhKingCrimsonEffect), nameof(OhKcStrike),
                                             player.playerID, targetID, blocked);
            OhLog.Once("kc_strike", string.Format(
                "King Crimson's Epitaph strike fired (target {0}, blocked {1}).",
                target != null ? target.playerID.ToString() : "none", blocked));
        }

        // ============================================================
        // EFFECTS
        // ============================================================

        [UnboundRPC]
        public static void OhKcErase(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
                return;

            // Overwrites the entry, so erasing again restarts the timer from now.
            ErasedUntil[playerID] = Time.time + seconds;

            OhAura.Show(p, OhAura.Style.Erase, seconds, OhColors.Crimson);
            Sfx.Play("oh_erase", 0.9f, 1f, 0f);
            StandSpirit spirit = StandSpirit.Of(p);
            if (spirit != null)
                spirit.Flash(1.5f);
            if (BodyVisibility.Visible(p))
            {
                Vector2 pos = p.transform.position;
                Fx.Flash(pos, 5f, OhColors.A(OhColors.Crimson, 0.6f), 0.18f);
                Fx.Ring(pos, 0.5f, 9f, OhColors.A(OhColors.Crimson, 0.8f), 0.35f);
            }
            Fx.Shake(Vector2.up * 0.4f);
        }

        [UnboundRPC]
        public static void OhKcStrike(int playerID, int targetID, bool blocked)
        {
            // Removed before the player lookup, so the entry is cleared even when the lookup
            // fails.
            ErasedUntil.Remove(playerID);

            Player p = Players.ById(playerID);
            if (p == null)
                return;
            // the erasure ends with the strike
            OhAura.End(p, OhAura.Style.Erase);
            Sfx.Play("oh_epitaph", 1f, 1f, 0f);

            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead)
            {
                // no target: just a ring around the user
                if (BodyVisibility.Visible(p))
                    Fx.Ring(p.transform.position, 6f, 0.4f,
                            OhColors.A(OhColors.Crimson, 0.7f), 0.25f);
                return;
            }

            // the stand lunges at the target even when the strike is blocked
            Vector2 targetPos = t.transform.position;
            Vector2 dir = OhNet.DirTo(StandSpirit.PositionOf(p), targetPos);
            StandSpirit spirit = StandSpirit.Of(p);
            if (spirit != null)
                spirit.Strike(targetPos, 0.3f);

            if (blocked)
            {
                // Sparks burst half a unit in front of the target, back toward the user.
                Fx.Sparks(targetPos - dir * 0.5f, -dir, 120f,
                          8, 5f, 11f, new Color(1f, 1f, 1f, 0.9f), 0.2f, 0.1f);
                return;
            }

            // the strike landed: impact and two crossing slashes
            StandFx.Impact(targetPos, dir, 1.3f, OhColors.A(OhColors.Crimson, 0.95f), true);

            // perp is dir turned 90° counter-clockwise. The two beams are tilted opposite ways
            // across dir and both pass through the target, forming an X.
            Vector2 perp = new Vector2(-dir.y, dir.x);
            Fx.Beam(targetPos - dir * 1.6f + perp * 1.2f,
                    targetPos + dir * 1.6f - perp * 1.2f,
                    0.3f, OhColors.A(OhColors.Crimson, 0.95f), 0.25f);
            Fx.Beam(targetPos - dir * 1.6f - perp * 0.6f,
                    targetPos + dir * 1.6f + perp * 0.6f,
                    0.18f, OhColors.A(Color.white, 0.85f), 0.2f);
            Fx.Shake(dir * 0.8f);
        }

        /// <summary>
        /// Effect shown where erased time skipped a hit.
        /// </summary>
        internal static void SkippedFx(Vector2 at)
        {
            // Purely visual plus a one-time log; it does not read or change ErasedUntil.
            Fx.Sparks(at, Vector2.up, 360f,
                      6, 3f, 8f, OhColors.A(OhColors.Crimson, 0.9f), 0.25f, 0.1f);
            Fx.Flash(at, 1.2f, OhColors.A(OhColors.Crimson, 0.5f), 0.12f);
            OhLog.Once("kc_skip", "King Crimson's erased time skipped a hit.");
        }
    }
}
