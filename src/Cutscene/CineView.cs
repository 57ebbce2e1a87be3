/*
 * Builds and animates the Unity objects for one cutscene run. The constructor makes three root
 * groups: an overlay group under host root 0, a canvas group under root 1, and a plain puppet
 * group under root 2. It then builds one node per eligible layer in two passes, followed by the
 * post, impact, top and optional stamp graphics. Each call to Draw switches nodes on or off from
 * play.Drawn and the show rule, and refreshes the visible ones from play's per-layer arrays. It
 * then rebuilds the post, impact, top and stamp meshes in that order. Destroy releases render
 * textures and tears down the three groups.
 */
using System;
using System.Linq;
using UnboundLib;
using UnboundLib.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using StandverseCards.Cutscene;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// Per-layer values such as position, scale, alpha and channel slots are read from play arrays
    /// indexed by layer index; this class turns them into GameObjects and meshes.
    /// </summary>
    internal sealed class CineView
    {
        private readonly CineRun run;
        /// <summary>
        /// Supplies the evaluated per-layer arrays (Px, Py, Rot, Sx, Sy, U, Al, Tl, Drawn, Val)
        /// that every update reads by layer index.
        /// </summary>
        private readonly CinePlay play;
        private readonly CineDoc doc;

        /// <summary>
        /// Indexed like doc.Layers. An entry stays null when its layer was filtered out, is of type
        /// 8, 9 or 10, threw while being built, or produced no object.
        /// </summary>
        private readonly Node[] nodes;
        /// <summary>
        /// Overlay-space parent under host root 0; graphics under it take no sorting order of their
        /// own.
        /// </summary>
        private readonly GameObject oGroup;
        /// <summary>
        /// World/effect canvas group under host root 1, holding post, impact, silhouettes and
        /// world-space layers.
        /// </summary>
        private readonly GameObject wGroup;
        /// <summary>
        /// Plain Transform group under host root 2 for puppets and own-scene studios; it has no
        /// RectTransform.
        /// </summary>
        private readonly GameObject pGroup;
        /// <summary>
        /// Post effects are drawn at sorting order 31000, above the layer ranks CineArt.Order
        /// produces for world layers.
        /// </summary>
        private readonly CineGraphic post;
        /// <summary>
        /// Flash and local-shock cues, with inline silhouettes, at sorting order 31900.
        /// </summary>
        private readonly CineGraphic impact;
        private readonly CineGraphic top;
        /// <summary>
        /// Created only when run.Stamped is set; otherwise null, and DrawStamp returns at once.
        /// </summary>
        private readonly CineGraphic stampBand;
        private readonly TextMeshProUGUI stampText;

        /// <summary>
        /// Static scratch vertex buffers shared by every view and every polygon built here. Their
        /// contents last only until the next fill. A star with 120 points uses 240 entries.
        /// </summary>
        private static readonly double[] Lx = new double[512];
        private static readonly double[] Ly = new double[512];
        /// <summary>
        /// The silhouette colour DrawImpact starts from before any flash cue sets one.
        /// </summary>
        private static readonly Color32 Black = new Color32(0x00, 0x00, 0x00, 0xFF);

        /// <summary>
        /// Runtime record for one built layer: its objects, its cached buffers and its on/off
        /// state.
        /// </summary>
        private sealed class Node
        {
            internal CineLayer L;
            /// <summary>
            /// Layer index, used to read the play arrays and nodes.
            /// </summary>
            internal int I;

            internal GameObject Go;      // the GameObject whose active flag is toggled
            internal GameObject Pup;     // puppet root
            internal GameObject Studio;  // own scene: studio + render-to-texture display
            internal CineGraphic G;      // the mesh graphic (sorting owner)
            internal CineGraphic SilG;   // silhouette graphic for non-parented sil layers
            internal TextMeshProUGUI Txt;
            internal CineProvider Prov;
            internal SpriteRenderer[] Srs;   // puppet renderers for tint + silhouette
            internal Color[] SrBase;

            internal Texture2D Tex;          // own-space sprite/prop source
            internal RenderTexture Rt;       // own-space display texture
            /// <summary>
            /// Last active state applied, so Draw calls SetActive only when visibility changes.
            /// </summary>
            internal bool On;
            /// <summary>
            /// Set once an update throws; the node stays hidden and is skipped from then on.
            /// </summary>
            internal bool Broken;
            internal bool Blob;
            /// <summary>
            /// True when a clipping container's start alpha is about zero. Its mask graphic is then
            /// hidden, and Geo forces full alpha so the stencil still covers the shape.
            /// </summary>
            internal bool MaskOnly;          // container mask with alpha at start: mask-only graphic
            internal Color BlobColor;

            /// <summary>
            /// Triangle index list from CineArt.Triangulate, computed once at build for polygon
            /// shapes.
            /// </summary>
            internal int[] Tri;      // shape 8 triangles
            internal CinePart[] Parts;
            internal CineSeg[] Segs;
            internal CineShard[] Shards;
            /// <summary>
            /// Angle and radius scratch of length nt + 1, filled by CineMath.Shards each draw.
            /// </summary>
            internal double[] Th, Rho;
            /// <summary>
            /// Starts at the impossible colour (-1,-1,-1,-1), so the first UpdateText always
            /// assigns a colour.
            /// </summary>
            internal Color TxtColor;
            /// <summary>
            /// Starts at -1, so the first UpdateText always assigns the font size.
            /// </summary>
            internal float Size = -1f;
        }

        /// <summary>
        /// Build order matters: groups first, then post, layer nodes, impact, top and stamp. Later
        /// objects under the same parent are created after earlier ones.
        /// </summary>
        internal CineView(CineRun run)
        {
            this.run = run;
            play = run.Play;
            doc = run.Doc;
            nodes = new Node[doc.Layers.Length];
            slotKind = new byte[doc.Layers.Length];
            // Tags each layer as art slot a or b from its Id; "^a" is tested first, so an Id
            // containing both counts as slot a.
            for (var c = 0; c < slotKind.Length; c++)
                slotKind[c] = (byte)(doc.Layers[c].Id.Contains("^a") ? 1 : doc.Layers[c].Id.Contains("^b") ? 2 : 0);

            // A root may be null. Make then leaves the group unparented, and pGroup is parented
            // only when root 2 exists.
            var weatherRoot = CineHostLink.Root(0);
            var vfxRoot = CineHostLink.Root(1);
            var worldRoot = CineHostLink.Root(2);

            oGroup = Make("Cine_" + doc.Id, weatherRoot);
            wGroup = Make("Cine_" + doc.Id, vfxRoot);
            // Puppets and studios live in world space, so this group gets a plain Transform
            // instead of Make's RectTransform.
            pGroup = new GameObject("Cine_" + doc.Id);
            if (worldRoot != null) pGroup.transform.SetParent(worldRoot, false);

            post = Graphic("post", wGroup.transform, 31000);
            // Pass 0 builds free layers and pass 1 builds children of clipping containers. A
            // container's node therefore already sits in nodes when its children look it up.
            for (int pass = 0; pass < 2; pass++)
                foreach (var i in doc.Order)
                    Build(i, pass);   // pass 0 = free layers in Order, pass 1 = parented children in Order
            // One below the silhouette graphics at 31901, so those silhouettes sit above the flash
            // field.
            impact = Graphic("impact", wGroup.transform, 31900);
            top = Graphic("top", oGroup.transform, -1);  // ride the overlay's own sorting

            if (run.Stamped)
            {
                stampBand = Graphic("stamp", oGroup.transform, -1);
                stampText = Text(stampBand.transform, StampLabel(doc.Title), 30f, "bold",
                                 "center", new Color(0.9f, 0.88f, 0.82f, 1f),
                                 new Color(0.08f, 0.08f, 0.09f, 1f), 0.12);
            }
        }

        /// <summary>
        /// Creates a RectTransform object whose pivot and anchors are centred, with zero offset and
        /// zero size. Children are placed from their parent's centre.
        /// </summary>
        private static GameObject Make(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            var r = (RectTransform)go.transform;
            r.pivot = r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = Vector2.zero;
            r.sizeDelta = Vector2.zero;
            return go;
        }

        /// <summary>
        /// A negative order adds no Canvas, so the graphic draws within its parent canvas's
        /// sorting. A non-negative order overrides sorting on CineArt.SortingLayer.
        /// </summary>
        private static CineGraphic Graphic(string name, Transform parent, int order)
        {
            var go = Make(name, parent);
            if (order >= 0)
            {
                var c = go.AddComponent<Canvas>();
                c.overrideSorting = true;
                c.sortingLayerName = CineArt.SortingLayer;
                c.sortingOrder = order;
            }
            var g = go.AddComponent<CineGraphic>();
            // Cutscene graphics never block pointer raycasts.
            g.raycastTarget = false;
            return g;
        }

        /// <summary>
        /// Builds layer k only in its matching pass and only when it is in the current cut and in
        /// the played variant. Types 8, 9 and 10 get no node; type 9 layers are read directly by
        /// DrawPost.
        /// </summary>
        private void Build(int k, int pass)
        {
            var L = doc.Layers[k];
            // A layer counts as a child only when its parent is a clipping container; under a
            // non-clipping parent it builds as a free layer.
            var child = L.Parent >= 0 && doc.Layers[L.Parent].Clip;
            if ((pass == 1) != child)
                return;
            // Only layers in this cut and in the played variant are built.
            if (!play.InCut(L)
                || (L.Filter.Variants != null && Array.IndexOf(L.Filter.Variants, play.Variant) < 0))
                return;
            if (L.Type == 8 || L.Type == 9 || L.Type == 10)
                return;

            // A layer under a clipping container builds under it.
            Transform parent;
            // Minus one means no own sorting; pupOrder is the sorting base handed to a world
            // puppet under a container.
            int order = -1;
            int pupOrder = -1;
            if (child)
            {
                var p = nodes[L.Parent];
                // If the container failed or was filtered out, the child is not built, since a
                // mask has nothing to clip it to.
                if (p == null || p.Go == null) return;            // container missing: nothing to anchor to
                parent = p.Go.transform;
                var pl = doc.Layers[L.Parent];
                // Under a world-space container, puppet renderers sort one above the container's
                // rank. Under an overlay container, pupOrder stays -1.
                if (pl.Space != 1)
                    pupOrder = CineArt.Order(pl.Rank) + 1;
            }
            else if (L.Space == 1)
            {
                // Overlay layers take no sorting order and draw within the overlay group's canvas.
                parent = oGroup.transform;
            }
            else
            {
                parent = wGroup.transform;
                // World layers get their own Canvas order derived from the layer's rank.
                order = CineArt.Order(L.Rank);
            }

            var n = new Node { L = L, I = k };
            // On an exception the node is dropped and nodes[k] stays null, so Draw never touches
            // this layer.
            try { Create(n, parent, order, pupOrder); }
            catch (Exception e)
            {
                Cine.Warn("build:" + doc.Id + ":" + L.Id, "[CINE] '" + doc.Id + "' layer '" + L.Id + "' couldn't be built: " + e.Message);
                return;                                            // off for the cut
            }
            // Happens, for example, when no puppet provider is registered for the source scheme.
            if (n.Go == null && n.Pup == null) return;             // nothing built

            nodes[k] = n;
            // On/off is the object's own active flag.
            if (n.Go != null) n.Go.SetActive(false);
            if (n.Pup != null) n.Pup.SetActive(false);
        }

        /// <summary>
        /// Dispatches on layer type: 2 is text, 7 is a puppet unless Src starts with "prop:" or
        /// "blob:", and everything else becomes a CineGraphic mesh.
        /// </summary>
        private void Create(Node n, Transform parent, int order, int pupOrder)
        {
            var L = n.L;
            // A null Src is treated as empty, so the prefix checks below are safe.
            var src = L.Src ?? "";
            if (L.Type == 2)   // text
            {
                n.Go = Make(L.Id, parent);
                if (order >= 0) Sort(n.Go, order);
                // An art slot text, if set, replaces the layer's own text. Size 2 is a placeholder
                // that UpdateText overwrites from channel 20.
                n.Txt = Text(n.Go.transform, SlotText(L) ?? L.Text, 2f, L.Font,
                             L.Align, Color.white, Color.black, 0.12, self: true);
                n.TxtColor = new Color(-1, -1, -1, -1);
                ApplyOutline(n);
                return;
            }
            if (L.Type == 7 && !src.StartsWith("prop:") && !src.StartsWith("blob:"))   // puppet
            {
                // A free world puppet uses its rank order. A child uses pupOrder, the container's
                // order plus one, or -1.
                CreatePuppet(n, src, order >= 0 ? order : pupOrder);
                return;
            }

            // Everything else is a mesh graphic: shape, cast emitters, polygon shards, sprites, props
            // and context blobs. A clipping container gets a mask.
            n.G = Graphic(L.Id, parent, order);
            n.Go = n.G.gameObject;
            if (L.Clip)
            {
                // Start alpha is channel 9 at the layer's start time; 0.001 or less counts as
                // invisible.
                n.MaskOnly = StartAlpha(L) <= 0.001;
                n.Go.AddComponent<Mask>().showMaskGraphic = !n.MaskOnly;
            }

            if (L.Type == 0 || (L.Type == 7 && src.StartsWith("prop:")))   // image, prop:Family/name
            {
                // For images, an art-slot sprite takes precedence. Props strip the five-character
                // "prop:" prefix, so "prop:Family/name" loads "Family/name".
                n.Tex = (L.Type == 0 ? SlotSprite(L) : null)
                        ?? CineArt.Sprite(doc.Id, L.Type == 7 ? src.Substring(5) : src);
                n.G.Tex = n.Tex;
                // A separate silhouette graphic exists only for world-space textured layers with
                // Sil set. It sorts at 31901, just above impact, and starts hidden.
                if (L.Sil && n.Tex != null && L.Space == 0)
                {
                    n.SilG = Graphic(L.Id + "_sil", wGroup.transform, 31901);
                    n.SilG.Tex = n.Tex;
                    n.SilG.gameObject.SetActive(false);
                }
            }
            else if (L.Type == 7)   // blob:caster / blob:target
            {
                n.Blob = true;
                // "blob:target" draws the target's colour; any other blob source uses the caster.
                var who = src == "blob:target" ? run.Target : run.Caster;
                n.BlobColor = Color.gray;
                try
                {
                    // The skin colour comes from the player's colour id; if there is no player or
                    // the lookup throws, the blob stays grey.
                    if (who != null) n.BlobColor = PlayerSkinBank.GetPlayerSkinColors(who.colorID()).color;
                }
                catch
                {
                    // No skin colour yet: keep the neutral grey.
                }
            }
            else if (L.Type == 3)   // emitter
            {
                // Particle buffer sized by L.N, and never smaller than 1, so Burst always has a
                // slot to fill.
                n.Parts = new CinePart[Math.Max(1, L.N)];
            }
            else if (L.Type == 5)   // crack
            {
                n.Segs = new CineSeg[Math.Max(1, L.N)];
            }
            else if (L.Type == 6)   // volume
            {
                // Shard count is twice nt. For example, N = 10 gives nt = 5, ten shards, and Th
                // and Rho of length 6; N below 6 still gives nt = 3.
                int nt = Math.Max(3, L.N / 2);
                n.Shards = new CineShard[2 * nt];
                n.Th = new double[nt + 1];
                n.Rho = new double[nt + 1];
            }
            else if (L.Type == 1 && L.ShapeKind == 8 && L.Points != null)
            {
                // Ear-clip the footprint once instead of every frame.
                n.Tri = CineArt.Triangulate(L.Points);
            }
        }

        /// <summary>
        /// Resolves the provider by the scheme before the first colon, for example "foo:bar" gives
        /// "foo". When the colon is first or missing, the whole source is the scheme.
        /// </summary>
        private void CreatePuppet(Node n, string src, int order)
        {
            var L = n.L;
            var colon = src.IndexOf(':');
            var scheme = colon > 0 ? src.Substring(0, colon) : src;
            CineProvider prov;
            // With no provider, the node gets neither Go nor Pup, so Build discards it after the
            // warning.
            if (!Cine.Providers.TryGetValue(scheme, out prov))
            {
                Cine.Warn("prov:" + scheme, "[CINE] " + Cine.ModName + ": no puppet provider '" + scheme + "' registered ('" + src + "' in '" + doc.Id + "' draws nothing).");
                return;
            }
            n.Prov = prov;

            if (L.Space == 1)
            {
                // Own scene: a far-off studio rendered through its camera into a texture.
                n.Studio = new GameObject("CineStudio_" + L.Id);
                n.Studio.transform.SetParent(pGroup.transform, false);
                // Studios sit far from the play area at y = 9000, spaced 60 units apart in x
                // across 50 reusable slots counted by the static studioCount.
                n.Studio.transform.position = new Vector3(9000f + 60f * (studioCount++ % 50), 9000f, 0f);
                n.Pup = prov.Make(src, n.Studio.transform);

                var w = play.Get(n.I, 10, 81.0);
                var h = play.Get(n.I, 13, 121.5);
                var tw = 256;
                // Texture width is fixed at 256 and height follows the layer's aspect, clamped to
                // 64–512. The defaults 81 × 121.5 give 256 × 384.
                var th = Mathf.Clamp((int)(256.0 * h / Math.Max(1, w)), 64, 512);
                n.Rt = new RenderTexture(tw, th, 16, RenderTextureFormat.ARGB32);
                var camObj = new GameObject("cam");
                var cam = camObj.AddComponent<Camera>();
                cam.transform.SetParent(n.Studio.transform, false);
                cam.transform.localPosition = new Vector3(0f, 0f, -20f);
                cam.orthographic = true;
                // Treats 27 layer units as one world unit, the same factor the blob radius uses in
                // own space. A height of 121.5 gives an orthographic half-height of 2.25.
                cam.orthographicSize = (float)(h / 27.0 / 2.0);
                cam.clearFlags = CameraClearFlags.SolidColor;
                // A fully transparent clear, so only the puppet shows on the overlay.
                cam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                cam.targetTexture = n.Rt;
                cam.depth = -60f;

                // The display quad lives in the overlay group. Go is this quad, so toggling it
                // hides the picture, while Pup, the studio puppet, is toggled separately.
                n.G = Graphic(L.Id, oGroup.transform, -1);
                n.G.Tex = n.Rt;
                n.Go = n.G.gameObject;
            }
            else
            {
                n.Pup = prov.Make(src, pGroup.transform);
                // Keep every renderer the provider creates within the layer's own sorting range.
                if (n.Pup != null)
                {
                    // Keeps each provider renderer's own order 0–3 as an offset inside the layer's
                    // range. For example, with order 100, a renderer at 7 becomes 103 and one at
                    // -2 becomes 100.
                    foreach (var r in n.Pup.GetComponentsInChildren<Renderer>(true))
                    {
                        int source = Mathf.Clamp(r.sortingOrder, 0, 3);
                        r.sortingLayerName = CineArt.SortingLayer;
                        r.sortingOrder = order + source;
                    }
                }
            }

            if (n.Pup != null)
            {
                // Base colours are captured once, so UpdatePuppet scales each renderer's original
                // alpha instead of compounding earlier fades.
                n.Srs = n.Pup.GetComponentsInChildren<SpriteRenderer>(true);
                n.SrBase = new Color[n.Srs.Length];
                for (int i = 0; i < n.Srs.Length; i++) n.SrBase[i] = n.Srs[i].color;
            }
        }

        private static void Sort(GameObject go, int order)
        {
            var c = go.AddComponent<Canvas>();
            c.overrideSorting = true;
            c.sortingLayerName = CineArt.SortingLayer;
            c.sortingOrder = order;
        }

        /// <summary>
        /// Static, so studios from concurrent or successive views keep cycling through the 50
        /// positions.
        /// </summary>
        private static int studioCount;

        // ---- UI text ------------------------------------------------------------------------

        private static TextMeshProUGUI Text(Transform parent, string text, float size, string font,
                                            string align, Color face, Color outline, double outlineW, bool self = false)
        {
            // With self set, the text component goes on the given object; otherwise a child named
            // "text" is made.
            var go = self ? parent.gameObject : Make("text", parent);
            var t = go.AddComponent<TextMeshProUGUI>();
            var fa = CineArt.Font(font);
            if (fa != null) t.font = fa;
            t.richText = false;
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Overflow;
            t.raycastTarget = false;
            t.fontSize = size;
            t.alignment = align == "left" ? TextAlignmentOptions.MidlineLeft
                        : align == "right" ? TextAlignmentOptions.MidlineRight
                        : TextAlignmentOptions.Midline;
            t.text = text ?? "";
            t.color = face;
            var rt = (RectTransform)go.transform;
            rt.pivot = new Vector2(align == "left" ? 0f : align == "right" ? 1f : 0.5f, 0.5f);
            // The box scales with font size: size 2 gives 52 × 6.4. Word wrapping is off and
            // overflow is allowed, so long text is not clipped.
            rt.sizeDelta = new Vector2(size * 26f, size * 3.2f);
            // Outline width is the given value × 2.5, clamped to 0–0.4 (0.12 gives 0.3). If
            // setting it throws, the text keeps its default outline.
            try { t.outlineWidth = Mathf.Clamp((float)outlineW * 2.5f, 0f, 0.4f); t.outlineColor = outline; }
            catch { }
            return t;
        }

        // ---- Per-cut evaluation ---------------------------------------------------------------

        private double StartAlpha(CineLayer L)
        {
            // With no channel 9 the layer counts as fully opaque; otherwise alpha is component 3
            // of the channel evaluated at T0.
            if (L.Ch[9] == null) return 1.0;
            var v = new double[4];
            CineMath.EvalChan(L.Ch[9], L.T0, play.Inputs, v, 0);
            return v[3];
        }

        /// <summary>
        /// Evaluates outline colour (channel 18) and width (channel 19, default 0.12) once at T0.
        /// Text outlines are not animated afterwards.
        /// </summary>
        private void ApplyOutline(Node n)
        {
            var L = n.L;
            if (L.Ch[18] == null) return;
            var oc = new double[4];
            CineMath.EvalChan(L.Ch[18], L.T0, play.Inputs, oc, 0);
            double ow = 0.12;
            if (L.Ch[19] != null)
            {
                var w = new double[4];
                CineMath.EvalChan(L.Ch[19], L.T0, play.Inputs, w, 0);
                ow = w[0];
            }
            try
            {
                n.Txt.outlineWidth = Mathf.Clamp((float)ow * 2.5f, 0f, 0.4f);
                n.Txt.outlineColor = new Color((float)oc[0], (float)oc[1], (float)oc[2], (float)oc[3]);
            }
            catch { }
        }

        /// <summary>
        /// Keeps the part after the last colon, trimmed and upper-cased, with only printable ASCII.
        /// Over 24 characters it cuts to 24, then back to the last space if one lies past index 8:
        /// "the quick brown fox jumps" becomes "THE QUICK BROWN FOX".
        /// </summary>
        private static string StampLabel(string title)
        {
            var s = title ?? "";
            int colon = s.LastIndexOf(':');
            if (colon >= 0) s = s.Substring(colon + 1);
            var sb = new System.Text.StringBuilder();
            foreach (char c in s.Trim().ToUpperInvariant())
                if (c >= 32 && c < 127) sb.Append(c);
            s = sb.ToString();
            if (s.Length > 24)
            {
                s = s.Substring(0, 24);
                int space = s.LastIndexOf(' ');
                if (space > 8) s = s.Substring(0, space);
            }
            return s;
        }

        // ---- Evaluation -------------------------------------------------------------------------

        internal void Draw()
        {
            // Global fade multiplier folded into every alpha drawn this call.
            var fm = run.FadeMul;
            for (int i = 0; i < nodes.Length; i++)
            {
                var n = nodes[i];
                if (n == null || n.Broken) continue;
                // Visible only when play marks the layer drawn and the show rule passes for the
                // local player.
                bool shown = play.Drawn[i] && ShowOk(n.L);
                if (shown != n.On)
                {
                    n.On = shown;
                    if (n.Go != null) n.Go.SetActive(shown);
                    if (n.Pup != null) n.Pup.SetActive(shown);
                }
                // Hidden layers skip all updates, including puppet ticks.
                if (!shown) continue;   // off layers cost nothing
                try { Update(n, fm); }
                catch (Exception e)
                {
                    // A failure hides the layer for the rest of the run; the warning carries the
                    // full exception text.
                    n.Broken = true;
                    if (n.Go != null) n.Go.SetActive(false);
                    if (n.Pup != null) n.Pup.SetActive(false);
                    Cine.Warn("layer:" + doc.Id + ":" + n.L.Id,
                        "[CINE] '" + doc.Id + "' layer '" + n.L.Id + "' failed and is off: " + e.ToString());
                }
            }
            // Each of these rebuilds its own mesh from scratch, after all layers have been
            // updated.
            DrawPost(fm);
            DrawImpact(fm);
            DrawTop(fm);
            DrawStamp();
        }

        private bool ShowOk(CineLayer L)
        {
            // Show 1 means caster or target is local, 2 the caster only, 3 the target only; any
            // other value shows to everyone.
            switch (L.Show)
            {
                case 1: return Cine.IsLocal(run.Caster) || Cine.IsLocal(run.Target);
                case 2: return Cine.IsLocal(run.Caster);
                case 3: return Cine.IsLocal(run.Target);
            }
            return true;
        }

        /// <summary>
        /// A 1.2-pixel edge softening. Overlay layers are measured in pixels; world layers convert
        /// by pixels per unit, so Ppu 40 gives 0.03.
        /// </summary>
        private double Feather(CineLayer L) => L.Space == 1 ? 1.2 : 1.2 / play.Ppu;
        private double PxPerUnit(CineLayer L) => L.Space == 1 ? 1.0 : play.Ppu;

        private double V(int i, int ch, double def) => play.Get(i, ch, def);
        /// <summary>
        /// Missing channel gives white at the given alpha. Otherwise rgba is read at Val[s..s+3]
        /// with alpha scaled by al. For fill, outline and face (channels 9, 11 and 23), a set
        /// art-slot colour replaces rgb but keeps the channel's alpha.
        /// </summary>
        private Color32 Col(int i, int ch, double al)
        {
            var L = doc.Layers[i];
            if (L.Ch[ch] == null) return CineArt.C32(1.0, 1.0, 1.0, al);
            int s = play.Slot(i, ch);
            var v = play.Val;
            var o = (ch == 9 || ch == 11 || ch == 23) ? SlotOf(i) : null;
            return o != null ? CineArt.C32(o[0], o[1], o[2], v[s + 3] * al) : CineArt.C32(v[s], v[s + 1], v[s + 2], v[s + 3] * al);
        }
        // ---- Art library slots ----
        private string ArtSlot(CineLayer L, string a, string b)
        {
            string sl = L.Id ?? "", key = null;
            if (sl.Contains("^a")) key = a;
            else if (sl.Contains("^b")) key = b;
            if (key == null) return null;
            string v = run.ExtraValue(key);
            return (v != null && v.Length > 0) ? v : null;
        }

        /// <summary>
        /// A slot layer first looks up its own Src as an extra key, then falls back to "sa" or
        /// "sb". "Family/name" loads from that family, a bare name from this doc. Null means the
        /// caller keeps its own sprite.
        /// </summary>
        private Texture2D SlotSprite(CineLayer L)
        {
            string r = null;
            string sl = L.Id ?? "";
            if ((sl.Contains("^a") || sl.Contains("^b")) && !string.IsNullOrEmpty(L.Src))
            {
                string v = run.ExtraValue(L.Src);
                if (!string.IsNullOrEmpty(v)) r = v;
            }
            r = r ?? ArtSlot(L, "sa", "sb");
            if (r == null) return null;
            int sep = r.IndexOf('/');
            Texture2D tx = sep > 0
                ? CineArt.Sprite(r.Substring(0, sep), r.Substring(sep + 1))
                : CineArt.Sprite(doc.Id, r);
            if (tx == null)
                Cine.Warn("slot:" + doc.Id + ":" + r, "[CINE] '" + doc.Id + "' art slot '" + r + "' not found: '" + L.Id + "' keeps its own sprite.");
            return tx;
        }

        private string SlotText(CineLayer L)
        {
            string s = ArtSlot(L, "na", "nb");
            // A '|' in slot text becomes a line break.
            return s == null ? null : s.Replace('|', '\n');
        }

        private readonly byte[] slotKind;   // 0 none, 1 slot a, 2 slot b
        /// <summary>
        /// Returns the run's slot colour for a slot layer, or null when the layer has no slot or
        /// the colour's first component is negative.
        /// </summary>
        private float[] SlotOf(int i)
        {
            float[] c = slotKind[i] == 1 ? run.SlotA : slotKind[i] == 2 ? run.SlotB : null;
            return (c != null && c[0] >= 0f) ? c : null;
        }

        private void Update(Node n, float fm)
        {
            int i = n.I;
            var L = n.L;
            // The layer's evaluated alpha times the global fade.
            double al = play.Al[i] * fm;
            // Text and world puppets set transforms on their own objects instead of building a
            // mesh.
            if (n.Txt != null) { UpdateText(n, al); return; }   // text owns its own transform
            if (n.Pup != null && n.Studio == null) { UpdatePuppet(n, al); return; }

            // Mesh layers, including the display quad of an own-scene puppet, are rebuilt from
            // scratch each update.
            n.G.M.Reset();
            Geo(n, n.G.M, al, false, default(Color32));
            n.G.Commit();

            // Tick only while visible.
            if (n.Studio != null && n.Prov.Tick != null)
                n.Prov.Tick(n.Pup, (float)(play.Tl[i] - L.T0), (float)al);
        }

        // One layer's placement and tessellation, also used for silhouettes.
        private void Geo(Node n, CineMesh m, double al, bool sil, Color32 sc)
        {
            int i = n.I;
            var L = n.L;
            double u = play.U[i];
            m.Xf(play.Px[i], play.Py[i], play.Rot[i], u * play.Sx[i], u * play.Sy[i]);
            double feather = sil ? 0 : Feather(L);
            double ppu = PxPerUnit(L);
            Color32 c = sil ? new Color32(sc.r, sc.g, sc.b, (byte)(sc.a * Mathf.Clamp01((float)al)))
                            : Col(i, 9, al);
            // A clipping container keeps a minimal alpha to mask with, whatever its own fill says.
            if (L.Clip && !sil) c.a = n.MaskOnly ? (byte)255 : Math.Max(c.a, (byte)3);

            switch (L.Type)
            {
                case 1:   // shape
                    Shape(n, m, c, al, feather, ppu, sil);
                    break;

                case 4:   // ring
                {
                    // Channels 14 and 15 give radius and thickness. The defaults 1 and 0.25 make a
                    // band from 0.875 to 1.125.
                    double r = V(i, 14, 1.0), th = V(i, 15, 0.25);
                    double rIn = Math.Max(0.0, r - th / 2.0);
                    // The inner face uses channel 23; silhouettes fill it with the silhouette
                    // colour.
                    Color32 face = sil ? c : Col(i, 23, al);
                    if (face.a > 0 && rIn > 0)
                        m.Disc(rIn, face, 0.0, CineMesh.Segs(rIn * u, ppu));   // the fill colour, not a rim line
                    m.Ring(rIn, r + th / 2.0, c, feather, CineMesh.Segs((r + th / 2.0) * u, ppu));
                    break;
                }

                case 3:   // emitter
                {
                    // Burst writes live particles into the node's buffer and returns how many to
                    // draw. The seed mixes play and layer seeds, so a replay repeats the pattern.
                    int cnt = CineMath.Burst(L, play.Val, play.Slot(i, 0), L.T0, play.Tl[i],
                                             CineMath.MixSeed(play.Seed, L.Seed), n.Parts);
                    for (int k = 0; k < cnt; k++)
                    {
                        var p = n.Parts[k];
                        var cc = sil ? c : CineArt.C32(p.R, p.G, p.B, p.A * p.Alpha * al);
                        // Burst shape 0 draws 8-sided dots, 2 draws rotated squares, and any other
                        // value draws streaks.
                        if (L.BurstShape == 0)
                            m.Disc(p.Size / 2.0, cc, 0.0, 8, p.X, p.Y);
                        else if (L.BurstShape == 2)
                        {
                            double co = Math.Cos(p.Ang * Math.PI / 180.0), si = Math.Sin(p.Ang * Math.PI / 180.0), hs = p.Size / 2.0;
                            for (int q = 0; q < 4; q++)
                            {
                                // Corners go (−,−), (+,−), (+,+), (−,+), a closed quad, then
                                // rotate by the particle angle.
                                double dx = q == 0 || q == 3 ? -hs : hs, dy = q < 2 ? -hs : hs;
                                Lx[q] = p.X + dx * co - dy * si;
                                Ly[q] = p.Y + dx * si + dy * co;
                            }
                            m.ConvexLocal(Lx, Ly, 4, cc);
                        }
                        else
                        {
                            // Sparks are streaks along their travel, never round beads.
                            double co = Math.Cos(p.Ang * Math.PI / 180.0), si = Math.Sin(p.Ang * Math.PI / 180.0);
                            double len = 3.0 * p.Size;
                            // The streak trails behind along the negative direction of travel,
                            // three sizes long and half a size wide.
                            m.Line(p.X, p.Y, p.X - co * len, p.Y - si * len, 0.5 * p.Size, cc);
                        }
                    }
                    break;
                }

                case 5:   // crack
                {
                    int cnt = CineMath.Lines(L, play.Val, play.Slot(i, 0), L.T0, play.Tl[i],
                                              CineMath.MixSeed(play.Seed, L.Seed), n.Segs);
                    for (int k = 0; k < cnt; k++)
                    {
                        var s = n.Segs[k];
                        // Each segment's own alpha scales the layer colour's alpha.
                        var cc = new Color32(c.r, c.g, c.b, (byte)(c.a * s.Alpha));
                        m.Line(s.X0, s.Y0, s.X1, s.Y1, s.W, cc, feather);
                    }
                    break;
                }

                case 6:   // volume
                {
                    int n2 = CineMath.Shards(L, L.T0, play.Tl[i], CineMath.MixSeed(play.Seed, L.Seed), n.Th, n.Rho, n.Shards);
                    // Outline width is channel 12 × U in channel 11's colour. A silhouette passes
                    // a zero-alpha colour, so it gets no outline.
                    double o = V(i, 12, 0.0) * u;
                    Color32 oc = sil ? default(Color32) : Col(i, 11, al);
                    for (int k = 0; k < n2; k++)
                    {
                        var s = n.Shards[k];
                        for (int q = 0; q < s.N; q++) { Lx[q] = s.Xi(q); Ly[q] = s.Yi(q); }
                        m.ConvexLocal(Lx, Ly, s.N, c, feather);
                        if (o > 0 && oc.a > 0) m.OutlineLocal(Lx, Ly, s.N, o, oc);
                    }
                    break;
                }

                case 0:   // image
                case 7:   // prop / blob
                {
                    if (n.Blob)
                    {
                        // Context blob: a disc in the player's skin colour, outlined.
                        double blobR = 0.7 * (L.Space == 1 ? 27.0 : 1.0);
                        var bc = c;
                        if (!sil)
                        {
                            int bs = play.Slot(i, 9); var bv = play.Val;
                            // The skin colour is multiplied by the channel 9 rgb, so a white fill
                            // keeps the raw skin tone.
                            bc = CineArt.C32(n.BlobColor.r * bv[bs], n.BlobColor.g * bv[bs + 1],
                                             n.BlobColor.b * bv[bs + 2], bv[bs + 3] * al);
                        }
                        m.Disc(blobR, bc, feather, CineMesh.Segs(blobR * u, ppu));
                        if (!sil)
                        {
                            int sgc = CineMesh.Segs(blobR * u, ppu);
                            for (int q = 0; q < sgc && q < Lx.Length; q++)
                            { Lx[q] = blobR * Math.Cos(2 * Math.PI * q / sgc); Ly[q] = blobR * Math.Sin(2 * Math.PI * q / sgc); }
                            // A near-black rim 1.5 pixels wide, using the same segment count as
                            // the disc.
                            m.OutlineLocal(Lx, Ly, sgc, 1.5 / ppu,
                                new Color32(0x0D, 0x0D, 0x0F, (byte)(255f * Mathf.Clamp01((float)al))));
                        }
                    }
                    else
                    {
                        // Own-scene puppets show their render texture; images and props show their
                        // sprite. With no texture, nothing is drawn.
                        Texture tx = n.Studio != null ? n.Rt : (Texture)n.Tex;     // effective source: prop render texture
                        if (tx == null) break;
                        double dw = V(i, 10, 4.0);
                        double dh = n.Studio != null ? V(i, 13, dw)
                                                     : dw * tx.height / Math.Max(1, tx.width);
                        // Pivot is a fraction of the size. PivotX 0.5 centres horizontally, 0 puts
                        // the left edge on the origin.
                        double x0 = -L.PivotX * dw, y0 = -L.PivotY * dh;
                        m.Rect(x0, y0, x0 + dw, y0 + dh, c);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Tessellates one shape kind into m around the origin already set by Geo. An outline is
        /// added only when channel 12 × U is positive and the channel 11 colour has alpha.
        /// </summary>
        private void Shape(Node n, CineMesh m, Color32 c, double al, double f, double ppu, bool sil)
        {
            int i = n.I;
            var L = n.L;
            double u = play.U[i];
            double outW = sil ? 0.0 : V(i, 12, 0.0) * u;
            var oc = outW > 0.0 ? Col(i, 11, al) : default(Color32);
            bool outlined = outW > 0.0 && oc.a > 0;

            switch (L.ShapeKind)
            {
                case 0: case 1:   // rect, square
                {
                    // Half of width (channel 10) and height (channel 13), both defaulting to 1.
                    double x = V(i, 10, 1.0) / 2.0, y = V(i, 13, 1.0) / 2.0;
                    Lx[0] = -x; Ly[0] = -y; Lx[1] = x; Ly[1] = -y; Lx[2] = x; Ly[2] = y; Lx[3] = -x; Ly[3] = y;
                    m.ConvexLocal(Lx, Ly, 4, c, f);
                    if (outlined) m.OutlineLocal(Lx, Ly, 4, outW, oc);
                    break;
                }
                case 2:   // ellipse
                {
                    double r = V(i, 14, 1.0);
                    int cnt = CineMesh.Segs(r * u, ppu);
                    m.Disc(r, c, f, cnt);
                    if (outlined)
                    {
                        // Outline points sample the same circle with the same count the disc used.
                        for (int q = 0; q < cnt; q++) { Lx[q] = r * Math.Cos(2 * Math.PI * q / cnt); Ly[q] = r * Math.Sin(2 * Math.PI * q / cnt); }
                        m.OutlineLocal(Lx, Ly, cnt, outW, oc);
                    }
                    break;
                }
                case 3:   // ring
                {
                    double r = V(i, 14, 1.0), th = V(i, 15, 0.1);
                    m.Ring(Math.Max(0.0, r - th / 2.0), r + th / 2.0, c, f, CineMesh.Segs((r + th / 2.0) * u, ppu));
                    break;
                }
                case 4:   // line
                    m.Line(0, 0, V(i, 16, 1.0), 0, V(i, 15, 0.1), c, f);
                    break;
                case 5:   // glow
                {
                    double r = V(i, 14, 1.0);
                    m.Glow(r, c, CineMesh.Segs(r * u, ppu));
                    break;
                }
                case 6:   // star
                {
                    // The point count is clamped to 2–120 so 2 × np fits the scratch buffers.
                    // Vertices alternate between r and r × ir, starting at the top; N = 5 gives 10
                    // vertices 36° apart.
                    int np = Math.Max(2, Math.Min(L.N, 120));
                    double r = V(i, 14, 1.0), ir = V(i, 17, 0.5);
                    for (int k = 0; k < 2 * np; k++)
                    {
                        double rr = k % 2 == 0 ? r : r * ir, a = Math.PI / 2.0 + Math.PI * k / np;
                        Lx[k] = rr * Math.Cos(a); Ly[k] = rr * Math.Sin(a);
                    }
                    m.Fan(Lx, Ly, 2 * np, c);
                    if (outlined) m.OutlineLocal(Lx, Ly, 2 * np, outW, oc);
                    break;
                }
                case 7:   // radial burst
                {
                    double rIn = V(i, 14, 1.0), len = V(i, 16, 1.0), th = V(i, 15, 0.1);
                    for (int k = 0; k < L.N; k++)
                    {
                        // Rays run clockwise from twelve o'clock, each from radius rIn − len to
                        // rIn. N = 4 gives 90°, 0°, −90° and −180°. N of zero or less draws
                        // nothing.
                        double a = (90.0 - k * 360.0 / L.N) * Math.PI / 180.0;
                        double co = Math.Cos(a), si = Math.Sin(a);
                        m.Line(co * (rIn - len), si * (rIn - len), co * rIn, si * rIn, th, c, f);
                    }
                    break;
                }
                // Points holds flat x, y pairs; the outline copy is capped at the scratch
                // capacity.
                case 8:   // polygon: triangle list
                    if (L.Points != null && n.Tri != null)
                    {
                        m.Tris(L.Points, n.Tri, c);
                        if (outlined)
                        {
                            int cnt = Math.Min(L.Points.Length / 2, Lx.Length);
                            for (int k = 0; k < cnt; k++) { Lx[k] = L.Points[2 * k]; Ly[k] = L.Points[2 * k + 1]; }
                            m.OutlineLocal(Lx, Ly, cnt, outW, oc);
                        }
                    }
                    break;
            }
        }

        private void UpdateText(Node n, double al)
        {
            int i = n.I;
            var t = n.Txt;
            var rt = t.rectTransform;
            float size = (float)V(i, 20, 2.0);
            // Font size and box are reassigned only when channel 20 moves by more than 0.001,
            // avoiding text mesh rebuilds.
            if (Math.Abs(size - n.Size) > 0.001f)
            {
                n.Size = size;
                t.fontSize = size;
                rt.sizeDelta = new Vector2(size * 26f, size * 3.2f);
            }
            double u = play.U[i];
            rt.localPosition = new Vector3((float)play.Px[i], (float)play.Py[i], 0f);
            rt.localRotation = Quaternion.Euler(0f, 0f, (float)play.Rot[i]);
            // X scale uses the absolute value of Sx, so text is never mirrored horizontally; the Y
            // sign is kept.
            rt.localScale = new Vector3((float)(u * Math.Abs(play.Sx[i])), (float)(u * play.Sy[i]), 1f);
            int s = play.Slot(i, 9);
            var v = play.Val;
            var sk = SlotOf(i);
            // A slot colour replaces the channel 9 rgb. Alpha is channel alpha × al, clamped to
            // 0–1.
            Color color = sk != null ? new Color(sk[0], sk[1], sk[2], Mathf.Clamp01((float)(v[s + 3] * al)))
                                     : new Color((float)v[s], (float)v[s + 1], (float)v[s + 2], Mathf.Clamp01((float)(v[s + 3] * al)));
            // Assigning colour only on change avoids needless vertex updates.
            if (color != n.TxtColor) { n.TxtColor = color; t.color = color; }
        }

        private void UpdatePuppet(Node n, double al)
        {
            int i = n.I;
            var t = n.Pup.transform;
            double u = play.U[i];
            // World-space puppets are placed by world position and rotation, not local ones.
            t.position = new Vector3((float)play.Px[i], (float)play.Py[i], 0f);
            t.rotation = Quaternion.Euler(0f, 0f, (float)play.Rot[i]);
            t.localScale = new Vector3((float)(u * play.Sx[i]), (float)(u * play.Sy[i]), 1f);
            // A provider with Tick handles its own fading; otherwise each sprite renderer's base
            // alpha is multiplied by al.
            if (n.Prov.Tick != null) { n.Prov.Tick(n.Pup, (float)(play.Tl[i] - n.L.T0), (float)al); return; }
            for (int k = 0; k < n.Srs.Length; k++)
            {
                // Renderers destroyed by the provider are skipped.
                if (n.Srs[k] == null) continue;
                var b = n.SrBase[k];
                n.Srs[k].color = new Color(b.r, b.g, b.b, b.a * Mathf.Clamp01((float)al));
            }
        }

        /// <summary>
        /// Render textures are released explicitly. Destroying the three groups removes every
        /// child, including studios, cameras and text.
        /// </summary>
        internal void Destroy()
        {
            foreach (var n in nodes)
                if (n != null && n.Rt != null) { n.Rt.Release(); UnityEngine.Object.Destroy(n.Rt); }
            if (oGroup != null) UnityEngine.Object.Destroy(oGroup);
            if (wGroup != null) UnityEngine.Object.Destroy(wGroup);
            if (pGroup != null) UnityEngine.Object.Destroy(pGroup);
        }

        // ---- Post, impact, overlay ----------------------------------------------------------

        private bool CamRect(out double cx, out double cy, out double hw, out double hh)
        {
            // Without a main camera these defaults describe a 71.2 × 40 view at the origin, and
            // false is returned.
            cx = cy = 0; hw = 35.6; hh = 20.0;
            var cam = MainCam.instance != null ? MainCam.instance.cam : null;
            if (cam == null) return false;
            var p = cam.transform.position;
            cx = p.x; cy = p.y;
            // A perspective camera falls back to a half-height of 20. Half-width uses an aspect of
            // at least 0.5: size 20 at 16:9 gives about 35.6.
            hh = cam.orthographic ? cam.orthographicSize : 20.0;
            hw = hh * Math.Max(0.5, cam.aspect);
            return true;
        }

        private static void Rect(CineMesh m, double x0, double y0, double x1, double y1, Color32 c)
        {
            // Four vertices with zero UVs, joined into one quad.
            int a = m.V(x0, y0, c, 0, 0), b = m.V(x1, y0, c, 0, 0), q = m.V(x1, y1, c, 0, 0), d = m.V(x0, y1, c, 0, 0);
            m.Quad(a, b, q, d);
        }

        private void Region(CineMesh m, bool disc, double px, double py, double r, Color32 c, double soft)
        {
            // Fully transparent regions add no geometry.
            if (c.a == 0) return;
            if (!disc)
            {
                // Generously past the camera's view, so a pan never scrolls an edge in.
                CamRect(out double cx, out double cy, out double hw, out double hh);
                // Example: a half-width of 35.6 extends to 48, past the view on each side.
                double ex = hw * 1.25 + 3.5, ey = hh * 1.25 + 3.5;
                Rect(m, cx - ex, cy - ey, cx + ex, cy + ey, c);
            }
            else
            {
                m.Xf(px, py, 0, 1, 1);
                // Solid core r × (1 − soft) with a soft edge r × soft. With r = 8 and soft 0.04,
                // the core is 7.68 and the fade is 0.32.
                m.Disc(r * (1.0 - soft), c, r * soft, CineMesh.Segs(r, play.Ppu));
            }
        }

        /// <summary>
        /// Rebuilds the post mesh from every drawn type-9 layer in Order. Each layer's strength is
        /// channel 6 × channel 7 × fade; zero or negative strength skips the layer.
        /// </summary>
        private void DrawPost(float fm)
        {
            var m = post.M;
            m.Reset();
            var L = doc.Layers;
            foreach (var k in doc.Order)
            {
                if (!play.Drawn[k] || L[k].Type != 9) continue;
                // Inside the loop this local hides the post field; post.Commit after the loop
                // refers to the graphic again.
                var post = L[k];
                double f = V(k, 6, 1.0) * V(k, 7, 1.0) * fm;
                if (f <= 0) continue;
                bool disc = post.Region == 1;
                double px = play.Px[k], py = play.Py[k], r = V(k, 14, 8.0);
                if (post.Ch[28] != null)
                {
                    int s = play.Slot(k, 28);
                    var v = play.Val;
                    Region(m, disc, px, py, r, CineArt.C32(v[s], v[s + 1], v[s + 2], v[s + 3] * f), 0.04);
                }
                double desat = V(k, 29, 0), inv = V(k, 30, 0);
                double dim = Math.Min(0.45, V(k, 27, 0));
                if (desat > 0)
                    Region(m, disc, px, py, r, CineArt.C32(post.DesatColor[0], post.DesatColor[1], post.DesatColor[2], 0.60 * desat * f), 0.04);
                if (inv > 0)
                    Region(m, disc, px, py, r, CineArt.C32(post.InvertColor[0], post.InvertColor[1], post.InvertColor[2], 0.60 * inv * f), 0.04);
                // Dim is capped at 0.45, so the scene never goes fully black.
                if (dim > 0)
                    Region(m, disc, px, py, r, CineArt.C32(0, 0, 0, dim * f), 0.04);
                double vig = V(k, 31, 0);
                // The vignette is only drawn for full-screen posts, not disc regions.
                if (vig > 0 && !disc) Vignette(m, 0.70 * vig * f);
            }
            // In this held state a faint full-screen darkening (alpha 0x26) is drawn, with a thin
            // ring of radius 1.36–1.44 around the caster.
            if (run.Mode == 2 && run.Screen && run.Held)
            {
                var hp = (Vector2)run.Caster.transform.position;
                Region(m, false, 0, 0, 0, new Color32(0x00, 0x00, 0x00, 0x26), 0);
                m.Xf(hp.x, hp.y, 0, 1, 1);
                m.Ring(1.36, 1.44, new Color32(0xD8, 0xD2, 0xC4, 0x80), 1.2 / play.Ppu, 48);
            }
            post.Commit();
        }

        /// <summary>
        /// Lays a 21 × 13 vertex grid over the extended camera rect and joins it into 20 × 12
        /// quads. Darkness is shaded per vertex and interpolated across each quad.
        /// </summary>
        private void Vignette(CineMesh m, double strength)
        {
            CamRect(out double cx, out double cy, out double hw, out double hh);
            const int cols = 20, rows = 12;
            double ex = hw * 1.25 + 3.5, ey = hh * 1.25 + 3.5;
            double diag = System.Math.Sqrt(hw * hw + hh * hh);
            // Index of the first grid vertex, so quad indices stay correct after earlier geometry
            // in the same mesh.
            int b = m.Nv;
            for (int j = 0; j <= rows; j++)
                for (int i = 0; i <= cols; i++)
                {
                    double x = -ex + 2 * ex * i / cols, y = -ey + 2 * ey * j / rows;
                    // Distance from the camera centre as a fraction of the view's half-diagonal;
                    // points past the visible corners exceed 1 and clamp.
                    double r = System.Math.Sqrt(x * x + y * y) / diag;
                    // Darkness ramps over the outer 45% of the radius; the middle of the frame stays clear.
                    double t = System.Math.Max(0.0, System.Math.Min(1.0, (r - 0.55) / 0.45));
                    // Smoothstep of t. At r = 0.775, t = 0.5, giving half the strength.
                    m.V(cx + x, cy + y, CineArt.C32(0, 0, 0, strength * t * t * (3 - 2 * t)), 0, 0);
                }
            for (int j = 0; j < rows; j++)
                for (int i = 0; i < cols; i++)
                {
                    // Rows are cols + 1 vertices wide, so p + cols + 1 is directly above p.
                    int p = b + j * (cols + 1) + i;
                    m.Quad(p, p + 1, p + cols + 2, p + cols + 1);
                }
        }

        /// <summary>
        /// Draws active flash and local-shock cues for the current cut onto the impact mesh, then
        /// places silhouettes in the flash's silhouette colour.
        /// </summary>
        private void DrawImpact(float fm)
        {
            var m = impact.M;
            m.Reset();
            var cues = doc.Cues[play.Cut];
            double t = run.Clock;
            bool silActive = false;
            Color32 silColor = Black;

            for (int i = 0; i < cues.Length; i++)
            {
                var cue = cues[i];
                // A cue is active from T up to, but not including, T + Dur, and only when the run
                // has it enabled.
                if (!run.CueOn[i] || t < cue.T || t >= cue.T + cue.Dur) continue;
                play.CuePoint(cue, out double px, out double py);
                if (cue.Type == 1)           // flash
                {
                    // A NaN radius means full screen; otherwise a disc around the cue point. A
                    // later flash overwrites the silhouette colour of an earlier one.
                    Region(m, !double.IsNaN(cue.R), px, py, cue.R, CineArt.C32(cue.Field[0], cue.Field[1], cue.Field[2], cue.Alpha * fm), 0.02);
                    silColor = CineArt.C32(cue.SilColor[0], cue.SilColor[1], cue.SilColor[2], cue.SilColor[3] * fm);
                    silActive = true;
                    // Blot the fighters out on the burst layer.
                    if (cue.WhoCaster && !run.CasterHidden) Blot(m, run.Caster, silColor);
                    if (cue.WhoTarget && run.Target != null) Blot(m, run.Target, silColor);
                }
                else if (cue.Type == 0 && !double.IsNaN(cue.R))   // local shock
                {
                    double age = (t - cue.T) / Math.Max(0.001, cue.Dur);
                    // Alpha is capped at 0.5 and falls with (1 − age)²; halfway through the cue it
                    // is a quarter of the cap.
                    double a = Math.Min(0.5, cue.Alpha) * (1 - age) * (1 - age) * fm;
                    Region(m, true, px, py, cue.R, CineArt.C32(cue.Color[0], cue.Color[1], cue.Color[2], a * cue.Color[3]), 0.15);
                }
            }

            // Silhouettes without their own graphic go onto the burst layer.
            if (silActive)
                foreach (var nd in nodes)
                    if (nd != null && nd.On && !nd.Broken && nd.L.Sil && nd.L.Space == 0 && nd.G != null && nd.SilG == null)
                        Geo(nd, m, play.Al[nd.I], true, silColor);

            foreach (var nd in nodes)
            {
                if (nd == null || !nd.L.Sil || nd.L.Space != 0) continue;
                if (nd.SilG != null)                            // 2D silhouette graphic
                {
                    // A silhouette graphic is shown only while a flash is active and its layer is
                    // visible and unbroken.
                    bool live = silActive && nd.On && !nd.Broken;
                    if (nd.SilG.gameObject.activeSelf != live) nd.SilG.gameObject.SetActive(live);
                    if (live)
                    {
                        nd.SilG.M.Reset();
                        Geo(nd, nd.SilG.M, play.Al[nd.I], true, silColor);
                        nd.SilG.Commit();
                    }
                }
                // The tint persists only while flashes continue: UpdatePuppet restores base
                // colours from SrBase on each Draw before this runs.
                if (nd.Pup != null && nd.Srs != null && nd.Prov.Tick == null)   // 2D puppet: renderer tint
                {
                    for (int k = 0; k < nd.Srs.Length; k++)
                        if (nd.Srs[k] != null && silActive && nd.On)
                            nd.Srs[k].color = new Color(silColor.r / 255f, silColor.g / 255f, silColor.b / 255f, nd.SrBase[k].a);
                }
            }
            impact.Commit();
        }

        /// <summary>
        /// An opaque disc of radius 0.85 world units at the player's position, with a 1.2-pixel
        /// soft edge.
        /// </summary>
        private void Blot(CineMesh m, Player p, Color32 c)
        {
            if (p == null) return;
            var where = (Vector2)p.transform.position;
            m.Xf(where.x, where.y, 0, 1, 1);
            m.Disc(0.85, c, 1.2 / play.Ppu, 32);
        }

        /// <summary>
        /// Draws letterbox bars and screen-wide shocks in canvas units on the overlay.
        /// </summary>
        private void DrawTop(float fm)
        {
            var m = top.M;
            m.Reset();
            double W = play.CanvasW, H = play.CanvasH;
            if (run.Screen && play.Letterbox > 0)
            {
                // Bar height is at most 12% of canvas height. Each bar runs from the frame edge
                // well past it, so it covers the corners at any offset.
                double eh = Math.Min(0.12, play.Letterbox) * H;
                var bar = new Color32(0x0B, 0x0B, 0x0D, (byte)(255 * fm));
                Rect(m, -W, H / 2.0 - eh, W, H, bar);
                Rect(m, -W, -H, W, -H / 2.0 + eh, bar);
            }
            // Screen-wide shocks last, above the bars.
            var cues = doc.Cues[play.Cut];
            double t = run.Clock;
            for (int i = 0; i < cues.Length; i++)
            {
                var cue = cues[i];
                if (!run.CueOn[i] || cue.Type != 0 || !double.IsNaN(cue.R)) continue;
                if (t < cue.T || t >= cue.T + cue.Dur) continue;
                double age = (t - cue.T) / Math.Max(0.001, cue.Dur);
                double a = Math.Min(0.5, cue.Alpha) * (1 - age) * (1 - age) * fm;
                double lum = 0.2126 * cue.Color[0] + 0.7152 * cue.Color[1] + 0.0722 * cue.Color[2];
                // Bright shock colours are scaled so their luminance is at most 0.85; pure white
                // becomes 0.85 grey.
                double k = lum > 0.85 ? 0.85 / lum : 1.0;
                Rect(m, -W, -H, W, H, CineArt.C32(cue.Color[0] * k, cue.Color[1] * k, cue.Color[2] * k, a * cue.Color[3]));
            }
            top.Commit();
        }

        /// <summary>
        /// The stamp plate shows for the first half second of real time. It slides in over 0.08 s,
        /// holds, and slides out from 0.42 s.
        /// </summary>
        private void DrawStamp()
        {
            if (stampBand == null) return;
            double t = run.RealTime;
            bool show = t < 0.5;
            if (stampBand.gameObject.activeSelf != show) stampBand.gameObject.SetActive(show);
            if (!show) return;
            double slide = t < 0.08 ? 1.0 - CineMath.Ease(6, t / 0.08)
                         : t > 0.42 ? CineMath.Ease(5, (t - 0.42) / 0.08) : 0.0;
            // A non-negative Flip puts the plate on the left and tilts it +12°; otherwise it sits
            // on the right.
            double dir = play.Flip >= 0 ? -1 : 1;
            // At rest the plate sits 330 units in from the side edge and moves 700 units further
            // out while sliding. With a width of 1920 on the left, that is −630 at rest and −1330
            // fully out.
            double x = dir * (play.CanvasW * 0.5 - 330.0) + dir * 700.0 * slide;
            double y = play.CanvasH * 0.5 - 150.0;
            var m = stampBand.M;
            m.Reset();
            // A slanted plate on the side, with the label over it.
            m.Xf(x, y, -12.0 * dir, 1, 1);
            // A 560 × 68 plate centred on its anchor.
            Lx[0] = -280; Ly[0] = -34; Lx[1] = 280; Ly[1] = -34; Lx[2] = 280; Ly[2] = 34; Lx[3] = -280; Ly[3] = 34;
            m.ConvexLocal(Lx, Ly, 4, new Color32(0x22, 0x25, 0x2B, 0xEB), 1.2);
            m.OutlineLocal(Lx, Ly, 4, 3.0, new Color32(0xD8, 0xD2, 0xC4, 0x78));
            stampBand.Commit();
            var rt = stampText.rectTransform;
            // The label is positioned and tilted to match the plate each call.
            rt.localPosition = new Vector3((float)x, (float)y, 0f);
            rt.localRotation = Quaternion.Euler(0f, 0f, (float)(-12.0 * dir));
        }
    }
}
