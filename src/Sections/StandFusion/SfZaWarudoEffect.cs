/*
 * Two block-triggered techniques share one pattern: a static Register adds a StandGun bullet kind,
 * and OnBlock checks CanAct, Ready and the Stand's evolution, starts the effect, then sets readyAt
 * as the cooldown. The Stopwatch starts a TimeStop and opens a chrono-shot window. Static TimeStop
 * Began and Ended handlers find the caster's component and record the span of the stop. When the
 * stop ends, they redirect the caster's chrono shots and turn nearby enemy bullets into knives.
 * Ora Kamehameha starts a rush built from Star Platinum's spec and counts the punches that land;
 * when the rush ends, it arms ki shots based on that count.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.Stardust;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.StandFusion
{
    // ---------- ZA WARUDO STOPWATCH ----------

    /// <summary>The Stopwatch stops time. When it resumes, the caster's chrono shots
    /// fired during the stop turn toward the nearest enemy and home in, and enemy
    /// bullets near the caster are erased and come back as knives aimed at that
    /// enemy.</summary>
    public class SfZaWarudoEffect : SfTechnique
    {
        /// <summary>
        /// Stays -1 until Register succeeds; OnBlock and Resume both test it, so an unregistered
        /// kind opens no window and matches no bullet.
        /// </summary>
        internal static int ChronoKind = -1;   // Chrono Shot

        protected override bool UsesBlock { get { return true; } }

        internal static void Register()
        {
            // Register may run more than once: the kind is registered again on each call, but the
            // time-stop handlers are subscribed only once.
            ChronoKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Chrono Shot",
                DamageMult = Mathf.Clamp(SfCfg.ZwShotDamage.Value, 0.1f, 5f),
                SpeedMult = 1.05f,
                Glow = Color.clear,    // no glow
                OnBullet = (go, o) =>
                    SfSkin.Attach(go, "sf_hand", SfColors.A(SfColors.Chrono, 0.6f), 0.85f,
                                  true, SfColors.A(SfColors.Gold, 0.85f), 0.03f)
            });

            // The hooked flag keeps OnBegan and OnEnded from being added to the events a second
            // time, which would run Resume twice per stop.
            if (hooked) return;
            hooked = true;
            TimeStop.Began += OnBegan;
            TimeStop.Ended += OnEnded;
        }
        private static bool hooked;

        protected override void OnBlock()
        {
            if (!CanAct || !Ready) return;
            // An evolved Stopwatch leaves the block to other code: no stop, no cooldown.
            if (StandRules.Evolved(player, "Za Warudo Stopwatch")) return;
            float seconds = Mathf.Clamp(SfCfg.ZwStopSeconds.Value, 0.3f, 3f);
            TimeStopOptions opt = new TimeStopOptions
            {
                HangOwnShots = true,
                HangAfter = 0.12f,
                FreezeBullets = true,
                DeferKnockback = true,
                ScreenTint = true,
                Tint = new Color(0.52f, 0.72f, 0.78f, 1f),
                BeginSound = "sf_stop",
                EndSound = "sf_resume"
            };
            // When TimeStop refuses to start, the method returns before the cooldown, the chrono
            // window or the knives are set up.
            if (!TimeStop.Begin(player, seconds, opt)) return;

            // The cooldown is counted from the end of the stop: with a 2 s stop and a 3 s
            // cooldown, the next use is possible 5 s after this one.
            readyAt = Cine.Now + seconds + Mathf.Clamp(SfCfg.ZwCooldown.Value, 0.5f, 7f);
            // The window runs 0.05 s past the stop, so shots fired in its last frames still become
            // chrono shots.
            if (ChronoKind >= 0) StandGun.Window(player, ChronoKind, seconds + 0.05f);
            // The result is only reported in the one-time log line.
            bool kn = ScTheWorld.ThrowFor(player, -1f);   // The World's knives, in the stop
            SfLog.Once("zw_stop", string.Format(
                "Za Warudo Stopwatch stopped time for the first time ({0:0.0}s, chrono kind {1}, The World's knives {2}).",
                seconds, ChronoKind, kn));
        }

        /// <summary>
        /// Both fields start at -100 as "no stop yet". stopBegan filters out shots made before the
        /// stop, and stopEnds lets OnEnded ignore an end that comes too early.
        /// </summary>
        private float stopBegan = -100f;
        private float stopEnds = -100f;

        private static void OnBegan(Player caster)
        {
            // Fires for every caster's stop, so casters without this component are skipped.
            SfZaWarudoEffect eff = caster != null ? caster.GetComponent<SfZaWarudoEffect>() : null;
            if (eff == null) return;
            eff.stopBegan = Cine.Now;
            // The end time comes from TimeStop's own remaining time, so it includes any extension
            // TimeStop applied.
            eff.stopEnds = Cine.Now + TimeStop.Remaining(caster);
        }

        // Runs on every client; wrapped so a failure here doesn't break the rest of the
        // time-stop handling.
        private static void OnEnded(Player caster)
        {
            try
            {
                SfZaWarudoEffect eff = caster != null ? caster.GetComponent<SfZaWarudoEffect>() : null;
                // A dead or inactive caster gets no resume effects at all.
                if (eff == null || caster.data == null || caster.data.dead ||
                    !caster.gameObject.activeInHierarchy) return;
                // Example: stopEnds = 5.0. An end event at 4.9 passes and resumes, but one at 4.5
                // returns because a later stop of this caster is still due to finish.
                if (Cine.Now < eff.stopEnds - 0.2f) return;   // a longer stopwatch is still pending
                eff.stopEnds = -100f;
                eff.Resume();
            }
            catch (System.Exception e) { SfLog.Warn("zw_resume", "Za Warudo resume: " + e); }
        }

        /// <summary>
        /// Runs on every client. The bullet redirects and erasures happen everywhere, while the
        /// knives are launched only by the local owner.
        /// </summary>
        private void Resume()
        {
            Vector2 o = (Vector2)player.transform.position;
            // The same target, the nearest enemy within 300 units, serves both the redirected
            // chrono shots and the knives; with no target, neither happens.
            Player target = SfAim.Nearest(player, o, 300f, false);
            float capture = Mathf.Clamp(SfCfg.ZwCaptureRadius.Value, 0f, 60f);
            float spd = Mathf.Clamp(SfCfg.ZwRedirectSpeed.Value, 0.3f, 3f);

            // Enemy shots come home as knives.
            List<Vector2> captured = new List<Vector2>();
            int redirected = 0;
            // A single pass over all bullets handles the caster's own shots first and skips them;
            // any other bullet is captured only if it belongs to an enemy and lies within the
            // capture radius.
            foreach (Bullets.Entry e in Bullets.All())
            {
                if (e == null || e.Go == null) continue;
                Vector2 at = (Vector2)e.Go.transform.position;

                if (e.Owner == player)
                {
                    // Chrono shot fired during the stop: turn it toward the target and
                    // let it home in.
                    if (target == null || e.Move == null) continue;
                    // The 0.05 s slack keeps shots fired on the stop's first frame.
                    if (e.Born < stopBegan - 0.05f) continue;          // made before the stop
                    if (StandGun.KindOf(e.Go) != ChronoKind) continue;
                    Vector2 toT = (Vector2)target.transform.position - at;
                    if (toT.sqrMagnitude < 0.01f) continue;
                    // The speed is at least 30 before the multiplier: a shot moving at 20 with a
                    // multiplier of 1.5 leaves at 30 × 1.5 = 45.
                    float speed = Mathf.Max(30f, ((Vector2)e.Move.velocity).magnitude) * spd;
                    Vector2 v = toT.normalized * speed;
                    // Only x and y are replaced; z is kept from the old velocity.
                    e.Move.velocity = new Vector3(v.x, v.y, e.Move.velocity.z);
                    SfHoming.Attach(e.Go, player, 240f, 60f, 200f);
                    Fx.Flash(at, 0.9f, SfColors.A(SfColors.Chrono, 0.8f), 0.15f);
                    redirected++;
                    continue;
                }
                if (!Bullets.IsEnemyOf(e, player)) continue;
                // The squared distance is compared with the squared radius, so no square root is
                // needed.
                if ((at - o).sqrMagnitude > capture * capture) continue;

                captured.Add(at);
                // The erased bullet's position is already stored in captured, so a knife can start
                // from that spot.
                Bullets.Erase(e, SfColors.Gold);
            }

            StandSpirit stand = StandSpirit.Of(player);
            if (stand != null) stand.Flash(1.2f);
            // Other clients stop here; their captured list is filled but not used.
            if (!IsLocal) return;

            // The knives themselves — local owner only.
            int made = 0;
            if (target != null)
            {
                int max = Mathf.Clamp(SfCfg.ZwMaxKnives.Value, 0, 16);
                float dmg = Mathf.Max(0f, SfCfg.ZwKnifeDamage.Value) * Scale;
                float speed = Mathf.Clamp(SfCfg.ZwKnifeSpeed.Value, 5f, 120f);
                // At most max knives are made, yet every captured bullet was erased: 20 captured
                // with a cap of 16 gives 16 knives.
                for (int i = 0; i < captured.Count && made < max; made++, i++)
                {
                    Vector2 from = captured[i];
                    Vector2 to = (Vector2)target.transform.position - from;
                    // A knife that starts on the target falls back to flying right, so normalizing
                    // never sees a zero vector.
                    Vector2 dir = to.sqrMagnitude > 0.01f ? to.normalized : Vector2.right;
                    SfProjectile.Launch(player, SfProjectile.Knife, from, dir * speed, dmg);
                }
            }
            SfLog.Once("zw_resume", string.Format(
                "Za Warudo Stopwatch: time resumed for the first time ({0} chrono shots redirected, {1} enemy bullets turned into knives).",
                redirected, made));
        }
    }

    // ---------- ORA KAMEHAMEHA ----------

    /// <summary>A Star Platinum style rush with more hits. Each punch that lands adds to
    /// the ki shots armed when the rush ends.</summary>
    public class SfOraKameEffect : SfTechnique
    {
        internal static int KiKind = -1;       // Ora Ki Shot

        protected override bool UsesBlock { get { return true; } }

        internal static void Register()
        {
            KiKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Ora Ki Shot",
                DamageMult = Mathf.Clamp(SfCfg.OkKiDamage.Value, 0.5f, 5f),
                SpeedMult = Mathf.Clamp(SfCfg.OkKiSpeed.Value, 0.3f, 3f),
                Glow = Color.clear,    // no glow
                OnBullet = (go, o) =>
                {
                    SfBullet.PierceWalls(go);
                    SfSkin.Attach(go, "sf_ki", SfColors.A(SfColors.Ki, 0.75f), 1.05f,
                                  false, SfColors.A(new Color(0.75f, 0.92f, 1f), 0.9f), 0.02f);
                },
                OnHit = (o, t, pt, go) =>
                {
                    Vector2 bd = SfBullet.Dir(go != null ? go.GetComponent<ProjectileHit>() : null, t);
                    SfNet.Launch(t, bd * Mathf.Max(0f, SfCfg.OkKiKnock.Value)
                                      + Vector2.up * 3f, 0.35f, false);
                    SfFx.Send(SfFx.KiShot, pt, 1.2f, SfColors.IKi, -1, -1);
                    SfLog.Once("ok_kihit", "Ora Kamehameha: a ki shot hit an enemy for the first time.");
                }
            });
        }

        /// <summary>
        /// Reset when each rush starts, raised by OnHit, and read by ArmKi when the rush ends.
        /// </summary>
        private int landed;

        protected override void OnBlock()
        {
            if (!CanAct || !Ready) return;
            if (StandRules.Evolved(player, "Ora Kamehameha")) return;
            landed = 0;
            RushSpec rush = ScStarPlatinum.Spec();
            // Hits, damage, length, width and final knock never drop below Star Platinum's rush
            // values. Seconds and plain knock come only from this config.
            RushSpec spec = new RushSpec
            {
                Hits = Mathf.Max(rush.Hits, Mathf.Clamp(SfCfg.OkHits.Value, 1, 60)),
                Seconds = Mathf.Clamp(SfCfg.OkRushSeconds.Value, 0.2f, 4f),
                Damage = Mathf.Max(rush.Damage, Mathf.Max(0f, SfCfg.OkDamagePerHit.Value)),
                Length = Mathf.Max(rush.Length, 3f),
                Width = Mathf.Max(rush.Width, 2f),
                Knock = 1.2f,
                FinalKnock = Mathf.Max(rush.FinalKnock, Mathf.Max(0f, SfCfg.OkFinalKnock.Value)),
                HitSound = "sf_ora",
                FollowAim = true,
                OnHit = (o, t, i) => landed++,
                OnEnd = o => ArmKi()
            };
            // When the rush cannot start, there is no cooldown and no swat guard.
            if (!StandRush.Start(player, AimOwner(), spec)) return;

            // This cooldown starts with the rush, not when it ends.
            readyAt = Cine.Now + Mathf.Clamp(SfCfg.OkCooldown.Value, 0.5f, 7f);
            float swat = Mathf.Clamp(StandverseCards.Sections.Stardust.ScCfg.SpSwatRadius.Value, 0f, 3f);
            // A swat radius of 0.05 or less skips the guard. The guard lasts as long as the rush
            // and reaches as far as it does.
            if (swat > 0.05f)
                StandverseCards.Sections.Stardust.ScGuard.Begin(player, StandverseCards.Sections.Stardust.ScGuard.Swat, Vector2.zero,
                    Vector2.zero, swat, spec.Length, spec.Seconds);
            SfLog.Once("ok_rush", string.Format(
                "Ora Kamehameha barrage fired for the first time ({0} punches).", spec.Hits));
        }

        private void ArmKi()
        {
            // A caster who died during the rush arms nothing.
            if (KiKind < 0 || player == null || !Alive) return;
            int per = Mathf.Max(1, SfCfg.OkPunchesPerShot.Value);
            // Integer division: with 4 punches per shot, 10 landed punches give 1 + 2 = 3 shots,
            // then the config maximum caps it. Even zero landed punches give one shot.
            int shots = Mathf.Clamp(1 + landed / per, 1, Mathf.Max(1, SfCfg.OkMaxKiShots.Value));
            StandGun.Arm(player, KiKind, shots, Mathf.Clamp(SfCfg.OkKiWindow.Value, 0.5f, 10f));
            // A flash in front of the Stand as the ki shots arm.
            SfFx.Send(SfFx.KiShot, StandSpirit.FrontOf(player), 1.5f, SfColors.IKi, -1, -1);
            SfLog.Once("ok_arm", string.Format(
                "Ora Kamehameha: the barrage charged ki shots for the first time ({0} punches landed, {1} shots).",
                landed, shots));
        }
    }
}
