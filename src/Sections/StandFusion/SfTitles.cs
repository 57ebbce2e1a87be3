/*
 * Twenty-five title constants sorted by field name. Most repeat text held elsewhere. Btd, StrayCat
 * and KillerQueen match DiNames. Ger, GoldExperience and Tetraphobia match GwNames. Tusk1 to Tusk4
 * match SbNames. Stardust and Stone Ocean names such as TheWorld and CMoon match ScNames and
 * SoNames. Each is a separate literal, so it must be edited alongside its twin.
 */
namespace StandverseCards.Sections.StandFusion
{
    internal static class SfTitles
    {
        internal const string Btd = "Bites the Dust";
        internal const string CMoon = "C-Moon";
        internal const string CrossfireSpecial = "Crossfire Special";
        internal const string Ger = "Gold Experience Requiem";
        internal const string GoldExperience = "Gold Experience";
        internal const string KillerQueen = "Killer Queen";
        internal const string MagiciansRed = "Magician's Red";
        internal const string MemoryDisc = "Memory Disc";
        internal const string Mih = "Made in Heaven";
        internal const string PlatinumWorld = "Platinum: The World";
        internal const string RoadRollerDa = "Road Roller Da";
        internal const string Scr = "Silver Chariot Requiem";
        internal const string SilverChariot = "Silver Chariot";
        internal const string StarPlatinum = "Star Platinum";
        internal const string StoneFree = "Stone Free";
        internal const string StoneOcean = "Stone Ocean";
        internal const string StrayCat = "Stray Cat";
        internal const string Tetraphobia = "Tetraphobia";
        internal const string TheWorld = "The World";
        internal const string Tusk1 = "Tusk Act 1";
        internal const string Tusk2 = "Tusk Act 2";
        internal const string Tusk3 = "Tusk Act 3";
        internal const string Tusk4 = "Tusk Act 4";
        internal const string Twoh = "The World Over Heaven";
        internal const string Whitesnake = "Whitesnake";
    }
}
