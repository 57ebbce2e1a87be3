/*
 * Keeps one persistent component whose Update drives the per-frame ticks for motion, history and
 * drill, in that order. Each tick runs in its own try block, so an exception in one is logged and
 * the later ones still run that frame.
 */
using System;
using UnityEngine;


namespace StandverseCards.Sections.SteelBallRun
{
    public class SbRunner : MonoBehaviour
    {
        internal static SbRunner Instance;

        /// <summary>
        /// Creates the runner only once; later calls return while Instance is still alive.
        /// </summary>
        internal static void Ensure()
        {
            if (Instance != null)
            {
                return;
            }

            var go = new GameObject("SV_SbRunner");
            // Keeps the runner alive across scene loads, so the ticks go on between scenes.
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<SbRunner>();
        }

        private void Update()
        {
            try
            {
                // Motion runs first, so speeds are updated before the history and drill ticks in
                // the same frame.
                SbMotion.Tick();
            }
            catch (Exception ex)
            {
                SbLog.Warn("motion", "Speed tracking failed: " + ex.Message);
            }

            try
            {
                SbHistory.Tick();
            }
            catch (Exception ex)
            {
                SbLog.Warn("history", "History tracking failed: " + ex.Message);
            }

            try
            {
                SbDrill.Tick();
            }
            catch (Exception ex)
            {
                SbLog.Warn("drill", "Drill tick failed: " + ex.Message);
            }
        }
    }
}
