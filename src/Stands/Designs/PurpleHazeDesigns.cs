/*
 * Defines two Purple Haze stand designs purely as data: each parameterless constructor fills
 * inherited members (key, titles, atlas name, a Parts array, Idle and Gesture poses, strike and
 * chamber settings, a style block and animation clips) and does nothing else. The two classes
 * share most of their part geometry and clip tables. The second design has its own key and atlas,
 * has no drool part, uses new rectangles for several parts, and changes the torso motion numbers,
 * the poses, some style values and one value of the summon clip. Inside each Parts array, parts
 * refer to one another by array position, so the order of entries is itself data.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class PurpleHazeDesign : StandDesign
    {
        /// <summary>
        /// The constructor has no branches or inputs, so every instance carries identical values;
        /// it only assigns members and calls helpers (Part, MakePose, SetStrikeBack, SetChamber,
        /// NoMotion) that come from StandDesign.
        /// </summary>
        public PurpleHazeDesign()
        {
            // Key and Atlas are what tell this design apart from PurpleHazeDistortionDesign below,
            // which reuses most of this part layout; both classes must keep these strings
            // different from each other.
            Key = "purple_haze"; JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "Purple Haze" }; Atlas = "stand_purple_haze";

            // The integer after each part name is -1 for the three root parts and otherwise equals
            // the array index of the part it hangs from. Counting from 0: torso is 2, arm_b_upper
            // 3, arm_b_lower 4, head 8, arm_f_upper 11, arm_f_lower 12. Inserting or removing an
            // entry therefore shifts every later reference. Each entry ends with two rectangle
            // groups, one closing in 128f and one in 64f; drool's second group is all zeros, so it
            // has no entry in that second set.
            Parts = new StandPartDef[]
            {
                // ---- back leg -------------------------------------------
                Part("leg_far", -1, 0.11f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2f, 0.3f, 0.4f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    199, 368, 53, 140, 0.43925f, 0.83743f, 128f, 4, 274, 44, 83, 0.45773f, 0.76048f, 64f),
                // ---- front leg ----------------------------------------
                Part("leg_near", -1, -0.10f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 2.2f, 0.3f, 0.15f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    132, 367, 59, 141, 0.58305f, 0.83149f, 128f, 458, 425, 46, 83, 0.53696f, 0.75446f, 64f),
                // ---- torso --------------------------------------------
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1.6f, 0.42f, 0f, 0f },
                    4, 365, 120, 143, 0.51f, 0.13846f, 128f, 260, 419, 77, 89, 0.50779f, 0.21236f, 64f),
                // ---- back arm -----------------------------------------
                Part("arm_b_upper", 2, -0.32f, 0.73f, -0.32f, 0.34f, true, 11, true, NoMotion,
                    402, 419, 48, 89, 0.46333f, 0.75551f, 128f, 352, 295, 41, 62, 0.47854f, 0.68742f, 64f),
                Part("arm_b_lower", 3, -0.32f, 0.34f, -0.32f, -0.02f, true, 12, true, NoMotion,
                    104, 278, 40, 79, 0.481f, 0.7762f, 128f, 401, 300, 37, 57, 0.48973f, 0.69579f, 64f),
                Part("fist_b", 4, -0.32f, -0.02f, -0.32f, -0.185f, true, 13, true, NoMotion,
                    283, 231, 41, 35, 0.46927f, 0.77829f, 128f, 429, 231, 38, 35, 0.47684f, 0.64629f, 64f),
                Part("pad_b", 2, -0.32f, 0.73f, 0f, 0f, false, 14, true, NoMotion,
                    178, 231, 47, 35, 0.5583f, 0.34971f, 128f, 332, 231, 41, 35, 0.52732f, 0.432f, 64f),
                // ---- crest atop the torso -----------------------------
                Part("crest", 2, 0f, 1.33f, 0f, 0f, false, 13, true,
                    new float[] { 8f, 2.6f, 0.4f, 0.6f, 14f },
                    120, 177, 58, 27, 0.52069f, 0.40889f, 128f, 49, 173, 46, 31, 0.51304f, 0.46839f, 64f),
                // ---- head ----------------------------------------------
                Part("head", 2, 0.03f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    236, 286, 58, 71, 0.43172f, 0.15324f, 128f, 67, 213, 46, 53, 0.45696f, 0.27245f, 64f),
                // ---- hood ---------------------------------------------
                Part("hood", 8, 0f, 1.10f, 0f, 0f, false, 16, true, NoMotion,
                    152, 283, 76, 74, 0.52895f, 0.48108f, 128f, 4, 212, 55, 54, 0.52f, 0.48704f, 64f),
                // ---- drool --------------------------------------------
                Part("drool", 8, 0.2f, 0.94f, 0f, 0f, false, 17, true,
                    new float[] { 0f, 8f, 0.7f, 0f, 0f, 8f, 2f, 0.25f, 0.9f, 30f },
                    103, 176, 9, 28, 0.42222f, 0.86143f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // ---- front arm ----------------------------------------
                Part("arm_f_upper", 2, 0.30f, 0.74f, 0.30f, 0.35f, true, 18, true, NoMotion,
                    345, 419, 49, 89, 0.46122f, 0.75865f, 128f, 302, 295, 42, 62, 0.47143f, 0.68968f, 64f),
                Part("arm_f_lower", 11, 0.30f, 0.35f, 0.30f, -0.01f, true, 19, true, NoMotion,
                    56, 277, 40, 80, 0.49f, 0.77f, 128f, 446, 300, 37, 57, 0.49459f, 0.68947f, 64f),
                Part("fist_f", 12, 0.30f, -0.01f, 0.30f, -0.175f, true, 20, true, NoMotion,
                    381, 231, 40, 35, 0.465f, 0.75771f, 128f, 4, 169, 37, 35, 0.48108f, 0.636f, 64f),
                Part("pad_f", 2, 0.30f, 0.74f, 0f, 0f, false, 22, true, NoMotion,
                    121, 230, 49, 36, 0.42041f, 0.34778f, 128f, 233, 231, 42, 35, 0.44762f, 0.42171f, 64f),
            };

            // Both poses take the same eight-argument shape (bool, two numbers, bool, four
            // numbers); RattDesign passes false and zeros in the same positions, while both
            // designs in this file pass true.
            Idle = MakePose(true, -60f, 30f, true, -118f, 10f, -11f, 10f);
            Gesture = MakePose(true, -20f, 30f, true, -140f, -10f, -16f, 16f);
            // Called after Idle and Gesture are set. RattDesign, which has no arm parts, calls
            // neither helper, so they are only needed by layouts like this one.
            SetStrikeBack(-128f, 18f);
            SetChamber(-142f, 98f);

            // Object initializer: any StandStyleDef property not named here keeps its initial
            // value. This block sets WindupLean and RushTwist, which the distortion variant leaves
            // out. Ghosts is the only integer in it.
            Style = new StandStyleDef
            {
                Size = 1.06f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 18f, LeanRush = 14f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 11f, RushSpread = 0.46f, RushReach = 1f,
                GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.7f,
                Reach = 0f, Windup = 0.16f, WindupPull = 0.22f, WindupLean = 10f,
                RushTwist = 5f,
                Ghosts = 6,
            };

            // Each clip's float array is a flat table of fixed-width rows, and the first value of
            // each row rises from 0 to 1 (summon: 0, 0.45, 0.75, 1). With an empty name array a
            // row is 17 values wide, so summon holds 4 × 17 = 68 floats and rage 3 × 17 = 51. Each
            // listed name adds 6 values per row, as RattDesign's fire clip shows (17 + 6 = 23).
            // Rage's first and last rows are identical, and it is the only clip here whose second
            // argument is true.
            Clips = new[]
            {
                // -------- summon ---------------------------------------
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0], new float[]
                {
                    0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, -20f, -16f, -0.1f, -0.75f, 0f, 0.35f, 0f,
                    0.45f, 2f, 1f, 0f, 18f, 40f, 1f, 0f, 160f, 130f, 10f, 22f, 0f, 0.12f, 0f, 1.07f, 1f,
                    0.75f, 3f, 1f, 0f, 12f, 36f, 1f, 0f, 164f, 134f, 8f, 18f, 0f, 0.08f, 0f, 1f, 1f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -10f, 0f, 0f, 0f, 0f, 1f, 1f,
                }),
                // -------- rage -----------------------------------------
                new StandClipDef("rage", true, 0.12f, 0, false, false, new string[0], new float[]
                {
                    0f, 3f, 1f, 0f, -70f, -40f, 1f, 0f, -110f, -50f, -14f, 8f, 0f, 0f, 0f, 1f, 1f,
                    0.5f, 0f, 1f, 0f, -66f, -36f, 1f, 0f, -114f, -54f, -11f, 12f, 0.02f, 0.015f, 0f, 1f, 1f,
                    1f, 0f, 1f, 0f, -70f, -40f, 1f, 0f, -110f, -50f, -14f, 8f, 0f, 0f, 0f, 1f, 1f,
                }),
            };
        }
    }
    /// <summary>
    /// Second Purple Haze design. Compared with PurpleHazeDesign it has no drool part, a torso
    /// motion array of {7, 1, 0.33} against {7, 1.6, 0.42}, new rectangles for the crest, head,
    /// hood, fists and pads and for many 64f groups, different poses and strike values, and
    /// slightly changed style numbers.
    /// </summary>
    [StandDesign]
    internal sealed class PurpleHazeDistortionDesign : StandDesign
    {
        public PurpleHazeDistortionDesign()
        {
            // Key and Atlas must stay different from PurpleHazeDesign's, since both designs share
            // most of their other data.
            Key = "purple_haze_distortion"; JojoPart = "Part 5: Golden Wind (Purple Haze Feedback)";
            Titles = new[] { "Purple Haze Feedback" }; Atlas = "stand_purple_haze_distortion";

            // Because drool is left out, every part after hood sits one index earlier than in
            // PurpleHazeDesign. That is why arm_f_lower references 10 and fist_f references 11
            // here, instead of 11 and 12. Torso (2) and head (8) keep their positions, so every
            // other reference matches the first design.
            Parts = new StandPartDef[]
            {
                // ---- back leg -------------------------------------------
                Part("leg_far", -1, 0.11f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2f, 0.3f, 0.4f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    199, 368, 53, 140, 0.43925f, 0.83743f, 128f, 4, 274, 44, 83, 0.45773f, 0.76048f, 64f),
                // ---- front leg ----------------------------------------
                Part("leg_near", -1, -0.10f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 2.2f, 0.3f, 0.15f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    132, 367, 59, 141, 0.58305f, 0.83149f, 128f, 458, 425, 46, 83, 0.53696f, 0.75446f, 64f),
                // ---- torso --------------------------------------------
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1f, 0.33f, 0f, 0f },
                    4, 365, 120, 143, 0.51f, 0.13846f, 128f, 260, 419, 77, 89, 0.50779f, 0.21236f, 64f),
                // ---- back arm -----------------------------------------
                Part("arm_b_upper", 2, -0.32f, 0.73f, -0.32f, 0.34f, true, 11, true, NoMotion,
                    402, 419, 48, 89, 0.46333f, 0.75551f, 128f, 380, 295, 41, 62, 0.47854f, 0.68742f, 64f),
                Part("arm_b_lower", 3, -0.32f, 0.34f, -0.32f, -0.02f, true, 12, true, NoMotion,
                    104, 278, 40, 79, 0.481f, 0.7762f, 128f, 429, 300, 37, 57, 0.48973f, 0.69579f, 64f),
                Part("fist_b", 4, -0.32f, -0.02f, -0.32f, -0.185f, true, 13, true, NoMotion,
                    4, 166, 41, 35, 0.46927f, 0.77829f, 128f, 150, 166, 38, 35, 0.47684f, 0.64629f, 64f),
                Part("pad_b", 2, -0.32f, 0.73f, 0f, 0f, false, 14, true, NoMotion,
                    399, 231, 47, 35, 0.5583f, 0.34971f, 128f, 53, 166, 41, 35, 0.52732f, 0.432f, 64f),
                // ---- crest atop the torso -----------------------------
                Part("crest", 2, -0.05f, 1.3f, 0f, 0f, false, 13, true,
                    new float[] { 8f, 2.6f, 0.4f, 0.6f, 14f },
                    180, 229, 86, 37, 0.90465f, 0.46486f, 128f, 274, 230, 60, 36, 0.79f, 0.48889f, 64f),
                // ---- head ----------------------------------------------
                Part("head", 2, 0.03f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    152, 286, 58, 71, 0.43172f, 0.15324f, 128f, 49, 213, 46, 53, 0.45696f, 0.27245f, 64f),
                // ---- hood ---------------------------------------------
                Part("hood", 8, 0f, 1.10f, 0f, 0f, false, 16, true, NoMotion,
                    218, 291, 104, 66, 0.65577f, 0.46364f, 128f, 103, 216, 69, 50, 0.61739f, 0.476f, 64f),
                // ---- front arm ----------------------------------------
                Part("arm_f_upper", 2, 0.30f, 0.74f, 0.30f, 0.35f, true, 18, true, NoMotion,
                    345, 419, 49, 89, 0.46122f, 0.75865f, 128f, 330, 295, 42, 62, 0.47143f, 0.68968f, 64f),
                Part("arm_f_lower", 10, 0.30f, 0.35f, 0.30f, -0.01f, true, 19, true, NoMotion,
                    56, 277, 40, 80, 0.49f, 0.77f, 128f, 4, 209, 37, 57, 0.49459f, 0.68947f, 64f),
                Part("fist_f", 11, 0.30f, -0.01f, 0.30f, -0.175f, true, 20, true, NoMotion,
                    102, 166, 40, 35, 0.465f, 0.75771f, 128f, 196, 166, 37, 35, 0.48108f, 0.636f, 64f),
                Part("pad_f", 2, 0.30f, 0.74f, 0f, 0f, false, 22, true, NoMotion,
                    342, 230, 49, 36, 0.42041f, 0.34778f, 128f, 454, 231, 42, 35, 0.44762f, 0.42171f, 64f),
            };

            // Same argument shape as PurpleHazeDesign's poses. Gesture's final pair is (-4, 4)
            // against (-16, 16) there, and Idle's is (-3, 0) against (-11, 10).
            Idle = MakePose(true, -74f, 52f, true, -104f, 40f, -3f, 0f);
            Gesture = MakePose(true, 30f, 70f, true, -110f, 40f, -4f, 4f);
            // Both values differ from PurpleHazeDesign by 4 or fewer: (-124, 20) against (-128,
            // 18), and (-138, 94) against (-142, 98).
            SetStrikeBack(-124f, 20f);
            SetChamber(-138f, 94f);

            // Omits WindupLean and RushTwist, so those keep StandStyleDef's initial values.
            // LeanStrike, LeanRush, RushRate, RushSpread, GhostLife, GhostAlpha, GestureTime,
            // Windup and WindupPull each differ slightly from PurpleHazeDesign (for example
            // LeanStrike is 15 against 18).
            Style = new StandStyleDef
            {
                Size = 1.06f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 15f, LeanRush = 11f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 10f, RushSpread = 0.42f, RushReach = 1f,
                GhostLife = 0.32f, GhostAlpha = 0.56f, GestureTime = 0.75f,
                Reach = 0f, Windup = 0.15f, WindupPull = 0.2f,
                Ghosts = 6,
            };

            // These tables match PurpleHazeDesign's clips value for value except one: the eleventh
            // value of the last summon row is -3 here against -10 there. Rage is unchanged.
            Clips = new[]
            {
                // -------- summon ---------------------------------------
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0], new float[]
                {
                    0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, -20f, -16f, -0.1f, -0.75f, 0f, 0.35f, 0f,
                    0.45f, 2f, 1f, 0f, 18f, 40f, 1f, 0f, 160f, 130f, 10f, 22f, 0f, 0.12f, 0f, 1.07f, 1f,
                    0.75f, 3f, 1f, 0f, 12f, 36f, 1f, 0f, 164f, 134f, 8f, 18f, 0f, 0.08f, 0f, 1f, 1f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                }),
                // -------- rage -----------------------------------------
                new StandClipDef("rage", true, 0.12f, 0, false, false, new string[0], new float[]
                {
                    0f, 3f, 1f, 0f, -70f, -40f, 1f, 0f, -110f, -50f, -14f, 8f, 0f, 0f, 0f, 1f, 1f,
                    0.5f, 0f, 1f, 0f, -66f, -36f, 1f, 0f, -114f, -54f, -11f, 12f, 0.02f, 0.015f, 0f, 1f, 1f,
                    1f, 0f, 1f, 0f, -70f, -40f, 1f, 0f, -110f, -50f, -14f, 8f, 0f, 0f, 0f, 1f, 1f,
                }),
            };
        }
    }
}
