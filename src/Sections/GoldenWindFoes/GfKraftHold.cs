/*
 * Freezes a player's bullets in mid-air during a fix window, later throws them again, and
 * separately swallows enemy shots that come near. Begin opens a fix keyed by player id and tracks
 * that player's existing bullets, while OnBullet tracks new ones during an open fix. The per-frame
 * Tick marks tracked bullets as hanging once they are old enough, adding their MoveTransform and
 * RayCastTrail to the public sets. Harmony prefixes read those sets to skip the components'
 * Update. Release drops a player's entries and relaunches the hung ones, Catchers destroy nearby
 * enemy bullets and total their damage for TakeCatch, and a watchdog force-releases fixes whose
 * owner is gone or that overran.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    internal static class GfKraftHold
    {
        /// <summary>
        /// Seconds past Fix.Until before Tick force-releases a fix that its holder never released.
        /// </summary>
        private const float Watchdog = 0.75f;

        /// <summary>
        /// One open fix window per player id; HangAfter is the minimum age a bullet fired during
        /// the fix must reach before it freezes.
        /// </summary>
        private sealed class Fix
        {
            public float Start;
            public float Until;
            public float HangAfter;
        }

        /// <summary>
        /// Saved holds the velocity at the moment of hanging, which Release reuses for speed and,
        /// when not aimed, for direction.
        /// </summary>
        private sealed class Held
        {
            public GameObject Go;
            public MoveTransform Move;
            public RayCastTrail Trail;
            public int Owner;
            public float Born;
            public bool Hanging;
            public Vector3 Saved;
        }

        /// <summary>
        /// Count is the number of shots caught so far and Damage is their running damage total,
        /// read once by TakeCatch.
        /// </summary>
        private sealed class Catcher
        {
            public int Owner;
            public int Max;
            public int Count;
            public float Until;
            public float Radius;
            public float Damage;
        }

        private static readonly List<Catcher> Catchers = new List<Catcher>();

        private static readonly Dictionary<int, Fix> Fixes = new Dictionary<int, Fix>();
        private static readonly List<Held> Tracked = new List<Held>();

        /// <summary>
        /// Read by the MoveTransform Update prefix; membership stops the bullet from moving.
        /// </summary>
        internal static readonly HashSet<MoveTransform> Hanging = new HashSet<MoveTransform>();

        internal static readonly HashSet<RayCastTrail> HangingTrails = new HashSet<RayCastTrail>();

        internal static void Begin(Player p, float seconds, float hangAfter)
        {
            if (p == null)
            {
                return;
            }
            // A new Begin replaces any open fix for the same player; the duration is clamped to
            // 0.2–4 seconds and the hang delay to 0–0.5.
            Fixes[p.playerID] = new Fix
            {
                Start = Cine.Now,
                Until = Cine.Now + Mathf.Clamp(seconds, 0.2f, 4f),
                HangAfter = Mathf.Clamp(hangAfter, 0f, 0.5f)
            };
            foreach (Bullets.Entry e in Bullets.All())
            {
                if (e.Go == null || e.Move == null || e.Owner != p)
                {
                    continue;
                }
                // Giving existing bullets a birth time 10 seconds before the fix start makes Tick
                // treat their age as unlimited, so they freeze on the next tick.
                Track(e.Go, e.Move, p.playerID, Cine.Now - 10f);
            }
        }

        internal static void OnBullet(GameObject bullet, Player owner)
        {
            if (owner == null || !Fixes.ContainsKey(owner.playerID))
            {
                return;
            }
            MoveTransform mt = bullet.GetComponent<MoveTransform>();
            if (mt != null)
            {
                Track(bullet, mt, owner.playerID, Cine.Now);
            }
        }

        private static void Track(GameObject go, MoveTransform move, int owner, float born)
        {
            // Duplicate tracking is prevented by comparing MoveTransforms, so Begin and OnBullet
            // can both see the same bullet safely.
            foreach (Held h in Tracked)
            {
                if (h.Move == move)
                {
                    return;
                }
            }
            Tracked.Add(new Held
            {
                Go = go,
                Move = move,
                Trail = go.GetComponent<RayCastTrail>(),
                Owner = owner,
                Born = born
            });
        }

        internal static int Release(Player p, Vector2 target, bool aimed, float damageMult, float speedMult,
            float minSpeed)
        {
            if (p == null)
            {
                return 0;
            }
            // The fix is removed first so Tick cannot freeze any of this player's bullets again
            // after release.
            Fixes.Remove(p.playerID);
            int n = 0;
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                Held h = Tracked[i];
                if (h.Owner != p.playerID)
                {
                    continue;
                }
                // Every entry of this player leaves tracking, but only bullets that were already
                // hanging are relaunched and counted; the rest keep flying normally.
                Tracked.RemoveAt(i);
                if (h.Go == null || h.Move == null || !h.Hanging)
                {
                    continue;
                }
                Unhang(h);
                ++n;
                Vector2 pos = h.Go.transform.position;
                Vector2 saved = h.Saved;
                // The direction points at the target when aimed and the target is more than 0.1
                // units away; otherwise it uses the saved velocity's direction, or right if the
                // bullet was nearly still.
                Vector2 dir = aimed && (target - pos).sqrMagnitude > 0.01f
                    ? (target - pos).normalized
                    : (saved.sqrMagnitude > 0.01f ? saved.normalized : Vector2.right);
                // Example: a saved speed of 30 with speedMult 1.5 gives 45, and a minSpeed of 60
                // raises that to 60.
                float speed = Mathf.Max(minSpeed, saved.magnitude * speedMult);
                h.Move.velocity = new Vector3(dir.x * speed, dir.y * speed, 0f);
                ProjectileHit ph = h.Go.GetComponent<ProjectileHit>();
                if (ph != null)
                {
                    ph.damage *= Mathf.Max(0f, damageMult);
                }
                RemoveAfterSeconds ras = h.Go.GetComponent<RemoveAfterSeconds>();
                if (ras != null)
                {
                    // The lifetime is raised to at least 1.5 seconds so a relaunched bullet is not
                    // removed just after it starts moving again.
                    ras.seconds = Mathf.Max(ras.seconds, 1.5f);
                }
                StandGun.AddGlow(h.Go, GfColors.A(GfColors.Kraft, 0.7f), 0.8f);
                Fx.Spark(pos, dir * 6f, 0.16f, GfColors.A(GfColors.Kraft, 0.9f), 0.2f, 17);
            }
            return n;
        }

        internal static void BeginCatch(Player p, float seconds, float radius, int max)
        {
            if (p == null || seconds <= 0f || radius <= 0f || max <= 0)
            {
                return;
            }
            // Each player has at most one catcher; a new call replaces the old one rather than
            // stacking.
            Catchers.RemoveAll(c => c.Owner == p.playerID);
            Catchers.Add(new Catcher
            {
                Owner = p.playerID,
                Until = Cine.Now + seconds,
                Radius = radius,
                Max = max
            });
        }

        /// <summary>
        /// Removes the player's catcher and returns how many shots it took; for example, Damage 30
        /// over Count 3 gives a meanDamage of 10. The result is zero with meanDamage 0 when nothing
        /// was caught or no catcher exists.
        /// </summary>
        internal static int TakeCatch(int owner, out float meanDamage)
        {
            meanDamage = 0f;
            Catcher c = Catchers.Find(x => x.Owner == owner);
            if (c == null)
            {
                return 0;
            }
            Catchers.Remove(c);
            if (c.Count > 0)
            {
                meanDamage = c.Damage / c.Count;
            }
            return c.Count;
        }

        internal static void EndCatch(int owner)
        {
            Catchers.RemoveAll(x => x.Owner == owner);
        }

        private static void CatchTick(float now)
        {
            foreach (Catcher c in Catchers)
            {
                // An expired or full catcher stops catching but stays in the list until TakeCatch
                // or EndCatch removes it.
                if (now > c.Until || c.Count >= c.Max)
                {
                    continue;
                }
                Player owner = Players.ById(c.Owner);
                if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Vector2 center = owner.transform.position;
                foreach (Bullets.Entry e in Bullets.All())
                {
                    if (c.Count >= c.Max)
                    {
                        break;
                    }
                    if (e.Go == null || !Bullets.IsEnemyOf(e, owner))
                    {
                        continue;
                    }
                    if (Vector2.Distance(e.Go.transform.position, center) > c.Radius)
                    {
                        continue;
                    }
                    // The caught shot's velocity becomes the slug's direction, falling back to
                    // right when it has no MoveTransform.
                    Vector2 dir = e.Move != null ? (Vector2)e.Move.velocity : Vector2.right;
                    if (e.Hit != null)
                    {
                        c.Damage += Mathf.Max(0f, e.Hit.damage * e.Hit.dealDamageMultiplierr);
                    }
                    GfKraftSlugs.Add(c.Owner, e.Go.transform.position, dir);
                    Object.Destroy(e.Go);
                    // The post-increment compares the old count, so the spirit animation and log
                    // fire only on the catcher's first catch.
                    if (c.Count++ == 0)
                    {
                        StandSpirit.Play(owner, "catch", 0.5f, GfKingCrimsonEffect.AimOf(owner));
                        GfLog.Once("kw_catch", "Kraft Work caught an enemy shot in mid-air for the first time.");
                    }
                }
            }
        }

        internal static void Tick()
        {
            float now = Cine.Now;
            if (Catchers.Count > 0)
            {
                CatchTick(now);
            }
            // Nothing is tracked and no fix is open, so there is nothing to freeze or check.
            if (Tracked.Count == 0 && Fixes.Count == 0)
            {
                return;
            }
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                Held h = Tracked[i];
                // Destroyed or inactive bullets are taken out of the hanging sets before being
                // dropped, so the patches never keep stale references.
                if (h.Go == null || h.Move == null || !h.Go.activeInHierarchy)
                {
                    Unhang(h);
                    Tracked.RemoveAt(i);
                    continue;
                }
                Fix fix;
                if (h.Hanging || !Fixes.TryGetValue(h.Owner, out fix))
                {
                    continue;
                }
                // Example: with HangAfter 0.1, a bullet fired during the fix freezes 0.1 seconds
                // after it appears, while pre-fix bullets freeze at once.
                float age = h.Born < fix.Start ? float.MaxValue : now - h.Born;
                if (age < fix.HangAfter)
                {
                    continue;
                }
                h.Hanging = true;
                h.Saved = h.Move.velocity;
                Hanging.Add(h.Move);
                if (h.Trail != null)
                {
                    HangingTrails.Add(h.Trail);
                }
                Fx.Ring(h.Go.transform.position, 0.9f, 0.2f, GfColors.A(GfColors.Kraft, 0.85f), 0.18f);
                GfLog.Once("kw_hang", "Kraft Work fixed a bullet in mid-air for the first time.");
            }
            if (Fixes.Count == 0)
            {
                return;
            }
            // Expired ids are gathered first because Release removes entries from Fixes, which
            // cannot happen while enumerating it.
            List<int> drop = null;
            foreach (KeyValuePair<int, Fix> kv in Fixes)
            {
                Player p = Players.ById(kv.Key);
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy ||
                    now > kv.Value.Until + Watchdog)
                {
                    (drop = drop ?? new List<int>()).Add(kv.Key);
                }
            }
            if (drop == null)
            {
                return;
            }
            foreach (int id in drop)
            {
                Player p = Players.ById(id);
                if (p != null)
                {
                    // An unaimed release with multipliers of 1 and no minimum speed lets the
                    // bullets resume exactly their saved velocities.
                    Release(p, Vector2.zero, false, 1f, 1f, 0f);
                }
                else
                {
                    Fixes.Remove(id);
                }
            }
        }

        private static void Unhang(Held h)
        {
            if (h.Move != null)
            {
                Hanging.Remove(h.Move);
            }
            if (h.Trail != null)
            {
                HangingTrails.Remove(h.Trail);
            }
        }

        internal static void Glint()
        {
            // Sparks are spawned only on every sixth frame to limit particle count.
            if (Hanging.Count == 0 || (Time.frameCount % 6) != 0)
            {
                return;
            }
            foreach (MoveTransform mt in Hanging)
            {
                if (mt != null)
                {
                    Fx.Spark(mt.transform.position, Random.insideUnitCircle * 1.5f, 0.1f,
                        GfColors.A(GfColors.Kraft, 0.8f), 0.18f, 17);
                }
            }
        }

        internal static void ClearPlayer(Player p)
        {
            if (p == null)
            {
                return;
            }
            Release(p, Vector2.zero, false, 1f, 1f, 0f);
        }

        /// <summary>
        /// Empties all state without relaunching anything; bullets leave the hanging sets, so their
        /// components update again with whatever velocity they currently hold.
        /// </summary>
        internal static void ClearAll()
        {
            Catchers.Clear();
            Fixes.Clear();
            Tracked.Clear();
            Hanging.Clear();
            HangingTrails.Clear();
        }
    }
}
