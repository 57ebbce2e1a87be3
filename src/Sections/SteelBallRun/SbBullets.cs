/*
 * Holds the Harmony patches and bullet components for this section's guns. The setup postfix on
 * ApplyProjectileStats picks the markers each projectile gets: a Tusk nail by tier, or the tier-4
 * nail for Act 4, plus a hunting component for Scary Monsters. The hit postfix reads those markers
 * when a hit lands. The attack postfix counts the local owner's trigger pulls for the Golden
 * Rotation. The three steering components work the same way: they pick a target again on a timer,
 * then turn the velocity by at most their turn rate times the frame time.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    // ---------------------------------------------------------- the fingernail bullet
    // Attached to the projectile as it is spawned, so it is on every copy that travels.
    public class SbNailBullet : MonoBehaviour
    {
        /// <summary>
        /// Defaults to 1 until Init sets the real tier.
        /// </summary>
        internal int Tier = 1;

        internal void Init(int tier)
        {
            Tier = tier;
            SbNailFx.Dress(gameObject, tier);
            SbLog.Once("nail_bullet", "Tusk Act " + tier + ": nail attached to a bullet for the first time.");
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    static class SbBulletSetupPatch
    {
        /// <summary>
        /// Patches Gun.ApplyProjectileStats; each guarded step checks for an existing component, so
        /// a projectile is never given the same marker twice.
        /// </summary>
        static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            Player p = __instance.player;
            try
            {
                int tier = SbTusk.Tier(p);
                bool act4 = SbTusk.Act4Rides(p);
                // Normal nail path: only when Act 4 is not riding and the player has a positive
                // Tusk tier.
                if (!act4 && tier > 0 && obj.GetComponent<SbNailBullet>() == null)
                {
                    obj.AddComponent<SbNailBullet>().Init(tier);
                    var hit = obj.GetComponent<ProjectileHit>();
                    // The nail damage multiplier is applied only when damageM is 1 within 1e-6;
                    // any other damageM leaves the damage as set.
                    if (hit != null && Mathf.Abs(damageM - 1f) < 0.000001f) hit.damage *= SbTusk.NailMult;
                    Transform muzzle = __instance.shootPosition;
                    // Without a shoot position the shot axis defaults to the right, and the muzzle
                    // effect uses the projectile's own position.
                    Vector2 axis = muzzle != null ? (Vector2)muzzle.forward : Vector2.right;
                    SbTusk.ShotClip(p, axis, tier);
                    SbNailFx.Muzzle(p, muzzle != null ? (Vector2)muzzle.position : (Vector2)obj.transform.position, axis, tier);
                }
                else if (act4 && obj.GetComponent<SbNailBullet>() == null)
                {
                    // Tusk Act 4: every shot carries the top-tier nail
                    obj.AddComponent<SbNailBullet>().Init(4);
                    // Same muzzle handling as the normal path, fixed at tier 4.
                    Transform muzzle = __instance.shootPosition;
                    Vector2 axis = muzzle != null ? (Vector2)muzzle.forward : Vector2.right;
                    SbTusk.ShotClip(p, axis, 4);
                    SbNailFx.Muzzle(p, muzzle != null ? (Vector2)muzzle.position : (Vector2)obj.transform.position, axis, 4);
                }
                // Scary Monsters: the shot hunts.
                if (SbScary.Hunting(p) && obj.GetComponent<SbRaptorBullet>() == null)
                    obj.AddComponent<SbRaptorBullet>().Init(p);
            }
            catch (System.Exception e) { SbLog.Warn("bullet_setup", "Bullet setup failed: " + e.Message); }
        }
    }

    // ---------------------------------------------------------- hits: spins, holes, nails
    // Nail effects act only on the machine that controls the hit (hasControl), so a hole or
    // a drill is never spawned twice.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    static class SbBulletHitPatch
    {
        /// <summary>
        /// Impact visuals for a spinning nail run on every machine, before the control check. Nail
        /// gameplay runs only where ___hasControl is true.
        /// </summary>
        static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 hitNormal,
            Vector2 vel, int viewID, bool wasBlocked)
        {
            if (__instance == null) return;
            var spin = __instance.GetComponent<SbNailSpin>();
            if (spin != null)
            {
                try { SbNailFx.Impact(hitPoint, spin.Tier); }
                catch (System.Exception e) { SbLog.Warn("nail_impact", "Nail impact fx failed: " + e.Message); }
            }

            var nail = __instance.GetComponent<SbNailBullet>();
            if (nail == null || !___hasControl) return;
            Player owner = __instance.ownPlayer;
            if (owner == null) return;
            try
            {
                Player target = null;
                // A viewID of −1 means no PhotonView was hit, so the target stays null.
                if (viewID != -1)
                {
                    PhotonView view = PhotonView.Find(viewID);
                    target = view != null ? view.GetComponent<Player>() : null;
                }
                // Hitting no player counts as a miss and hands the hit point and normal to the
                // miss handler.
                if (target == null) { SbTusk.OnNailMiss(owner, hitPoint, hitNormal, nail.Tier); return; }
                // Blocked hits and hits on non-enemies do nothing further.
                if (wasBlocked || !SbAim.IsEnemy(owner, target)) return;
                bool golden = SbSpin.IsGoldenRotation(__instance.gameObject);
                // A tier-4 nail fired by the stand's own gun does not count as a nail hit,
                // unless it carries the Golden Rotation.
                if (nail.Tier >= 4 && !golden && Core.StandGun.KindOf(__instance.gameObject) >= 0) return;
                // A Golden Rotation nail still counts as landed but skips the regular nail-hit
                // effect.
                SbTusk.RaiseNailLanded(owner);
                if (golden) return;
                SbTusk.OnNailHit(owner, target, nail.Tier, vel);
            }
            catch (System.Exception e) { SbLog.Warn("bullet_hit", "Bullet hit failed: " + e.Message); }
        }
    }

    // ---------------------------------------------------------- the Golden Rotation (local)
    // Counts the local owner's own trigger pulls.
    [HarmonyPatch(typeof(Gun), "Attack")]
    static class SbAttackPatch
    {
        /// <summary>
        /// Counts only successful, non-forced attacks of the local player's gun.
        /// </summary>
        static void Postfix(Gun __instance, bool forceAttack, bool __result)
        {
            if (!__result || forceAttack || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            try { SbSpin.OnTriggerPull(owner); }
            catch (System.Exception e) { SbLog.Warn("spin_pull", "Spin shot count failed: " + e.Message); }
        }
    }

    // ---------------------------------------------------------- Scary Monsters: the hunting bullet
    // Bends toward the fastest foe ahead of it; the faster that foe moves, the harder it turns.
    public class SbRaptorBullet : MonoBehaviour
    {
        MoveTransform move;
        Player owner;
        Player target;
        /// <summary>
        /// Countdown until the next fastest-foe search.
        /// </summary>
        float retarget;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            SbLog.Once("raptor_bullet", "Scary Monsters: hunting bullet set up for the first time.");
        }

        void Update()
        {
            if (move == null || owner == null) return;
            float d = TimeHandler.deltaTime;
            if (d <= 0f) return;
            Vector2 v = move.velocity;
            float speed = v.magnitude;
            if (speed < 1f) return;
            retarget -= d;
            // Looks again every 0.1 s, or at once when the target is not an enemy, including when
            // there is none.
            if (retarget <= 0f || !SbAim.IsEnemy(owner, target))
            {
                retarget = 0.1f;
                // Passes the unit direction of travel so the search looks ahead of the bullet.
                target = SbScary.Fastest(owner, (Vector2)transform.position, v / speed);
            }
            if (target == null) return;
            float fast = Mathf.Max(0.5f, SbCfg.ScFastSpeed.Value);
            // Pull rises from 0 at 0.6× the fast-speed setting to 1 at 2.0× it: with a setting of
            // 10, speed 6 gives 0, speed 13 gives 0.5, and 20 or more gives 1.
            float pull = Mathf.Clamp01((SbMotion.SpeedOf(target) - fast * 0.6f) / (fast * 1.4f));
            if (pull <= 0f) return;
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            // Skips when the bullet is almost on the target, where the direction is unreliable.
            if (want.sqrMagnitude < 0.01f) return;
            // The turn cap scales with pull, so a slow target bends the shot less.
            float cap = Mathf.Max(0f, SbCfg.ScTurn.Value) * pull * d;
            float angle = Mathf.Clamp(Vector2.SignedAngle(v, want), -cap, cap) * Mathf.Deg2Rad;
            float ca = Mathf.Cos(angle), sa = Mathf.Sin(angle);
            move.velocity = new Vector3(v.x * ca - v.y * sa, v.x * sa + v.y * ca, move.velocity.z);
        }
    }

    // ---------------------------------------------------------- plain homing
    // Turns toward the nearest foe within 40 units at a fixed rate.
    public class SbHoming : MonoBehaviour
    {
        MoveTransform move;
        Player owner;
        Player target;
        float turn;
        /// <summary>
        /// Countdown until the next nearest-foe search.
        /// </summary>
        float retarget;

        /// <summary>
        /// degreesPerSecond is used as given, with no clamp.
        /// </summary>
        internal void Init(Player shooter, float degreesPerSecond)
        {
            owner = shooter;
            turn = degreesPerSecond;
            move = GetComponent<MoveTransform>();
        }

        void Update()
        {
            if (move == null || owner == null) return;
            float d = TimeHandler.deltaTime;
            if (d <= 0f) return;
            Vector2 v = move.velocity;
            if (v.sqrMagnitude < 1f) return;
            retarget -= d;
            if (retarget <= 0f || !SbAim.IsEnemy(owner, target))
            {
                // Looks again every 0.15 s, or when the target is lost, for the nearest foe within
                // 40 units.
                retarget = 0.15f;
                target = SbAim.Nearest(owner, (Vector2)transform.position, 40f);
            }
            if (target == null) return;
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            float cap = turn * d;
            float angle = Mathf.Clamp(Vector2.SignedAngle(v, want), -cap, cap) * Mathf.Deg2Rad;
            float ca = Mathf.Cos(angle), sa = Mathf.Sin(angle);
            move.velocity = new Vector3(v.x * ca - v.y * sa, v.x * sa + v.y * ca, move.velocity.z);
        }
    }
}
