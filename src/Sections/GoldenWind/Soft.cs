/*
 * Blocking starts a timed soft state. OnBlock runs GwSoftRpc locally and on other clients, which
 * sets softUntil, passes the end time to GwGuard and shows the GwSoftBody effect. Soft is the flag
 * other code reads. BounceFx and WallFx are static effect helpers for a stopped shove and a wall
 * ripple. GwSoftBody keeps one effect object per player in a static list, so repeated Show calls
 * refresh the existing one instead of stacking. The effect destroys itself when time runs out or
 * the owner dies or goes inactive, and OnDestroy takes it off the list.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>
    /// Blocking softens the user for a moment.
    /// </summary>
    public class GwSpiceGirl : GwBlockTechnique
    {
        /// <summary>
        /// End time of the soft state, or 0 when not soft; only the RPC and ResetForPoint write it.
        /// </summary>
        internal float softUntil;
        /// <summary>
        /// Earliest time the next wall ripple may show for this owner.
        /// </summary>
        private float nextRipple;

        /// <summary>True while the user is softened and alive.</summary>
        internal bool Soft { get { return Cutscene.Cine.Now < softUntil && data != null && !data.dead; } }

        protected override void OnBlock()
        {
            if (!CanAct || !Ready || StandRules.Evolved(player, "Spice Girl")) return;
            // Duration is clamped to 0.2..4 seconds before sending.
            float seconds = Mathf.Clamp(GwCfg.SgSeconds.Value, 0.2f, 4f);
            // It runs locally first, then on other clients, so the user sees the state without
            // waiting for the network.
            GwSoftRpc(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwSpiceGirl), nameof(GwSoftRpc), new object[] { player.playerID, seconds });
            StartCooldown(GwCfg.SgCooldown.Value);
            GwLog.Once("sg_soft", "Spice Girl softened its user (player " + player.playerID + ", " + seconds.ToString("0.#") + "s).");
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            softUntil = 0f;
        }

        [UnboundRPC]
        public static void GwSoftRpc(int ownerID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            GwSpiceGirl s = owner != null ? owner.GetComponent<GwSpiceGirl>() : null;
            if (s == null || owner.data == null || owner.data.dead) return;
            try
            {
                // The received duration is clamped again to 0.1..4, so each client computes its
                // own end time from its own clock.
                s.softUntil = Cutscene.Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f);
                GwGuard.Note(s.softUntil);
                var sp = StandSpirit.Of(owner);
                if (sp != null) sp.Strike(owner.transform.position, 0.32f);
                // Show gets the unclamped seconds but clamps them itself the same way.
                GwSoftBody.Show(owner, seconds);
                Fx.Ring(owner.transform.position, 0.3f, 2.6f, GwColors.A(GwColors.Soft, 0.7f), 0.3f);
                Sfx.Play("gw_soft", 0.8f, 1f);
            }
            catch (Exception ex) { GwLog.Warn("Soft", ex); }
        }

        /// <summary>What a stopped shove looks and feels like.</summary>
        internal static void BounceFx(Player target, Vector2 at, Vector2 dir)
        {
            Fx.Flash(at, 1.1f, GwColors.A(GwColors.SoftLight, 0.8f), 0.14f);
            Fx.Ring(target.transform.position, Players.Radius(target) * 1.6f,
                Players.Radius(target) * 2.6f, GwColors.A(GwColors.Soft, 0.75f), 0.25f);
            Fx.Sparks(at, dir, 50f, 4, 4f, 9f, GwColors.A(GwColors.Soft, 0.9f), 0.2f, 0.08f);
            GwSoftBody.Wobble(target);
            // Starting the soften animation only when it is not already playing keeps repeated
            // bounces from restarting it.
            if (!StandSpirit.IsPlaying(target, "soften"))
                StandSpirit.Play(target, "soften", 0.5f, dir, null);
            Sfx.Play("gw_soft", 0.5f, UnityEngine.Random.Range(1.2f, 1.4f));
        }

        /// <summary>
        /// Ripples on a wall for a Spice Girl owner, at most once per short gap.
        /// </summary>
        internal static void WallFx(Player owner, Vector2 at, Vector2 normal)
        {
            GwSpiceGirl s = owner != null ? owner.GetComponent<GwSpiceGirl>() : null;
            // The 0.06s gap caps ripples at about 16 per second per owner; evolved owners get
            // none.
            if (s == null || Cutscene.Cine.Now < s.nextRipple || StandRules.Evolved(owner, "Spice Girl")) return;
            s.nextRipple = Cutscene.Cine.Now + 0.06f;
            Fx.Ring(at, 0.15f, 1.1f, GwColors.A(GwColors.Soft, 0.6f), 0.28f);
            Fx.Ring(at, 0.1f, 0.6f, GwColors.A(GwColors.SoftLight, 0.5f), 0.2f);
        }
    }

    /// <summary>The wobbling rings that mark a softened player.</summary>
    public class GwSoftBody : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances and searched by owner, so each player has at most one soft-body
        /// effect.
        /// </summary>
        private static readonly List<GwSoftBody> All = new List<GwSoftBody>();
        private Player owner;
        private float until;
        private float age;
        private float wobble;
        private SpriteRenderer ringA, ringB, glow;

        internal static void Show(Player p, float seconds)
        {
            // An existing effect for this player is reused; a new object is built only when none
            // is found.
            GwSoftBody b = All.Find(delegate(GwSoftBody x) { return x != null && x.owner == p; });
            if (b == null)
            {
                GameObject go = new GameObject("SV_GwSoftBody");
                GwTransient.Add(go);
                b = go.AddComponent<GwSoftBody>();
                b.owner = p;
                // Sprites start clear; Update sets their colors every frame.
                b.glow = Fx.MakeSprite("SV_GwSoftGlow", Visuals.GlowSprite, Color.clear, 11, go.transform);
                b.ringA = Fx.MakeSprite("SV_GwSoftRing", Fx.RingSprite, Color.clear, 18, go.transform);
                b.ringB = Fx.MakeSprite("SV_GwSoftRing", Fx.RingSprite, Color.clear, 18, go.transform);
                All.Add(b);
            }
            // The end time is set from now rather than extended, so a shorter new call can shorten
            // an effect already running.
            b.until = Cutscene.Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f);
            b.wobble = 1f;
        }

        internal static void Wobble(Player p)
        {
            GwSoftBody b = All.Find(delegate(GwSoftBody x) { return x != null && x.owner == p; });
            if (b != null) b.wobble = 1f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // Wobble decays at 2.5 per second, so a full wobble fades out in 0.4s.
            wobble = Mathf.Max(0f, wobble - dt * 2.5f);
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy
                || Cutscene.Cine.Now >= until)
            {
                Destroy(gameObject);
                return;
            }
            // While the body is hidden, the sprites are turned off and the position is left as it
            // was.
            bool vis = BodyVisibility.Visible(owner);
            ringA.enabled = ringB.enabled = glow.enabled = vis;
            if (!vis) return;
            transform.position = owner.transform.position;
            float r = Players.Radius(owner) * 2.3f;
            // The effect fades out over the last 0.25s and in over the first 0.1s. For example,
            // with 0.1s left and age over 0.1, fade is 0.4.
            float fade = Mathf.Clamp01((until - Cutscene.Cine.Now) / 0.25f) * Mathf.Clamp01(age / 0.1f);
            // Wiggle size is 0.06 at rest and up to 0.18 right after a wobble; sx and sy move in
            // opposite directions, so the ring stretches one way and squeezes the other.
            float squirm = 0.06f + 0.12f * wobble;
            float sx = 1f + squirm * Mathf.Sin(age * 17f);
            float sy = 1f - squirm * Mathf.Sin(age * 17f);
            ringA.transform.localScale = new Vector3(r * sx, r * sy, 1f);
            ringA.color = GwColors.A(GwColors.Soft, 0.7f * fade);
            // The inner ring swaps sx and sy, so it stretches opposite to the outer ring at 0.82
            // of its size.
            ringB.transform.localScale = new Vector3(r * 0.82f * sy, r * 0.82f * sx, 1f);
            ringB.color = GwColors.A(GwColors.SoftLight, 0.45f * fade);
            glow.transform.localScale = new Vector3(r * 1.25f, r * 1.25f, 1f);
            glow.color = GwColors.A(GwColors.Soft, 0.22f * fade);
        }

        /// <summary>
        /// Removing itself here keeps the static list free of destroyed effects.
        /// </summary>
        private void OnDestroy() { All.Remove(this); }
    }
}
