using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // Tubular Bells. A gunloaded shot that flies as an inflating balloon; it gently homes on the
    // nearest enemy and pops on timeout, wall bounce or a hit. Any hit pops it into a burst of needles;
    // the owner's own pop volleys a ring of needles at the nearest enemy.
    public class SbTubularBells : MonoBehaviour
    {
        internal static readonly List<SbTubularBells> All = new List<SbTubularBells>();
        internal static int BalloonKind = -1;

        private Player player;
        private int count;

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            SbLive.Add();
        }

        private void Start() => Rearm();

        private void OnDestroy()
        {
            All.Remove(this);
            SbLive.Remove();
            // Disarming here stops a pending balloon shot outliving the component.
            if (player != null && BalloonKind >= 0) StandGun.Disarm(player, BalloonKind);
        }

        internal static void RegisterKind()
        {
            BalloonKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Tubular Balloon",
                DamageMult = Mathf.Clamp(SbMoreCfg.TbDamage.Value, 0.2f, 4.0f),
                SpeedMult = Mathf.Clamp(SbMoreCfg.TbSpeed.Value, 0.1f, 2.0f),
                Glow = new Color(1f, 0.55f, 0.6f, 0.55f),
                GlowSize = 1.1f,
                OnBullet = OnBalloonBullet,
                OnHit = OnBalloonHit,
            });
        }

        // A new round: rewind the barrage counter.
        internal static void RearmAll()
        {
            foreach (var tb in All) if (tb != null) tb.Rearm();
        }

        private void Rearm()
        {
            count = 0;
            // When every shot should be a balloon, arm the first shot now, because OnFired only
            // arms after a shot has fired.
            if (Mathf.Clamp(SbMoreCfg.TbEvery.Value, 1, 10) == 1) ArmNext();
        }

        private void ArmNext()
        {
            if (player == null || BalloonKind < 0 || player.data == null || !Players.IsLocal(player.data)) return;
            StandGun.Arm(player, BalloonKind, 1, 30f);
        }

        // A shot just fired: every TbEvery-th shot is a balloon, so arm it one shot ahead.
        internal void OnFired()
        {
            // Counting runs only on the local owner's client, which is also the only place arming
            // happens.
            if (player == null || player.data == null || !Players.IsLocal(player.data)) return;
            int every = Mathf.Clamp(SbMoreCfg.TbEvery.Value, 1, 10);
            count++;
            // The counter wraps at every; arming on every-1 primes the next shot. With every = 3
            // the counts go 1,2(arm),0, so every third shot is a balloon. With every = 1 the count
            // stays 0 = every-1, so it re-arms after each shot.
            if (count >= every) count = 0;
            if (count == every - 1) ArmNext();
        }

        private static void OnBalloonBullet(GameObject bullet, Player owner)
        {
            var mt = bullet.GetComponent<MoveTransform>();
            // With zero gravity the bullet floats instead of dropping.
            if (mt != null) mt.gravity = 0f;                              // a balloon floats; it does not drop
            if (bullet.GetComponent<SbBalloon>() == null) bullet.AddComponent<SbBalloon>().Init(owner);
            StandSpirit.Play(owner, "inflate", 0.45f, bullet.transform.forward, null);
            SbLog.Once("tb_balloon", "Tubular Bells: first balloon shot.");
        }

        private static void OnBalloonHit(Player owner, Player target, Vector2 point, GameObject bullet)
        {
            var b = bullet != null ? bullet.GetComponent<SbBalloon>() : null;
            // Marks the balloon popped so a later timeout or wall pop does not burst it a second
            // time.
            if (b != null) b.Popped = true;          // the pop is this hit, not a second enemy-centric burst
            Needles(owner, point, target);
        }

        // A burst of needles fanned around the pop point, aimed at the target.
        internal static void Needles(Player owner, Vector2 at, Player target)
        {
            if (owner == null) return;
            int n = Mathf.Clamp(SbMoreCfg.TbNeedles.Value, 0, 16);
            if (n <= 0) return;
            float dmg = Mathf.Max(0f, SbMoreCfg.TbNeedleDamage.Value) * SbAim.DamageScale(owner);
            // With no target given, aim at the nearest enemy within 30 units; if there is none,
            // aim upward.
            if (target == null) target = SbAim.Nearest(owner, at, 30f);
            Vector2 front = target != null ? (Vector2)target.transform.position - at : Vector2.up;
            // The spread is 360 - 360/n, so n needles are spaced evenly around the circle with no
            // overlap at the ends; 8 needles spread across 315 degrees.
            SbNeedleOrb.Volley(owner, SbNeedleKind.Needle, at, front, n, 360f - 360f / n,
                Mathf.Max(5f, SbMoreCfg.TbNeedleSpeed.Value), dmg, target, SbNeedleOrb.FlagPin);
            SbLog.Once("tb_pop", $"Tubular Bells: first balloon pop ({n} needles).");
        }
    }

    // The BARRAGE behavior riding a gunloaded bullet: inflates, homes gently, pops on timeout/wall/hit.
    public class SbBalloon : MonoBehaviour
    {
        internal bool Popped;
        private Player owner;
        private MoveTransform move;
        private SpriteRenderer skin;
        private float age, clock;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            skin = SbMoreSprites.Make("Balloon", SbMoreSprites.Balloon, Color.white, 17, transform);
            skin.transform.localPosition = Vector3.zero;
            LateUpdate();
        }

        private void Update()
        {
            if (move == null || owner == null) return;
            // Skips ageing and steering while held by time stop, so the pop timer pauses too.
            if (TimeStop.HeldMoves.Contains(move)) return;        // time stop
            float dt = TimeHandler.deltaTime;
            age += dt;
            if (age >= Mathf.Clamp(SbMoreCfg.TbPopSeconds.Value, 0.3f, 5f)) { Pop(); return; }
            Vector2 v = move.velocity;
            // Near-stationary balloons are not steered, because a tiny velocity gives an
            // unreliable angle.
            if (v.magnitude < 0.5f) return;
            Player target = SbAim.Nearest(owner, transform.position, 40f);
            if (target == null) return;
            Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
            float angle = Vector2.SignedAngle(v, to);
            float allowed = Mathf.Max(0f, SbMoreCfg.TbTurnRate.Value) * dt;
            // The turn is capped at TbTurnRate degrees per second; at 90 deg/s and dt 0.02 it
            // turns at most 1.8 degrees per frame.
            float rad = Mathf.Clamp(angle, -allowed, allowed) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            // A 2D rotation of the velocity keeps the speed and the z component unchanged.
            move.velocity = new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, move.velocity.z);
        }

        private void Pop()
        {
            if (Popped) return;
            // Only the owner's client throws needles on timeout; other clients show the burst
            // only.
            Burst(owner != null && owner.data != null && Players.IsLocal(owner.data));
            Destroy(gameObject);
        }

        // A wall bounce is one more way the balloon goes off: with control set it pops into the
        // caster's own needle volley; otherwise it just bursts without needles.
        internal void WallPop(bool control)
        {
            if (Popped) return;
            Burst(control);
            Destroy(gameObject);
        }

        private void Burst(bool throwNeedles)
        {
            Popped = true;
            Vector2 at = transform.position;
            if (throwNeedles && owner != null) SbTubularBells.Needles(owner, at, null);
            Fx.Flash(at, 2f, SbColors.A(SbColors.Balloon, 0.8f), 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 4f, 10f, SbColors.A(SbColors.Iron, 0.95f), 0.25f, 0.1f);
            Sfx.Play("sb_pop", 0.9f, UnityEngine.Random.Range(0.95f, 1.10f), 0f);
        }

        private void LateUpdate()
        {
            if (skin == null) return;
            clock += Time.deltaTime;
            skin.transform.rotation = Quaternion.Euler(0f, 0f, 10f * Mathf.Sin(clock * 5f));
            // Cancels the bullet's scale so the balloon keeps a steady world size, guarded against
            // zero.
            float inv = 1f / Mathf.Max(0.001f, Mathf.Abs(transform.lossyScale.x));
            float inflate = 1.25f * inv * (1f + 0.06f * Mathf.Sin(clock * 9f));
            skin.transform.localScale = new Vector3(inflate, inflate, 1f);
        }
    }
}
