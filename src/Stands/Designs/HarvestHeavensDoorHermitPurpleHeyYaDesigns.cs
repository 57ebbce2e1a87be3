/*
 * Declares four stand designs, each a sealed StandDesign subclass marked with
 * StandDesignAttribute, whose constructor only assigns literal data to the StandDesign members.
 * Every constructor follows the same order: identity strings, a Parts array built with the Part
 * helper, Idle and Gesture from MakePose, optional SetStrikeBack and SetChamber calls, a
 * StandStyleDef, then Clips. Clips name parts by the same strings used in Parts. The second Part
 * argument lines up with positions in the Parts array. Renaming or reordering parts therefore has
 * to be mirrored in both places.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Harvest uses seven unit parts, each with -1 as its second argument, so none of them points
    /// at another entry. It is the only design of the four with no SetStrikeBack call.
    /// </summary>
    [StandDesignAttribute]
    internal sealed class HarvestDesign : StandDesign
    {
        public HarvestDesign()
        {
            // In all four designs Atlas is stand_ followed by Key, and Titles holds a single
            // string.
            Key       = "harvest";
            JojoPart  = "Part 4: Diamond is Unbreakable";
            Titles    = new[] { "Harvest" };
            Atlas     = "stand_harvest";
            // Each unit's 15 values begin with 5 and repeat one per-unit number at zero-based
            // positions 4, 9 and 13 (0, 0.37, 0.71 and so on). Position 8 rises by 0.17, from 1.3
            // on unit_0 to 2.32 on unit_6, and position 12 rises by 0.11, from 0.9 to 1.56. An
            // added unit_7 would continue that progression at 2.49 and 1.67.
            Parts     = new[]
            {
                Part("unit_0", -1, -0.42f, 0.82f, 0f, 0f, false, 6, true, new[] { 5f, 0.1f, 0.06f, 0.21f, 0f, 1f, 0f, 0.025f, 1.3f, 0f, 0f, 6f, 0.9f, 0f, 0f }, 176, 456, 73, 52, 0.48548f, 0.49538f, 128f, 4, 284, 54, 43, 0.48556f, 0.49721f, 64f),
                Part("unit_1", -1, 0.02f, 1.02f, 0f, 0f, false, 4, true, new[] { 5f, 0.08f, 0.05f, 0.27f, 0.37f, 1f, 0f, 0.025f, 1.47f, 0.37f, 0f, 6f, 1.01f, 0.37f, 0f }, 83, 390, 68, 49, 0.48176f, 0.49714f, 128f, 127, 285, 51, 42, 0.48784f, 0.50429f, 64f),
                Part("unit_2", -1, 0.4f, 0.74f, 0f, 0f, false, 8, true, new[] { 5f, 0.09f, 0.07f, 0.24f, 0.71f, 1f, 0f, 0.025f, 1.64f, 0.71f, 0f, 6f, 1.12f, 0.71f, 0f }, 4, 447, 75, 61, 0.48533f, 0.5659f, 128f, 159, 391, 55, 48, 0.48545f, 0.54708f, 64f),
                Part("unit_3", -1, -0.18f, 0.46f, 0f, 0f, false, 9, true, new[] { 5f, 0.07f, 0.06f, 0.19f, 0.15f, 1f, 0f, 0.025f, 1.81f, 0.15f, 0f, 6f, 1.23f, 0.15f, 0f }, 87, 451, 81, 57, 0.48346f, 0.50316f, 128f, 77, 335, 58, 46, 0.48414f, 0.50739f, 64f),
                Part("unit_4", -1, 0.22f, 0.32f, 0f, 0f, false, 5, true, new[] { 5f, 0.1f, 0.05f, 0.3f, 0.53f, 1f, 0f, 0.025f, 1.98f, 0.53f, 0f, 6f, 1.34f, 0.53f, 0f }, 4, 389, 71, 50, 0.48394f, 0.4952f, 128f, 66, 285, 53, 42, 0.48453f, 0.49714f, 64f),
                Part("unit_5", -1, -0.56f, 0.22f, 0f, 0f, false, 3, true, new[] { 5f, 0.06f, 0.08f, 0.23f, 0.88f, 1f, 0f, 0.025f, 2.15f, 0.88f, 0f, 6f, 1.45f, 0.88f, 0f }, 4, 335, 65, 46, 0.48492f, 0.49913f, 128f, 186, 287, 50, 40, 0.4852f, 0.4995f, 64f),
                Part("unit_6", -1, 0.5f, 1.18f, 0f, 0f, false, 2, true, new[] { 5f, 0.07f, 0.05f, 0.33f, 0.26f, 1f, 0f, 0.025f, 2.32f, 0.26f, 0f, 6f, 1.56f, 0.26f, 0f }, 143, 337, 60, 44, 0.48667f, 0.49636f, 128f, 4, 237, 47, 39, 0.49149f, 0.49795f, 64f),
            };
            // Idle and Gesture get the same all-false, all-zero arguments, so Gesture is identical
            // to Idle here, while the other designs pass true with nonzero value pairs.
            Idle      = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture   = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            // Only this style sets SaddleY and a nonzero Reach (0.35). It also leaves LeanStrike
            // and LeanRush at 0, where the other designs use values from 6 to 12.
            Style     = new StandStyleDef { Size = 1.0f, IdleOffsetX = -0.9f, IdleOffsetY = 0.55f, Bob = 0.05f, BobHz = 0.42f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 8f, FollowPose = 22f, ChestX = 0f, ChestY = 0.65f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.3f, GlowPose = 0.42f, HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 0f, LeanRush = 0f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0.35f, SaddleY = 1f, Ghosts = 4 };
            // Each clip's float array is a run of frames: 17 leading values, then 6 per entry of
            // the clip's name list, in list order. ride names all 7 units, so one frame is 17 + 7
            // × 6 = 59 values, and its three frames, led by 0, 0.5 and 1, make 177. sting's four
            // frames (0, 0.25, 0.85, 1) make 236. ride's first and last frames are equal, and it
            // is the only clip of the four designs with true as its second argument.
            Clips     = new[]
            {
                new StandClipDef("ride", true, 0.36f, 3, false, false, new[] { "unit_0", "unit_1", "unit_2", "unit_3", "unit_4", "unit_5", "unit_6" }, new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, -0.08f, -0.52f, 0f, 1f, 1f, 0f, -0.22f, -0.64f, 0f, 1f, 1f, 0f, -0.25f, -0.42f, 0f, 1f, 1f, 0f, 0.63f, -0.10f, 0f, 1f, 1f, 0f, -0.57f, -0.10f, 0f, 1f, 1f, 0f, 0.56f, 0.02f, 0f, 1f, 1f, 0f, -0.20f, -0.98f, 0f, 1f, 1f, 0f, 0.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0.03f, 0f, 1f, 1f, -0.08f, -0.55f, 0f, 1f, 1f, 0f, -0.22f, -0.60f, 0f, 1f, 1f, 0f, -0.25f, -0.45f, 0f, 1f, 1f, 0f, 0.63f, -0.06f, 0f, 1f, 1f, 0f, -0.57f, -0.13f, 0f, 1f, 1f, 0f, 0.56f, 0.06f, 0f, 1f, 1f, 0f, -0.20f, -1.01f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, -0.08f, -0.52f, 0f, 1f, 1f, 0f, -0.22f, -0.64f, 0f, 1f, 1f, 0f, -0.25f, -0.42f, 0f, 1f, 1f, 0f, 0.63f, -0.10f, 0f, 1f, 1f, 0f, -0.57f, -0.10f, 0f, 1f, 1f, 0f, 0.56f, 0.02f, 0f, 1f, 1f, 0f, -0.20f, -0.98f, 0f, 1f, 1f, 0f }),
                new StandClipDef("sting", false, 0f, 4, true, false, new[] { "unit_0", "unit_1", "unit_2", "unit_3", "unit_4", "unit_5", "unit_6" }, new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.6f, 0f, 0.8f, 0.6f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.25f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.6f, 0f, 1f, 1f, 0.07f, -0.12f, 0f, 1f, 1f, 0f, -0.02f, -0.07f, 0f, 1f, 1f, 0f, -0.05f, -0.02f, 0f, 1f, 1f, 0f, -0.12f, -0.11f, 0f, 1f, 1f, 0f, 0.1f, -0.02f, 0f, 1f, 1f, 0f, 0.51f, -0.07f, 0f, 1f, 1f, 0f, -0.4f, -0.63f, 0f, 1f, 1f, 0f, 0.85f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.6f, 0f, 1f, 1f, 0.07f, -0.12f, 0f, 1f, 1f, 0f, -0.02f, -0.07f, 0f, 1f, 1f, 0f, -0.05f, -0.02f, 0f, 1f, 1f, 0f, -0.12f, -0.11f, 0f, 1f, 1f, 0f, 0.1f, -0.02f, 0f, 1f, 1f, 0f, 0.51f, -0.07f, 0f, 1f, 1f, 0f, -0.4f, -0.63f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.6f, 0f, 1f, 0.4f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }

    }

    [StandDesignAttribute]
    internal sealed class HeavensDoorDesign : StandDesign
    {
        /// <summary>
        /// Heaven's Door chains its arms by index. Both upper arms name 2 (torso), each lower
        /// segment names its upper (3, 7), and each fist names its lower (4, 8). head names the
        /// torso, and hand_f_open and both pages name 8, arm_f_lower, the same entry fist_f hangs
        /// from.
        /// </summary>
        public HeavensDoorDesign()
        {
            Key       = "heavens_door";
            JojoPart  = "Part 4: Diamond is Unbreakable";
            Titles    = new[] { "Heaven's Door" };
            Atlas     = "stand_heavens_door";
            // After the name come an integer that is -1 or the index of an earlier entry, two
            // float pairs, a flag, an integer, a second flag and a float array. Then come two
            // groups of four integers and two floats, closed by 128f and 64f respectively. On
            // flagged arm segments the second pair equals the next segment's first pair:
            // arm_b_upper ends at (-0.21, 0.27) where arm_b_lower starts, and arm_b_lower ends at
            // (-0.21, 0.03) where fist_b starts.
            Parts     = new[]
            {
                // legs, and behind the torso
                Part("leg_far", -1, 0.08f, -0.25f, 0f, 0f, false, 4, true, new[] { 0f, 2.5f, 0.4f, 0.4f, 0f, 8f, 2.8f, 0.45f, 0.6f, 10f }, 51, 293, 39, 74, 0.3959f, 0.82162f, 128f, 130, 227, 37, 54, 0.43838f, 0.72037f, 64f),
                Part("leg_near", -1, -0.08f, -0.25f, 0f, 0f, false, 5, true, new[] { 0f, 3f, 0.4f, 0.1f, 0f, 8f, 2.8f, 0.45f, 0.6f, 10f }, 4, 289, 39, 78, 0.58872f, 0.81795f, 128f, 85, 225, 37, 56, 0.54f, 0.72143f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1.4f, 0.4f, 0f, 0f }, 4, 375, 74, 133, 0.5027f, 0.35188f, 128f, 180, 424, 54, 84, 0.50185f, 0.38571f, 64f),
                // the writing arm
                Part("arm_b_upper", 2, -0.21f, 0.53f, -0.21f, 0.27f, true, 11, true, StandDesign.NoMotion, 166, 305, 32, 62, 0.47875f, 0.75226f, 128f, 175, 233, 33, 48, 0.4897f, 0.66292f, 64f),
                Part("arm_b_lower", 3, -0.21f, 0.27f, -0.21f, 0.03f, true, 12, true, StandDesign.NoMotion, 4, 223, 33, 58, 0.49455f, 0.76483f, 128f, 4, 169, 34, 46, 0.49f, 0.66696f, 64f),
                Part("fist_b", 4, -0.21f, 0.03f, -0.21f, -0.09f, true, 13, true, StandDesign.NoMotion, 168, 132, 29, 29, 0.45931f, 0.71172f, 128f, 88, 129, 32, 32, 0.47375f, 0.60375f, 64f),
                Part("head", 2, 0.02f, 0.62f, 0f, 0f, false, 15, true, new[] { 7f, 2f, 0.4f, 0.2f, 0f }, 86, 405, 86, 103, 0.49721f, 0.0501f, 128f, 98, 298, 60, 69, 0.498f, 0.16783f, 64f),
                // the page arm
                Part("arm_f_upper", 2, 0.2f, 0.54f, 0.2f, 0.28f, true, 17, true, StandDesign.NoMotion, 206, 305, 32, 62, 0.49375f, 0.75677f, 128f, 216, 233, 33, 48, 0.49697f, 0.66583f, 64f),
                Part("arm_f_lower", 7, 0.2f, 0.28f, 0.2f, 0.04f, true, 18, true, StandDesign.NoMotion, 45, 223, 32, 58, 0.49375f, 0.75241f, 128f, 46, 169, 33, 46, 0.49697f, 0.65913f, 64f),
                Part("fist_f", 8, 0.2f, 0.04f, 0.2f, -0.08f, true, 19, true, StandDesign.NoMotion, 205, 132, 29, 29, 0.47586f, 0.72138f, 128f, 128, 129, 32, 32, 0.48125f, 0.60813f, 64f),
                // what the arm does
                Part("hand_f_open", 8, 0.2f, 0.04f, 0f, 0f, false, 20, true, new[] { 9f, 0f, 0f, 0f, 0f }, 176, 177, 33, 38, 0.41818f, 0.78737f, 128f, 4, 125, 34, 36, 0.45294f, 0.65167f, 64f),
                Part("page_a", 8, 0.3f, -0.06f, 0f, 0f, false, 21, false, new[] { 9f, 0f, 0f, 0f, 0f, 0f, 14f, 0.8f, 0f, 0f }, 87, 174, 37, 41, 0.5027f, 0.51512f, 128f, 132, 177, 36, 38, 0.49444f, 0.51474f, 64f),
                Part("page_b", 8, 0.15f, -0.14f, 0f, 0f, false, 21, false, new[] { 9f, 0f, 0f, 0f, 0f, 0f, 16f, 0.7f, 0.5f, 0f }, 217, 177, 33, 38, 0.52727f, 0.49684f, 128f, 46, 125, 34, 36, 0.50588f, 0.49833f, 64f),
            };
            Idle      = MakePose(true, -62f, 40f, true, -104f, 20f, 3f, 4f);
            Gesture   = MakePose(true, 10f, 30f, true, -120f, -60f, -6f, 6f);
            SetStrikeBack(-130f, -60f);
            Style     = new StandStyleDef { Size = 0.86f, IdleOffsetX = -0.8f, IdleOffsetY = 0.8f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 12f, LeanRush = 9f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 7f, RushSpread = 0.3f, RushReach = 1f, GhostLife = 0.26f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Ghosts = 4 };
            // write names four parts, so a frame is 17 + 4 × 6 = 41 values, and its five frames
            // (0, 0.3, 0.55, 0.85, 1) total 205. page_a and page_b are the only parts of the four
            // designs built with false as the ninth Part argument. They leave the 0, 0, 0, 1, 1, 0
            // block only in the 0.55 and 0.85 frames, with page_a going to 0.1, 0.08, -30 and then
            // 0.26, 0.3, -60.
            Clips     = new[]
            {
                new StandClipDef("write", false, 0f, 0, true, false, new[] { "fist_f", "hand_f_open", "page_a", "page_b" }, new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f, 1f, -4f, 6f, 1f, 0f, -118f, -60f, -8f, -2f, 0.14f, 0.02f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.55f, 3f, 1f, 1f, -2f, 8f, 1f, 0f, -118f, -60f, -9f, -2f, 0.16f, 0.02f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.1f, 0.08f, -30f, 1f, 1f, 1f, 0.04f, 0.14f, 25f, 1f, 1f, 1f, 0.85f, 3f, 1f, 1f, -6f, 4f, 1f, 0f, -118f, -60f, -7f, 0f, 0.14f, 0.02f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.26f, 0.3f, -60f, 1f, 1f, 0.6f, 0.12f, 0.38f, 50f, 1f, 1f, 0.6f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }

    }

    /// <summary>
    /// Hermit Purple hangs tendril_up, tendril_top and both upper arms from index 2 (torso).
    /// arm_b_lower names 5, fist_b names 6, arm_f_lower names 8 and fist_f names 9. whip also names
    /// 9 and starts at fist_f's first pair (0.16, -0.3).
    /// </summary>
    [StandDesignAttribute]
    internal sealed class HermitPurpleDesign : StandDesign
    {
        public HermitPurpleDesign()
        {
            Key       = "hermit_purple";
            JojoPart  = "Part 3: Stardust Crusaders";
            Titles    = new[] { "Hermit Purple" };
            Atlas     = "stand_hermit_purple";
            // Motion arrays group by leading value. 0 comes with 10 or 15 entries (runners,
            // tendrils, legs, tail, antennae), 5 with 15 (Harvest units), 7 with 5 (torsos,
            // heads), and 9 with 5 or 10 (hand, pages, whip, burst). Flagged arm segments take
            // StandDesign.NoMotion instead.
            Parts     = new[]
            {
                Part("runners", -1, 0f, 0.36f, 0f, 0f, false, 3, true, new[] { 0f, 4f, 0.28f, 0.2f, 0f, 2f, -6f, 0f, 12f, 0f, 8f, 2f, 0.3f, 0.85f, 22f }, 4, 357, 66, 151, 0.47273f, 0.93298f, 128f, 4, 261, 50, 88, 0.482f, 0.84591f, 64f),
                Part("tendril_back", -1, -0.18f, 0.46f, 0f, 0f, false, 5, true, new[] { 0f, 9f, 0.33f, 0.1f, 0f, 2f, -8f, 2f, 18f, 0f, 8f, 2.2f, 0.3f, 0.85f, 28f }, 4, 115, 80, 60, 0.8895f, 0.66133f, 128f, 144, 60, 57, 47, 0.77333f, 0.60298f, 64f),
                Part("torso", -1, 0f, 0.48f, 0f, 0f, false, 10, true, new[] { 7f, 3f, 0.3f, 0f, 0f }, 132, 415, 85, 93, 0.49647f, 0.51871f, 128f, 49, 189, 60, 64, 0.49333f, 0.5175f, 64f),
                Part("tendril_up", 2, -0.06f, 0.6f, 0f, 0f, false, 8, true, new[] { 0f, 8f, 0.37f, 0.45f, 0f, 2f, -6f, 3f, 16f, 0f, 8f, 2.4f, 0.32f, 0.8f, 26f }, 117, 191, 55, 62, 0.82764f, 0.10645f, 128f, 91, 59, 45, 48, 0.69467f, 0.24583f, 64f),
                Part("tendril_top", 2, 0.08f, 0.62f, 0f, 0f, false, 12, true, new[] { 0f, 10f, 0.42f, 0.7f, 0f, 2f, -5f, 3f, 14f, 0f, 8f, 2.4f, 0.32f, 0.8f, 26f }, 92, 116, 40, 59, 0.411f, 0.15525f, 128f, 209, 60, 37, 47, 0.45189f, 0.28894f, 64f),
                Part("arm_b_upper", 2, -0.16f, 0.5f, -0.16f, 0.08f, true, 6, true, StandDesign.NoMotion, 155, 275, 37, 74, 0.45189f, 0.86216f, 128f, 184, 121, 36, 54, 0.46833f, 0.74815f, 64f),
                Part("arm_b_lower", 5, -0.16f, 0.08f, -0.16f, -0.32f, true, 7, true, StandDesign.NoMotion, 200, 278, 35, 71, 0.53486f, 0.85972f, 128f, 4, 54, 35, 53, 0.51029f, 0.74566f, 64f),
                Part("fist_b", 6, -0.16f, -0.32f, -0.16f, -0.48f, true, 8, true, StandDesign.NoMotion, 51, 7, 35, 39, 0.70629f, 0.76513f, 128f, 139, 9, 35, 37, 0.596f, 0.64649f, 64f),
                Part("arm_f_upper", 2, 0.16f, 0.52f, 0.16f, 0.1f, true, 17, true, StandDesign.NoMotion, 110, 274, 37, 75, 0.55892f, 0.85813f, 128f, 140, 120, 36, 55, 0.52333f, 0.74873f, 64f),
                Part("arm_f_lower", 8, 0.16f, 0.1f, 0.16f, -0.3f, true, 18, true, StandDesign.NoMotion, 4, 183, 37, 70, 0.47784f, 0.86571f, 128f, 47, 55, 36, 52, 0.48167f, 0.74615f, 64f),
                Part("fist_f", 9, 0.16f, -0.3f, 0.16f, -0.46f, true, 19, true, StandDesign.NoMotion, 4, 7, 39, 39, 0.22256f, 0.77949f, 128f, 94, 9, 37, 37, 0.34703f, 0.65405f, 64f),
                Part("whip", 9, 0.16f, -0.3f, 0f, 0f, false, 18, true, new[] { 9f, 0f, 0f, 0f, 0f }, 78, 390, 46, 118, 0.34087f, 0.90169f, 128f, 62, 273, 40, 76, 0.4085f, 0.81184f, 64f),
            };
            Idle      = MakePose(true, -48f, 18f, true, -128f, -62f, 0f, 0f);
            Gesture   = MakePose(true, 20f, 70f, true, 150f, 110f, 4f, 0f);
            // The pair -150, -100 is repeated as literals in the vine clip's 0.18 and 0.8 frames,
            // so changing it here leaves those frames unchanged.
            SetStrikeBack(-150f, -100f);
            Style     = new StandStyleDef { Size = 1f, IdleOffsetX = -0.85f, IdleOffsetY = 0.55f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.48f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 10f, LeanRush = 6f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 7.5f, RushSpread = 0.42f, RushReach = 1f, GhostLife = 0.28f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Ghosts = 4 };
            // vine names two parts, so each frame is 17 + 2 × 6 = 29 values over four frames (0,
            // 0.18, 0.8, 1), 116 in all. Positions 2 to 9 of its last frame copy Idle's -48, 18,
            // -128, -62. summon has an empty name list, so its four frames are 17 values each, 68
            // in all. Its 0.45 frame copies Gesture's 20, 70, 150, 110 into the same positions.
            Clips     = new[]
            {
                new StandClipDef("vine", false, 0f, 2, true, false, new[] { "fist_f", "whip" }, new[] { 0f, 3f, 1f, 1f, -40f, 20f, 1f, 0f, -128f, -62f, -3f, 0f, 0f, 0f, 0f, 0.8f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.18f, 2f, 1f, 1f, 0f, 0f, 1f, 0f, -150f, -100f, -3f, 0f, 0.1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 2.6f, 1f, 0.8f, 3f, 1f, 1f, 2f, 2f, 1f, 0f, -150f, -100f, -3f, 0f, 0.1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 2.8f, 1f, 1f, 3f, 1f, 0f, -48f, 18f, 1f, 0f, -128f, -62f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 0.6f, 0.2f }),
                new StandClipDef("summon", false, 0f, 0, false, false, new string[] { }, new[] { 0f, 3f, 1f, 0f, -90f, -90f, 1f, 0f, -90f, -90f, -3f, 0f, 0.7f, -0.4f, 0f, 0.2f, 0f, 0.45f, 2f, 1f, 0f, 20f, 70f, 1f, 0f, 150f, 110f, -3f, 0f, 0f, 0.08f, 0f, 1.08f, 1f, 0.75f, 3f, 1f, 0f, 10f, 50f, 1f, 0f, 160f, 120f, -3f, 0f, 0f, 0.04f, 0f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f }),
            };
        }

    }

    [StandDesignAttribute]
    internal sealed class HeyYaDesign : StandDesign
    {
        /// <summary>
        /// Hey Ya hangs both upper arms and the head from index 1 (torso) and the antennae from 5
        /// (head), and leaves tail and burst at -1. burst is the only part whose second six-value
        /// group is all zeros.
        /// </summary>
        public HeyYaDesign()
        {
            Key       = "hey_ya";
            JojoPart  = "Part 7: Steel Ball Run";
            Titles    = new[] { "Hey Ya!" };
            Atlas     = "stand_hey_ya";
            Parts     = new[]
            {
                Part("tail", -1, 0f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 7f, 0.45f, 0f, 0f, 2f, -8f, 0f, 16f, 0f, 8f, 2.2f, 0.35f, 0.7f, 20f }, 71, 355, 37, 58, 0.51892f, 0.84897f, 128f, 4, 303, 36, 43, 0.50278f, 0.70047f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 2.2f, 0.5f, 0f, 0f }, 4, 421, 60, 87, 0.50333f, 0.14713f, 128f, 164, 447, 47, 61, 0.50213f, 0.25246f, 64f),
                Part("arm_b_upper", 1, -0.15f, 0.44f, -0.15f, 0.29f, true, 11, true, StandDesign.NoMotion, 121, 306, 22, 40, 0.5f, 0.728f, 128f, 4, 258, 28, 37, 0.5f, 0.62324f, 64f),
                Part("arm_b_lower", 2, -0.15f, 0.29f, -0.15f, 0.15f, true, 12, true, StandDesign.NoMotion, 221, 308, 20, 38, 0.5f, 0.73474f, 128f, 104, 259, 27, 36, 0.5f, 0.62389f, 64f),
                Part("fist_b", 3, -0.15f, 0.15f, -0.15f, 0.07f, true, 13, true, StandDesign.NoMotion, 4, 227, 26, 23, 0.5f, 0.69565f, 128f, 174, 266, 30, 29, 0.5f, 0.58621f, 64f),
                Part("head", 1, 0.02f, 0.54f, 0f, 0f, false, 15, true, new[] { 7f, 2.5f, 0.45f, 0.3f, 0f }, 72, 424, 84, 84, 0.47333f, 0.04667f, 128f, 4, 354, 59, 59, 0.48102f, 0.17729f, 64f),
                Part("ant_far", 5, -0.1f, 1.08f, 0f, 0f, false, 13, true, new[] { 0f, 6f, 0.5f, 0.3f, 0f, 8f, 3f, 0.3f, 0.8f, 24f }, 48, 303, 30, 43, 0.74667f, 0.16372f, 128f, 181, 307, 32, 39, 0.61562f, 0.32103f, 64f),
                Part("ant_near", 5, 0.08f, 1.11f, 0f, 0f, false, 16, true, new[] { 0f, 6f, 0.5f, 0f, 0f, 8f, 3f, 0.3f, 0.8f, 24f }, 219, 367, 20, 46, 0.622f, 0.1713f, 128f, 86, 306, 27, 40, 0.54519f, 0.311f, 64f),
                Part("arm_f_upper", 1, 0.14f, 0.45f, 0.14f, 0.3f, true, 17, true, StandDesign.NoMotion, 151, 306, 22, 40, 0.50545f, 0.735f, 128f, 40, 258, 28, 37, 0.50214f, 0.62703f, 64f),
                Part("arm_f_lower", 8, 0.14f, 0.3f, 0.14f, 0.16f, true, 18, true, StandDesign.NoMotion, 76, 258, 20, 37, 0.506f, 0.73514f, 128f, 139, 259, 27, 36, 0.50222f, 0.62778f, 64f),
                Part("fist_f", 9, 0.14f, 0.16f, 0.14f, 0.08f, true, 19, true, StandDesign.NoMotion, 38, 228, 25, 22, 0.4848f, 0.69455f, 128f, 212, 267, 30, 28, 0.48533f, 0.57643f, 64f),
                Part("burst", -1, 0.04f, 1.25f, 0f, 0f, false, 20, true, new[] { 9f, 0f, 0f, 0f, 0f, 3f, 90f, 0f, 0f, 0f }, 116, 359, 95, 54, 0.49811f, 0.44074f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
            };
            Idle      = MakePose(true, -30f, 60f, true, -120f, 30f, 0f, -2f);
            // Gesture's 64, 30, 118, 150 and 8 reappear as literals in the cheer clip's 0.3 frame,
            // whose next value is 16 against Gesture's final 14.
            Gesture   = MakePose(true, 64f, 30f, true, 118f, 150f, 8f, 14f);
            SetStrikeBack(-130f, 10f);
            // Only this design calls SetChamber, and its first value, -130, matches
            // SetStrikeBack's first value.
            SetChamber(-130f, 60f);
            // This style has the smallest Size of the four (0.62), the only Ghosts count of 3
            // rather than 4, and a GestureTime of 0.5 where the others use 0.6.
            Style     = new StandStyleDef { Size = 0.62f, IdleOffsetX = -0.64f, IdleOffsetY = 1.02f, Bob = 0.06f, BobHz = 0.7f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.35f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.4f, HeadMax = 18f, LeanStrike = 10f, LeanRush = 8f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 9f, RushSpread = 0.2f, RushReach = 1f, GhostLife = 0.22f, GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 0f, Ghosts = 3 };
            // cheer names only burst, so a frame is 17 + 6 = 23 values over five frames (0, 0.3,
            // 0.55, 0.75, 1), 115 in all. Across those frames, burst's fourth and fifth values run
            // 0.4, 1, 1.2, 1.35, 1, and its sixth runs 0, 1, 1, 0.6, 0.
            Clips     = new[]
            {
                new StandClipDef("cheer", false, 0f, 0, false, false, new[] { "burst" }, new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0.4f, 0.4f, 0f, 0.3f, 2f, 1f, 0f, 64f, 30f, 1f, 0f, 118f, 150f, 8f, 16f, 0f, 0.18f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.55f, 3f, 1f, 0f, 80f, 50f, 1f, 0f, 102f, 130f, 4f, 10f, 0f, 0.06f, 0f, 1f, 1f, 0f, 0f, 0f, 1.2f, 1.2f, 1f, 0.75f, 3f, 1f, 0f, 60f, 26f, 1f, 0f, 122f, 154f, 8f, 16f, 0f, 0.14f, 0f, 1f, 1f, 0f, 0f, 0f, 1.35f, 1.35f, 0.6f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
