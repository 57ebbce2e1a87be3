/*
 * Five display-name constants for this section's cards; one is in all capitals and is kept exactly
 * as written.
 */
namespace StandverseCards.Sections.JoJolands
{
    internal static class JdNames
    {
        internal const string NovRain = "November Rain";
        internal const string SmoothOps = "Smooth Operators";
        internal const string Hustle = "The Hustle";
        internal const string Mattekudasai = "THE MATTEKUDASAI";
        internal const string BigMouth = "Big Mouth Strikes";
    }
}
