using System;
using StandverseCards.Cutscene;
using UnityEngine;

namespace StandverseCards.Core
{
    // Decides whether a player's body is actually drawn. The renderer standing for the
    // body is looked up under the player's "Art" object — the "Health" sprite when it is
    // drawn, else the largest enabled sprite, else the largest enabled renderer — and
    // cached; while it is disabled a new search runs at most every 0.25 s. Renderers of
    // other mods' visuals (known name prefixes) are ignored. Also sorts added sprites
    // against the body's renderers.
    public class BodyVisibility : MonoBehaviour
    {
        /// <summary>
        /// Cached the first time Check runs; a player without an Art child keeps searching on every
        /// call.
        /// </summary>
        private Transform art;
        private Renderer body;
        /// <summary>
        /// Returned unchanged while a rescan is throttled, so a player seen as hidden stays hidden
        /// for up to 0.25 s.
        /// </summary>
        private bool lastResult = true;
        /// <summary>
        /// Unscaled time, so the throttle keeps running while time scale is zero, for example
        /// during a frozen cutscene.
        /// </summary>
        private float nextSearch;

        const string BodyName = "Health";

        // False for a missing, dead or inactive player; else whether its body is drawn.
        internal static bool Visible(Player p)
        {
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy)
                return false;
            // Adds the component the first time it is asked for, so any player can be queried with
            // no setup.
            return (p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>()).Check();
        }

        // The renderer standing for the player's body, or null when none is found.
        internal static Renderer BodyRenderer(Player p)
        {
            if (p == null) return null;
            var v = p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>();
            v.Check();
            return v.body;
        }

        private bool Check()
        {
            if (art == null) art = transform.Find("Art");
            // With no Art child there is nothing to search, so an unusual rig never vanishes.
            if (art == null) return true;       // no Art: nothing to judge, treat as visible
            if (!art.gameObject.activeInHierarchy) return false;

            if (body != null && body.gameObject.activeInHierarchy)
            {
                // Cached body still drawn.
                if (body.enabled) return lastResult = true;
                // Cached body disabled: hidden until the next search, which looks for another body.
                if (Time.unscaledTime < nextSearch) return lastResult = false;
                nextSearch = Time.unscaledTime + 0.25f;
                // anyAlt is not used: a disabled body with no replacement means hidden, even when
                // Art has no other renderer.
                var alt = Find(out bool anyAlt);
                if (alt != null) body = alt;
                return lastResult = (alt != null);
            }

            // No cached body: visible when a body renderer is found, or when Art has no renderer at all.
            body = null;
            // Between rescans this returns the last answer instead of searching the whole
            // hierarchy every frame.
            if (Time.unscaledTime < nextSearch) return lastResult;   // throttle the rescans
            nextSearch = Time.unscaledTime + 0.25f;
            body = Find(out bool any);
            // Art with no candidate renderer counts as visible; Art whose renderers exist but are
            // all disabled counts as hidden.
            return lastResult = (body != null || !any);
        }

        // Objects other mods add to the player, recognised by their name prefixes.
        internal static bool IsModVisual(Component c)
        {
            string n = c.gameObject.name;
            // Ordinal-free StartsWith is culture-sensitive, but these prefixes are plain ASCII.
            if (n.StartsWith("JJK_") || n.StartsWith("RR_") || n.StartsWith("MV_") || n.StartsWith("OV_")
                || n.StartsWith("AV_") || n.StartsWith("XV_")
                || n.StartsWith("SV_") || n.StartsWith("GV_"))
                return true;

            return false;
        }

        // Prefer the "Health" child when it is an enabled sprite renderer with a sprite;
        // else the largest enabled sprite renderer under Art (null if sprite renderers exist
        // but none is enabled); else the largest enabled renderer of any kind; else null.
        // 'anyRenderer' reports whether Art holds any candidate renderer at all.
        private Renderer Find(out bool anyRenderer)
        {
            anyRenderer = false;
            var child = art.Find(BodyName);
            var primarySprite = child != null ? child.GetComponent<SpriteRenderer>() : null;
            // Health is used only when it really draws, so a hidden Health sprite does not mark
            // the player as visible.
            if (primarySprite != null && primarySprite.enabled && primarySprite.sprite != null
                && child.gameObject.activeInHierarchy && !IsModVisual(primarySprite))
            {
                anyRenderer = true;
                return primarySprite;
            }

            Renderer best = null;
            float bestArea = 0f;
            foreach (var s in art.GetComponentsInChildren<SpriteRenderer>(false))
            {
                if (s == null || IsModVisual(s) || s.sprite == null) continue;
                anyRenderer = true;
                if (!s.enabled) continue;
                Vector3 ssz = s.sprite.bounds.size, ss = s.transform.lossyScale;
                // World area of the sprite: bounds size times lossy scale on each axis, made
                // absolute so flipped scales still count. A 2×3 sprite at scale (0.5, −1) gives 3.
                float a = Mathf.Abs(ssz.x * ss.x * ssz.y * ss.y);
                if (best == null || a > bestArea) { best = s; bestArea = a; }
            }
            // When sprite renderers exist but all are disabled, this returns null instead of
            // falling back to meshes or particles.
            if (best != null || anyRenderer) return best;

            foreach (var r in art.GetComponentsInChildren<Renderer>(false))
            {
                if (r == null || IsModVisual(r)) continue;
                anyRenderer = true;
                if (!r.enabled) continue;
                Vector3 s = r.bounds.size;
                // Renderer.bounds is already in world space, so no scale is applied here, unlike
                // the sprite branch.
                float area = s.x * s.y;
                if (best == null || area > bestArea) { best = r; bestArea = area; }
            }
            return best;
        }

        // Sort a sprite just behind or just in front of the body: behind goes on the body's
        // layer, in front on the highest layer Art's renderers use (else the body's layer),
        // ordered below the lowest / above the highest renderer on that layer.
        internal static void SortWithBody(Player p, SpriteRenderer sr, bool behind)
        {
            if (p == null || sr == null) return;
            var art = p.transform.Find("Art") ?? p.transform;
            var bodyR = BodyRenderer(p);
            bool hasTop = TopLayer(art, sr, out int top);
            int layer;
            // Behind always follows the body's layer; in front takes the top layer so the sprite
            // also covers other parts.
            if (behind && bodyR != null) layer = bodyR.sortingLayerID;
            else if (hasTop)             layer = top;
            else if (bodyR != null)      layer = bodyR.sortingLayerID;
            else return;
            // order range of the other renderers on the chosen layer
            bool seen = false; int lo = 0, hi = 0;
            // Inactive renderers are included, so the order stays stable when parts toggle on and
            // off.
            foreach (var r in art.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r == sr || IsModVisual(r) || r.sortingLayerID != layer) continue;
                if (!seen || r.sortingOrder < lo) lo = r.sortingOrder;
                if (!seen || r.sortingOrder > hi) hi = r.sortingOrder;
                seen = true;
            }
            sr.sortingLayerID = layer;
            // When nothing else is on that layer, only the layer changes and the sprite keeps its
            // current order.
            if (seen) sr.sortingOrder = behind ? lo - 1 : hi + 1;
        }

        // The highest sorting layer any Art renderer other than 'self' uses.
        private static bool TopLayer(Transform art, Renderer self, out int layer)
        {
            layer = 0;
            int top = int.MinValue;
            foreach (var r in art.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r == self || IsModVisual(r)) continue;
                // Layers are compared by their sorting value, not their ID, because IDs do not
                // follow draw order.
                int v = SortingLayer.GetLayerValueFromID(r.sortingLayerID);
                if (v > top) { top = v; layer = r.sortingLayerID; }
            }
            return top != int.MinValue;
        }
    }
}
