/*
 * Shared helpers for the deck: number formatting for card text, networked hit, knockback and slow
 * effects, enemy targeting, and sprite lookup. Knockback and slow run on the calling client first,
 * then go to the other clients through UnboundLib RPCs when Players.Networked is set. Knockback
 * writes PlayerVelocity's private velocity field through a reflected FieldInfo, and only the
 * client that owns the target does the write. Targeting filters players through GfNet.IsEnemy,
 * which GfAim reuses to pick the nearest foe it can see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    internal static class GfFmt
    {
        /// <summary>
        /// Values under 10 keep one decimal and larger ones show whole seconds: 4.24 gives "4.2s"
        /// and 12.6 gives "13s".
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString("0");
        internal static string Plus(float frac) => "+" + Mathf.RoundToInt(frac * 100f) + "%";
        /// <summary>
        /// Shows a multiplier as its signed distance from 1: 0.75 gives "-25%", 1.2 gives "+20%",
        /// and exactly 1 gives "+0%".
        /// </summary>
        internal static string Mult(float m) => (m >= 1f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(m - 1f) * 100f) + "%";
        internal static string Times(float v) => "x" + v.ToString("0.#");
    }
    public static class GfNet
    {
        /// <summary>
        /// Reflected once when the type loads; if it is null, knockback does nothing and VelocityOf
        /// returns zero instead of throwing.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static bool Blocking(Player t)
            => t != null && t.data != null && t.data.block != null && t.data.block.sinceBlock < 0.3f;

        // A fresh block latch (within the 0.3s window) or a still-held block button.
        internal static bool BlockingNow(Player t)
            => t != null && t.data != null && t.data.block != null
               && (t.data.block.sinceBlock < 0.3f || t.data.block.IsBlocking());

        /// <summary>
        /// Teammates, the owner, dead players and inactive player objects are never enemies.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player t)
            => owner != null && t != null && t != owner && t.data != null && !t.data.dead
               && t.teamID != owner.teamID && t.gameObject.activeInHierarchy;

        internal static float Scale(Player p) =>
            Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null);

        internal static Vector2 DirTo(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            // Points less than 0.01 units apart fall back to Vector2.right, so callers never get a
            // zero direction.
            return d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
        }

        /// <summary>
        /// Ignores blocking, unlike Hit; a zero direction falls back to straight up so the force
        /// vector still carries the damage amount.
        /// </summary>
        internal static void Damage(Player target, Player dealer, Vector2 dir, float dmg)
        {
            if (target == null || target.data == null || target.data.dead || dmg <= 0f) return;
            HealthHandler hp = target.data.healthHandler;
            if (hp == null) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            hp.CallTakeDamage(d * dmg, target.transform.position, null, dealer);
        }

        /// <summary>
        /// Returns false only when the target is missing, dead or blocking. It returns true even
        /// for zero damage, so callers can still apply non-damage effects for a landed hit.
        /// </summary>
        internal static bool Hit(Player dealer, Player target, float damage, Vector2 dir)
        {
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null) return false;
            if (BlockingNow(target)) return false;
            if (damage > 0f) target.data.healthHandler.CallTakeDamage(dir.normalized * damage, target.transform.position, null, dealer);
            return true;
        }

        /// <summary>
        /// Runs the RPC body locally, then on every other client; each copy does nothing unless it
        /// runs on the target's own client, so the velocity is written once. With replace the
        /// velocity is set outright, otherwise it is added to the current one; flying can only
        /// lengthen the target's flying time.
        /// </summary>
        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace, bool ignoreBlock)
        {
            if (target == null) return;
            GfLaunchRpc(target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfNet), nameof(GfLaunchRpc), target.playerID, velocity.x, velocity.y, flying, replace, ignoreBlock);
        }

        [UnboundRPC]
        public static void GfLaunchRpc(int targetID, float vx, float vy, float flying, bool replace, bool ignoreBlock)
        {
            Player t = Players.ById(targetID);
            // Only the target's local client moves the target.
            if (t == null || t.data == null || t.data.dead || !Players.IsLocal(t.data)) return;
            if (!ignoreBlock && Blocking(t)) return;
            Vector2 v = new Vector2(vx, vy);
            // When TimeStop.Defer returns true, the launch stops here and the velocity is not
            // written.
            if (TimeStop.Defer(t, v)) return;
            PlayerVelocity pv = t.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                VelocityField.SetValue(pv, replace ? v : cur + v);
                HealthHandler hp = t.data.healthHandler;
                // Max keeps a longer existing flying time from being cut short.
                if (hp != null && flying > 0f) hp.flyingFor = Mathf.Max(hp.flyingFor, flying);
            }
            catch (Exception e) { GfLog.Warn("launch", "Knockback: " + e.Message); }
        }

        internal static void Slow(Player target, float amount)
        {
            if (target == null || amount <= 0f) return;
            GfSlowRpc(target.playerID, amount);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GfNet), nameof(GfSlowRpc), target.playerID, amount);
        }

        /// <summary>
        /// There is no ownership check, so every client adds the slow; the amount is clamped to
        /// 0..0.9, so Slow(target, 1.5) applies 0.9.
        /// </summary>
        [UnboundRPC]
        public static void GfSlowRpc(int targetID, float amount)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead || t.data.stats == null) return;
            try { t.data.stats.RPCA_AddSlow(Mathf.Clamp(amount, 0f, 0.9f)); }
            catch (Exception e) { GfLog.Warn("slow", "Slow: " + e.Message); }
        }

        /// <summary>
        /// Reads the private velocity field, returning zero for a missing player or when reflection
        /// fails.
        /// </summary>
        internal static Vector2 VelocityOf(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null) return Vector2.zero;
            try { return (Vector2)VelocityField.GetValue(p.data.playerVel); }
            catch { return Vector2.zero; }
        }
    }
    internal static class GfAim
    {
        /// <summary>
        /// When the spirit is less than 0.05 units from the body, the body position is used;
        /// otherwise the unit direction and the distance to the spirit are passed to
        /// Technique.Ahead.
        /// </summary>
        internal static Vector2 SpiritOrigin(Player p)
        {
            if (p == null) return Vector2.zero;
            Vector2 body = p.transform.position;
            Vector2 offset = StandSpirit.PositionOf(p) - body;
            float d = offset.magnitude;
            return d < 0.05f ? body : Technique.Ahead(body, offset / d, d);
        }

        internal static IEnumerable<Player> Enemies(Player owner)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || owner == null) yield break;
            foreach (Player t in pm.players)
                if (GfNet.IsEnemy(owner, t)) yield return t;
        }

        /// <summary>
        /// Keeps the closest enemy within range. bestD starts at range squared (range 10 gives 100)
        /// and shrinks to each accepted candidate's squared distance, so each later candidate must
        /// be nearer; on a tie the later player wins. With needLine, a candidate is skipped if
        /// terrain blocks the straight path, except within 0.1 units, where no cast is made.
        /// </summary>
        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine)
        {
            Player best = null;
            float bestD = range * range;
            foreach (Player t in Enemies(owner))
            {
                Vector2 d = (Vector2)t.transform.position - from;
                float sq = d.sqrMagnitude;
                if (sq > bestD) continue;
                if (needLine && sq > 0.01f && Technique.CastTerrainHit(from, d.normalized, Mathf.Sqrt(sq), out _, out _)) continue;
                best = t; bestD = sq;
            }
            return best;
        }
    }
    /// Shared art + a drawing helper for the whole deck.
    internal static class GfSprites
    {
        /// <summary>
        /// Each property looks the sprite up on every access and falls back to a built-in shape
        /// when Fx.Sprite returns null.
        /// </summary>
        internal static Sprite Razor => Fx.Sprite("gf_razor") ?? Visuals.StarSprite;
        internal static Sprite IceShard => Fx.Sprite("gf_iceshard") ?? Visuals.StarSprite;
        internal static Sprite IceBlock => Fx.Sprite("gf_iceblock") ?? Visuals.GlowSprite;
        internal static Sprite Blob => Fx.Sprite("gf_blob") ?? Visuals.GlowSprite;
        internal static Sprite Pin => Fx.Sprite("gf_pin") ?? Visuals.StarSprite;
        internal static Sprite BlobBite => Fx.Sprite("gf_blob_bite") ?? Blob;
        internal static Sprite Slug => Fx.Sprite("gf_slug") ?? Visuals.StarSprite;
        internal static Sprite Hook => Fx.Sprite("gf_bb_hook", 0.5f, 0.85f) ?? Visuals.StarSprite;
        internal static Sprite Float => Fx.Sprite("gf_bb_float") ?? Visuals.DotSprite;
        internal static Sprite Haze => Fx.Sprite("gf_haze") ?? Visuals.GlowSprite;
        internal static Sprite MirrorPane => Fx.Sprite("gf_mirror") ?? Visuals.GlowSprite;
        internal static Sprite Shard => Fx.Sprite("gf_mirror_shard") ?? Visuals.StarSprite;
        internal static Sprite Mold => Fx.Sprite("gf_mold") ?? Visuals.GlowSprite;
        internal static Sprite Spore => Fx.Sprite("gf_spore") ?? Visuals.DotSprite;
        internal static Sprite MudDrop => Fx.Sprite("gf_mud_drop") ?? Visuals.DotSprite;
        internal static Sprite MudRing => Fx.Sprite("gf_mud_ring") ?? Fx.RingSprite;

        /// <summary>
        /// Prefixes the object name with "SV_Gf".
        /// </summary>
        internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null)
            => Fx.MakeSprite("SV_Gf" + name, s, c, order, parent);
    }
}
