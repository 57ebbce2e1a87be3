using System;
using BepInEx;
// ReSharper disable UnusedParameter.Local
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib.Networking;
using UnityEngine;
using Visuals = StandverseCards.Util.Visuals;

namespace StandverseCards.Sections.Stardust
{
    // ----- Emperor: the pistol is always in the hand ------------------------

    // A child of the gun under its Spring joint: gripping, aiming and recoil all
    // come from where Unity already puts the gun.
    public class ScEmperorGun : MonoBehaviour
    {
        internal Gun Gun;

        private Player player;
        private Transform anchor;
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private float flash;

        /// <summary>
        /// Parents the pistol to the gun's "Spring" child when there is one, so it moves with the
        /// gun's own recoil; without it the pistol sits on the gun itself.
        /// </summary>
        internal static ScEmperorGun Attach(Player p, Gun gun)
        {
            var art = ScSprites.EmperorGun;
            var joint = gun.transform.Find("Spring");
            var go = new GameObject("SV_ScEmperorGun");
            go.transform.SetParent(joint != null ? joint : gun.transform, false);
            var s = go.AddComponent<ScEmperorGun>();
            s.Gun = gun;
            s.player = p;
            s.anchor = go.transform.parent;
            s.glow = ScSprites.Make("EmperorGlow", Visuals.GlowSprite, ScColors.A(ScColors.Bronze, 0.22f), 1, go.transform);
            // Without the EmperorGun sprite the glow sprite stands in, tinted bronze, so the
            // pistol still shows.
            s.body = ScSprites.Make("EmperorGun", art ?? Visuals.GlowSprite,
                art != null ? Color.white : ScColors.A(ScColors.Bronze, 0.9f), 2, go.transform);
            BodyVisibility.SortWithBody(p, s.glow, false);
            BodyVisibility.SortWithBody(p, s.body, false);
            // The pistol is drawn above the body's arm so it reads as held.
            s.body.sortingOrder += 2;
            // Unhooked in OnDestroy; a copy left hooked would keep flashing for a destroyed
            // pistol.
            gun.ShootPojectileAction += s.OnShot;
            return s;
        }

        private void OnShot(GameObject bullet)
        {
            flash = 0.08f;
        }

        // Shows or hides the pistol and its glow.
        private bool shown = true;
        internal void SetShown(bool on)
        {
            shown = on;
        }

        private void LateUpdate()
        {
            // The pistol removes itself once its gun or sprite is gone, so it never outlives the
            // gun it follows.
            if (Gun == null || body == null)
            {
                Destroy(gameObject);
                return;
            }
            // Falls back from the muzzle's forward to the player's aim, then to right, so a
            // near-zero vector is never normalized.
            Vector2 aim = Gun.shootPosition != null ? (Vector2)Gun.shootPosition.forward : Vector2.right;
            if (aim.sqrMagnitude < 0.01f)
            {
                aim = player != null && player.data != null ? (Vector2)player.data.aimDirection : Vector2.right;
            }
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();

            float ang = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            bool left = aim.x < 0f;

            // The muzzle, recoil and the kick are all the gun's own animation;
            // this child only follows them with a length to the shot.
            var anchor = this.anchor != null ? this.anchor.position : Gun.transform.position;
            transform.position = new Vector3(anchor.x, anchor.y, 0f) + (Vector3)(aim * 0.12f);
            transform.rotation = Quaternion.Euler(0f, 0f, ang);
            // The parent's scale is undone so the pistol keeps one size.
            float wanted = 1.05f / Mathf.Max(0.001f, Mathf.Abs(transform.parent != null ? transform.parent.lossyScale.x : 1f));
            // Flipping y when aiming left keeps the pistol upright instead of upside down after
            // the rotation.
            transform.localScale = new Vector3(wanted, left ? -wanted : wanted, 1f);
            body.enabled = glow.enabled = shown;
            glow.transform.localScale = new Vector3(1.2f, 0.6f, 1f);

            // The flash is used up in one frame: one muzzle flash per shot, and never a second
            // while the pistol is hidden.
            if (flash > 0f)
            {
                flash -= Time.deltaTime;
                if (shown && Gun.shootPosition != null)
                {
                    Fx.Flash(Gun.shootPosition.position, 0.9f, ScColors.A(ScColors.Ember, 0.7f), 0.06f);
                }
                flash = 0f;
            }
        }

        private void OnDestroy()
        {
            if (Gun != null)
            {
                Gun.ShootPojectileAction -= OnShot;
            }
        }
    }

    // Gives a straight shot soft hands: while it is in flight it quietly turns its
    // velocity toward the nearest foe inside the cone. It is a real velocity
    // change, so the bullet's own collider decides any hit.
    public class ScHomingBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float retarget;
        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
        }

        private void Update()
        {
            // Bullets held by a time stop keep still, so they neither turn nor retarget.
            if (move == null || owner == null || TimeStop.HeldMoves.Contains(move))
            {
                return;
            }
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f)
            {
                return;
            }
            var vel = (Vector2)move.velocity;
            float speed = vel.magnitude;
            if (speed < 1f)
            {
                return;
            }
            // Searches again every 0.1 s, or at once when the target dies or is lost, rather than
            // every frame.
            retarget -= dt;
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.1f;
                target = Find(vel / speed);
            }
            if (target == null)
            {
                return;
            }
            Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude < 0.01f)
            {
                return;
            }
            // Turn at a capped rate, so a dodge still works: a fast side step
            // takes the bullet out of the cone and it flies straight.
            float angle = Vector2.SignedAngle(vel, to);
            // The turn per frame is the configured rate times dt. For example at 180 degrees a
            // second and 60 fps the bullet turns at most 3 degrees a frame.
            float maxTurn = Mathf.Max(0f, ScCfg.EmTurnRate.Value) * dt;
            float step = Mathf.Clamp(angle, -maxTurn, maxTurn) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(step);
            float sin = Mathf.Sin(step);
            // Rotate the velocity by the clamped step.
            move.velocity = new Vector3(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos, move.velocity.z);
        }

        private Player Find(Vector2 heading)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return null;
            }
            float range = Mathf.Max(0f, ScCfg.EmRange.Value);
            // Half the configured cone, held to 1..180 degrees, sets the cosine limit. A cone of
            // 60 gives half 30 and a limit of 0.866.
            float cosLimit = Mathf.Cos(Mathf.Clamp(ScCfg.EmCone.Value * 0.5f, 1f, 180f) * Mathf.Deg2Rad);
            var from = (Vector2)transform.position;
            Player best = null;
            // Starts at range squared, so only foes inside range pass, and each closer foe
            // tightens the bound.
            float bestD = range * range;
            foreach (var p in pm.players)
            {
                if (!ScNet.IsEnemy(owner, p))
                {
                    continue;
                }
                var to = (Vector2)p.transform.position - from;
                float d = to.sqrMagnitude;
                // A foe at the bullet's own spot is skipped; its direction cannot be normalized.
                if (d > bestD || d < 0.0001f)
                {
                    continue;
                }
                if (Vector2.Dot(to / Mathf.Sqrt(d), heading) < cosLimit)
                {
                    continue;
                }
                best = p;
                bestD = d;
            }
            return best;
        }
    }

    // The Emperor makes its owner's bullets hunt: they bend toward the
    // nearest enemy. Bullets made before the card keep their course.
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class ScBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj)
        {
            // Count == 0 lets the game skip component lookups on every bullet when no Emperor card
            // is held.
            if (obj == null || __instance == null || ScEmperor.Count == 0)
            {
                return;
            }
            try
            {
                var owner = __instance.player;
                // Only owners carrying ScEmperor get homing, and a bullet already homing is not
                // given a second component.
                if (owner == null || owner.GetComponent<ScEmperor>() == null || obj.GetComponent<ScHomingBullet>() != null)
                {
                    return;
                }
                obj.AddComponent<ScHomingBullet>().Init(owner);
                ScLog.Once("em_homing", "Emperor homing attached to a bullet for the first time.");
            }
            catch (Exception ex)
            {
                ScLog.Warn("bullet_setup", "Bullet setup: " + ex.Message);
            }
        }
    }

    // ----- Magician's Red: bullets set their mark on fire -------------------

    // Only crossfire bullets of a Magician's Red owner light anyone: any other
    // shot is left alone, even if it hits a mark.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class ScBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint)
        {
            // The controlling copy does the lighting.
            if (!___hasControl || __instance == null || ScMagiciansRed.CrossfireKind < 0 || ScMagiciansRed.All.Count == 0)
            {
                return;
            }
            try
            {
                // Lighting goes by bullet kind, so ordinary shots from the same owner never light
                // anyone.
                if (StandGun.KindOf(__instance.gameObject) != ScMagiciansRed.CrossfireKind)
                {
                    return;
                }
                var owner = __instance.ownPlayer;
                if (owner == null || owner.GetComponent<ScMagiciansRed>() == null)
                {
                    return;
                }
                ScFire.FromBullet(owner, __instance.gameObject, hitPoint);
            }
            catch (Exception ex)
            {
                ScLog.Warn("bullet_hit", "Bullet hit: " + ex.Message);
            }
        }
    }
}
