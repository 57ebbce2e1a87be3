using System;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// What the art is drawn with: one triangle mesh rebuilt by several layers in
    /// order, so the layers draw in the order they are added.
    /// </summary>
    internal sealed class CineMesh
    {
        // Rebuilt by every layer, and only ever grows.
        internal Vector3[] P = new Vector3[256];
        internal Color32[] C = new Color32[256];
        internal Vector2[] UV = new Vector2[256];
        internal int[] T = new int[512];
        internal int Nv, Nt;
        /// <summary>
        /// The arrays keep their size; only the counts are rewound, so a rebuild allocates nothing
        /// once they are large enough.
        /// </summary>
        internal void Reset() { Nv = 0; Nt = 0; }

        // The layer's transform: local coordinates are scaled, rotated and then
        // moved to the layer's position.
        private double px, py, cr = 1, sr, ax = 1, ay = 1;
        internal void Xf(double x, double y, double rotDeg, double scaleX, double scaleY)
        {
            px = x;
            py = y;
            cr = Math.Cos(rotDeg * (Math.PI / 180));
            sr = Math.Sin(rotDeg * (Math.PI / 180));
            ax = scaleX;
            ay = scaleY;
        }
        internal void Map(double lx, double ly, out double x, out double y)
        {
            // Scale is applied before rotation, so a non-uniform scale stretches along the layer's
            // own axes.
            double lxs = lx * ax, lys = ly * ay;
            x = px + lxs * cr - lys * sr;
            y = py + lxs * sr + lys * cr;
        }
        /// <summary>
        /// How much a local length grows on the canvas, for feathers and glows and
        /// strokes which are authored in layer space.
        /// </summary>
        internal double Unit { get { return (Math.Abs(ax) + Math.Abs(ay)) * 0.5; } }

        internal int V(double x, double y, Color32 c, float u = 0, float v = 0)
        {
            // All three vertex arrays grow together and must stay the same length, as indices
            // refer to all of them.
            if (Nv >= P.Length)
            {
                Array.Resize(ref P, P.Length * 2);
                Array.Resize(ref C, C.Length * 2);
                Array.Resize(ref UV, UV.Length * 2);
            }
            P[Nv] = new Vector3((float)x, (float)y, 0);
            C[Nv] = c;
            UV[Nv] = new Vector2(u, v);
            return Nv++;
        }

        /// <summary>A vertex in the layer's local frame, mapped through its own transform.</summary>
        internal int VL(double lx, double ly, Color32 c, float u = 0, float v = 0)
        {
            double x, y;
            Map(lx, ly, out x, out y);
            return V(x, y, c, u, v);
        }

        internal void Tri(int a, int b, int c)
        {
            // Doubling once is enough, as T starts at 512 and each call adds only three.
            if (Nt + 3 > T.Length) Array.Resize(ref T, T.Length * 2);
            T[Nt++] = a;
            T[Nt++] = b;
            T[Nt++] = c;
        }
        internal void Quad(int a, int b, int c, int d)
        {
            Tri(a, b, c);
            Tri(a, c, d);
        }

        /// <summary>
        /// Makes room in the scratch corners for n points, growing to twice the
        /// requested count when they are too small.
        /// </summary>
        private static void Room(int n)
        {
            // The scratch arrays are shared and static, so they hold only one shape at a time and
            // are not safe across threads.
            if (sx.Length >= n) return;
            sx = new double[n * 2];
            sy = new double[n * 2];
        }

        // The scratch corners the fan is built from, shared by every call into it.
        private static double[] sx = new double[256], sy = new double[256];
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        /// <summary>
        /// Segments for a round shape: more for a larger radius on screen, bounded
        /// between 12 and 96.
        /// </summary>
        internal static int Segs(double rOut, double pxPerUnit)
        {
            // For example, a radius of 10 at 2 px per unit gives 14 + 12 = 26 segments. Tiny
            // shapes still get 12.
            return Math.Max(12, Math.Min(96, (int)(Math.Abs(rOut) * pxPerUnit * 0.7) + 12));
        }

        /// <summary>A convex polygon given in the layer's local frame, filled and optionally feathered out.</summary>
        internal void ConvexLocal(double[] lx, double[] ly, int n, Color32 c, double f = 0)
        {
            Room(n);
            for (int i = 0; i < n; i++) Map(lx[i], ly[i], out sx[i], out sy[i]);
            Convex(sx, sy, n, c, f);
        }

        /// <summary>
        /// A convex polygon, filled and optionally feathered outward into a ring that
        /// fades to transparent.
        /// </summary>
        internal void Convex(double[] ox, double[] oy, int n, Color32 c, double f)
        {
            if (n < 3) return;
            double area = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                area += ox[i] * oy[j] - ox[j] * oy[i];
            }
            // +1 when the corners wind counter-clockwise, so the edge normals point
            // outward whichever way the polygon is wound.
            double flip = area >= 0 ? 1 : -1;
            int fa = Nv;
            for (int i = 0; i < n; i++) V(ox[i], oy[i], c);
            // A plain fan from the first corner, correct only for convex input.
            for (int i = 1; i + 1 < n; i++) Tri(fa, fa + i, fa + i + 1);
            if (f <= 0) return;
            int ring = Nv;
            // The feather keeps the fill's colour with alpha 0, so blending fades it without
            // darkening toward black.
            Color32 clear = new Color32(c.r, c.g, c.b, 0);
            for (int i = 0; i < n; i++)
            {
                int p = (i + n - 1) % n, q = (i + 1) % n;
                // Each corner's normal is the bisector of its two incident edges rather
                // than one edge's normal.
                double ax, ay, bx, by;
                Normal(ox[p], oy[p], ox[i], oy[i], flip, out ax, out ay);
                Normal(ox[i], oy[i], ox[q], oy[q], flip, out bx, out by);
                double mx = ax + bx, my = ay + by;
                double ml = Math.Sqrt(mx * mx + my * my);
                // Opposite edge normals cancel on a hairpin corner, so one edge's normal stands
                // in.
                if (ml < 1e-9) { mx = ax; my = ay; }
                else { mx /= ml; my /= ml; }
                // Never far past one normal's reach whatever the angle between the edges.
                double den = Math.Max(0.25, mx * ax + my * ay);
                V(ox[i] + mx * f / den, oy[i] + my * f / den, clear);
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // Each edge joins its two inner corners to their feathered copies, so the fade is
                // a ring of quads.
                Quad(fa + i, fa + j, ring + j, ring + i);
            }
        }

        /// <summary>The unit normal of an edge, oriented outward for the given winding sign.</summary>
        private static void Normal(double x0, double y0, double x1, double y1, double s, out double nx, out double ny)
        {
            double ex = x1 - x0, ey = y1 - y0;
            double l = Math.Sqrt(ex * ex + ey * ey);
            if (l < 1e-12) { nx = 0; ny = 0; return; }
            nx = ey / l * s;
            ny = -ex / l * s;
        }

        /// <summary>
        /// A closed stroke: every edge as a rectangle of the given width.
        /// </summary>
        internal void OutlineLocal(double[] lx, double[] ly, int n, double w, Color32 c)
        {
            Room(n);
            for (int i = 0; i < n; i++) Map(lx[i], ly[i], out sx[i], out sy[i]);
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double dx = sx[j] - sx[i], dy = sy[j] - sy[i];
                double l = Math.Sqrt(dx * dx + dy * dy);
                if (l < 1e-9) continue;
                // The offsets extend each end by half the width, so neighbouring edges overlap and
                // fill in the corners.
                double nx = dx / l * w * 0.5, ny = dy / l * w * 0.5;
                int a = V(sx[i] - nx - ny, sy[i] - ny + nx, c);
                int b = V(sx[j] + nx - ny, sy[j] + ny + nx, c);
                int d = V(sx[j] + nx + ny, sy[j] + ny - nx, c);
                int e = V(sx[i] - nx + ny, sy[i] - ny - nx, c);
                Quad(a, b, d, e);
            }
        }

        internal void Ring(double r0, double r1, Color32 c, double f, int seg)
        {
            Color32 clear = new Color32(c.r, c.g, c.b, 0);
            double cx, cy;
            Map(0, 0, out cx, out cy);
            int b = Nv;
            // Segment seg repeats the first angle, giving a closed seam with its own vertices
            // rather than wrapping indices.
            for (int i = 0; i <= seg; i++)
            {
                double a = 2 * Math.PI * i / seg;
                double co = Math.Cos(a), si = Math.Sin(a);
                double ox, oy, ix, iy;
                Map(r0 * co, r0 * si, out ox, out oy);
                Map(r1 * co, r1 * si, out ix, out iy);
                // The feather runs outward from the centre in canvas space.
                double rx = ix - cx, ry = iy - cy, rl = Math.Sqrt(rx * rx + ry * ry);
                // The feather is a fixed canvas length f, not scaled by the layer, and it points
                // away from the centre for both edges.
                double nx = rl > 1e-9 ? rx / rl * f : 0, ny = rl > 1e-9 ? ry / rl * f : 0;
                // There are four vertices per step: outer fade, outer edge, inner edge and inner
                // fade. The quads below rely on this stride.
                V(ox - nx, oy - ny, clear);
                V(ox, oy, c);
                V(ix, iy, c);
                V(ix + nx, iy + ny, clear);
            }
            for (int i = 0; i < seg; i++)
            {
                int o0 = b + i * 4, o1 = o0 + 4;
                Quad(o0, o1, o1 + 1, o0 + 1);
                Quad(o0 + 1, o1 + 1, o1 + 2, o0 + 2);
                Quad(o0 + 2, o1 + 2, o1 + 3, o0 + 3);
            }
        }

        internal void Disc(double r, Color32 c, double f, int seg, double ox = 0, double oy = 0)
        {
            Room(seg);
            for (int i = 0; i < seg; i++)
            {
                double a = 2 * Math.PI * i / seg;
                Map(ox + r * Math.Cos(a), oy + r * Math.Sin(a), out sx[i], out sy[i]);
            }
            Convex(sx, sy, seg, c, f);
        }

        /// <summary>
        /// A soft glow: a centre vertex and eight rings whose alpha falls off
        /// quadratically towards the edge.
        /// </summary>
        internal void Glow(double r, Color32 c, int seg)
        {
            int fan = VL(0, 0, c);
            int prev = -1;
            for (int k = 1; k <= 8; k++)
            {
                double t = k / 8.0;
                // Alpha follows (1 - t)². For example, the ring at t = 0.5 has a quarter of the
                // centre's alpha, and the outermost ring, at t = 1, has none.
                double a = (1 - t) * (1 - t);
                Color32 cc = new Color32(c.r, c.g, c.b, (byte)(c.a * a));
                int b = Nv;
                for (int i = 0; i < seg; i++)
                {
                    double an = 2 * Math.PI * i / seg;
                    VL(r * t * Math.Cos(an), r * t * Math.Sin(an), cc);
                }
                for (int i = 0; i < seg; i++)
                {
                    int j = (i + 1) % seg;
                    // The first ring is a fan from the centre; each later one is stitched to the
                    // previous ring.
                    if (prev < 0) Tri(fan, b + i, b + j);
                    else Quad(prev + i, prev + j, b + j, b + i);
                }
                prev = b;
            }
        }

        internal void Line(double x0, double y0, double x1, double y1, double w, Color32 c, double f = 0)
        {
            double dx = x1 - x0, dy = y1 - y0, l = Math.Sqrt(dx * dx + dy * dy);
            // Zero-length or zero-width lines draw nothing.
            if (l < 1e-9 || w <= 0) return;
            double nx = -dy / l * w * 0.5, ny = dx / l * w * 0.5;
            double ax0, ay0, bx0, by0, ax1, ay1, bx1, by1;
            Map(x0 + nx, y0 + ny, out ax0, out ay0);
            Map(x0 - nx, y0 - ny, out bx0, out by0);
            Map(x1 + nx, y1 + ny, out ax1, out ay1);
            Map(x1 - nx, y1 - ny, out bx1, out by1);
            // The feather runs outward across the line in canvas space, computed once
            // from the start's width.
            double cqx = ax0 - bx0, cqy = ay0 - by0, cql = Math.Sqrt(cqx * cqx + cqy * cqy);
            double efx = cql > 1e-12 ? cqx / cql * f : 0, efy = cql > 1e-12 ? cqy / cql * f : 0;
            Color32 clear = new Color32(c.r, c.g, c.b, 0);
            int f0 = V(ax0 + efx, ay0 + efy, clear), n0 = V(ax0, ay0, c), n1 = V(bx0, by0, c), f1b = V(bx0 - efx, by0 - efy, clear);
            int f2 = V(ax1 + efx, ay1 + efy, clear), n2 = V(ax1, ay1, c), n3 = V(bx1, by1, c), f3b = V(bx1 - efx, by1 - efy, clear);
            // There are three strips: a fade on one side, the solid core, and a fade on the other.
            Quad(f0, f2, n2, n0);
            Quad(n0, n2, n3, n1);
            Quad(n1, n3, f3b, f1b);
        }

        internal void Rect(double x0, double y0, double x1, double y1, Color32 c)
        {
            // UVs go from 0 to 1 over the rectangle, so a texture is stretched across it.
            int a = VL(x0, y0, c, 0, 0), b = VL(x1, y0, c, 1, 0), d = VL(x1, y1, c, 1, 1), e = VL(x0, y1, c, 0, 1);
            Quad(a, b, d, e);
        }

        /// <summary>
        /// Triangles for a simple polygon, given its vertices and its triangle list
        /// as authored.
        /// </summary>
        internal void Tris(double[] pts, int[] tri, Color32 c)
        {
            int b = Nv;
            int n = pts.Length / 2;
            for (int i = 0; i < n; i++) VL(pts[2 * i], pts[2 * i + 1], c);
            for (int j = 0; j + 2 < tri.Length; j += 3)
                Tri(b + tri[j], b + tri[j + 1], b + tri[j + 2]);
        }

        internal void Fan(double[] lx, double[] ly, int n, Color32 c)
        {
            // The fan is centred on the local origin, not on the points' centroid.
            int fa = VL(0, 0, c);
            int b = Nv;
            for (int i = 0; i < n; i++) VL(lx[i], ly[i], c);
            for (int i = 0; i < n; i++) Tri(fa, b + i, b + (i + 1) % n);
        }
    }
}
