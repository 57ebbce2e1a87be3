/*
 * Two stand designs, each a sealed class tagged with StandDesign, set all of their inherited
 * StandDesign state inside their constructors. That state is identity strings, an atlas name, an
 * ordered Parts table, Idle and Gesture poses, two-number settings, a Style block and named clips.
 * Parts point to one another by array position, but clips name parts by their string key, so the
 * Parts order and the clip part lists have to agree. Each clip's float array packs keyframes whose
 * length depends on how many parts the clip lists, so adding or removing a listed part means
 * rewriting every keyframe.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Armature for Magician's Red. Its attack clip pushes both hands out and
    /// casts flames. A black-flame variant uses the same armature.
    /// </summary>
    [StandDesign]
    internal sealed class MagiciansRedDesign : StandDesign
    {
        /// <summary>
        /// All values are assigned once here. Part, MakePose, SetStrikeBack and SetChamber are not
        /// declared in this class, so they come from StandDesign.
        /// </summary>
        public MagiciansRedDesign()
        {
            Key = "magicians_red";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Magician's Red" };
            Atlas = "stand_magicians_red";
            // The variant gives only an atlas name and a title list. It declares no parts, clips
            // or style of its own, so the rectangle numbers in the table below are the only ones
            // this design carries for either atlas.
            Variants = new[]
            {
                new StandVariantDef("stand_magicians_red_black", new[] { "Black Flame Ankh" }),
            };
            // The second argument is -1 for a root and otherwise equals the position of an earlier
            // entry: loin's 2 is torso, flame_b's 6 is fist_b, crest_tip's 11 is crest, and
            // fire_ankh's 14 is arm_f_lower. Inserting, removing or reordering entries silently
            // shifts those references. Where the boolean is true, the second coordinate pair
            // equals the next link's first pair. For example, arm_b_upper ends at (-0.31, 0.34)
            // where arm_b_lower starts, and fist_b ends at y -0.185 where flame_b sits.
            Parts = new[]
            {
                Part("leg_far",    -1, 0.11f, -0.02f,  0f, 0f, false,  4, true,
                    new float[] { 0f, 2.2f, 0.31f, 0.45f,  0f, 2f, -3f, 0f, 7f, 0f,
                                  8f, 2.6f, 0.45f, 0.6f, 12f }, 191, 369, 51, 139,  0.43686f, 0.84345f, 128f,
                    56, 277, 43, 82,  0.45674f, 0.76366f, 64f),
                Part("leg_near",   -1, -0.1f, -0.02f,  0f, 0f, false,  5, true,
                    new float[] { 0f, 2.6f, 0.31f, 0.2f,  0f, 2f, -5f, 0f, 10f, 0f,
                                  8f, 2.6f, 0.45f, 0.6f, 12f }, 127, 367, 56, 141,  0.57857f, 0.83149f, 128f,
                    4, 276, 44, 83,  0.53864f, 0.75446f, 64f),
                Part("torso",      -1, 0f, 0f,  0f, 0f, false, 10, true,
                    new float[] { 7f, 1.2f, 0.35f, 0f, 0f }, 4,   367, 115, 141,  0.51478f, 0.14043f, 128f,
                    321, 420, 75, 88,  0.508f, 0.21477f, 64f),
                Part("loin",        2, 0f, 0f,  0f, 0f, false,  9, true,
                    new float[] { 2f, -5f, 2f, 14f, 0f, 8f, 2.4f, 0.35f, 0.8f, 25f }, 100, 208, 61, 60,  0.49508f, 0.88f, 128f,
                    198, 152, 48, 47,  0.49167f, 0.74255f, 64f),
                Part("arm_b_upper", 2, -0.31f, 0.73f,  -0.31f, 0.34f,  true, 11, true,
                    NoMotion, 404, 420, 46, 88,  0.46783f, 0.76409f, 128f,
                    4,   207, 40, 61,  0.4815f, 0.69049f, 64f),
                Part("arm_b_lower", 4, -0.31f, 0.34f,  -0.31f, -0.02f, true, 12, true,
                    NoMotion, 107, 280, 41, 79,  0.50049f, 0.7762f, 128f,
                    169, 211, 38, 57,  0.49368f, 0.69579f, 64f),
                Part("fist_b",      5, -0.31f, -0.02f,  -0.31f, -0.185f,true, 13, true,
                    NoMotion, 247, 106, 40, 35,  0.463f, 0.77829f, 128f,
                    343, 106, 37, 35,  0.48f, 0.64629f, 64f),
                Part("hand_b_open", 5, -0.31f, -0.02f,   0f, 0f,   false, 13, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f }, 94,  151, 44, 48,  0.42091f, 0.8175f, 128f,
                    48,  100, 39, 41,  0.45538f, 0.68585f, 64f),
                Part("flame_b",     6, -0.31f, -0.185f,  0f, 0f,   false, 13, true,
                    new float[] { 0f, 6f, 0.7f, 0.3f, 0f, 6f, 0.12f, 0.8f, 0f, 0f }, 49,  150, 37, 49,  0.50054f, 0.83918f, 128f,
                    436, 157, 36, 42,  0.49333f, 0.70381f, 64f),
                Part("pad_b",       2, -0.31f, 0.73f,   0f, 0f,   false, 14, true,
                    NoMotion, 318, 156, 54, 43,  0.52815f, 0.40093f, 128f,
                    195, 102, 44, 39,  0.51727f, 0.45179f, 64f),
                Part("head",        2,  0.02f, 0.86f,   0f, 0f,   false, 15, true,
                    NoMotion, 315, 287, 90, 72,  0.30844f, 0.15111f, 128f,
                    337, 215, 62, 53,  0.36097f, 0.26302f, 64f),
                Part("crest",      10, -0.02f, 1.2f,    0f, 0f,   false,  3, true,
                    new float[] { 0f, 4f, 0.42f, 0.1f, 0f, 2f, -6f, 3f, 18f, 0f,
                                  6f, 0.1f, 0.6f, 0f, 0.0f, 8f, 2.3f, 0.35f, 0.8f, 26f }, 204, 281, 103, 78,  0.83146f, 0.41538f, 128f,
                    260, 212, 69, 56,  0.74377f, 0.44107f, 64f),
                Part("crest_tip",  11, -0.48f, 1.32f,   0f, 0f,   false,  2, true,
                    new float[] { 0f, 6f, 0.5f, 0.3f, 0f, 2f, -5f, 3f, 16f, 0f,
                                  8f, 1.8f, 0.3f, 0.9f, 32f }, 407, 218,  61,  50, 0.94689f, 0.5552f,  128f,
                    380, 157, 48, 42,  0.77875f, 0.53286f, 64f),
                Part("arm_f_upper", 2,  0.29f, 0.74f,   0.29f, 0.35f,  true, 17, true,
                    NoMotion, 458, 421, 46, 87,  0.46348f, 0.7646f,  128f,
                    52,  207, 40, 61,  0.479f, 0.69279f, 64f),
                Part("arm_f_lower", 13, 0.29f, 0.35f,   0.29f, -0.01f, true, 18, true,
                    NoMotion, 156, 280, 40, 79,  0.508f, 0.77975f, 128f,
                    215, 211, 37, 57,  0.50432f, 0.69825f, 64f),
                Part("fist_f",      14, 0.29f, -0.01f,   0.29f, -0.175f,true, 19, true,
                    NoMotion, 295, 106, 40, 35,  0.458f, 0.75771f, 128f,
                    388, 106, 37, 35,  0.4773f, 0.636f,   64f),
                Part("hand_f_open", 14, 0.29f, -0.01f,   0f, 0f,   false, 20, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f }, 146, 151, 44, 48,  0.41636f, 0.82333f, 128f,
                    95,  100, 39, 41,  0.45282f, 0.68927f, 64f),
                Part("flame_f",     15, 0.29f, -0.175f,  0f, 0f,   false, 21, true,
                    new float[] { 0f, 6f, 0.7f, 0f, 0f, 6f, 0.12f, 0.7f, 0f, 0f }, 4,   149, 37, 50,  0.49514f, 0.828f,    128f,
                    4,   99, 36, 42,  0.49056f, 0.69524f, 64f),
                Part("fire_ankh",   14, 0.29f, -0.01f,   0f, 0f,   false, 22, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f, 0f, 5f, 0.9f, 0f, 0f }, 250, 408, 63, 100,  0.48127f, 0.9652f,   128f,
                    413, 298, 49, 61,  0.48286f, 0.93049f, 64f),
                Part("pad_f",        2, 0.29f, 0.74f,   0f, 0f,   false, 21, true,
                    NoMotion, 254, 154, 56, 45,  0.41643f, 0.41156f, 128f,
                    142, 101, 45, 40,  0.448f, 0.4565f,   64f),
            };

            // Both poses take the same argument shape: a flag and two numbers, a second flag and
            // two numbers, then two more values. Gesture's pairs (-4, 4) and (-14, 18) sit much
            // nearer zero than Idle's (-60, 70) and (-104, 50).
            Idle = MakePose(true,  -60f,  70f, true,  -104f, 50f, -3f, 2f);
            Gesture = MakePose(true, -4f, 4f, true, -14f, 18f, -9f, -2f);
            // Mandom passes the nearby pairs (-122, 20) and (-136, 88) to these two calls, while
            // Manhattan Transfer makes neither call.
            SetStrikeBack(-125f, 25f);
            SetChamber(-130f, 92f);

            // Apart from the values below, this block matches Mandom's field for field. The
            // differences are LeanStrike 15 against 13, LeanRush 11 against 9, RushSpread 0.32
            // against 0.34, GestureTime 0.7 against 0.6 and WindupPull 0.18 against 0.17. Windup
            // is set only here.
            Style = new StandStyleDef
            {
                Size = 1.04f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 15f, LeanRush = 11f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 8f, RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.7f,
                Reach = 0f, Windup = 0.15f, WindupPull = 0.18f, Ghosts = 5,
            };

            // Each keyframe is 17 shared values plus six per listed part, in list order. With
            // seven parts, a keyframe is 59 values. In crossfire the leading values run 0, 0.22,
            // 0.45, 0.6, 1, and fire_ankh's fourth and fifth values grow 1, 1.6, 1.9 before the
            // final keyframe restores every value of the first. In summon the keyframes fall at 0,
            // 0.45, 0.75, 1, and crest's scale-like pair shrinks from 1.4 through 1.25 to 1. The
            // two clips differ in their fourth constructor flag.
            Clips = new[]
            {
                new StandClipDef("crossfire", false, 0f, 0, true, false,
                    new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open", "flame_f", "flame_b", "fire_ankh" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.22f, 2f, 1f, 1f, -40f, 60f, 1f, 1f, -30f, 70f, 6f, 4f, -0.08f, 0.02f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.45f, 1f, 1f, 1f, -2f, 2f, 1f, 1f, 6f, 4f, -14f, -4f, 0.16f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1.6f, 1.6f, 1f,
                        0.6f, 3f, 1f, 1f, -2f, 2f, 1f, 1f, 6f, 4f, -12f, -3f, 0.14f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, -0.25f, 0f, 1.9f, 1.9f, 0.5f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),
                new StandClipDef("summon", false, 0f, 0, false, false,
                    new[] { "crest", "fist_f", "fist_b", "hand_f_open", "hand_b_open", "flame_f", "flame_b" },
                    new float[]
                    {
                        0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, 10f, -12f, -0.1f, -0.7f, 0f, 0.35f, 0f,
                        0f, 0f, 0f, 1.4f, 1.4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.45f, 2f, 1f, 0f, 30f, 70f, 1f, 0f, 150f, 110f, 8f, 12f, 0f, 0.12f, 0f, 1.06f, 1f,
                        0f, 0f, 0f, 1.25f, 1.25f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f,
                        0.75f, 3f, 1f, 0f, 18f, 64f, 1f, 0f, 160f, 116f, 6f, 8f, 0f, 0.07f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),
            };
        }
    }

    /// <summary>
    /// Armature for Mandom: a figure with one reaching arm and a separate time
    /// dial that spins during the rewind clip.
    /// </summary>
    [StandDesign]
    internal sealed class MandomDesign : StandDesign
    {
        /// <summary>
        /// This constructor follows the same order of assignments as Magician's Red but declares no
        /// Variants.
        /// </summary>
        public MandomDesign()
        {
            Key = "mandom";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "Mandom" };
            Atlas = "stand_mandom";
            // Parents follow the same positional rule. arm_b_lower's 3 is arm_b_upper, and both
            // fist_f and hand_f_open hang from 9, arm_f_lower, sharing the value 19 after their
            // flag. The pads carry mirrored motion blocks, {3, -12, …} and {3, 12, …}. Every
            // motion array in these designs holds whole blocks of five values, and NoMotion stands
            // in where a part has none. dial is a root, and unlike every other Mandom part its
            // second group of seven numbers is all zero.
            Parts = new[]
            {
                Part("leg_far",    -1, 0.09f, -0.02f,  0f, 0f,   false,  4, true,
                    new float[] { 0f, 2f, 0.3f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    161, 369, 42, 139,  0.44571f, 0.87223f, 128f,
                    452, 425, 38, 83,  0.47f, 0.7906f, 64f),
                Part("leg_near",   -1, -0.09f, -0.02f,  0f, 0f,   false,  5, true,
                    new float[] { 0f, 2.2f, 0.3f, 0.15f, 0f, 2f, -4f, 0f, 8f, 0f,
                                  8f, 2.6f, 0.45f, 0.6f, 12f }, 4,   367, 47, 141,  0.58894f, 0.86695f, 128f,
                    404, 424, 40, 84,  0.5335f, 0.78714f, 64f),
                Part("torso",      -1, 0f, 0f,  0f, 0f, false, 10, true,
                    new float[] { 7f, 1f, 0.33f, 0f, 0f }, 59,  369, 94, 139,  0.50213f, 0.14245f, 128f,
                    332, 421, 64, 87,  0.50156f, 0.21724f, 64f),
                Part("arm_b_upper", 2, -0.265f, 0.72f,  -0.265f, 0.35f, true, 11, true,
                    NoMotion, 49,  280, 36, 79,  0.48f, 0.7843f, 128f,
                    285, 302, 35, 57,  0.48971f, 0.7014f, 64f),
                Part("arm_b_lower", 3, -0.265f, 0.35f,  -0.265f, 0f,   true, 12, true,
                    NoMotion, 93,  285, 31, 74,  0.4929f, 0.79189f, 128f,
                    328, 305, 33, 54,  0.48909f, 0.7f, 64f),
                Part("fist_b",      4, -0.265f, 0f,     -0.265f, -0.145f, true, 13, true,
                    NoMotion, 389, 239, 35, 32,  0.46514f, 0.74375f, 128f,
                    259, 238, 35, 33,  0.47543f, 0.61818f, 64f),
                Part("pad_b",       2,  -0.285f, 0.765f, 0f, 0f,  false, 14, true,
                    new float[] { 3f, -12f, 0f, 0f, 0f }, 107, 234, 46, 37, 0.49391f, 0.50595f, 128f,
                    211, 235, 40, 36,  0.4965f, 0.51f,    64f),
                Part("head",        2,  0.02f, 0.86f,    0f, 0f,  false, 15, true,
                    NoMotion, 171, 290, 62, 69, 0.48f, 0.15768f, 128f, 410, 307, 48, 52, 0.48708f, 0.27769f, 64f),
                Part("arm_f_upper", 2,  0.255f, 0.73f,  0.255f, 0.36f, true, 17, true,
                    NoMotion, 4, 279, 37, 80,  0.48216f, 0.778f,   128f, 241, 302, 36, 57,  0.48389f, 0.69509f, 64f),
                Part("arm_f_lower", 8,  0.255f, 0.36f,  0.255f, 0.01f, true, 18, true,
                    NoMotion, 132, 286, 31, 73,  0.47871f, 0.79288f, 128f, 369, 305, 33, 54,  0.48242f, 0.70259f, 64f),
                Part("fist_f",      9,  0.255f, 0.01f,  0.255f, -0.135f,true, 19, true,
                    NoMotion, 345, 239, 36, 32,  0.46778f, 0.7525f,  128f, 302, 238, 35, 33,  0.48343f, 0.62242f, 64f),
                Part("hand_f_open", 9,  0.255f, 0.01f,   0f,  0f,   false, 19, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f }, 466, 313,  41,  46, 0.41073f, 0.80609f, 128f, 61,  231, 38, 40,  0.44526f, 0.676f,   64f),
                Part("pad_f",       2,  0.275f, 0.775f,   0f,  0f,   false, 20, true,
                    new float[] { 3f,  12f, 0f, 0f, 0f }, 4,   231, 49,  40,  0.49796f, 0.5f,     128f, 161, 234, 42, 37,  0.49286f, 0.5f,     64f),
                Part("dial",       -1, 0.62f, 0.6f,    0f,  0f,   false, 22, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f }, 211, 388, 113, 120, 0.50053f, 0.47167f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
            };

            // The Gesture numbers (-20, 112), (-40, 128) and -6 reappear in the rewind clip's 0.25
            // keyframe after a 1, 0 pair each. The last value differs (-10 here, -12 in the clip),
            // so editing one does not update the other.
            Idle = MakePose(true, -70f, 70f, true,  -100f, 20f, -2f, 0f);
            Gesture = MakePose(true, -20f, 112f, true, -40f, 128f, -6f, -10f);
            SetStrikeBack(-122f, 20f);
            SetChamber(-136f, 88f);

            // Windup is not assigned, so it keeps whatever value StandStyleDef gives it by
            // default.
            Style = new StandStyleDef
            {
                Size = 1.04f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f,
                AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 13f, LeanRush = 9f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.34f, RushReach = 1f,
                GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f,
                WindupPull = 0.17f, Ghosts = 5,
            };

            // With one listed part, each keyframe is 23 values: the 17 shared values plus six for
            // dial. The leading values run 0, 0.25, 0.7, 1. The shared block returns to its
            // first-frame values at 1. dial does not: its third value climbs 0, 90, 720, 900 and
            // its fourth and fifth climb 0.3, 0.9, 1.1, 1.3.
            Clips = new[]
            {
                new StandClipDef("rewind", false, 0f, 0, true, false,
                    new[] { "dial" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0.3f, 0.3f, 0f,
                        0.25f, 2f, 1f, 0f, -20f, 112f, 1f, 0f, -40f, 128f, -6f, -12f, 0f, 0.04f, 0f, 1f, 1f, 0f, 0f, 90f, 0.9f, 0.9f, 1f,
                        0.7f, 3f, 1f, 0f, -24f, 108f, 1f, 0f, -36f, 132f, -4f, -10f, -0.35f, 0.06f, 0f, 1f, 0.75f, 0f, 0f, 720f, 1.1f, 1.1f, 1f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 900f, 1.3f, 1.3f, 0f
                    }),
            };
        }
    }
}
