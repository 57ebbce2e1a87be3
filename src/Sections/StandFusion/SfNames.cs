/*
 * Twenty display-name constants in two blocks of ten. Fiber has the same text as
 * SoNames.LifeFiberString, as a separate literal.
 */
namespace StandverseCards.Sections.StandFusion
{
    internal static class SfNames
    {
        internal const string ZaWarudo = "Za Warudo Stopwatch";
        internal const string OraKame = "Ora Kamehameha";
        internal const string Thermal = "Thermal First Bomb";
        internal const string Serrated = "Serrated Nail Spin";
        internal const string BlackAnkh = "Black Flame Ankh";
        internal const string LifeTrans = "Life Transfiguration";
        internal const string Jackpot = "Fourfold Jackpot";
        internal const string Kyber = "Kyber Rapier";
        internal const string Riven = "Riven Disc";
        internal const string Fiber = "Life Fiber String";

        /// <summary>
        /// This second block of ten is separate from the first; nothing in this class links a
        /// member of one block to a member of the other.
        /// </summary>
        internal const string Stopwatch = "Stopwatch";
        internal const string Kamehameha = "Kamehameha";
        internal const string ThermalDetonator = "Thermal Detonator";
        internal const string Serration = "Serration";
        internal const string BlackFlame = "Black Flame";
        internal const string IdleTransfiguration = "Idle Transfiguration";
        internal const string IdleDeathGamble = "Idle Death Gamble";
        internal const string Lightsaber = "Lightsaber";
        internal const string RivenMod = "Riven Mod";
        internal const string LifeFiberSync = "Life Fiber Sync";
    }
}
