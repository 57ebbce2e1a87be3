using UnityEngine;

namespace StandverseCards.Util
{
    internal static partial class ArtSpec
    {
        // One image of a card's art: the Fx art key, its tint, and its place and size on the art
        // area (UI units, from the centre).
        internal sealed class Layer
        {
            internal string Sprite;
            internal Color Tint = Color.white;
            internal Vector2 At, Size;
        }
    }
}
