/*
 * Builds the Foo Fighters stand in its constructor. It has the longest part list of these designs:
 * four free-floating plankton entries come first, then the body, with extra hand, water, crest and
 * swirl entries. Idle and gesture poses, strike-back and chamber settings, a style block with
 * windup fields, and three clips follow. Because the plankton occupy indices 0 to 3, every body
 * reference is four higher than in Enigma's list. The clips name parts by key, so renames and
 * reorders must be matched in both places.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Holds no members besides the constructor that assigns all of its data.
    /// </summary>
    [StandDesign]
    internal sealed class FooFightersDesign : StandDesign
    {
        /// <summary>
        /// Assigns every inherited member in a fixed sequence: identity strings, Parts, poses,
        /// strike helpers, Style, then Clips.
        /// </summary>
        public FooFightersDesign()
        {
            // As in the other designs, Atlas repeats this key after the "stand_" prefix.
            Key = "foo_fighters";
            JojoPart = "Part 6: Stone Ocean";
            Titles = new[] { "Foo Fighters" };
            Atlas = "stand_foo_fighters";
            // The plankton all give -1 as their second argument. Their eighth argument alternates
            // between 2 and 23: below the legs' 4, and above swirl's 21. Their float arrays differ
            // only in the fourth value (0.2, 0.24, 0.28, 0.32) and in the fifth and tenth values,
            // which are equal within each entry (0, 0.3, 0.6, 0.8). The torso is index 6, so
            // arm_b_upper, head, arm_f_upper and swirl give 6. fist_b, hand_b_open and water share
            // parent 8 and the point (-0.25, 0.02). crest gives 12, the head, and swirl's float
            // array has ten values where other single-number arrays here have five.
            Parts = new[]
            {
                Part("plankton_0", -1, -0.62f, 0.95f, 0f, 0f, false, 2, true,
                    new float[] { 5, 0.12f, 0.08f, 0.2f, 0, 1, 0, 0.03f, 0.6f, 0,
                        8f, 1.6f, 0.3f, 0.8f, 25f },
                    34, 217, 24, 13, 0.61833f, 0.49231f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("plankton_1", -1, 0.5f, 1.3f, 0f, 0f, false, 23, true,
                    new float[] { 5, 0.12f, 0.08f, 0.24f, 0.3f, 1, 0, 0.03f, 0.6f, 0.3f,
                        8f, 1.6f, 0.3f, 0.8f, 25f },
                    66, 217, 22, 13, 0.37273f, 0.47692f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("plankton_2", -1, -0.48f, 0.15f, 0f, 0f, false, 2, true,
                    new float[] { 5, 0.12f, 0.08f, 0.28f, 0.6f, 1, 0, 0.03f, 0.6f, 0.6f,
                        8f, 1.6f, 0.3f, 0.8f, 25f },
                    4, 216, 22, 14, 0.62545f, 0.5f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("plankton_3", -1, 0.42f, -0.2f, 0f, 0f, false, 23, true,
                    new float[] { 5, 0.12f, 0.08f, 0.32f, 0.8f, 1, 0, 0.03f, 0.6f, 0.8f,
                        8f, 1.6f, 0.3f, 0.8f, 25f },
                    96, 218, 20, 12, 0.398f, 0.51667f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("leg_far", -1, 0.08f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0, 3, 0.3f, 0.45f, 0, 2, -4, 0, 10, 0, 8, 2.4f, 0.4f, 0.6f, 14 },
                    152, 378, 41, 130, 0.44976f, 0.86338f, 128f, 359, 431, 38, 77, 0.46632f, 0.77429f, 64f),
                Part("leg_near", -1, -0.08f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0, 3.4f, 0.3f, 0.2f, 0, 2, -6, 0, 12, 0, 8, 2.4f, 0.4f, 0.6f, 14 },
                    98, 377, 46, 131, 0.58609f, 0.85679f, 128f, 269, 430, 39, 78, 0.53795f, 0.77077f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1.2f, 0.33f, 0f, 0f },
                    4, 375, 86, 133, 0.50233f, 0.10376f, 128f, 201, 424, 60, 84, 0.50167f, 0.18929f, 64f),
                Part("arm_b_upper", 6, -0.25f, 0.72f, -0.25f, 0.36f, true, 11, true, NoMotion,
                    316, 430, 35, 78, 0.49143f, 0.78154f, 128f, 259, 311, 35, 56, 0.48857f, 0.69607f, 64f),
                Part("arm_b_lower", 7, -0.25f, 0.36f, -0.25f, 0.02f, true, 12, true, NoMotion,
                    4, 296, 29, 71, 0.48966f, 0.80113f, 128f, 345, 314, 32, 53, 0.4875f, 0.70642f, 64f),
                Part("fist_b", 8, -0.25f, 0.02f, -0.25f, -0.1f, true, 13, true, NoMotion,
                    466, 259, 33, 29, 0.46061f, 0.73655f, 128f, 424, 256, 34, 32, 0.47353f, 0.615f, 64f),
                Part("hand_b_open", 8, -0.25f, 0.02f, 0f, 0f, false, 13, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    70, 244, 39, 44, 0.41538f, 0.80364f, 128f, 249, 249, 37, 39, 0.44865f, 0.67128f, 64f),
                Part("water", 8, -0.25f, 0.02f, 0f, 0f, false, 14, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    163, 245, 33, 43, 0.46061f, 0.91535f, 128f, 382, 255, 34, 33, 0.47353f, 0.86909f, 64f),
                Part("head", 6, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    41, 300, 54, 67, 0.42148f, 0.16239f, 128f, 425, 316, 44, 51, 0.45182f, 0.28314f, 64f),
                Part("crest", 12, 0.05f, 1.2f, 0f, 0f, false, 14, true,
                    new float[] { 0, 3f, 0.4f, 0, 0, 2, -5, 2, 14, 0, 8, 2.6f,
                        0.32f, 0.8f, 25f },
                    103, 301, 82, 66, 0.7878f, 0.30909f, 128f, 4, 238, 58, 50, 0.70345f, 0.374f, 64f),
                Part("arm_f_upper", 6, 0.24f, 0.73f, 0.24f, 0.37f, true, 17, true, NoMotion,
                    405, 431, 35, 77, 0.48343f, 0.78234f, 128f, 302, 311, 35, 56, 0.48457f, 0.69857f, 64f),
                Part("arm_f_lower", 14, 0.24f, 0.37f, 0.24f, 0.03f, true, 18, true, NoMotion,
                    448, 437, 30, 71, 0.49733f, 0.79099f, 128f, 385, 314, 32, 53, 0.49875f, 0.69962f, 64f),
                Part("fist_f", 15, 0.24f, 0.03f, 0.24f, -0.09f, true, 19, true, NoMotion,
                    204, 249, 37, 39, 0.40324f, 0.78564f, 128f, 338, 251, 36, 37, 0.44333f, 0.6573f, 64f),
                Part("hand_f_open", 15, 0.24f, 0.03f, 0f, 0f, false, 19, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    117, 244, 38, 44, 0.41895f, 0.81f, 128f, 294, 249, 36, 39, 0.45722f, 0.67487f, 64f),
                Part("swirl", 6, 0.02f, 0.5f, 0f, 0f, false, 21, true,
                    new float[] { 9f, 0, 0, 0, 0, 3, 160, 0, 0, 0 },
                    193, 309, 58, 58, 0.49586f, 0.49655f, 128f, 0, 0, 0, 0, 0f, 0f, 0f)
            };
            // Both poses pass true for the two flags. The Idle angle pairs (-60, 4) and (-104,
            // -38) move to (-6, 2) and (-112, -60) for the gesture.
            Idle = MakePose(true, -60f, 4f, true, -104f, -38f, -1f, 0f);
            Gesture = MakePose(true, -6f, 2f, true, -112f, -60f, -4f, 2f);
            // The strike-back second value, -20, is the only negative one among the designs here;
            // Echoes Act 3 and Enigma both use 20.
            SetStrikeBack(-122f, -20f);
            SetChamber(-120f, 80f);
            // Windup and WindupPull are set only in this design. Alpha 0.86 and AlphaPose 0.94 are
            // lower than the 0.9 and 0.97 used by the other three designs.
            Style = new StandStyleDef
            {
                Size = 1f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f,
                Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f, Alpha = 0.86f, AlphaPose = 0.94f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 12f, LeanRush = 9f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 9f, RushSpread = 0.32f,
                RushReach = 1f, GhostLife = 0.28f, GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 0f, Windup = 0.12f,
                WindupPull = 0.14f, Ghosts = 5
            };
            // Three clips, each passing false as its fifth argument. finger_gun passes an empty
            // name array, new string[0], rather than null. seal names swirl plus both fist and
            // open-hand pairs. drink names exactly the three parts attached to index 8: fist_b,
            // hand_b_open and water. Every listed name matches a key in Parts, so a renamed part
            // must be renamed here too.
            Clips = new[]
            {
                new StandClipDef("finger_gun", false, 0f, 0, false, false, new string[0], new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                    -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0.3f, 2f, 1f,
                    1f, -2f, 0f, 1f, 0f, -40f, 60f, -10f, -2f, 0.1f,
                    0f, 0f, 1f, 1f, 0.5f, 2f, 1f, 1f, 8f, 10f,
                    1f, 0f, -45f, 64f, -6f, 0f, 0.04f, 0f, 0f, 1f,
                    1f, 0.8f, 3f, 1f, 1f, -2f, 0f, 1f, 0f, -42f,
                    62f, -9f, -2f, 0.08f, 0f, 0f, 1f, 1f, 1f, 3f,
                    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f,
                    0f, 0f, 0f, 1f, 1f
                }),
                new StandClipDef("seal", false, 0f, 0, false, false, new[] { "swirl",
                    "fist_f", "hand_f_open", "fist_b", "hand_b_open" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                    -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                    0.5f, 0.5f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f,
                    0f, -120f, 150f, 1f, 0f, -60f, 130f, 6f, -12f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f,
                    0f, 1f, 1f, 1f, 0.75f, 3f, 1f, 0f, -118f, 152f,
                    1f, 0f, -58f, 132f, 5f, -10f, 0f, 0f, 0f, 1f,
                    1f, 0f, 0f, 0f, 1.4f, 1.4f, 1f, 0f, 0f, 0f,
                    1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f,
                    0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f,
                    1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                    0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f,
                    0f, 1.8f, 1.8f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f,
                    1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("drink", false, 0f, 0, false, false, new[] { "fist_b",
                    "hand_b_open", "water" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                    -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0.35f, 2f, 1f, 0f, -70f,
                    10f, 1f, 0f, -40f, 150f, 8f, 10f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f,
                    0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.7f, 3f, 1f, 0f, -70f, 10f, 1f, 0f, -20f, 165f,
                    10f, 18f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                    1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f,
                    0f, 0f, 1f, 0.5f, 0.4f, 1f, 3f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                    0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                })
            };
        }
    }
}
