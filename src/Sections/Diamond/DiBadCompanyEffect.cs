/*
 * Counts the local owner's trigger pulls and fires a fan of rifle missiles from the spirit every
 * configured number of pulls. Blocking, on its own cooldown, erases enemy bullets in a lane ahead
 * and fires a wider, quicker volley. The shoot handler is kept on whatever gun the player
 * currently holds by rechecking every 30 frames. Missiles spawn only on the owner's client, while
 * DiBcFire plays the matching visuals locally and through an RPC on every other client.
 */
using System;
using System.Collections;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    // Bad Company: every few trigger pulls, the spirit fires a supporting volley.
    // Block fires a "first wall of steel": a wide volley that erases enemy
    // bullets in a lane ahead and rakes nearby enemies.
    public class DiBadCompanyEffect : BlockTechnique
    {
        private Gun boundGun;
        private int pulls;
        private float wallReady;

        /// <summary>
        /// Zeroes the pull count and wall cooldown on every instance in the scene, so the next
        /// volley again needs a full set of pulls and the wall is usable at once.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var d in UnityEngine.Object.FindObjectsOfType<DiBadCompanyEffect>())
            { d.pulls = 0; d.wallReady = 0f; }
        }

        protected override void Started() { Bind(); }

        private void Update()
        {
            // Bind returns at once when the gun is unchanged, so this check every 30th frame only
            // moves the handler after a gun swap.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            var g = Gun;
            // Unbinding before rebinding keeps OnShoot from staying subscribed to the old gun,
            // which would otherwise count its pulls twice.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaches from the gun so it stops invoking a handler on a destroyed component.
            Unbind();
        }

        // ---------------- supporting fire ----------------

        private float lastPull = -10f;

        private void OnShoot(GameObject bullet)
        {
            try
            {
                if (!IsLocal || !Alive) return;
                // projectiles spawned together count as one pull.
                if (Cine.Now - lastPull < 0.06f) return;
                // With the 0.06 s window, a shotgun's pellets fired in the same instant add one
                // pull, not one per pellet.
                lastPull = Cine.Now;

                if (StandRules.Evolved(player, "Bad Company")) return;
                if (!DiAim.CanAct(player)) return;
                pulls++;
                // With BcEvery 3, pulls 3, 6, 9 fire. The Max(1, …) keeps the modulo off zero, and
                // any setting of 1 or less fires on every pull.
                if (pulls % Mathf.Max(1, DiCfg.BcEvery.Value) != 0) return;

                StartCoroutine(Volley(AimOwner(), wall: false));
            }
            catch (Exception ex) { DiLog.Warn("bc_shoot", "Bad Company shot: " + ex.Message); }
        }

        // ---------------- first wall of steel ----------------

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < wallReady) return;
            if (StandRules.Evolved(player, "Bad Company")) return;
            if (TimeStop.IsFrozen(player)) return;
            // The cooldown is floored at 0.5 s and set before any effect, so a repeat block inside
            // that window returns at the first check.
            wallReady = Cine.Now + Mathf.Max(0.5f, DiCfg.BcWallCooldown.Value);

            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;
            // The lane starts at the player's own position, not the spirit's; with aim (1,0) at
            // (0,0) and reach 8, the lane ends at (8,0).
            Vector2 end = origin + aim * Mathf.Clamp(DiCfg.BcWallReach.Value, 1f, 20f);
            DiNet.EraseBullets(player, origin, end,
                Mathf.Clamp(DiCfg.BcWallWidth.Value, 0.3f, 5f), DiColors.Olive);

            StartCoroutine(Volley(aim, wall: true));
            DiLog.Once("bc_wall", "Bad Company: first wall of steel.");
        }

        // ---------------- the volley ----------------

        private IEnumerator Volley(Vector2 aim, bool wall)
        {
            int n = Mathf.Clamp(DiCfg.BcShots.Value, 1, 12);
            // The wall widens the fan by 1.6, so a 20° spread becomes 32°.
            float spread = Mathf.Clamp(DiCfg.BcSpread.Value, 0f, 60f) * (wall ? 1.6f : 1f);
            Vector2 from = StandSpirit.PositionOf(player);
            // The local call plays this client's visuals, and RPC_Others plays them everywhere
            // else, so each client runs DiBcFire once.
            DiBcFire(player.playerID, from.x, from.y, aim.x, aim.y, wall);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiBadCompanyEffect), nameof(DiBcFire),
                    player.playerID, from.x, from.y, aim.x, aim.y, wall);
            float baseAng = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            for (int i = 0; i < n; i++)
            {
                // Ends the volley early if the owner dies partway through.
                if (!Alive) yield break;
                // t runs from -0.5 to 0.5; with n = 5 it is -0.5, -0.25, 0, 0.25, 0.5, which at a
                // 20° spread gives offsets of -10° to +10°, each with ±2° jitter. A single shot
                // gets t = 0, straight down the aim.
                float t = n <= 1 ? 0f : ((float)i / (n - 1) - 0.5f);
                float ang = (baseAng + t * spread + UnityEngine.Random.Range(-2f, 2f)) * Mathf.Deg2Rad;
                // Each shot is also shifted sideways along the aim's perpendicular by up to ±0.3
                // units, so the barrels fan out across the line.
                Vector2 origin = StandSpirit.PositionOf(player) + new Vector2(-aim.y, aim.x) * t * 0.6f;
                DiMissile.Spawn(player, DiMissileKind.Rifle, null, DiAim.SafeOrigin(player, origin),
                                new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)));
                yield return new WaitForSeconds(wall ? 0.02f : 0.035f);
            }
            DiLog.Once("bc", "Bad Company: first volley (" + n + " rounds).");
        }

        // ---------------- visuals ----------------

        [UnboundRPC]
        public static void DiBcFire(int playerID, float ox, float oy, float dx, float dy, bool wall)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            var origin = new Vector2(ox, oy);
            var d = new Vector2(dx, dy).normalized;
            StandSpirit.Play(p, "volley", wall ? 0.55f : 0.4f, d);
            // The spirit animation still plays for a hidden body, but the flash, sparks, beams and
            // sound are skipped.
            if (!BodyVisibility.Visible(p)) return;
            Fx.Flash(origin + d * 0.5f, 1.2f, new Color(1f, 0.9f, 0.5f, 0.85f), 0.08f);
            if (wall)
            {
                Vector2 o = p.transform.position;
                var nrm = new Vector2(-d.y, d.x);
                // Reach and width use the same clamps as OnBlock, so the sparks and edge beams
                // trace the erased lane.
                float reach = Mathf.Clamp(DiCfg.BcWallReach.Value, 1f, 20f);
                float width = Mathf.Clamp(DiCfg.BcWallWidth.Value, 0.3f, 5f);
                // The 7 sparks sit at 25% to 91% of the reach, scattered across the lane's full
                // width.
                for (int i = 0; i < 7; i++)
                    Fx.Spark(o + d * (reach * (0.25f + 0.11f * i)) + nrm * UnityEngine.Random.Range(-width, width),
                             d * 14f, 0.1f, new Color(1f, 0.88f, 0.45f, 0.9f), 0.15f, 17);
                // The two beams mark the lane's edges, offset by ±width along the normal.
                Fx.Beam(o + nrm * width, o + nrm * width + d * reach, 0.05f,
                        DiColors.A(DiColors.Olive, 0.6f), 0.2f);
                Fx.Beam(o - nrm * width, o - nrm * width + d * reach, 0.05f,
                        DiColors.A(DiColors.Olive, 0.6f), 0.2f);
            }
            Sfx.Play("di_volley", wall ? 0.9f : 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
        }
    }
}
