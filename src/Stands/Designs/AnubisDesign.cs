/*
 * Defines the Anubis stand as data in its constructor: four parts, two poses, a style and two
 * clips, with no behaviour of its own. The slash clip drives the blade part "arc" by name, and the
 * summon clip names no part. Style zeroes Bob, Drift and Breathe. It is the only style of the
 * three to set Windup, WindupPull and WindupLean.
 */
namespace StandverseCards.Stands.Designs
{
    // ================================================================== //
    //  ANUBIS Cards - a stand with a sweeping blade; weightless (Bob 0).
    //  Calm hover, then slash - a horizontal sweep.
    // ================================================================== //
    [StandDesign]
    internal sealed class AnubisDesign : StandDesign
    {
        public AnubisDesign()
        {
            Key = "anubis"; JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Anubis" };
            // Atlas follows the same "stand_" plus Key pattern as the other designs.
            Atlas = "stand_anubis";
            // The torso and arc pass 0 for the next four numbers after the parent slot, while the
            // tassel passes 2, the head's index. Arc's motion array {9, 0, 0, 0, 0} starts with
            // the same 9 as the flash parts in the other designs. The tassel's motion array runs
            // to ten values, where the head's has five.
            Parts = new[]
            {   // torso
                Part("torso", -1, 0, 0, 0, 0, false, 4, true, NoMotion, 218, 216, 36, 36, .50556f, .49444f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // the sweeping blade - fires in the strike phase
                Part("arc", 0, 0, 0, 0, 0, false, 6, true, new float[] { 9, 0, 0, 0, 0 }, 4, 260, 147, 248, .15782f, .49919f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // head
                Part("head", 0, 0, 0, 0, 0, false, 10, true, new[] { 7, 1.5f, .4f, 0, 0 }, 159, 426, 270, 82, .01185f, .53415f, 128f, 4, 194, 144, 58, .01458f, .52414f, 64f),
                Part("tassel", 2, 0.36f, -.075f, 0, 0, false, 9, true, new[] { 0, 6, .4f, 0, 0, 8, 2.2f, .3f, .9f, 40 }, 156, 208, 19, 44, .69895f, .89091f, 128f, 183, 213, 27, 39, .56074f, .72051f, 64f),
            };
            // Idle is all false or zero, and Gesture changes only the last argument, to 40.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 40f);
            // HeadLook 1 and HeadMax 88 are far above the .3 to .6 and 18 to 22 used elsewhere.
            // Reach 1.9 is the largest of the three designs, and Follow equals FollowPose at 30.
            Style = new StandStyleDef
            {
                Size = 1f, IdleOffsetX = 0f, IdleOffsetY = .05f,
                Bob = 0f, BobHz = .382f, Drift = 0f, DriftHz = .207f,
                Breathe = 0f, Follow = 30f, FollowPose = 30f,
                ChestX = 1.2f, ChestY = 0f, Alpha = 0.95f, AlphaPose = 0.98f,
                Glow = .32f, GlowPose = .42f, HeadLook = 1f, HeadMax = 88f,
                LeanStrike = 0f, LeanRush = 0f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 1.9f, Windup = .12f, WindupPull = .1f, WindupLean = 0f, Ghosts = 4
            };
            // No lean on the strike: the slash lives off the blade.
            Clips = new[]
            {
                new StandClipDef("slash", false, 0f, 0, true, false, new[] { "arc" },
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, .22f, 2, 0, 0, 0, 0, 0f,
                    0f, 0f, 0f, 6f, 105, -.08f, .04f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, .42f, 1, 0, 0, 0, 0, 0f,
                    0f, 0f, 0f, -8f, -78, .14f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 2f, 2f, 1, .6f, 3, 0, 0, 0, 0, 0f,
                    0f, 0f, 0f, -6f, -88, .1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 2.05f, 2.05f, .4f, 1, 3, 0, 0, 0, 0, 0f,
                    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0],
                    new[] { 0f, 3, 0, 0, 0, 0, 0, 0, 0,
                    0f, 0f, 0f, -.6f, 0f, 0f, .6f, 0f, 0.45f, 2, 0f, 0f, 0, 0f, 0, 0f, 0, 0f, 0, 8, .06f, 0f, 0f, 1.04f, 1f, 1, 3, 0, 0, 0, 0, 0,
                    0f, 0, 0f, 0, 0f, 0, 0f, 0, 1, 1f }),
            };
        }
    }
}
