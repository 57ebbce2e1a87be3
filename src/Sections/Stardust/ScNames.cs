/*
 * Fifteen display-name constants. StarPlatinum, TheWorld, SilverChariot, MagiciansRed,
 * PlatinumWorld, CrossfireSpecial and RoadRollerDa repeat SfTitles text; RoadRoller and
 * RoadRollerDa are distinct strings.
 */
namespace StandverseCards.Sections.Stardust
{
    internal static class ScNames
    {
        internal const string StarPlatinum = "Star Platinum";
        internal const string TheWorld = "The World";
        internal const string SilverChariot = "Silver Chariot";
        internal const string MagiciansRed = "Magician's Red";
        internal const string Hierophant = "Hierophant Green";
        internal const string HermitPurple = "Hermit Purple";
        internal const string Emperor = "Emperor";
        internal const string TheFool = "The Fool";
        internal const string StarFinger = "Star Finger";
        internal const string PlatinumWorld = "Platinum: The World";
        internal const string RoadRoller = "Road Roller";
        internal const string ArmorOff = "Armor Off";
        internal const string RedBind = "Red Bind";
        internal const string CrossfireSpecial = "Crossfire Special";
        internal const string RoadRollerDa = "Road Roller Da";
    }
}
