/*
 * Applies effects to players locally and, in networked games, sends the same call to the other
 * clients. Each RPC carries player ids and plain float components. The RPC handlers look players
 * up by id. The movement handlers DiLaunch and DiNudge act only on the client where the target is
 * local: they offer the push to TimeStop.Defer, then write PlayerVelocity's private velocity field
 * through reflection. Damage, SelfBounce and SetVelocity are never broadcast; the last two only
 * touch a local player. Every handler catches and logs its own exceptions.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using Sonigon;
using Sonigon.Internal;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    public class DiNet : MonoBehaviour
    {
        /// <summary>
        /// Reflection handle to PlayerVelocity's private velocity; every writer checks it for null
        /// before use.
        /// </summary>
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void Launch(Player target, Vector2 velocity, float flying = 0.5f)
        {
            if (target == null) return;
            DiLaunch(target.playerID, velocity.x, velocity.y, flying);
            // The sender calls the handler itself and RPC_Others reaches the rest, so it never
            // gets the call twice; each handler then filters by locality.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiNet), nameof(DiLaunch), target.playerID, velocity.x, velocity.y, flying);
        }

        internal static void Nudge(Player target, Vector2 velocity)
        {
            if (target == null) return;
            DiNudge(target.playerID, velocity.x, velocity.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiNet), nameof(DiNudge), target.playerID, velocity.x, velocity.y);
        }

        internal static void Unblockable(Player dealer, Player target, Vector2 dir, float damage)
        {
            // Zero or negative damage does nothing.
            if (dealer == null || target == null || damage <= 0f) return;
            DiHurt(dealer.playerID, target.playerID, damage, dir.x, dir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiNet), nameof(DiHurt), dealer.playerID, target.playerID, damage, dir.x, dir.y);
        }

        // Blockable: routes through the game's own damage call, so blocking applies.
        // Callers that need it unblockable use Unblockable.
        internal static void Damage(Player dealer, Player target, Vector2 dir, float damage)
        {
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            HealthHandler health = target.data.healthHandler;
            if (health == null) return;
            // A near-zero direction becomes straight up, so the damage vector keeps a length equal
            // to the damage.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            health.CallTakeDamage(d * damage, target.transform.position, null, dealer, true);
        }

        internal static void Heal(Player p, float amount)
        {
            if (p == null || amount <= 0f) return;
            DiHeal(p.playerID, amount);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiNet), nameof(DiHeal), p.playerID, amount);
        }

        internal static void SelfBounce(Player p, float upSpeed)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            if (p.data.playerVel == null || VelocityField == null) return;
            try
            {
                // Horizontal speed is kept and vertical speed is only raised; e.g. upSpeed 10
                // lifts v.y 3 to 10, but leaves v.y 14 unchanged.
                Vector2 v = (Vector2)VelocityField.GetValue(p.data.playerVel);
                VelocityField.SetValue(p.data.playerVel, new Vector2(v.x, Mathf.Max(v.y, upSpeed)));
                // Resetting sinceGrounded makes the bounce count as freshly leaving the ground.
                p.data.sinceGrounded = 0f;
            }
            catch (Exception e) { DiLog.Warn("selfbounce", "Bounce failed: " + e.Message); }
        }

        internal static void SetVelocity(Player p, Vector2 v)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            if (p.data.playerVel == null || VelocityField == null) return;
            try { VelocityField.SetValue(p.data.playerVel, v); }
            catch (Exception e) { DiLog.Warn("setvel", "Velocity set failed: " + e.Message); }
        }

        internal static void EraseBullets(Player owner, Vector2 a, Vector2 b, float radius, Color poof)
        {
            if (owner == null) return;
            DiErase(owner.playerID, a.x, a.y, b.x, b.y, radius, poof.r, poof.g, poof.b);
            // The colour travels as three floats; the receiver fixes alpha at 0.85.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DiNet), nameof(DiErase), owner.playerID, a.x, a.y, b.x, b.y, radius, poof.r, poof.g, poof.b);
        }

        // Incoming knockback sets velocity outright, so the recipient's own travel along
        // the knockback direction is folded in (capped) before being overwritten.
        [UnboundRPC] public static void DiLaunch(int targetID, float vx, float vy, float flying)
        {
            Player target = Players.ById(targetID);
            // Every client receives this call, but only the one where the target is local changes
            // its velocity.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            Vector2 v = new Vector2(vx, vy);
            // If TimeStop.Defer returns true, it has taken the push and nothing is applied now.
            if (TimeStop.Defer(target, v)) return;
            PlayerVelocity pv = target.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 current = (Vector2)VelocityField.GetValue(pv);
                Vector2 d = v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.up;
                // Only current motion along the push direction carries over, up to 8; e.g. push
                // (10,0) with current (6,3) gives (16,0), with current x 12 gives (18,0), and
                // motion against it adds nothing.
                float carried = Mathf.Max(0f, Vector2.Dot(current, d));
                VelocityField.SetValue(pv, v + d * Mathf.Min(carried, 8f));
                HealthHandler health = target.data.healthHandler;
                // flyingFor is only ever raised, and a zero flying argument leaves it alone.
                if (health != null && flying > 0f) health.flyingFor = Mathf.Max(health.flyingFor, flying);
            }
            catch (Exception e) { DiLog.Warn("launch", "Launch failed: " + e.Message); }
        }

        [UnboundRPC] public static void DiNudge(int targetID, float vx, float vy)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            Vector2 v = new Vector2(vx, vy);
            if (TimeStop.Defer(target, v)) return;
            PlayerVelocity pv = target.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 current = (Vector2)VelocityField.GetValue(pv);
                // The push is added unless the player already moves along it faster than 1.5× its
                // size; e.g. push (4,0): x 5 becomes 9, x 7 stays. A zero push normalizes to zero,
                // so nothing is added.
                if (Vector2.Dot(current, v.normalized) < v.magnitude * 1.5f) VelocityField.SetValue(pv, current + v);
            }
            catch (Exception e) { DiLog.Warn("nudge", "Nudge failed: " + e.Message); }
        }

        [UnboundRPC] public static void DiHurt(int dealerID, int targetID, float damage, float dx, float dy)
        {
            Player target = Players.ById(targetID);
            // Unlike the movement handlers there is no locality check, so every client makes this
            // damage call.
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null) return;
            Vector2 d = new Vector2(dx, dy);
            if (d.sqrMagnitude < 0.0001f) d = Vector2.up;
            try { target.data.healthHandler.TakeDamage(d.normalized * damage, target.transform.position, null, Players.ById(dealerID), true, true); }
            catch (Exception e) { DiLog.Warn("hurt", "Unblockable damage failed: " + e.Message); }
        }

        [UnboundRPC] public static void DiHeal(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            // Healing likewise runs on every client that receives it.
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) return;
            try { p.data.healthHandler.Heal(amount); }
            catch (Exception e) { DiLog.Warn("heal", "Heal failed: " + e.Message); }
        }

        [UnboundRPC] public static void DiErase(int ownerID, float ax, float ay, float bx, float by, float radius, float r, float g, float b)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            try { Bullets.EraseInCapsule(new Vector2(ax, ay), new Vector2(bx, by), radius, owner, new Color(r, g, b, 0.85f)); }
            catch (Exception e) { DiLog.Warn("erase", "Bullet erase failed: " + e.Message); }
        }
    }
}
