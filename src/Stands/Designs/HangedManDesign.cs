/*
 * Describes a single stand as fixed data. Its constructor fills the settings inherited from
 * StandDesign with a key, titles, an atlas name, sixteen part definitions, idle and gesture poses,
 * strike-back and chamber values, a style block and two named clips. No value is computed at run
 * time. Each value is either a literal or is built by an inherited StandDesign helper such as
 * Part, MakePose or NoMotion, or is passed to SetStrikeBack and SetChamber. The class declares no
 * members beyond the constructor.
 */
namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Being sealed and internal, this class cannot be subclassed and is visible only inside its
    /// own assembly.
    /// </summary>
    [StandDesign]
    internal sealed class HangedManDesign : StandDesign
    {
        /// <summary>
        /// Every assignment here targets an inherited StandDesign property, and both Set calls are
        /// inherited methods, so this constructor adds no state of its own.
        /// </summary>
        public HangedManDesign()
        {
            // Atlas below repeats this key after a stand_ prefix, so renaming one without the
            // other leaves the two out of line.
            Key = "hanged_man";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new string[] { "Hanged Man" };
            Atlas = "stand_hanged_man";
            // Sixteen entries built by StandDesign.Part. The first four pass -1 as the second
            // argument, and every later one passes the array position of an earlier entry (3 is
            // torso, 5 arm_b_upper, 6 arm_b_lower, 9 head, 12 arm_f_upper, 13 arm_f_lower), so
            // inserting or reordering entries changes what those numbers name. On each arm, the
            // upper, lower and fist entries pass true as the seventh argument, and each entry's
            // second coordinate pair reappears as the next entry's first, for example (-0.26,
            // 0.35) and (0.24, 0.01), so edit them together.
            Parts = new StandPartDef[]
            {
                StandDesign.Part("leg_far", -1, 0.09f, -0.02f, 0f, 0f, false, 4, true, new float[]
                {
                    0f,
                    2.2f,
                    0.31f,
                    0.35f,
                    0f,
                    2f,
                    -3f,
                    0f,
                    7f,
                    0f,
                    8f,
                    2.6f,
                    0.45f,
                    0.6f,
                    12f
                }, 61, 373, 40, 135, 0.443f, 0.87585f, 128f, 363, 427, 37, 81, 0.46919f, 0.7916f, 64f),
                StandDesign.Part("leg_near", -1, -0.09f, -0.02f, 0f, 0f, false, 5, true, new float[]
                {
                    0f,
                    2.2f,
                    0.31f,
                    0.1f,
                    0f,
                    2f,
                    -4f,
                    0f,
                    8f,
                    0f,
                    8f,
                    2.6f,
                    0.45f,
                    0.6f,
                    12f
                }, 4, 369, 49, 139, 0.60571f, 0.86504f, 128f, 314, 425, 41, 83, 0.54488f, 0.78458f, 64f),
                StandDesign.Part("strip_b", -1, 0.07f, 0.02f, 0f, 0f, false, 6, true, new float[]
                {
                    0f,
                    4f,
                    0.4f,
                    0.3f,
                    0f,
                    2f,
                    -8f,
                    3f,
                    20f,
                    0f,
                    8f,
                    2.2f,
                    0.35f,
                    0.8f,
                    30f
                }, 43, 228, 20, 48, 0.408f, 0.92417f, 128f, 217, 235, 27, 41, 0.46593f, 0.74829f, 64f),
                StandDesign.Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new float[]
                {
                    7f,
                    1.2f,
                    0.36f,
                    0f,
                    0f
                }, 109, 376, 95, 132, 0.50737f, 0.09697f, 128f, 241, 425, 65, 83, 0.50154f, 0.17952f, 64f),
                StandDesign.Part("strip_a", 3, -0.06f, 0.02f, 0f, 0f, false, 9, true, new float[]
                {
                    0f,
                    4f,
                    0.36f,
                    0f,
                    0f,
                    2f,
                    -10f,
                    4f,
                    24f,
                    0f,
                    8f,
                    2f,
                    0.32f,
                    0.85f,
                    34f
                }, 86, 287, 24, 74, 0.64667f, 0.95081f, 128f, 411, 307, 29, 54, 0.56069f, 0.80889f, 64f),
                StandDesign.Part("arm_b_upper", 3, -0.26f, 0.72f, -0.26f, 0.35f, true, 11, true, StandDesign.NoMotion, 4, 284, 33, 77, 0.48242f, 0.79169f, 128f, 327, 305, 34, 56, 0.48412f, 0.705f, 64f),
                StandDesign.Part("arm_b_lower", 5, -0.26f, 0.35f, -0.26f, 0f, true, 12, true, StandDesign.NoMotion, 118, 291, 28, 70, 0.49714f, 0.80857f, 128f, 448, 309, 31, 52, 0.49871f, 0.70769f, 64f),
                StandDesign.Part("fist_b", 6, -0.26f, 0f, -0.26f, -0.14f, true, 13, true, StandDesign.NoMotion, 429, 244, 33, 32, 0.48242f, 0.74375f, 128f, 345, 243, 34, 33, 0.48412f, 0.61818f, 64f),
                StandDesign.Part("sleeve", 6, -0.31f, 0.15f, 0f, 0f, false, 13, true, new float[]
                {
                    0f,
                    5f,
                    0.4f,
                    0f,
                    0f,
                    8f,
                    2f,
                    0.35f,
                    0.8f,
                    30f
                }, 185, 232, 24, 44, 0.73f, 0.88636f, 128f, 308, 237, 29, 39, 0.59517f, 0.71795f, 64f),
                StandDesign.Part("head", 3, 0.02f, 0.86f, 0f, 0f, false, 15, true, StandDesign.NoMotion, 408, 430, 64, 78, 0.44937f, 0.15231f, 128f, 270, 305, 49, 56, 0.46694f, 0.25786f, 64f),
                StandDesign.Part("tail2", 9, -0.11f, 1.22f, 0f, 0f, false, 7, true, new float[]
                {
                    0f,
                    3f,
                    0.37f,
                    0.5f,
                    0f,
                    2f,
                    -6f,
                    3f,
                    14f,
                    0f,
                    8f,
                    2f,
                    0.35f,
                    0.8f,
                    22f
                }, 224, 304, 38, 57, 0.79263f, 0.85895f, 128f, 141, 230, 36, 46, 0.65444f, 0.72783f, 64f),
                StandDesign.Part("tail", 9, -0.11f, 1.26f, 0f, 0f, false, 14, true, new float[]
                {
                    0f,
                    4f,
                    0.33f,
                    0.2f,
                    0f,
                    2f,
                    -6f,
                    3f,
                    16f,
                    0f,
                    8f,
                    1.9f,
                    0.33f,
                    0.85f,
                    24f
                }, 71, 230, 62, 46, 0.82452f, 0.71913f, 128f, 252, 236, 48, 40, 0.70958f, 0.626f, 64f),
                StandDesign.Part("arm_f_upper", 3, 0.24f, 0.73f, 0.24f, 0.36f, true, 17, true, StandDesign.NoMotion, 45, 285, 33, 76, 0.48242f, 0.79263f, 128f, 369, 306, 34, 55, 0.48412f, 0.70218f, 64f),
                StandDesign.Part("arm_f_lower", 12, 0.24f, 0.36f, 0.24f, 0.01f, true, 18, true, StandDesign.NoMotion, 154, 291, 28, 70, 0.49714f, 0.81257f, 128f, 4, 224, 31, 52, 0.49871f, 0.71038f, 64f),
                StandDesign.Part("fist_f", 13, 0.24f, 0.01f, 0.24f, -0.13f, true, 19, true, StandDesign.NoMotion, 470, 244, 33, 32, 0.48242f, 0.7525f, 128f, 387, 243, 34, 33, 0.48412f, 0.62242f, 64f),
                StandDesign.Part("blade", 13, 0.24f, 0.01f, 0f, 0f, false, 20, true, StandDesign.NoMotion, 212, 422, 21, 86, 0.18667f, 0.81488f, 128f, 190, 301, 26, 60, 0.32538f, 0.72567f, 64f)
            };
            // Idle and Gesture use the same eight-argument MakePose form, which takes a flag, a
            // pair, a flag, a pair and a final pair. Idle's numbers are all negative, while
            // Gesture's first pair is positive (70, 140).
            Idle = StandDesign.MakePose(true, -68f, -28f, true, -112f, -76f, -10f, -4f);
            Gesture = StandDesign.MakePose(true, 70f, 140f, true, -130f, -60f, 6f, 10f);
            // Unlike Idle and Gesture, these two values are set through inherited methods rather
            // than properties, so whatever those methods do runs at this point, after both poses
            // are already assigned.
            SetStrikeBack(-130f, -80f);
            SetChamber(118f, 160f);
            // Any StandStyleDef property not named in this initializer keeps its default, while
            // Reach is set to 0 explicitly. Several settings come in a plain form and a
            // Pose-suffixed form, and here each Pose value is the larger of the pair: Alpha 0.86
            // against AlphaPose 0.97, Glow 0.38 against 0.5, and Follow 10 against 22.
            Style = new StandStyleDef
            {
                Size = 1.04f,
                IdleOffsetX = -0.85f,
                IdleOffsetY = 0.7f,
                Bob = 0.07f,
                BobHz = 0.28f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0f,
                ChestY = 0.5f,
                Alpha = 0.86f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 22f,
                LeanRush = 12f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 9f,
                RushSpread = 0.3f,
                RushReach = 1f,
                GhostLife = 0.3f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0f,
                Windup = 0.16f,
                WindupPull = 0.18f,
                WindupLean = 12f,
                Ghosts = 6
            };
            // The two clips, lurk and leap, differ in the fifth argument (false and true). Each
            // float array is a run of seventeen-value groups: three for lurk (51 values) and five
            // for leap (85 values). The first value of each group rises from 0 to 1 (lurk: 0,
            // 0.45, 1; leap: 0, 0.2, 0.4, 0.6, 1). The second through twelfth values of lurk's
            // last group repeat those of leap's first group, so changing them in one clip alone
            // leaves the two out of step.
            Clips = new StandClipDef[]
            {
                new StandClipDef("lurk", false, 0f, 4, false, false, new string[0], new float[]
                {
                    0f,
                    3f,
                    1f,
                    0f,
                    -160f,
                    -120f,
                    1f,
                    0f,
                    -60f,
                    40f,
                    -26f,
                    10f,
                    0f,
                    -0.3f,
                    0f,
                    0.35f,
                    0f,
                    0.45f,
                    2f,
                    1f,
                    0f,
                    -165f,
                    -125f,
                    1f,
                    0f,
                    -55f,
                    45f,
                    -28f,
                    12f,
                    0f,
                    -0.35f,
                    0f,
                    0.72f,
                    0.85f,
                    1f,
                    3f,
                    1f,
                    0f,
                    -168f,
                    -130f,
                    1f,
                    0f,
                    -52f,
                    48f,
                    -30f,
                    14f,
                    0f,
                    -0.38f,
                    0f,
                    0.75f,
                    0.9f
                }),
                new StandClipDef("leap", false, 0f, 4, true, false, new string[0], new float[]
                {
                    0f,
                    3f,
                    1f,
                    0f,
                    -168f,
                    -130f,
                    1f,
                    0f,
                    -52f,
                    48f,
                    -30f,
                    14f,
                    -0.9f,
                    -0.3f,
                    0f,
                    0.8f,
                    0.9f,
                    0.2f,
                    2f,
                    1f,
                    0f,
                    120f,
                    165f,
                    1f,
                    0f,
                    -40f,
                    20f,
                    12f,
                    4f,
                    -0.75f,
                    0.05f,
                    0f,
                    1f,
                    1f,
                    0.4f,
                    1f,
                    1f,
                    1f,
                    -30f,
                    -55f,
                    1f,
                    0f,
                    -150f,
                    -110f,
                    -34f,
                    -6f,
                    -0.35f,
                    0f,
                    0f,
                    1.05f,
                    1f,
                    0.6f,
                    3f,
                    1f,
                    1f,
                    -75f,
                    -95f,
                    1f,
                    0f,
                    -140f,
                    -100f,
                    -30f,
                    -8f,
                    -0.3f,
                    -0.05f,
                    0f,
                    1f,
                    1f,
                    1f,
                    3f,
                    1f,
                    0f,
                    -90f,
                    -95f,
                    1f,
                    0f,
                    -110f,
                    -80f,
                    -10f,
                    0f,
                    -0.6f,
                    -0.1f,
                    0f,
                    0.8f,
                    0f
                })
            };
        }
    }
}
