/*
 * Seventeen display-name constants for this section's cards. Being const, their text is fixed at
 * compile time, and comparisons elsewhere match them only if they use the same exact text,
 * including punctuation and capitals.
 */
namespace StandverseCards.Sections.GoldenWindFoes
{
    internal static class GfNames
    {
        internal const string KraftWork = "Kraft Work";
        internal const string Metallica = "Metallica";
        internal const string WhiteAlbum = "White Album";
        internal const string NotoriousBig = "Notorious B.I.G";
        internal const string KingCrimson = "King Crimson";
        internal const string BeachBoy = "Beach Boy";
        internal const string GratefulDead = "The Grateful Dead";
        internal const string ManInTheMirror = "Man in the Mirror";
        internal const string GreenDay = "Green Day";
        internal const string Oasis = "Oasis";
        internal const string LittleFeet = "Little Feet";
        internal const string GentlyWeeps = "Gently Weeps";
        internal const string IronCamouflage = "Iron Camouflage";
        internal const string FixedFooting = "Fixed Footing";
        internal const string AbsoluteZero = "Absolute Zero";
        internal const string RazorAmbush = "Razor Ambush";
        internal const string FixedBulletHail = "Fixed Bullet Hail";
    }
}
