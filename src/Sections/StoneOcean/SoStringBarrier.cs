using System;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean
{
    // =====================================================================
    // Technique V — String Barrier.
    // The owner's string, woven as a barrier around him.
    // =====================================================================

    /// <summary>
    /// Technique V — String Barrier. While the barrier is charged the web shimmers
    /// around the owner and the first enemy bullet that strays inside it is caught
    /// (destroyed) and the barrier discharges; it recharges over time. Extra copies
    /// let a spent web re-form sooner.
    /// </summary>
    public class SoStringBarrierEffect : SoTechnique<SoStringBarrierEffect>
    {
        internal bool charged = true;
        private float rechargeAt;        // when a spent barrier may recharge

        private GameObject web;
        private SpriteRenderer webSr;

        /// <summary>Start of every round — the web is fresh.</summary>
        internal static void ResetAll()
        {
            SoRegistry<SoStringBarrierEffect>.ForEach(e => { e.charged = true; e.rechargeAt = 0f; });
        }

        private float Recharge()
        {
            int copies = Copies.Capped<SoStringBarrierEffect>(player, SoCfg.BrMaxCopies.Value);
            // Each copy past the first multiplies the base recharge by the per-copy factor,
            // clamped to 0.1..1 so extra copies never lengthen it; e.g. base 6 s, factor 0.5,
            // three copies gives 6 * 0.25 = 1.5 s.
            float mult = Mathf.Pow(Mathf.Clamp(SoCfg.BrRechargePerCopy.Value, 0.1f, 1f), copies - 1);
            // A floor of half a second keeps a stack of copies from re-forming the web every
            // frame.
            return Mathf.Max(0.5f, SoCfg.BrRecharge.Value * mult);
        }

        private void Update()
        {
            try
            {
                // A spent web re-forms once its recharge time is up; the owner tells everyone else.
                if (IsLocal && !charged && Alive && Cine.Now >= rechargeAt)
                {
                    // The owner applies the state locally first, then tells the others, so every
                    // machine flips the same flag.
                    SoBarrierState(player.playerID, true);
                    if (Players.Networked) NetworkingManager.RPC_Others(typeof(SoStringBarrierEffect), nameof(SoBarrierState), player.playerID, true);
                }
                DrawWeb();
                // The web is still drawn (and hidden) before this early return, so a spent or dead
                // owner's shimmer turns off.
                if (!charged || !Alive || TimeStop.IsFrozen(player)) return;
                Catch();
            }
            catch (Exception ex) { SoLog.Warn("String Barrier", ex); }
        }

        /// <summary>Catches the first enemy bullet whose next step passes inside the web; the bullet owner's or the barrier owner's machine tells the others.</summary>
        private void Catch()
        {
            // The radius follows the owner's size but is clamped to 0.7..2 times, so a tiny or
            // huge player keeps a usable web.
            float r = Mathf.Max(0.5f, SoCfg.BrRadius.Value) * Mathf.Clamp(Mathf.Abs(transform.lossyScale.x), 0.7f, 2f);
            Vector2 center = transform.position;
            // The bullet's one-frame travel, capped, so a fast shot can't skip over the web.
            float dt = Mathf.Max(0.001f, Time.deltaTime);
            foreach (var e in Bullets.AllNoCopy())
            {
                if (e.Go == null || e.Owner == null || !Bullets.IsEnemyOf(e, player)) continue;
                Vector2 pos = e.Go.transform.position;
                // A bullet's step is capped at 6 units, so a very fast shot is tested along a
                // bounded segment rather than an unbounded one.
                Vector2 vel = e.Move != null ? Vector2.ClampMagnitude((Vector2)e.Move.velocity * dt, 6f) : Vector2.zero;
                // Testing the segment from now to the next frame, not just the current point,
                // catches bullets that would cross the web between frames.
                if (Bullets.DistanceToSegment(center, pos, pos + vel) > r) continue;
                // Authority is read before the bullet is destroyed; either the shooter's or the
                // barrier owner's machine may send the catch.
                bool authority = Players.IsLocal(e.Owner.data) || IsLocal;
                Caught(pos);
                UnityEngine.Object.Destroy(e.Go);
                if (authority && Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SoStringBarrierEffect), nameof(SoBarrierCatch), player.playerID, pos.x, pos.y);
                // Only one bullet is caught per charge; returning here stops later bullets in the
                // same frame from being destroyed too.
                return;
            }
        }

        /// <summary>Local caught-the-bullet behaviour: spend the barrier, recharge, spark.</summary>
        private void Caught(Vector2 at)
        {
            charged = false;
            // The recharge is timed from the catch, so it is measured on the machine that saw the
            // catch.
            rechargeAt = Cine.Now + Recharge();
            Sfx.Play("so_web", 0.8f, UnityEngine.Random.Range(0.95f, 1.1f));
            SoFx.StringLine(transform.position, at, 0.2f, true);
            float ringY = UnityEngine.Random.Range(0f, 360f);
            var burst = Fx.Spawn(SoFx.Tex("so_web", Fx.RingSprite), at, ringY, 0.6f, 1.6f, SoColors.A(SoColors.StringHot, 0.95f), 0.30f, 17);
            if (burst != null) SoFx.Track(burst.gameObject);
            SoLog.Once("barrier", "String Barrier caught an enemy bullet for the first time.");
        }

        /// <summary>The draped web: a faint translucent shimmer over the radius while charged.</summary>
        private void DrawWeb()
        {
            bool show = charged && Alive && BodyVisibility.Visible(player);
            if (web == null)
            {
                if (!show) return;
                web = new GameObject("SV_SoBarrierWeb");
                web.transform.SetParent(transform, false);
                webSr = Fx.MakeSprite("SV_SoBarrierWebSprite", SoFx.Tex("so_web", Fx.RingSprite),
                    SoColors.A(SoColors.String, 0.30f), 4, web.transform);
            }
            if (web.activeSelf != show) web.SetActive(show);
            if (!show) return;
            // Guarded against a zero scale, since the web scale is divided by it below.
            float parent = Mathf.Max(0.01f, Mathf.Abs(transform.lossyScale.x));
            float d = Mathf.Max(0.5f, SoCfg.BrRadius.Value) * 2f * Mathf.Clamp(parent, 0.7f, 2f)
                      * (1f + 0.04f * Mathf.Sin(Cine.Now * 3f));
            // The web is parented to the owner, so its local scale divides out the parent scale to
            // reach a world diameter of d.
            web.transform.localScale = new Vector3(d / parent, d / parent, 1f);
            web.transform.localRotation = Quaternion.Euler(0f, 0f, Cine.Now * 12f);
            webSr.color = SoColors.A(SoColors.String, 0.18f + 0.06f * Mathf.Sin(Cine.Now * 4f));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (web != null) UnityEngine.Object.Destroy(web);
        }

        // -------------------------------------------------------------- networking

        [UnboundRPC]
        public static void SoBarrierState(int playerID, bool isCharged)
        {
            Player p = Players.ById(playerID);
            var e = p != null ? p.GetComponent<SoStringBarrierEffect>() : null;
            if (e == null) return;
            e.charged = isCharged;
            if (isCharged) Fx.Ring(p.transform.position, 0.3f, Mathf.Max(0.5f, SoCfg.BrRadius.Value) * 2f, SoColors.A(SoColors.String, 0.6f), 0.25f);
        }

        /// <summary>Other clients spend the barrier and destroy the enemy bullet nearest the catch point.</summary>
        [UnboundRPC]
        public static void SoBarrierCatch(int playerID, float x, float y)
        {
            Player p = Players.ById(playerID);
            var e = p != null ? p.GetComponent<SoStringBarrierEffect>() : null;
            // A barrier already spent on this machine ignores the message, so a catch seen both
            // locally and by RPC spends it only once.
            if (e == null || !e.charged) return;
            Vector2 at = new Vector2(x, y);
            Bullets.Entry best = null;
            // Only an enemy bullet within 2.5 units of the reported point is destroyed; if none is
            // that close, the barrier is still spent.
            float bestD = 2.5f * 2.5f;
            foreach (var en in Bullets.AllNoCopy())
            {
                if (en.Go == null || en.Owner == null || !Bullets.IsEnemyOf(en, p)) continue;
                float d = ((Vector2)en.Go.transform.position - at).sqrMagnitude;
                if (d < bestD) { bestD = d; best = en; }
            }
            e.Caught(at);
            if (best?.Go != null) UnityEngine.Object.Destroy(best.Go);
        }
    }

    // =====================================================================
    // The lightning bolt the weather techniques share.
    // =====================================================================

    internal static class SoBolt
    {
        /// <summary>The bolt every technique shares — over the network so all clients see it.</summary>
        internal static void Strike(Player owner, Player target, float damage, bool heavy)
        {
            if (owner == null || target == null) return;
            // A blocked bolt still shows on every machine but deals no damage and, below, no slow.
            bool blocked = SoNet.Blocking(target);
            if (!blocked) SoNet.Damage(owner, target, Vector2.down, damage);
            Vector2 at = target.transform.position;
            SoBoltFx(owner.playerID, target.playerID, at.x, at.y, heavy, blocked);
            // The damage is applied on the calling machine only; the other machines receive just
            // the visuals and the slow.
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoBolt), nameof(SoBoltFx),
                    owner.playerID, target.playerID, at.x, at.y, heavy, blocked);
        }

        /// <summary>Everyone sees the bolt; an unblocked bolt slows the victim.</summary>
        [UnboundRPC]
        public static void SoBoltFx(int ownerID, int targetID, float x, float y, bool heavy, bool blocked)
        {
            SoFx.Bolt(new Vector2(x, y), heavy ? 13f : 11f, heavy ? 1.25f : 1f);
            Sfx.Play("so_thunder", heavy ? 0.9f : 0.75f, UnityEngine.Random.Range(0.92f, 1.08f));
            Fx.Shake(Vector2.down * (heavy ? 0.7f : 0.45f));
            Player owner = Players.ById(ownerID);
            // The storm spirit pose is skipped while the gale pose is playing, so a bolt does not
            // cut off the gale animation.
            if (!StandSpirit.IsPlaying(owner, "gale"))
                if (!StandSpirit.Play(owner, "storm", 0.6f, default(Vector2), null))
                    StandSpirit.Of(owner)?.Flash(0.6f);
            Player target = Players.ById(targetID);
            if (blocked || target == null || target.data == null || target.data.dead || target.data.stats == null) return;
            try
            {
                target.data.stats.RPCA_AddSlow(heavy ? 0.7f : 0.5f, true);
            }
            catch (Exception e) { SoLog.Warn("Bolt slow", e); }
        }
    }
}
