/*
 * Builds one stand's data entirely in its constructor and hands every value to inherited members
 * and helpers: a key and atlas name, sixteen parts, idle and gesture poses, strike and chamber
 * settings, a style block and two clips. The data refers back to itself in two ways. The integer
 * second argument of Part points at earlier positions in the part list. Each clip names parts from
 * that list. Renaming or reordering parts therefore means checking both places.
 */
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class TheWorldDiegoDesign : StandDesign
    {
        /// <summary>
        /// Each assignment goes to an inherited member, so constructing the object is all it takes
        /// to fill in the design; nothing reads these values back here.
        /// </summary>
        public TheWorldDiegoDesign()
        {
            Key = "the_world_diego";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "The World (Diego)" };
            // The atlas string is the key with a stand_ prefix, as in the other two designs in
            // this document.
            Atlas = "stand_the_world_diego";
            // Each second argument is -1 or the position of an earlier entry. For example, 4 on
            // arm_b_lower is arm_b_upper and 11 on knives is arm_f_lower, so inserting or
            // reordering entries changes which entry those numbers match. Entries with true in the
            // seventh argument carry two coordinate pairs, and each pair chains onto the previous
            // one. Arm_b_upper runs from (-0.31, 0.72) to (-0.31, 0.33), arm_b_lower starts at
            // (-0.31, 0.33), and fist_b starts where arm_b_lower ends. Moving a joint means
            // editing both pairs. Each entry ends with two groups of seven numbers, one ending
            // 128f and one ending 64f.
            Parts = new[] {
                Part("leg_far", -1, 0.10f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2f, 0.29f, 0.35f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    189, 367, 49, 141, 0.44898f, 0.84567f, 128f,
                    4, 273, 42, 84, 0.46429f, 0.76929f, 64f),
                Part("leg_near", -1, -0.10f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 2f, 0.29f, 0.10f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    4, 365, 56, 143, 0.57857f, 0.84084f, 128f,
                    436, 423, 45, 85, 0.54889f, 0.76612f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1f, 0.33f, 0f, 0f },
                    68, 367, 113, 141, 0.50619f, 0.14043f, 128f,
                    246, 420, 74, 88, 0.50135f, 0.21477f, 64f),
                Part("tassets", 2, 0f, 0f, 0f, 0f, false, 9, true,
                    new float[] { 2f, -4f, 2f, 12f, 0f, 8f, 2.8f, 0.4f, 0.7f, 18f },
                    161, 218, 65, 47, 0.49538f, 0.82553f, 128f,
                    234, 224, 50, 41, 0.492f, 0.69268f, 64f),
                Part("arm_b_upper", 2, -0.31f, 0.72f, -0.31f, 0.33f, true, 11, true, NoMotion,
                    328, 420, 46, 88, 0.46783f, 0.76091f, 128f,
                    224, 296, 40, 61, 0.4815f, 0.6882f, 64f),
                Part("arm_b_lower", 4, -0.31f, 0.33f, -0.31f, -0.030f, true, 12, true, NoMotion,
                    178, 279, 38, 78, 0.48737f, 0.78256f, 128f,
                    424, 301, 36, 56, 0.49333f, 0.69679f, 64f),
                Part("fist_b", 5, -0.31f, -0.030f, -0.31f, -0.195f, true, 13, true, NoMotion,
                    155, 167, 40, 35, 0.463f, 0.77029f, 128f,
                    251, 167, 37, 35, 0.48f, 0.64229f, 64f),
                Part("hand_b_open", 5, -0.31f, -0.030f, 0f, 0f, false, 13, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f },
                    57, 217, 44, 48, 0.42091f, 0.81167f, 128f,
                    292, 224, 39, 41, 0.45538f, 0.68244f, 64f),
                Part("pad_b", 2, -0.31f, 0.72f, 0f, 0f, false, 14, true, NoMotion,
                    4, 165, 46, 37, 0.55478f, 0.32324f, 128f,
                    107, 166, 40, 36, 0.5315f, 0.41611f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    54, 274, 70, 83, 0.53943f, 0.13108f, 128f,
                    320, 298, 52, 59, 0.52654f, 0.24475f, 64f),
                Part("arm_f_upper", 2, 0.29f, 0.73f, 0.29f, 0.34f, true, 17, true, NoMotion,
                    382, 420, 46, 88, 0.46348f, 0.76409f, 128f,
                    272, 296, 40, 61, 0.479f, 0.69049f, 64f),
                Part("arm_f_lower", 10, 0.29f, 0.34f, 0.29f, -0.020f, true, 18, true, NoMotion,
                    132, 278, 38, 79, 0.48211f, 0.7762f, 128f,
                    380, 300, 36, 57, 0.49056f, 0.69579f, 64f),
                Part("fist_f", 11, 0.29f, -0.020f, 0.29f, -0.185f, true, 19, true, NoMotion,
                    203, 167, 40, 35, 0.458f, 0.77829f, 128f,
                    296, 167, 37, 35, 0.4773f, 0.64629f, 64f),
                Part("knives", 11, 0.29f, -0.020f, 0f, 0f, false, 18, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f },
                    4, 210, 45, 55, 0.47378f, 0.93164f, 128f,
                    442, 227, 40, 38, 0.479f, 0.91105f, 64f),
                Part("hand_f_open", 11, 0.29f, -0.020f, 0f, 0f, false, 19, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f },
                    109, 217, 44, 48, 0.41636f, 0.8175f, 128f,
                    339, 224, 39, 41, 0.45282f, 0.68585f, 64f),
                Part("pad_f", 2, 0.29f, 0.73f, 0f, 0f, false, 21, true, NoMotion,
                    386, 227, 48, 38, 0.42333f, 0.32211f, 128f,
                    58, 166, 41, 36, 0.45512f, 0.40611f, 64f),
            };
            // Both poses pass true for the two flags and give two angles after each flag, plus two
            // trailing values. The same eight-argument shape is used when the flags are false.
            Idle = MakePose(true, -98f, 172f, true, -78f, 8f, 2f, 4f);
            Gesture = MakePose(true, 28f, 62f, true, 152f, 118f, 8f, 12f);
            // These two calls are made in this design and in Tomb of the Boom, but not in Tubular
            // Bells.
            SetStrikeBack(-120f, 20f);
            SetChamber(-140f, 92f);
            // Properties left out of the initializer keep StandStyleDef's own defaults. This
            // design sets Windup and WindupPull, which the other two leave out, and uses Ghosts =
            // 6 against their 4.
            Style = new StandStyleDef
            {
                Size = 1.05f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f,
                BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f,
                FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 14f, LeanRush = 10f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 10f, RushSpread = 0.42f, RushReach = 1f, GhostLife = 0.36f,
                GhostAlpha = 0.6f, GestureTime = 0.75f, Reach = 0f, Windup = 0.15f, WindupPull = 0.2f, Ghosts = 6,
            };
            // Each clip's float array splits into equal runs whose first values rise from 0 to 1.
            // For timestop these are 0, 0.2, 0.42, 0.84 and 1. Every run holds 17 numbers plus 6
            // for each listed name: 17 + 6 × 4 = 41 for timestop, and 17 + 6 × 5 = 47 for throw.
            // In both clips the last run repeats the first except for its leading 1. All listed
            // names appear in Parts above.
            Clips = new[] {
new StandClipDef("timestop", false, 0f, 0, false, false, new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.2f, 2f, 1f, 0f, -44f, 100f, 1f, 0f, -30f, 112f, -12f, -12f, 0f, -0.06f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.42f, 5f, 1f, 0f, 24f, 52f, 1f, 0f, 156f, 128f, 12f, 16f, 0f, 0.18f, 0f, 1.06f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.84f, 3f, 1f, 0f, 20f, 48f, 1f, 0f, 160f, 132f, 10f, 14f, 0f, 0.16f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
new StandClipDef("throw", false, 0f, 0, true, false, new[] { "knives", "fist_f", "fist_b", "hand_f_open", "hand_b_open" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.36f, 2f, 1f, 0f, 150f, 112f, 1f, 0f, -40f, 25f, 12f, 6f, -0.14f, 0.03f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.5f, 1f, 1f, 1f, 6f, 2f, 1f, 0f, -150f, -125f, -17f, -4f, 0.24f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.53f, 0f, 1f, 1f, -2f, -6f, 1f, 0f, -148f, -122f, -17f, -4f, 0.24f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.72f, 2f, 1f, 1f, -38f, -45f, 1f, 0f, -128f, -100f, -12f, -3f, 0.18f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
