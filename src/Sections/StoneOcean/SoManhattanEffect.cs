/*
 * Gives a stand a relay gun kind: every Nth shot of the local owner is armed as that kind, and
 * StandGun's OnBullet hook hands each such bullet to Relay. Relay teleports the bullet to a drone
 * point and re-aims it at the nearest foe, leading the foe by its velocity. The per-instance
 * OnBullet, bound through SoGunBinding, counts plain shots since the last relay, and Update arms
 * the next shot once that count is high enough. DronePoint is shared by Relay and Hover, which
 * keeps the stand's spirit hovering at the same spot.
 */
using System;
using HarmonyLib;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using StandverseCards.Core;

namespace StandverseCards.Sections.StoneOcean
{
    public class SoManhattanEffect : SoTechnique<SoManhattanEffect>
    {
        /// <summary>
        /// Stays -1 until Register runs; OnBullet, Update's arming step and the disarm in OnDestroy
        /// do nothing while it is negative.
        /// </summary>
        internal static int Kind = -1;

        SoGunBinding gunBinding;
        /// <summary>
        /// Lets OnBullet count at most one shot per frame, so several bullets fired in the same
        /// frame count once.
        /// </summary>
        int lastFrame = -1;
        int shotsSince;
        float nextHover;
        /// <summary>
        /// Reflected private field; when it cannot be found it is null and the trail reset in Relay
        /// is skipped.
        /// </summary>
        static readonly System.Reflection.FieldInfo TrailLast = AccessTools.Field(typeof(RayCastTrail), "lastPos");
        internal static void ResetAll()
        {
            SoRegistry<SoManhattanEffect>.ForEach(e =>
            {
                e.shotsSince = 0;
                e.nextHover = 0f;
            });
        }

        internal static void Register()
        {
            // The damage multiplier is read once here and clamped to 0.5–3.
            Kind = StandverseCards.Core.StandGun.Register(new StandverseCards.Core.StandGun.Kind
            {
                Name = "Manhattan Relay",
                DamageMult = Mathf.Clamp(SoMoreCfg.MtDamageMult.Value, 0.5f, 3f),
                SpeedMult = 1.15f,
                Glow = new Color(0.55f, 0.88f, 0.9f, 0.7f),
                GlowSize = 0.9f,
                OnBullet = (bullet, owner) => Relay(bullet, owner),
            });
        }

        void Start()
        {
            gunBinding = new SoGunBinding(OnBullet);
            // Update refreshes the binding again every 30 frames.
            gunBinding.Refresh(player);
        }

        /// <summary>
        /// Starts 0.6 above the owner. With a foe in range (clamped 3–60), the drone sits toward it
        /// at min(45% of the distance, reach clamped 1–15), plus 1.1 up; a foe 10 right with reach
        /// 3 gives body + (3, 1.1). With no foe, it sits 1.3 to the aimed side and 0.9 up.
        /// </summary>
        internal static Vector2 DronePoint(Player owner, out Player foe)
        {
            Vector2 body = (Vector2)owner.transform.position + Vector2.up * 0.6f;
            foe = SoNet.Nearest(owner, (Vector2)owner.transform.position,
                Mathf.Clamp(SoMoreCfg.MtRange.Value, 3f, 60f), false);
            Vector2 drone;
            if (foe != null)
            {
                Vector2 to = (Vector2)foe.transform.position - body;
                float dist = to.magnitude;
                Vector2 dir = dist > 0.01f ? to / dist : Vector2.right;
                drone = body + dir * Mathf.Min(dist * 0.45f, Mathf.Clamp(SoMoreCfg.MtReach.Value, 1f, 15f))
                    + Vector2.up * 1.1f;
            }
            else
            {
                float side = owner.data != null && owner.data.aimDirection.x < 0f ? -1f : 1f;
                drone = body + new Vector2(side * 1.3f, 0.9f);
            }
            Vector2 leg = drone - body;
            float full = leg.magnitude;
            if (full > 0.05f)
            {
                float hit = Technique.CastTerrain(body, leg / full, full + 0.5f, out _);
                // If terrain lies within the leg plus 0.5, the drone is pulled back to 0.5 short
                // of the hit; with a leg of 3.2 and a hit at 2, it sits 1.5 along the leg.
                if (hit < full + 0.5f - 0.001f)
                    drone = body + leg / full * Mathf.Max(0f, hit - 0.5f);
            }
            return drone;
        }

        static void Relay(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null) return;
            Vector2 gun = bullet.transform.position;
            Player foe;
            Vector2 drone = DronePoint(owner, out foe);
            Vector2 fwd = bullet.transform.forward;
            if (foe != null)
            {
                Vector2 aim = foe.transform.position;
                MoveTransform mt = bullet.GetComponent<MoveTransform>();
                // Bullet speed comes from MoveTransform's force with a floor of 10, or 50 when
                // there is none.
                float speed = mt != null ? Mathf.Max(10f, mt.localForce.magnitude) : 50f;
                Vector2 vel = Vector2.zero;
                // A failed velocity read leaves vel at zero, so the shot aims straight at the foe.
                try
                {
                    if (foe.data != null && foe.data.playerVel != null && SoNet.VelocityField != null)
                        vel = (Vector2)SoNet.VelocityField.GetValue(foe.data.playerVel);
                }
                catch { }
                float flight = Vector2.Distance(drone, aim) / speed;
                // For example, a distance of 12 at speed 60 is a 0.2 s flight; with a foe velocity
                // of (10,0) and lead 1, the aim shifts by 1.7.
                aim += vel * flight * Mathf.Clamp01(SoMoreCfg.MtLead.Value) * 0.85f;
                Vector2 d = aim - drone;
                if (d.sqrMagnitude > 0.01f) fwd = d.normalized;
            }
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector2.right;
            Transform t = bullet.transform;
            t.position = new Vector3(drone.x, drone.y, t.position.z);
            t.rotation = Quaternion.LookRotation(new Vector3(fwd.x, fwd.y, 0f), Vector3.forward);
            var trail = bullet.GetComponent<RayCastTrail>();
            // Resets the trail's stored last position to the drone, so its next segment does not
            // stretch back to the muzzle.
            if (trail != null && TrailLast != null) TrailLast.SetValue(trail, t.position);
            RelayFx(owner, gun, drone, fwd);
            SoLog.Once("mt_relay", string.Format("Manhattan Transfer relayed a shot for the first time (foe {0}).",
                foe != null ? foe.playerID : -1));
        }

        static void RelayFx(Player owner, Vector2 gun, Vector2 drone, Vector2 dir)
        {
            Fx.Beam(gun, drone, 0.06f, SoColors.A(SoColors.Relay, 0.35f), 0.12f);
            Fx.Ring(drone, 0.15f, 1.3f, SoColors.A(SoColors.Relay, 0.8f), 0.2f);
            Fx.Sparks(drone, dir, 30f, 5, 6f, 12f, SoColors.A(SoColors.Relay, 0.9f), 0.2f, 0.08f);
            StandSpirit.PlayAt(owner, "relay", 0.35f, drone);
            Sfx.Play("so_relay", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        void OnBullet(GameObject bullet)
        {
            try
            {
                if (!IsLocal || Kind < 0) return;
                if (Time.frameCount == lastFrame) return;
                lastFrame = Time.frameCount;
                // A relay bullet resets the count and any other shot increments it.
                if (StandverseCards.Core.StandGun.KindOf(bullet) == Kind) shotsSince = 0;
                else shotsSince++;
            }
            catch (Exception e) { SoLog.Warn("Manhattan count", e); }
        }

        void Update()
        {
            try
            {
                if (Time.frameCount % 30 == 0 && gunBinding != null) gunBinding.Refresh(player);
                if (!Alive) return;
                Hover();
                if (!IsLocal || Kind < 0 || StandRules.Evolved(player, "Manhattan Transfer")) return;
                if (!SoNet.CanAct(player)) return;
                int every = Mathf.Clamp(SoMoreCfg.MtEvery.Value, 1, 20);
                // Arming after every-1 plain shots makes the Nth shot the relay; with every = 4,
                // three plain shots arm the fourth.
                if (shotsSince >= every - 1 && !StandverseCards.Core.StandGun.IsArmed(player, Kind))
                {
                    StandverseCards.Core.StandGun.Arm(player, Kind, 1, 60f);
                    SoLog.Once("mt_arm", "Manhattan Transfer armed its first relay shot.");
                }
            }
            catch (Exception e) { SoLog.Warn("Manhattan Transfer", e); }
        }

        void Hover()
        {
            // Throttled to once every 0.12 s; the hover pose is skipped during summon or relay
            // animations and during other poses.
            if (Cine.Now < nextHover) return;
            nextHover = Cine.Now + 0.12f;
            var body = StandSpirit.Of(player);
            if (body == null || TimeStop.IsFrozen(player)) return;
            if (StandSpirit.IsPlaying(player, "summon") || StandSpirit.IsPlaying(player, "relay")
                || (body.Posing && !StandSpirit.IsPlaying(player, "hover"))) return;
            Player foe;
            StandSpirit.PlayAt(player, "hover", 30f, DronePoint(player, out foe));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (gunBinding != null) gunBinding.Release();
            try
            {
                // Only the owning client disarms the relay kind, and any exception during
                // disarming is swallowed.
                if (player != null && IsLocal && Kind >= 0)
                    StandverseCards.Core.StandGun.Disarm(player, Kind);
            }
            catch { }
        }
    }
}
