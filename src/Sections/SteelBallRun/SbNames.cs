/*
 * Display-name constants for several card groups, a reset hook and two kind enums. Tusk1 to Tusk4
 * repeat SfTitles text, and Tusk4 sits in its own block apart from Tusk1 to Tusk3.
 */
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Maps;
using StandverseCards.Stands;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// Has the same single-method shape as IJlReset in the JoJolion namespace but is a distinct
    /// type, so a class implementing one is not treated as the other.
    /// </summary>
    internal interface ISbReset
    {
        void ResetPoint(bool battleStart);
    }

    internal static class SbNames
    {
        internal const string Tusk1 = "Tusk Act 1";
        internal const string Tusk2 = "Tusk Act 2";
        internal const string Tusk3 = "Tusk Act 3";
        internal const string GoldenSpin = "Golden Spin";
        internal const string Wrecking = "Wrecking Ball";
        internal const string D4C = "D4C";
        internal const string Scary = "Scary Monsters";
        internal const string Mandom = "Mandom";
        internal const string GoldenRotation = "Golden Rotation";
        internal const string BallBreaker = "Ball Breaker";

        internal const string TubularBells = "Tubular Bells";
        internal const string CreamStarter = "Cream Starter";
        internal const string ChocolateDisco = "Chocolate Disco";
        internal const string DiegoWorld = "The World (Diego)";
        internal const string TwentiethBoy = "20th Century Boy";
        internal const string CatchRainbow = "Catch the Rainbow";
        internal const string HeyYa = "Hey Ya!";

        internal const string Tusk4 = "Tusk Act 4";
    }

    internal static class SbGyroNames
    {
        internal const string Gyro = "Gyro Zeppeli";
        internal const string Healing = "Zeppeli Healing";
        internal const string Ricochet = "Spin Ricochet";
    }

    /// <summary>
    /// Implicit values 0, 1 and 2, with Needle as the default.
    /// </summary>
    internal enum SbNeedleKind
    {
        Needle,
        Knife,
        DiscoDrop,
    }

    /// <summary>
    /// The values have gaps: 0, 1, 5 and 6. Casting 2, 3 or 4 to this type gives a value with no
    /// named member, and the default is WreckBall.
    /// </summary>
    internal enum SbOrbKind
    {
        WreckBall = 0,
        Satellite = 1,
        SpinHole = 5,
        SpinRide = 6,
    }

    internal static class SbPwNames
    {
        internal const string ParallelSelf = "Another World's You";
        internal const string NextValentine = "Next Valentine";
        internal const string Crossfire = "Parallel Crossfire";
        internal const string LoveTrain = "D4C Love Train";
    }

    internal static class SbSbrNames
    {
        internal const string OhLonesome = "Oh! Lonesome Me";
        internal const string SilentWay = "In a Silent Way";
        internal const string Wired = "Wired";
        internal const string TombBoom = "Tomb of the Boom";
        internal const string Rhythm = "Listen to My Rhythm";
        internal const string SaintsCorpse = "Saint's Corpse";
    }
}
