using System;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandverseCards.Maps
{
    /// <summary>
    /// Watches for a new map and, when it has an art dress, builds the art in the map's scene and
    /// switches the theme particles as the art asks. MapKit.Start adds it.
    /// </summary>
    internal sealed class MapKitArtDriver : MonoBehaviour
    {
        /// <summary>Suffix of the art object's name when its map hides the theme particles.</summary>
        internal const string PaintedSuffix = "+paint";

        private Map lastMap;
        private MapKitArt currentArt;
        // Whether the previous map's scene already held painted art; passed to WantsParticlesOff.
        private bool prevPainted;
        private bool warned;

        void Update()
        {
            try
            {
                MapManager mm = MapManager.instance;
                Map cur = mm != null && mm.currentMap != null ? mm.currentMap.Map : null;
                if (cur != lastMap)
                {
                    // Read before lastMap changes, since it concerns the scene being left.
                    prevPainted = lastMap != null && ScenePainted(lastMap);
                    // The old art stops hiding before the new map's state is worked out.
                    if (currentArt != null) currentArt.Hiding = false;
                    lastMap = cur;
                    currentArt = cur != null ? TryDress(cur) : null;
                }
                // Every frame, not only on a new scene.
                bool off = currentArt != null && currentArt.WantsParticlesOff(prevPainted);
                // Applied every frame so particles re-enabled by the game are switched off again.
                MapKitParticles.Apply(off);
                if (currentArt != null) currentArt.Hiding = off;
            }
            catch (Exception e)
            {
                if (!warned && MapKit.Log != null) MapKit.Log.LogWarning("[MAPS] art driver: " + e);
                warned = true;
            }
        }

        /// <summary>
        /// Particles are switched back on when the driver goes away.
        /// </summary>
        private void OnDestroy() { MapKitParticles.Apply(false); } // nothing of ours outlives the driver

        /// <summary>
        /// Whether the scene of this map already holds a painted art object (one whose name ends in PaintedSuffix).
        /// </summary>
        private static bool ScenePainted(Map m)
        {
            Scene s = m.gameObject.scene;
            if (!s.IsValid() || !s.isLoaded) return false;
            foreach (var go in s.GetRootGameObjects())
                if (go != null && go.name.StartsWith("dalvovik-mapart-", StringComparison.Ordinal) && go.name.EndsWith(PaintedSuffix, StringComparison.Ordinal)) return true;
            return false;
        }
        private static MapKitArt TryDress(Map map)
        {
            string[] ids;
            MapKitMap m = MapKit.FindArt(MapKitBridge.CurrentCustomMapId(out ids));
            if (m == null) return null;
            // Only dress a map whose object count matches the one the art was made for (ObjectCount);
            // any other scene is skipped and noted in the log.
            if (ids == null || (m.ObjectCount > 0 && ids.Length != m.ObjectCount))
            {
                MapKit.Log?.LogWarning(string.Format("[MAPS] '{0}': map has {1} objects, art expects {2}; not dressed",
                    m.Name, ids == null ? 0 : ids.Length, m.ObjectCount));
                return null;
            }
            // The name suffix lets ScenePainted find painted art on the next map change.
            var art = new GameObject("dalvovik-mapart-" + m.Key + (m.HideThemeParticles ? PaintedSuffix : ""));
            Scene s = map.gameObject.scene;
            // Moved into the map's scene so it unloads with the map; otherwise it stays in the
            // active scene.
            if (s.IsValid() && s.isLoaded) SceneManager.MoveGameObjectToScene(art, s);
            MapKitArt a = art.AddComponent<MapKitArt>();
            a.Init(m, ids, map);
            return a;
        }
    }
}
