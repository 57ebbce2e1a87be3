using System.Collections.Generic;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Terrain
{
    // Cuts capsules out of the map's box terrain. A box the capsule reaches is switched off and
    // rebuilt from what is left, in its own frame: the parts beside the cut whole, and across it
    // columns (cells at most 0.25 wide) keeping what lies below and above the capsule, neighbouring
    // columns with the same cut merged. Each part copies the box's layer, colour and sorting on
    // CarveGfx.Square, and its SpriteMask, so the ground fill still shows.
    internal static class TerrainCarve
    {
        private static readonly RaycastHit2D[] Hits = new RaycastHit2D[24];

        // The number of boxes cut or removed. ThinOnly leaves boxes thicker than 'thin' alone.
        internal static int CarveCapsule(Vector2 a, Vector2 b, float radius, CarveFilter filter, float thin)
        {
            if (radius <= 0f) return 0;
            MapManager mm = MapManager.instance;
            Map map = mm != null && mm.currentMap != null ? mm.currentMap.Map : null;
            // Without a loaded map, every box in the scene counts as terrain.
            BoxCollider2D[] boxes = map != null ? map.GetComponentsInChildren<BoxCollider2D>() : Object.FindObjectsOfType<BoxCollider2D>();
            int n = 0;
            foreach (BoxCollider2D box in boxes)
                if (Carvable(box) && Carve(box, a, b, radius, filter == CarveFilter.ThinOnly ? thin : float.MaxValue)) n++;
            return n;
        }

        // The nearest carvable surface along the ray.
        internal static bool Raycast(Vector2 origin, Vector2 dir, float dist, out RaycastHit2D hit)
        {
            hit = default;
            int n = Physics2D.RaycastNonAlloc(origin, dir, Hits, dist, Technique.TerrainMask);
            for (int i = 0; i < n; i++)
                if (Carvable(Hits[i].collider) && (hit.collider == null || Hits[i].distance < hit.distance)) hit = Hits[i];
            return hit.collider != null;
        }

        // Solid, still terrain: no trigger, player, bullet, gun or moving body.
        private static bool Carvable(Collider2D c)
        {
            return c != null && c.enabled && !c.isTrigger && c.GetComponentInParent<Player>() == null
                && c.GetComponentInParent<ProjectileHit>() == null && !Technique.IsGun(c)
                && (c.attachedRigidbody == null || c.attachedRigidbody.bodyType != RigidbodyType2D.Dynamic);
        }

        private static bool Carve(BoxCollider2D box, Vector2 a, Vector2 b, float r, float thin)
        {
            Transform t = box.transform;
            Vector3 ls = t.lossyScale;
            float hx = Mathf.Abs(box.size.x * ls.x) * 0.5f, hy = Mathf.Abs(box.size.y * ls.y) * 0.5f;
            if (hx <= 0f || hy <= 0f || Mathf.Min(hx, hy) * 2f > thin) return false;
            Vector2 c = t.TransformPoint(box.offset);
            Quaternion rot = Quaternion.Euler(0f, 0f, t.eulerAngles.z), inv = Quaternion.Inverse(rot);
            Vector2 la = inv * (Vector3)(a - c), lb = inv * (Vector3)(b - c);
            float x0 = Mathf.Max(-hx, Mathf.Min(la.x, lb.x) - r), x1 = Mathf.Min(hx, Mathf.Max(la.x, lb.x) + r);
            if (x0 >= x1 || Mathf.Max(la.y, lb.y) + r <= -hy || Mathf.Min(la.y, lb.y) - r >= hy) return false;

            float step = Mathf.Clamp(r * 0.25f, 0.08f, 0.25f);
            int cols = Mathf.CeilToInt((x1 - x0) / step), rows = Mathf.CeilToInt(2f * hy / step);
            float cw = (x1 - x0) / cols, rh = 2f * hy / rows;
            // Columns as (from x, to x, first and last cut row; -1 for none), merged while the cut matches.
            var spans = new List<Vector4>();
            Add(spans, new Vector4(-hx, x0, -1f, -1f));
            bool cut = false;
            for (int i = 0; i < cols; i++)
            {
                float xc = x0 + (i + 0.5f) * cw;
                int j0 = -1, j1 = -1;
                for (int j = 0; j < rows; j++)
                    if (Bullets.DistanceToSegment(new Vector2(xc, -hy + (j + 0.5f) * rh), la, lb) < r) { if (j0 < 0) j0 = j; j1 = j; }
                cut |= j0 >= 0;
                Add(spans, new Vector4(x0 + i * cw, x0 + (i + 1) * cw, j0, j1));
            }
            if (!cut) return false;
            Add(spans, new Vector4(x1, hx, -1f, -1f));

            var look = box.GetComponent<SpriteRenderer>();
            Component mask = CarveGfx.GetMask(box.gameObject);
            if (mask == null) { Component[] ms = CarveGfx.GetMasksInChildren(box.gameObject); if (ms.Length > 0) mask = ms[0]; }
            foreach (Vector4 s in spans)
            {
                if (s.z < 0f) { Part(box, look, mask, c, rot, s.x, s.y, -hy, hy); continue; }
                Part(box, look, mask, c, rot, s.x, s.y, -hy, -hy + s.z * rh);
                Part(box, look, mask, c, rot, s.x, s.y, -hy + (s.w + 1f) * rh, hy);
            }
            box.gameObject.SetActive(false);
            return true;
        }

        private static void Add(List<Vector4> spans, Vector4 s)
        {
            if (s.y - s.x <= 1e-4f) return;
            Vector4 last = spans.Count > 0 ? spans[spans.Count - 1] : Vector4.zero;
            if (spans.Count > 0 && last.z == s.z && last.w == s.w && Mathf.Abs(last.y - s.x) < 1e-4f) spans[spans.Count - 1] = new Vector4(last.x, s.y, s.z, s.w);
            else spans.Add(s);
        }

        // A box from (x0, y0) to (x1, y1) in the source box's frame, beside it in the hierarchy.
        private static void Part(BoxCollider2D src, SpriteRenderer look, Component mask, Vector2 c, Quaternion rot, float x0, float x1, float y0, float y1)
        {
            if (x1 - x0 < 0.02f || y1 - y0 < 0.02f) return;
            var go = new GameObject("SV_CarvePiece") { layer = src.gameObject.layer };
            Transform t = go.transform;
            Vector2 at = c + (Vector2)(rot * new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, 0f));
            t.position = new Vector3(at.x, at.y, src.transform.position.z);
            t.rotation = rot;
            // Square and a unit collider, so the scale is the part's size.
            t.localScale = new Vector3(x1 - x0, y1 - y0, 1f);
            t.SetParent(src.transform.parent, true);
            go.AddComponent<BoxCollider2D>().size = Vector2.one;
            if (look != null)
            {
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = CarveGfx.Square;
                sr.color = look.color;
                sr.sortingLayerID = look.sortingLayerID;
                sr.sortingOrder = look.sortingOrder;
                sr.maskInteraction = look.maskInteraction;
            }
            if (mask != null) CarveGfx.CloneMask(mask, go, CarveGfx.Square, true);
        }
    }
}
