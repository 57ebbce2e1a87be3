using System.Collections.Generic;

namespace StandverseCards.Util
{
    /// <summary>
    /// Asset specs for every card's art stack.
    /// </summary>
    internal static partial class ArtSpec
    {
        /// <summary>
        /// Keyed by card name; each array is that card's layers, drawn first to last.
        /// </summary>
        internal static readonly Dictionary<string, ArtSpec.Layer[]> Cards = new Dictionary<string, ArtSpec.Layer[]>
        {
        };
    }
}
