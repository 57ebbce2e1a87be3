using System;
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.PhantomBlood
{
    // "Sunlight Overdrive": pressing jump in the air with no jumps left dashes along the
    // aim at a fixed speed for a fixed distance. The first enemy touched during the dash
    // is punched (damage, launch) and the dash ends. A dive that runs its full length
    // opens a short grace window; landing inside it fires the Sendo, a ground ripple that
    // damages and launches every enemy close to the landing spot. A downward dive that
    // reaches the ground fires the Sendo on the spot.
    //
    // The dash is driven by PbSunlightDivePatch (a PlayerVelocity.FixedUpdate prefix) and
    // gravity is suppressed while diving by PbSunlightGravityPatch.
    public class PbSunlightEffect : Technique
    {
        /// <summary>
        /// Frame of the last jump that actually connected; a press on that same frame is the normal
        /// jump, not a dash trigger.
        /// </summary>
        private int lastJumpFrame = -1;
        private const float SendoGrace = 0.6f;
        private const float SendoHeight = 2.6f;

        /// <summary>
        /// Cine time before which a new dive is refused. Also set from the PbSunDive RPC so remote
        /// copies track the cooldown.
        /// </summary>
        internal float readyAt;

        // dive
        internal bool IsDiving => diveVel != null && diveLeft > 0f;

        private PlayerJump boundJump;

        private PlayerVelocity diveVel;
        private Vector2 diveDir, diveStart;
        private float diveLeft, diveTimeLeft;
        private float diveStartedAt;
        private float sendoUntil;
        private int diveTicks;
        private bool warnedNoTick, loggedDive;

        /// <summary>
        /// Keyed by PlayerVelocity so the FixedUpdate prefix can find the diver in one lookup. An
        /// entry exists only between StartDive and EndDive, and only while its value is this
        /// instance.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, PbSunlightEffect> Diving =
            new Dictionary<PlayerVelocity, PbSunlightEffect>();

        /// <summary>
        /// Every live instance, so StopAll can end all dives and clear cooldowns and Sendo windows
        /// at once. Entries are removed in OnDestroy.
        /// </summary>
        private static readonly List<PbSunlightEffect> All = new List<PbSunlightEffect>();

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void Start() { BindJump(); }

        internal static void StopAll()
        {
            foreach (PbSunlightEffect e in All)
            {
                if (e == null)
                {
                    continue;
                }
                e.EndDive();
                e.readyAt = 0f;
                e.sendoUntil = 0f;
            }
        }

        /// <summary>
        /// Moves the OnJump subscription to the current data.jump, unsubscribing the old one first
        /// so one jump never raises OnJump twice.
        /// </summary>
        private void BindJump()
        {
            PlayerJump jump = data != null ? data.jump : null;
            if (jump == boundJump)
            {
                return;
            }
            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }
            boundJump = jump;
            if (boundJump != null)
            {
                boundJump.JumpAction += OnJump;
            }
        }

        private void OnJump() { lastJumpFrame = Time.frameCount; }

        private void Update()
        {
            // The jump component can be replaced at runtime; rebinding every 60 frames picks up a
            // new one without a check each frame.
            if (Time.frameCount % 60 == 0)
            {
                BindJump();
            }

            // A dive that exists a while but never ran a physics tick means the velocity
            // patch is not running. End it and say so once.
            if (diveVel != null && diveTicks == 0 && Cine.Now - diveStartedAt > 0.5f)
            {
                if (!warnedNoTick)
                {
                    warnedNoTick = true;
                    Plugin.Log?.LogWarning("[PHANTOM BLOOD] Sunlight Overdrive dive started but PlayerVelocity.FixedUpdate never ticked it: PbSunlightDivePatch is not running.");
                }
                EndDive();
            }

            // Sendo after a finished dive: fires on the first grounded frame inside the
            // grace window.
            if (IsLocal && sendoUntil > 0f && Alive && data.isGrounded)
            {
                sendoUntil = 0f;
                Sendo();
            }

            // The grace window lapses if no grounded frame came in time, so a much later landing
            // does not fire a Sendo.
            if (sendoUntil > 0f && Cine.Now > sendoUntil)
            {
                sendoUntil = 0f;
            }
        }

        // Jump key in the air with no jumps left: an airborne dash along the aim.
        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null)
            {
                return;
            }
            GeneralInput gi = data.input;
            // jumpWasPressed is also true when the press performed a regular jump; OnJump stamps
            // that frame, so the dash only answers presses that did nothing.
            if (!gi.jumpWasPressed || lastJumpFrame == Time.frameCount)
            {
                return; // jump connected this frame - not a free press
            }
            if (!Alive || data.isStunned || gi.stunnedInput || IsDiving || Cine.Now < readyAt)
            {
                return;
            }
            // Only airborne with no jumps left, and not within 0.1 s of a wall grab or a jump, so
            // a wall jump or a fresh jump is not read as a dash.
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f)
            {
                return;
            }

            StartDive(AimOwner());
        }

        // ------------------------------------------------------- the dive

        private void StartDive(Vector2 dir)
        {
            PlayerVelocity pv = data.playerVel;
            if (pv == null || PbNet.VelocityField == null)
            {
                return;
            }

            // Floors guard against config values that would stall the dash or divide by zero:
            // speed at least 5, distance at least 1.
            float speed = Mathf.Max(5f, PbCfg.SySpeed.Value);
            float distance = Mathf.Max(1f, PbCfg.SyDistance.Value);

            // The cooldown starts when the dive begins, not when it ends, and is at least 0.5 s.
            readyAt = Cine.Now + Mathf.Max(0.5f, PbCfg.SyCooldown.Value);
            diveDir = dir;
            diveLeft = distance;
            // Time cap with 60% slack plus 0.05 s, so a dive slowed by collisions still ends.
            // Example: distance 8 at speed 20 gives 0.4 s of travel and a cap of 0.69 s.
            diveTimeLeft = distance / speed * 1.6f + 0.05f;
            diveVel = pv;
            diveStart = transform.position;
            diveStartedAt = Cine.Now;
            diveTicks = 0;
            sendoUntil = 0f;
            // Register before setting velocity so the next FixedUpdate prefix ticks this dive and
            // the gravity patch suppresses gravity.
            Diving[pv] = this;
            PbNet.VelocityField.SetValue(pv, dir * speed);

            float seconds = distance / speed;
            // Runs locally and by RPC on the others with the same arguments, so every client shows
            // the trail and restarts the cooldown.
            PbSunDive(player.playerID, dir.x, dir.y, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbSunlightEffect), nameof(PbSunDive),
                    player.playerID, dir.x, dir.y, seconds);
            }
            PbLog.Once("sunlight", $"Sunlight Overdrive: first dive (dir {dir.x:0.##},{dir.y:0.##}).");
        }

        // Called once per PlayerVelocity.FixedUpdate while diving: sets the velocity along
        // the dive direction for this physics step and checks contact over the distance
        // actually moved in it.
        internal void TickDive(PlayerVelocity pv)
        {
            // A tick for a different PlayerVelocity than the one the dive started on ends the dive
            // instead of driving the wrong body.
            if (pv == null || pv != diveVel || PbNet.VelocityField == null)
            {
                EndDive();
                return;
            }

            float speed = Mathf.Max(5f, PbCfg.SySpeed.Value);
            // Physics step scaled by the game's own time scale; a negative scale counts as zero.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);

            // Death, stun, leaving play or a time stop ends it.
            if (data == null || data.dead || !data.isPlaying || data.isStunned ||
                TimeStop.IsFrozen(player))
            {
                EndDive();
                return;
            }

            // A downward dive that reaches the ground stops and fires the Sendo on the spot
            // (only after a couple of ticks, so the launch frame cannot trigger it).
            if (diveTicks >= 2 && data.isGrounded && diveDir.y < -0.1f)
            {
                PbNet.VelocityField.SetValue(pv, Vector2.zero);
                EndDive();
                Sendo();
                return;
            }

            float travel;
            if (diveLeft <= 0.001f || diveTimeLeft <= 0f)
            {
                // Dive finished: cap the speed left along the dive direction at 30% of the
                // dive speed and open the Sendo window.
                Vector2 tv = (Vector2)PbNet.VelocityField.GetValue(pv);
                // Only the component along the dive direction is trimmed; sideways and vertical
                // speed from other sources is kept.
                float along = Vector2.Dot(tv, diveDir);
                float cap = speed * 0.30f;
                if (along > cap)
                {
                    PbNet.VelocityField.SetValue(pv, tv - diveDir * (along - cap));
                }
                EndDive(armSendo: true);
                return;
            }
            if (dt <= 0f)
            {
                // Returning before diveLeft, diveTimeLeft and diveTicks are touched pauses the
                // dive instead of consuming it.
                return; // time scale is zero: the velocity is left as it is
            }
            // Never overshoot: the last step covers exactly the remaining distance.
            travel = speed * dt > diveLeft ? diveLeft / dt : speed;
            PbNet.VelocityField.SetValue(pv, diveDir * travel);

            Vector2 from = transform.position;
            // Contact uses the segment predicted for this step, so an enemy passed through within
            // one fast tick is still hit.
            Vector2 to = from + diveDir * travel * dt;
            if (Contact(from, to))
            {
                return; // Punch() ended the dive
            }

            diveLeft -= travel * dt;
            diveTimeLeft -= dt;
            diveTicks++;
        }

        // The first enemy whose body touches this step's travel segment is punched.
        private bool Contact(Vector2 from, Vector2 to)
        {
            float mine = Players.Radius(player);
            foreach (Player other in PbAim.Enemies(player))
            {
                if (Bullets.DistanceToSegment(other.transform.position, from, to) <=
                    mine + Players.Radius(other) + 0.25f)
                {
                    Punch(other);
                    return true;
                }
            }
            return false;
        }

        // The dive's punch: damages and (unless blocked) launches the target, keeps a
        // quarter of the diver's speed and ends the dive.
        private void Punch(Player target)
        {
            // A SunWeak target takes the HbVampire multiplier, never below 1; others take 1.
            float vampMul = PbVamp.SunWeak(target) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f;
            float dmg = Mathf.Max(0f, PbCfg.SyDamage.Value) * DamageScale(Gun) * vampMul;
            // Blocking is read before Damage is applied, so the launch decision uses the target's
            // state at the moment of impact.
            bool blocked = PbAim.IsBlocking(target);
            PbAim.Damage(player, target, diveDir, dmg);

            if (!blocked)
            {
                PbNet.Launch(target, diveDir * Mathf.Max(0f, PbCfg.SyLaunch.Value) +
                                     Vector2.up * 6f);
            }

            Vector2 hit = target.transform.position;
            PbSunPunch(player.playerID, hit.x, hit.y, diveDir.x, diveDir.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbSunlightEffect), nameof(PbSunPunch),
                    player.playerID, hit.x, hit.y, diveDir.x, diveDir.y);
            }

            // The diver keeps a quarter of its speed after the punch instead of stopping dead.
            Warp.ScaleVelocity(player, 0.25f);
            EndDive();
            PbLog.Once("sunpunch", $"Sunlight Overdrive: punched player {target.playerID} for {dmg:0}" +
                                   (blocked ? " (blocked)" : "") + ".");
        }

        // ------------------------------------------------------- the sendo finisher

        // Ground ripple under the diver: damages and (unless blocked) launches every enemy
        // within range to either side and within SendoHeight vertically.
        private void Sendo()
        {
            // Measured from the diver's feet, one body radius below the centre.
            Vector2 center = (Vector2)transform.position + Vector2.down * Players.Radius(player);
            float range = Mathf.Max(1f, PbCfg.SySendoRange.Value);
            float scale = DamageScale(Gun);
            int hit = 0;
            foreach (Player other in PbAim.Enemies(player))
            {
                Vector2 o = (Vector2)other.transform.position - center;
                // Box test, not a circle: range horizontally and SendoHeight vertically, each
                // widened by the target's radius.
                if (Mathf.Abs(o.x) > range + Players.Radius(other) ||
                    Mathf.Abs(o.y) > SendoHeight + Players.Radius(other))
                {
                    continue;
                }
                float vampMul = PbVamp.SunWeak(other) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f;
                bool blocked = PbAim.IsBlocking(other);
                PbAim.Damage(player, other, Vector2.up,
                    Mathf.Max(0f, PbCfg.SySendoDamage.Value) * scale * vampMul);
                if (!blocked)
                {
                    // Horizontal push is 6 away from the centre along x; a target exactly above it
                    // gets Sign(0) = 1 and is pushed right.
                    PbNet.Launch(other, new Vector2(Mathf.Sign(o.x) * 6f, Mathf.Max(0f, PbCfg.SySendoLaunch.Value)));
                }
                hit++;
            }

            PbSendo(player.playerID, center.x, center.y, range);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbSunlightEffect), nameof(PbSendo),
                    player.playerID, center.x, center.y, range);
            }
            PbLog.Once("sendo", $"Sunlight Overdrive: first Sendo ground ripple ({hit} enemy(ies) caught).");
        }

        private void EndDive(bool armSendo = false)
        {
            // Diagnostics: log once how far the first ticked dive moved.
            if (diveVel != null && diveTicks > 0 && !loggedDive)
            {
                loggedDive = true;
                float moved = ((Vector2)transform.position - diveStart).magnitude;
                PbLog.Once("sunlight_ok", $"Sunlight Overdrive dive OK: moved {moved:0.00} units in {diveTicks} physics ticks.");
            }
            PbSunlightEffect registered;
            // Only the entry owned by this instance is removed, so another instance's registration
            // on the same PlayerVelocity is kept.
            if (diveVel != null && Diving.TryGetValue(diveVel, out registered) && registered == this)
            {
                Diving.Remove(diveVel);
            }
            // Checked before diveVel is cleared; without it an ended dive could still arm the
            // Sendo.
            if (armSendo && diveVel != null && IsLocal && Alive)
            {
                sendoUntil = Cine.Now + SendoGrace;
            }
            diveVel = null;
            diveLeft = 0f;
            diveTimeLeft = 0f;
        }

        /// <summary>
        /// A disabled component gets no Update, so the dive and a pending Sendo are dropped rather
        /// than resumed later.
        /// </summary>
        private void OnDisable()
        {
            EndDive();
            sendoUntil = 0f;
        }

        private void OnDestroy()
        {
            EndDive();
            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }
            All.Remove(this);
        }

        // --------------------------------------------------------------- VFX

        [UnboundRPC]
        public static void PbSunDive(int playerID, float dx, float dy, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            PbSunlightEffect fx = p.GetComponent<PbSunlightEffect>();
            if (fx != null)
            {
                fx.readyAt = Cine.Now + Mathf.Max(0.5f, PbCfg.SyCooldown.Value);
            }
            // Trail lasts 0.1 s longer than the nominal travel time to cover the final step.
            PbSunTrail.Show(p, new Vector2(dx, dy), seconds + 0.1f);
            Sfx.Play("pb_overdrive", 0.55f, 1.2f);
        }

        [UnboundRPC]
        public static void PbSunPunch(int playerID, float x, float y, float dx, float dy)
        {
            Vector2 hit = new Vector2(x, y);
            Vector2 dir = new Vector2(dx, dy);
            // A zero direction would make Normalize and the sparks meaningless, so right is used
            // instead.
            if (dir.sqrMagnitude < 0.0001f) { dir = Vector2.right; }
            dir.Normalize();

            Fx.Flash(hit, 6f, PbColors.A(PbColors.RippleHot, 0.95f), 0.22f);
            Fx.Star(hit, 7f, PbColors.RippleHot, 0.30f);
            Fx.Ring(hit, 0.5f, 6.5f, PbColors.A(PbColors.Sun, 0.9f), 0.35f);
            Fx.Ring(hit, 0.3f, 4f, PbColors.A(Color.white, 0.9f), 0.25f);
            for (int i = 0; i < 10; i++)
            {
                // Ten rays 36 degrees apart make a full circle.
                float a = (i * 36f) * Mathf.Deg2Rad;
                Vector2 ray = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Beam(hit + ray * 0.8f, hit + ray * 4.2f, 0.28f,
                    PbColors.A(PbColors.Ripple, 0.8f), 0.22f);
            }
            Fx.Sparks(hit, dir, 90f, 18, 10f, 24f, PbColors.Sun, 0.35f, 0.14f);
            Fx.Shake(dir * 2.2f);
            Sfx.Play("pb_overdrive", 1f, 1f, 0f);
        }

        [UnboundRPC]
        public static void PbSendo(int playerID, float x, float y, float range)
        {
            Vector2 center = new Vector2(x, y);
            Fx.Flash(center, 3.4f, PbColors.A(PbColors.Ripple, 0.85f), 0.18f);
            Fx.Ring(center, 0.4f, 4f, PbColors.A(PbColors.RippleHot, 0.85f), 0.3f);
            PbGroundWave.Spawn(center, 1f, range);
            PbGroundWave.Spawn(center, -1f, range);
            Fx.Shake(Vector2.down * 1.4f);
            Sfx.Play("pb_sendo", 0.9f, 1f);
        }
    }

    // The visible dive: a trail of sun glows and sparks at the diver's position, drawn
    // only while the body is visible.
    public class PbSunTrail : MonoBehaviour
    {
        private Player player;
        private Vector2 dir;
        private float life, age, timer;

        internal static void Show(Player p, Vector2 dir, float seconds)
        {
            GameObject go = new GameObject("SV_PbSunTrail");
            PbSunTrail t = go.AddComponent<PbSunTrail>();
            t.player = p;
            // A near-zero direction falls back to down so the trail's side vector is never zero.
            t.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.down;
            t.life = seconds;

            // One-off burst at the start.
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            {
            Vector2 at = p.transform.position;
            Fx.Flash(at, 3.4f, PbColors.A(PbColors.RippleHot, 0.85f), 0.18f);
            Fx.Star(at, 3.6f, PbColors.Sun, 0.25f);
            Fx.Ring(at, 0.3f, 3.2f, PbColors.A(PbColors.Ripple, 0.9f), 0.25f);
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (player == null || age >= life)
            {
                Destroy(gameObject);
                return;
            }
            // age keeps counting while hidden, so the trail never outlives its seconds.
            if (!BodyVisibility.Visible(player)) { return; }
            timer -= Time.deltaTime;
            if (timer > 0f)
            {
                return;
            }
            // About one glow and spark every 16 ms, roughly one per frame at 60 fps.
            timer = 0.016f;
            float r = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            Vector2 at = player.transform.position;
            Fx.Spawn(Visuals.GlowSprite, at, 0f, 1.9f * r, 1.2f * r,
                PbColors.A(PbColors.Sun, 0.55f), 0.24f, 12);
            Vector2 side = new Vector2(-dir.y, dir.x);
            Fx.Spark(at - dir * 0.5f * r + side * Random.Range(-0.5f, 0.5f) * r,
                -dir * Random.Range(8f, 16f) + side * Random.Range(-3f, 3f),
                0.15f, PbColors.RippleHot, 0.25f, 13);
        }
    }

    // One ground shockwave: a ripple-colored sprite travelling along the surface from the
    // landing spot in one direction, shrinking and fading, with sparks and small rings at
    // its tip. Pure visual.
    public class PbGroundWave : MonoBehaviour
    {
        private const float Seconds = 0.35f;

        private Vector2 from;
        private float sign, range, age, spark;
        private SpriteRenderer sr;

        internal static void Spawn(Vector2 at, float sign, float range)
        {
            GameObject go = new GameObject("SV_PbGroundWave");
            PbGroundWave wave = go.AddComponent<PbGroundWave>();
            wave.from = at;
            wave.sign = sign;
            wave.range = range;
            // Falls back to the glow sprite if the wave sprite is unavailable.
            Sprite sprite = Fx.Sprite("pb_wave", 0.5f, 0f) ?? Visuals.GlowSprite;
            wave.sr = Fx.MakeSprite("SV_PbWave", sprite, PbColors.A(PbColors.Ripple, 0.95f),
                16, null);
            wave.Place(0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            float t = age / Seconds;
            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            Place(t);
            spark -= Time.deltaTime;
            if (spark > 0f)
            {
                return;
            }
            spark = 0.020f;
            Vector2 tip = from + Vector2.right * sign * range * t;
            Fx.Spark(tip, new Vector2(sign * 3f, Random.Range(3f, 7f)), 0.13f,
                PbColors.RippleHot, 0.30f, 17);
            Fx.Ring(tip, 0.2f, 1.2f, PbColors.A(PbColors.Ripple, 0.5f), 0.20f);
        }

        private void Place(float t)
        {
            if (sr == null) { return; }
            Vector2 p = from + Vector2.right * sign * range * t;
            sr.transform.position = new Vector3(p.x, p.y, 0f);
            float s = 1.8f * (1f - 0.4f * t);
            // Negative sign mirrors the sprite so the left-going wave faces left.
            sr.transform.localScale = new Vector3(s * sign, s, 1f);
            sr.color = PbColors.A(PbColors.Ripple, 0.95f * (1f - t * t));
        }

        private void OnDestroy()
        {
            // The sprite lives on its own object, so it must be destroyed separately.
            if (sr != null)
            {
                UnityEngine.Object.Destroy(sr.gameObject);
            }
        }
    }

    // -------------------------------------------------------- dive driver

    // Runs the dive tick for a diving PlayerVelocity before its own FixedUpdate.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class PbSunlightDivePatch
    {
        private static bool warned;

        private static void Prefix(PlayerVelocity __instance)
        {
            // Normal frames: no dive anywhere - nothing to do.
            if (PbSunlightEffect.Diving.Count == 0 || __instance == null)
            {
                return;
            }
            try
            {
                PbSunlightEffect e;
                if (!PbSunlightEffect.Diving.TryGetValue(__instance, out e))
                {
                    return;
                }
                if (e == null)
                {
                    PbSunlightEffect.Diving.Remove(__instance);
                    return;
                }
                e.TickDive(__instance);
            }
            catch (Exception ex)
            {
                // A throwing tick drops that entry, so a failing dive stops instead of throwing
                // every physics step.
                PbSunlightEffect.Diving.Remove(__instance);
                if (!warned)
                {
                    warned = true;
                    PbLog.WarnOnce("dive", $"Sunlight Overdrive dive (further errors hidden): {ex}");
                }
            }
        }
    }

    // Gravity.FixedUpdate is skipped while diving so the dash keeps a straight line.
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class PbSunlightGravityPatch
    {
        private static bool Prefix(Gravity __instance)
        {
            if (PbSunlightEffect.Diving.Count == 0 || __instance == null)
            {
                return true;
            }
            PbSunlightEffect e = __instance.GetComponent<PbSunlightEffect>();
            // Gravity runs unless this body's own effect is diving.
            return e == null || !e.IsDiving;
        }
    }
}
