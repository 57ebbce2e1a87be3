using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.OverHeaven
{
    /* GER - Return to Zero: an automatic answer to a big enough hit, with a cooldown. */
    public class OhGerEffect : Technique, IOhReset
    {
        private float readyAt;
        private SpriteRenderer halo;

        // Ready when off cooldown, the hit is big enough (or it comes from a rotation), and
        // the owner is alive and playing.
        internal bool Ready(float amount, bool rotation = false)
        {
            // A rotation triggers regardless of hit size.
            return Cine.Now >= readyAt
                && (rotation || amount >= Mathf.Max(0f, OhCfg.GerMinHit.Value))
                && data != null && !data.dead && data.isPlaying;
        }

        protected override void Awake() { base.Awake(); OhReset.All.Add(this); OhGuard.Guards++; }
        /// <summary>
        /// The halo is a separate world object, so it must be destroyed along with this component.
        /// </summary>
        private void OnDestroy() { OhReset.All.Remove(this); OhGuard.Guards--; if (halo != null) UnityEngine.Object.Destroy(halo.gameObject); }
        private void OnDisable() { if (halo != null) halo.enabled = false; }
        /// <summary>
        /// The cooldown is cleared only at a new battle, not between points.
        /// </summary>
        public void ResetPoint(bool battleStart) { if (battleStart) readyAt = 0f; }

        /* Starts the cooldown, plays the return, silences the attacker's Stand for the
           window and sends the attacker back in time. */
        internal void Return(Player attacker, Vector2 at)
        {
            // The cooldown starts before the effects, so an error in the try block cannot leave
            // the counter ready.
            readyAt = Cine.Now + Mathf.Max(0.5f, OhCfg.GerRecharge.Value);
            try
            {
                Sfx.Play("oh_zero", 1f, 1f, 0f);
                Vector2 center = transform.position;
                Fx.Ring(center, 4.5f, 0.4f, OhColors.A(OhColors.Gold, 0.95f));
                Fx.Flash(center, 3f, OhColors.A(OhColors.Gold, 0.7f));
                Fx.Sparks(at, Vector2.up, 360f, 12, 4f, 10f, OhColors.A(OhColors.Gold, 0.9f));

                // The Stand plays Return to Zero toward the attacker; failing that it flashes
                // and strikes at the attacker.
                Vector2 from = attacker != null ? (Vector2)attacker.transform.position - center : Vector2.right;
                if (!StandSpirit.Play(player, "zero", 0.7f, from, attacker))
                {
                    StandSpirit spirit = StandSpirit.Of(player);
                    if (spirit != null)
                    {
                        spirit.Flash(1.6f);
                        if (attacker != null) spirit.Strike(attacker.transform.position, 0.3f);
                    }
                }
                if (attacker != null)
                    Fx.Beam(StandSpirit.PositionOf(player), attacker.transform.position, 0.2f, OhColors.A(OhColors.Gold, 0.6f));
            }
            catch (Exception ex) { OhLog.Warn("ger_fx", "Return to Zero visual: " + ex); }
            OhLog.Once("ger_zero", "Gold Experience Requiem returned a hit to zero.");
            // Silence and send-back skip self-hits and dead attackers.
            if (attacker != null && attacker != player && attacker.data != null && !attacker.data.dead)
            {
                float silence = Mathf.Clamp(OhCfg.GerSilence.Value, 0f, 3f);
                // Clamped to 0-3 s; attackers without a Stand are not silenced.
                if (silence > 0f && StandRules.HasStand(attacker))
                {
                    StandCounters.SilenceStand(attacker.playerID, Cine.Now + silence);
                    OhAura.Show(attacker, OhAura.Style.Silence, silence, OhColors.Gold);
                    // The attacker's own client disarms its gun at once; OhSilence keeps it
                    // disarmed.
                    if (Players.IsLocal(attacker.data)) StandGun.Disarm(attacker, -1);
                    OhLog.Once("ger_silence", $"Return to Zero silenced the attacker's Stand ({silence:0.0}s).");
                }
                // Only the attacker's client has the history the send-back needs, and it tells the
                // others.
                if (Players.IsLocal(attacker.data))
                    OhRequiem.SendBack(attacker, Mathf.Clamp(OhCfg.GerRewind.Value, 0.2f, 3f));
            }
            // Effects that listen for a return to zero are told about it.
            StandCounters.RaiseReturnedToZero(player, attacker);
            // Each return arms the Stand's gun with fresh shots.
            if (IsLocal && OhShots.StandKind >= 0)
                StandGun.Arm(player, OhShots.StandKind, Mathf.Max(1, OhCfg.GerShots.Value), 8f);
        }

        private void LateUpdate()
        {
            // The halo shows while Return to Zero is ready.
            if (!Alive || Cine.Now < readyAt || !BodyVisibility.Visible(player))
            { if (halo != null) halo.enabled = false; return; }
            if (halo == null) halo = Visuals.MakeWorldSprite("SV_OhGerHalo", null, Fx.RingSprite, Color.clear, 0, 22);
            halo.enabled = true;
            float r = Players.Radius(player), t = Cine.Now;
            // Floats about twice the body radius above the player and bobs 0.05 up and down.
            halo.transform.position = transform.position + new Vector3(0f, r * 2.1f + 0.05f * Mathf.Sin(t * 3f), 0f);
            halo.transform.localScale = new Vector3(r * 1.5f, r * 0.55f, 1f);
            halo.color = OhColors.A(OhColors.Gold, 0.75f + 0.2f * Mathf.Sin(t * 5f));
        }
    }

    /* Return to Zero's send-back: the attacker is moved to where it was a moment ago. */
    internal static class OhRequiem
    {
        // The attacker's own client looks up where it was and tells everyone; the move
        // rides an RPC so every client shows the pull-back.
        internal static void SendBack(Player attacker, float seconds)
        {
            // With no recorded position from that long ago, nothing moves.
            if (!OhHistory.Ago(attacker, seconds, out Vector2 there, out float hpBack)) return;
            Vector2 now = attacker.transform.position;
            // The current position is sent too, so every client draws the trail from the same
            // point.
            OhGerSendBack(attacker.playerID, there.x, there.y, now.x, now.y, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhRequiem), nameof(OhGerSendBack), attacker.playerID, there.x, there.y, now.x, now.y, seconds);
            OhLog.Once("ger_back", $"Return to Zero sent an attacker back {seconds:0.0}s.");
        }

        // A gold trail from the present spot back to the earlier one, then the move; the
        // attacker's own client also stops its velocity.
        [UnboundLib.Networking.UnboundRPC]
        public static void OhGerSendBack(int playerID, float x, float y, float fromX, float fromY, float seconds)
        {
            Player attacker = Players.ById(playerID);
            // A death before the RPC arrives cancels the move.
            if (attacker == null || attacker.data == null || attacker.data.dead) return;
            Vector2 there = new Vector2(x, y), now = new Vector2(fromX, fromY);
            OhFx.RewindTrail(attacker, now, there, seconds, OhColors.Gold);
            Warp.MoveTo(attacker, there);
            // Velocity is zeroed only on the owning client, which runs this body's physics.
            if (Players.IsLocal(attacker.data)) Warp.ScaleVelocity(attacker, 0f);
            Sfx.Play("oh_rewind", 0.7f, 1.15f);
        }
    }
}
