/*
 * Defines the Smooth Operators design in its constructor as four like stacks of parts, one per
 * bot: a base row, a body row that refers to the base, and arms and head rows that refer to the
 * body. It sets neutral idle and gesture poses, makes no strike-back or chamber calls, and has a
 * single clip, slide, that lists the four base rows by name. Part rows refer to one another by
 * array index and the clip refers to them by name, so edits to either list must be carried into
 * the other.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class SmoothOperatorsDesign : StandDesign
    {
        public SmoothOperatorsDesign()
        {
            Key = "smooth_operators";
            JojoPart = "Part 9: The JOJOLands";
            Titles = new string[] { "Smooth Operators" };
            Atlas = "stand_smooth_operators";
            // Rows come in blocks of four at indices 0, 4, 8 and 12; within a block the body gives
            // the base's index and arms and head give the body's (bot2_arms gives 9, bot2_body).
            // Each row copies its base's x and stacks y upward, e.g. bot0 at 0.75 has body
            // 0.80075, arms 0.93125, head 0.97475. Each bot's own value (0, 0.35, 0.7, 0.15)
            // recurs in the motion arrays of all four of its rows, and slots also step per bot,
            // such as head values 0.7, 0.83, 0.96, 1.09, so changing one row leaves its siblings
            // unchanged.
            Parts = new StandPartDef[]
            {
StandDesign.Part("bot0", -1, -0.5f, 0.75f, 0f, 0f, false, 5, true, new float[] {5f, 0.06f, 0.04f, 0.22f, 0f, 1f, 0f, 0.015f, 1.4f, 0f}, 146, 249, 60, 28, 0.50333f, 0.56429f, 128f, 117, 286, 47, 31, 0.50213f, 0.52903f, 64f),
StandDesign.Part("bot0_body", 0, -0.5f, 0.80075f, 0f, 0f, false, 6, true, new float[] {0f, 3f, 0.9f, 0f, 0f}, 68, 370, 54, 37, 0.5037f, 0.19719f, 128f, 57, 325, 44, 36, 0.50227f, 0.35133f, 64f),
StandDesign.Part("bot0_arms", 1, -0.5f, 0.93125f, 0f, 0f, false, 8, true, new float[] {0f, 8f, 1.2f, 0f, 0f}, 4, 151, 71, 20, 0.32676f, 0.75f, 128f, 129, 213, 53, 27, 0.37925f, 0.59259f, 64f),
StandDesign.Part("bot0_head", 1, -0.5f, 0.97475f, 0f, 0f, false, 7, true, new float[] {0f, 4f, 0.7f, 0f, 0f, 8f, 2.6f, 0.4f, 0.6f, 12f}, 126, 465, 51, 43, 0.4549f, 0.12949f, 128f, 122, 416, 43, 39, 0.46744f, 0.30215f, 64f),
StandDesign.Part("bot1", -1, -0.05f, 0.98f, 0f, 0f, false, 1, true, new float[] {5f, 0.05f, 0.05f, 0.27f, 0.35f, 1f, 0f, 0.015f, 1.6f, 0.35f}, 4, 179, 56, 25, 0.49643f, 0.5696f, 128f, 172, 287, 45, 30, 0.49778f, 0.53733f, 64f),
StandDesign.Part("bot1_body", 4, -0.05f, 1.02725f, 0f, 0f, false, 2, true, new float[] {0f, 3f, 1f, 0.35f, 0f}, 109, 327, 51, 34, 0.50588f, 0.18494f, 128f, 168, 327, 43, 34, 0.49767f, 0.34247f, 64f),
StandDesign.Part("bot1_arms", 5, -0.05f, 1.14875f, 0f, 0f, false, 4, true, new float[] {0f, 8f, 1.3f, 0.35f, 0f}, 83, 152, 67, 19, 0.32537f, 0.72842f, 128f, 190, 213, 51, 27, 0.38039f, 0.58963f, 64f),
StandDesign.Part("bot1_head", 5, -0.05f, 1.18925f, 0f, 0f, false, 3, true, new float[] {0f, 4f, 0.83f, 0.35f, 0f, 8f, 2.6f, 0.4f, 0.6f, 12f}, 185, 468, 48, 40, 0.45417f, 0.1256f, 128f, 184, 370, 41, 37, 0.47317f, 0.29762f, 64f),
StandDesign.Part("bot2", -1, 0.35f, 0.68f, 0f, 0f, false, 9, true, new float[] {5f, 0.06f, 0.04f, 0.24f, 0.7f, 1f, 0f, 0.015f, 1.8f, 0.7f}, 76, 249, 62, 28, 0.5f, 0.56571f, 128f, 61, 286, 48, 31, 0.5f, 0.52968f, 64f),
StandDesign.Part("bot2_body", 8, 0.35f, 0.7325f, 0f, 0f, false, 10, true, new float[] {0f, 3f, 1.1f, 0.7f, 0f}, 4, 369, 56, 38, 0.5f, 0.19895f, 128f, 4, 325, 45, 36, 0.5f, 0.34111f, 64f),
StandDesign.Part("bot2_arms", 9, 0.35f, 0.8675f, 0f, 0f, false, 12, true, new float[] {0f, 8f, 1.4f, 0.7f, 0f}, 151, 184, 74, 20, 0.32432f, 0.742f, 128f, 67, 213, 54, 27, 0.37963f, 0.58963f, 64f),
StandDesign.Part("bot2_head", 9, 0.35f, 0.9125f, 0f, 0f, false, 11, true, new float[] {0f, 4f, 0.96f, 0.7f, 0f, 8f, 2.6f, 0.4f, 0.6f, 12f}, 66, 464, 52, 44, 0.46154f, 0.12727f, 128f, 173, 416, 43, 39, 0.47674f, 0.28974f, 64f),
StandDesign.Part("bot3", -1, -0.15f, 0.36f, 0f, 0f, false, 13, true, new float[] {5f, 0.05f, 0.03f, 0.19f, 0.15f, 1f, 0f, 0.015f, 2f, 0.15f}, 4, 248, 64, 29, 0.5f, 0.58207f, 128f, 4, 285, 49, 32, 0.5f, 0.545f, 64f),
StandDesign.Part("bot3_body", 12, -0.15f, 0.41425f, 0f, 0f, false, 14, true, new float[] {0f, 3f, 1.2f, 0.15f, 0f}, 56, 416, 58, 39, 0.5f, 0.20062f, 128f, 130, 370, 46, 37, 0.5f, 0.34897f, 64f),
StandDesign.Part("bot3_arms", 13, -0.15f, 0.55375f, 0f, 0f, false, 16, true, new float[] {0f, 8f, 1.5f, 0.15f, 0f}, 68, 183, 75, 21, 0.32f, 0.74667f, 128f, 4, 212, 55, 28, 0.37273f, 0.60143f, 64f),
StandDesign.Part("bot3_head", 13, -0.15f, 0.60025f, 0f, 0f, false, 15, true, new float[] {0f, 4f, 1.09f, 0.15f, 0f, 8f, 2.6f, 0.4f, 0.6f, 12f}, 4, 463, 54, 45, 0.46296f, 0.12516f, 128f, 4, 415, 44, 40, 0.47727f, 0.2954f, 64f)
            };
            // Both poses are all false and all zero, and no SetStrikeBack or SetChamber call
            // follows, so this design gets none of the nonzero pose values Silver Chariot Requiem
            // supplies.
            Idle = StandDesign.MakePose(false, 0, 0, false, 0, 0, 0, 0);
            Gesture = StandDesign.MakePose(false, 0, 0, false, 0, 0, 0, 0);
            // LeanStrike and LeanRush are 0 and SaddleY is set only in this design; Reach is 0.35
            // against 0 for Silver Chariot Requiem, while Windup and WindupPull are left at
            // StandStyleDef's defaults.
            Style = new StandStyleDef
            {
                Size = 0.9f,
                IdleOffsetX = -0.9f,
                IdleOffsetY = 0.5f,
                Bob = 0.04f,
                BobHz = 0.4f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 8f,
                FollowPose = 22f,
                ChestX = 0f,
                ChestY = 0.7f,
                Alpha = 0.9f,
                AlphaPose = 0.97f,
                Glow = 0.28f,
                GlowPose = 0.4f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 0f,
                LeanRush = 0f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 8f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.24f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0.35f,
                SaddleY = 0.8f,
                Ghosts = 4
            };
            // The fourth argument, 4, matches the four names listed, and those names are the base
            // rows at indices 0, 4, 8 and 12 rather than any body, arms or head row. The values
            // -1.37, -1.6, -1.3 and -0.98 recur once in each of four stretches of the float array,
            // each stretch carrying its own x values beside them, so a change meant for every
            // stretch has to be repeated four times.
            Clips = new StandClipDef[]
            {
                new StandClipDef("slide", false, 0f, 4, true, false,
                    new string[] { "bot0", "bot1", "bot2", "bot3" },
                    new float[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 0.6f, -0.3f, -1.37f, 0f, 1f, 1f, 0f, -0.43f, -1.6f, 0f, 1f, 1f, 0f, -0.51f, -1.3f, 0f, 1f, 1f, 0f, 0.31f, -0.98f, 0f, 1f, 1f, 0f, 0.25f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, -0.2f, -1.37f, 0f, 1f, 1f, 0f, -0.33f, -1.6f, 0f, 1f, 1f, 0f, -0.41f, -1.3f, 0f, 1f, 1f, 0f, 0.41f, -0.98f, 0f, 1f, 1f, 0f, 0.6f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0.35f, -1.37f, 0f, 1f, 1f, 0f, 0.22f, -1.6f, 0f, 1f, 1f, 0f, 0.14f, -1.3f, 0f, 1f, 1f, 0f, 0.96f, -0.98f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 0.4f, 0.4f, -1.37f, 0f, 1f, 1f, 0f, 0.27f, -1.6f, 0f, 1f, 1f, 0f, 0.19f, -1.3f, 0f, 1f, 1f, 0f, 1.01f, -0.98f, 0f, 1f, 1f, 0f})
            };
        }
    }
}
