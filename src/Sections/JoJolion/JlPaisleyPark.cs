using System;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.JoJolion
{
    // Paisley Park: each bounce of its holder's shot adds damage, and a bounced shot is steered
    // toward the nearest foe in range.
    public class JlPaisleyPark : MonoBehaviour
    {
        internal static int Count;

        void Awake() { Count++; JlLive.Add(); }
        void OnDestroy() { Count = Mathf.Max(0, Count - 1); JlLive.Remove(); }

        static float lastPoint = -10f;

        internal static void Guide(RayHitReflect reflect)
        {
            ProjectileHit hit = reflect.GetComponent<ProjectileHit>();
            MoveTransform move = reflect.GetComponent<MoveTransform>();
            Player owner = hit != null ? hit.ownPlayer : null;
            if (owner == null || move == null || owner.GetComponent<JlPaisleyPark>() == null) { return; }

            JlGuided g = reflect.GetComponent<JlGuided>();
            if (g == null) { g = reflect.gameObject.AddComponent<JlGuided>(); }

            // Each shot keeps its own bounce count; damage grows linearly with bounces up to the cap.
            if (g.Bounces < Mathf.Clamp(JlCfg.PpBounceStacks.Value, 0, 10))
            {
                float step = Mathf.Max(0f, JlCfg.PpBounceDamage.Value);
                // Multiplying by this ratio gives the base damage times 1 + step × bounces. For
                // example, with step 0.2: the first bounce gives ×1.2, the second ×1.4/1.2, for
                // ×1.4 overall.
                hit.damage *= (1f + step * (g.Bounces + 1)) / (1f + step * g.Bounces);
                g.Bounces++;
            }

            Vector2 at = reflect.transform.position;
            float range = Mathf.Clamp(JlCfg.PpRange.Value, 3f, 80f);
            Player target = JlAim.Nearest(owner, at, range, JlCfg.PpNeedPath.Value);
            // The target is dropped rather than re-picked, so the shot keeps its reflected path.
            if (target != null && ShooterInTheWay(owner, at, target.transform.position)) { target = null; }
            if (target != null)
            {
                Vector2 want = (Vector2)target.transform.position - at;
                if (want.sqrMagnitude > 0.01f)
                {
                    // A speed floor of 10 stops a slow bounce from crawling toward the target.
                    float speed = Mathf.Max(((Vector2)move.velocity).magnitude, 10f);
                    // Lift the aim to make up for the shot's drop.
                    want.y += Mathf.Clamp(move.GetUpwardsCompensation(at, target.transform.position), 0f, 6f);
                    Vector2 d = want.normalized;
                    move.velocity = new Vector3(d.x * speed, d.y * speed, move.velocity.z);
                    // The first guided bounce multiplies the damage once.
                    if (!g.Guided) { hit.damage *= Mathf.Clamp(JlCfg.PpGuidedDamage.Value, 0.5f, 3f); }
                    // Guided is set after the check, so later guided bounces don't multiply the
                    // damage again.
                    g.Guided = true;
                    Route(at, target.transform.position, g.Bounces);
                    // The point pose plays at most once per 0.35 s across all shots.
                    if (Cine.Now - lastPoint > 0.35f)
                    {
                        lastPoint = Cine.Now;
                        StandSpirit.Play(owner, "point", 0.55f, want);
                    }
                    JlLog.Once("pp_guide", "Paisley Park guided a bounced shot to a foe for the first time.");
                }
            }
            JlLog.Once("pp_bounce", "Paisley Park: a bounce added damage to a shot for the first time.");
        }

        // A shooter standing in the picked line would catch the shot.
        static bool ShooterInTheWay(Player owner, Vector2 from, Vector2 to)
        {
            Vector2 me = (Vector2)owner.transform.position;
            // A shooter farther away than the target is not in the way.
            if ((me - from).sqrMagnitude > (to - from).sqrMagnitude) { return false; }
            return Bullets.DistanceToSegment(me, from, to) < Players.Radius(owner) + 0.6f;
        }

        static void Route(Vector2 a, Vector2 b, int stacks)
        {
            Vector2 d = b - a;
            // About one dot per 1.1 units, kept between 2 and 24. For example, 11 units gives 10
            // slots, so 9 dots are drawn, since the endpoints are skipped.
            int dots = Mathf.Clamp(Mathf.RoundToInt(d.magnitude / 1.1f), 2, 24);
            for (int i = 1; i < dots; i++)
            {
                Vector2 p = a + d * (i / (float)dots);
                Fx.Spawn(Visuals.DotSprite, p, 0f, 0.22f, 0.12f,
                    JlColors.A(JlColors.Route, 0.85f), 0.35f + 0.01f * i, 15);
            }
            Fx.Star(a, 0.9f + 0.25f * stacks, JlColors.A(JlColors.Route, 0.95f), 0.25f);
            Fx.Ring(b, 1.8f, 0.6f, JlColors.A(JlColors.Route, 0.7f), 0.3f);
            Sfx.Play("jl_route", 0.5f, UnityEngine.Random.Range(0.95f, 1.1f));
        }
    }

    public class JlGuided : MonoBehaviour
    {
        internal int Bounces;    // wall hits stacked so far for this object.
        internal bool Guided;
    }

    // Guides a shot once per reflection it uses up.
    [HarmonyPatch(typeof(RayHitReflect), "DoHitEffect")]
    internal static class JlBouncePatch
    {
        static void Prefix(RayHitReflect __instance, out int __state)
        {
            // Stores the reflect count before the hit so the postfix can tell whether a reflection
            // was used.
            __state = __instance != null ? __instance.reflects : 0;
        }

        static void Postfix(RayHitReflect __instance, int __state)
        {
            // Guide runs only when this hit used up exactly one reflection. Hits that didn't
            // reflect are skipped.
            if (JlPaisleyPark.Count == 0 || __instance == null || __instance.reflects != __state - 1) { return; }
            try { JlPaisleyPark.Guide(__instance); }
            catch (Exception ex) { JlLog.Warn("pp_guide", "Paisley Park guide: " + ex.Message); }
        }
    }
}
