/*
 * Lets a player double-tap block to sink into the ground for a limited time, steer with movement
 * input, and then surface at the nearest open spot with an upward shockwave that damages nearby
 * foes. The local instance reads input, drives movement through GfMove and, when time runs out,
 * picks the surfacing point and resolves hits. The dive and surface RPCs run on every client; they
 * set the shared swimming state, hide or show the body, and play splashes, animations and sounds.
 * A static list of instances lets ResetAll end every swim and, at battle start, clear cooldowns.
 */
namespace StandverseCards.Sections.GoldenWindFoes {
    using System.Collections.Generic;
    using UnityEngine;
    using UnboundLib;
    using Core;
    using Util;

    // ---- Oasis -----------------------------------------------------------------

    /// <summary>
    /// Double-tap block to submerge and swim through the ground; when the time runs out the user
    /// surfaces in open air with a shockwave that hits and launches nearby foes.
    /// </summary>
    public class GfOasis : Technique {
        internal static readonly List<GfOasis> All = new List<GfOasis>();
        /// <summary>
        /// Starts far in the past, so the first press always opens a new double-tap window.
        /// </summary>
        private float lastTap = -10f;
        private float readyAt;
        private float swimEnd;
        private float rippleAt;
        /// <summary>
        /// swimming is the local controller's state. shownSwim is the visual state that the dive
        /// RPC sets on every client.
        /// </summary>
        private bool swimming;
        private bool shownSwim;

        protected override void Awake() {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        private void OnDestroy() {
            All.Remove(this);
            GfLive.Remove();
            EndLocal();
        }

        private void OnDisable() {
            // Ends the swim without calling Surface, so no shockwave happens and no cooldown
            // starts.
            swimming = false;
            EndLocal();
        }

        internal static void ResetAll(bool battleStart) {
            foreach (var tech in All.ToArray()) {
                if (tech == null) { continue; }
                tech.swimming = false;
                tech.EndLocal();
                // Only at battle start is the cooldown cleared as well.
                if (battleStart) { tech.readyAt = 0f; }
            }
        }

        /// <summary>
        /// Undoes the dive's effects for this player on this client only; no RPC is sent.
        /// </summary>
        private void EndLocal() {
            if (player == null) { return; }
            GfStates.EndSwimming(player.playerID);
            GfHiddenBody.Show(player);
            GfMove.End(player, GfMove.KindSwim);
            shownSwim = false;
        }

        private void Update() {
            // Runs on every client. Once the shared swimming state has ended, the ripples stop and
            // the body is shown again.
            if (shownSwim) {
                if (player != null && !GfStates.IsSwimming(player)) {
                    shownSwim = false;
                    GfHiddenBody.Show(player);
                } else {
                    Ripple();
                }
            }

            // Everything below runs only for the local player's own instance.
            if (!IsLocal || player == null || data == null || data.input == null) { return; }

            if (swimming) {
                if (!Alive) { swimming = false; EndLocal(); return; }
                var dir = (Vector2) data.input.direction;
                // Caps diagonal input at length 1 but leaves smaller analog input unchanged.
                if (dir.sqrMagnitude > 1f) { dir.Normalize(); }
                // Base speed 9, scaled by movement speed (clamped to 0.3 to 3) and by the config
                // factor (clamped to 0.5 to 3). For example, movementSpeed 1.2 with factor 1 gives
                // 10.8.
                var spd = 9f * Mathf.Clamp(data.stats != null ? data.stats.movementSpeed : 1f, 0.3f, 3f)
                    * Mathf.Clamp(GfCfg.OaSpeed.Value, 0.5f, 3f);
                GfMove.SetSwim(player, dir, spd);
                if (Cutscene.Cine.Now >= swimEnd) { Surface(); }
                return;
            }

            if (!data.input.shieldWasPressed) { return; }
            var now = Cutscene.Cine.Now;
            // A first press, or one that comes too late, only records its time. A second press
            // within the window completes the double tap and resets lastTap, so a third press
            // cannot chain into another dive.
            if (now - lastTap > Mathf.Clamp(GfCfg.OaDoubleTap.Value, 0.1f, 0.6f)) { lastTap = now; return; }
            lastTap = -10f;

            // The double tap is used up even when the dive is then refused by cooldown, death,
            // time stop or stun.
            if (now < readyAt || !Alive || Core.TimeStop.IsFrozen(player) || data.isStunned) { return; }
            Dive();
        }

        private void Dive() {
            var seconds = Mathf.Clamp(GfCfg.OaSeconds.Value, 0.3f, 3f);
            swimming = true;
            swimEnd = Cutscene.Cine.Now + seconds;
            // GfMove is given 0.5 seconds beyond the swim time; Surface ends that movement
            // explicitly.
            GfMove.StartSwim(player, seconds + 0.5f);

            // Applies the dive here first, then on the other clients.
            GfOaDiveRpc(player.playerID, seconds);
            if (Util.Players.Networked) {
                NetworkingManager.RPC_Others(typeof(GfOasis), nameof(GfOaDiveRpc), player.playerID, seconds);
            }
            GfLog.Once("oa_dive", $"Oasis: first swim through the ground ({seconds:0.0}s).");
        }

        private void Surface() {
            swimming = false;
            GfMove.End(player, GfMove.KindSwim);
            // The cooldown, clamped to 1 to 7 seconds, starts when the player surfaces, not when
            // they dive.
            readyAt = Cutscene.Cine.Now + Mathf.Clamp(GfCfg.OaCooldown.Value, 1f, 7f);

            var at = OpenAir(transform.position, Util.Players.Radius(player));
            GfOaSurfaceRpc(player.playerID, at.x, at.y);
            if (Util.Players.Networked) {
                NetworkingManager.RPC_Others(typeof(GfOasis), nameof(GfOaSurfaceRpc), player.playerID, at.x, at.y);
            }

            // It rises, so it keeps going a little until it lands.
            if (GfNet.VelocityField != null && data.playerVel != null) {
                // The velocity is set through a reflected field; any exception is swallowed so
                // surfacing still continues.
                try { GfNet.VelocityField.SetValue(data.playerVel, new Vector2(0f, 9f)); } catch { }
            }

            var radius = Mathf.Clamp(GfCfg.OaSurfaceRadius.Value, 0.5f, 8f);
            var dmg = Mathf.Max(0f, GfCfg.OaSurfaceDamage.Value) * DamageScale(Gun);
            var hit = 0;
            foreach (var v in GfAim.Enemies(player)) {
                if (Vector2.Distance(v.transform.position, at) > radius + Util.Players.Radius(v)) { continue; }
                var dir = GfNet.DirTo(at, v.transform.position);
                // Knockback leans upward: the direction plus twice up, normalized. A foe straight
                // to the right gets (1, 2)/√5, about (0.45, 0.89). Only a successful hit launches
                // the foe and counts toward hit.
                if (GfNet.Hit(player, v, dmg, (dir + Vector2.up * 2f).normalized)) {
                    GfNet.Launch(v, new Vector2(dir.x * 4f, Mathf.Clamp(GfCfg.OaLaunch.Value, 0f, 40f)),
                        0.6f, true, false);
                    hit++;
                }
            }
            GfLog.Once("oa_surface", $"Oasis: first surfacing ({hit} foe(s) hit).");
        }

        /// <summary>
        /// Nearest spot where the figure's collider does not overlap the ground.
        /// </summary>
        private static Vector2 OpenAir(Vector2 from, float r) {
            // Clamps into the map first. The overlap test uses a radius 5% larger than the
            // collider and never below 0.4.
            var bounds = Core.MapBounds.Clamp(from, 2f);
            if (!OverlapsTerrain(bounds, Mathf.Max(0.4f, r * 1.05f))) { return bounds; }

            // Searches outward in 0.5 steps up to 9, testing above, left, right and below at each
            // distance. A nearer spot in any direction beats a farther one straight up.
            for (var up = 0.5f; up <= 9f; up += 0.5f) {
                var above = Core.MapBounds.Clamp(bounds + Vector2.up * up, 2f);
                if (!OverlapsTerrain(above, Mathf.Max(0.4f, r * 1.05f))) { return above; }

                var left = Core.MapBounds.Clamp(bounds + Vector2.left * up, 2f);
                var right = Core.MapBounds.Clamp(bounds + Vector2.right * up, 2f);
                if (!OverlapsTerrain(left, Mathf.Max(0.4f, r * 1.05f))) { return left; }
                if (!OverlapsTerrain(right, Mathf.Max(0.4f, r * 1.05f))) { return right; }

                var below = Core.MapBounds.Clamp(bounds + Vector2.down * up, 2f);
                if (!OverlapsTerrain(below, Mathf.Max(0.4f, r * 1.05f))) { return below; }
            }
            // Falls back to the clamped start when all 72 candidates overlap the ground.
            return bounds;
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfOaDiveRpc(int ownerID, float seconds) {
            var p = Util.Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) { return; }
            var tech = p.GetComponent<GfOasis>();

            GfStates.SetSwimming(ownerID, seconds + 0.6f);
            GfHiddenBody.Hide(p);
            if (tech != null) { tech.shownSwim = true; }

            Splash(p.transform.position, 1.0f);
            Core.StandSpirit.Play(p, "swim", seconds + 0.2f, GfKingCrimsonEffect.AimOf(p));
            Sfx.Play("gf_dive", 0.9f, Random.Range(0.95f, 1.05f));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfOaSurfaceRpc(int ownerID, float x, float y) {
            var p = Util.Players.ById(ownerID);
            if (p == null) { return; }
            var tech = p.GetComponent<GfOasis>();

            GfStates.EndSwimming(ownerID);
            if (tech != null) { tech.shownSwim = false; }

            if (p.data != null && !p.data.dead) { Core.Warp.MoveTo(p, new Vector2(x, y)); }
            GfHiddenBody.Show(p);

            var at = new Vector2(x, y);
            Splash(at, 1.6f);
            // The ring is sized from the same clamped radius that Surface uses for hits.
            Core.Fx.Ring(at, 0.6f, Mathf.Clamp(GfCfg.OaSurfaceRadius.Value, 0.5f, 8f) * 2f,
                GfColors.A(GfColors.Mud, 0.8f), 0.3f);
            Core.Fx.Shake(Vector2.up * 0.6f);

            Core.StandSpirit.Play(p, "surface", 0.55f, Vector2.up);
            Sfx.Play("gf_surface", 1.0f, Random.Range(0.95f, 1.05f));
        }

        /// <summary>
        /// A wet burst of mud and spray.
        /// </summary>
        private static void Splash(Vector2 at, float k) {
            Core.Fx.Flash(at, 2.4f * k, GfColors.A(GfColors.Mud, 0.45f), 0.18f);
            for (var i = 0; i < 10; i++) {
                var ang = Random.Range(20f, 160f) * Mathf.Deg2Rad;
                var vel = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * Random.Range(4f, 10f) * k;
                Core.Fx.Drift(GfSprites.MudDrop, at, vel, Random.Range(0.25f, 0.45f) * k,
                    Color.white, 0.45f, Random.Range(-200f, 200f), 18);
            }
        }

        /// <summary>
        /// Spawns at most one ring per 0.16 seconds, with a 50% chance of an extra rising drop each
        /// time.
        /// </summary>
        private void Ripple() {
            var now = Cutscene.Cine.Now;
            if (now < rippleAt || player == null) { return; }
            rippleAt = now + 0.16f;

            var at = (Vector2) player.transform.position;
            Core.Fx.Spawn(GfSprites.MudRing, at, Random.Range(0f, 360f), 0.6f, 2.2f,
                GfColors.A(Color.white, 0.7f), 0.5f, 12);
            if (Random.value < 0.5f) {
                Core.Fx.Drift(GfSprites.MudDrop, at + Random.insideUnitCircle * 0.5f,
                    Vector2.up * Random.Range(1.5f, 3f), 0.22f, Color.white, 0.35f, 90f, 13);
            }
        }
    }
}
