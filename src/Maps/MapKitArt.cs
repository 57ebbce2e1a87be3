/*
 * Draws a map's custom art once the map's objects exist, and keeps it placed every frame. Init
 * stores the spec, the object ids and the owning map. Update waits until the third frame and then
 * runs Build, which takes a share of the map's textures, finds the pieces and turns each layer
 * into a Part with its own SpriteRenderer. LateUpdate then moves every Part onto its piece or the
 * map origin and applies its motion. Any exception disables all renderers and stops both loops for
 * good, and OnDestroy frees the sprites and gives back the texture share.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Terrain;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>
    /// The art of one placed map: a base colour and back/front pictures anchored on the reference piece,
    /// the ground paint cut per piece (so a broken piece takes its paint along) and skins that follow
    /// moving pieces. MapKitArtDriver creates it in the map's scene.
    /// </summary>
    internal sealed class MapKitArt : MonoBehaviour
    {
        /// <summary>
        /// Depths: back layers at 0, ground paint and skins at -51, front layers at -53, whatever
        /// depth the followed piece has.
        /// </summary>
        private const float BackZ = 0f, GroundZ = -51f, FrontZ = -53f;
        private const int GroundOrder = 1, FrontOrder = 3;

        /// <summary>Set by the driver while the theme particles are off for this map; the base colour shows only then.</summary>
        internal bool Hiding { get; set; }

        /// <summary>
        /// parts holds every drawn piece of art and is walked in LateUpdate; sprites holds every
        /// sprite made by Cut, so OnDestroy can destroy them while the shared textures stay cached.
        /// </summary>
        private readonly List<Part> parts = new List<Part>();
        private readonly List<Sprite> sprites = new List<Sprite>();
        private MapKitMap spec;
        private Map map;
        private string[] ids;
        /// <summary>
        /// objs is filled by FindInstances in the same order as ids, and a layer's or spec's piece
        /// index points into it.
        /// </summary>
        private GameObject[] objs;
        private int frames;
        private bool built, failed, acquired;

        private sealed class Part
        {
            public MapKitLayer L;
            public SpriteRenderer R;
            public GameObject Obj;      // the piece followed; null for a layer anchored on the map
            public MapKitPiece Piece;
            public Vector2 Off;         // design offset from the piece centre
            public float Rot;
            public Vector3 Scale = Vector3.one;
            public Color Col;
        }

        /// <summary>
        /// Init must run before the first Update: until spec is set, Update does nothing.
        /// </summary>
        internal void Init(MapKitMap m, string[] objectIds, Map owner)
        {
            spec = m;
            ids = objectIds;
            objs = new GameObject[objectIds.Length];
            map = owner;
        }

        /// <summary>Particles go off once this map has been entered, or at once when the map before was painted too.</summary>
        internal bool WantsParticlesOff(bool prevPainted)
        {
            return !failed && spec != null && spec.HideThemeParticles && map != null && (prevPainted || map.hasEntered);
        }

        private void Update()
        {
            if (failed || spec == null) return;
            // The owning map has gone, so the art removes itself, and OnDestroy releases the
            // textures.
            if (map == null) { Destroy(gameObject); return; }
            // Built on the third frame, once the map's objects exist and are placed.
            if (!built && ++frames >= 3)
            {
                try { Build(); }
                catch (Exception e) { Fail("build", e); }
            }
        }

        /// <summary>
        /// LateUpdate runs after the frame's movement, so skins and cut paint follow pieces that
        /// moved this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (!built || failed) return;
            try { foreach (var p in parts) Place(p); }
            catch (Exception e) { Fail("draw", e); }
        }

        private void OnDestroy()
        {
            foreach (var s in sprites) if (s != null) Destroy(s);
            sprites.Clear();
            // acquired pairs this Release with the Acquire in Build, so art that never built does
            // not lower another map's count.
            if (acquired && spec != null) MapKitTextures.Release(spec.Key);
            acquired = false;
        }

        private void Fail(string what, Exception e)
        {
            failed = true;
            MapKit.Log?.LogWarning(string.Format("[MAPS] art on '{0}' stopped ({1}): {2}", spec?.Name, what, e));
            foreach (var p in parts) if (p.R != null) p.R.enabled = false;
        }

        private void Build()
        {
            // built is set first, so a Build that throws is not retried every frame.
            built = true;
            MapKitTextures.Acquire(spec.Key);
            acquired = true;
            MapKitBridge.FindInstances(map.transform, ids, objs);
            foreach (var l in spec.Layers)
            {
                if (l == null) continue;
                if (l.Kind == MapKitLayerKind.Paint) { Paint(l); continue; }
                Texture2D tex = string.IsNullOrEmpty(l.File) ? null : MapKitTextures.Get(spec.Key, l.File);
                // Only the base colour is drawn without a texture.
                if (tex == null && l.Kind != MapKitLayerKind.Base) continue;
                var p = new Part { L = l, Off = new Vector2(l.X, l.Y), Rot = l.Rot, Col = l.Tint };
                if (l.Kind == MapKitLayerKind.Skin)
                {
                    // A skin on a piece index outside objs or Pieces, or on a piece not found in
                    // the scene, is skipped.
                    if (l.Piece < 0 || l.Piece >= objs.Length || l.Piece >= spec.Pieces.Length || objs[l.Piece] == null) continue;
                    p.Obj = objs[l.Piece];
                    p.Piece = spec.Pieces[l.Piece];
                    // A skin's offset is taken from the piece's design centre, so Place can turn
                    // it with the piece.
                    p.Off = new Vector2(l.X - p.Piece.X, l.Y - p.Piece.Y);
                }
                Sprite s;
                if (tex == null) { s = CarveGfx.Square; p.Scale = new Vector3(l.W, l.H, 1f); }
                else
                {
                    s = Cut(tex, new Rect(0, 0, tex.width, tex.height), l.W);
                    // Cut sets the sprite width to l.W, so the natural height is
                    // tex.height*l.W/tex.width. For a 200x100 texture with W=4 and H=4, that
                    // height is 2, and the y scale is 2.
                    p.Scale = new Vector3(1f, l.H / Mathf.Max(0.0001f, tex.height * l.W / tex.width), 1f);
                }
                // A base layer sorts 1000 below its order, under every back layer of the same
                // order. Skins share the ground order with the paint, and front layers sort above
                // both.
                if (l.Kind == MapKitLayerKind.Base || l.Kind == MapKitLayerKind.Back) Add(p, s, "Background", l.Order - (l.Kind == MapKitLayerKind.Base ? 1000 : 0));
                else if (l.Kind == MapKitLayerKind.Skin) Add(p, s, "MapParticle", GroundOrder);
                else Add(p, s, "MapParticle", FrontOrder + l.Order);
            }
            MapKit.Log?.LogInfo(string.Format("[MAPS] art on '{0}' ({1} parts, {2})", spec.Name, parts.Count, MapKit.ModName));
        }

        /// <summary>Cuts the paint under each placed piece without a skin; the cut follows its piece.</summary>
        private void Paint(MapKitLayer l)
        {
            Texture2D tex = MapKitTextures.Get(spec.Key, l.File);
            if (tex == null) return;
            // left and bottom are the paint's lower-left corner in design units; ppu and ppv are
            // texture pixels per unit across and up.
            float left = l.X - l.W * 0.5f, bottom = l.Y - l.H * 0.5f;
            float ppu = tex.width / Mathf.Max(0.01f, l.W), ppv = tex.height / Mathf.Max(0.01f, l.H);
            for (int i = 0; i < spec.Pieces.Length && i < objs.Length; i++)
            {
                var pc = spec.Pieces[i];
                if (objs[i] == null || Skinned(i)) continue;
                // The design box of the (rotated) piece, in texture pixels.
                float c = Mathf.Abs(Mathf.Cos(pc.Rot * Mathf.Deg2Rad)), sn = Mathf.Abs(Mathf.Sin(pc.Rot * Mathf.Deg2Rad));
                // Half extents of the rotated piece's axis-aligned box. For W=2, H=1 and Rot 90,
                // c=0 and sn=1, which gives ex=0.5 and ey=1.
                float ex = (c * pc.W + sn * pc.H) * 0.5f, ey = (sn * pc.W + c * pc.H) * 0.5f;
                int x0 = Mathf.Clamp(Mathf.RoundToInt((pc.X - ex - left) * ppu), 0, tex.width);
                int x1 = Mathf.Clamp(Mathf.RoundToInt((pc.X + ex - left) * ppu), 0, tex.width);
                int y0 = Mathf.Clamp(Mathf.RoundToInt((pc.Y - ey - bottom) * ppv), 0, tex.height);
                int y1 = Mathf.Clamp(Mathf.RoundToInt((pc.Y + ey - bottom) * ppv), 0, tex.height);
                // A piece outside the paint, or one thinner than a pixel, gets no cut.
                if (x1 - x0 < 1 || y1 - y0 < 1) continue;
                var p = new Part
                {
                    L = l, Obj = objs[i], Piece = pc, Col = l.Tint, Scale = new Vector3(1f, ppu / ppv, 1f),
                    Off = new Vector2(left + (x0 + x1) * 0.5f / ppu - pc.X, bottom + (y0 + y1) * 0.5f / ppv - pc.Y),
                };
                Add(p, Cut(tex, new Rect(x0, y0, x1 - x0, y1 - y0), (x1 - x0) / ppu), "MapParticle", GroundOrder);
            }
        }

        /// <summary>
        /// A piece with any skin layer keeps no paint cut, so the skin alone covers it.
        /// </summary>
        private bool Skinned(int piece)
        {
            foreach (var l in spec.Layers)
                if (l != null && l.Kind == MapKitLayerKind.Skin && l.Piece == piece) return true;
            return false;
        }

        private Sprite Cut(Texture2D tex, Rect r, float width)
        {
            // The pivot is at the centre, and the pixels per unit make the sprite exactly width
            // units wide.
            var s = Sprite.Create(tex, r, new Vector2(0.5f, 0.5f), r.width / Mathf.Max(0.0001f, width));
            s.name = tex.name;
            sprites.Add(s);
            return s;
        }

        private void Add(Part p, Sprite s, string layer, int order)
        {
            var go = new GameObject("dalvovik-art-" + (p.L.File ?? "base"));
            // The empty catch lets the art go on when the NoMask tag is not defined.
            try { go.tag = "NoMask"; } catch { }
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = s;
            sr.color = p.Col;
            sr.sortingLayerID = SortingLayer.NameToID(layer);
            sr.sortingOrder = order;
            sr.maskInteraction = SpriteMaskInteraction.None;
            p.R = sr;
            parts.Add(p);
            // The part is placed at once, so it does not show at the wrong spot before the next
            // LateUpdate.
            Place(p);
        }

        private void Place(Part p)
        {
            var l = p.L;
            bool show;
            Vector3 at;
            float rot = p.Rot;
            if (p.Obj != null)
            {
                // A piece that is switched off or broken hides its paint and skin.
                show = p.Obj.activeInHierarchy && !MapKitBreaks.IsBroken(p.Obj);
                var t = p.Obj.transform;
                // turn is how far the piece has rotated from its design angle. With a design Rot
                // of 0, a piece now at 90 degrees and Off (1, 0), the art sits one unit above the
                // piece.
                float turn = t.eulerAngles.z - p.Piece.Rot;
                at = t.position + Quaternion.Euler(0f, 0f, turn) * (Vector3)p.Off;
                rot += turn;
            }
            else
            {
                // Map-anchored layers always show, except the base colour, which shows only while
                // Hiding.
                show = l.Kind != MapKitLayerKind.Base || Hiding;
                at = Origin() + (Vector3)p.Off;
            }
            if (p.R.enabled != show) p.R.enabled = show;
            if (!show) return;
            // w is a sine with M2 as its rate and M3 as its phase; Spin and Drift use Time.time
            // directly.
            float w = Mathf.Sin(Time.time * l.M2 + l.M3), scale = 1f, alpha = 1f;
            switch (l.Motion)
            {
                case MapKitLayerKind.Spin: rot += l.M1 * Time.time; break;
                case MapKitLayerKind.Bob: at.y += l.M1 * w; break;
                case MapKitLayerKind.Sway: rot += l.M1 * w; break;
                case MapKitLayerKind.Flicker: alpha = 1f - l.M1 * (0.5f + 0.5f * w); break;
                case MapKitLayerKind.Drift:
                    // x is wrapped into [0, M2) and then shifted to [-M2/2, M2/2). With M2=10,
                    // x=13 wraps to 3 and ends at -2. When M2 is zero or less, Drift does not move
                    // the layer.
                    if (l.M2 > 0f) { float x = l.M1 * Time.time + l.M3; at.x += x - l.M2 * Mathf.Floor(x / l.M2) - l.M2 * 0.5f; }
                    break;
                case MapKitLayerKind.Pulse: scale = 1f + l.M1 * w; break;
            }
            float z = l.Kind == MapKitLayerKind.Base || l.Kind == MapKitLayerKind.Back ? BackZ : l.Kind == MapKitLayerKind.Front ? FrontZ : GroundZ;
            var tr = p.R.transform;
            tr.position = new Vector3(at.x, at.y, z);
            tr.rotation = Quaternion.Euler(0f, 0f, rot);
            tr.localScale = p.Scale * scale;
            // Only Flicker rewrites the colour each frame; every other motion keeps the tint set
            // in Add.
            if (l.Motion == MapKitLayerKind.Flicker) { var col = p.Col; col.a *= alpha; p.R.color = col; }
        }

        /// <summary>Where design (0, 0) lies: from the reference piece as placed, else the map's own position.</summary>
        private Vector3 Origin()
        {
            var r = spec.RefObject >= 0 && spec.RefObject < objs.Length ? objs[spec.RefObject] : null;
            if (r == null) return map.transform.position;
            var pos = r.transform.position;
            // The reference piece's current position, less its design position, is where design
            // (0, 0) now lies.
            return new Vector3(pos.x - spec.RefX, pos.y - spec.RefY, 0f);
        }
    }
}
