/*
 * Runs a cooldown-gated vibration burst when the local wearer blocks. OnBlock checks liveness,
 * cooldown, evolution and freeze, then sets the next ready time. It runs JdHuBurst locally and
 * sends it to the other clients, so each client cleanses the wearer and plays the pose and
 * effects. The damage and knockback loop runs only on the blocking wearer's own client. It hits
 * each enemy whose centre lies within the scaled radius plus that enemy's body radius. A static
 * list of instances lets RearmAll reset every cooldown at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolands
{
    // ----------------------------------------------------------------
    // "The Hustle": a block answers with a vibration burst.
    // A radial burst hits every enemy in range, the wearer is cleansed,
    // and the spirit plays its vibrate pose.
    // ----------------------------------------------------------------
    public class JdHustleEffect : BlockTechnique
    {
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy; RearmAll walks it and skips null entries.
        /// </summary>
        internal static readonly List<JdHustleEffect> All = new List<JdHustleEffect>();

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

        // Resets the burst's cooldown on every wearer.
        internal static void RearmAll() { foreach (var h in All) if (h != null) h.readyAt = 0f; }

        /// <summary>
        /// Evolving "The Hustle" switches the burst off, and a missing player also counts as
        /// inactive.
        /// </summary>
        internal bool Active => player != null && !StandRules.Evolved(player, "The Hustle");

        /// <summary>
        /// Cine time at which the next burst is allowed; 0 means ready at once, which is what
        /// RearmAll sets.
        /// </summary>
        private float readyAt;

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (!Active || TimeStop.IsFrozen(player)) return;
            // The cooldown is set before any effects, so a second block inside the window returns
            // early. The configured value is clamped to 0.5–7 s, so a setting of 10 becomes 7.
            readyAt = Cine.Now + Mathf.Clamp(JdCfg.HuCooldown.Value, 0.5f, 7f);
            JdHuBurst(player.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(JdHustleEffect), nameof(JdHuBurst), player.playerID);
            // The radius is clamped to 1–8 and the size scale to 0.8–1.5, so radius 4 at scale 2
            // gives 4 × 1.5 = 6. JdHuBurst computes the same value for its rings.
            float range = Mathf.Clamp(JdCfg.HuRadius.Value, 1f, 8f) * Mathf.Clamp(JdAim.Scale(player), 0.8f, 1.5f);
            float dmg = Mathf.Max(0f, JdCfg.HuDamage.Value) * JdAim.DamageScale(player);
            foreach (Player t in JdAim.Enemies(player))
            {
                Vector2 to = (Vector2)t.transform.position - (Vector2)transform.position;
                // Edge test against the target's body: a target of radius 1 at distance 6.8 is
                // still hit with range 6, because 6.8 ≤ 7.
                if (to.magnitude > range + Players.Radius(t)) continue;
                // A target almost on top of the wearer has no usable direction, so the hit falls
                // back to straight up.
                Vector2 d = to.sqrMagnitude > 0.01f ? to.normalized : Vector2.up;
                JdNet.Damage(player, t, dmg, d);
                // Blocking targets still get the damage call but no knock. The knock is tilted
                // upward by 0.35 before normalising and replaces the target's velocity.
                if (!JdAim.Blocking(t))
                    JdNet.Knock(t, (d + Vector2.up * 0.35f).normalized * Mathf.Max(0f, JdCfg.HuKnock.Value), true, 0.35f);
            }
            JdLog.Once("hu_burst", "The Hustle: vibration burst for the first time.");
        }

        // Runs on every client.
        [UnboundRPC]
        public static void JdHuBurst(int ownerID)
        {
            // The owner is looked up by ID so the call works on every client; a missing or dead
            // owner gets no cleanse and no effects.
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Cleanse(owner);
            StandSpirit.Play(owner, "vibrate", 0.6f);
            // The cleanse and pose still happen for a hidden body; only the rings, flash, shake
            // and sound are skipped.
            if (!BodyVisibility.Visible(owner)) return;
            Vector2 at = (Vector2)owner.transform.position;
            float range = Mathf.Clamp(JdCfg.HuRadius.Value, 1f, 8f) * Mathf.Clamp(JdAim.Scale(owner), 0.8f, 1.5f);
            Fx.Ring(at, 0.4f, range, JdColors.A(JdColors.Muscle, 0.85f), 0.22f);
            Fx.Ring(at, 0.2f, range * 0.7f, JdColors.A(Color.white, 0.5f), 0.16f);
            Fx.Flash(at, range * 0.8f, JdColors.A(JdColors.Muscle, 0.35f), 0.12f);
            Fx.Shake(Vector2.up * 0.35f);
            Sfx.Play("jd_vibrate", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        /// <summary>
        /// Clears slow, stun and silence; any exception is logged as a warning instead of escaping
        /// the RPC.
        /// </summary>
        private static void Cleanse(Player p)
        {
            try
            {
                var d = p.data;
                if (d.stats != null) { d.stats.slow = 0f; d.stats.slowSlow = 0f; d.stats.fastSlow = 0f; }
                if (d.isStunned && d.stunHandler != null) { d.stunTime = 0f; d.stunHandler.StopStun(); }
                if (d.isSilenced && d.silenceHandler != null) { d.silenceTime = 0f; d.silenceHandler.StopSilence(); }
                // The stunned-input flag is cleared only on the client that owns this player.
                if (Players.IsLocal(d) && d.input != null) d.input.stunnedInput = false;
            }
            catch (System.Exception e) { JdLog.Warn("hu_cleanse", "The Hustle cleanse: " + e.Message); }
        }
    }
}
