using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Your bullets that strike terrain sprout life. Blocking makes a life frog that sends
    // a shot's damage back at its shooter.
    public class GwGoldExperience : GwBlockTechnique
    {
        // Ids of this player's standing sprouts, oldest first.
        private readonly List<int> ownSprouts = new List<int>();

        // Sprout ids are never reused; each is paired with its owner's player id.
        private static int nextId = 1;

        /// <summary>
        /// Earliest time the next sprout may grow; this limits how often sprouts appear.
        /// </summary>
        private float nextSprout;

        // Life frog: while up, a shot reaching you can send its damage back at the shooter.
        internal float frogUntil;

        private bool Frozen { get { return TimeStop.IsFrozen(player); } }

        internal bool FrogUp { get { return Cine.Now < frogUntil; } }

        // Terrain strike on any client: only the bullet owner's client sprouts.
        internal static void OnTerrainHit(Player owner, Vector2 point, Vector2 normal)
        {
            GwGoldExperience ge = owner != null ? owner.GetComponent<GwGoldExperience>() : null;
            // The bullet owner's client alone creates sprouts and broadcasts them. Without this
            // check every client would spawn its own copy.
            if (ge == null || !Players.IsLocal(owner.data)) return;
            ge.TrySprout(point, normal);
        }

        protected override void OnBlock()
        {
            if (!CanAct || !Ready) return;
            // The duration is clamped to 0.2–4 seconds here, and clamped again to 0.1–4 on each
            // receiving client.
            float dur = Mathf.Clamp(GwCfg.GeFrogSeconds.Value, 0.2f, 4f);
            Vector2 aim = AimOwner();
            // Applied locally first, then on the other clients.
            GwFrogRpc(player.playerID, dur, aim.x, aim.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwGoldExperience), nameof(GwFrogRpc), player.playerID, dur, aim.x, aim.y);
            StartCooldown(GwCfg.GeFrogCooldown.Value);
            GwLog.Once("ge_frog", string.Format("Gold Experience made a life frog (player {0}, {1:0.#}s).", player.playerID, dur));
        }

        [UnboundRPC]
        public static void GwFrogRpc(int ownerID, float seconds, float ax, float ay)
        {
            Player owner = Players.ById(ownerID);
            GwGoldExperience ge = owner != null ? owner.GetComponent<GwGoldExperience>() : null;
            if (ge == null || owner.data == null || owner.data.dead) return;
            try
            {
                // A repeat frog replaces the end time rather than adding to it.
                ge.frogUntil = Cine.Now + Mathf.Clamp(seconds, 0.1f, 4f);
                GwGuard.Note(ge.frogUntil);
                GwFrogFx.Show(owner, seconds);
                StandSpirit.Play(owner, "life", 0.6f, new Vector2(ax, ay), null);
                Sfx.Play("gw_sprout", 0.6f, 0.8f, 0f);
            }
            catch (Exception e) { GwLog.Warn("Life frog", e); }
        }

        // A shot reached the frog's bearer: the frog is spent, and the deciding client
        // sends the damage back at the shooter.
        internal void SpendFrog(Player shooter, float damage, Vector2 at, bool decide)
        {
            // The frog is spent on every client, but only the deciding client deals the reflected
            // damage.
            frogUntil = 0f;
            try
            {
                GwFrogFx.Spend(player, shooter, at);
                if (!decide || shooter == null) return;
                // The shot's damage, scaled by the reflect factor and capped.
                float back = Mathf.Min(Mathf.Max(0f, damage) * Mathf.Clamp(GwCfg.GeFrogReflect.Value, 0f, 2f),
                    Mathf.Max(0f, GwCfg.GeFrogCap.Value));
                // Direction from the hit point toward the shooter. It goes through TrueDamage, so
                // the shooter's block does not stop it.
                Vector2 dir = (Vector2)shooter.transform.position - at;
                if (back > 0f) GwNet.TrueDamage(player, shooter, dir, back);
                GwLog.Once("ge_frog_hit", string.Format("Life frog sent {0:0} damage back to player {1}.", back, shooter.playerID));
            }
            catch (Exception e) { GwLog.Warn("Life frog reflect", e); }
        }

        private void TrySprout(Vector2 point, Vector2 normal)
        {
            if (!Alive || Frozen || Cine.Now < nextSprout) return;
            // The gap between sprouts is never below 0.05 seconds.
            nextSprout = Cine.Now + Mathf.Max(0.05f, GwCfg.GeGap.Value);

            int me = player.playerID;
            // Forget sprouts already gone, then remove the oldest down to the cap.
            ownSprouts.RemoveAll(i => !GwSprout.Exists(me, i));
            // With a cap of 3 and three standing sprouts, the oldest is sent away before the new
            // one is added.
            int cap = Mathf.Clamp(GwCfg.GeMax.Value, 1, 8);
            while (ownSprouts.Count >= cap)
            {
                int old = ownSprouts[0];
                ownSprouts.RemoveAt(0);
                SendGone(me, old);
            }

            // A near-zero normal falls back to straight up.
            Vector2 n = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
            // The sprout is lifted 0.1 off the surface along the normal.
            Vector2 at = point + n * 0.1f;
            // The counter is per client, but only the owner's client issues ids for its sprouts,
            // so each owner id plus sprout id pair stays unique.
            int id = nextId++;
            ownSprouts.Add(id);
            GwSproutSpawn(me, id, at.x, at.y, n.x, n.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwGoldExperience), nameof(GwSproutSpawn), me, id, at.x, at.y, n.x, n.y);

            GwLog.Once("ge_sprout", string.Format("Gold Experience sprouted life where a bullet struck terrain (player {0}).", me));
        }

        internal static void SendGone(int ownerID, int id)
        {
            GwSproutGone(ownerID, id);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwGoldExperience), nameof(GwSproutGone), ownerID, id);
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Sprouts are dropped from the list here, not sent away.
            ownSprouts.Clear();
            nextSprout = 0f;
            frogUntil = 0f;
        }

        [UnboundRPC]
        public static void GwSproutSpawn(int ownerID, int id, float x, float y, float nx, float ny)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            GwSprout.Spawn(owner, id, new Vector2(x, y), new Vector2(nx, ny));
        }

        [UnboundRPC]
        public static void GwSproutLash(int ownerID, int id, int targetID, int lashNo, bool landed)
        {
            GwSprout.LashFx(ownerID, id, Players.ById(targetID), lashNo, landed);
        }

        [UnboundRPC]
        public static void GwSproutGone(int ownerID, int id)
        {
            GwSprout.Remove(ownerID, id);
        }
    }
}
