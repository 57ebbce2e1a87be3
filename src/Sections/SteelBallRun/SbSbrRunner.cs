using UnityEngine;
using UnboundLib.Networking;
using StandverseCards.Core;

namespace StandverseCards.Sections.SteelBallRun
{
    //  one persistent object that ticks the delayed actions; created on first use
    public class SbSbrRunner : MonoBehaviour
    {
        static SbSbrRunner instance;

        internal static void Ensure()
        {
            // Only one runner object ever exists; DontDestroyOnLoad keeps it alive across scene
            // loads.
            if (instance != null) { return; }
            GameObject go = new GameObject("SV_SbSbrRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SbSbrRunner>();
        }

        void Update()
        {
            SbLater.Tick();
        }
    }
}
