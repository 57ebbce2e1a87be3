/*
 * Turns a block into a thrown fan of clackers and relays the clackers' hits and catches between
 * machines. OnBlock runs only for the local owner: it checks and restarts the cooldown, works out
 * the pair count and a throw id, then calls PbClackerThrow locally and by RPC so every machine
 * spawns the same fan. The owner's clackers later send PbClackerHit and PbClackerCatch the same
 * way, which remove the matching clacker on every machine and play the effects. A static list of
 * instances lets RearmAll clear every cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using Sfx = StandverseCards.Util.Sfx;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// Clacker Volley: blocking throws a fan of clackers ahead of the player (extra copies of the card add pairs),
    /// each arcing under gravity and bouncing off the terrain. With Clacker Boomerang the clackers fly back to the
    /// owner, and catching them refills the owner's Hamon.
    /// </summary>
    public class PbClackerEffect : BlockTechnique
    {
        private static readonly List<PbClackerEffect> All = new List<PbClackerEffect>();
        /// <summary>
        /// Time.time at which the next throw is allowed; OnBlock sets it, and PbClackerThrow sets
        /// it again on every machine.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Per-instance throw counter; ids start at 1 and only need to be unique per owner.
        /// </summary>
        private int seq;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
        }

        /// <summary>Resets the throw cooldown of every copy.</summary>
        internal static void RearmAll()
        {
            foreach (PbClackerEffect e in All)
            {
                if (e != null)
                {
                    e.readyAt = 0f;
                }
            }
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt)
            {
                return;
            }
            readyAt = Time.time + Mathf.Max(0.5f, PbCfg.CvCooldown.Value);
            Vector2 aim = AimOwner();
            Vector2 from = Technique.Ahead(transform.position, aim, Util.Players.Radius(player) + 0.4f);
            int copies = Cards.Copies.Of<PbClackerEffect>(player);
            // One pair plus CvPairsPerCopy for each extra copy, capped by CvMaxPairs: with 1 per
            // copy and 3 copies that is 3 pairs, or 2 if the cap is 2.
            int pairs = Mathf.Clamp(1 + Mathf.Max(0, PbCfg.CvPairsPerCopy.Value) * Mathf.Max(0, copies - 1),
                1, Mathf.Max(1, PbCfg.CvMaxPairs.Value));
            bool boom = GetComponent<PbBoomerangEffect>() != null;
            // Each clacker gets id*8+i, and since the fan is clamped to at most 6 pairs, ids from
            // different throws never overlap; throw 2 uses 16 to 21.
            int cid = ++seq;
            PbClackerThrow(player.playerID, cid, from.x, from.y, aim.x, aim.y, pairs, boom);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbClackerEffect), "PbClackerThrow",
                    player.playerID, cid, from.x, from.y, aim.x, aim.y, pairs, boom);
            }
            PbLog.Once(boom ? "boomerang" : "clacker",
                (boom ? "Clacker Boomerang" : "Clacker Volley") + ": first throw (" + pairs + " pair(s)).");
        }

        /// <summary>Throw a fan of clackers (runs on everyone).</summary>
        [UnboundRPC]
        public static void PbClackerThrow(int playerID, int id, float ox, float oy, float dx, float dy, int pairs,
            bool boomerang)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null)
            {
                return;
            }
            PbClackerEffect me = p.GetComponent<PbClackerEffect>();
            if (me != null)
            {
                // Mirrors the thrower's cooldown on every machine.
                me.readyAt = Time.time + Mathf.Max(0.5f, PbCfg.CvCooldown.Value);
            }
            Vector2 aim = new Vector2(dx, dy);
            // A zero aim falls back to facing right, so normalising never divides by zero.
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();
            Vector2 from = new Vector2(ox, oy);
            // Receivers clamp to 6 whatever the config says, which keeps i below 8 in the id
            // scheme.
            pairs = Mathf.Clamp(pairs, 1, 6);
            const float spread = 11f;
            for (int i = 0; i < pairs; i++)
            {
                // Spaces the pairs 11 degrees apart, centred on aim: 3 pairs give -11, 0 and +11
                // degrees, and 2 pairs give -5.5 and +5.5.
                float angle = (i - (pairs - 1) * 0.5f) * spread * Mathf.Deg2Rad;
                float ca = Mathf.Cos(angle), sa = Mathf.Sin(angle);
                PbClacker.Spawn(p, id * 8 + i, from, new Vector2(aim.x * ca - aim.y * sa, aim.x * sa + aim.y * ca),
                    boomerang);
            }
            Sfx.Play("pb_clacker", 0.8f, UnityEngine.Random.Range(0.95f, 1.06f));
            Fx.Ring(from, 0.3f, 2.6f, PbColors.A(PbColors.Ripple, 0.8f), 0.25f);
            Fx.Sparks(from, aim, 70f, 8, 6f, 14f, PbColors.RippleHot, 0.25f, 0.10f);
        }

        /// <summary>A clacker hit someone (everyone): retire the spent clacker and play the hit effects.</summary>
        [UnboundRPC]
        public static void PbClackerHit(int playerID, int cid, int targetID, float x, float y, bool gone)
        {
            if (gone)
            {
                // Only a spent clacker is removed; a boomerang hit just plays the effects.
                PbClacker.Remove(playerID, cid);
            }
            Vector2 at = new Vector2(x, y);
            Fx.Flash(at, 2.6f, PbColors.A(PbColors.RippleHot, 0.9f), 0.15f);
            Fx.Ring(at, 0.3f, 3.4f, PbColors.A(PbColors.Ripple, 0.9f), 0.28f);
            Fx.Ring(at, 0.2f, 2f, PbColors.A(Color.white, 0.8f), 0.18f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 13f, PbColors.Ripple, 0.3f, 0.11f);
            Fx.Shake(Vector2.up * 0.6f);
            Sfx.Play("pb_clack_hit", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        /// <summary>A Boomerang clacker came home (everyone): refill the owner's Hamon if they have it.</summary>
        [UnboundRPC]
        public static void PbClackerCatch(int playerID, int cid)
        {
            // The clacker is removed even if its owner has since died; Hamon refills only for a
            // living owner, and the visuals play only when the body is visible.
            PbClacker.Remove(playerID, cid);
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            PbHamonEffect hamon = p.GetComponent<PbHamonEffect>();
            if (hamon != null)
            {
                hamon.Refill();
            }
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            Vector2 m = p.transform.position;
            Fx.Ring(m, 0.4f, 3.2f, PbColors.A(PbColors.RippleHot, 0.9f), 0.25f);
            Fx.Star(m, 2.2f, PbColors.RippleHot, 0.2f);
            Sfx.Play("pb_catch", 0.7f, 1f);
        }
    }
}
