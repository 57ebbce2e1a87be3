/*
 * Orb kinds starting at 0, so Emerald is the default value.
 */
namespace StandverseCards.Sections.Stardust
{
    internal enum ScOrbKind
    {
        Emerald = 0,
        Knife = 1,
        Ankh = 2,
    }
}
