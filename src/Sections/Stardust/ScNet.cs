/*
 * Carries damage, knockback, aiming and timestop checks for the Stardust section. TrueDamage and
 * Launch run their RPC body on this client first, then send the same arguments to the others when
 * networked, and each receiver looks players up again by ID. Knockback lands only on the client
 * whose body it is, and it is turned away by a fresh block unless told to ignore it. ScAim picks
 * the Stand's origin and the closest reachable enemy, and ScTime says whether a move should hang
 * during a timestop.
 */
using System;
using System.Reflection;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    // ---- Damage and knockback, sent to every client ------------------------
    internal static class ScNet
    {
        /// <summary>
        /// The private velocity field is read and written through reflection; if the lookup finds
        /// nothing, ScLaunchRpc returns without moving anyone.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        // a block raised in the last moment turns a push away
        internal static bool Blocking(Player t)
        {
            // A block within the last 0.3 seconds counts: sinceBlock of 0.2 blocks the push, 0.4
            // does not.
            return t != null && t.data != null && t.data.block != null && t.data.block.sinceBlock < 0.3f;
        }

        internal static bool IsEnemy(Player owner, Player t)
        {
            // The owner, the dead, teammates and inactive bodies are never enemies.
            return owner != null && t != null && t != owner && t.data != null && !t.data.dead
                && t.teamID != owner.teamID && t.gameObject.activeInHierarchy;
        }

        internal static void Damage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            if (target == null || target.data == null || target.data.dead || dmg <= 0f) return;
            var health = target.data.healthHandler;
            if (health == null) return;
            // A near-zero direction falls back to straight up; otherwise the unit direction is
            // scaled by the damage, so dir (3,4) with dmg 10 gives (6,8).
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            health.CallTakeDamage(d * dmg, target.transform.position, null, dealer, true);
        }

        // damage that ignores blocks, applied on every client at once
        internal static void TrueDamage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            if (target == null || dmg <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // A missing dealer is sent as -1, since the RPC carries only IDs.
            int dealerID = dealer != null ? dealer.playerID : -1;
            // Running locally and then on the others applies the hit once on every client.
            ScTrueDamageRpc(target.playerID, dealerID, d.x, d.y, dmg);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScNet), nameof(ScTrueDamageRpc),
                    target.playerID, dealerID, d.x, d.y, dmg);
        }

        [UnboundRPC]
        public static void ScTrueDamageRpc(int targetID, int dealerID, float dx, float dy, float dmg)
        {
            var t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead || t.data.healthHandler == null) return;
            try
            {
                // The vector arrives already normalised and scaled by dmg, so the receiver only
                // multiplies it back together.
                t.data.healthHandler.TakeDamage(new Vector2(dx, dy) * dmg, t.transform.position,
                    null, Players.ById(dealerID), true, true);
            }
            catch (Exception e) { ScLog.Warn("truedmg", "Unblockable damage: " + e.Message); }
        }

        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace, bool ignoreBlock)
        {
            if (target == null) return;
            ScLaunchRpc(target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScNet), nameof(ScLaunchRpc),
                    target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
        }

        // only the client that owns the body moves it
        [UnboundRPC]
        public static void ScLaunchRpc(int targetID, float vx, float vy, float flying, bool replace, bool ignoreBlock)
        {
            var t = Players.ById(targetID);
            // Every other client drops the call here, so the push is applied exactly once, by the
            // body's own client.
            if (t == null || t.data == null || t.data.dead || !Players.IsLocal(t.data)) return;
            if (!ignoreBlock && Blocking(t)) return;
            Vector2 v = new Vector2(vx, vy);
            // a frozen body keeps the push until time resumes
            if (Core.TimeStop.Defer(t, v)) return;
            var vel = t.data.playerVel;
            if (vel == null || VelocityField == null) return;
            try
            {
                Vector2 current = (Vector2)VelocityField.GetValue(vel);
                // Replace overwrites the velocity, otherwise the push adds: current (2,0) plus v
                // (0,5) gives (2,5).
                VelocityField.SetValue(vel, replace ? v : current + v);
                var health = t.data.healthHandler;
                if (health != null && flying > 0f)
                    health.flyingFor = Mathf.Max(health.flyingFor, flying);
            }
            catch (Exception e) { ScLog.Warn("launch", "Knockback: " + e.Message); }
        }

        internal static float Scale(Player p)
        {
            return Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null
                ? p.data.weaponHandler.gun : null);
        }
    }

    // ---- Aiming from the Stand --------------------------------------------
    internal static class ScAim
    {
        // where the Stand stands (or its fist reaches), pulled in short of terrain
        internal static Vector2 SpiritOrigin(Player p, bool fist = false)
        {
            if (p == null) return Vector2.zero;
            Vector2 body = p.transform.position;
            Vector2 off = (fist ? StandSpirit.FrontOf(p) : StandSpirit.PositionOf(p)) - body;
            float dist = off.magnitude;
            // An offset under 0.05 means the Stand sits on the body, and dividing by that tiny
            // distance is avoided.
            if (dist < 0.05f) return body;
            return Technique.Ahead(body, off / dist, dist);
        }

        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null || owner == null) return null;
            Player best = null;
            // The bound starts at range squared and shrinks with each closer enemy, so the result
            // is the nearest within range, or null if none.
            float bestSq = range * range;
            foreach (var p in pm.players)
            {
                if (!ScNet.IsEnemy(owner, p)) continue;
                Vector2 d = (Vector2)p.transform.position - from;
                float sq = d.sqrMagnitude;
                if (sq > bestSq) continue;
                Vector2 hit, normal;
                // The line-of-sight cast runs only when asked and the target is more than 0.1
                // units away; terrain in between skips that enemy.
                if (needLine && sq > 0.01f
                    && Technique.CastTerrainHit(from, d.normalized, Mathf.Sqrt(sq), out hit, out normal)) continue;
                best = p;
                bestSq = sq;
            }
            return best;
        }
    }

    // ---- Timestop checks ---------------------------------------------------
    internal static class ScTime
    {
        // held in place: the owner is frozen, or is stopping time and the
        // move has already been out a moment
        internal static bool Held(Player owner, float age, float hangAfter = 0.12f)
        {
            if (!Core.TimeStop.Active || owner == null) return false;
            if (Core.TimeStop.IsFrozen(owner)) return true;
            // While the owner is stopping time, a move aged 0.05 still runs, and one aged 0.2 is
            // held with the default hangAfter of 0.12.
            return Core.TimeStop.IsStopping(owner) && age >= hangAfter;
        }
    }
}
