/*
 * Tracks short-lived visual GameObjects so ClearAll can destroy any that are still alive in one
 * sweep; Sprite builds one through Core.Fx.MakeSprite and registers it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Bounded registry for scene-owned visuals. They die on their own timers;
    // ClearAll reaps whatever is still alive.
    internal static class GwTransient
    {
        private static readonly List<GameObject> Live = new List<GameObject>();

        internal static void Add(GameObject go)
        {
            if (go == null) return;
            // Destroyed Unity objects compare equal to null, so once the list passes 96 entries
            // the dead ones are pruned. Live ones are never dropped, so the list can still grow
            // beyond that.
            if (Live.Count > 96) Live.RemoveAll(delegate(GameObject g) { return g == null; });
            Live.Add(go);
        }

        internal static void ClearAll()
        {
            GameObject[] copy = Live.ToArray();
            for (int i = 0; i < copy.Length; i++) if (copy[i] != null) Object.Destroy(copy[i]);
            Live.Clear();
        }

        internal static SpriteRenderer Sprite(string name, Sprite sprite, Color color, int order)
        {
            SpriteRenderer r = Core.Fx.MakeSprite("SV_Gw" + name, sprite, color, order, null);
            Add(r.gameObject);
            return r;
        }
    }
}
