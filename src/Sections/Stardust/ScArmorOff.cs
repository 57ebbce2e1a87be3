/*
 * a one-shot trigger for the unarmored state. On the owner's client only, once health drops to a
 * configured fraction of max health, it works out a duration, applies it locally and sends the
 * same RPC to the other clients. The RPC applies the unarmored buff, plays a silver burst, tints
 * the Stand pale and starts ScAfterimageFx. That component spawns glows until its time runs out or
 * the buff ends, then restores the tint. The used flag stays set until ResetAll clears it on every
 * instance in All.
 */
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    public class ScArmorOff : Technique
    {
        /// <summary>
        /// each instance adds itself in Awake and removes itself in OnDestroy, so ResetAll can
        /// rearm every live card.
        /// </summary>
        internal static readonly List<ScArmorOff> All = new List<ScArmorOff>();

        private bool used;

        protected override void Awake() { base.Awake(); All.Add(this); }

        internal static void ResetAll() { foreach (var s in All) if (s != null) s.used = false; }

        internal static float Seconds(Player p)
        {
            int copies = Copies.Capped<ScArmorOff>(p, ScCfg.AoMaxCopies.Value);
            // copies is the count Copies.Capped gives for the configured cap. Example: base 3,
            // per-copy 1 and 3 copies gives 3 + 1 * 2 = 5 s. A negative per-copy value counts as
            // 0, and the result is held to 0.5 to 8 s.
            return Mathf.Clamp(ScCfg.AoSeconds.Value + Mathf.Max(0f, ScCfg.AoSecondsPerCopy.Value) * (copies - 1), 0.5f, 8f);
        }

        private void Update()
        {
            // only the owning client checks. A zero max health skips the check, and a frozen
            // player waits until time resumes.
            if (!IsLocal || used || !Alive || data.maxHealth <= 0f || TimeStop.IsFrozen(player)) return;
            // the threshold is clamped to 0..1. With 0.3 and 100 max health, it fires at 30 health
            // or below.
            if (data.health > data.maxHealth * Mathf.Clamp01(ScCfg.AoThreshold.Value)) return;
            // set before anything is sent, so the trigger fires once per rearm.
            used = true;
            float seconds = Seconds(player);
            // the sender runs the body directly, since RPC_Others reaches only the other clients.
            ScArmorOffRpc(player.playerID, seconds);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(ScArmorOff), nameof(ScArmorOffRpc),
                    player.playerID, seconds);
            ScLog.Once("ao", $"Armor Off triggered for the first time ({seconds:0.0}s).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ScArmorOffRpc(int playerID, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            ScBuffs.Unarmor(p, seconds);
            Vector2 pos = StandSpirit.PositionOf(p);
            Fx.Ring(pos, 0.4f, 4f, ScColors.A(ScColors.Silver, 0.9f), 0.3f);
            Fx.Sparks(pos, Vector2.up, 360f, 16, 6f, 14f, ScColors.A(ScColors.Silver, 0.95f), 0.4f, 0.16f);
            Sfx.Play("sc_armor", 1f, 1f, 0f);

            // the Stand strips its own armour off and turns pale
            StandSpirit sp = StandSpirit.Of(p);
            if (sp != null)
            {
                // when Play returns false, a flash stands in for the clip.
                if (!StandSpirit.Play(p, "armor_off", 0.8f)) sp.Flash(1.4f);
                sp.SetTint(new Color(0.92f, 0.96f, 1f, 1f));
            }

            // pale after-images trail the body while the Stand is unarmored
            (p.GetComponent<ScAfterimageFx>() ?? p.gameObject.AddComponent<ScAfterimageFx>()).Begin(seconds);
        }

        // the unarmored buff ends with the card
        private void OnDisable() { if (player != null) ScBuffs.Clear(player); }
        private void OnDestroy()
        {
            All.Remove(this);
            if (player != null) ScBuffs.Clear(player);
        }
    }

    // pale, quick after-images ghosting off the body while unarmored (Armor Off)
    public class ScAfterimageFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;

        internal void Begin(float seconds)
        {
            player = GetComponent<Player>();
            // held to 0.1 to 10 s. Calling Begin again on a reused component restarts the timer
            // from now.
            until = Cine.Now + Mathf.Clamp(seconds, 0.1f, 10f);
        }

        private void Update()
        {
            // the trail ends as soon as the buff is gone, so clearing the buff also stops the
            // after-images.
            if (player == null || Cine.Now >= until || !ScBuffs.Unarmored(player))
            { Destroy(this); return; }
            if (Cine.Now < next || !BodyVisibility.Visible(player)) return;
            // one glow every 0.05 s, plus a star one time in four.
            next = Cine.Now + 0.05f;
            float r = Players.Radius(player);
            Fx.Spawn(Visuals.GlowSprite, (Vector2)player.transform.position, 0f, r * 3.2f, r * 2.6f,
                ScColors.A(ScColors.Silver, 0.30f), 0.25f, 12);
            if (Random.value < 0.25f)
                Fx.Star((Vector2)player.transform.position + Random.insideUnitCircle * r * 1.5f, 0.5f,
                    ScColors.A(Color.white, 0.85f), 0.15f);
        }

        private void OnDisable() { Destroy(this); }
        /// <summary>
        /// the tint set by the RPC is reset here, whichever way the trail ends: timeout, lost buff
        /// or disable.
        /// </summary>
        private void OnDestroy()
        {
            var sp = StandSpirit.Of(player);
            if (sp != null) sp.ResetTint();
        }
    }
}
