/*
 * Keeps a lucky compass direction for one player; the owning client moves it on a timer and
 * broadcasts it, so every client holds the same Point. On the owner, Update picks a new direction
 * and sends it through BzDdPointRpc, which sets Point on each machine and plays the cue.
 * DrawCompass then eases the drawn pointer toward that direction. When a shot leaves, OnBullet
 * scales its damage and speed by the angle between the shot and Point, and tags lucky shots with
 * BzLuckyTrail.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Dragon's Dream: the lucky direction moves on a timer, and a shot leaving almost exactly along it gets buffed (with a chime).
    /// A shot moving against it is dampened.
    /// </summary>
    public class BzDragonsDream : Technique
    {
        /// <summary>
        /// Registry of live instances, filled in Awake and emptied in OnDestroy, which RearmAll
        /// walks.
        /// </summary>
        internal static readonly System.Collections.Generic.List<BzDragonsDream> All = new System.Collections.Generic.List<BzDragonsDream>();

        /// <summary>
        /// Index 0 to 7 of the lucky direction, in 45-degree steps counterclockwise from +x; only
        /// BzDdPointRpc writes it, and that includes the owner.
        /// </summary>
        internal int Point;
        /// <summary>
        /// Time.time at which the owner next moves the direction; a value of zero makes the next
        /// Update shift at once.
        /// </summary>
        float nextShift;
        /// <summary>
        /// Angle in degrees at which the pointer is drawn; it trails Point*45 so the pointer turns
        /// instead of jumping.
        /// </summary>
        float shownAngle;
        float clock;
        bool shownSet;
        /// <summary>
        /// Frame of the last lucky chime; it starts at -1 so the first lucky shot always plays.
        /// </summary>
        int luckyFrame = -1;
        SpriteRenderer ring, pointer, bad;

        protected override void Awake() { base.Awake(); All.Add(this); BzLive.Add(); }
        void OnDestroy() { All.Remove(this); BzLive.Remove(); DestroyVisuals(); }
        internal static void RearmAll() { foreach (var d in All) if (d != null) d.nextShift = 0f; }

        /// <summary>Eight directions, multiplayer-wide.</summary>
        internal static Vector2 Dir(int point)
        {
            // Mathf.Repeat wraps any int into 0..8, so point 2 gives 90 degrees, which is (0, 1),
            // and both 9 and -7 give 45 degrees.
            float a = Mathf.Repeat(point, 8) * 45f * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
        }

        void Update()
        {
            // Only the owning client moves the direction, and only while alive and not frozen;
            // other clients learn it from the RPC and only draw.
            if (IsLocal && Alive && Time.time >= nextShift && !TimeStop.IsFrozen(player))
            {
                nextShift = Time.time + Mathf.Clamp(BzCfg.DdShiftSeconds.Value, 1f, 10f);
                // Random.Range(1, 8) on ints returns 1 to 7, so the new point always differs from
                // the current one: from 6 with a roll of 3, (6+3)%8 = 1.
                int to = (Point + UnityEngine.Random.Range(1, 8)) % 8;
                // Called directly first, so the owner's Point and effects update without waiting
                // on the network.
                BzDdPointRpc(player.playerID, to);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(BzDragonsDream), nameof(BzDdPointRpc), player.playerID, to);
                BzLog.Once("dd_shift", "Dragon's Dream: the lucky direction moved for the first time.");
            }
            DrawCompass();
        }

        [UnboundRPC]
        public static void BzDdPointRpc(int ownerID, int point)
        {
            var p = Players.ById(ownerID);
            // Returns quietly for an unknown ID or for a player without this technique.
            var dd = p != null ? p.GetComponent<BzDragonsDream>() : null;
            if (dd == null) return;
            // Clamped so that any incoming value still gives one of the eight directions.
            dd.Point = Mathf.Clamp(point, 0, 7);
            if (p.gameObject.activeInHierarchy && BodyVisibility.Visible(p))
            {
                Fx.Star((Vector2)p.transform.position + Dir(dd.Point) * 2.2f, 1.1f, BzColors.A(BzColors.Lucky, 0.95f), 0.3f);
                Sfx.Play("bz_lucky", 0.45f, UnityEngine.Random.Range(1.1f, 1.25f));
            }
        }

        /// <summary>The direction check: a shot along the lucky direction is buffed, one against it is dampened.</summary>
        internal void OnBullet(GameObject bullet)
        {
            var move = bullet.transform.forward;
            // Skips a bullet whose forward axis lies nearly along z, since no 2D direction can be
            // read from it.
            if (((Vector2)move).sqrMagnitude < 0.01f) return;
            // Vector2.Angle gives 0 to 180 degrees between the flattened forward axis and the
            // lucky direction.
            float off = Vector2.Angle(move, Dir(Point));
            float cone = Mathf.Clamp(BzCfg.DdCone.Value, 5f, 90f);
            var hit = bullet.GetComponent<ProjectileHit>();
            // With a cone of 20, offsets up to 20 are lucky, 160 and over are unlucky, and the
            // band between is left alone; at the maximum cone of 90, every shot falls into one of
            // the two branches.
            if (off <= cone)
            {
                if (hit != null) hit.damage *= Mathf.Clamp(BzCfg.DdLuckyDamage.Value, 0.5f, 4f);
                var mt = bullet.GetComponent<MoveTransform>();
                float spd = Mathf.Clamp(BzCfg.DdLuckySpeed.Value, 0.3f, 3f);
                if (mt != null)
                {
                    // Scales whichever motion the bullet uses: its velocity once it has one,
                    // otherwise the localForce it will start from.
                    if (mt.velocity.sqrMagnitude > 0.01f) mt.velocity *= spd; else mt.localForce *= spd;
                }
                StandGun.AddGlow(bullet, BzColors.A(BzColors.Lucky, 0.75f), 1.0f);
                if (bullet.GetComponent<BzLuckyTrail>() == null) bullet.AddComponent<BzLuckyTrail>();
                // At most one chime per frame, so a burst of pellets does not stack it.
                if (luckyFrame != Time.frameCount) { luckyFrame = Time.frameCount; Sfx.Play("bz_lucky", 0.7f, UnityEngine.Random.Range(0.95f, 1.05f)); }
                BzLog.Once("dd_lucky", "Dragon's Dream: first lucky shot.");
            }
            else if (off >= 180f - cone)
            {
                // The unlucky multiplier can reach 0, which removes the shot's damage entirely.
                if (hit != null) hit.damage *= Mathf.Clamp(BzCfg.DdUnluckyDamage.Value, 0f, 1.5f);
                StandGun.AddGlow(bullet, new Color(0.4f, 0.35f, 0.5f, 0.5f), 0.7f);
                BzLog.Once("dd_unlucky", "Dragon's Dream: first unlucky shot.");
            }
        }

        /// <summary>The compass shows where the lucky way is (a ring with one pointer, and a dot on the unlucky side).</summary>
        void DrawCompass()
        {
            if (player == null) return;
            bool show = Alive && BodyVisibility.Visible(player);
            // Hides the sprites while the player is dead or not visible, and defers building them
            // until they are first needed.
            if (!show) { SetVisible(false); return; }
            if (ring == null) BuildVisuals();
            SetVisible(true);
            clock += Time.deltaTime;
            float want = Point * 45f;
            // The first drawn frame snaps to the current direction instead of sweeping round from
            // 0.
            if (!shownSet) { shownAngle = want; shownSet = true; }
            // MoveTowardsAngle turns the short way at 540 degrees per second, so a half-turn of
            // 180 degrees takes a third of a second.
            shownAngle = Mathf.MoveTowardsAngle(shownAngle, want, 540f * Time.deltaTime);
            // The sprites are children of this transform, so sizes are divided by its x scale to
            // stay fixed in world units; the 0.01 floor avoids dividing by zero.
            float inv = 1f / Mathf.Max(0.01f, transform.localScale.x);
            float r = Players.Radius(player) * inv;
            // The ring's diameter is 5.2 radii, so its edge sits at 2.6 radii, where the pointer
            // and the unlucky dot are placed.
            float d = r * 5.2f;
            ring.transform.localScale = new Vector3(d, d, 1f);
            ring.transform.localRotation = Quaternion.Euler(0, 0, clock * 12f);
            // Alpha pulses between 0.26 and 0.38 while the ring turns at 12 degrees per second.
            ring.color = BzColors.A(BzColors.Jade, 0.32f + 0.06f * Mathf.Sin(clock * 3f));
            var dir = new Vector2(Mathf.Cos(shownAngle * Mathf.Deg2Rad), Mathf.Sin(shownAngle * Mathf.Deg2Rad));
            pointer.transform.localPosition = dir * r * 2.6f;
            pointer.transform.localRotation = Quaternion.Euler(0, 0, shownAngle);
            float ps = inv * (0.75f + 0.08f * Mathf.Sin(clock * 9f));
            pointer.transform.localScale = new Vector3(ps, ps, 1f);
            // The dot sits opposite the pointer and marks the unlucky direction.
            bad.transform.localPosition = -dir * r * 2.6f;
            float bs = inv * 0.35f;
            bad.transform.localScale = new Vector3(bs, bs, 1f);
        }

        void BuildVisuals()
        {
            ring = BzSprites.Make("DdCompass", BzSprites.Compass, BzColors.A(BzColors.Jade, 0.35f), 4, transform);
            pointer = BzSprites.Make("DdPointer", Visuals.StarSprite, BzColors.A(BzColors.Lucky, 0.95f), 18, transform);
            bad = BzSprites.Make("DdUnlucky", Visuals.DotSprite, new Color(0.55f, 0.2f, 0.3f, 0.6f), 17, transform);
        }

        /// <summary>
        /// The null checks let this run before BuildVisuals has made any sprite.
        /// </summary>
        void SetVisible(bool on)
        {
            if (ring != null) ring.enabled = on;
            if (pointer != null) pointer.enabled = on;
            if (bad != null) bad.enabled = on;
        }

        void DestroyVisuals()
        {
            // The sprites hang under this object's transform, so they are removed here in case
            // only this component is destroyed.
            if (ring != null) Destroy(ring.gameObject);
            if (pointer != null) Destroy(pointer.gameObject);
            if (bad != null) Destroy(bad.gameObject);
        }
    }

    /// <summary>A streak of sparks behind a lucky bullet, thrown back against its velocity.</summary>
    public class BzLuckyTrail : MonoBehaviour
    {
        float timer;
        MoveTransform move;

        void Start() { move = GetComponent<MoveTransform>(); }
        void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // Emits one spark every 0.03 seconds; timer starts at 0, so the first frame already
            // emits.
            timer = 0.03f;
            var v = move != null ? (Vector2)move.velocity : Vector2.zero;
            // Sparks are thrown opposite the velocity; a nearly still bullet gets no backward
            // push, only the random drift.
            var back = v.sqrMagnitude > 0.01f ? -v.normalized : Vector2.zero;
            Fx.Spark((Vector2)transform.position + back * 0.2f, back * 2f + UnityEngine.Random.insideUnitCircle,
                0.12f, BzColors.A(UnityEngine.Random.value < 0.5f ? BzColors.Lucky : BzColors.Jade, 0.9f), 0.25f, 16);
        }
    }
}
