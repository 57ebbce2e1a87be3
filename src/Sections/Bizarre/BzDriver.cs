/*
 * Runs the bleed, kiss and Kraft Work per-frame ticks from one object that Ensure creates once and
 * that survives scene loads. Each tick sits in its own try block, so an exception in one is logged
 * and the others still run that frame.
 */
using System;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    // ============================================================
    // DRIVER
    // ============================================================

    /// <summary>
    /// Host-independent update driver for the bleed, kiss and Kraft Work
    /// ticks.
    /// </summary>
    public class BzDriver : MonoBehaviour
    {
        internal static BzDriver Instance;

        /// <summary>
        /// Safe to call repeatedly: later calls keep the existing instance.
        /// </summary>
        internal static void Ensure()
        {
            if (Instance != null)
            {
                return;
            }
            GameObject go = new GameObject("SV_BzDriver");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<BzDriver>();
        }

        private void Update()
        {
            try { BzBleed.Tick(); } catch (Exception e) { BzLog.Warn("bleed_tick", "Bleed tick: " + e); }
            try { BzKiss.Tick(); } catch (Exception e) { BzLog.Warn("kiss_tick", "Kiss tick: " + e); }
            try
            {
                BzKraftHold.Tick();
                // Glint runs only if Tick returned normally. A throw from Tick skips Glint for
                // that frame.
                BzKraftHold.Glint();
            }
            catch (Exception e)
            {
                // a failed tick must not leave anyone pinned
                BzLog.Warn("kraft_tick", "Kraft Work tick, releasing every hold: " + e);
                BzKraftHold.ClearAll();
            }
        }
    }
}
