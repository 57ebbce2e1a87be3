/*
 * Gives a player a timed speed boost when they block: the local owner checks the cooldown, then
 * every client runs OhMhBegin, which scales the gun's attackSpeed and the movement speed and plays
 * the visuals. Restore divides the same factors back out, and the applied flag makes the scaling
 * undo exactly once. A static map from playerID to effect lets other code ask who is accelerated
 * and how strongly movers act on a player.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
namespace StandverseCards.Sections.OverHeaven
{
    public class OhMihEffect : BlockTechnique, IOhReset
    {
        private float readyAt;
        private float until;
        private bool applied;
        /// <summary>
        /// One entry per playerID; a later Awake for the same ID replaces it.
        /// </summary>
        private static readonly Dictionary<int, OhMihEffect> Owners = new Dictionary<int, OhMihEffect>();
        private float atkFactor = 1f, moveFactor = 1f;
        internal bool IsAccelerated =>
            applied && Cine.Now < until && data != null && !data.dead;
        internal static bool AnyAccelerated
        {
            get
            {
                foreach (KeyValuePair<int, OhMihEffect> kv in Owners)
                    if (kv.Value != null && kv.Value.IsAccelerated)
                        return true;
                return false;
            }
        }
        internal static void Accelerated(List<Player> into)
        {
            foreach (KeyValuePair<int, OhMihEffect> kv in Owners)
                if (kv.Value != null && kv.Value.IsAccelerated && kv.Value.player != null)
                    into.Add(kv.Value.player);
        }
        /// <summary>
        /// Returns 0 for players without this effect, 1 while accelerated, and the MhMover setting
        /// clamped to 0..1 otherwise.
        /// </summary>
        internal static float MoverFor(Player p)
        {
            OhMihEffect e;
            if (p == null || Owners.Count == 0 || !Owners.TryGetValue(p.playerID, out e) || e == null)
                return 0f;
            return e.IsAccelerated ? 1f : Mathf.Clamp01(OhCfg.MhMover.Value);
        }
        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
            if (player != null)
                Owners[player.playerID] = this;
        }
        protected override void OnDestroy()
        {
            Restore();
            base.OnDestroy();
            OhReset.All.Remove(this);
            OhMihEffect cur;
            // Removes the entry only if it still points at this instance, so a newer effect for
            // the same player keeps its registration.
            if (player != null && Owners.TryGetValue(player.playerID, out cur) && cur == this)
                Owners.Remove(player.playerID);
        }
        void OnDisable() => Restore();
        public void ResetPoint(bool battleStart)
        {
            // Stats always come back on a reset; the cooldown is cleared only at battle start.
            Restore();
            if (battleStart)
                readyAt = 0f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || Core.TimeStop.IsFrozen(player))
                return;
            float s = Mathf.Clamp(OhCfg.MhSeconds.Value, 0.5f, 4f);
            // The cooldown counts from the start of the boost: MhSeconds 3 with MhCooldown 0.2
            // allows the next boost after 3 + 0.5 = 3.5 seconds, as the cooldown has a 0.5 floor.
            readyAt = Cine.Now + s + Mathf.Max(0.5f, OhCfg.MhCooldown.Value);
            // Run here and sent to the others so every client applies the same scaling and
            // effects.
            OhMhBegin(player.playerID, s);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(OhMihEffect), "OhMhBegin", new object[] { player.playerID, s });
            if (OhShots.StandKind >= 0)
                StandGun.Window(player, OhShots.StandKind, s);
            OhLog.Once("mih", string.Format("Made in Heaven accelerated time ({0:0.0}s).", s));
        }

        [UnboundRPC]
        public static void OhMhBegin(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
                return;
            OhMihEffect m = p.GetComponent<OhMihEffect>();
            if (m != null)
                m.Begin(seconds);
            OhAura.Show(p, OhAura.Style.Heaven, seconds, OhColors.Sky);
            Sfx.Play("oh_heaven");
            if (!StandSpirit.Play(p, "accelerate", 0.9f))
            {
                StandSpirit s = StandSpirit.Of(p);
                if (s != null)
                    s.Flash(1.5f);
            }
            if (BodyVisibility.Visible(p))
            {
                Vector2 pos = p.transform.position;
                Fx.Ring(pos, 0.4f, 12f, OhColors.A(OhColors.Sky, 0.8f), 0.4f);
                Fx.Flash(pos, 4f, OhColors.A(Color.white, 0.6f), 0.2f);
            }
        }

        private void Begin(float seconds)
        {
            // A repeated call while applied only extends the end time; the factors from the first
            // application stay, so Restore divides out exactly what was multiplied.
            until = Cine.Now + seconds;
            if (applied || data == null)
                return;
            // Attack factor is clamped to 0.2..1 and move factor to 1..3; MhMove 5 becomes 3,
            // tripling movementSpeed until Restore.
            atkFactor = Mathf.Clamp(OhCfg.MhAttackSpeed.Value, 0.2f, 1f);
            moveFactor = Mathf.Clamp(OhCfg.MhMove.Value, 1f, 3f);
            Gun gun = Gun;
            if (gun != null)
                gun.attackSpeed *= atkFactor;
            if (data.stats != null)
                data.stats.movementSpeed *= moveFactor;
            applied = true;
        }
        private void Restore()
        {
            if (!applied)
                return;
            // Clearing applied first makes later Restore calls from OnDisable, OnDestroy or
            // ResetPoint do nothing.
            applied = false;
            Gun gun = Gun;
            if (gun != null && atkFactor > 0f)
                gun.attackSpeed /= atkFactor;
            if (data != null && data.stats != null && moveFactor > 0f)
                data.stats.movementSpeed /= moveFactor;
        }
        void Update()
        {
            if (!applied)
                return;
            // Ends the boost when time runs out or the player dies, with a closing ring only if
            // the body is visible.
            if (Cine.Now >= until || data == null || data.dead)
            {
                Restore();
                if (player != null && BodyVisibility.Visible(player))
                    Fx.Ring(player.transform.position, 6f, 0.4f, OhColors.A(OhColors.Sky, 0.6f), 0.25f);
            }
        }
    }
}
