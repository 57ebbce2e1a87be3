using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using UnityEngine;

namespace StandverseCards.Core
{
    // Live-projectile registry. Every bullet any Gun fires is registered here at BulletInit
    // (Harmony in this file), so helpers can enumerate and act on bullets they did not spawn.
    //
    // Destroyed or deactivated bullets are pruned lazily, at most once per frame, on every
    // enumeration and whenever the list reaches 256 entries on Add.
    internal static class Bullets
    {
        /// <summary>
        /// Components are fetched once at Add; each field is null when the bullet lacks that
        /// component.
        /// </summary>
        internal sealed class Entry
        {
            public GameObject Go;
            public MoveTransform Move;
            public ProjectileHit Hit;
            public Player Owner;
            public int Id;
            public RayCastTrail Trail;
            public float Born;
        }

        private static readonly List<Entry> Live = new List<Entry>();

        private static int lastPruneFrame = -1;

        /// <summary>Registers a freshly fired bullet.</summary>
        internal static void Add(GameObject bullet, Player owner)
        {
            if (bullet == null) return;
            // Pruning only at 256 entries keeps Add cheap; below that, dead entries wait for the
            // next enumeration.
            if (Live.Count >= 256) Prune();
            Live.Add(new Entry
            {
                Go = bullet,
                Move = bullet.GetComponent<MoveTransform>(),
                Hit = bullet.GetComponent<ProjectileHit>(),
                Owner = owner,
                Id = bullet.GetInstanceID(),
                Trail = bullet.GetComponent<RayCastTrail>(),
                Born = Cine.Now
            });
        }

        /// <summary>Drops entries whose bullet has been destroyed or deactivated.
        /// Runs at most once per frame.</summary>
        private static void Prune()
        {
            // A second call in the same frame does nothing, even if bullets were destroyed in
            // between.
            if (lastPruneFrame == Time.frameCount) return;
            lastPruneFrame = Time.frameCount;
            // Object.Destroy takes effect at the end of the frame, so bullets erased this frame
            // still pass this test until then.
            Live.RemoveAll(e => e.Go == null || !e.Go.activeInHierarchy);
        }

        /// <summary>Snapshot copy of live bullets, safe to iterate while erasing.</summary>
        internal static List<Entry> All()
        {
            Prune();
            return new List<Entry>(Live);
        }

        /// <summary>No-copy access to the live list. Safe only if the caller neither mutates
        /// nor re-enters the registry while iterating.</summary>
        internal static List<Entry> AllNoCopy()
        {
            Prune();
            return Live;
        }

        /// <summary>True for a bullet fired by an enemy of 'p': not by p, not by p's team, and
        /// not marked Unstoppable. Bullets without a known owner count as enemy bullets.</summary>
        internal static bool IsEnemyOf(Entry e, Player p)
        {
            if (e == null || p == null) return false;
            // Unstoppable bullets are never enemies, so protective erasing never removes them.
            if (Unstoppable.Is(e.Go)) return false;
            // An owner on the same team, p included, makes the bullet friendly.
            if (e.Owner != null && (e.Owner == p || e.Owner.teamID == p.teamID)) return false;
            return true;
        }

        /// <summary>Remove a live bullet with a flash. The entry is pruned lazily by the next
        /// enumeration — it is NOT removed here — so safe to call mid-enumeration.</summary>
        internal static void Erase(Entry e, Color poof)
        {
            if (e == null || e.Go == null) return;
            Fx.Flash(e.Go.transform.position, 0.7f, poof, 0.12f);
            // Deferred destroy: the entry stays in Live, which keeps enumeration of All safe.
            Object.Destroy(e.Go);
        }

        /// <summary>Erase every bullet whose position lies within 'radius' of the segment a→b.
        /// When 'protect' is set, only its enemies' bullets are erased. Returns the count erased.</summary>
        internal static int EraseInCapsule(Vector2 a, Vector2 b, float radius, Player protect, Color poof)
        {
            int erased = 0;
            foreach (var e in All())
            {
                // Unstoppable bullets are skipped even when protect is null, which otherwise
                // erases everything.
                if (e.Go == null || Unstoppable.Is(e.Go)) continue;
                if (protect != null && !IsEnemyOf(e, protect)) continue;
                if (DistanceToSegment(e.Go.transform.position, a, b) > radius) continue;
                Erase(e, poof);
                erased++;
            }
            return erased;
        }

        /// <summary>Distance from a point to a segment (clamped projection).</summary>
        internal static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            // A near-zero segment is treated as a point, avoiding division by a tiny len2.
            if (len2 < 1e-6f) return Vector2.Distance(p, a);
            // t is clamped to [0,1] to stay on the segment: p=(3,1), a=(0,0), b=(2,0) gives t=1
            // and distance √2.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return Vector2.Distance(p, a + ab * t);
        }
    }

    // Registers every bullet a Gun initialises, with the gun's player as owner.
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    internal static class BulletInitPatch
    {
        private static void Postfix(Gun __instance, GameObject bullet)
        {
            try
            {
                Bullets.Add(bullet, __instance != null ? __instance.player : null);
            }
            catch (System.Exception ex)
            {
                // A failure here must not break firing; the bullet simply goes unregistered.
                Plugin.Log?.LogWarning("Bullet registry: " + ex.Message);
            }
        }

    }
}
