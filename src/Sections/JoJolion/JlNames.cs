/*
 * Display-name constants, a reset hook that takes a flag for the start of a battle, and an orb
 * kind enum numbered 2 and 3, whose default value of 0 has no name.
 */
namespace StandverseCards.Sections.JoJolion
{
    internal interface IJlReset
    {
        void ResetPoint(bool battleStart);
    }

    internal static class JlNames
    {
        internal const string SoftWet = "Soft & Wet";
        internal const string PaisleyPark = "Paisley Park";
        internal const string Wonder = "Wonder of U";
        internal const string NutKing = "Nut King Call";
        internal const string FunFun = "Fun Fun Fun";
        internal const string SpeedKing = "Speed King";
        internal const string DoobieWah = "Doobie Wah!";
        internal const string VitaminC = "Vitamin C";
        internal const string GoBeyond = "Go Beyond";
    }

    internal enum JlOrbKind
    {
        Bubble = 2,
        GoBeyond = 3,
    }
}
