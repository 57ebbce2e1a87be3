using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Sections.OverHeaven;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Tusk Act 3: blocking enters a timed spin-void form. Inside the void the owner boards and rides a
    /// live Act 2 hole (or the hole opened by their first shot), their shots are swallowed, and blocking
    /// again or running out of time bursts them out with a nail volley and a knock-up on nearby foes.
    /// </summary>
    public class SbTuskAct3Effect : BlockTechnique
    {
        /// <summary>
        /// Count of live Act 3 components; the movement and shot patches return at once while it is
        /// zero, so players without the card pay nothing per frame.
        /// </summary>
        internal static int Live;
        private const float BoardRange = 2f;
        private const float EnterReach = 30f;
        private const float BoardGrace = 0.5f;
        private const float DiveReach = 10f;
        private const float DiveCos = 0.64f;
        private const float DiveSpeedMul = 1.7f;
        private const float DiveSpeedMin = 18f;
        private const float DiveOutrun = 1.6f;
        private const float RideFollow = 45f;
        private const float RideCatch = 70f;
        private const float CatchGap = 2.5f;
        private const float VolleyReach = 200f;
        /// <summary>
        /// Registry for ResetAll; Awake adds and OnDestroy removes, so it holds only components
        /// that have not been destroyed.
        /// </summary>
        private static readonly List<SbTuskAct3Effect> AllAct3 = new List<SbTuskAct3Effect>();
        /// <summary>
        /// Set only for the span of Volley's firing loop and cleared in a finally, so the damage
        /// patch scales only volley nails and never ordinary shots.
        /// </summary>
        internal static Player VolleyOwner;
        private float readyAt, voidUntil, enteredAt;
        private bool inVoid;

        protected override void Awake() { base.Awake(); AllAct3.Add(this); Live++; SbGuard.Live++; }
        /// <summary>
        /// EndHere also runs here so a destroyed effect never leaves the guard's void state, the
        /// artwork or the hidden body behind.
        /// </summary>
        protected override void OnDestroy() { base.OnDestroy(); AllAct3.Remove(this); Live--; SbGuard.Live--; EndHere(); }
        private void OnDisable() { EndHere(); }

        /// <summary>
        /// Ends the void locally without a burst: no cooldown, volley or RPC. Returns after
        /// clearing state if there is no player.
        /// </summary>
        private void EndHere()
        {
            inVoid = false; rideId = -1;
            if (player == null) return;
            SbSbrGuard.End(player.playerID);
            SbVoidFx.EndFor(player);
        }

        internal static void ResetAll(bool rearm)
        {
            // Iterates a copy because EndHere tears down artwork and objects that could change the
            // registry during the loop.
            foreach (var e in new List<SbTuskAct3Effect>(AllAct3))
            {
                if (e == null) continue;
                e.EndHere();
                // Rearming sets readyAt to zero so the form can be entered at once; without rearm,
                // a void ended mid-use keeps readyAt at float.MaxValue.
                if (rearm) e.readyAt = 0f;
            }
            SbVoidFx.ClearAll();
        }

        protected override void OnBlock()
        {
            if (!IsLocal || OhTuskEffect.Casting(player)) return;
            // The quarter-second guard stops the same block press that entered the void from
            // bursting out of it again.
            if (inVoid) { if (Time.time - enteredAt > 0.25f) BurstOut(); return; }
            if (Time.time < readyAt || !Usable || data.isStunned) return;
            Enter();
        }

        /// <summary>
        /// Needs a live owner whose Tusk is not evolved past Act 3, who is not frozen in stopped time,
        /// and whose Tusk is at tier 3 or above.
        /// </summary>
        private bool Usable
        {
            get { return Alive && !StandRules.Evolved(player, "Tusk Act 3") && !TimeStop.IsFrozen(player) && !(SbTusk.Tier(player) < 3); }
        }

        private void Update()
        {
            if (!IsLocal || !inVoid || data == null) return;
            if (!Alive) { EndHere(); return; }
            // Same 0.25 s guard as OnBlock; checked before the timeout so a deliberate burst wins
            // on the frame both apply.
            if (data.input != null && data.input.shieldWasPressed && Time.time - enteredAt > 0.25f) { BurstOut(); return; }
            // the owner rides their own hole through the world: it carries them while they are inside.
            if (rideId >= 0)
            {
                // A hole that can no longer be found ends the ride with a burst instead of leaving
                // the owner following a stale position.
                if (SbOrb.TryPos(player, rideId, out var p)) ridePos = p;
                else { BurstOut(); return; }
            }
            else TryBoard();
            if (Time.time >= voidUntil) BurstOut();
        }

        /// <summary>Boards the nearest live hole: with a long reach right after entering the form,
        /// afterwards only when the owner steers close to one.</summary>
        private void TryBoard()
        {
            // For BoardGrace seconds after entering, any hole within EnterReach can be boarded;
            // afterwards reach is BoardRange plus the body radius, e.g. 2 + 0.5 = 2.5 units.
            var grace = Time.time - enteredAt < BoardGrace;
            float reach = grace ? EnterReach : BoardRange + Players.Radius(player);
            var here = (Vector2)transform.position;
            int id = SbOrb.NearestHole(player, here, reach, true);
            if (id < 0 || !SbOrb.TryPos(player, id, out var pos)) return;
            rideId = id; ridePos = pos;
            Plugin.Log?.LogInfo($"[STEEL BALL RUN] Tusk Act 3: boarded live Act 2 hole {id} " +
                $"{(grace ? "on entering the form" : "by steering into it")}, " +
                $"{Vector2.Distance(here, pos):0.#} u away at ({pos.x:0.#},{pos.y:0.#}); riding it as it hunts.");
        }

        private void Enter()
        {
            // Base time is clamped to 0.5..4 s and scaled by up to 1.5x as SbHoly.F rises to 1,
            // e.g. 2 s at F = 0.5 gives 2.5 s.
            float seconds = Mathf.Clamp(SbSbrCfg.T3VoidSeconds.Value, 0.5f, 4f) * (1f + 0.5f * SbHoly.F(player));
            inVoid = true; firedNail = false; rideId = -1;
            enteredAt = Time.time; voidUntil = Time.time + seconds;
            // Blocks re-entry for the whole void; BurstOut replaces it with the real cooldown, and
            // EndHere leaves it at float.MaxValue.
            readyAt = float.MaxValue; // until the void is spent
            // Runs locally first, then on the other clients, so every client shows the same entry
            // artwork.
            SbT3Enter(player.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbTuskAct3Effect), nameof(SbT3Enter), player.playerID, seconds);
            SbLog.Once("t3_enter", $"Tusk Act 3: self-shot, spin-void form for {seconds:0.0}s.");
            // Boards on the entry frame itself, so a nearby hole is taken before the first Update.
            TryBoard();
        }

        /// <summary>Gun.Attack on the void owner: swallow the shot; the first one of the void becomes
        /// the ride.</summary>
        internal static bool SwallowShot(Player p)
        {
            var fx = p != null ? p.GetComponent<SbTuskAct3Effect>() : null;
            if (fx == null || !fx.inVoid) return false;
            // Only the first shot of a void launches a ride; every shot while inside returns true
            // and is swallowed.
            if (!fx.firedNail) fx.LaunchRide();
            return true;
        }

        private bool firedNail;
        private int rideId = -1;
        private Vector2 ridePos;

        /// <summary>
        /// The first nail of the void launches a spin-ride hole along the owner's aim (or toward the
        /// nearest foe when there is no aim), and the owner rides that hole. Later shots in the void
        /// are swallowed without firing.
        /// </summary>
        private void LaunchRide()
        {
            firedNail = true;
            var from = (Vector2)transform.position;
            var near = SbAim.Nearest(player, from, 45f);
            var aim = AimOwner();
            // With no usable aim, the nearest foe within 45 units sets the direction; with
            // neither, it falls back to right.
            if (aim.sqrMagnitude < 1e-4f && near != null) aim = (Vector2)near.transform.position - from;
            aim = aim.sqrMagnitude > 1e-4f ? aim.normalized : Vector2.right;
            int id = SbOrb.Launch(player, SbOrbKind.SpinRide, from, aim, near);
            // A failed launch leaves firedNail set, so this void gets no second launch attempt.
            if (id < 0) return;
            rideId = id; ridePos = from;
            SbLog.Once("t3_ride", "Tusk Act 3: the first fingernail in the form flew straight; you ride it and the hole it opens.");
        }

        private void BurstOut()
        {
            // Update and OnBlock can both reach here in one frame; this guard makes the second
            // call do nothing.
            if (!inVoid) return;
            // when riding a hole the owner has not caught up with, they come out just outside the
            // hole on their side of it; otherwise they come out where they are.
            bool viaSelf = rideId >= 0;
            var own = (Vector2)transform.position;
            var exit = own;
            // Outside CatchGap the owner exits 1.5 units from the hole on their own side of it,
            // not where their body is.
            if (viaSelf && (ridePos - own).magnitude > CatchGap) exit = ridePos + (own - ridePos).normalized * 1.5f;
            inVoid = false; rideId = -1;
            // Cooldown is never below 0.5 s, whatever the config says.
            readyAt = Time.time + Mathf.Max(0.5f, SbCfg.T3Cooldown.Value);
            // The exit is moved into open air for the owner's radius so the warp does not place
            // them inside terrain.
            var spot = SbSbrUtil.OpenAir(exit, Players.Radius(player));
            SbT3Burst(player.playerID, spot.x, spot.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbTuskAct3Effect), nameof(SbT3Burst), player.playerID, spot.x, spot.y);
            // Gives a small upward launch on exit; reflection failure is swallowed so the burst
            // still completes.
            if (SbNet.VelocityField != null && data.playerVel != null) { try { SbNet.VelocityField.SetValue(data.playerVel, new Vector2(0f, 7f)); } catch (Exception) { } }
            int nails = Volley(spot);
            int knocked = KnockUp(spot);
            Plugin.Log?.LogInfo($"[STEEL BALL RUN] Tusk Act 3: burst out at ({spot.x:0.#},{spot.y:0.#})" +
                $"{(viaSelf ? " of the hole you rode" : "")}: " +
                $"{nails} volley nail(s), {knocked} foe(s) spun up.");
        }

        /// <summary>A fan of nails from the burst point toward the nearest foe (or the owner's aim).</summary>
        private int Volley(Vector2 at)
        {
            var target = SbAim.Nearest(player, at, VolleyReach);
            var dir = target != null ? (Vector2)target.transform.position - at : AimOwner();
            dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.right;
            int count = Mathf.Clamp(SbSbrCfg.T3VolleyNails.Value, 0, 8) + Mathf.RoundToInt(2f * SbHoly.F(player));
            int fired = 0;
            VolleyOwner = player;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Spreads the nails 9 degrees apart, centred on dir, e.g. 3 nails go at -9, 0
                    // and +9 degrees.
                    var d = SbSbrUtil.Rotate(dir, (i - (count - 1) * 0.5f) * 9f);
                    if (SbMuzzle.FireFrom(player, at + d * 0.5f, d)) fired++;
                }
            }
            finally { VolleyOwner = null; }
            return fired;
        }

        /// <summary>Knocks every unblocking foe within the burst radius upward.</summary>
        private int KnockUp(Vector2 at)
        {
            float radius = Mathf.Clamp(SbSbrCfg.T3BurstRadius.Value, 0.5f, 8f);
            float up = Mathf.Clamp(SbSbrCfg.T3KnockUp.Value, 0f, 40f);
            // A knock-up of zero turns the whole knock-up off.
            if (up <= 0f) return 0;
            int knocked = 0;
            foreach (var e in SbSbrUtil.Enemies(player))
            {
                var off = (Vector2)e.transform.position - at;
                // Distance is measured to the foe's edge by adding its radius; blocking foes are
                // skipped.
                if (off.magnitude > radius + Players.Radius(e) || SbAim.Blocking(e)) continue;
                SbNet.Knock(e, new Vector2(Mathf.Sign(off.x) * 3f, up), true, 0.5f);
                knocked++;
            }
            return knocked;
        }

        /// <summary>
        /// PlayerVelocity.FixedUpdate for a void owner: follow the ridden hole, or slide with the
        /// input and dive at a hole steered toward, kept inside the map bounds.
        /// </summary>
        internal static bool Move(CharacterData data, ref Vector2 v)
        {
            var p = data.player;
            var fx = p != null ? p.GetComponent<SbTuskAct3Effect>() : null;
            if (fx == null || !fx.inVoid || data.dead) return false;
            // In stopped time the owner only gets the same slight upward drift added below, and
            // ride and slide input are ignored.
            if (TimeStop.IsFrozen(p)) { v = Vector2.up * (20f * Time.fixedDeltaTime); return true; }
            // Scaled by the game's time scale, so slide acceleration slows with slow motion and
            // stops at a time scale of zero.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            var cur = (Vector2)p.transform.position;
            Vector2 vel;
            if (fx.rideId >= 0)
            {
                var delta = fx.ridePos - cur;
                // Following is capped at 45 units/s, raised to 70 beyond CatchGap so a lagging
                // owner can catch up.
                vel = Vector2.ClampMagnitude(delta * 14f, delta.magnitude > CatchGap ? RideCatch : RideFollow);
            }
            else
            {
                var dir = data.input != null ? (Vector2)data.input.direction : Vector2.zero;
                if (dir.sqrMagnitude > 1f) dir.Normalize();
                float speed = Mathf.Clamp(SbSbrCfg.T3SlideSpeed.Value, 2f, 30f) * Mathf.Clamp(data.stats != null ? data.stats.movementSpeed : 1f, 0.3f, 3f);
                // Dives only with input past a 0.2 deadzone and a hole within DiveReach inside
                // about 50 degrees of it, since cos 50° ≈ 0.64.
                if (dir.sqrMagnitude > 0.04f && SbOrb.HoleToward(p, cur, dir.normalized, DiveReach, DiveCos, out var hole))
                {
                    // Dive speed must beat the hole's own crawl speed by 1.6x; dividing by the
                    // time scale keeps that margin in slow motion.
                    float outrun = DiveOutrun * SbOrb.HoleCrawlSpeed(p) / Mathf.Max(0.1f, TimeHandler.timeScale);
                    vel = (hole - cur).normalized * Mathf.Max(DiveSpeedMin, speed * DiveSpeedMul, outrun);
                }
                else vel = Vector2.MoveTowards(v, dir * speed, 120f * dt);
            }
            var bounds = MapBounds.Get();
            // Velocity toward a map edge is cut inside 2 units of it, 3 at the top, keeping the
            // owner in bounds.
            if ((cur.x < bounds.xMin + 2f && vel.x < 0f) || (cur.x > bounds.xMax - 2f && vel.x > 0f)) vel.x = 0f;
            if ((cur.y < bounds.yMin + 2f && vel.y < 0f) || (cur.y > bounds.yMax - 3f && vel.y > 0f)) vel.y = 0f;
            // A small upward term is always added on top; sinceGrounded is zeroed so the void does
            // not count as falling.
            v = vel + Vector2.up * (20f * dt);
            data.sinceGrounded = 0f;
            return true;
        }

        [UnboundRPC]
        public static void SbT3Enter(int ownerID, float seconds)
        {
            var p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            // The guard's void window outlasts the local timer by 0.6 s so remote clients keep the
            // void through network delay.
            SbSbrGuard.SetVoid(ownerID, seconds + 0.6f);
            var at = (Vector2)p.transform.position;
            var front = StandSpirit.FrontOf(p);
            StandSpirit.Play(p, "nail_shot", 0.22f, at - front, null);
            SbVoidFx.Begin(p, front, seconds);
            Sfx.Play("sb_worm", 0.8f, 1.15f, 0f);
        }

        [UnboundRPC]
        public static void SbT3Burst(int ownerID, float x, float y)
        {
            var p = Players.ById(ownerID);
            if (p == null) return;
            // Void state and artwork are cleared before the dead check, so a dead owner never
            // keeps a hidden body.
            SbSbrGuard.End(ownerID);
            SbVoidFx.EndFor(p);
            if (p.data == null || p.data.dead) return;
            var at = new Vector2(x, y);
            Warp.MoveTo(p, at);
            StandSpirit.Play(p, "dive", 0.45f, Vector2.up, null);
            Fx.Spinner(Fx.Sprite("sb_worm", 0.5f, 0.5f) ?? Fx.RingSprite, at, 2.6f, SbColors.A(SbColors.Gold, 0.9f), 0.35f, -720f, 15);
            Fx.Ring(at, 0.3f, Mathf.Clamp(SbSbrCfg.T3BurstRadius.Value, 0.5f, 8f), SbColors.A(SbColors.Gold, 0.85f), 0.3f);
            Fx.Sparks(at, Vector2.up, 360f, 14, 5f, 13f, SbColors.A(SbNailFx.Ice, 0.9f), 0.32f, 0.11f);
            SbNailFx.Impact(at, 3);
            Fx.Shake(Vector2.up * 0.5f);
            Sfx.Play("sb_worm", 0.85f, 1.3f, 0f);
            Sfx.Play("sb_drill", 0.6f, 1.2f, 0f);
        }
    }
}
