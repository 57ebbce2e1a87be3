/*
 * Turns every SpinEvery-th trigger pull into one of three registered special projectile kinds,
 * chosen per player by which marker components they carry. Register must run first so the kind ids
 * become non-negative; OnTriggerPull then counts pulls in the shared Pulls table and arms the
 * chosen kind on the last pull of each cycle. The registered callbacks attach SbSpinBallFx to the
 * bullet, apply hit effects through SbNet and play burst visuals. SbWreckingEffect throws an orb
 * on block with a per-instance cooldown, and SbAgeFx draws timed sparks on an aged target, driven
 * locally and by RPC.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // Golden Spin and its two evolutions. Every SpinEvery-th shot becomes a spin shot.
    // Golden Spin: a Steel Ball rides on the shot and, on a hit, stops the target's movement (spin lock) and knocks it back.
    // Golden Rotation (needs nails): a golden nail that pierces walls and drills the target.
    // Ball Breaker: Super Spin -- each hit ages the target.
    internal static class SbSpin
    {
        /// <summary>
        /// Kind ids start negative so every "&gt;= 0" check treats the kind as unregistered until
        /// Register stores a real id; a failed registration also leaves a negative value.
        /// </summary>
        internal static int SteelBallKind = -100;
        internal static int GoldenRotationKind = -100;
        internal static int BallBreakerKind = -100;
        /// <summary>
        /// Pull counter per playerID, shared by all players and emptied only by Clear; each value
        /// is the position within the current spin cycle, 0 to every-1.
        /// </summary>
        private static readonly Dictionary<int, int> Pulls = new Dictionary<int, int>();

        internal static void Register()
        {
            // Damage multipliers are floored at zero and speed multipliers clamped to 0.2–3.0, so
            // a bad config value cannot give negative damage or an extreme shot speed.
            SteelBallKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Steel Ball",
                DamageMult = Mathf.Max(0f, SbCfg.SpinDamage.Value),
                SpeedMult = Mathf.Clamp(SbCfg.SpinSpeed.Value, 0.2f, 3.0f),
                Glow = SbColors.A(SbColors.SpinGreen, 0.7f),
                GlowSize = 1.3f,
                OnBullet = (b, o) => SbSpinBallFx.Attach(b, 0),
                OnHit = (o, t, pt, b) => OnSteelHit(o, t, b),
                OnHitFx = (o, t, pt) => HitFx(pt, 0),
            });
            // Golden Rotation and Ball Breaker run PierceWalls before attaching their visuals;
            // Steel Ball does not, so only its trail keeps the normal wall mask.
            GoldenRotationKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Golden Rotation",
                DamageMult = Mathf.Max(0f, SbCfg.GrDamage.Value),
                SpeedMult = Mathf.Clamp(SbCfg.GrSpeed.Value, 0.2f, 3.0f),
                Glow = SbColors.A(SbColors.Gold, 0.85f),
                GlowSize = 1.2f,
                OnBullet = (b, o) => { PierceWalls(b); SbSpinBallFx.Attach(b, 1); },
                OnHit = (o, t, pt, b) => OnGoldenHit(o, t, b),
                OnHitFx = (o, t, pt) => HitFx(pt, 1),
            });
            // Ball Breaker's hit handler gets the hit point instead of the bullet, as its effect
            // uses no bullet direction.
            BallBreakerKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Ball Breaker",
                DamageMult = Mathf.Max(0f, SbCfg.BbDamage.Value),
                SpeedMult = Mathf.Clamp(SbCfg.BbSpeed.Value, 0.2f, 3.0f),
                Glow = SbColors.A(SbColors.PaleGold, 0.9f),
                GlowSize = 1.7f,
                OnBullet = (b, o) => { PierceWalls(b); SbSpinBallFx.Attach(b, 2); },
                OnHit = (o, t, pt, b) => OnBreakerHit(o, t, pt),
                OnHitFx = (o, t, pt) => HitFx(pt, 2),
            });
            // A negative id from StandGun.Register is reported here; ActiveKind then skips that
            // kind and falls through to the next one the player qualifies for.
            if (SteelBallKind < 0 || GoldenRotationKind < 0 || BallBreakerKind < 0)
                Plugin.Log?.LogWarning("[STEEL BALL RUN] StandGun is full: some spin shots (Golden Spin / Golden Rotation / Ball Breaker) won't fire.");
        }

        // ---- triggering ----

        internal static bool IsGoldenRotation(GameObject bullet) =>
            GoldenRotationKind >= 0 && StandGun.KindOf(bullet) == GoldenRotationKind;

        /// <summary>
        /// Picks one kind by priority: Ball Breaker, then Golden Rotation, then Steel Ball,
        /// returning -1 for a null player or when none applies. Ball Breaker is skipped once
        /// StandRules.Evolved reports it for this player, and Golden Rotation needs a nail tier
        /// above zero, so a holder without nails falls back to Steel Ball if they also carry
        /// SbGoldenSpinEffect.
        /// </summary>
        internal static int ActiveKind(Player p)
        {
            if (p == null) return -1;
            if (BallBreakerKind >= 0 && p.GetComponent<SbBallBreakerEffect>() != null && !StandRules.Evolved(p, "Ball Breaker"))
                return BallBreakerKind;
            if (GoldenRotationKind >= 0 && p.GetComponent<SbGoldenRotationEffect>() != null && SbTusk.NailTier(p) > 0)
                return GoldenRotationKind;
            if (SteelBallKind >= 0 && p.GetComponent<SbGoldenSpinEffect>() != null)
                return SteelBallKind;
            return -1;
        }

        internal static void OnTriggerPull(Player p)
        {
            int kind = ActiveKind(p);
            // A frozen player's pulls do not advance the cycle.
            if (kind < 0 || TimeStop.IsFrozen(p)) return;
            // The floor of 2 keeps the modulo valid and leaves at least one normal shot per cycle;
            // with every = 1 the check below would match on each pull.
            int every = Mathf.Max(2, SbCfg.SpinEvery.Value);
            Pulls.TryGetValue(p.playerID, out int n);
            // With every = 3, n runs 1, 2, 0, 1, 2, ... so Arm is called on the 2nd, 5th, 8th
            // pull.
            n = (n + 1) % every;
            Pulls[p.playerID] = n;
            if (n != every - 1) return;                                 // normal barrage
            StandGun.Arm(p, kind, 1, 30f);                              // the big shot of each cycle
            SbLog.Once("spin_arm_" + kind, $"Spin shot kind {kind} armed for the first time (every {every} shots).");
        }

        /// <summary>
        /// Forgets every player's cycle position; the next pull for anyone counts from 0 again.
        /// </summary>
        internal static void Clear() => Pulls.Clear();

        private static void PierceWalls(GameObject bullet)
        {
            // Swapping the trail's mask for its ignore-walls mask is what lets the shot pass
            // through terrain.
            var ray = bullet.GetComponent<RayCastTrail>();
            if (ray != null) ray.mask = ray.ignoreWallsMask;
        }

        private static Vector2 Dir(GameObject bullet, Player target)
        {
            // Direction for knockback and drilling: the bullet's velocity while it still moves,
            // else the line from bullet to target, else Vector2.right when both give a near-zero
            // vector.
            var mt = bullet != null ? bullet.GetComponent<MoveTransform>() : null;
            Vector2 v = mt != null ? (Vector2)mt.velocity : Vector2.zero;
            // A squared magnitude of 0.01 is a speed below 0.1.
            if (v.sqrMagnitude < 0.01f && bullet != null && target != null)
                v = (Vector2)target.transform.position - (Vector2)bullet.transform.position;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.right;
        }

        // ---- on-hit (host) ----

        private static void OnSteelHit(Player owner, Player t, GameObject bullet)
        {
            // The spin lock here and the knock below both take config values floored at zero, so
            // negative settings switch them off rather than reverse them.
            SbNet.Status(t, 0f, Mathf.Max(0f, SbCfg.SpinStun.Value), 0f, 0f);   // spin lock
            SbNet.Knock(t, Dir(bullet, t) * Mathf.Max(0f, SbCfg.SpinKnock.Value), false, 0.3f);
            SbLog.Once("steel_hit", $"Golden Spin: Steel Ball hit player {t.playerID} (spin lock {SbCfg.SpinStun.Value:0.##}s).");
        }

        private static void OnGoldenHit(Player owner, Player t, GameObject bullet)
        {
            // Drill ticks come from the owner's nail tier (treated as at least 1) plus a config
            // bonus, clamped to 1–14; a tier giving 4 ticks plus a bonus of 20 is cut to 14.
            int ticks = Mathf.Clamp(SbTusk.DrillTicks(Mathf.Max(1, SbTusk.NailTier(owner))) + Mathf.Max(0, SbCfg.GrDrillBonus.Value), 1, 14);
            // Damage per tick is the base drill damage times the Golden Rotation multiplier times
            // the owner's aim damage scale.
            float dmg = Mathf.Max(0f, SbCfg.T1DrillDamage.Value) * Mathf.Max(0f, SbCfg.GrDrillMult.Value) * SbAim.DamageScale(owner);
            // Ticks use 0.8 × T1DrillInterval, so they come 20% closer together than that setting.
            SbDrill.Start(owner, t, ticks, dmg, SbCfg.T1DrillInterval.Value * 0.8f, Dir(bullet, t), SbColors.Gold);
            SbNet.Status(t, 0f, Mathf.Max(0f, SbCfg.GrStun.Value), 0f, 0f);
            SbLog.Once("golden_hit", $"Golden Rotation: golden nail hit player {t.playerID} ({ticks} drill ticks).");
        }

        private static void OnBreakerHit(Player owner, Player t, Vector2 point)
        {
            SbNet.Status(t, Mathf.Max(0f, SbCfg.BbAgeSlow.Value), 0f,
                Mathf.Max(0f, SbCfg.BbSilence.Value), Mathf.Max(0f, SbCfg.BbBlockLock.Value));   // aging
            // Plays the aging marks on this machine first, then sends the same call to the other
            // clients when networked, so each screen shows them for 2.5 seconds.
            SbAgeFx.SbAgeFxRpc(t.playerID, 2.5f);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbAgeFx), nameof(SbAgeFx.SbAgeFxRpc), t.playerID, 2.5f);
            SbLog.Once("breaker_hit", $"Ball Breaker: Super Spin aged player {t.playerID}.");
        }

        // ---- visuals ----

        private static void HitFx(Vector2 at, int style)
        {
            // Style 0 is green (Steel Ball), 1 gold (Golden Rotation), 2 pale gold (Ball Breaker);
            // style 2 also scales flash and rings by 1.5, throws 16 sparks instead of 10, plays
            // the aging sound and shakes twice as hard.
            Color c = style == 1 ? SbColors.Gold : style == 0 ? SbColors.SpinGreen : SbColors.PaleGold;
            float s = style == 2 ? 1.5f : 1f;
            Fx.Flash(at, 2.4f * s, SbColors.A(c, 0.9f), 0.18f);
            // Three rings whose second and third arguments grow with i while alpha fades 0.8, 0.6,
            // 0.4.
            for (int i = 0; i < 3; i++) Fx.Ring(at, 0.2f + i * 0.3f, (1.6f + i * 0.9f) * s, SbColors.A(c, 0.8f - i * 0.2f), 0.22f + i * 0.06f);
            Fx.Sparks(at, Vector2.up, 360f, style == 2 ? 16 : 10, 5f, 14f, c, 0.30f, 0.12f);
            // Golden Rotation uses a fixed higher pitch; the other styles get a small random pitch
            // spread.
            Sfx.Play(style == 2 ? "sb_age" : "sb_spin", 0.8f, style == 1 ? 1.15f : UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            Fx.Shake(Vector2.up * (style == 2 ? 1.2f : 0.6f));
        }

        // ---- shared helpers ----

        // Golden Rotation's satellites: small nails scattered around a point, each flying at the target.
        internal static void Satellites(Player owner, Vector2 at, Player target, int n)
        {
            if (owner == null || n <= 0) return;
            // A random base angle plus i·360/n spaces the nails evenly; with n = 4 they leave 90°
            // apart, each spawned 0.5 units out and launched at speed 17 along its direction.
            float baseAngle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n; i++)
            {
                float a = (baseAngle + i * 360f / n) * (Mathf.PI / 180f);
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                SbOrb.Launch(owner, SbOrbKind.Satellite, at + d * 0.5f, d * 17f, target);
            }
        }

        // Wrecking Ball (technique) hits scale with card copies.
        internal static float WreckMult(Player owner)
        {
            // Copies are capped at WbMaxCopies (at least 1); with WbPerCopy 0.5 and 3 copies the
            // multiplier is 1 + 0.5·2 = 2, and one copy gives 1.
            int copies = Copies.Capped<SbWreckingEffect>(owner, Mathf.Max(1, SbCfg.WbMaxCopies.Value));
            return 1f + Mathf.Max(0f, SbCfg.WbPerCopy.Value) * (copies - 1);
        }
    }

    // ---------------- per-player trigger-gate effect ----------------

    public class SbGoldenSpinEffect : MonoBehaviour { }
    /// <summary>
    /// Empty marker components: their presence on a player is all that ActiveKind tests.
    /// </summary>
    public class SbGoldenRotationEffect : MonoBehaviour { }
    public class SbBallBreakerEffect : MonoBehaviour { }

    // ---------------- Wrecking Ball: shared, stacked via Copies ----------------

    public class SbWreckingEffect : BlockTechnique
    {
        /// <summary>
        /// Cine.Now time before which the skill cannot fire again; 0 means ready.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Static registry of live instances so RearmAll can reset every player's cooldown; Awake
        /// and OnDestroy keep it in step.
        /// </summary>
        private static readonly List<SbWreckingEffect> AllWb = new List<SbWreckingEffect>();

        protected override void Awake() { base.Awake(); AllWb.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); AllWb.Remove(this); }

        // Fresh round: hand out the skill again even if the player still owns the card from last round.
        internal static void RearmAll()
        {
            foreach (var w in AllWb)
                if (w != null) w.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Fires only for the local owner, alive, off cooldown and not frozen; the cooldown is
            // set before anything is launched.
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (TimeStop.IsFrozen(player)) return;
            // Cooldown floored at 0.5 seconds.
            readyAt = Cine.Now + Mathf.Max(0.5f, SbCfg.WbCooldown.Value);
            Vector2 aim = AimOwner();
            // Spawns just outside the player's radius along the aim so the orb does not start
            // inside its thrower.
            Vector2 origin = Technique.Ahead((Vector2)transform.position, aim, Players.Radius(player) + 0.45f);
            // Speed floored at 5 plus a fixed upward 3 for the arc; the orb is given the nearest
            // target within 40 units, or none.
            Vector2 throwV = aim * Mathf.Max(5f, SbCfg.WbSpeed.Value) + Vector2.up * 3f;   // an overhand arc
            SbOrb.Launch(player, SbOrbKind.WreckBall, origin, throwV, SbAim.Nearest(player, origin, 40f));
            SbLog.Once("wreck_throw", $"Wrecking Ball thrown for the first time (x{SbSpin.WreckMult(player):0.##} damage).");
        }
    }

    // ---------------- Steel Ball presentation (attached to the spin/golden projectile) ----------------

    public class SbSpinBallFx : MonoBehaviour
    {
        /// <summary>
        /// Ball and ring are child sprites of the bullet, created once per component and reused if
        /// Attach runs again.
        /// </summary>
        private SpriteRenderer ball, ring;
        private int style;
        private float clock;
        private MoveTransform move;
        private float timer;
        /// <summary>
        /// Shared by all balls: the launch sound plays at most once per 0.05 seconds, so several
        /// spin bullets spawned together make one cue.
        /// </summary>
        private static float lastCue;

        internal static void Attach(GameObject bullet, int style)
        {
            if (bullet == null) return;
            // Reusing an existing component means a second Attach only changes style and keeps one
            // pair of sprites.
            var fx = bullet.GetComponent<SbSpinBallFx>() ?? bullet.AddComponent<SbSpinBallFx>();
            fx.style = style;
            fx.move = bullet.GetComponent<MoveTransform>();
            // Style 1 uses the nail sprite, the others the ball; each falls back to a built-in
            // sprite when the named one is missing.
            Sprite core = style == 1 ? (Fx.Sprite("sb_nail", 0.5f, 0.5f) ?? Visuals.StarSprite)
                                     : (Fx.Sprite("sb_ball", 0.5f, 0.5f) ?? Visuals.DotSprite);
            if (fx.ball == null)
                fx.ball = Fx.MakeSprite("SV_SbSpinBall", core, Color.white, 18, bullet.transform);
            if (fx.ring == null)
                fx.ring = Fx.MakeSprite("SV_SbSpinRing", Fx.RingSprite, Color.white, 17, bullet.transform);
            fx.ball.transform.localPosition = Vector3.zero;
            fx.ring.transform.localPosition = Vector3.zero;
            if (style == 1) fx.ball.color = SbColors.PaleGold;
            if (Cine.Now - lastCue > 0.05f)
            {
                lastCue = Cine.Now;
                Sfx.Play("sb_spin", 0.35f, style == 2 ? 0.8f : style == 1 ? 1.45f : 1.25f, 0f);
            }
        }

        private void Update()
        {
            if (ball == null) return;
            clock += Time.deltaTime;
            // Dividing by the bullet's world x scale keeps the sprites at a fixed world size
            // whatever the bullet's scale; near-zero scales fall back to 1.
            float parent = Mathf.Abs(transform.lossyScale.x) > 0.001f ? 1f / Mathf.Abs(transform.lossyScale.x) : 1f;
            float size = (style == 2 ? 1.25f : style == 1 ? 0.95f : 0.8f);

            // Without a MoveTransform the effects assume travel to the right.
            Vector2 v = move != null ? (Vector2)move.velocity : Vector2.right;

            if (style == 1)
            {
                // Golden Rotation: a golden nail pointing along travel, spinning about its axis.
                ball.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
                // The nail's height swings between 40% and 100% of its size with |cos(clock·45)|,
                // which reads as spinning about its long axis.
                ball.transform.localScale = new Vector3(size * parent, size * parent * (0.40f + 0.60f * Mathf.Abs(Mathf.Cos(clock * 45f))), 1f);
            }
            else
            {
                // Golden Spin / Ball Breaker: a tumbling sphere.
                ball.transform.rotation = Quaternion.Euler(0f, 0f, -clock * 1100f);
                ball.transform.localScale = new Vector3(size * parent, size * parent, 1f);
            }

            // The ring pulses ±15% around 1.6 times the ball size and is squashed to 45% height,
            // turning as an ellipse.
            float rs = size * 1.6f * parent * (1f + 0.15f * Mathf.Sin(clock * 25f));
            ring.transform.localScale = new Vector3(rs, rs * 0.45f, 1f);
            ring.transform.rotation = Quaternion.Euler(0f, 0f, clock * 600f);
            Color rc = style == 0 ? SbColors.SpinGreen : style == 1 ? SbColors.Gold : SbColors.PaleGold;
            ring.color = SbColors.A(rc, 0.75f);

            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                // Trail sparks every 0.03 seconds, thrown backward from the travel direction and
                // weaving side to side by up to 0.6 of the ball size.
                timer = 0.03f;
                Vector2 tail = v.sqrMagnitude > 0.01f ? v.normalized : Vector2.right;
                Vector2 side = new Vector2(-tail.y, tail.x);
                float off = size * 0.6f;
                Fx.Spark((Vector2)transform.position + side * Mathf.Sin(clock * 30f) * off, -tail * 3f + side * Mathf.Cos(clock * 30f) * 3f, 0.10f, SbColors.A(rc, 0.9f), 0.22f, 17);
            }
        }
    }

    // ---------------- Age status presentation (pale golden marks on the target) ----------------

    public class SbAgeFx : MonoBehaviour
    {
        private Player player;
        private float until, timer;

        /// <summary>
        /// Runs locally and, through RPC_Others, on the other clients; missing, dead or inactive
        /// targets are ignored.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void SbAgeFxRpc(int targetID, float seconds)
        {
            var p = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) return;
            var fx = p.GetComponent<SbAgeFx>() ?? p.gameObject.AddComponent<SbAgeFx>();
            fx.player = p;
            // Duration is clamped to 0.2–4 seconds and only ever extended, so a repeat hit never
            // shortens marks already showing.
            fx.until = Mathf.Max(fx.until, Cine.Now + Mathf.Clamp(seconds, 0.2f, 4f));
            // The opening ring and flash are drawn only when the body is visible.
            if (BodyVisibility.Visible(p))
            {
                Vector2 at = p.transform.position;
                Fx.Ring(at, 2.5f, 0.3f, SbColors.A(SbColors.Aged, 0.9f), 0.35f);
                Fx.Flash(at, 3f, SbColors.A(SbColors.PaleGold, 0.8f), 0.2f);
            }
        }

        private void Update()
        {
            // Removes itself once the time runs out or the player is gone.
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            timer -= Time.deltaTime;
            // While the body is hidden no sparks are drawn, but the end time still runs.
            if (timer > 0f || !BodyVisibility.Visible(player)) return;
            timer = 0.06f;
            Vector2 at = player.transform.position;
            float r = Players.Radius(player);
            // One falling spark per 0.06 seconds at a random point within the player's radius.
            Fx.Spark(at + UnityEngine.Random.insideUnitCircle * r, Vector2.down * UnityEngine.Random.Range(1f, 3f), 0.10f, SbColors.A(SbColors.Aged, 0.85f), 0.45f, 17);
        }

        /// <summary>
        /// Resetting the end time means a disabled component destroys itself on its next Update
        /// instead of resuming.
        /// </summary>
        private void OnDisable() => until = 0f;
    }
}
