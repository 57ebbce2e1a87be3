/*
 * Keeps, for the local living owner, a timed path of positions and a list of recorded shots, both
 * trimmed to the last Keep seconds. On block, OnBlock cuts the configured window from that
 * history, resamples the path by interpolation, and encodes the path and the shots as text. It
 * then derives damage and bolt speed, gravity and lift from the config and the gun, runs
 * GwReplayRpc locally and on the other clients to spawn a GwReplayGhost with a fresh id, and
 * starts the cooldown. While that ghost runs, TrySwap and GwSwapRpc move the owner to the ghost's
 * spot and stop the ghost. ResetForPoint clears the history between points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Moody Blues - a short replay of the owner's own recent past, triggered by BLOCK. On block, the last few seconds
    // (configurable window) replay as a ghost following the recorded path, firing every recorded shot again as a bolt.
    // While the ghost runs, a block press swaps the owner to the ghost's position. The path is sampled at 20Hz locally,
    // shots are recorded as they are fired, and the replay is sent to the other players by RPC.
    public class GwMoodyBlues : GwBlockTechnique
    {
        /// <summary>
        /// T is the Cine.Now time of firing, From the muzzle position and Dir a unit aim vector.
        /// </summary>
        struct Shot { public float T; public Vector2 From, Dir; }

        const float SampleEvery = 0.05f;     // one 20Hz ring sample for position
        /// <summary>
        /// Spacing of the resampled points sent in the replay; it is coarser than SampleEvery, so
        /// the string carries half as many points.
        /// </summary>
        const float PathStep = 0.1f;
        /// <summary>
        /// Kept history is longer than the largest window OnBlock allows (4s), so any window is
        /// covered.
        /// </summary>
        const float Keep = 4.5f;
        /// <summary>
        /// Static counter shared by every instance on this client; the id lets GwReplayGhost.Stop
        /// and EndBolt tell replays apart.
        /// </summary>
        static int nextReplay = 1;

        /// <summary>
        /// z holds the sample time, so PathAt can interpolate by time.
        /// </summary>
        readonly List<Vector3> path = new List<Vector3>();    // (x, y, t)
        readonly List<Shot> shots = new List<Shot>();
        /// <summary>
        /// swapFrom is the earliest time a block press may swap.
        /// </summary>
        float nextSample, swapFrom;

        // Hook: a real shot of the owner's. Position is the muzzle, else the owner's own position.
        internal static void Record(Player p, Gun gun)
        {
            GwMoodyBlues mb = p.GetComponent<GwMoodyBlues>();
            if (mb == null || gun == null || p.data == null) return;
            Vector2 pos = gun.shootPosition != null ? (Vector2)gun.shootPosition.position : (Vector2)p.transform.position;
            // The input's aim is tried first, then the data aim direction; a shot with neither
            // above a squared length of 0.01 is not recorded.
            Vector2 dir = p.data.input != null ? (Vector2)p.data.input.aimDirection : Vector2.zero;
            if (dir.sqrMagnitude < 0.01f) dir = p.data.aimDirection;
            if (dir.sqrMagnitude < 0.01f) return;
            mb.shots.Add(new Shot { T = Cine.Now, From = pos, Dir = dir.normalized });
            if (mb.shots.Count > 64) mb.shots.RemoveAt(0);   // bounded; the window trim below keeps only what's played back
        }

        void Update()
        {
            // Only the owner's own client records history and starts replays or swaps; other
            // clients act only through the RPCs.
            if (!IsLocal || !Alive) return;
            // The swap check comes before the sampling throttle so it runs every frame, not only
            // at 20Hz.
            if (GwCfg.MbSwap.Value && data.input != null && data.input.shieldWasPressed && Cine.Now >= swapFrom
                && CanAct && !StandRules.Evolved(player, "Moody Blues")) TrySwap();

            // After ResetForPoint sets nextSample to 0, the next frame samples at once.
            if (Cine.Now < nextSample) return;
            nextSample = Cine.Now + SampleEvery;
            float t = Cine.Now;
            // Both lists are in time order, so dropping from the front until the oldest is within
            // Keep trims them.
            path.Add(new Vector3(player.transform.position.x, player.transform.position.y, t));
            while (path.Count > 0 && path[0].z < t - Keep) path.RemoveAt(0);
            while (shots.Count > 0 && shots[0].T < t - Keep) shots.RemoveAt(0);
        }

        protected override void OnBlock()
        {
            if (!CanAct || StandRules.Evolved(player, "Moody Blues")) return;
            if (GwReplayGhost.Running(player.playerID) != null) return;   // one replay at a time
            if (!Ready) return;

            // The clamp keeps the window within Keep.
            float window = Mathf.Clamp(GwCfg.MbWindow.Value, 0.5f, 4f);
            float now = Cine.Now, from = now - window;
            List<Shot> window_shots = shots.FindAll(s => s.T >= from && s.T <= now);
            int max = Mathf.Clamp(GwCfg.MbMaxBolts.Value, 1, 30);
            // Keeps the newest shots: 40 in the window with a max of 30 drops the oldest 10.
            if (window_shots.Count > max) window_shots.RemoveRange(0, window_shots.Count - max);

            // With fewer than two samples there is nothing to interpolate, so only a ring plays
            // and no cooldown starts.
            if (path.Count < 2) { Fx.Ring(StandSpirit.PositionOf(player), 0.3f, 1.2f, GwColors.A(GwColors.Replay, 0.6f), 0.25f); return; }

            StringBuilder pb = new StringBuilder();
            // A 2s window yields about 21 points; the 0.001 margin lets the point at now still
            // count despite float rounding.
            for (float t = from; t <= now + 0.001f; t += PathStep)
            {
                Vector2 p = PathAt(t);
                if (pb.Length > 0) pb.Append(';');
                pb.Append(F(p.x)).Append(',').Append(F(p.y));
            }
            string pathStr = pb.ToString();
            // Reuses the builder for the shot string.
            pb.Length = 0;
            foreach (Shot s in window_shots)
            {
                if (pb.Length > 0) pb.Append(';');
                // Each shot is five numbers, with its time relative to the window start so
                // receivers can place it on the replay's own timeline.
                pb.Append(F(s.T - from)).Append(',').Append(F(s.From.x)).Append(',').Append(F(s.From.y))
                  .Append(',').Append(F(s.Dir.x)).Append(',').Append(F(s.Dir.y));
            }
            string shotStr = pb.ToString();

            float speed = Mathf.Clamp(GwCfg.MbSpeedUp.Value, 0.5f, 4f);
            // Example: MbDamage 1 with a damage scale of 2 gives 110.
            float dmg = Mathf.Max(0f, GwCfg.MbDamage.Value) * 55f * Mathf.Clamp(Technique.DamageScale(Gun), 0.5f, 3f);
            float gunBulletSpeed = Mathf.Clamp(Gun != null ? Gun.projectileSpeed : 1f, 0.5f, 2f);
            float bSpeed = Mathf.Clamp(GwCfg.MbBoltSpeed.Value, 10f, 120f) * gunBulletSpeed;
            // gunBulletSpeed cancels out, so t01 is the config bolt speed over 50; a config speed
            // of 50 gives t01 1, gravity 100 × gScale and lift 5 × gScale, and 100 gives gravity
            // 400 × gScale before the 400 cap.
            float t01 = bSpeed / (50f * gunBulletSpeed);
            float gScale = Mathf.Clamp(Gun != null ? Gun.gravity : 1f, 0f, 4f);
            float gravity = Mathf.Clamp(100f * gScale * t01 * t01, 0f, 400f);
            float lift = 5f * gScale * t01;
            int id = nextReplay++;
            // The sender spawns the replay directly and the others get the same arguments, so
            // every client uses the same id.
            GwReplayRpc(player.playerID, id, pathStr, shotStr, PathStep, speed, dmg, bSpeed, gravity, lift);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwMoodyBlues), nameof(GwReplayRpc),
                player.playerID, id, pathStr, shotStr, PathStep, speed, dmg, bSpeed, gravity, lift);
            StartCooldown(GwCfg.MbCooldown.Value);
            // The 0.15s delay keeps the same press that started the replay from also triggering a
            // swap.
            swapFrom = Cine.Now + 0.15f;
            GwLog.Once("mb_replay", $"Moody Blues replayed {window_shots.Count} shots from the last {window:0.#}s (player {player.playerID}).");
        }

        // Swaps the owner onto the running replay ghost, if that spot is free of terrain and inside the map.
        bool TrySwap()
        {
            GwReplayGhost g = GwReplayGhost.Running(player.playerID);
            if (g == null) return false;
            Vector2 target = g.transform.position;
            // The check uses 0.9 of the player radius; a spot in terrain or outside the map
            // refuses the swap.
            if (Technique.OverlapsTerrain(target, Players.Radius(player) * 0.9f) || !MapBounds.Contains(target, -1f)) return false;
            Vector2 was = (Vector2)player.transform.position, at = target;
            // Both ends are sent so every client draws the lash between the same points.
            GwSwapRpc(player.playerID, g.Id, was.x, was.y, at.x, at.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GwMoodyBlues), nameof(GwSwapRpc), player.playerID, g.Id, was.x, was.y, at.x, at.y);
            GwLog.Once("mb_swap", $"Moody Blues: player {player.playerID} swapped places with the replay.");
            return true;
        }

        [UnboundRPC]
        public static void GwSwapRpc(int ownerID, int id, float fx, float fy, float x, float y)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            try
            {
                Vector2 was = new Vector2(fx, fy), at = new Vector2(x, y);
                // The move comes first, then only the ghost with this id is stopped.
                Warp.MoveTo(p, at);
                GwReplayGhost.Stop(ownerID, id);
                GwFx.Lash(was, at, GwColors.Replay, GwColors.Digital, 0.08f, 0.25f);
                Fx.Flash(was, 1.8f, GwColors.A(GwColors.Replay, 0.7f), 0.2f);
                Fx.Ring(at, 2.4f, 0.3f, GwColors.A(GwColors.Digital, 0.85f), 0.28f);
                StandSpirit.Play(p, "replay", 0.5f, default, null);
                Sfx.Play("gw_rewind", 0.8f, 1.25f, 0f);
            }
            catch (Exception e) { GwLog.Warn("Replay swap", e); }
        }

        Vector2 PathAt(float t)
        {
            // With no samples, the current position stands in.
            if (path.Count == 0) return player.transform.position;
            if (t <= path[0].z) return path[0];
            for (int i = 1; i < path.Count; i++)
            {
                // Finds the first sample at or after t and lerps from the one before: samples
                // (0,0) at 1.0 and (1,0) at 1.05 give (0.4,0) for t = 1.02.
                if (path[i].z < t) continue;
                Vector3 a = path[i - 1], b = path[i];
                // Samples less than 0.0001s apart take the later point.
                float f = b.z - a.z > 0.0001f ? (t - a.z) / (b.z - a.z) : 1f;
                return Vector2.Lerp(a, b, f);
            }
            // A t after the last sample returns the last position.
            return path[path.Count - 1];
        }

        /// <summary>
        /// The invariant culture always writes '.' as the decimal mark, so ',' and ';' stay
        /// unambiguous separators; values keep up to three decimals.
        /// </summary>
        static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Clearing the history keeps a new point from replaying positions or shots from the
            // previous one.
            path.Clear();
            shots.Clear();
            nextSample = 0f;
        }

        [UnboundRPC]
        public static void GwReplayRpc(int ownerID, int id, string pathStr, string shotStr, float step, float speed,
            float damage, float boltSpeed, float boltGravity, float boltLift)
        {
            Player owner = Players.ById(ownerID);
            // Unknown or dead owners are ignored, and spawn errors are logged instead of thrown.
            if (owner == null || owner.data == null || owner.data.dead) return;
            try { GwReplayGhost.Spawn(owner, id, pathStr, shotStr, step, speed, damage, boltSpeed, boltGravity, boltLift); }
            catch (Exception e) { GwLog.Warn("Replay", e); }
        }

        [UnboundRPC]
        public static void GwReplayBoltEnd(int ownerID, int id, int bolt, float x, float y, bool landed)
        {
            // Passes a bolt's end position and whether it landed to the ghost that matches owner
            // and id.
            GwReplayGhost.EndBolt(ownerID, id, bolt, new Vector2(x, y), landed);
        }
    }
}
