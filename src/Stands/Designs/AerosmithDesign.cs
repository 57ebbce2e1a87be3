/*
 * Defines the Aerosmith stand purely as data, with no logic beyond filling the inherited fields.
 * The constructor sets Key, Titles, Atlas, Parts, the Idle and Gesture poses, Style and Clips,
 * building parts and poses through the Part and MakePose helpers. Those helpers take long
 * positional argument lists, so each value's meaning depends on its position rather than on a
 * name. Two attack clips, strafe and dive, each name one part they drive, while the summon clip
 * names none.
 */
namespace StandverseCards.Stands.Designs
{
    // ================================================================== //
    //  AEROSMITH Cards - a small propeller plane: torso, tail, bomb,
    //  propeller and a muzzle flash. The attacks are a level strafe
    //  (gun flash) and a nose-down dive that drops the bomb.
    // ================================================================== //
    [StandDesign]
    internal sealed class AerosmithDesign : StandDesign
    {
        /// <summary>
        /// The constructor reads no inputs, so every instance of this design carries identical
        /// data.
        /// </summary>
        public AerosmithDesign()
        {
            // The key "aerosmith" reappears after the "stand_" prefix in Atlas, the same pairing
            // each design here keeps.
            Key = "aerosmith"; JojoPart = "Part 5: Golden Wind";
            // Titles is a one-entry array holding the name in capitals and spaces, unlike the
            // lower-case Key.
            Titles = new[] { "Aerosmith" };
            Atlas = "stand_aerosmith";
            // Five parts in the order torso, tail, bomb, prop, flash. The torso passes -1 as its
            // second argument, and the other four pass 0, which is the torso's index in this
            // array. The clips below refer to "flash" and "bomb" by the same strings used here.
            // The prop and flash parts leave their second group of seven atlas numbers all zero.
            Parts = new[]
            {
                // 1-2  torso and tail
                Part("torso", -1, 0f, .42f, 0, 0, false, 10, true, new[] { 5, .16f, .07f, .11f, 0f,
                    1, 0f, .03f, .47f, 0f, 0, 4, .23f, .25f, 0 }, 4, 168, 182, 84, .52308f, .59000f, 128f, 67, 101, 108, 59, .51944f, .56407f, 64f),
                Part("tail", 0, -0.45f, .48f, 0, 0, false, 9, true, new[] { 8, 3, .4f, .5f, 8f }, 4, 93, 55, 67, .84727f, .39164f, 128f, 183, 109, 45, 51, .70667f, .43373f, 64f),
                // 3  the dive's bomb
                Part("bomb", 0, 0.04f, .25f, 0, 0, false, 8, true, new[] { 0, 3, .6f, 0, 0 }, 61, 60, 63, 25, .57651f, .55200f, 128f, 4, 55, 49, 30, .54408f, .53000f, 64f),
                // 4  propeller
                Part("prop", 0, 0.657f, .430f, 0, 0, false, 12, true, new[] { 4, .8f, 1.7f, 0, 0 }, 194, 183, 13, 69, .48431f, .50493f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // 5  gun flash
                Part("flash", 0, 0.37f, .24f, 0, 0, false, 13, true, new[] { 9, 0, 0, 0, 0, 6, .3f, 1f, 0, 0 }, 132, 60, 31, 25, .37290f, .50080f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
            };
            // Idle and Gesture differ only in the seventh argument, 4 against 22; every other
            // argument is false or zero.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 4f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 22f, 0f);
            // Each Pose value is a step up from its base: Alpha goes from 0.9 to 0.97, Glow from
            // .3 to .42 and Follow from 6 to 16. Size .84 makes this the smallest of the three
            // designs, against 1 for Anubis and 1.1 for Bad Company.
            Style = new StandStyleDef
            {
                Size = .84f, IdleOffsetX = -0.95f, IdleOffsetY = 1.2f,
                Bob = .06f, BobHz = .33f, Drift = .05f, DriftHz = .207f,
                Breathe = .015f, Follow = 6f, FollowPose = 16f,
                ChestX = 0f, ChestY = .42f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = .3f, GlowPose = .42f, HeadLook = .3f, HeadMax = 18f,
                LeanStrike = 16f, LeanRush = 6f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.8f, Reach = .5f, Ghosts = 4
            };
            // Strafe: side-on gun run with the flash.
            // Dive: nose-down run that drops the bomb.
            Clips = new[]
            {
                new StandClipDef("strafe", false, 0f, 4, true, false, new[] { "flash" },
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0, 0, -3.6f, 2.4f, -6, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, .22f, 2, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -3.2f, 1.7f, -24, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, .55f, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -2.9f, 1.45f, -27, 1f, 1f, 0f, 0f, 0f, 1.15f, 1.15f, 1f, .82f, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -2.6f, 1.35f, -24, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -2.4f, 2.4f, 16, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("dive", false, 0f, 4, true, false, new[] { "bomb" },
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0, 0, -3.2f, 3f, -8, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, .5f, 1, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -1.1f, 1.2f, -42, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, .55f, 0, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, -.85f, 1f, -40, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, .8f, 2, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, .7f, 1.4f, 30, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 1, 3, 0, 0, 0, 0,
                    0f, 0, 0, 0, 0, 0, 1.3f, 2.4f, 22, 1f, .6f, 0f, 0f, 0f, 1f, 1f, -1f }),
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0],
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0, 0, -1.6f, -0.3f, 18, .4f, 0, .45f, 2, 0f, 0, 0f, 0, 0f, 0, 0f, 0, 0f, 0, .2f, .15f, -6, 1.05f, 1f, 1, 3, 0, 0, 0, 0, 0,
                    0f, 0, 0f, 4, 0f, 0, 0f, 0, 1, 1f }),
            };
        }
    }
}
