/*
 * Casts a sandstorm when its owner presses block twice in quick succession. The owner's local copy
 * watches block presses, requires the second press within DsTap seconds, checks stun and cooldown,
 * and then runs BtSandstormCast locally and through an RPC with a start point and aim direction.
 * On every client the RPC sets that player's cooldown and spawns the storm through BtSandstormFx.
 * RearmAll clears cooldowns and pending presses on all live instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;

namespace StandverseCards.Sections.BattleTendency
{
    // ---- Divine Sandstorm (double block) -----------------------------------

    public class BtSandstormEffect : Technique
    {
        private static readonly List<BtSandstormEffect> All = new List<BtSandstormEffect>();

        internal float readyAt;
        /// <summary>
        /// The sentinel of -10 is far enough in the past that a first press never counts as the
        /// second press of a double tap.
        /// </summary>
        private float lastPress = -10f;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void OnDestroy() { All.Remove(this); }

        internal static void RearmAll()
        {
            foreach (var b in All)
            if (b != null) { b.readyAt = 0f; b.lastPress = -10f; }
        }

        private void Update()
        {
            if (!IsLocal || data == null || data.input == null || !data.input.shieldWasPressed) return;
            float now = Cine.Now;
            // A press outside the tap window only records its time. A press inside it falls
            // through as the second press.
            if (now - lastPress > Mathf.Max(0.1f, BtCfg.DsTap.Value)) { lastPress = now; return; }
            // Resetting here means a third quick press starts a new pair instead of casting again.
            // The reset happens before the stun and cooldown checks, so a pair that gets rejected
            // is used up.
            lastPress = -10f;
            if (!Alive || data.isStunned || data.input.stunnedInput || now < readyAt) return;

            readyAt = now + Mathf.Max(1f, BtCfg.DsCooldown.Value);
            Vector2 aim = AimOwner();
            // The storm starts just beyond the player's radius plus 0.3, along the aim.
            Vector2 o = Ahead((Vector2)transform.position, aim, Players.Radius(player) + 0.3f);
            BtSandstormCast(player.playerID, o.x, o.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BtSandstormEffect),
                nameof(BtSandstormCast), player.playerID, o.x, o.y, aim.x, aim.y);
            PbLog.Once("sandstorm", "Divine Sandstorm: first sandstorm unleashed.");
        }

        [UnboundRPC]
        public static void BtSandstormCast(int playerID, float ox, float oy, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            BtSandstormEffect e = p.GetComponent<BtSandstormEffect>();
            // Remote clients also set the cooldown, so every copy of this effect agrees on
            // readyAt.
            if (e != null) e.readyAt = Cine.Now + Mathf.Max(1f, BtCfg.DsCooldown.Value);
            Vector2 d = new Vector2(dx, dy);
            // A zero-length aim would normalize to zero, so the storm faces right instead.
            if (d.sqrMagnitude < 1e-4f) d = Vector2.right;
            BtSandstormFx.Spawn(p, new Vector2(ox, oy), d.normalized);
            Sfx.Play("bt_sandstorm", 0.9f);
        }
    }
}
