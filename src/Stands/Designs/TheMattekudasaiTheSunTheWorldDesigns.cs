/*
 * Declares three stand designs whose constructors fill members inherited from StandDesign with
 * fixed data: identifying strings, a Parts table built with Part, two poses from MakePose, a
 * StandStyleDef and keyframe clips given as flat float arrays. No logic runs here beyond these
 * assignments and calls, so how each number is read is decided by StandDesign, StandStyleDef and
 * StandClipDef. The data refers to itself in two ways: Part's second argument is -1 or the index
 * of an earlier entry in the same Parts array, and each clip names parts by their Part name
 * string. Every clip row holds seventeen values plus six more for each part name the clip lists.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // =========================================================================
    // THE MATTEKUDASAI (Part 9 — The JOJOLands).
    // =========================================================================
    [StandDesign]
    internal sealed class TheMattekudasaiDesign : StandDesign
    {
        /// <summary>
        /// Sets every member from literals in one pass. Because Parts entries point to each other
        /// by array position, inserting or removing an entry shifts the indices that later entries
        /// and the arm chain depend on.
        /// </summary>
        public TheMattekudasaiDesign()
        {
            // Key and Atlas share one stem, with Atlas adding a stand_ prefix; the same pattern
            // holds in the other two designs in this file.
            Key = "the_mattekudasai";
            JojoPart = "Part 9: The JOJOLands";
            Titles = new[] { "THE MATTEKUDASAI" };
            Atlas = "stand_the_mattekudasai";
            // Each entry's second argument is -1 or the index of an earlier entry: skirt, both
            // upper arms and head give 3 (torso), arm_b_lower gives 5 (arm_b_upper), and fin_b,
            // fin_f give 8 (head). The inline float arrays hold 5, 10 or 15 values, read in groups
            // of five that each start with a whole number; NoMotion stands in for such an array.
            // Then come two groups of seven, each made of four whole numbers, two fractions and a
            // last value of 128 or 64. Wire has all zeros in its second group.
            Parts = new[]
            {
                Part("tail", -1, -0.30f, 0.26f, 0f, 0f, false, 2, true, new[] { 0f, 6f, 0.6f, 0f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 2.4f, 0.35f, 0.8f, 25f }, 280, 194, 57, 40, 0.89123f, 0.25200f, 128f, 106, 129, 46, 37, 0.73696f, 0.36595f, 64f),
                Part("leg_far", -1, 0.09f, 0.12f, 0f, 0f, false, 4, true, new[] { 0f, 3f, 0.5f, 0.4f, 0f, 8f, 2.8f, 0.45f, 0.6f, 14f }, 330, 423, 38, 85, 0.30842f, 0.86071f, 128f, 4, 174, 36, 60, 0.39889f, 0.75967f, 64f),
                Part("leg_near", -1, -0.08f, 0.12f, 0f, 0f, false, 5, true, new[] { 0f, 3f, 0.5f, 0f, 0f, 8f, 2.8f, 0.45f, 0.6f, 14f }, 291, 421, 31, 87, 0.48258f, 0.86391f, 128f, 452, 447, 33, 61, 0.48424f, 0.76361f, 64f),
                Part("torso", -1, 0f, 0.20f, 0f, 0f, false, 10, true, new[] { 7f, 1.5f, 0.5f, 0f, 0f }, 182, 417, 101, 91, 0.49703f, 0.09231f, 128f, 376, 445, 68, 63, 0.49412f, 0.20952f, 64f),
                Part("skirt", 3, 0f, 0.24f, 0f, 0f, false, 9, true, new[] { 2f, -4f, 2f, 10f, 0f, 8f, 2.6f, 0.4f, 0.7f, 14f }, 4, 128, 94, 38, 0.50213f, 0.75053f, 128f, 236, 130, 64, 36, 0.50156f, 0.63222f, 64f),
                Part("arm_b_upper", 3, -0.29f, 0.60f, -0.29f, 0.40f, true, 11, true, NoMotion, 225, 190, 20, 44, 0.50400f, 0.78636f, 128f, 413, 195, 27, 39, 0.50148f, 0.66154f, 64f),
                Part("arm_b_lower", 5, -0.29f, 0.40f, -0.29f, 0.18f, true, 12, true, NoMotion, 173, 189, 18, 45, 0.50444f, 0.80000f, 128f, 345, 194, 26, 40, 0.50154f, 0.67500f, 64f),
                Part("fist_b", 6, -0.29f, 0.18f, -0.29f, -0.02f, true, 13, true, NoMotion, 160, 129, 30, 37, 0.50267f, 0.80649f, 128f, 308, 130, 32, 36, 0.50125f, 0.66444f, 64f),
                Part("head", 3, 0.06f, 0.80f, 0f, 0f, false, 15, true, NoMotion, 48, 176, 61, 58, 0.48984f, 0.07241f, 128f, 117, 188, 48, 46, 0.48833f, 0.23043f, 64f),
                Part("fin_b", 8, -0.10f, 1.10f, 0f, 0f, false, 14, true, new[] { 8f, 3f, 0.4f, 0.5f, 12f }, 4, 91, 34, 29, 0.71765f, 0.22759f, 128f, 456, 134, 34, 32, 0.60882f, 0.38438f, 64f),
                Part("fin_f", 8, 0.08f, 1.15f, 0f, 0f, false, 16, true, new[] { 8f, 3f, 0.4f, 0.5f, 12f }, 425, 133, 23, 33, 0.41043f, 0.21212f, 128f, 388, 132, 29, 34, 0.45586f, 0.36765f, 64f),
                Part("arm_f_upper", 3, 0.27f, 0.60f, 0.27f, 0.40f, true, 17, true, NoMotion, 253, 190, 19, 44, 0.51368f, 0.78636f, 128f, 448, 195, 27, 39, 0.49556f, 0.66154f, 64f),
                Part("arm_f_lower", 11, 0.27f, 0.40f, 0.27f, 0.18f, true, 18, true, NoMotion, 199, 189, 18, 45, 0.48667f, 0.80000f, 128f, 379, 194, 26, 40, 0.49538f, 0.67500f, 64f),
                Part("fist_f", 12, 0.27f, 0.18f, 0.27f, -0.02f, true, 19, true, NoMotion, 198, 129, 30, 37, 0.49200f, 0.80649f, 128f, 348, 130, 32, 36, 0.49625f, 0.66444f, 64f),
                Part("wire", 12, 0.29f, 0.08f, 0f, 0f, false, 21, true, new[] { 9f, 0f, 0f, 0f, 0f }, 92, 352, 17, 156, 0.48941f, 0.97462f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("panel", -1, 0f, 0.40f, 0f, 0f, false, 22, true, new[] { 9f, 0f, 0f, 0f, 0f }, 4, 242, 80, 266, 0.50250f, 0.50000f, 128f, 117, 358, 57, 150, 0.50175f, 0.50000f, 64f),
            };
            // Idle and Gesture both take two bool-and-pair groups followed by two more floats.
            // Here every one of the eight arguments differs between the two poses.
            Idle = MakePose(true, -60f, 30f, true, -110f, 20f, -2f, 4f);
            Gesture = MakePose(true, 30f, 40f, true, 150f, 120f, 4f, 10f);
            // Unlike The Sun, this design calls SetStrikeBack and SetChamber. Without these calls
            // those settings keep whatever StandDesign leaves in them.
            SetStrikeBack(-120f, 10f);
            SetChamber(-130f, 80f);
            // Windup and WindupPull are not set in this initializer, so they keep whatever
            // StandStyleDef itself assigns. DriftHz 0.207 and Breathe 0.015 are the same in all
            // three designs.
            Style = new StandStyleDef
            {
                Size = 0.75f, IdleOffsetX = -0.6f, IdleOffsetY = 0.85f,
                Bob = 0.06f, BobHz = 0.6f, Drift = 0.04f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 12f, LeanRush = 8f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f,
                GestureTime = 0.6f, Reach = 0f, Ghosts = 3,
            };
            // Both clips list one part, so each row is 23 values: 17 followed by 6 for that part.
            // The source lines wrap in the middle of rows, so a line's last value is often the
            // next row's time. For example, the wire clip's rows start at 0, 0.15, 0.35, 0.8 and
            // 1, and the 0.35 sits at the end of the first line. Part names listed here must match
            // Part names exactly, so a rename has to be made in both places.
            Clips = new[]
            {
                new StandClipDef("wire", false, 0f, 0, true, false, new[] { "wire" },
                    new[] {
                        0f, 3f, 0f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f,   0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,   0.15f, 2f, 1f, 1f, -2f, 0f, 1f, 0f, -120f, -40f, -12f, -4f, 0.1f, 0f, 0f, 1f, 1f,  0f, 0f, 0f, 1f, 0.4f, 1f, 0.35f,
                        3f, 1f, 1f, 0f, 0f,   1f, 0f, -120f, -40f, -14f, -4f, 0.15f, 0f, 0f, 1f, 1f,  0f, 0f, 0f, 1f, 4f, 1f, 0.8f,
                        3f, 1f, 1f, 0f, 0f,   1f, 0f, -120f, -40f, -14f, -4f, 0.15f, 0f, 0f, 1f, 1f,  0f, 0f, 0f, 1f, 1.2f, 1f, 1f,
                        3f, 0f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f,   0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                    }),
                new StandClipDef("wall", false, 0f, 4, false, false, new[] { "panel" },
                    new[] {
                        0f, 3f, 0f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f,   0f, 0.8f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,   0.12f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.4f, 0f, 0.4f, 1f, 0f, 0f, 0f,  0.3f, 0.3f, 1f, 0.25f, 5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.4f, 0f, 1f, 1f, 0f, 0f, 0f,  1.3f, 1.6f, 1f, 0.85f,
                        3f, 0f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.4f, 0f, 1f, 1f, 0f, 0f, 0f,   1.3f, 1.6f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, -0.2f, 0f, 0.8f, 1f, 0f, 0f, 0f,   1f, 1f, 0f,
                    }),
            };
        }
    }

    // =========================================================================
    // THE SUN (Part 3 — Stardust Crusaders).
    // =========================================================================
    [StandDesign]
    internal sealed class TheSunDesign : StandDesign
    {
        /// <summary>
        /// Builds a design with no jointed parts and no SetStrikeBack or SetChamber call, so those
        /// settings stay as StandDesign leaves them.
        /// </summary>
        public TheSunDesign()
        {
            Key = "the_sun";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "The Sun" };
            Atlas = "stand_the_sun";
            // All four entries give -1 as the second argument, so no entry refers to another by
            // index. Their seven-value groups end in 96 and 48 rather than 128 and 64. Rays and
            // corona_b fill their second seven-value group with zeros.
            Parts = new[]
            {
                Part("rays", -1, 0f, 0f, 0f, 0f, false, 1, true, new[] { 3f, -6f, 0f, 0f, 0f, 4f, 0.05f, 0.25f, 0f, 0f }, 4, 282, 229, 226, 0.50131f, 0.50088f, 96f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("corona_b", -1, 0f, 0f, 0f, 0f, false, 3, true, new[] { 3f, -14f, 0f, 0f, 0f, 4f, 0.03f, 0.40f, 0.30f, 0f }, 4, 113, 161, 161, 0.50186f, 0.49814f, 96f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("corona_a", -1, 0f, 0f, 0f, 0f, false, 4, true, new[] { 3f, 10f, 0f, 0f, 0f, 4f, 0.04f, 0.33f, 0f, 0f }, 241, 312, 186, 196, 0.49892f, 0.50102f, 96f, 323, 163, 106, 111, 0.50377f, 0.49640f, 48f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 2f, 0.2f, 0f, 0f }, 173, 132, 142, 142, 0.49859f, 0.50141f, 96f, 4, 20, 85, 85, 0.49882f, 0.50118f, 48f),
            };
            // Both bool flags are false and all angles are zero. Gesture differs from Idle only in
            // its seventh argument, 15.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 15f, 0f);
            // LeanStrike and LeanRush are zero, and Reach is 0.7 where the other two designs use
            // 0. Windup is set but WindupPull is not, so WindupPull keeps the StandStyleDef value.
            Style = new StandStyleDef
            {
                Size = 1.08f, IdleOffsetX = -0.9f, IdleOffsetY = 1f,
                Bob = 0.10f, BobHz = 0.2f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0f,
                Alpha = 0.92f, AlphaPose = 0.95f, Glow = 0.32f, GlowPose = 0.4f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 0f, LeanRush = 0f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f,
                GestureTime = 0.6f, Reach = 0.7f, Windup = 0.1f, Ghosts = 4,
            };
            // Neither clip lists a part, so every row is exactly 17 values. Hang has rows at 0,
            // 0.5 and 1, and summon has rows at 0, 0.45 and 1; summon's final row begins with the
            // 1f left at the end of the line before it. Hang is the only clip in this file whose
            // second argument is true, paired with 4f as its third. Summon's first row ends in 0.2
            // and 0 where the other rows end in 1 and 1.
            Clips = new[]
            {
                new StandClipDef("hang", true, 4f, 4, false, false, new string[0],
                    new[] {
                        0f, 3f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,   0f, 0f, 1f, 1f,
                        0.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f, 0f, 0f, 1.05f, 1f,
                        1f, 3f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,   0f, 0f, 1f, 1f,
                    }),
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0],
                    new[] {
                        0f, 3f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,   -0.6f, 0f, 0.2f, 0f, 0.45f, 2f, 0f, 0f,   0f, 0f, 0f, 0f, 0f, 0f, 10f, 0f, 0f, 0.2f, 0f, 1.1f, 1f, 1f,
                        3f, 0f, 0f, 0f, 0f,   0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,   0f, 1f, 1f,
                    }),
            };
        }
    }

    // =========================================================================
    // THE WORLD (Part 3 — Stardust Crusaders).
    // =========================================================================
    [StandDesign]
    internal sealed class TheWorldDesign : StandDesign
    {
        /// <summary>
        /// Builds the largest design in this file. It has sixteen parts, a variant and three clips,
        /// and it is the only design here that sets WindupPull.
        /// </summary>
        public TheWorldDesign()
        {
            Key = "the_world";
            JojoPart = "Part 3: Stardust Crusaders";
            // Unlike the other two designs, this one carries two titles.
            Titles = new[] { "The World", "Za Warudo Stopwatch" };
            Atlas = "stand_the_world";
            // The single variant pairs its own atlas string with its own title array. It follows
            // the stand_ prefix pattern of the Atlas value above.
            Variants = new[] { new StandVariantDef("stand_the_world_heaven", new[] { "The World Over Heaven" }) };
            // Torso sits at index 2. Tassets, both upper arms, both pads and head give 2 as their
            // second argument. arm_b_lower gives 4 (arm_b_upper), while fist_b and hand_b_open
            // give 5 (arm_b_lower). arm_f_lower gives 10, and fist_f, knives and hand_f_open give
            // 11. Hand and knives entries start at the lower arm's end point: -0.31,-0.03 on the
            // back side and 0.29,-0.02 on the front. Each pad starts at its upper arm's start
            // point. fist_b and hand_b_open share 13 as their eighth argument, and knives and
            // arm_f_lower share 18.
            Parts = new[]
            {
                Part("leg_far", -1, 0.10f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 2f, 0.29f, 0.35f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 189, 367, 49, 141, 0.44898f, 0.84567f, 128f, 4, 273, 42, 84, 0.46429f, 0.76929f, 64f),
                Part("leg_near", -1, -0.10f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 2f, 0.29f, 0.10f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 4, 365, 56, 143, 0.57857f, 0.84084f, 128f, 436, 423, 45, 85, 0.54889f, 0.76612f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.33f, 0f, 0f }, 68, 367, 113, 141, 0.50619f, 0.14043f, 128f, 246, 420, 74, 88, 0.50135f, 0.21477f, 64f),
                Part("tassets", 2, 0f, 0f, 0f, 0f, false, 9, true, new[] { 2f, -4f, 2f, 12f, 0f, 8f, 2.8f, 0.4f, 0.7f, 18f }, 161, 218, 65, 47, 0.49538f, 0.82553f, 128f, 234, 224, 50, 41, 0.49200f, 0.69268f, 64f),
                Part("arm_b_upper", 2, -0.31f, 0.72f, -0.31f, 0.33f, true, 11, true, NoMotion, 328, 420, 46, 88, 0.46783f, 0.76091f, 128f, 224, 296, 40, 61, 0.48150f, 0.68820f, 64f),
                Part("arm_b_lower", 4, -0.31f, 0.33f, -0.31f, -0.03f, true, 12, true, NoMotion, 178, 279, 38, 78, 0.48737f, 0.78256f, 128f, 424, 301, 36, 56, 0.49333f, 0.69679f, 64f),
                Part("fist_b", 5, -0.31f, -0.03f, -0.31f, -0.195f, true, 13, true, NoMotion, 155, 167, 40, 35, 0.46300f, 0.77029f, 128f, 251, 167, 37, 35, 0.48000f, 0.64229f, 64f),
                Part("hand_b_open", 5, -0.31f, -0.03f, 0f, 0f, false, 13, true, new[] { 9f, 0f, 0f, 0f, 0f }, 57, 217, 44, 48, 0.42091f, 0.81167f, 128f, 292, 224, 39, 41, 0.45538f, 0.68244f, 64f),
                Part("pad_b", 2, -0.31f, 0.72f, 0f, 0f, false, 14, true, NoMotion, 4, 165, 46, 37, 0.55478f, 0.32324f, 128f, 107, 166, 40, 36, 0.53150f, 0.41611f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion, 54, 274, 70, 83, 0.53943f, 0.13108f, 128f, 320, 298, 52, 59, 0.52654f, 0.24475f, 64f),
                Part("arm_f_upper", 2, 0.29f, 0.73f, 0.29f, 0.34f, true, 17, true, NoMotion, 382, 420, 46, 88, 0.46348f, 0.76409f, 128f, 272, 296, 40, 61, 0.47900f, 0.69049f, 64f),
                Part("arm_f_lower", 10, 0.29f, 0.34f, 0.29f, -0.02f, true, 18, true, NoMotion, 132, 278, 38, 79, 0.48211f, 0.77620f, 128f, 380, 300, 36, 57, 0.49056f, 0.69579f, 64f),
                Part("fist_f", 11, 0.29f, -0.02f, 0.29f, -0.185f, true, 19, true, NoMotion, 203, 167, 40, 35, 0.45800f, 0.77829f, 128f, 296, 167, 37, 35, 0.47730f, 0.64629f, 64f),
                Part("knives", 11, 0.29f, -0.02f, 0f, 0f, false, 18, true, new[] { 9f, 0f, 0f, 0f, 0f }, 4, 210, 45, 55, 0.47378f, 0.93164f, 128f, 442, 227, 40, 38, 0.47900f, 0.91105f, 64f),
                Part("hand_f_open", 11, 0.29f, -0.02f, 0f, 0f, false, 19, true, new[] { 9f, 0f, 0f, 0f, 0f }, 109, 217, 44, 48, 0.41636f, 0.81750f, 128f, 339, 224, 39, 41, 0.45282f, 0.68585f, 64f),
                Part("pad_f", 2, 0.29f, 0.73f, 0f, 0f, false, 21, true, NoMotion, 386, 227, 48, 38, 0.42333f, 0.32211f, 128f, 58, 166, 41, 36, 0.45512f, 0.40611f, 64f),
            };
            // Idle's last two arguments, 2 and 4, equal the eleventh and twelfth values of the
            // first and last timestop rows.
            Idle = MakePose(true, -98f, 172f, true, -78f, 8f, 2f, 4f);
            Gesture = MakePose(true, 28f, 62f, true, 152f, 118f, 8f, 12f);
            SetStrikeBack(-120f, 20f);
            // The arguments -140 and 92 equal the fifth and sixth values of the overwrite clip's
            // first row. Changing one without the other breaks that match.
            SetChamber(-140f, 92f);
            // Ghosts is 6 here, against 3 and 4 in the other designs. GhostLife, RushRate and
            // RushSpread are also larger here than in the other two designs.
            Style = new StandStyleDef
            {
                Size = 1.06f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 14f, LeanRush = 10f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 10f, RushSpread = 0.42f, RushReach = 1f,
                GhostLife = 0.36f, GhostAlpha = 0.6f,
                GestureTime = 0.75f, Reach = 0f, Windup = 0.15f, WindupPull = 0.2f, Ghosts = 6,
            };
            // Timestop lists four parts, so each row is 17 + 4×6 = 41 values. Throw lists five
            // parts, so each row is 47 values, and overwrite lists none, so each row is 17. Every
            // row here sits on its own line, starting with its time. In timestop, from 0.42
            // through 0.84 the last of the six values is -1 for both fists and 1 for both open
            // hands, and all four return to 0 at 1.
            Clips = new[]
            {
                new StandClipDef("timestop", false, 0f, 0, false, false, new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" },
                    new[] {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.2f, 2f, 1f, 0f, -44f, 100f, 1f, 0f, -30f, 112f, -12f, -12f, 0f, -0.06f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.42f, 5f, 1f, 0f, 24f, 52f, 1f, 0f, 156f, 128f, 12f, 16f, 0f, 0.18f, 0f, 1.06f, 1f,   0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 1f,
                        0.84f, 3f, 1f, 0f, 20f, 48f, 1f, 0f, 160f, 132f, 10f, 14f, 0f, 0.16f, 0f, 1.04f, 1f,   0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 1f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                    }),
                new StandClipDef("throw", false, 0f, 0, true, false, new[] { "knives", "fist_f", "fist_b", "hand_f_open", "hand_b_open" },
                    new[] {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 0f, 0f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.36f, 2f, 1f, 0f, 150f, 112f, 1f, 0f, -40f, 25f, 12f, 6f, -0.14f, 0.03f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.5f, 1f, 1f, 1f, 6f, 2f, 1f, 0f, -150f, -125f, -17f, -4f, 0.24f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.53f, 0f, 1f, 1f, -2f, -6f, 1f, 0f, -148f, -122f, -17f, -4f, 0.24f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 0f,
                        0.72f, 2f, 1f, 1f, -38f, -45f, 1f, 0f, -128f, -100f, -12f, -3f, 0.18f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, -1f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 1f,  0f, 0f, 0f, 1f, 1f, 0f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 0f, 0f, 0f, 0f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,  0f, 0f, 0f, 1f, 1f, 0f,
                    }),
                new StandClipDef("overwrite", false, 0f, 4, true, false, new string[0],
                    new[] {
                        0f, 3f, 1f, 0f, -140f, 92f, 1f, 0f, -40f, 30f, 10f, 4f, -1.3f, -0.3f, 0f, 1f, 1f,
                        0.22f, 2f, 1f, 0f, -152f, 102f, 1f, 0f, -30f, 52f, 14f, 6f, -1.38f, -0.3f, 0f, 1f, 1f,
                        0.4f, 1f, 1f, 1f, 0f, 0f, 1f, 0f, -150f, -120f, -20f, -4f, -1f, -0.3f, 0f, 1.05f, 1f,
                        0.62f, 3f, 1f, 1f, -2f, -2f, 1f, 0f, -148f, -118f, -18f, -3f, -0.96f, -0.3f, 0f, 1.03f, 1f,
                        1f, 3f, 1f, 0f, -60f, -20f, 1f, 0f, -110f, -80f, -6f, 0f, -1.12f, -0.3f, 0f, 1f, 1f,
                    }),
            };
        }
    }
}
