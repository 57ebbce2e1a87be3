using System;
using System.Collections.Generic;
using BepInEx;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Extensions;
using UnboundLib.GameModes;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Core
{
    internal static class StandTargets
    {
        /// <summary>True when <paramref name="p"/> may be harmed by <paramref name="owner"/>: not the owner, not a teammate, alive, active and visible.</summary>
        internal static bool Foe(Player owner, Player p)
            => p != null && owner != null && p != owner && p.teamID != owner.teamID && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy && BodyVisibility.Visible(p);

        /// <summary>Unobstructed line-of-sight between two points: no static terrain on the straight line. Players do not count as cover.</summary>
        internal static bool Sight(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            float len = d.magnitude;
            // Points under 0.01 apart count as in sight, which also avoids dividing by a near-zero
            // length.
            return len < 0.01f || !Technique.CastTerrainHit(from, d / len, len, out _, out _);
        }

        /// <summary>Nearest opposing player within <paramref name="range"/> of a point. Optionally requires an unobstructed line.</summary>
        internal static Player Nearest(Player owner, Vector2 from, float range, bool needSight = true)
        {
            if (PlayerManager.instance == null) return null;
            // Comparing squared distances avoids square roots; starting at range² makes anyone
            // beyond range unselectable, so the result is null when no foe qualifies.
            Player best = null; float bestD = range * range;
            foreach (Player p in PlayerManager.instance.players)
                if (Foe(owner, p))
                {
                    Vector2 pos = p.transform.position; float d = (pos - from).sqrMagnitude;
                    // The cheap distance test runs before the raycast so sight is only checked for
                    // players that could win.
                    if (d <= bestD && (!needSight || Sight(from, pos))) { bestD = d; best = p; }
                }
            return best;
        }

        /// <summary>Opposing players within <paramref name="range"/> of a point, nearest first.</summary>
        internal static int InRange(Player owner, Vector2 from, float range, List<Player> into, bool needSight = true)
        {
            // The list is cleared even when there is no PlayerManager, so callers never read stale
            // entries from an earlier call.
            into.Clear();
            if (PlayerManager.instance == null) return 0;
            foreach (Player p in PlayerManager.instance.players)
                if (Foe(owner, p))
                {
                    Vector2 pos = p.transform.position;
                    if ((pos - from).sqrMagnitude <= range * range && (!needSight || Sight(from, pos))) into.Add(p);
                }
            // Sorting by squared distance gives the same order as true distance.
            into.Sort((a, b) => (((Vector2)a.transform.position - from).sqrMagnitude).CompareTo(((Vector2)b.transform.position - from).sqrMagnitude));
            return into.Count;
        }
    }

    /// <summary>
    /// Base for a technique component on a player: owner lookup, aim, terrain casts and
    /// damage helpers, folding in <see cref="DamageScale"/> / <see cref="AttackSpeedFactor"/>
    /// from the owner's gun so stat cards still matter.
    /// </summary>
    public abstract class Technique : MonoBehaviour
    {
        protected Player player;
        protected CharacterData data;
        /// <summary>The player this technique belongs to — set from <see cref="Awake"/>.</summary>
        internal Player Owner => player;

        protected virtual void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        protected bool IsLocal => global::StandverseCards.Util.Players.IsLocal(data);

        protected bool Alive => data != null && !data.dead && data.isPlaying;

        protected Vector2 AimOwner()
        {
            // Aim falls back from current input, to the last input aim, to the character's aim, to
            // the right, so the result is always a unit vector.
            Vector2 a = data.input != null ? (Vector2)data.input.aimDirection : Vector2.zero;
            if (a.sqrMagnitude < 0.01f && data.input != null) a = (Vector2)data.input.lastAimDirection;  // no current aim — fall back to the last one
            if (a.sqrMagnitude < 0.01f) a = data.aimDirection;
            if (a.sqrMagnitude < 0.01f) a = Vector2.right;
            return a.normalized;
        }

        internal static bool IsGun(Collider2D c)
            => c != null && c.GetComponentInParent<Holdable>() != null;

        /// <summary>
        /// Distance along the ray to the first terrain surface; <paramref name="normal"/> is the surface normal there (zero if nothing was hit).
        /// Ignores player bodies, projectiles, the holdable guns, and any trigger volume.
        /// </summary>
        internal static float CastTerrain(Vector2 origin, Vector2 dir, float maxDist, out Vector2 normal)
        {
            normal = Vector2.zero;
            int n = Physics2D.RaycastNonAlloc(origin, dir, RayBuffer, maxDist, TerrainMask);   // a hit inside a collider reports distance 0 and a zero normal — skip it, or everything that reads the normal divides by zero
            // Starting at maxDist means "nothing hit" returns maxDist with a zero normal, which
            // CastTerrainHit reads as unobstructed.
            float best = maxDist;
            for (int i = 0; i < n; i++)
            {
                var hit = RayBuffer[i];
                Collider2D c = hit.collider;
                // Triggers, zero-distance hits, player bodies, projectiles and held guns are
                // skipped so only solid terrain stops the ray; hits are not assumed sorted, so the
                // nearest survivor is tracked.
                if (c == null || c.isTrigger || hit.distance <= 0f || c.GetComponentInParent<Player>() != null || c.GetComponentInParent<ProjectileHit>() != null || IsGun(c)) continue;
                if (hit.distance < best) { best = hit.distance; normal = hit.normal; }
            }
            return best;
        }

        /// <summary>The point up to <paramref name="offset"/> along <paramref name="dir"/>, stopped just short of the first terrain.</summary>
        internal static Vector2 Ahead(Vector2 origin, Vector2 dir, float offset)
        {
            // Casting 0.1 past the offset and backing off 0.08 keeps the point off the surface;
            // e.g. offset 2 with a wall at 1.5 gives 1.42, and a wall closer than 0.08 gives 0,
            // never a negative step.
            float d = CastTerrain(origin, dir, offset + 0.1f, out _);
            return origin + dir * Mathf.Max(0f, Mathf.Min(offset, d - 0.08f));
        }

        /// <summary>Whether the terrain (not guns, not the bodies) overlaps a point.</summary>
        internal static bool OverlapsTerrain(Vector2 at, float radius)
        {
            int n = Physics2D.OverlapCircleNonAlloc(at, radius, OverlapBuffer, TerrainMask);
            for (int i = 0; i < n; i++)
            {
                var c = OverlapBuffer[i];
                if (c != null && !c.isTrigger && c.GetComponentInParent<Player>() == null && c.GetComponentInParent<ProjectileHit>() == null && !IsGun(c)) return true;
            }
            return false;
        }

        internal static int TerrainMask
        {
            get
            {
                // The value -2 marks the mask as not read yet; it is filled once from the first
                // PlayerCollision found and cached for every technique afterward.
                if (terrainMask == -2)
                {
                    var collision = UnityEngine.Object.FindObjectOfType<PlayerCollision>();
                    // Nothing is cached on this path, so a later call looks for a PlayerCollision
                    // again once one exists in the scene.
                    if (collision == null) return -5;
                    terrainMask = (int)collision.mask;
                }
                return terrainMask;
            }
        }

        internal void HitPlayer(Player target, Vector2 dir, float damage, float knockback, float setFlying = 0.25f)
        {
            if (target == null || target.data == null || target.data.dead) return;
            HealthHandler hh = target.data.healthHandler;
            if (hh == null) return;
            // A zero or tiny direction is replaced by up so normalizing never yields NaN damage or
            // force vectors.
            Vector2 n = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // The owner is passed as the dealer so the hit is credited to them.
            if (damage > 0f) hh.CallTakeDamage(n * damage, target.transform.position, null, player, true);
            if (knockback > 0f) hh.CallTakeForce(n * knockback, ForceMode2D.Impulse, false, false, setFlying);
        }

        /// <summary>True when <paramref name="other"/> is an opposing player alive in the world (teams count as friendly).</summary>
        internal bool IsEnemy(Player other)
            => other != null && player != null && other != player && other.data != null && !other.data.dead && other.teamID != player.teamID;

        /// <summary>The owner's gun component, or null if there is none, in which case helpers return 1.</summary>
        internal Gun Gun => data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;

        /// <summary>Damage multiplier from the gun: gun.damage × bulletDamageMultiplier. 1 without a gun.</summary>
        internal static float DamageScale(Gun g) => g != null ? Mathf.Max(0f, g.damage * g.bulletDamageMultiplier) : 1f;

        /// <summary>Cast-time multiplier from attack speed, relative to a 0.3s baseline gun.attackSpeed.</summary>
        internal static float AttackSpeedFactor(Gun g) => g != null ? Mathf.Clamp(g.attackSpeed / 0.3f, 0.4f, 2.5f) / Mathf.Max(0.25f, g.attackSpeedMultiplier) : 1f;

        /// <summary>Damage + knockback to any player. <paramref name="dealer"/> is who gets credit for the hit; null credits nobody.</summary>
        internal static void HitAnyone(Player target, Player dealer, Vector2 dir, float damage, float knockback, float setFlying = 0.3f)
        {
            if (target == null || target.data == null || target.data.dead) return;
            HealthHandler hh = target.data.healthHandler;
            if (hh == null) return;
            Vector2 n = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            if (damage > 0f) hh.CallTakeDamage(n * damage, target.transform.position, null, dealer, true);
            if (knockback > 0f) hh.CallTakeForce(n * knockback, ForceMode2D.Impulse, false, false, setFlying);
        }

        /// <summary>Terrain along the segment clipped to <paramref name="maxDist"/>: whether anything terrain-like was struck, and the point and surface normal there (the open end otherwise). A zero segment reads as unobstructed.</summary>
        internal static bool CastTerrainHit(Vector2 origin, Vector2 dir, float maxDist, out Vector2 point, out Vector2 normal)
        {
            point = origin + dir * maxDist;
            normal = Vector2.zero;
            // Non-positive length or a near-zero direction returns no hit, with the point left at
            // the origin end.
            if (maxDist <= 0f || dir.sqrMagnitude < 1e-8f) return false;
            float d = CastTerrain(origin, dir.normalized, maxDist, out normal);
            if (d >= maxDist) return false;
            // Re-normalizing here keeps the hit point correct even when the caller passed an
            // unnormalized direction.
            point = origin + dir.normalized * d;
            return true;
        }

        /// <summary>
        /// The 24 slots are shared by every technique, so these casts must stay on the main thread
        /// and results are read before the next cast; hits beyond 24 are dropped.
        /// </summary>
        private static readonly RaycastHit2D[] RayBuffer = new RaycastHit2D[24];  // a reused buffer, so the raycasts don't allocate
        private static readonly Collider2D[] OverlapBuffer = new Collider2D[24];

        private static int terrainMask = -2;
    }

    /// <summary>
    /// Base for a block-triggered technique. Subscribes Character's Block.BlockAction in
    /// Start and unsubscribes on destroy; each technique overrides OnBlock() for its own effect.
    /// </summary>
    public abstract class BlockTechnique : Technique
    {
        private const float Debounce = 0.1f;

        private Block block;
        /// <summary>
        /// Starting well in the past lets the very first block fire without waiting out the
        /// debounce.
        /// </summary>
        private float lastBlock = -10f;

        protected abstract void OnBlock();

        /// <summary>
        /// Derived classes override Started rather than Start so the BlockAction subscription is
        /// not skipped.
        /// </summary>
        protected virtual void Start()
        {
            block = data != null ? data.block : null;
            if (block != null) block.BlockAction += HandleBlock;
            Started();
        }

        /// <summary>Subclasses override instead of Start, so the block wiring above always runs.</summary>
        protected virtual void Started() { }

        protected virtual void OnDestroy()
        {
            // Unsubscribing stops the Block from holding a delegate to a destroyed component.
            if (block != null) block.BlockAction -= HandleBlock;
        }

        private void HandleBlock(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                if (data == null || player == null) return;
                // Blocks less than 0.1 apart on the Cine clock fire the technique only once.
                if (Cine.Now - lastBlock < Debounce) return;
                lastBlock = Cine.Now;
                OnBlock();
            }
            catch (Exception e)
            {
                if (Plugin.Log != null) Plugin.Log.LogWarning(GetType().Name + " block: " + e);
            }
        }
    }
}
