/*
 * One persistent object, created once by Ensure and kept across scene loads, runs the bleed, Kraft
 * Work hold and aging ticks every frame. Each tick runs in its own try block, so a failure in one
 * leaves the others running. A Kraft Work failure also releases every hold.
 */
using UnityEngine;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    public class GfDriver : MonoBehaviour
    {
        internal static GfDriver Instance;

        internal static void Ensure()
        {
            if (Instance != null) return;
            GameObject go = new GameObject("SV_GfDriver");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<GfDriver>();
        }

        private void Update()
        {
            try { GfBleed.Tick(); }
            catch (System.Exception ex) { GfLog.Warn("bleed_tick", "Bleed tick: " + ex); }
            try
            {
                GfKraftHold.Tick(); GfKraftHold.Glint();
            }
            catch (System.Exception ex) { GfLog.Warn("kraft_tick", "Kraft Work tick, releasing every hold: " + ex); GfKraftHold.ClearAll(); }
            try { GfGratefulDead.Tick(); }
            catch (System.Exception ex) { GfLog.Warn("aging_tick", "Aging tick: " + ex); }
        }
    }
}
