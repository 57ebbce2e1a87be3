/*
 * Makes a player's gun fire a steering balloon every few shots, and the balloon bursts into
 * needles. RegisterKind adds the balloon as a StandGun kind: its bullet hook attaches a BzBalloon
 * and its hit hook throws needles. BalloonKind stays -1 until registration, and the arming and
 * disarming paths check for that. Each BzTubularBells counts the local player's shots in OnFired
 * and arms the kind one shot ahead. A BzBalloon ages, turns toward the nearest enemy and bursts on
 * a timeout or a wall, and its Popped flag keeps it from throwing needles twice.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>Tubular Bells: every Nth shot fires a balloon that steers toward enemies, throwing needles
    /// on a hit or when it pops after a few seconds.</summary>
    public class BzTubularBells : MonoBehaviour
    {
        internal static readonly List<BzTubularBells> All = new List<BzTubularBells>();
        internal static int BalloonKind = -1;
        private Player player;
        /// <summary>
        /// Shots since the last balloon, kept between 0 and every − 1.
        /// </summary>
        private int count;

        private void Awake() { player = GetComponent<Player>(); All.Add(this); BzLive.Add(); }
        private void Start() => Rearm();
        private void OnDestroy()
        {
            All.Remove(this); BzLive.Remove();
            // Leaves no balloon armed on the gun once this component is gone.
            if (player != null && BalloonKind >= 0) StandGun.Disarm(player, BalloonKind);
        }

        internal static void RegisterKind()
        {
            BalloonKind = StandGun.Register(new StandGun.Kind
            {
                Name = "Tubular Balloon",
                DamageMult = Mathf.Clamp(BzCfg.TbDamage.Value, 0.2f, 4f),
                SpeedMult = Mathf.Clamp(BzCfg.TbSpeed.Value, 0.1f, 2f),
                Glow = new Color(1f, 0.55f, 0.6f, 0.55f), GlowSize = 1.1f,
                OnBullet = OnBalloonBullet, OnHit = OnBalloonHit,
            });
        }

        internal static void RearmAll() { foreach (var b in All) if (b != null) b.Rearm(); }
        private void Rearm()
        {
            count = 0;
            // With TbEvery at 1 every shot is a balloon, so the first one is armed up front; for
            // larger values OnFired arms it later.
            if (Mathf.Clamp(BzCfg.TbEvery.Value, 1, 10) == 1) ArmNext();
        }
        private void ArmNext()
        {
            // Only the local player's client arms the kind.
            if (player == null || BalloonKind < 0 || player.data == null || !Players.IsLocal(player.data)) return;
            StandGun.Arm(player, BalloonKind, 1, 30f);
        }
        internal void OnFired()
        {
            if (player == null || player.data == null || !Players.IsLocal(player.data)) return;
            int every = Mathf.Clamp(BzCfg.TbEvery.Value, 1, 10);
            count++;
            // The counter wraps and arms one shot early so that the following shot carries the
            // balloon. For example, with every 3 the count goes 1, 2 (arm), then wraps to 0, so
            // shots 3, 6 and 9 are balloons. With every 1, each shot wraps to 0 and arms the next.
            if (count >= every) count = 0;
            if (count == every - 1) ArmNext();
        }

        private static void OnBalloonBullet(GameObject bullet, Player owner)
        {
            var move = bullet.GetComponent<MoveTransform>();
            // With no gravity the balloon keeps its launch line unless it is steered.
            if (move != null) move.gravity = 0f;
            // The guard stops a bullet from getting a second balloon.
            if (bullet.GetComponent<BzBalloon>() == null) bullet.AddComponent<BzBalloon>().Init(owner);
            BzLog.Once("tb_balloon", "Tubular Bells: first balloon shot.");
        }

        private static void OnBalloonHit(Player owner, Player target, Vector2 point, GameObject bullet)
        {
            var b = bullet != null ? bullet.GetComponent<BzBalloon>() : null;
            // Marking it popped stops the later timeout or wall burst from throwing a second set
            // of needles.
            if (b != null) b.Popped = true;
            Needles(owner, point, target);
        }

        /// <summary>Throw needles: aimed at the hit target if any, otherwise evenly in a ring.</summary>
        internal static void Needles(Player owner, Vector2 at, Player target)
        {
            if (owner == null) return;
            int n = Mathf.Clamp(BzCfg.TbNeedles.Value, 0, 16);
            if (n <= 0) return;
            float dmg = Mathf.Max(0f, BzCfg.TbNeedleDamage.Value) * BzNet.Scale(owner);
            // With no hit target, the nearest enemy within 30 units is aimed at, or straight up if
            // there is none.
            if (target == null) target = BzAim.Nearest(owner, at, 30f, false);
            var aim = target != null ? (Vector2)target.transform.position - at : Vector2.up;
            // The spread is 360 − 360/n degrees, e.g. 315 for 8 needles, so if the volley spaces
            // needles end to end across it, the last and first also sit 45 degrees apart around
            // the full circle.
            BzOrb.Volley(owner, BzOrbKind.Needle, at, aim, n, 360f - 360f / n,
                Mathf.Max(5f, BzCfg.TbNeedleSpeed.Value), dmg, target);
            BzLog.Once("tb_pop", $"Tubular Bells: first balloon pop ({n} needles).");
        }
    }

    /// <summary>The balloon bullet: drifts, gently turning toward the nearest enemy, popping after a
    /// few seconds or on a wall.</summary>
    public class BzBalloon : MonoBehaviour
    {
        /// <summary>
        /// Set once the balloon has burst or hit, after which no path throws needles again.
        /// </summary>
        internal bool Popped;
        private Player owner;
        private MoveTransform move;
        private SpriteRenderer skin;
        private float age;
        private float clock;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            skin = BzSprites.Make("Balloon", BzSprites.Balloon, Color.white, 17, transform);
            skin.transform.localPosition = Vector3.zero;
            // Applies the sway and scale at once so the sprite looks right on its first frame.
            LateUpdate();
        }

        private void Update()
        {
            if (move == null || owner == null) return;
            // Balloons held by a time stop or by BzKraftHold neither age nor steer.
            if (TimeStop.HeldMoves.Contains(move) || BzKraftHold.Hanging.Contains(move)) return;
            float dt = TimeHandler.deltaTime;
            age += dt;
            // The pop time is clamped to 0.3–5 seconds.
            if (age >= Mathf.Clamp(BzCfg.TbPopSeconds.Value, 0.3f, 5f)) { Pop(); return; }
            var v = (Vector2)move.velocity;
            // A near-zero velocity has no usable heading to rotate, so the balloon is not steered.
            if (v.magnitude < 0.5f) return;
            var target = BzAim.Nearest(owner, transform.position, 40f, false);
            if (target == null) return;
            var desired = (Vector2)target.transform.position - (Vector2)transform.position;
            float angle = Vector2.SignedAngle(v, desired);
            // The turn per frame is capped, e.g. a rate of 90 degrees per second at dt 0.02 allows
            // at most 1.8 degrees; the rotation keeps speed and changes only direction.
            float maxTurn = Mathf.Max(0f, BzCfg.TbTurnRate.Value) * dt;
            float rad = Mathf.Clamp(angle, -maxTurn, maxTurn) * Mathf.Deg2Rad;     // standard 2-D rotation
            float c = Mathf.Cos(rad), s = Mathf.Sin(rad);
            move.velocity = new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, move.velocity.z);
        }

        /// <summary>
        /// A timeout burst throws needles only on the owner's local client, while every client
        /// shows the burst and removes the bullet.
        /// </summary>
        private void Pop() { if (!Popped) { Burst(owner != null && owner.data != null && Players.IsLocal(owner.data)); Destroy(gameObject); } }
        internal void WallPop(bool control) { if (!Popped) { Burst(control); Destroy(gameObject); } }

        private void Burst(bool throwNeedles)
        {
            Popped = true;
            var at = (Vector2)transform.position;
            if (throwNeedles && owner != null) BzTubularBells.Needles(owner, at, null);
            Fx.Flash(at, 2f, BzColors.A(BzColors.Balloon, 0.8f), 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 4f, 10f, BzColors.A(BzColors.Iron, 0.95f), 0.25f, 0.1f);
            Sfx.Play("bz_pop", 0.9f, Random.Range(0.95f, 1.1f));
        }

        private void LateUpdate()
        {
            if (skin == null) return;
            clock += Time.deltaTime;
            skin.transform.rotation = Quaternion.Euler(0f, 0f, 10f * Mathf.Sin(clock * 5f));
            // Divides out the bullet's own scale so the sprite's world size stays about 1.25 with
            // a 6% pulse, e.g. a bullet scale of 0.5 gives a local scale of 2.5; the 0.001 floor
            // avoids dividing by zero.
            float keep = 1f / Mathf.Max(0.001f, Mathf.Abs(transform.lossyScale.x));
            float pulse = 1.25f * keep * (1f + 0.06f * Mathf.Sin(clock * 9f));
            skin.transform.localScale = new Vector3(pulse, pulse, 1f);
        }
    }
}
