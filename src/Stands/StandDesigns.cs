/*
 * Builds a catalogue of Stand figure designs on first use, by finding design classes in this
 * assembly through reflection, and maps each card title to the design and atlas that draw it.
 * Count, Resolve, ResolveWithClip and ByKey call Ensure first, so the maps fill lazily. Resolve
 * and ResolveWithClip walk a player's current cards and keep the deepest Stand title that has a
 * design and an atlas not marked missing. Resolve may then switch to the player's extra form.
 * LoadAtlas decodes an embedded PNG into a mipmapped texture, and MarkMissing records atlases that
 * later resolutions pass over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StandverseCards.Core;
using UnityEngine;

namespace StandverseCards.Stands
{
    /// <summary>
    /// The catalogue of Stand figures: discovery of StandDesign subclasses marked [StandDesign], the card-title
    /// to design map, and player resolution. Atlas art is read from the embedded resource StandverseCards.Fx.&lt;name&gt;.png.
    /// </summary>
    internal static class StandDesigns
    {
        /// <summary>
        /// Null until Ensure runs; being null is the only sign that the catalogue has not been
        /// built.
        /// </summary>
        private static Dictionary<string, Entry> byTitle;              // Card.cardName to the design drawing it.
        /// <summary>
        /// Holds every instanced design, mounts included; if two designs share a key, the one added
        /// last replaces the other.
        /// </summary>
        private static readonly Dictionary<string, StandDesign> byKey = new Dictionary<string, StandDesign>();
        /// <summary>
        /// Atlas names that both resolve methods skip; the shown code only adds to this set.
        /// </summary>
        private static readonly HashSet<string> MissingAtlases = new HashSet<string>();

        internal static int Count { get { Ensure(); return byTitle.Count; } }

        /// <summary>Finds and instances every design once, at first use, and maps its keys and titles.</summary>
        private static void Ensure()
        {
            // byTitle is assigned before the scan, so any later call returns at once, even if the
            // scan below throws partway.
            if (byTitle != null) return;
            byTitle = new Dictionary<string, Entry>();
            Type[] types;
            // When some types cannot load, GetTypes throws, but e.Types still holds the loaded
            // ones, with nulls for failures that the loop skips.
            try { types = typeof(StandDesign).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }

            var found = new List<StandDesign>();
            foreach (var t in types)
            {
                if (t == null || t.IsAbstract || !typeof(StandDesign).IsAssignableFrom(t)) continue;
                if (t.GetCustomAttributes(typeof(StandDesignAttribute), false).Length == 0) continue;
                // The true argument allows a non-public parameterless constructor; a design whose
                // constructor throws is logged and left out, and the scan goes on.
                try { found.Add((StandDesign)Activator.CreateInstance(t, true)); }
                catch (Exception e) { StandLog.Warn("design_" + t.Name, "Stand design " + t.Name + " failed to load: " + e.Message); }
            }
            // Ordinal key order makes title conflicts settle the same way on every run: in Add,
            // the design with the smaller key keeps a contested title.
            found.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
            foreach (var d in found)
            {
                byKey[d.Key] = d;
                // Mount designs are keyed but get no titles, so only ByKey reaches them.
                if (d.Mount) continue;
                foreach (var title in d.Titles) Add(title, d, d.Atlas);
                // Variant titles do not go through Add: they overwrite any earlier entry, even
                // another design's, with no duplicate warning.
                foreach (var v in d.Variants)
                    foreach (var title in v.Titles)
                        byTitle[title] = new Entry { Design = d, Atlas = v.Atlas };
            }
            StandLog.Once("designs", string.Format("Stand figures: {0} designs for {1} card titles, {2} default clips.",
                found.Count, byTitle.Count, StandClips.Defaults.Length));
        }

        /// <summary>
        /// Maps a base title to its design unless a different design already holds it; re-adding
        /// the same design only refreshes the atlas.
        /// </summary>
        private static void Add(string title, StandDesign d, string atlas)
        {
            if (string.IsNullOrEmpty(title)) return;
            Entry prior;
            if (byTitle.TryGetValue(title, out prior) && prior.Design != d)
            {
                StandLog.Once("design_dup_" + title, "'" + title + "' has two Stand designs (" + prior.Design.Key + ", " + d.Key + "); keeping " + prior.Design.Key + ".");
                return;
            }
            byTitle[title] = new Entry { Design = d, Atlas = atlas };
        }

        /// <summary>The player's deepest Stand, its artwork, and whether there is one to draw.</summary>
        internal static bool Resolve(Player p, out StandDesign design, out string atlas)
        {
            design = null; atlas = null;
            Ensure();
            // An empty catalogue or a player without card data gives false, with both outputs
            // null.
            if (p == null || p.data == null || p.data.currentCards == null || byTitle.Count == 0) return false;
            // The check is d < best, so on equal depth a later card replaces an earlier one; for
            // depths 2, 3, 3 the third card's design is kept.
            var best = -1;
            foreach (CardInfo c in p.data.currentCards)
            {
                if (c == null || !StandRules.IsStand(c.cardName)) continue;
                Entry e;
                if (!byTitle.TryGetValue(c.cardName, out e)) continue;
                var d = StandRules.Depth(c.cardName);
                // A card whose atlas is marked missing is passed over, so a shallower Stand with
                // art can still be drawn.
                if (d < best || MissingAtlases.Contains(e.Atlas)) continue;
                best = d; design = e.Design; atlas = e.Atlas;
            }
            // An extra FORM takes over when it is at least as deep and its art is present.
            var form = design != null ? StandRules.ExtraFormOf(p) : null;
            Entry f;
            // The form is looked up only when a card already matched, so an extra form on its own
            // never produces a figure.
            if (form != null && byTitle.TryGetValue(form, out f) && StandRules.Depth(form) >= best && !MissingAtlases.Contains(f.Atlas))
            { design = f.Design; atlas = f.Atlas; }
            return design != null;
        }

        /// <summary>As Resolve, but only a figure that defines this clip.</summary>
        internal static bool ResolveWithClip(Player p, string clip, out StandDesign design, out string atlas)
        {
            design = null; atlas = null;
            Ensure();
            if (p == null || p.data == null || p.data.currentCards == null || byTitle.Count == 0 || clip == null) return false;
            var best = -1;
            foreach (CardInfo c in p.data.currentCards)
            {
                if (c == null || !StandRules.IsStand(c.cardName)) continue;
                Entry e;
                if (!byTitle.TryGetValue(c.cardName, out e) || MissingAtlases.Contains(e.Atlas)) continue;
                // The clip filter runs before depth, so a shallower Stand that defines the clip
                // beats a deeper one that lacks it; extra forms are not considered here.
                if (e.Design.ClipIndex(clip) < 0) continue;
                var d = StandRules.Depth(c.cardName);
                if (d < best) continue;
                best = d; design = e.Design; atlas = e.Atlas;
            }
            return design != null;
        }

        /// <summary>A design by key; null if none is present.</summary>
        internal static StandDesign ByKey(string key)
        {
            Ensure();
            StandDesign d;
            return key != null && byKey.TryGetValue(key, out d) ? d : null;
        }

        /// <summary>Whether an atlas is unnamed or known to be missing.</summary>
        internal static bool IsMissing(string atlas) { return atlas == null || MissingAtlases.Contains(atlas); }
        /// <summary>
        /// Once marked, an atlas stays skipped by both resolve methods for as long as the set
        /// exists.
        /// </summary>
        internal static void MarkMissing(string atlas) { MissingAtlases.Add(atlas); }
        /// <summary>The embedded atlas as a mipmapped texture; null if it is missing or cannot be decoded.</summary>
        internal static Texture2D LoadAtlas(string name)
        {
            // The name is used as given, so it must match the embedded file name exactly, case
            // included.
            var resource = "StandverseCards.Fx." + name + ".png";
            try
            {
                using (var s = typeof(StandDesigns).Assembly.GetManifestResourceStream(resource))
                {
                    if (s == null) { StandLog.Warn("atlas_" + name, "Missing Stand figure art '" + resource + "': that Stand keeps the plain spirit."); return null; }
                    byte[] bytes; using (var ms = new MemoryStream()) { s.CopyTo(ms); bytes = ms.ToArray(); }
                    // LoadImage resizes this 2x2 placeholder to the decoded image; the texture has
                    // no mipmaps and serves only as a decode buffer.
                    var tmp = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!tmp.LoadImage(bytes)) { UnityEngine.Object.Destroy(tmp); StandLog.Warn("atlas_bad_" + name, "Stand figure art '" + resource + "' could not be decoded."); return null; }
                    // The pixels go into a second texture that is created with mipmaps, so the mip
                    // chain can be built from them.
                    var tex = new Texture2D(tmp.width, tmp.height, TextureFormat.RGBA32, true);
                    tex.name = "SV_" + name;
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Trilinear;
                    // A negative bias picks slightly sharper mip levels, which offsets the blur of
                    // trilinear filtering at small sizes.
                    tex.mipMapBias = -0.3f;
                    tex.SetPixels32(tmp.GetPixels32());
                    // Apply(true, true) builds the mip chain and then releases the CPU copy, so
                    // script can no longer read or change these pixels.
                    tex.Apply(true, true);
                    UnityEngine.Object.Destroy(tmp);
                    return tex;
                }
            }
            catch (Exception e)
            {
                StandLog.Warn("atlas_ex_" + name, "Stand figure art '" + resource + "' failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Pairs a design with the atlas for one title, so variants can share a design while using
        /// different art.
        /// </summary>
        private struct Entry { internal StandDesign Design; internal string Atlas; }
    }
}
