/*
 * Display-name constants and a missile kind enum. StrayCat, KillerQueen and BitesTheDust repeat
 * the text of SfTitles.StrayCat, SfTitles.KillerQueen and SfTitles.Btd as separate literals.
 */
namespace StandverseCards.Sections.Diamond
{
    internal static class DiNames
    {
        internal const string CrazyDiamond = "Crazy Diamond";
        internal const string KillerQueen = "Killer Queen";
        internal const string TheHand = "The Hand";
        internal const string Echoes1 = "Echoes Act 1";
        internal const string HeavensDoor = "Heaven's Door";
        internal const string Sha = "Sheer Heart Attack";
        internal const string Echoes2 = "Echoes Act 2";
        internal const string Echoes3 = "Echoes Act 3";
        internal const string Rhcp = "Red Hot Chili Pepper";
        internal const string BadCompany = "Bad Company";
        internal const string Harvest = "Harvest";
        internal const string Dorarara = "Dorarara";
        internal const string HighwayStar = "Highway Star";
        internal const string Ratt = "Ratt";
        internal const string Enigma = "Enigma";
        internal const string Shining = "Shining Diamond";
        internal const string StrayCat = "Stray Cat";
        internal const string BitesTheDust = "Bites the Dust";
    }

    /// <summary>
    /// Members take the implicit values 0 to 6 in order, so Shard is the default, and inserting or
    /// reordering members renumbers those after it.
    /// </summary>
    internal enum DiMissileKind
    {
        Shard,
        Tank,
        Bubble,
        Rifle,
        Mine,
        Footprints,
        Dart,
    }
}
