/*
 * Collects map definitions from types in this assembly that carry MapKitDataAttribute and have a
 * static Build, then keeps them in one list sorted by key. At startup it writes MapsExtended .map
 * files and menu thumbnails to disk, leaves files whose bytes already match alone, and deletes
 * files for retired keys. Start later attaches the art, pad and break drivers to a persistent
 * object, and the Find methods read the same list, so Init has to run first. MapKitBridge holds
 * every use of MapsExtended and Sirenix types: it turns a map into a CustomMap with sequential
 * object ids and serializes it as JSON through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace StandverseCards.Maps
{
    /// <summary>
    /// Shorthand factories for map data, so Build methods can describe a map in compact one-line
    /// calls.
    /// </summary>
    internal static class MK
    {
        /// <summary>
        /// Keys defaults to null, which leaves the piece static. Damageable is read only when
        /// BuildCustomMap meets a BoxDestructible piece.
        /// </summary>
        internal static MapKitPiece P(int kind, float x, float y, float w, float h, float rot, MapKitKey[] keys = null, bool damageable = true)
        { return new MapKitPiece { Kind = kind, X = x, Y = y, W = w, H = h, Rot = rot, Keys = keys, Damageable = damageable }; }
        internal static MapKitKey K(float x, float y, float w, float h, float rot, float duration, int curve)
        { return new MapKitKey { X = x, Y = y, W = w, H = h, Rot = rot, Duration = duration, Curve = curve }; }
        internal static MapKitSpawn S(int id, int team, float x, float y)
        { return new MapKitSpawn { Id = id, Team = team, X = x, Y = y }; }
        internal static MapKitRope R(float x1, float y1, float x2, float y2)
        { return new MapKitRope { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 }; }
        /// <summary>
        /// Aimed is derived rather than passed in: Pad(3, 10f, 2f) gives Aimed false, and Pad(3,
        /// 10f, 2f, vx: 5f) gives Aimed true. lockS is stored as Lock.
        /// </summary>
        internal static MapKitPad Pad(int piece, float speed, float rise, string file = null, float capH = 0f, float vx = 0f, float vy = 0f, float lockS = 0f)
        { return new MapKitPad { Piece = piece, Speed = speed, Rise = rise, File = file, CapH = capH, Vx = vx, Vy = vy, Lock = lockS, Aimed = vx != 0f || vy != 0f }; }
        /// <summary>
        /// Hp is raised to at least 1, so Brk(2, 0f, …) stores Hp 1. The packed debris colour is
        /// unpacked by C.
        /// </summary>
        internal static MapKitBreakSpec Brk(int piece, float hp, float regrow, string crack, bool marks, uint debris)
        { return new MapKitBreakSpec { Piece = piece, Hp = Mathf.Max(1f, hp), Regrow = regrow, Crack = crack, Marks = marks, Debris = C(debris) }; }
        /// <summary>
        /// Reads a packed 0xRRGGBBAA value with red in the top byte. For example, 0xFF800040 gives
        /// r 1, g 128/255 ≈ 0.502, b 0 and a 64/255 ≈ 0.251.
        /// </summary>
        internal static Color C(uint rgba)
        { return new Color(((rgba >> 24) & 255) / 255f, ((rgba >> 16) & 255) / 255f, ((rgba >> 8) & 255) / 255f, (rgba & 255) / 255f); }
        /// <summary>
        /// Unless given, the tint is opaque white (0xFFFFFFFF), the layer has no piece (-1) and
        /// motion is 0 with zero parameters.
        /// </summary>
        internal static MapKitLayer L(int kind, string file, float x, float y, float w, float h, float rot, int order, uint rgba = 0xFFFFFFFFu, int piece = -1, int motion = 0, float m1 = 0f, float m2 = 0f, float m3 = 0f)
        { return new MapKitLayer { Kind = kind, File = file, X = x, Y = y, W = w, H = h, Rot = rot, Order = order, Piece = piece, Motion = motion, M1 = m1, M2 = m2, M3 = m3, Tint = C(rgba) }; }
    }

    /// <summary>
    /// Optional environment dressing for maps: writes this mod's maps as MapsExtended map files at startup,
    /// writes their menu thumbnails, and adds the runtime drivers for art, pads and breakable parts.
    /// </summary>
    internal static class MapKit
    {
        /// <summary>
        /// This id is looked up in BepInEx's loaded plugin table to tell whether MapsExtended is
        /// present.
        /// </summary>
        internal const string MapsExtendedGuid = "io.olavim.rounds.mapsextended";

        internal static ConfigEntry<bool> ArtEnabled;
        internal static ConfigEntry<bool> MapsEnabled;
        internal static ManualLogSource Log;
        internal static string ModName = "?";
        internal static string ResourcePrefix = "";
        /// <summary>
        /// Filled only by Discover, sorted by Key, and shared by the writers, Start and the Find
        /// lookups.
        /// </summary>
        internal static readonly List<MapKitMap> Maps = new List<MapKitMap>();
        /// <summary>
        /// Keys whose map files and thumbnails are deleted, but only while no discovered map still
        /// uses the key (see IsRetired).
        /// </summary>
        internal static readonly string[] RetiredKeys = new string[]
        {
            "iron_rain", "sky_citadel", "scramble_crossing", "citadel_ring", "the_basement", "the_spire", "academy_hill",
            "corporate_tower", "devil_rooftops", "tournament_ring", "city_portal", "rooftop_run", "gameshow_arena",
            "void_relay", "slayer_arena", "penitent_cathedral", "sunlit_cathedral", "royal_colosseum", "spire_heart",
            "citadel_of_ricks", "arasaka_tower", "night_railway", "lava_refinery", "stark_tower", "morioh",
            "philadelphia", "anor_londo", "argent_tower", "plains_of_eidolon", "cairo_night", "enir_ilim",
            "jungle_creek", "basement"
        };
        /// <summary>
        /// Set only after the MapsExtended check passes, so the drivers are added at most once per
        /// process.
        /// </summary>
        private static bool started;

        internal static bool MapsExtendedInstalled
        { get { return Chainloader.PluginInfos.ContainsKey(MapsExtendedGuid); } }

        /// <summary>
        /// Must run before Start and the Find lookups, because Discover fills Maps here. Maps are
        /// discovered even when nothing will be written.
        /// </summary>
        internal static void Init(BaseUnityPlugin plugin, ConfigFile config, ManualLogSource log, string modName)
        {
            Log = log;
            ModName = modName;
            ArtEnabled = config.Bind("MAPS", "Map art", true,
                "Paint backgrounds, ground textures, moving-part skins and decor on this mod's maps (visual only, nothing is synced).");
            MapsEnabled = config.Bind("MAPS", "Maps", true,
                "Write this mod's maps for MapsExtended at startup (needs MapsExtended).");
            // "X.MapArt." for the namespace "X.Maps": this file ships in every mod.
            {
                string ns = typeof(MapKit).Namespace ?? modName;
                // Cuts the trailing ".Maps" (5 characters). The namespace StandverseCards.Maps
                // gives "StandverseCards.MapArt.", and a namespace without that suffix is kept
                // whole before ".MapArt." is appended.
                ResourcePrefix = (ns.EndsWith(".Maps") ? ns.Substring(0, ns.Length - 5) : ns) + ".MapArt.";
            }
            Discover();
            // Writing needs both MapsExtended and the config switch. After this point each step
            // has its own try, so a failure writing maps does not stop the thumbnails.
            if (!MapsExtendedInstalled || !MapsEnabled.Value) return;
            try { WriteMapFiles(plugin); }
            catch (Exception e) { if (Log != null) Log.LogWarning("[MAPS] couldn't write the maps for " + ModName + ": " + e); }
            // Menu thumbs are a game file read from ./LevelImages, so a thumb embedded in the
            // plugin is dead code unless we put it there.
            try { MapKitThumbs.Write(Maps); }
            catch (Exception e) { if (Log != null) Log.LogWarning("[MAPS] couldn't write the map menu thumbnails for " + ModName + ": " + e); }
        }

        // =================================================================================================
        //  Runtime: paint art onto placed maps, drive declared pads/ breaks.
        // =================================================================================================

        /// <summary>Add the runtime components to a scratch object that survives scene loads.</summary>
        internal static void Start()
        {
            // Returning early without MapsExtended leaves started false, so a later call checks
            // again.
            if (started || !MapsExtendedInstalled) return;
            started = true;
            bool anyArt = false, anyPads = false, anyBreaks = false;
            foreach (var m in Maps)
            {
                // Art counts for both plain maps and dresses. Pads and breaks count only for plain
                // maps, which matches FindPads and FindBreaks.
                anyArt |= m.Layers != null && m.Layers.Length > 0;
                anyPads |= m.DressId == null && m.Pads != null && m.Pads.Length > 0;
                anyBreaks |= m.DressId == null && m.Breaks != null && m.Breaks.Length > 0;
            }
            // Only the art needs the config switch. Pads and breaks are driven whatever ArtEnabled
            // says.
            bool art = anyArt && ArtEnabled != null && ArtEnabled.Value;
            // No object is created when there is nothing to drive.
            if (!art && !anyPads && !anyBreaks) return;
            var d = new GameObject("dalvovik-mapkit-" + ModName);
            // Keeps the drivers alive across the scene loads that bring in each new map.
            UnityEngine.Object.DontDestroyOnLoad(d);
            if (art) d.AddComponent<MapKitArtDriver>();
            if (anyPads) d.AddComponent<MapKitPadDriver>();
            if (anyBreaks) d.AddComponent<MapKitBreakDriver>();
        }

        /// <summary>The art dress keyed by its DressId (the custom map id); null if there is none.</summary>
        internal static MapKitMap FindArt(string id)
        {
            // A dress matches on its DressId and a plain map on its Id. The first match in key
            // order wins. An empty or null id, as on a classic map, gives null.
            if (!string.IsNullOrEmpty(id))
                foreach (var m in Maps)
                    if (m.Layers != null && m.Layers.Length > 0 && (m.DressId != null ? m.DressId == id : m.Id == id))
                        return m;
            return null;
        }

        /// <summary>A map (not a dress) with this map id that declares pads; null if there is none.</summary>
        internal static MapKitMap FindPads(string id)
        {
            // Dresses are never returned here, even when their DressId equals the id.
            if (!string.IsNullOrEmpty(id))
                foreach (var m in Maps)
                    if (m.DressId == null && m.Id == id && m.Pads != null && m.Pads.Length > 0)
                        return m;
            return null;
        }

        /// <summary>A map (not a dress) with this map id that declares breakable parts; null if there is none.</summary>
        internal static MapKitMap FindBreaks(string id)
        {
            if (!string.IsNullOrEmpty(id))
                foreach (var m in Maps)
                    if (m.DressId == null && m.Id == id && m.Breaks != null && m.Breaks.Length > 0)
                        return m;
            return null;
        }

        private static void Discover()
        {
            Type[] types;
            try { types = typeof(MapKit).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            foreach (var t in types)
            {
                // The attribute must be declared on the type itself. Inherited attributes are not
                // looked for.
                if (t == null || !t.IsDefined(typeof(MapKitDataAttribute), false)) continue;
                try
                {
                    // Build must be static and take no parameters to be invoked. A missing method,
                    // several overloads or a throwing Build all end in a warning from the catch
                    // below.
                    var mi = t.GetMethod("Build", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    object o = mi == null ? null : mi.Invoke(null, null);
                    var map = o as MapKitMap;
                    if (map == null || string.IsNullOrEmpty(map.Key)) { if (Log != null) Log.LogWarning("[MAPS] " + t.Name + " has no usable Build()"); continue; }
                    // A map is rejected if another already has its Key, or the same effective id
                    // (DressId if set, else Id). Whichever type GetTypes yields first is kept.
                    if (Maps.Exists(o2 => o2.Key == map.Key || (o2.DressId ?? o2.Id) == (map.DressId ?? map.Id)))
                    {
                        if (Log != null) Log.LogWarning("[MAPS] " + t.Name + ": key '" + map.Key + "' or id '" + (map.DressId ?? map.Id) + "' is already used by another map; skipped");
                        continue;
                    }
                    Maps.Add(map);
                }
                catch (Exception e) { if (Log != null) Log.LogWarning("[MAPS] couldn't read map data " + t.Name + ": " + e); }
            }
            // Ordinal key order gives every later pass (lookups, file writes, thumbnails) a stable
            // order.
            Maps.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
        }

        private static void WriteMapFiles(BaseUnityPlugin plugin)
        {
            int n = 0, wrote = 0;
            // GetDirectoryName can return null, in which case the plugin root is used.
            string folder = Path.GetDirectoryName(plugin.Info.Location) ?? Paths.PluginPath;
            // The maps live in our folder under BepInEx/plugins, next to the .dll.
            if (!Path.GetFileName(folder).Contains("-")) folder = Path.Combine(Paths.PluginPath, "dalvovik-" + ModName);
            foreach (var m in Maps)
            {
                // n counts only real maps, so the log's "of N" excludes dresses.
                if (m.DressId != null) continue; // art dress: no map file
                n++;
                try
                {
                    // Serializing can throw, for example if MapsExtended or Sirenix types cannot
                    // be resolved. The catch is per map, so the other maps are still written.
                    byte[] bytes = MapKitBridge.Serialize(m);
                    if (bytes == null || bytes.Length == 0) throw new InvalidOperationException("serialized to nothing");
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, m.Key + ".map");
                    // Files whose whole contents already match are left untouched, so wrote can be
                    // lower than n on a normal start.
                    if (File.Exists(path) && SameBytes(File.ReadAllBytes(path), bytes)) continue;
                    File.WriteAllBytes(path, bytes);
                    wrote++;
                }
                catch (Exception e) { if (Log != null) Log.LogWarning(string.Format("[MAPS] couldn't write map '{0}' ({1}): {2}", m.Name, m.Key, e)); }
            }
            if (n > 0) { if (Log != null) Log.LogInfo(string.Format("[MAPS] wrote {0} of {1} maps for {2} ({3}; unchanged files are kept)", wrote, n, ModName, folder)); }
            // Runs even when every write failed.
            DeleteRetiredMapFiles(folder);
        }

        /// <summary>
        /// Example: a key listed in RetiredKeys counts as retired only while Maps has no entry with
        /// that Key, so reusing a key brings its files back under management.
        /// </summary>
        internal static bool IsRetired(string key)
        { return Array.IndexOf(RetiredKeys, key) >= 0 && Maps.Find(m => m.Key == key) == null; }

        private static void DeleteRetiredMapFiles(string folder)
        {
            int n = 0;
            var names = new List<string>();
            foreach (string key in RetiredKeys)
            {
                if (!IsRetired(key)) continue;
                // Both the live name and the ".map.retired" name are removed for each retired key.
                foreach (string file in new[] { key + ".map", key + ".map.retired" })
                {
                    try
                    {
                        string p = Path.Combine(folder, file);
                        if (!File.Exists(p)) continue;
                        File.Delete(p);
                        n++;
                        // n counts files while names lists each key once, so a key with both files
                        // adds 2 to n but one name.
                        if (!names.Contains(key)) names.Add(key);
                    }
                    catch (Exception e) { if (Log != null) Log.LogWarning("[MAPS] couldn't delete the retired map file " + file + " for " + ModName + ": " + e.Message); }
                }
            }
            if (n > 0) { if (Log != null) Log.LogInfo(string.Format("[MAPS] deleted {0} retired map file(s) for {1}: {2}", n, ModName, string.Join(", ", names.ToArray()))); }
        }

        internal static bool SameBytes(byte[] a, byte[] b)
        {
            // A null on either side counts as different, even when both are null.
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }

    /// <summary>
    /// Menu / lobby level thumbnails, written where the game will look for them: a PNG in
    /// "./LevelImages/" named after the level's visual name.
    /// </summary>
    internal static class MapKitThumbs
    {
        internal const string ArtFile = "thumb";
        internal const string Folder = "./LevelImages";

        /// <summary>
        /// Put in front of a map id to form the level key whose visual name names the thumbnail
        /// file.
        /// </summary>
        internal const string LevelKeyPrefix = "MapsExtended:";

        /// <summary>
        /// Unlike WriteMapFiles, this covers dresses too, using DressId ?? Id. Maps with no
        /// embedded PNG are gathered into one warning instead of one per map.
        /// </summary>
        internal static void Write(List<MapKitMap> maps)
        {
            int n = 0, wrote = 0;
            var missing = new List<string>();
            foreach (var m in maps)
            {
                string id = m.DressId ?? m.Id;
                if (string.IsNullOrEmpty(id)) continue;
                n++;
                // Looks for the resource ResourcePrefix + Key + ".thumb.png"; null means there is
                // none.
                byte[] png = Embedded(m.Key);
                if (png == null) { missing.Add(m.Key); continue; }
                try
                {
                    string path = PathFor(id);
                    var info = new FileInfo(path);
                    // The size check comes first, so the file is read only when sizes already
                    // agree.
                    if (info.Exists && info.Length == png.Length && MapKit.SameBytes(File.ReadAllBytes(path), png)) continue;
                    // Folder is relative, so it resolves against the process's current directory,
                    // which is also where the log line's full path points.
                    Directory.CreateDirectory(Folder);
                    File.WriteAllBytes(path, png);
                    wrote++;
                }
                catch (Exception e) { if (MapKit.Log != null) MapKit.Log.LogWarning("[MAPS] couldn't write the menu thumbnail of '" + m.Name + "' (" + m.Key + "): " + e.Message); }
            }
            if (missing.Count > 0) { if (MapKit.Log != null) MapKit.Log.LogWarning("[MAPS] no menu thumbnail embedded for " + string.Join(", ", missing.ToArray())); }
            if (n > 0) { if (MapKit.Log != null) MapKit.Log.LogInfo(string.Format("[MAPS] menu thumbnails: wrote {0} of {1} for {2} ({3}; unchanged files are kept)", wrote, n, MapKit.ModName, Path.GetFullPath(Folder))); }
            // Runs after writing, whether or not any thumbnail was written.
            DeleteRetired();
        }

        internal static void DeleteRetired()
        {
            if (!Directory.Exists(Folder)) return;
            // Only thumbnails whose level key starts with "dalvovik." are considered, so other mods'
            // files are never touched.
            string prefix = VisualName(LevelKeyPrefix + "dalvovik.");
            string[] files;
            // The file pattern is the visual-name prefix followed by anything and ".png". If
            // listing fails, the whole deletion pass is skipped.
            try { files = Directory.GetFiles(Folder, prefix + "*.png"); }
            catch (Exception e) { if (MapKit.Log != null) MapKit.Log.LogWarning("[MAPS] couldn't list the menu thumbnails: " + e.Message); return; }
            var names = new List<string>();
            foreach (string file in files)
            {
                string key = RetiredThumbKey(Path.GetFileName(file), prefix);
                // Files whose names do not parse, or whose key is still in use or not in the
                // retired list, are left alone.
                if (key == null || !MapKit.IsRetired(key)) continue;
                try
                {
                    File.Delete(file);
                    // The logged name is the file name with its prefix and extension removed.
                    names.Add(Path.GetFileNameWithoutExtension(file).Substring(prefix.Length));
                }
                catch (Exception e) { if (MapKit.Log != null) MapKit.Log.LogWarning("[MAPS] couldn't delete the retired menu thumbnail " + Path.GetFileName(file) + ": " + e.Message); }
            }
            if (names.Count > 0) { if (MapKit.Log != null) MapKit.Log.LogInfo(string.Format("[MAPS] menu thumbnails: deleted {0} retired thumbnail(s) for {1}: {2}", names.Count, MapKit.ModName, string.Join(", ", names.ToArray()))); }
        }

        /// <summary>The map key of a thumbnail named prefix + "group.key.vN.png"; null for any other name.</summary>
        internal static string RetiredThumbKey(string file, string prefix)
        {
            // Example: prefix + "grp.mykey.v12.png" splits into grp / mykey / v12 and returns
            // "mykey". prefix + "grp.mykey.v.png" fails the length check, "a.b.c.d" has four
            // parts, and "v1x" has a non-digit, so each of those gives null.
            if (!file.StartsWith(prefix, StringComparison.Ordinal) || !file.EndsWith(".png", StringComparison.Ordinal)) return null;
            // The extra 4 strips ".png" before splitting on dots.
            string[] parts = file.Substring(prefix.Length, file.Length - prefix.Length - 4).Split('.');
            if (parts.Length != 3 || parts[0].Length == 0 || parts[1].Length == 0 || parts[2].Length < 2 || parts[2][0] != 'v') return null;
            for (int i = 1; i < parts[2].Length; i++)
                if (!char.IsDigit(parts[2][i])) return null;
            return parts[1];
        }

        /// <summary>
        /// The id goes through the same visual-name conversion as the level key, so the name
        /// matches the one the deletion pass derives its prefix from.
        /// </summary>
        internal static string PathFor(string id)
        { return Path.Combine(Folder, VisualName(LevelKeyPrefix + id) + ".png"); }

        private static byte[] Embedded(string key)
        {
            // A null stream means the resource is absent. The using block disposes the resource
            // stream on both paths.
            using (Stream s = typeof(MapKitThumbs).Assembly.GetManifestResourceStream(MapKit.ResourcePrefix + key + ".thumb.png"))
            {
                if (s == null) return null;
                var ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string VisualName(string levelKey)
        {
            // Any exception, including one from UnboundLib failing to load, falls back to the
            // local conversion.
            try { return UnboundVisualName(levelKey); }
            catch (Exception) { return LocalVisualName(levelKey); }
        }

        /// <summary>Kept apart so a missing Unbound fails here and is caught by the caller.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string UnboundVisualName(string levelKey)
        { return UnboundLib.Utils.LevelManager.GetVisualName(levelKey); }

        /// <summary>
        /// Example: "Assets/Maps/My Level.unity" loses the space, "Assets" and ".unity" to become
        /// "/Maps/MyLevel". The greedy regex then removes "/Maps/", leaving "MyLevel".
        /// </summary>
        internal static string LocalVisualName(string path)
        {
            // Strips spaces, "Assets" and ".unity", drops any "/dir/" middle, then turns "/", "\\"
            // and ":" into "_"; "MapsExtended:dalvovik.x" becomes "MapsExtended_dalvovik.x".
            return System.Text.RegularExpressions.Regex.Replace(
                path.Replace(" ", "").Replace("Assets", "").Replace(".unity", ""),
                "/.*/", string.Empty).Replace("/", "_").Replace("\\", "_").Replace(":", "_");
        }
    }

    /// <summary>
    /// Everything that mentions MapsExtended lives in this class, so mods that never get map data
    /// never have to resolve "MapsExt.*" or "Sirenix.*".
    /// </summary>
    internal static class MapKitBridge
    {
        /// <summary>
        /// Serialize a data map into MapsExtended's own (Sirenix, JSON) map file format.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static byte[] Serialize(MapKitMap m)
        {
            // Only the build runs under the temporary camera. Serializing happens after the
            // previous MainCam is restored.
            return SerializeJson(MapKitCamera.Run(() => BuildCustomMap(m)));
        }
        /// <summary>Build MapsExtended's "CustomMap" from a data map; run inside MapKitCamera.Run.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static MapsExt.CustomMap BuildCustomMap(MapKitMap m)
        {
            // The position of each object in this list becomes the number in its MapObjectId.
            var objs = new List<MapsExt.MapObjects.MapObjectData>();
            foreach (var pc in m.Pieces)
            {
                MapsExt.MapObjects.SpatialMapObjectData d;
                // Any kind not listed below becomes plain GroundData.
                switch (pc.Kind)
                {
                    case MapKitKind.GroundCircle: d = new MapsExt.MapObjects.GroundCircleData(); break;
                    case MapKitKind.Box: d = new MapsExt.MapObjects.BoxData(); break;
                    // The environment-damage flag comes from the piece's Damageable value, which
                    // defaults to true.
                    case MapKitKind.BoxDestructible: d = new MapsExt.MapObjects.BoxDestructibleData
                    {
                        DamageableByEnvironment = pc.Damageable ? new MapsExt.Properties.DamageableProperty(true) : new MapsExt.Properties.DamageableProperty(false),
                    }; break;
                    case MapKitKind.Saw: d = new MapsExt.MapObjects.SawData(); break;
                    case MapKitKind.SawDynamic: d = new MapsExt.MapObjects.SawDynamicData(); break;
                    case MapKitKind.Ball: d = new MapsExt.MapObjects.BallData(); break;
                    default: d = new MapsExt.MapObjects.GroundData(); break;
                }
                d.Position = new MapsExt.Properties.PositionProperty(pc.X, pc.Y);
                d.Scale = new MapsExt.Properties.ScaleProperty(pc.W, pc.H);
                d.Rotation = new MapsExt.Properties.RotationProperty(pc.Rot);
                // Animation needs at least two keyframes. A single key is ignored and the piece
                // stays at its base position.
                if (pc.Keys != null && pc.Keys.Length > 1)
                {
                    var kf = new MapsExt.AnimationKeyframe[pc.Keys.Length];
                    for (int i = 0; i < kf.Length; i++)
                    {
                        MapKitKey k = pc.Keys[i];
                        kf[i] = new MapsExt.AnimationKeyframe(new MapsExt.Properties.ILinearProperty[] {
                            new MapsExt.Properties.PositionProperty(k.X, k.Y),
                            new MapsExt.Properties.ScaleProperty(k.W, k.H),
                            new MapsExt.Properties.RotationProperty(k.Rot) }) { Duration = k.Duration, CurveType = (MapsExt.CurveType)k.Curve };
                    }
                    d.Animation = new MapsExt.Properties.AnimationProperty(kf);
                }
                // Ids are "dalvovik-<key>-NNN" with one running counter over pieces, ropes, then
                // spawns; reordering these loops changes every id after the change.
                d.MapObjectId = string.Format("dalvovik-{0}-{1:D3}", m.Key, objs.Count);
                objs.Add(d);
            }
            foreach (var r in m.Ropes)
            {
                var d = new MapsExt.MapObjects.RopeData { Position = new MapsExt.Properties.RopePositionProperty(new UnityEngine.Vector2(r.X1, r.Y1), new UnityEngine.Vector2(r.X2, r.Y2)) };
                d.MapObjectId = string.Format("dalvovik-{0}-{1:D3}", m.Key, objs.Count);
                objs.Add(d);
            }
            foreach (var s in m.Spawns)
            {
                var d = new MapsExt.MapObjects.SpawnData { Id = new MapsExt.Properties.SpawnIDProperty(s.Id, s.Team), Position = new MapsExt.Properties.PositionProperty(s.X, s.Y) };
                d.MapObjectId = string.Format("dalvovik-{0}-{1:D3}", m.Key, objs.Count);
                objs.Add(d);
            }
            // The map size and viewport are taken from the pixel values on the data map.
            var settings = new MapsExt.CustomMapSettings(new UnityEngine.Vector2(m.WidthPx, m.HeightPx), m.ViewportPx);
            return new MapsExt.CustomMap(m.Id, m.Name, "1.4.2", settings, objs.ToArray());
        }

        /// <summary>
        /// The Sirenix JSON serializer, looked up by name rather than by signature: the type of its
        /// third parameter is not the same in every Sirenix version.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static byte[] SerializeJson(MapsExt.CustomMap map)
        {
            // The first public static method that passes every filter below is used.
            foreach (var mi in typeof(Sirenix.Serialization.SerializationUtility).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (mi.Name != "SerializeValue" || !mi.IsGenericMethodDefinition || mi.ReturnType != typeof(byte[])) continue;
                var pars = mi.GetParameters();
                // The call needs three parameters, with the second an enum named DataFormat and
                // the third not by-ref. The third argument is passed as null.
                if (pars.Length != 3 || !pars[1].ParameterType.IsEnum || pars[1].ParameterType.Name != "DataFormat" || pars[2].ParameterType.IsByRef) continue;
                // Parsing by name works with whichever DataFormat type the matched overload
                // declares.
                object json = Enum.Parse(pars[1].ParameterType, "JSON");
                return (byte[])mi.MakeGenericMethod(typeof(MapsExt.CustomMap)).Invoke(null, new object[] { map, json, null });
            }
            // Reached only when no overload matched. The caller's per-map catch logs it.
            throw new MissingMethodException("Sirenix.Serialization.SerializationUtility", "SerializeValue<T>(T, DataFormat, SerializationContext)");
        }

        /// <summary>
        /// The id and the object ids of the custom map the scene was built from, for the art driver.
        /// Both are null while there is no current MapsExtended map (a classic map, or a pre-game scene).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string CurrentCustomMapId(out string[] objectIds)
        {
            objectIds = null;
            var mm = MapManager.instance;
            // Both results stay null when there is no MapManager or no current custom map.
            if (mm == null) return null;
            var data = MapsExt.MapManagerExtensions.GetCurrentCustomMap(mm);
            if (data == null) return null;
            var objs = data.MapObjects;
            if (objs != null)
            {
                objectIds = new string[objs.Length];
                // Null map objects keep a null slot, so objectIds stays indexed like the map's
                // objects.
                for (int i = 0; i < objs.Length; i++) objectIds[i] = objs[i] == null ? null : objs[i].MapObjectId;
            }
            return data.Id;
        }

        /// <summary>
        /// Fill "found" (indexed like "ids") with one instance per requested map object id under
        /// "container". Slots already set are kept; instances with a PhotonMapObject but no PhotonView
        /// are skipped.
        /// </summary>
        /// <returns>The number of ids that were bound.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int FindInstances(UnityEngine.Transform container, string[] ids, UnityEngine.GameObject[] found)
        {
            // Any null argument binds nothing.
            if (container == null || ids == null || found == null) return 0;
            int bound = 0;
            // Passing true includes inactive children.
            foreach (var inst in container.GetComponentsInChildren<MapsExt.MapObjects.MapObjectInstance>(true))
            {
                if (inst == null) continue;
                // IndexOf finds only the first equal entry, so if ids repeats an id, only its
                // first slot can be filled.
                int idx = Array.IndexOf(ids, inst.MapObjectId);
                // The first matching instance for a slot wins. The length test guards a found
                // array shorter than ids.
                if (idx < 0 || idx >= found.Length || found[idx] != null) continue;
                if (inst.GetComponent<PhotonMapObject>() != null && inst.GetComponent<Photon.Pun.PhotonView>() == null) continue;
                found[idx] = inst.gameObject;
                // Counts only slots filled by this call, not those that were already set.
                bound++;
            }
            return bound;
        }
    }
}
