/*
 * Sets up a thirteen-part stand in its constructor alone, with the same Part, pose, style and clip
 * pattern as the other designs here. It has no arm chains: every part passes false as its seventh
 * argument and zeros for the second coordinate pair. The poses pass false flags, and neither
 * SetStrikeBack nor SetChamber is called, so those keep whatever the base class holds.
 */
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class TubularBellsDesign : StandDesign
    {
        public TubularBellsDesign()
        {
            Key = "tubular_bells";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "Tubular Bells" };
            Atlas = "stand_tubular_bells";
            // Parent positions here: neck and head give 5 (torso), while both ears and the balloon
            // give 7 (head). The four leg entries share one motion array except its fourth value,
            // which is 0.5, 0, 0.25 and 0.75. The ear entries' eighth values, 14 and 16, sit on
            // either side of head's 15.
            Parts = new[] {
                Part("chimes", -1, -0.02f, 1.04f, 0f, 0f, false, 1, true,
                    new float[] { 0f, 4f, 0.33f, 0f, 0f, 2f, -4f, 0f, 10f, 0f, 8f, 1.8f, 0.3f, 0.7f, 14f },
                    4, 426, 86, 82, 0.50047f, 0.91610f, 128f,
                    147, 450, 60, 58, 0.50033f, 0.79414f, 64f),
                Part("bird", -1, -0.60f, 0.90f, 0f, 0f, false, 2, true,
                    new float[] { 5f, 0.22f, 0.12f, 0.22f, 0f, 0f, 8f, 0.5f, 0f, 0f },
                    4, 311, 72, 45, 0.49722f, 0.27111f, 128f,
                    110, 212, 53, 40, 0.49811f, 0.37750f, 64f),
                Part("leg_bf", -1, 0.20f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 6f, 0.5f, 0.5f, 0f },
                    122, 366, 25, 52, 0.48800f, 0.87385f, 128f,
                    4, 260, 30, 43, 0.48667f, 0.72605f, 64f),
                Part("leg_bb", -1, -0.31f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 6f, 0.5f, 0f, 0f },
                    88, 366, 26, 52, 0.49692f, 0.87385f, 128f,
                    42, 260, 30, 43, 0.49867f, 0.72605f, 64f),
                Part("tail", -1, -0.37f, 0.12f, 0f, 0f, false, 6, true,
                    new float[] { 0f, 9f, 0.42f, 0f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2.4f, 0.3f, 0.8f, 22f },
                    98, 435, 41, 73, 0.88390f, 0.11452f, 128f,
                    4, 364, 38, 54, 0.70053f, 0.24407f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 2f, 0.42f, 0f, 0f },
                    4, 211, 98, 41, 0.54694f, 0.24390f, 128f,
                    43, 165, 66, 38, 0.53485f, 0.36842f, 64f),
                Part("neck", 5, 0.31f, 0.12f, 0f, 0f, false, 12, true, NoMotion,
                    50, 366, 30, 52, 0.37600f, 0.14154f, 128f,
                    187, 313, 32, 43, 0.44188f, 0.28326f, 64f),
                Part("head", 5, 0.38f, 0.42f, 0f, 0f, false, 15, true,
                    new float[] { 0f, 3f, 0.35f, 0.2f, 0f },
                    61, 126, 63, 30, 0.11492f, 0.32533f, 128f,
                    4, 124, 49, 32, 0.24735f, 0.41812f, 64f),
                Part("ear_far", 7, 0.36f, 0.48f, 0f, 0f, false, 14, true,
                    new float[] { 8f, 2.6f, 0.30f, 0.75f, 20f },
                    117, 165, 36, 38, 0.71333f, 0.19579f, 128f,
                    161, 167, 35, 36, 0.60971f, 0.33944f, 64f),
                Part("ear_near", 7, 0.38f, 0.50f, 0f, 0f, false, 16, true,
                    new float[] { 8f, 2.4f, 0.30f, 0.8f, 22f },
                    84, 312, 28, 44, 0.54429f, 0.22727f, 128f,
                    4, 164, 31, 39, 0.52000f, 0.34615f, 64f),
                Part("leg_ff", -1, 0.27f, -0.02f, 0f, 0f, false, 13, true,
                    new float[] { 0f, 6f, 0.5f, 0.25f, 0f },
                    155, 366, 25, 52, 0.48640f, 0.87385f, 128f,
                    80, 260, 30, 43, 0.48600f, 0.72605f, 64f),
                Part("leg_fb", -1, -0.23f, -0.02f, 0f, 0f, false, 13, true,
                    new float[] { 0f, 6f, 0.5f, 0.75f, 0f },
                    188, 366, 25, 52, 0.48640f, 0.87385f, 128f,
                    118, 260, 30, 43, 0.48600f, 0.72605f, 64f),
                Part("balloon", 7, 0.86f, 0.50f, 0f, 0f, false, 17, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f },
                    120, 313, 59, 43, 0.24881f, 0.44186f, 128f,
                    171, 213, 47, 39, 0.33702f, 0.47436f, 64f),
            };
            // With both flags false, the four angle arguments are zero and only the last two
            // values vary. They are -3 and 0 when idle, and 10 and 14 in the gesture.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, -3f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 10f, 14f);
            // ChestX = 0.3, HeadLook = 0.45 and Reach = 0.55 are where this style departs from the
            // other two, which use 0, 0.3 and 0.
            Style = new StandStyleDef
            {
                Size = 1.1f, IdleOffsetX = -0.95f, IdleOffsetY = 0.55f, Bob = 0.11f,
                BobHz = 0.33f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f,
                FollowPose = 22f, ChestX = 0.3f, ChestY = 0.3f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.45f, HeadMax = 18f,
                LeanStrike = 16f, LeanRush = 8f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 8f, RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.24f,
                GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 0.55f, Ghosts = 4,
            };
            // The inflate clip lists three names, so each run is 17 + 6 × 3 = 35 numbers, and the
            // runs start at 0, 0.35, 0.6, 0.8 and 1. Unlike the other clips in this document, its
            // last run does not repeat its first: the first name group ends at 0.9, 0.3 instead of
            // 0, 0, and the second at 1, 1 instead of 0.2, 0.2.
            Clips = new[] {
new StandClipDef("inflate", false, 0f, 0, false, false, new[] { "balloon", "leg_ff", "leg_fb" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0.2f, 0.2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.35f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 14f, 16f, 0f, 0.08f, 0f, 1f, 1f, 0f, 0f, 0f, 0.8f, 0.8f, 1f, 0f, 0f, 24f, 1f, 1f, 0f, 0f, 0f, 18f, 1f, 1f, 0f, 0.6f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 10f, 10f, 0.05f, 0.06f, 0f, 1f, 1f, 0.3f, 0.12f, 0f, 1.2f, 1.2f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.8f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, -4f, 0f, 0f, 0f, 1f, 1f, 0.7f, 0.25f, 0f, 1f, 1f, 0.5f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0.9f, 0.3f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
