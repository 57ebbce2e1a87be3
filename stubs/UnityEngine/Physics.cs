// Stand-in for UnityEngine (host engine): 2D colliders, rigidbodies and Physics2D queries against the colliders' world shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        /// <summary>
        /// Returns the transform's position, ignoring the colliders and any center-of-mass setting,
        /// whereas Unity gives the mass-weighted center in world space.
        /// </summary>
        public Vector2 worldCenterOfMass => transform.position;
        /// <summary>
        /// Does nothing in this stub, whereas Unity wakes a sleeping body so that the physics
        /// simulation moves it again.
        /// </summary>
        public void WakeUp() { }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public Bounds bounds
        {
            get
            {
                if (this is CircleCollider2D c) { var (p, r) = c.World(); return new(p, new Vector3(r * 2, r * 2)); }
                var pts = WorldPoints(); if (pts.Length == 0) return new(transform.position, Vector3.zero);
                Vector2 lo = pts[0], hi = pts[0]; foreach (var q in pts) { lo = Vector2.Min(lo, q); hi = Vector2.Max(hi, q); }
                return new((lo + hi) / 2, hi - lo);
            }
        }
        internal virtual Vector2[] WorldPoints() => new Vector2[0];
        internal bool Queryable(int mask) => isActiveAndEnabled && (mask & (1 << gameObject.layer)) != 0;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2[] WorldPoints()
        {
            Vector2 h = size / 2;
            return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal (Vector2, float) World() { var s = transform.lossyScale; return (transform.TransformPoint(offset), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y))); }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public struct LayerMask
    {
        // Unity's built-in layers; the game's own are added by name (layer index = position).
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new() { value = v };
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~4;
        static IEnumerable<Collider2D> All(int mask) => Frames.Live(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.Queryable(mask));

        internal static bool Contains(Collider2D c, Vector2 p)
        {
            if (c is CircleCollider2D cc) { var (o, r) = cc.World(); return (p - o).sqrMagnitude <= r * r; }
            var pts = c.WorldPoints(); bool inside = false;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
                if ((pts[i].y > p.y) != (pts[j].y > p.y) && p.x < (pts[j].x - pts[i].x) * (p.y - pts[i].y) / (pts[j].y - pts[i].y) + pts[i].x) inside = !inside;
            return inside;
        }
        static IEnumerable<(Vector2 a, Vector2 b)> Edges(Collider2D c)
        {
            var pts = c.WorldPoints();
            for (int i = 0; i < pts.Length; i++) yield return (pts[i], pts[(i + 1) % pts.Length]);
        }
        static Vector2 OnSegment(Vector2 a, Vector2 b, Vector2 p) { var d = b - a; float t = d.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(Vector2.Dot(p - a, d) / d.sqrMagnitude); return a + d * t; }
        internal static Vector2 Closest(Collider2D c, Vector2 p)
        {
            if (Contains(c, p)) return p;
            if (c is CircleCollider2D cc) { var (o, r) = cc.World(); return o + (p - o).normalized * r; }
            return Edges(c).Select(e => OnSegment(e.a, e.b, p)).OrderBy(q => (q - p).sqrMagnitude).DefaultIfEmpty(p).First();
        }

        static bool Cast(Collider2D c, Vector2 o, Vector2 d, float max, out RaycastHit2D hit)
        {
            // A ray that starts inside a collider hits it at distance 0 with a zero normal.
            hit = new() { point = o, collider = c };
            if (Contains(c, o)) return true;
            float best = float.MaxValue; Vector2 n = default;
            if (c is CircleCollider2D cc)
            {
                var (ctr, r) = cc.World(); var m = o - ctr; float b = Vector2.Dot(m, d), q = m.sqrMagnitude - r * r, disc = b * b - q;
                if (disc >= 0) { float t = -b - Mathf.Sqrt(disc); if (t >= 0) { best = t; n = (o + d * t - ctr).normalized; } }
            }
            else foreach (var (a, e) in Edges(c))
                {
                    Vector2 s = e - a; float den = d.x * s.y - d.y * s.x;
                    if (Mathf.Abs(den) < 1e-9f) continue;
                    Vector2 w = a - o; float t = (w.x * s.y - w.y * s.x) / den, u = (w.x * d.y - w.y * d.x) / den;
                    if (t >= 0 && u >= 0 && u <= 1 && t < best) { best = t; n = new Vector2(s.y, -s.x).normalized; if (Vector2.Dot(n, d) > 0) n = -n; }
                }
            if (best > max) return false;
            var pt = o + d * best;
            hit = new() { point = pt, normal = n, distance = best, collider = c };
            return true;
        }

        static RaycastHit2D[] Hits(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var d = direction.normalized; var res = new List<RaycastHit2D>();
            foreach (var c in All(layerMask)) if (Cast(c, origin, d, distance, out var h)) res.Add(h);
            return res.OrderBy(h => h.distance).ToArray();
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Fill(Hits(origin, direction, distance, layerMask), results);

        static Collider2D[] OverlapCircleAll(Vector2 p, float r, int layerMask = DefaultRaycastLayers) => All(layerMask).Where(c => (Closest(c, p) - p).sqrMagnitude <= r * r).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 p, float r, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(OverlapCircleAll(p, r, layerMask), results);
        static int Fill<T>(T[] src, T[] dst) { int n = Math.Min(src.Length, dst.Length); Array.Copy(src, dst, n); return n; }
    }
}
