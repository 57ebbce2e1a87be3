/*
 * Eighteen display-name constants. StoneFree, Whitesnake, CMoon, StoneOcean and MemoryDisc repeat
 * SfTitles text, and LifeFiberString matches SfNames.Fiber. These are separate literals, so an
 * edit to one copy does not reach the others.
 */
namespace StandverseCards.Sections.StoneOcean
{
    internal static class SoNames
    {
        internal const string StoneFree = "Stone Free";
        internal const string WeatherReport = "Weather Report";
        internal const string Whitesnake = "Whitesnake";
        internal const string CMoon = "C-Moon";
        internal const string FooFighters = "Foo Fighters";
        internal const string DiverDown = "Diver Down";
        internal const string HeavyWeather = "Heavy Weather";
        internal const string StringBarrier = "String Barrier";
        internal const string FrogRain = "Frog Rain";
        internal const string StandDisc = "Stand Disc";
        internal const string Dolphin = "Green Dolphin Street";
        internal const string StoneOcean = "Stone Ocean";
        internal const string MemoryDisc = "Memory Disc";
        internal const string JumpinJackFlash = "Jumpin' Jack Flash";
        internal const string Kiss = "Kiss";
        internal const string ManhattanTransfer = "Manhattan Transfer";
        internal const string JailHouseLock = "Jail House Lock";
        internal const string LifeFiberString = "Life Fiber String";
    }
}
