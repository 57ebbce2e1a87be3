/*
 * Card effect that makes clones of enemies its holder hits and carries clone spawn, position and
 * end messages over RPC. TrySpawn runs on the owner's machine behind a cooldown, picks a free spot
 * near the owner, spawns locally and then asks the other machines to do the same. Live counts
 * instances so the hit patch can exit early. Destroying the effect removes its owner's clones
 * without effects.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.SteelBallRun
{
    public class SbPwSelfEffect : Technique
    {
        internal static int Live;
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            Live++;
        }

        private void OnDestroy()
        {
            // The count never drops below zero.
            Live = Mathf.Max(0, Live - 1);
            if (player != null) SbPwClone.EndFor(player.playerID, false);
        }

        /// <summary>
        /// Clears the cooldown so the next hit can spawn at once.
        /// </summary>
        internal void Rearm() { readyAt = 0f; }

        internal void TrySpawn(Player target)
        {
            if (!IsLocal || !Alive || target == null || target.data == null || target.data.dead) return;
            if (Cine.Now < readyAt) return;
            if (TimeStop.IsFrozen(player)) return;
            // Skips a target that already has an unfinished clone.
            if (SbPwClone.Of(target.playerID) != null) return;

            Vector2 at = SpawnSpot(target);
            // The cooldown starts when the clone spawns, clamped to 1–30 s; lifetime is clamped to
            // 0.5–8 s and health to 1–1000.
            readyAt = Cine.Now + Mathf.Clamp(SbPwCfg.PsCooldown.Value, 1f, 30f);
            float seconds = Mathf.Clamp(SbPwCfg.PsSeconds.Value, 0.5f, 8f);
            float hp = Mathf.Clamp(SbPwCfg.PsHealth.Value, 1f, 1000f);
            SbPwSpawn(player.playerID, target.playerID, at.x, at.y, seconds, hp);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbPwSelfEffect), nameof(SbPwSpawn),
                    player.playerID, target.playerID, at.x, at.y, seconds, hp);
            SbLog.Once("pw_spawn", string.Format(
                "Another World's You: dragged a parallel {0} out of another world ({1:0.#}s, {2:0} HP).",
                target.playerID, seconds, hp));
        }

        /// <summary>
        /// Tries four offsets in order (beside toward the target, higher beside, overhead, the far
        /// side) and takes the first inside bounds, free of terrain and in clear line from the
        /// owner. Otherwise the clone spawns 0.4 above the owner. A side of 0 becomes 1.
        /// </summary>
        private Vector2 SpawnSpot(Player target)
        {
            Vector2 mine = transform.position;
            float side = Mathf.Sign(((Vector2)target.transform.position - mine).x);
            if (side == 0f) side = 1f;
            float r = SbPwBody.BaseScale * 0.53f;
            Vector2[] spots =
            {
                new Vector2(side * 1.9f, 0.25f), new Vector2(side * 1.9f, 1.3f),
                new Vector2(0f, 1.9f), new Vector2(-side * 1.9f, 0.25f),
            };
            foreach (Vector2 s in spots)
            {
                Vector2 at = mine + s;
                if (MapBounds.Contains(at, -1f) && !OverlapsTerrain(at, r) && SbAim.Clear(mine, at)) return at;
            }
            return mine + Vector2.up * 0.4f;
        }

        [UnboundRPC]
        public static void SbPwSpawn(int ownerID, int originalID, float x, float y, float seconds, float hp)
        {
            Player owner = Players.ById(ownerID);
            Player original = Players.ById(originalID);
            // A spawn for a dead or unknown owner is ignored on that machine.
            if (owner == null || original == null || owner.data == null || owner.data.dead) return;
            SbPwClone.Spawn(owner, original, new Vector2(x, y), seconds, hp);
            StandSpirit.Play(owner, "hop", 0.5f, new Vector2(x, y) - (Vector2)owner.transform.position, null);
            Sfx.Play("sb_hop", 0.85f, UnityEngine.Random.Range(0.86f, 0.94f), 0f);
        }

        [UnboundRPC]
        public static void SbPwPos(int ownerID, int originalID, float x, float y, float vx, float vy)
        {
            // Matching ownerID as well keeps a stray report from moving a clone made by a
            // different owner.
            SbPwClone clone = SbPwClone.Of(originalID);
            if (clone != null && clone.OwnerID == ownerID) clone.Remote(new Vector2(x, y), new Vector2(vx, vy));
        }

        [UnboundRPC]
        public static void SbPwEnd(int ownerID, int originalID, float x, float y, int reason)
        {
            SbPwClone clone = SbPwClone.Of(originalID);
            if (clone == null || clone.OwnerID != ownerID) return;
            clone.Finish(new Vector2(x, y), reason);
        }
    }
}
