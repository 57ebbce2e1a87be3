/*
 * One persistent object whose Update advances every SfBurn entry each frame. Ensure must run
 * before burns can tick; later calls return early while the instance exists. DontDestroyOnLoad
 * keeps the driver alive across scene loads.
 */
using UnityEngine;
using StandverseCards.Core;

namespace StandverseCards.Sections.StandFusion
{
    /// <summary>The fusion tick driver: runs the burn ticks every frame.</summary>
    public class SfDriver : MonoBehaviour
    {
        internal static SfDriver Instance;

        internal static void Ensure()
        {
            if (Instance != null) return;
            GameObject host = new GameObject("SV_SfDriver");
            UnityEngine.Object.DontDestroyOnLoad(host);
            Instance = host.AddComponent<SfDriver>();
        }

        private void Update()
        {
            // An exception is logged under the "burn_tick" key. It ends only this frame's pass
            // over the burns, and the next frame tries again.
            try { SfBurn.Tick(); }
            catch (System.Exception ex) { SfLog.Warn("burn_tick", "Burn tick: " + ex); }
        }
    }
}
