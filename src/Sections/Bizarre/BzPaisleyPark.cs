using System;
using HarmonyLib;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Paisley Park: your bullets are pulled towards the enemies instead of off the walls, choosing the
    /// foe nearest the spot they just bounced from, optionally only among those in clear view. Their
    /// damage is scaled once when first steered. RayHitReflect is the common code every bounce goes
    /// through; one postfix steers them.
    /// </summary>
    public class BzPaisleyPark : MonoBehaviour
    {
        /// <summary>
        /// Number of live Paisley Park components; when it is 0 the bounce patch stops before any
        /// lookup.
        /// </summary>
        internal static int Count;

        private void Awake()
        {
            Count++;
            // Counts as a bullet rider, so the bullet setup patch keeps running.
            BzLive.Add();
        }

        private void OnDestroy()
        {
            // Never drops below zero, even if OnDestroy runs more times than Awake.
            Count = Mathf.Max(0, Count - 1);
            BzLive.Remove();
        }

        /// <summary>
        /// Called after RayHitReflect's own maths has set the outgoing direction. Steers the bullet at
        /// the chosen enemy, keeping its speed, and tags it the first time it is steered.
        /// </summary>
        internal static void Guide(RayHitReflect reflect)
        {
            var hit = reflect.GetComponent<ProjectileHit>();
            var move = reflect.GetComponent<MoveTransform>();
            var shooter = hit != null ? hit.ownPlayer : null;
            if (shooter == null || move == null || shooter.GetComponent<BzPaisleyPark>() == null)
            {
                return;
            }

            var at = (Vector2)reflect.transform.position;
            var range = Mathf.Clamp(BzCfg.PpRange.Value, 3f, 80f);
            var foe = BzAim.Nearest(shooter, at, range, BzCfg.PpNeedPath.Value);
            if (foe == null)
            {
                return;
            }

            var to = (Vector2)foe.transform.position - at;
            // A foe almost on the bounce point gives no usable direction, so the bounce stays as
            // it was.
            if (to.sqrMagnitude < 0.01f)
            {
                return;
            }

            // A slow shot is raised to at least 10 so it still reaches the foe.
            var speed = Mathf.Max(((Vector2)move.velocity).magnitude, 10f);
            var dir = to.normalized;
            // Only x and y are changed; z is kept.
            move.velocity = new Vector3(dir.x * speed, dir.y * speed, move.velocity.z);

            // The damage bonus applies only on the first steer; later bounces redirect but do not
            // multiply again.
            if (reflect.GetComponent<BzGuided>() == null)
            {
                reflect.gameObject.AddComponent<BzGuided>();
                hit.damage *= Mathf.Clamp(BzCfg.PpGuidedDamage.Value, 0.5f, 3f);
            }

            Route(at, foe.transform.position);
            BzLog.Once("pp_guide", "Paisley Park guided a bounced shot to a foe for the first time.");
        }

        /// <summary>A line of Stand routing dots from where the shot bounced to the foe it picked.</summary>
        private static void Route(Vector2 a, Vector2 b)
        {
            var leg = b - a;
            // About one dot every 1.1 units, from 2 to 24 steps; dots go only between the ends.
            var steps = Mathf.Clamp(Mathf.RoundToInt(leg.magnitude / 1.1f), 2, 24);
            for (var i = 1; i < steps; i++)
            {
                var at = a + leg * (i / (float)steps);
                // Later dots last a bit longer, so the line fades from the bounce point towards
                // the foe.
                Fx.Spawn(Visuals.DotSprite, at, 0f, 0.22f, 0.12f, BzColors.A(BzColors.Route, 0.85f), 0.35f + 0.01f * i);
            }

            Fx.Star(a, 0.9f, BzColors.A(BzColors.Route, 0.95f), 0.25f);
            Fx.Ring(b, 1.8f, 0.6f, BzColors.A(BzColors.Route, 0.7f), 0.3f);
            Sfx.Play("bz_route", 0.5f, UnityEngine.Random.Range(0.95f, 1.1f));
        }
    }

    /// <summary>Tags a bounced shot once it has been steered, so its damage is scaled only once.</summary>
    public class BzGuided : MonoBehaviour { }

    [HarmonyPatch(typeof(RayHitReflect), "DoHitEffect")]
    internal static class BzBouncePatch
    {
        /// <summary>
        /// Remembers the reflect count, so the postfix only steers when this hit actually bounced.
        /// </summary>
        private static void Prefix(RayHitReflect __instance, out int __state)
        {
            // reflects counts down on each bounce, so the postfix can compare it to this value.
            __state = __instance != null ? __instance.reflects : 0;
        }

        private static void Postfix(RayHitReflect __instance, int __state)
        {
            // Steers only when this hit used exactly one bounce.
            if (BzPaisleyPark.Count == 0 || __instance == null || __instance.reflects != __state - 1)
            {
                return;
            }

            try
            {
                BzPaisleyPark.Guide(__instance);
            }
            catch (Exception e)
            {
                BzLog.Warn("pp_guide", "Paisley Park guide: " + e.Message);
            }
        }
    }
}
