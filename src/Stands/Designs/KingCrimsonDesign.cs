/*
 * Describes the King Crimson stand as data: a parameterless constructor assigns identity strings,
 * an atlas name, fifteen sprite parts, idle and gesture poses, strike and chamber angles, a style
 * block and three clips to inherited members. All values are literals, so every instance is
 * identical. Parts point at one another by array position, and two clips animate epitaph_glow by
 * name, so part order and names must stay in step with the clip data.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class KingCrimsonDesign : StandDesign
    {
        public KingCrimsonDesign()
        {
            Key = "king_crimson";
            JojoPart = "Part 5: Golden Wind";
            Titles = new string[] { "King Crimson" };
            Atlas = "stand_king_crimson";
            // Reference numbers are positions in this array: fin_a, fin_b and epitaph_glow pass 7,
            // the index of head, while arm_f_lower passes 11 (arm_f_upper) and fist_f passes 12
            // (arm_f_lower). Inserting an entry earlier shifts all of these. epitaph_glow is the
            // only part whose second seven-value atlas group is all zero. Its 10-float motion
            // array begins with the same five values as thumb_f's in the Killer Queen design.
            Parts = new StandPartDef[]
            {
                Part("leg_far", -1, 0.11f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 2f, 0.27f, 0.4f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.5f, 0.45f, 0.6f, 12f },
                    200, 363, 56, 145, 0.43357f, 0.84303f, 128f, 139, 259, 45, 85, 0.45867f, 0.76612f, 64f),
                Part("leg_near", -1, -0.11f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 2.4f, 0.27f, 0.15f, 0f, 2f, -4f, 0f, 9f, 0f, 8f, 2.5f, 0.45f, 0.6f, 12f },
                    133, 361, 59, 147, 0.57831f, 0.83156f, 128f, 84, 258, 47, 86, 0.54383f, 0.75721f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.3f, 0f, 0f },
                    4, 352, 121, 156, 0.50579f, 0.20385f, 128f, 264, 413, 78, 95, 0.50128f, 0.25684f, 64f),
                Part("arm_b_upper", 2, -0.34f, 0.75f, -0.34f, 0.34f, true, 11, true, NoMotion,
                    350, 415, 49, 93, 0.46286f, 0.76129f, 128f, 290, 280, 42, 64, 0.47238f, 0.69375f, 64f),
                Part("arm_b_lower", 3, -0.34f, 0.34f, -0.34f, -0.05f, true, 12, true, NoMotion,
                    192, 260, 41, 84, 0.48f, 0.77762f, 128f, 451, 285, 38, 59, 0.48263f, 0.69763f, 64f),
                Part("fist_b", 4, -0.34f, -0.05f, -0.34f, -0.225f, true, 13, true, NoMotion,
                    269, 212, 41, 37, 0.45561f, 0.76757f, 128f, 367, 213, 38, 36, 0.46947f, 0.64444f, 64f),
                Part("pad_b", 2, -0.34f, 0.75f, 0f, 0f, false, 14, true, NoMotion,
                    110, 208, 50, 41, 0.5536f, 0.33659f, 128f, 219, 211, 42, 38, 0.5319f, 0.41842f, 64f),
                Part("head", 2, 0.02f, 0.87f, 0f, 0f, false, 15, true, NoMotion,
                    4, 257, 72, 87, 0.37167f, 0.11678f, 128f, 390, 283, 53, 61, 0.41283f, 0.23082f, 64f),
                Part("fin_a", 7, -0.08f, 1.33f, 0f, 0f, false, 14, true, new[] { 2f, -4f, 2f, 10f, 0f, 8f, 2.6f, 0.4f, 0.7f, 18f },
                    136, 164, 37, 18, 0.83676f, 0.44667f, 128f, 50, 156, 36, 26, 0.66611f, 0.48154f, 64f),
                Part("fin_b", 7, -0.12f, 1.22f, 0f, 0f, false, 14, true, new[] { 2f, -4f, 2f, 10f, 0f, 8f, 2.3f, 0.4f, 0.75f, 18f },
                    94, 158, 34, 24, 0.81882f, 0.58167f, 128f, 459, 220, 34, 29, 0.65941f, 0.53379f, 64f),
                Part("epitaph_glow", 7, 0.215f, 1.29f, 0f, 0f, false, 16, true, new[] { 9f, 0f, 0f, 0f, 0f, 4f, 0.08f, 1.4f, 0f, 0f },
                    4, 154, 38, 28, 0.49263f, 0.49714f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("arm_f_upper", 2, 0.32f, 0.76f, 0.32f, 0.35f, true, 17, true, NoMotion,
                    407, 416, 50, 92, 0.4632f, 0.76174f, 128f, 340, 281, 42, 63, 0.4781f, 0.69111f, 64f),
                Part("arm_f_lower", 11, 0.32f, 0.35f, 0.32f, -0.04f, true, 18, true, NoMotion,
                    241, 260, 41, 84, 0.49171f, 0.78095f, 128f, 4, 190, 38, 59, 0.48895f, 0.7f, 64f),
                Part("fist_f", 12, 0.32f, -0.04f, 0.32f, -0.215f, true, 19, true, NoMotion,
                    318, 212, 41, 37, 0.46732f, 0.77514f, 128f, 413, 213, 38, 36, 0.47579f, 0.64833f, 64f),
                Part("pad_f", 2, 0.32f, 0.76f, 0f, 0f, false, 21, true, NoMotion,
                    50, 206, 52, 43, 0.42615f, 0.3507f, 128f, 168, 210, 43, 39, 0.45535f, 0.4241f, 64f)
            };
            // The erase clip's fourth keyframe (22, 46, 160, 132, 7, 12) sits within a few degrees
            // of this Gesture pose, so a change to one is likely to need a matching change to the
            // other.
            Idle = MakePose(true, -74f, -42f, true, -104f, -84f, -5f, -4f);
            Gesture = MakePose(true, 22f, 48f, true, 158f, 132f, 7f, 12f);
            SetStrikeBack(-135f, -100f);
            SetChamber(-140f, 92f);
            // Compared with the Killer Queen style, this one adds Windup and WindupPull and uses a
            // larger Size (1.08 against 1) and a longer GestureTime (0.7 against 0.5).
            Style = new StandStyleDef
            {
                Size = 1.08f, IdleOffsetX = -0.9f, IdleOffsetY = 0.72f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f,
                Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 18f, LeanRush = 12f, RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8.0f,
                RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.30f, GhostAlpha = 0.55f, GestureTime = 0.7f, Reach = 0f, Windup = 0.16f, WindupPull = 0.22f, Ghosts = 5
            };
            // Each array reads as keyframes of 17 floats plus 6 per listed part name, led by a
            // time from 0 to 1. Erase and epitaph each name one part, so they use 23-value frames:
            // erase at 0, 0.12, 0.3, 0.8 and 1, and epitaph at 0, 0.18, 0.35, 0.62 and 1. Guard
            // names no parts and uses 17-value frames at 0, 0.5 and 1. Its first and last frames
            // are identical and its middle one shifts by about three degrees. Guard alone passes
            // true and 1.6 as its second and third arguments.
            Clips = new StandClipDef[]
            {
                new StandClipDef("erase", false, 0f, 0, false, false, new[] { "epitaph_glow" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -5f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.12f, 2f, 1f, 0f, -30f, 60f, 1f, 0f, -150f, -120f, -10f, -6f, 0f, -0.05f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.3f, 5f, 1f, 0f, 26f, 52f, 1f, 0f, 156f, 128f, 8f, 14f, 0f, 0.14f, 0f, 1.06f, 0.62f, 0f, 0f, 0f, 1f, 1f, 1f, 0.8f, 3f, 1f, 0f, 22f, 46f, 1f, 0f, 160f, 132f, 7f, 12f, 0f, 0.12f, 0f, 1.05f, 0.55f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -5f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f
                }),
                new StandClipDef("epitaph", false, 0f, 4, true, false, new[] { "epitaph_glow" }, new float[]
                {
                    0f, 3f, 1f, 0f, -140f, 95f, 1f, 0f, -60f, 40f, 10f, 4f, -1.25f, -0.35f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                              0.18f, 2f, 1f, 0f, -150f, 100f, 1f, 0f, -40f, 60f, 12f, 4f, -1.15f, -0.32f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                              0.35f, 1f, 1f, 1f, 0f, 0f, 1f, 0f, -150f, -120f, -20f, -4f, -0.95f, -0.32f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                              0.62f, 3f, 1f, 1f, -2f, -2f, 1f, 0f, -148f, -118f, -18f, -3f, -0.9f, -0.32f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                              1f, 3f, 1f, 0f, -60f, -20f, 1f, 0f, -110f, -80f, -6f, 0f, -1.1f, -0.3f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("guard", true, 1.6f, 1, true, false, new string[0], new float[]
                {
                    0f, 3f, 1f, 0f, -36f, 102f, 1f, 0f, -20f, 116f, -8f, -9f, -0.18f, 0f, 0f, 1f, 1f, 0.5f, 3f,
                              1f, 0f, -33f, 105f, 1f, 0f, -17f, 119f, -7f, -8f, -0.18f, 0.025f, 0f, 1f, 1f, 1f, 3f,
                              1f, 0f, -36f, 102f, 1f, 0f, -20f, 116f, -8f, -9f, -0.18f, 0f, 0f, 1f, 1f
                })
            };
        }
    }
}
