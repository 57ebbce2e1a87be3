/*
 * Seventeen display-name constants. GoldExperience, Tetraphobia and Ger repeat the text of the
 * SfTitles constants with the same names, and each copy is a separate literal that must be edited
 * on its own.
 */
namespace StandverseCards.Sections.GoldenWind
{
    internal static class GwNames
    {
        internal const string GoldExperience = "Gold Experience";
        internal const string StickyFingers = "Sticky Fingers";
        internal const string SexPistols = "Sex Pistols";
        internal const string PurpleHaze = "Purple Haze";
        internal const string MoodyBlues = "Moody Blues";
        internal const string Aerosmith = "Aerosmith";
        internal const string Tetraphobia = "Tetraphobia";
        internal const string Ladybug = "Ladybug Brooch";
        internal const string Muda = "Muda Muda Muda";
        internal const string Arrivederci = "Arrivederci";
        internal const string Relay = "Bullet Relay";
        internal const string Feedback = "Purple Haze Feedback";
        internal const string Volare = "Volare Via";
        internal const string AriAri = "Ari Ari Ari";
        internal const string Formation = "Pistols Formation";
        internal const string SpiceGirl = "Spice Girl";
        internal const string Ger = "Gold Experience Requiem";
    }
}
