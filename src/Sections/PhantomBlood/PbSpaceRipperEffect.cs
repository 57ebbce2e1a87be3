/*
 * Space Ripper Eyes fires a second attack alongside each successful shot by the local player. A
 * Harmony postfix on Gun.Attack calls AfterShot, which applies a per-player cooldown through
 * readyAt and picks the aim direction. It then snaps that direction onto the enemy best lined up
 * within a 14° cone, cuts the line at terrain and damages each enemy near the segment. The beam is
 * drawn locally and broadcast to other clients through an RPC that only plays effects. ResetAll
 * clears every cooldown.
 */
using System;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Cards;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.PhantomBlood
{
    // Space Ripper Eyes: each shot also fires a beam along the aim — it locks onto a foe close
    // to the aim line, stops at terrain, and hits every foe it lines up with.
    public class PbSpaceRipperEffect : Technique
    {
        /// <summary>
        /// Cine time before which the next beam can't fire; 0 means ready.
        /// </summary>
        private float readyAt;

        internal static void AfterShot(Player p, Gun gun)
        {
            PbSpaceRipperEffect effect = p.GetComponent<PbSpaceRipperEffect>();
            if (effect == null || Cine.Now < effect.readyAt || TimeStop.IsFrozen(p) || p.data == null || p.data.dead)
            {
                return;
            }
            // Input aim first, then the player's stored aim if input gives almost no direction;
            // with neither, no beam fires and no cooldown starts.
            Vector2 dir = p.data.input != null ? (Vector2)p.data.input.aimDirection : Vector2.zero;
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = p.data.aimDirection;
            }
            if (dir.sqrMagnitude < 0.01f)
            {
                return;
            }
            dir.Normalize();
            // The cooldown starts as soon as a direction exists, even if the beam then hits
            // nobody; it is at least 0.5s.
            effect.readyAt = Cine.Now + Mathf.Max(0.5f, PbCfg.SrInterval.Value);
            Vector2 origin = (Vector2)p.transform.position + Vector2.up * Players.Radius(p) * 0.35f;
            float range = Mathf.Clamp(PbCfg.SrRange.Value, 3f, 30f);

            // lock onto whoever you're already pointing at
            float best = Mathf.Cos(14f * Mathf.Deg2Rad);
            Vector2 aim = dir;
            foreach (Player e in PbAim.Enemies(p))
            {
                Vector2 to = (Vector2)e.transform.position - origin;
                float dist = to.magnitude;
                if (dist < 0.1f || dist > range)
                {
                    continue;
                }
                float dot = Vector2.Dot(to / dist, aim);
                if (dot <= best || PbAim.Blocked(origin, e.transform.position))
                {
                    continue;
                }
                best = dot;
                dir = to / dist;
            }

            // the beam stops at the first terrain along the line
            Vector2 floorHit;
            // Terrain can shorten the beam, never lengthen it past range.
            float floor = Mathf.Min(range, CastTerrain(origin, dir, range, out floorHit));
            Vector2 end = origin + dir * floor;
            // Gun scale is clamped to 0.5–3, so extreme guns can't shrink the beam to nothing or
            // multiply it without limit.
            float dmg = Mathf.Max(0f, PbCfg.SrDamage.Value) * Mathf.Clamp(PbAim.GunScale(p), 0.5f, 3f);
            int hits = 0;
            foreach (Player e in PbAim.Enemies(p))
            {
                // Any enemy whose centre lies within 0.35 plus 70% of its radius from the segment
                // is hit, not just the locked target.
                if (Bullets.DistanceToSegment(e.transform.position, origin, end) <= 0.35f + Players.Radius(e) * 0.7f)
                {
                    PbAim.Damage(p, e, dir, dmg);
                    hits++;
                }
            }

            // Called directly for the local client, then sent to everyone else, so each client
            // draws the beam once.
            PbEyesRpc(p.playerID, origin.x, origin.y, end.x, end.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbSpaceRipperEffect), nameof(PbEyesRpc), new object[] { p.playerID, origin.x, origin.y, end.x, end.y });
            }
            PbLog.Once("eyes", string.Format("Space Ripper Eyes fired (player {0}, {1} foes on the line).", p.playerID, hits));
        }

        [UnboundRPC]
        public static void PbEyesRpc(int ownerID, float ox, float oy, float ex, float ey)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }
            try
            {
                Vector2 origin = new Vector2(ox, oy);
                Vector2 end = new Vector2(ex, ey);
                Vector2 dir = (end - origin).sqrMagnitude > 0.0001f ? (end - origin).normalized : Vector2.right;
                Vector2 n = new Vector2(-dir.y, dir.x) * 0.09f;
                Color teal = new Color(0.86f, 0.9f, 0.96f, 0.95f);
                Fx.Beam(origin + n, end + n, 0.05f, teal, 0.16f);
                Fx.Beam(origin - n, end - n, 0.05f, teal, 0.16f);
                Fx.Beam(origin, end, 0.22f, PbColors.A(PbColors.Blood, 0.22f), 0.2f);
                Fx.Flash(origin, 0.7f, PbColors.A(PbColors.BloodHot, 0.8f), 0.1f);
                Fx.Sparks(end, -dir, 60f, 5, 3f, 8f, PbColors.A(new Color(0.86f, 0.9f, 0.96f), 0.9f), 0.18f, 0.06f);
                Sfx.Play("pb_eyes", 0.7f, UnityEngine.Random.Range(0.96f, 1.06f));
            }
            catch (Exception e)
            {
                PbLog.WarnOnce("eyes_fx", "Space Ripper fx: " + e.Message);
            }
        }

        /// <summary>
        /// Zeroes every holder's cooldown so the next shot fires a beam at once.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (PbSpaceRipperEffect effect in UnityEngine.Object.FindObjectsOfType<PbSpaceRipperEffect>())
            {
                if (effect != null)
                {
                    effect.readyAt = 0f;
                }
            }
        }
    }

    // One overridable seam: every gun fire on the stock path goes through Gun.Attack.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class PbEyesAttackPatch
    {
        private static void Postfix(Gun __instance, bool forceAttack, bool __result)
        {
            // Forced attacks and attacks that did not fire are ignored. Only the local owner runs
            // AfterShot, so damage is dealt once.
            if (forceAttack || !__result || __instance == null)
            {
                return;
            }
            Player p = __instance.player;
            if (p == null || p.data == null || !Players.IsLocal(p.data))
            {
                return;
            }
            try
            {
                PbSpaceRipperEffect.AfterShot(p, __instance);
            }
            catch (Exception e)
            {
                PbLog.WarnOnce("eyes_patch", "Space Ripper Eyes: " + e.Message);
            }
        }
    }
}
