/*
 * Shared helpers for the Golden Wind techniques: sprite lookup, enemy picking with line of sight,
 * effects that must match on every client, cooldown base classes and beam or sprite visuals. Each
 * GwNet effect runs on this client first, then goes to the other clients through RPC_Others when
 * Players.Networked is set. Each receiving RPC finds the player again by id and drops the call if
 * that player is missing or dead. The technique base classes add every instance to a static list
 * in Awake, so ResetAll can clear every cooldown between points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Each property calls Named again on every read, so art is looked up by name each time and a
    /// built-in Visuals sprite is used when none is found.
    /// </summary>
    internal static class GwSprites
    {
        // Real art, when present, wins over these stand-ins.
        private static Sprite Named(string name, Sprite fallback)
        {
            Sprite art = Fx.Sprite(name, 0.5f, 0.5f);
            return art != null ? art : fallback;
        }

        internal static Sprite Flower { get { return Named("gw_flower", Visuals.StarSprite); } }     // tiny flower
        internal static Sprite Leaf { get { return Named("gw_leaf", Visuals.DotSprite); } }           // fig leaf
        internal static Sprite Capsule { get { return Named("gw_capsule", Visuals.DotSprite); } }     // Gold Experience capsule
        internal static Sprite Spore { get { return Named("gw_spore", Visuals.GlowSprite); } }        // fertile spore
        internal static Sprite Plane { get { return Named("gw_plane", Visuals.StarSprite); } }        // paper plane
        internal static Sprite Bomb { get { return Named("gw_bomb", Visuals.DotSprite); } }           // hand grenade
        internal static Sprite LadybugBug { get { return Named("gw_ladybug", Visuals.DotSprite); } }  // blast ladybug
        internal static Sprite Tooth { get { return Named("gw_tooth", Visuals.DotSprite); } }         // child's milk tooth
        internal static Sprite PullTab { get { return Named("gw_pulltab", Visuals.DotSprite); } }     // open-when letter pull
        internal static Sprite Clover { get { return Named("gw_lucky", Visuals.StarSprite); } }       // four-leaf clover
        internal static Sprite Frog { get { return Named("gw_frog", Visuals.DotSprite); } }           // life frog
        internal static Sprite Pistol { get { return Named("gw_pistol", Visuals.DotSprite); } }       // revolver
    }

    internal static class GwAim
    {
        /// <summary>
        /// Gives false for a null owner, for the owner itself, and for a dead, inactive or
        /// same-team player, so Enemies(null) is always empty.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p)
        {
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead &&
                   p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        /// <summary>
        /// Gives an empty list rather than null when there is no PlayerManager or player list.
        /// </summary>
        internal static List<Player> Enemies(Player owner)
        {
            List<Player> list = new List<Player>();
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return list;
            foreach (Player p in pm.players)
                if (IsEnemy(owner, p)) list.Add(p);
            return list;
        }

        /// <summary>
        /// Counts sight as clear when the terrain cast reaches at least len - 0.3, so a target
        /// standing against a wall still counts as visible: with len 5, a result of 4.8 is clear
        /// and 4.5 is blocked. Points closer than 0.05 are always clear.
        /// </summary>
        internal static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return true;
            Vector2 ground;
            return Core.Technique.CastTerrain(a, d / len, len, out ground) >= len - 0.3f;
        }

        /// <summary>
        /// bestD starts at range and drops to each accepted distance, so the closest enemy wins and
        /// a tie keeps the earlier one. The default coneCos of -2 turns the cone off; with coneCos
        /// 0.5 only targets within 60 degrees of coneDir count. The sight cast runs only for
        /// candidates that pass every other test.
        /// </summary>
        internal static Player Nearest(Player owner, Vector2 from, float range, bool needSight,
            Vector2 coneDir = default(Vector2), float coneCos = -2f, bool seeHidden = false)
        {
            Player best = null;
            float bestD = range;
            bool hasCone = coneCos > -1.5f && coneDir.sqrMagnitude > 0.0001f;
            Vector2 cd = hasCone ? coneDir.normalized : Vector2.zero;
            foreach (Player p in Enemies(owner))
            {
                if (!seeHidden && !Core.BodyVisibility.Visible(p)) continue;
                Vector2 pos = p.transform.position;
                Vector2 to = pos - from;
                float d = to.magnitude;
                if (d > bestD) continue;
                // A target closer than 0.01 skips the cone test, which avoids dividing by a
                // near-zero length.
                if (hasCone && d > 0.01f && Vector2.Dot(to / d, cd) < coneCos) continue;
                if (needSight && !Clear(from, pos)) continue;
                best = p;
                bestD = d;
            }
            return best;
        }

        /// <summary>
        /// Counts as blocking only while sinceBlock is under 0.3 after the block was raised.
        /// </summary>
        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;
        }
    }

    public static class GwNet
    {
        /// <summary>
        /// Gives false when the target is gone, dead or blocking, and gives true even for zero
        /// damage, so callers learn that the hit landed. A zero direction falls back to straight
        /// up, and the damage becomes the length of the vector.
        /// </summary>
        internal static bool Hit(Player dealer, Player target, Vector2 dir, float damage)
        {
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
                return false;
            if (GwAim.Blocking(target)) return false;

            Vector2 v = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            if (damage > 0f)
                target.data.healthHandler.CallTakeDamage(v * damage, target.transform.position, null, dealer, true);
            return true;
        }

        // Damage that no block cancels, applied here and on every other client.
        internal static void TrueDamage(Player dealer, Player target, Vector2 dir, float damage)
        {
            // Zero or negative damage sends nothing, and a missing dealer goes out as id -1.
            if (target == null || damage <= 0f) return;
            int dealerId = dealer != null ? dealer.playerID : -1;
            GwTrueDamageRpc(target.playerID, dealerId, damage, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwNet), nameof(GwTrueDamageRpc),
                    target.playerID, dealerId, damage, dir.x, dir.y);
        }

        [UnboundRPC]
        public static void GwTrueDamageRpc(int targetID, int dealerID, float damage, float dx, float dy)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
                return;
            try
            {
                Vector2 d = new Vector2(dx, dy);
                if (d.sqrMagnitude < 0.0001f) d = Vector2.up;
                target.data.healthHandler.TakeDamage(d.normalized * damage, target.transform.position, null,
                    Players.ById(dealerID), true, true);
            }
            catch (Exception ex) { GwLog.Warn("True damage", ex); }
        }

        /// <summary>
        /// Reads the velocity field by reflection; when it is null, Launch only sets flying time.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Each client runs GwLaunchRpc, but only the client that owns the target changes its
        /// velocity.
        /// </summary>
        internal static void Launch(Player target, Vector2 velocity, float flying = 0.4f)
        {
            if (target == null || velocity.sqrMagnitude < 0.0001f) return;
            GwLaunchRpc(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwNet), nameof(GwLaunchRpc), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundRPC]
        public static void GwLaunchRpc(int playerID, float vx, float vy, float flying)
        {
            Player p = Players.ById(playerID);
            // Other clients stop here, so velocity is written on one machine only.
            if (p == null || p.data == null || p.data.dead || !Players.IsLocal(p.data)) return;
            try
            {
                Vector2 push = new Vector2(vx, vy);
                // When Defer returns true, the push is handed to it and neither velocity nor
                // flyingFor changes here.
                if (Core.TimeStop.Defer(p, push)) return;
                if (VelocityField != null && p.data.playerVel != null)
                {
                    Vector2 cur = (Vector2)VelocityField.GetValue(p.data.playerVel);
                    // Speed already along the push is kept, up to 8; the rest is replaced by the push.
                    float lag = Mathf.Max(0f, Vector2.Dot(cur, push.normalized));
                    // Example: push (10,0) with current velocity (12,3) gives lag 12, capped to 8,
                    // so the result is (18,0); current velocity (-5,0) gives lag 0, so the result
                    // is (10,0).
                    VelocityField.SetValue(p.data.playerVel, push + push.normalized * Mathf.Min(lag, 8f));
                }
                if (flying > 0f && p.data.healthHandler != null)
                    p.data.healthHandler.flyingFor = Mathf.Max(p.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { GwLog.Warn("Launch", e); }
        }

        /// <summary>
        /// Zero or negative amounts send nothing.
        /// </summary>
        internal static void Heal(Player p, float amount)
        {
            if (p == null || amount <= 0f) return;
            GwHealRpc(p.playerID, amount);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwNet), nameof(GwHealRpc), p.playerID, amount);
        }

        [UnboundRPC]
        public static void GwHealRpc(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) return;
            try { p.data.healthHandler.Heal(amount); }
            catch (Exception e) { GwLog.Warn("Heal", e); }
        }

        internal static void Slow(Player p, float amount)
        {
            if (p == null || amount <= 0f) return;
            // Clamped before sending so every client applies the same value; 1.5 arrives as 0.9.
            float amt = Mathf.Clamp(amount, 0f, 0.9f);
            GwSlowRpc(p.playerID, amt);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwNet), nameof(GwSlowRpc), p.playerID, amt);
        }

        [UnboundRPC]
        public static void GwSlowRpc(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.stats == null) return;
            try { p.data.stats.RPCA_AddSlow(amount, false); }
            catch (Exception e) { GwLog.Warn("Slow", e); }
        }

        // Set a locally owned player's velocity outright.
        internal static void SetOwnVelocity(Player p, Vector2 v)
        {
            // Sends no RPC: on any client that does not own the player this does nothing.
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null) return;
            if (!Players.IsLocal(p.data)) return;
            try { VelocityField.SetValue(p.data.playerVel, v); }
            catch (Exception e) { GwLog.Warn("Velocity", e); }
        }
    }

    // Base for team techniques: a cooldown clock that resets each point.
    public abstract class GwTechnique : Core.Technique
    {
        /// <summary>
        /// Time on the Cine clock when the technique may act again; 0 means ready now.
        /// </summary>
        internal float readyAt;
        protected override void Awake()
        {
            base.Awake();
            // Registers this instance so ResetAll can reach it; OnDestroy removes it again.
            All.Add(this);
        }

        protected virtual void OnDestroy()
        {
            All.Remove(this);
        }

        protected bool Ready { get { return Cutscene.Cine.Now >= readyAt; } }

        protected void StartCooldown(float seconds)
        {
            // The cooldown is never shorter than 0.2, so StartCooldown(0) or a negative value
            // still makes the technique wait 0.2.
            readyAt = Cutscene.Cine.Now + Mathf.Max(0.2f, seconds);
        }

        protected bool Frozen { get { return Core.TimeStop.IsFrozen(player); } }

        internal virtual void ResetForPoint() { readyAt = 0f; }

        internal static void ResetAll()
        {
            // Iterates a copy, so a reset that adds or destroys techniques cannot break the loop,
            // and each reset is wrapped so one failure does not stop the others.
            foreach (GwTechnique t in All.ToArray())
                if (t != null)
                    try { t.ResetForPoint(); }
                    catch (Exception e) { GwLog.Warn(t.GetType().Name + " reset", e); }
        }

        // Every live instance, in every player.
        private static readonly List<GwTechnique> All = new List<GwTechnique>();
    }

    // As GwTechnique, but driven by the block button.
    public abstract class GwBlockTechnique : Core.BlockTechnique
    {
        /// <summary>
        /// Kept apart from GwTechnique, along with its own list, so this class's ResetAll resets
        /// only block techniques.
        /// </summary>
        internal float readyAt;
        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        /// <summary>
        /// Calls the base teardown first, then removes the instance from the reset list.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
        }

        protected bool Ready { get { return Cutscene.Cine.Now >= readyAt; } }

        protected void StartCooldown(float seconds)
        {
            readyAt = Cutscene.Cine.Now + Mathf.Max(0.2f, seconds);
        }

        /// <summary>
        /// Ready is separate, so callers check CanAct and Ready both before acting.
        /// </summary>
        protected bool CanAct { get { return IsLocal && Alive && !Core.TimeStop.IsFrozen(player); } }

        internal virtual void ResetForPoint() { readyAt = 0f; }

        internal static void ResetAll()
        {
            foreach (GwBlockTechnique t in All.ToArray())
                if (t != null)
                    try { t.ResetForPoint(); }
                    catch (Exception e) { GwLog.Warn(t.GetType().Name + " reset", e); }
        }

        private static readonly List<GwBlockTechnique> All = new List<GwBlockTechnique>();
    }

    internal static class GwFx
    {
        // A wide translucent outer band then a bright core, both fading over the life.
        internal static void Lash(Vector2 a, Vector2 b, Color outer, Color core, float width, float life)
        {
            Fx.Beam(a, b, width * 2.4f, GwColors.A(outer, 0.40f), life);
            Fx.Beam(a, b, width, core, life);
        }

        // A curving glowing stem between two points: beam segments forming a sine
        // wave, a bright core inside a translucent halo.
        internal static void Vine(Vector2 a, Vector2 b, Color color, float width, float life, int segments = 8, float wave = 0.35f)
        {
            // The side vector is the unit perpendicular of a to b, and the points are bent along
            // it.
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return;
            Vector2 side = new Vector2(-d.y, d.x) / len;
            float phase = UnityEngine.Random.Range(0f, 6.28f);
            Vector2 prev = a;
            for (int i = 1; i <= segments; i++)
            {
                float t = i / (float)segments;
                // The offset is sin(2πt + phase) times wave times sin(πt); the last factor is 0 at
                // t = 0 and t = 1, so the stem starts and ends exactly on a and b. At t = 0.5 the
                // offset is at most wave, which is 0.35 by default. With zero segments, nothing is
                // drawn.
                Vector2 p = a + d * t + side * Mathf.Sin(t * (float)Math.PI * 2f + phase) * wave * Mathf.Sin(t * (float)Math.PI);
                Fx.Beam(prev, p, width * 2.2f, GwColors.A(color, 0.35f), life);
                Fx.Beam(prev, p, width, color, life);
                prev = p;
            }
        }

        // A burst of sprites outward, tilting as they go (fig leaves, capsules).
        internal static void Scatter(Sprite sprite, Vector2 at, int count, float speed, float size, Color color, float life, float spin = 240f)
        {
            // A null sprite draws nothing.
            if (sprite == null) return;
            for (int i = 0; i < count; i++)
            {
                float ang = UnityEngine.Random.Range(0f, (float)(Math.PI * 2.0));
                // Each sprite gets a uniformly random direction and a speed of 0.5 to 1.2 times
                // speed, so speed 4 gives 2 to 4.8. Size and life vary from 0.75 to 1.2 times, and
                // spin varies between -spin and +spin.
                Vector2 v = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * speed * UnityEngine.Random.Range(0.5f, 1.2f);
                Fx.Drift(sprite, at, v, size * UnityEngine.Random.Range(0.75f, 1.2f), color,
                    life * UnityEngine.Random.Range(0.75f, 1.2f), UnityEngine.Random.Range(-spin, spin), 15);
            }
        }
    }
}
