/*
 * Routes JoJolands hits and knockback into the game's health and velocity code. Damage calls
 * CallTakeDamage on the caller's client. Unblockable and Knock run their RPC body locally first
 * and then broadcast it, so every client receives the same arguments. Knockback takes effect only
 * on the victim's own client. It reads and writes PlayerVelocity's private velocity field through
 * reflection.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.JoJolands
{
    internal static class JdNet
    {
        // ---- ordinary damage: handed to the target's health handler, credited to the owner.
        internal static void Damage(Player owner, Player target, float damage, Vector2 dir)
        {
            // A null or dead target, or non-positive damage, is dropped. A near-zero direction
            // falls back to up. The force is the unit direction times the damage, so 20 damage to
            // the right gives (20, 0).
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            var hh = target.data.healthHandler;
            if (hh != null) hh.CallTakeDamage(d * damage, (Vector2)target.transform.position, null, owner, true);
        }

        // ---- unblockable hit: the stock highPriorityDamage path
        //      (params order: force, hitPos, damagingWeapon, damagingPlayer,
        //      selfInflicted, highPriorityDamage). Run here and replicated to the
        //      other clients.
        internal static void Unblockable(Player owner, Player target, float damage, Vector2 dir)
        {
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // The RPC carries IDs, not Player references, so -1 is sent when there is no owner.
            int ownerId = owner != null ? owner.playerID : -1;
            JdPierce(ownerId, target.playerID, damage, d.x, d.y);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(JdNet), nameof(JdPierce), ownerId, target.playerID, damage, d.x, d.y);
        }

        [UnboundRPC]
        public static void JdPierce(int ownerID, int targetID, float damage, float dx, float dy)
        {
            Player target = Util.Players.ById(targetID);
            // There is no local-only check here, so every client applies the hit itself, unlike
            // JdKnock.
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null) return;
            // Exceptions from the health handler are logged rather than thrown out of the RPC.
            try
            {
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy) * damage,
                    (Vector2)target.transform.position, null, Util.Players.ById(ownerID), true, true);
            }
            catch (Exception e) { JdLog.Warn("pierce", "Unblockable damage failed: " + e.Message); }
        }

        // ---- knockback: written straight into PlayerVelocity's private velocity
        //      field. Only the victim's own machine does that.
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        // The body's current velocity.
        internal static Vector2 VelocityOf(Player p)
        {
            // Returns zero instead of throwing when a link is missing, the field was not found, or
            // reading it fails.
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null) return Vector2.zero;
            try { return (Vector2)VelocityField.GetValue(p.data.playerVel); } catch { return Vector2.zero; }
        }

        internal static void Knock(Player target, Vector2 velocity, bool replace, float flying = 0.3f)
        {
            // Impulses with a squared length under 0.0001 are not sent at all.
            if (target == null || velocity.sqrMagnitude < 1e-4f) return;
            // Runs locally before broadcasting, but JdKnock discards the call on every client
            // except the victim's.
            JdKnock(target.playerID, velocity.x, velocity.y, replace, flying);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(JdNet), nameof(JdKnock), target.playerID, velocity.x, velocity.y, replace, flying);
        }

        [UnboundRPC]
        public static void JdKnock(int targetID, float vx, float vy, bool replace, float flying)
        {
            Player target = Util.Players.ById(targetID);
            // Only the client that owns the target moves it, so the same RPC reaching every client
            // changes the velocity once.
            if (target == null || target.data == null || target.data.dead || !Util.Players.IsLocal(target.data)) return;
            Vector2 v = new Vector2(vx, vy);
            // Time Stop: a knockback landing on a frozen body is handed to the time stop.
            if (Core.TimeStop.Defer(target, v)) return;
            // At this point TimeStop.Defer has declined the impulse, so it is applied now.
            PlayerVelocity pv = target.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                // With replace the velocity is overwritten; without it the impulse is added, so
                // current (5, 0) plus (0, 10) gives (5, 10).
                VelocityField.SetValue(pv, replace ? v : cur + v);
                // Being thrown is being airborne for a beat.
                if (target.data.healthHandler != null && flying > 0f)
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { JdLog.Warn("knock", "Knockback failed: " + e.Message); }
        }
    }
}
