/*
 * Applies damage, knockback and status effects to players by player ID. Blockable damage goes
 * through the target's CallTakeDamage. Unblockable damage, knockback and status effects run the
 * RPC method locally first and then send it to the other clients through UnboundLib, so each
 * client applies the effect once. Every RPC handler looks the target up by ID and does nothing if
 * the target is missing or dead. Knockback changes velocity only on the client that owns the
 * target.
 */
using HarmonyLib;
using InControl;
using System;
using System.Reflection;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Util;
using StandverseCards.Core;


namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbNet
    {
        /// <summary>
        /// The private velocity field of PlayerVelocity, found through reflection. If it is null,
        /// SbKnock does nothing.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        internal static void Damage(Player owner, Player target, float damage, Vector2 dir, bool unblockable)
        {
            if (target == null || target.data == null || target.data.dead || damage <= 0f)
            {
                return;
            }
            // A direction that is almost zero becomes straight up. The normalized direction scaled
            // by damage gives a vector of that length. For example, damage 15 with dir (3,4)
            // becomes (9,12).
            var direction = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            if (!unblockable)
            {
                var handler = target.data.healthHandler;
                if (handler != null)
                {
                    // The blockable path ends at CallTakeDamage and sends no RPC from here.
                    handler.CallTakeDamage(direction * damage, target.transform.position, null, owner);
                }

                return;
            }
            // -1 marks the case where there is no owner.
            var ownerId = owner != null ? owner.playerID : -1;
            SbPierce(ownerId, target.playerID, damage, direction.x, direction.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbNet), nameof(SbPierce), ownerId, target.playerID, damage, direction.x, direction.y);
            }
        }

        [UnboundRPC]
        public static void SbPierce(int ownerID, int targetID, float damage, float dx, float dy)
        {
            var target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
            {
                return;
            }
            try
            {
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy) * damage, target.transform.position, null, Players.ById(ownerID), true, true);
            }
            catch (Exception ex)
            {
                SbLog.Warn("pierce", "Unblockable damage failed: " + ex.Message);
            }
        }
        /// <summary>
        /// If the velocity is almost zero, the call is dropped before anything is sent. The flying
        /// time defaults to 0.3 seconds.
        /// </summary>
        internal static void Knock(Player target, Vector2 velocity, bool replace, float flying = 0.3f)
        {
            if (target == null || velocity.sqrMagnitude < 0.0001f)
            {
                return;
            }
            SbKnock(target.playerID, velocity.x, velocity.y, replace, flying);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbNet), nameof(SbKnock), target.playerID, velocity.x, velocity.y, replace, flying);
            }
        }

        [UnboundRPC]
        public static void SbKnock(int targetID, float vx, float vy, bool replace, float flying)
        {
            var target = Players.ById(targetID);
            // Only the client that owns the target changes its velocity. Other clients that get
            // the RPC return here.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data))
            {
                return;
            }
            var kick = new Vector2(vx, vy);
            // When TimeStop.Defer returns true, the kick is not applied here.
            if (TimeStop.Defer(target, kick))
            {
                return;
            }
            var motion = target.data.playerVel;
            if (motion == null || VelocityField == null)
            {
                return;
            }
            var current = (Vector2)VelocityField.GetValue(motion);
            // Example: with a current velocity of (5,0) and a kick of (0,10), replace gives (0,10)
            // and add gives (5,10).
            VelocityField.SetValue(motion, replace ? kick : current + kick);
            if (target.data.healthHandler != null && flying > 0f)
            {
                // Takes the maximum so that a short flying time does not cut short a longer one
                // already running.
                target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, flying);
            }
        }
        internal static void Status(Player target, float slow, float stun, float silence, float blockLock)
        {
            if (target == null)
            {
                return;
            }
            SbStatus(target.playerID, slow, stun, silence, blockLock);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbNet), nameof(SbStatus), target.playerID, slow, stun, silence, blockLock);
            }
        }

        [UnboundRPC]
        public static void SbStatus(int targetID, float slow, float stun, float silence, float blockLock)
        {
            var target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead)
            {
                return;
            }
            try
            {
                // Each effect is applied only when its value is positive, so passing 0 skips it.
                // An exception stops any effects that have not run yet.
                if (slow > 0f && target.data.stats != null)
                {
                    target.data.stats.RPCA_AddSlow(slow);
                }

                if (stun > 0f && target.data.stunHandler != null)
                {
                    target.data.stunHandler.AddStun(stun);
                }

                if (silence > 0f && target.data.silenceHandler != null)
                {
                    target.data.silenceHandler.RPCA_AddSilence(silence);
                }

                var block = target.data.block;
                if (blockLock > 0f && block != null)
                {
                    // Caps the counter at Cooldown() minus blockLock and never raises it. With a
                    // cooldown of 4 and blockLock 1.5, the counter drops to at most 2.5.
                    block.counter = Mathf.Min(block.counter, block.Cooldown() - blockLock);
                }
            }
            catch (Exception ex)
            {
                SbLog.Warn("status", "Status effect failed: " + ex.Message);
            }
        }
    }
}
