/*
 * Networked hit, knockback and slow helpers shared by the stand techniques, plus checks on
 * players' state. TrueDamage, Launch and Slow each run their RPC body on this client first and, in
 * a networked game, send the same arguments to every other client, so all copies apply the effect
 * from the same numbers. BzLaunchRpc only changes velocity on the client where the target is
 * local. BzAim builds on IsEnemy to list foes, pick the nearest, optionally in clear line of
 * sight, and find the ground beneath a point.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    public static class BzNet
    {
        /// <summary>
        /// True only in the 0.3 s after the target's most recent block.
        /// </summary>
        internal static bool Blocking(Player t) =>
            t != null && t.data != null && t.data.block != null && t.data.block.sinceBlock < 0.3f;

        /// <summary>
        /// Teammates, the owner, dead players and players whose object is inactive all count as
        /// non-enemies.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player t) =>
            owner != null && t != null && t != owner && t.data != null && !t.data.dead && t.teamID != owner.teamID &&
            t.gameObject.activeInHierarchy;

        internal static bool Alive(Player p) =>
            p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;

        /// <summary>
        /// A missing player, data or weapon handler passes null to Technique.DamageScale.
        /// </summary>
        internal static float Scale(Player p) =>
            Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null);

        internal static void Damage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            if (target == null || target.data == null || target.data.dead || dmg <= 0f)
            {
                return;
            }

            HealthHandler hp = target.data.healthHandler;
            if (hp == null)
            {
                return;
            }

            // A direction of length 0.01 or less becomes straight up, so the hit is never a zero
            // vector; otherwise the vector passed has length dmg.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // Runs once on the calling client, unlike TrueDamage, which runs its RPC body on every
            // client.
            hp.CallTakeDamage(d * dmg, target.transform.position, null, dealer);
        }

        // Hit that cannot be blocked (Cream's erasure), applied here and mirrored to everyone else.
        internal static void TrueDamage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            if (target == null || dmg <= 0f)
            {
                return;
            }

            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // -1 stands for no dealer; on receipt Players.ById(-1) is what gets passed on as the
            // damaging player.
            int dealerID = dealer != null ? dealer.playerID : -1;
            BzTrueDamageRpc(target.playerID, dealerID, d.x, d.y, dmg);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzNet), nameof(BzTrueDamageRpc), target.playerID, dealerID, d.x, d.y, dmg);
            }
        }

        [UnboundRPC]
        public static void BzTrueDamageRpc(int targetID, int dealerID, float dx, float dy, float dmg)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
            {
                return;
            }

            try
            {
                // Calls TakeDamage directly on each client with the direction scaled to length
                // dmg, rather than going through CallTakeDamage as Damage does.
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy) * dmg, target.transform.position,
                    null, Players.ById(dealerID), true, true);
            }
            catch (Exception ex)
            {
                BzLog.Warn("truedmg", "Unblockable damage: " + ex.Message);
            }
        }

        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace, bool ignoreBlock)
        {
            if (target == null)
            {
                return;
            }

            BzLaunchRpc(target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzNet), nameof(BzLaunchRpc), target.playerID, velocity.x, velocity.y,
                    flying, replace, ignoreBlock);
            }
        }

        internal static readonly System.Reflection.FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        [UnboundRPC]
        public static void BzLaunchRpc(int targetID, float vx, float vy, float flying, bool replace, bool ignoreBlock)
        {
            Player target = Players.ById(targetID);
            // The RPC reaches every client, but only the one that controls the target writes its
            // velocity, so the push is applied once.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data))
            {
                return;
            }

            if (!ignoreBlock && Blocking(target))
            {
                return;
            }

            Vector2 v = new Vector2(vx, vy);

            // Time Stop: remember the hit and land it when time resumes.
            if (TimeStop.Defer(target, v))
            {
                return;
            }

            PlayerVelocity pv = target.data.playerVel;
            if (pv == null || VelocityField == null)
            {
                return;
            }

            try
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                // With replace the new velocity overwrites the current one; otherwise it is added,
                // so (6, 4) on top of (−2, 0) gives (4, 4).
                VelocityField.SetValue(pv, replace ? v : cur + v);

                HealthHandler hp = target.data.healthHandler;
                if (hp != null && flying > 0f)
                {
                    // Keeps the longer of the existing and new flying time, so a short launch
                    // never cuts a longer one short.
                    hp.flyingFor = Mathf.Max(hp.flyingFor, flying);
                }
            }
            catch (Exception ex)
            {
                BzLog.Warn("launch", "Knockback: " + ex.Message);
            }
        }

        internal static void Slow(Player target, float amount)
        {
            if (target == null || amount <= 0f)
            {
                return;
            }

            BzSlowRpc(target.playerID, amount);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzNet), nameof(BzSlowRpc), target.playerID, amount);
            }
        }

        [UnboundRPC]
        public static void BzSlowRpc(int targetID, float amount)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.stats == null)
            {
                return;
            }

            try
            {
                // Clamped to 0–0.9 on the receiving side, so 1.5 arrives as 0.9.
                target.data.stats.RPCA_AddSlow(Mathf.Clamp(amount, 0f, 0.9f));
            }
            catch (Exception ex)
            {
                BzLog.Warn("slow", "Slow: " + ex.Message);
            }
        }

        internal static Vector2 VelocityOf(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null)
            {
                return Vector2.zero;
            }

            try
            {
                // Any missing piece or reflection failure yields zero velocity rather than an
                // error.
                return (Vector2)VelocityField.GetValue(p.data.playerVel);
            }
            catch
            {
                return Vector2.zero;
            }
        }
    }

    /// <summary>Shared targeting helpers.</summary>
    internal static class BzAim
    {
        internal static Vector2 SpiritOrigin(Player p)
        {
            if (p == null)
            {
                return Vector2.zero;
            }

            Vector2 body = p.transform.position;
            Vector2 offset = StandSpirit.PositionOf(p) - body;
            float d = offset.magnitude;
            // A spirit closer than 0.05 to the body counts as on the body; otherwise the unit
            // direction and distance are handed to Technique.Ahead.
            return d < 0.05f ? body : Technique.Ahead(body, offset / d, d);
        }

        internal static System.Collections.Generic.IEnumerable<Player> Enemies(Player owner)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || owner == null)
            {
                yield break;
            }

            foreach (Player p in pm.players)
            {
                if (BzNet.IsEnemy(owner, p))
                {
                    yield return p;
                }
            }
        }

        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine)
        {
            Player best = null;
            // Compares squared distances: with range 5 the limit is 25, and an enemy at 3 (9) then
            // tightens it so one at 4 (16) is skipped.
            float bestD = range * range;
            foreach (Player p in Enemies(owner))
            {
                Vector2 to = (Vector2)p.transform.position - from;
                float d = to.sqrMagnitude;
                if (d > bestD)
                {
                    continue;
                }

                // The terrain check is skipped for a foe within 0.1 of the origin, where no usable
                // direction exists.
                if (needLine && d > 0.01f && Technique.CastTerrainHit(from, to.normalized, Mathf.Sqrt(d), out _, out _))
                {
                    continue;
                }

                best = p;
                bestD = d;
            }

            return best;
        }

        internal static Vector2 GroundBelow(Vector2 at, float depth)
        {
            if (Technique.CastTerrainHit(at, Vector2.down, depth, out Vector2 hit, out _))
            {
                return hit;
            }

            // With no terrain within depth, a point 1.2 units below is used instead.
            return at + Vector2.down * 1.2f;
        }
    }
}
