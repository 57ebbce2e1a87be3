/*
 * GwKickedBullet sits on a bullet and redirects it toward enemies in timed kicks, then bends its
 * velocity toward the current target each frame for a while. Init sets the kick budget and first
 * delay. Update runs Kick once nextAt passes and Guide while guideUntil is ahead, and both aim
 * through Lead, which raises the aim to make up for gravity. Pass reuses the same fields to
 * retarget a bullet for a new shooter. Formation bullets use fixed 0.06s gaps, get no per-kick
 * damage change and home without end. GwFormation serves as a marker component that the lucky-shot
 * code checks on the owner.
 */
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    /// <summary>Turns a bullet toward enemies with a series of kicks and steers it afterwards.</summary>
    public class GwKickedBullet : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private MoveTransform move;
        private ProjectileHit hit;
        /// <summary>
        /// Kicks still to run; Kick stops being called once this reaches 0.
        /// </summary>
        private int kicksLeft;
        /// <summary>
        /// Kicks done so far. While it is 0, the next kick uses first-kick rules for targeting,
        /// speed and damage.
        /// </summary>
        private int kickNo;
        private bool formation;
        /// <summary>
        /// Time of Init; a kick that finds no target gives up 0.8s after this.
        /// </summary>
        private float born;
        private float nextAt;
        /// <summary>
        /// Homing runs while Now is below this time.
        /// </summary>
        private float guideUntil;
        /// <summary>
        /// Highest turn rate for Guide, in degrees per second.
        /// </summary>
        private float turn;

        internal void Init(Player shooter, int kicks, bool isFormation)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            hit = GetComponent<ProjectileHit>();
            born = Cutscene.Cine.Now;
            // The OR means a second Init cannot switch formation mode off.
            formation = isFormation || formation;
            // The larger of the existing and requested budgets is kept, clamped to 1..12, so a
            // later Init never shrinks it.
            kicksLeft = Mathf.Clamp(Mathf.Max(kicksLeft, kicks), 1, 12);
            nextAt = born + Mathf.Clamp(GwCfg.SpDelay.Value, 0.02f, 0.5f);
            turn = Mathf.Max(0f, formation ? GwCfg.PfTurn.Value : GwCfg.SpTurn.Value);
        }

        /// <summary>Hands the bullet to another shooter and sends it at the nearest enemy.</summary>
        internal void Pass(Player shooter, float damageMult)
        {
            owner = shooter;
            if (move == null) move = GetComponent<MoveTransform>();
            if (hit == null) hit = GetComponent<ProjectileHit>();
            // These fallbacks fill in state when Pass runs on a bullet that Init never set up.
            if (born <= 0f) born = Cutscene.Cine.Now;
            if (turn <= 0f) turn = Mathf.Max(0f, GwCfg.SpTurn.Value);
            if (move == null) return;
            Vector2 pos = transform.position;
            // The search radius is 1.5 times the kick range, so at least 4.5.
            Player next = GwAim.Nearest(owner, pos, Mathf.Max(3f, GwCfg.SpRange.Value) * 1.5f, false, default(Vector2), -2f, false);
            if (next == null) return;
            target = next;
            // Speed is at least 30, so a slow bullet still leaves at a usable speed.
            float speed = Mathf.Max(((Vector2)move.velocity).magnitude, 30f);
            Vector2 dir = Lead(pos, next.transform.position, speed);
            move.velocity = new Vector3(dir.x * speed, dir.y * speed, move.velocity.z);
            if (hit != null) hit.damage *= Mathf.Max(0.1f, damageMult);
            // Setting kickNo to at least 1 makes any later kick follow the later-kick rules.
            kickNo = Mathf.Max(kickNo, 1);
            // A passed normal bullet gets no further kicks and only homes; a formation bullet
            // keeps its remaining kicks.
            if (!formation) kicksLeft = 0;
            guideUntil = Mathf.Max(guideUntil, Cutscene.Cine.Now + 1.2f);
            KickFx(pos, dir);
        }

        private void Update()
        {
            // Without a mover or owner there is nothing to steer, so only this component is
            // removed and the bullet stays.
            if (move == null || owner == null)
            {
                Destroy(this);
                return;
            }
            // Bullets held by time stop neither kick nor turn until released.
            if (TimeStop.HeldMoves.Contains(move)) return;
            float now = Cutscene.Cine.Now;
            if (kicksLeft > 0 && now >= nextAt) Kick(now);
            if (now < guideUntil) Guide();
        }

        private void Kick(float now)
        {
            Vector2 pos = transform.position;
            Vector2 vel = move.velocity;
            float speed = vel.magnitude;
            // A bullet that has nearly stopped is skipped without rescheduling, so the kick is
            // retried the next frame.
            if (speed < 1f) return;
            float range = Mathf.Max(3f, GwCfg.SpRange.Value);
            // The first kick of a normal shot passes the current velocity and 0.17 to
            // GwAim.Nearest; later kicks and formation kicks pass no direction and -2.
            Player next = kickNo == 0 && !formation
                ? GwAim.Nearest(owner, pos, range, false, vel, 0.17f, false)
                : GwAim.Nearest(owner, pos, range, false, default(Vector2), -2f, false);
            if (next == null)
            {
                // With no target, the kick is retried every 0.05s until 0.8s after Init, then the
                // remaining kicks are dropped.
                if (now - born > 0.8f)
                {
                    kicksLeft = 0;
                    return;
                }
                nextAt = now + 0.05f;
                return;
            }
            target = next;
            // Only the first kick changes speed, clamped to 0.5..3 times. For example, 40 with a
            // factor of 1.5 becomes 60.
            float kickSpeed = kickNo == 0 ? speed * Mathf.Clamp(GwCfg.SpKickSpeed.Value, 0.5f, 3f) : speed;
            Vector2 dir = Lead(pos, next.transform.position, kickSpeed);
            move.velocity = new Vector3(dir.x * kickSpeed, dir.y * kickSpeed, move.velocity.z);
            // The first kick scales damage by SpKickDamage, at least 0.1; each later kick
            // multiplies by 1 plus BrDamagePerKick. With 0.2, the second and third kicks give 1.2
            // and then 1.44 times.
            if (hit != null && !formation)
                hit.damage *= kickNo == 0 ? Mathf.Max(0.1f, GwCfg.SpKickDamage.Value) : 1f + Mathf.Max(0f, GwCfg.BrDamagePerKick.Value);
            kickNo++;
            kicksLeft--;
            nextAt = now + (formation ? 0.06f : Mathf.Clamp(GwCfg.BrGap.Value, 0.05f, 1f));
            // Formation bullets home until the bullet is gone; others home for 0 to 2 seconds
            // after each kick.
            guideUntil = formation ? float.MaxValue : now + Mathf.Clamp(GwCfg.SpHoming.Value, 0f, 2f);
            KickFx(pos, dir);
        }

        private void KickFx(Vector2 pos, Vector2 dir)
        {
            // In formation, kick n places its pistol at n times 60 degrees, so six kicks go around
            // a full circle.
            float angle = formation ? kickNo * 60f * Mathf.Deg2Rad : UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            Vector2 from = pos + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 0.7f;
            Fx.Drift(GwSprites.Pistol, from, (pos - from) * 2.5f - dir * 3f, 0.42f, Color.white, 0.32f, UnityEngine.Random.Range(-200f, 200f), 21);
            Fx.Beam(from, pos, 0.07f, GwColors.A(GwColors.Brass, 0.7f), 0.08f);
            Fx.Star(pos, formation ? 1f : 0.75f, GwColors.A(GwColors.PaleGold, 0.85f), 0.16f);
            Fx.Sparks(pos, dir, 50f, 4, 6f, 12f, GwColors.A(GwColors.Brass, 0.9f), 0.18f, 0.08f);
            // In formation, pitch rises by 0.05 with each kick.
            Sfx.Play("gw_kick", 0.3f, UnityEngine.Random.Range(1f, 1.25f) + (formation ? kickNo * 0.05f : 0f), 0f);
        }

        /// <summary>Direction to aim at, raised to allow for the bullet's drop.</summary>
        private Vector2 Lead(Vector2 from, Vector2 to, float speed)
        {
            Vector2 delta = to - from;
            float dist = delta.magnitude;
            // Returns zero when the target is within 0.01; Guide skips zero aims.
            if (dist < 0.01f) return Vector2.zero;
            if (move != null && move.gravity > 0f && speed > 1f)
            {
                // Flight time is distance over speed, and the aim rises by 0.5 times gravity times
                // multiplier times flight squared, capped at half the distance. For example,
                // distance 10 at speed 20 gives 0.5s; gravity 30 and multiplier 1 give a raise of
                // 3.75, under the cap of 5.
                float flight = dist / speed;
                delta.y += Mathf.Min(0.5f * move.gravity * Mathf.Max(0.1f, move.multiplier) * flight * flight, dist * 0.5f);
            }
            return delta.normalized;
        }

        private void Guide()
        {
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy) return;
            float dt = Time.deltaTime;
            Vector2 vel = move.velocity;
            if (vel.sqrMagnitude < 1f || dt <= 0f) return;
            Vector2 want = Lead(transform.position, target.transform.position, vel.magnitude);
            if (want.sqrMagnitude < 0.0001f) return;
            // The signed angle to the desired direction is clamped to turn times dt. At turn 360
            // and dt 0.016, that is at most 5.76 degrees per frame.
            float step = Mathf.Clamp(Vector2.SignedAngle(vel, want), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(step);
            float sin = Mathf.Sin(step);
            // This is a plain 2D rotation, so speed is kept and only direction changes.
            move.velocity = new Vector3(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos, move.velocity.z);
        }
    }

    public class GwBulletRelay : MonoBehaviour
    {
    }

    public class GwFormation : MonoBehaviour
    {
    }
}
