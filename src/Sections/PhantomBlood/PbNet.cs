/*
 * Applies hits that change a victim's own state on every client. Each internal wrapper validates
 * its input, runs the RPC body locally, and sends the same arguments to the other clients when
 * Players.Networked is true. Players travel as playerIDs resolved through Players.ById, and a
 * dealer ID of -1 means no dealer. Each RPC body re-checks that the target exists and is alive,
 * and catches exceptions, logging once per effect kind. Burn, pierce and blind act on every
 * client, while a launch only takes effect on the client where the target is local.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// Every effect that changes a victim's own state - their velocity, their health over time, their
    /// blindness - runs on every client, from the caller and through an RPC to the others.
    /// </summary>
    public static class PbNet
    {
        /// <summary>
        /// Reflected handle to the private velocity field. It can be null, so the launch body
        /// checks it before use and otherwise only sets flyingFor.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>Put <paramref name="target"/> at this velocity (Zoom Punch, dive, sendo).</summary>
        internal static void Launch(Player target, Vector2 v)
        {
            // Launches slower than 0.1 units are dropped before anything is sent.
            if (target == null || v.sqrMagnitude < 0.01f) return;
            PbRpcLaunch(target.playerID, v.x, v.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PbNet), nameof(PbRpcLaunch), target.playerID, v.x, v.y);
        }

        [UnboundRPC]
        public static void PbRpcLaunch(int playerID, float vx, float vy)
        {
            Player target = Players.ById(playerID);
            // Every client receives the call, but only the one that owns the target changes its
            // velocity.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            // A target that is blocking ignores the launch completely, including flyingFor.
            if (PbAim.IsBlocking(target)) return;
            try
            {
                Vector2 v = new(vx, vy);
                // When TimeStop.Defer returns true, the velocity is not applied here.
                if (TimeStop.Defer(target, v)) return;
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    // The target keeps up to 8 units of its current speed in the launch direction
                    // and loses the rest. For v = (10, 0): a current (5, 3) gives (15, 0), (20, 0)
                    // gives (18, 0), and (-5, 0) gives (10, 0).
                    float along = Mathf.Max(0f, Vector2.Dot(current, v.normalized));
                    VelocityField.SetValue(target.data.playerVel, v + v.normalized * Mathf.Min(along, 8f));
                }
                // flyingFor is raised to at least 0.5 and never shortened.
                if (target.data.healthHandler != null)
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, 0.5f);
            }
            catch (Exception ex) { PbLog.WarnOnce("launch", "Launch failed: " + ex.Message); }
        }

        /// <summary>Burn <paramref name="victim"/> for <paramref name="total"/> health over <paramref name="seconds"/>.</summary>
        internal static void Burn(Player victim, Player dealer, float total, float seconds, bool scarlet)
        {
            if (victim == null || total <= 0f) return;
            // -1 stands for no dealer, and it becomes a null attacker on the receiving side.
            int dealerID = dealer != null ? dealer.playerID : -1;
            PbRpcBurn(victim.playerID, dealerID, total, seconds, scarlet);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PbNet), nameof(PbRpcBurn), victim.playerID, dealerID, total, seconds, scarlet);
        }

        [UnboundRPC]
        public static void PbRpcBurn(int victimID, int dealerID, float total, float seconds, bool scarlet)
        {
            Player victim = Players.ById(victimID);
            if (victim == null || victim.data == null || victim.data.dead) return;
            // Durations under 0.25 s are raised to 0.25 s, which is the same value passed to
            // TakeDamageOverTime just after the duration.
            seconds = Mathf.Max(0.25f, seconds);
            try
            {
                HealthHandler health = victim.data.healthHandler;
                // Only the length of the damage vector carries the amount, so total becomes a
                // downward vector of that length.
                if (health != null)
                    health.TakeDamageOverTime(Vector2.down * total, victim.transform.position, seconds, 0.25f,
                        scarlet ? PbColors.Scarlet : PbColors.Blood, null, dealerID >= 0 ? Players.ById(dealerID) : null, true);
                // The burn visuals are marked even when the victim has no health handler.
                PbBurning.Mark(victim, seconds, scarlet);
            }
            catch (Exception ex) { PbLog.WarnOnce("burn", "Burn failed: " + ex.Message); }
        }

        /// <summary>Direct lethal damage along <paramref name="dir"/> - the Scarlet Overdrive's beam.</summary>
        internal static void PierceDamage(Player target, Player dealer, Vector2 dir, float damage)
        {
            if (target == null || damage <= 0f) return;
            int dealerID = dealer != null ? dealer.playerID : -1;
            PbRpcPierce(target.playerID, dealerID, damage, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(PbNet), nameof(PbRpcPierce), target.playerID, dealerID, damage, dir.x, dir.y);
        }

        [UnboundRPC]
        public static void PbRpcPierce(int targetID, int dealerID, float damage, float dx, float dy)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null) return;
            Vector2 dir = new(dx, dy);
            // A zero direction would normalize to zero and cancel the damage, so it falls back to
            // up. The vector length then equals damage.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.up;
            try
            {
                target.data.healthHandler.TakeDamage(dir.normalized * damage, target.transform.position, null,
                    dealerID >= 0 ? Players.ById(dealerID) : null, true, true);
            }
            catch (Exception ex) { PbLog.WarnOnce("pierce", "Pierce damage failed: " + ex.Message); }
        }

        /// <summary>Silence the victim and flash a light pillar on them (Sunlight Yellow Overdrive).</summary>
        internal static void Blind(Player target, float seconds)
        {
            if (target == null || seconds <= 0f) return;
            PbRpcBlind(target.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PbNet), nameof(PbRpcBlind), target.playerID, seconds);
        }

        [UnboundRPC]
        public static void PbRpcBlind(int targetID, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            try
            {
                // Blindness is applied as silence for the given seconds. Silence is still applied
                // when the body is hidden, because only the visuals below check visibility.
                if (target.data.silenceHandler != null) target.data.silenceHandler.RPCA_AddSilence(seconds);
            }
            catch (Exception ex) { PbLog.WarnOnce("blind", "Blind failed: " + ex.Message); }
            if (!BodyVisibility.Visible(target)) return;
            Vector2 at = target.transform.position;
            float r = Players.Radius(target);
            Fx.Flash(at, r * 6f, PbColors.A(PbColors.Light, 0.95f), 0.25f);
            Fx.Star(at, r * 5f, PbColors.Light, 0.3f);
            Fx.Ring(at, r, r * 5f, PbColors.A(PbColors.RippleHot, 0.8f), 0.3f);
            Sfx.Play("bt_blades", 0.7f, 1.25f, 0f);
        }
    }
}
