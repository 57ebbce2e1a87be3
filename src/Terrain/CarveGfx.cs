/*
 * Provides a shared white square sprite and reflection-based helpers for SpriteMask components on
 * carved terrain tiles. MasksAvailable performs the type and property lookup once and caches the
 * outcome. GetMask, GetMasksInChildren and CloneMask check it first and return null or an empty
 * array when no usable mask type exists. CloneMask adds a new mask to a target object with a given
 * sprite, copies the source's cutoff and sorting settings, and can switch it to a custom sorting
 * range on the MapParticle layer.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace StandverseCards.Terrain
{
    // Access to UnityEngine.SpriteMask, resolved by name at runtime, with every property
    // it touches going through reflection. When no SpriteMask type is found, carved tiles
    // get no mask.
    static class CarveGfx
    {
        private static Sprite square;
        private static Type maskType;
        private static bool looked;
        /// <summary>
        /// Filled only when a mask type is found; any of these may stay null if the type lacks that
        /// property.
        /// </summary>
        private static PropertyInfo pSprite, pCutoff, pCustom, pFrontLayer, pFrontOrder, pBackLayer, pBackOrder, pSortPoint;

        // A plain white 4x4 point-filtered square at 4 pixels per unit.
        internal static Sprite Square
        {
            get
            {
                // Built lazily on first use; Unity's null check also treats a destroyed sprite as
                // missing, so the square is rebuilt in that case.
                if (square == null)
                {
                    Color32[] px = new Color32[16];
                    for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
                    Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "dalvovik-carve-square" };
                    t.wrapMode = TextureWrapMode.Clamp;
                    t.filterMode = FilterMode.Bilinear;
                    // HideAndDontSave keeps the texture and sprite out of the hierarchy and
                    // unsaved, and they are not destroyed by scene loads.
                    t.hideFlags = HideFlags.HideAndDontSave;
                    t.SetPixels32(px);
                    // Uploads the pixels and marks the texture no longer readable, which releases
                    // its CPU copy.
                    t.Apply(false, true);
                    // 4 pixels at 4 pixels per unit make a 1 by 1 world-unit square centered on
                    // its pivot.
                    square = Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f),
                        4f, 0, SpriteMeshType.FullRect);
                    square.name = "dalvovik-carve-square";
                    square.hideFlags = HideFlags.HideAndDontSave;
                }
                return square;
            }
        }

        internal static bool MasksAvailable
        {
            get
            {
                // The looked flag makes the lookup and its warnings happen once; a failed lookup
                // is remembered and not retried.
                if (looked) return maskType != null;
                looked = true;
                try
                {
                    // Try the modular assembly first, else search the loaded set.
                    maskType = Type.GetType("UnityEngine.SpriteMask, UnityEngine.SpriteMaskModule", false);
                    if (maskType == null)
                        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            Type t = a.GetType("UnityEngine.SpriteMask", false);
                            if (t != null) { maskType = t; break; }
                        }
                    if (maskType != null)
                    {
                        pSprite = maskType.GetProperty("sprite");
                        pCutoff = maskType.GetProperty("alphaCutoff");
                        pCustom = maskType.GetProperty("isCustomRangeActive");
                        pFrontLayer = maskType.GetProperty("frontSortingLayerID");
                        pFrontOrder = maskType.GetProperty("frontSortingOrder");
                        pBackLayer = maskType.GetProperty("backSortingLayerID");
                        pBackOrder = maskType.GetProperty("backSortingOrder");
                        pSortPoint = maskType.GetProperty("spriteSortPoint");
                        if (pSprite == null) maskType = null;   // an unusable stub type
                    }
                }
                catch (Exception e)
                {
                    maskType = null;
                    Debug.LogWarning("[dalvovik-carve] SpriteMask lookup failed: " + e.Message);
                }
                if (maskType == null)
                    Debug.LogWarning("[dalvovik-carve] UnityEngine.SpriteMask not found; carved tiles get no mask (ground fill may look flat).");
                return maskType != null;
            }
        }

        internal static Component GetMask(GameObject go)
        {
            if (!MasksAvailable) return null;
            // GetComponent gives null when the object carries no mask.
            return go.GetComponent(maskType);
        }

        internal static Component[] GetMasksInChildren(GameObject go)
        {
            if (!MasksAvailable) return new Component[0];
            // The true argument includes inactive children.
            return go.GetComponentsInChildren(maskType, true);
        }

        internal static Sprite MaskSprite(Component mask)
        {
            // Returns null for a null mask or when no sprite property was found; the as cast also
            // turns a non-Sprite value into null.
            if (mask == null || pSprite == null) return null;
            return pSprite.GetValue(mask, null) as Sprite;
        }

        /// <summary>
        /// Returns null when masks are unavailable or src is null. Otherwise dst gets a new mask
        /// with the given sprite plus src's cutoff, custom range flag, front and back layers and
        /// orders, and sort point.
        /// </summary>
        internal static Component CloneMask(Component src, GameObject dst, Sprite sprite, bool mapRange)
        {
            if (!MasksAvailable || src == null) return null;
            Component c = dst.AddComponent(maskType);
            Set(pSprite, c, sprite);
            // Each copy skips a missing, read-only or write-only property and swallows errors, so
            // one failing property does not stop the rest.
            Copy(pCutoff, src, c);
            Copy(pCustom, src, c);
            Copy(pFrontLayer, src, c);
            Copy(pFrontOrder, src, c);
            Copy(pBackLayer, src, c);
            Copy(pBackOrder, src, c);
            Copy(pSortPoint, src, c);
            // Renderer sorting layer and order are copied too when both components are Renderers.
            Renderer r0 = src as Renderer, r1 = c as Renderer;
            if (r0 != null && r1 != null) { r1.sortingLayerID = r0.sortingLayerID; r1.sortingOrder = r0.sortingOrder; }

            // A map-range mask copied without a custom range gets the MapParticle range 0..1.
            object custom = pCustom != null ? pCustom.GetValue(c, null) : null;
            if (mapRange && custom is bool && !(bool)custom)
            {
                int mp = SortingLayer.NameToID("MapParticle");
                Set(pCustom, c, true);
                Set(pFrontLayer, c, mp);
                Set(pFrontOrder, c, 1);
                Set(pBackLayer, c, mp);
                Set(pBackOrder, c, 0);
            }
            return c;
        }

        private static void Copy(PropertyInfo p, object from, object to)
        {
            if (p != null && p.CanRead && p.CanWrite)
                try { p.SetValue(to, p.GetValue(from, null), null); } catch { }
        }

        /// <summary>
        /// Unlike Copy, Set does not catch exceptions thrown by the setter.
        /// </summary>
        private static void Set(PropertyInfo p, object target, object value)
        {
            if (p != null && p.CanWrite) p.SetValue(target, value, null);
        }
    }
}
