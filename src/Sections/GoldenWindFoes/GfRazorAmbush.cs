using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>Marker component for an ambush shot.</summary>
    public class GfAmbushShot : MonoBehaviour
    {
    }

    /// <summary>
    /// Razor Ambush: marks its owner so an ambushed Metallica hit uses the configured
    /// bleed multiplier.
    /// </summary>
    public class GfRazorAmbush : MonoBehaviour
    {
    }
}
