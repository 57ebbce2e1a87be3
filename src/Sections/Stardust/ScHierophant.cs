/*
 * Hierophant Green gives its owner two techniques. Each shot from the hooked gun, bound in
 * `Started` and rechecked every 30 frames, fires an emerald splash: a fan of `ScOrb` shards along
 * the aim, with a spirit clip played on every machine. A block raises a ring barrier around where
 * the owner stands, drawn everywhere by `ScBarrierFx`. While it lasts, the owner's `Update` runs
 * `WatchThreads`, which fires a smaller volley at each foe touching or crossing the ring, limited
 * by a trip count and a gap between trips. Cooldowns, barrier times and per-foe distances live in
 * fields shared by these paths, and `RearmAll` resets them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.Stardust
{
    // ----- Hierophant Green: emerald splash volley and a ring barrier ------

    public class ScHierophant : BlockTechnique
    {
        /// <summary>
        /// `readyAt` gates the splash; `barrierReadyAt` gates the next block; `barrierUntil` is
        /// when the current ring stops watching.
        /// </summary>
        private float readyAt;
        private float barrierReadyAt;
        private float barrierUntil;
        /// <summary>
        /// `nextTrip` is the earliest time of another trip; `trips` counts trips for this barrier
        /// only.
        /// </summary>
        private float nextTrip;
        private int trips;
        private Vector2 center;
        private Gun boundGun;
        /// <summary>
        /// Each enemy's distance from the centre on the previous watched frame, keyed by
        /// `playerID`, so crossings between frames are caught.
        /// </summary>
        private readonly Dictionary<int, float> lastDist = new Dictionary<int, float>();

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        // Every live copy, so all cooldowns can be rearmed at once.
        internal static readonly List<ScHierophant> All = new List<ScHierophant>();
        internal static void RearmAll()
        {
            foreach (var h in All)
            {
                if (h == null) continue;
                h.readyAt = 0f;
                h.barrierReadyAt = 0f;
                // Zeroing `barrierUntil` also ends any barrier now up, as `Update` stops watching.
                h.barrierUntil = 0f;
                h.lastDist.Clear();
            }
        }

        // The barrier tracking, while it is raised by this copy.
        private void Update()
        {
            // Every 30 frames the gun is checked again in case it has changed; `BindGun` returns
            // early while it is the same.
            if (Time.frameCount % 30 == 0)
            {
                BindGun();
            }
            // A failure is logged as a warning, so it doesn't escape `Update` on every frame.
            try
            {
                if (IsLocal && Cine.Now < barrierUntil)
                {
                    WatchThreads();
                }
            }
            catch (Exception ex)
            {
                ScLog.Warn("hg_barrier", "Emerald barrier: " + ex.Message);
            }
        }

        private void BindGun()
        {
            var gun = Gun;
            // The early return keeps `OnShoot` from being subscribed twice to the same gun.
            if (gun == boundGun)
            {
                return;
            }
            UnbindGun();
            boundGun = gun;
            if (boundGun != null)
            {
                boundGun.ShootPojectileAction += OnShoot;
            }
        }

        // The pistol is hooked as soon as the technique starts.
        protected override void Started()
        {
            BindGun();
        }
        private void UnbindGun()
        {
            if (boundGun != null)
            {
                boundGun.ShootPojectileAction -= OnShoot;
            }
            boundGun = null;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unhooked so the gun's shot event no longer calls this destroyed component.
            UnbindGun();
            All.Remove(this);
            if (player != null)
            {
                ScBarrierFx.ClearOwner(player.playerID);
            }
        }

        // Emerald Splash: right after the owner's pistol fires, a fan of shards
        // flies the same way.
        private void OnShoot(GameObject bullet)
        {
            try
            {
                // The splash runs only on the owner's machine, when alive, off cooldown and not
                // frozen.
                if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player))
                {
                    return;
                }
                // An evolved stand does not splash.
                if (StandRules.Evolved(player, "Hierophant Green"))
                {
                    return;
                }
                // The cooldown is set before firing, so it holds even if the volley throws.
                readyAt = Cine.Now + Mathf.Clamp(ScCfg.HgCooldown.Value, 0.5f, 7f);
                var aim = AimOwner();
                var mouth = ScAim.SpiritOrigin(player, true);
                int shards = Mathf.Clamp(ScCfg.HgShards.Value, 1, 20);
                float spread = Mathf.Clamp(ScCfg.HgSpread.Value, 0f, 120f);
                Splash(mouth, aim, shards, spread, null);
                // The clip plays locally and then on every other client.
                ScSplashClipRpc(player.playerID, aim.x, aim.y);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(ScHierophant), nameof(ScSplashClipRpc),
                        player.playerID, aim.x, aim.y);
                }
                ScLog.Once("hg_splash", "Emerald Splash fired for the first time.");
            }
            catch (Exception ex)
            {
                // The full exception is logged here, not just its message.
                ScLog.Warn("hg", "Emerald Splash: " + ex);
            }
        }

        private void Splash(Vector2 origin, Vector2 aim, int shards, float spread, Player target)
        {
            // Damage scales with the owner; a trip passes the foe it aims at.
            float damage = Mathf.Max(0f, ScCfg.HgDamage.Value) * ScNet.Scale(player);
            ScOrb.Volley(player, ScOrbKind.Emerald, origin, aim, shards, spread, ScCfg.HgSpeed.Value,
                damage, target, 0);
        }

        [UnboundRPC]
        public static void ScSplashClipRpc(int playerID, float ax, float ay)
        {
            var player = Players.ById(playerID);
            if (player != null)
            {
                StandSpirit.Play(player, "splash", 0.42f, new Vector2(ax, ay), null);
            }
        }

        // Emerald Barrier: a ring around where the owner stands; a foe touching
        // or crossing it trips a volley of shards.
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive)
            {
                return;
            }
            // An evolved stand raises no barrier.
            if (StandRules.Evolved(player, "Hierophant Green"))
            {
                return;
            }
            if (TimeStop.IsFrozen(player) || Cine.Now < barrierReadyAt)
            {
                return;
            }
            // The cooldown runs alongside the barrier: with cooldown 3 and duration 5, a block
            // after 3 s raises a new ring and resets the old one.
            barrierReadyAt = Cine.Now + Mathf.Clamp(ScCfg.HgBarrierCooldown.Value, 0.5f, 7f);
            float duration = Mathf.Clamp(ScCfg.HgBarrierSeconds.Value, 0.5f, 6f);
            float radius = Mathf.Clamp(ScCfg.HgBarrierRadius.Value, 2f, 14f);
            // The centre is fixed when raised; the ring doesn't follow the owner.
            center = transform.position;
            barrierUntil = Cine.Now + duration;
            trips = 0;
            nextTrip = 0f;
            lastDist.Clear();
            // Each machine's `ScBarrierFx` receives the same random seed.
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            ScBarrierFx.ScBarrierRpc(player.playerID, center.x, center.y, radius, duration, seed);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ScBarrierFx), nameof(ScBarrierFx.ScBarrierRpc),
                    player.playerID, center.x, center.y, radius, duration, seed);
            }
            ScLog.Once("hg_barrier", $"Hierophant Green laid its emerald barrier for the first time (radius {radius:0.#}, {duration:0.#}s).");
        }

        private void WatchThreads()
        {
            if (TimeStop.IsFrozen(player))
            {
                return;
            }
            // Read again each frame, so a config change during a barrier moves the detection ring
            // but not the radius already sent to the visuals.
            float radius = Mathf.Clamp(ScCfg.HgBarrierRadius.Value, 2f, 14f);
            int maxTrips = Mathf.Clamp(ScCfg.HgTripsPerBarrier.Value, 1, 10);
            var players = PlayerManager.instance;
            if (players == null || players.players == null)
            {
                return;
            }
            foreach (var p in players.players)
            {
                if (!ScNet.IsEnemy(player, p))
                {
                    continue;
                }
                var pos = (Vector2)p.transform.position;
                float dist = Vector2.Distance(pos, center);
                float prev;
                bool had = lastDist.TryGetValue(p.playerID, out prev);
                // Saved before the trip gates, so a foe skipped by the cooldown still has a fresh
                // reading.
                lastDist[p.playerID] = dist;
                float band = Players.Radius(p) + 0.15f;
                // With radius 6 and a player radius of 0.5, the band is 0.65, so distances 5.35 to
                // 6.65 count as touching.
                bool onLine = Mathf.Abs(dist - radius) <= band;
                // This catches a foe that jumped over the band between frames; it needs a prior
                // reading, so it never fires on a foe's first watched frame.
                bool crossed = had && (prev > radius) != (dist > radius);
                if (!(onLine || crossed))
                {
                    continue;
                }
                // Gap and count are shared by all foes, so two foes can't trip in the same window.
                if (trips >= maxTrips || Cine.Now < nextTrip)
                {
                    continue;
                }
                // A trip: shards fire at the foe from the barrier, from just
                // inside it unless a wall is in the way.
                trips++;
                nextTrip = Cine.Now + Mathf.Clamp(ScCfg.HgTripEvery.Value, 0.1f, 3f);
                // Unit vector from the centre toward the foe; straight up if the foe is at the
                // centre.
                var outward = dist > 0.01f ? (pos - center) / dist : Vector2.up;
                var from = center + outward * radius;
                var inward = center - from;
                // Shards start 0.9 inside the ring, or on the ring itself when terrain lies in
                // that 0.9 span.
                var pierce = from + inward.normalized * 0.9f;
                if (Technique.CastTerrainHit(from, (center - from).normalized, 0.9f, out _, out _))
                {
                    pierce = from;
                }
                var toward = pos - pierce;
                var aim = toward.sqrMagnitude > 0.01f ? toward.normalized : outward;
                // Trip volleys use a fixed 18 spread and pass the foe as the target.
                Splash(pierce, aim, Mathf.Clamp(ScCfg.HgTripShards.Value, 1, 12), 18f, p);
                // The trip visual marks the point on the ring, not the inner firing point.
                ScBarrierFx.ScBarrierTripRpc(player.playerID, from.x, from.y);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(ScBarrierFx), nameof(ScBarrierFx.ScBarrierTripRpc),
                        player.playerID, from.x, from.y);
                }
                ScLog.Once("hg_trip", "A foe tripped Hierophant Green's barrier for the first time.");
            }
        }
    }
}
