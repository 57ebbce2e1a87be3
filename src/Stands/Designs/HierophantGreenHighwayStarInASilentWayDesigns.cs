/*
 * Defines three stand designs purely as data: each sealed subclass of StandDesign has one
 * parameterless constructor that assigns inherited members and contains no other logic. Every
 * constructor follows the same sequence. It sets identifying strings, then builds a Parts table
 * through the Part helper. It builds Idle and Gesture through MakePose, calls SetStrikeBack and
 * SetChamber, fills a StandStyleDef and builds a Clips table. Clips name entries of Parts, and
 * most Part calls point at another entry by its array position, so the order and names in Parts
 * are what the rest of each constructor leans on.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class HierophantGreenDesign : StandDesign
    {
        /// <summary>
        /// Takes no input, so every instance of this design ends up with identical values.
        /// </summary>
        public HierophantGreenDesign()
        {
            // The Key is lowercase with underscores, and Atlas is that same text prefixed with
            // "stand_". All three designs here follow this pattern.
            Key = "hierophant_green";
            JojoPart = "Part 3: Stardust Crusaders";
            // Titles is an array, so a design could carry several titles; each design here
            // supplies exactly one.
            Titles = new[] { "Hierophant Green" };
            Atlas = "stand_hierophant_green";
            // The second Part argument is -1 or the position of another entry in this array.
            // tendril_0_end passes 0, the position of tendril_0, and fist_f passes 15, the
            // position of arm_f_lower. Every non-negative value points at an earlier entry, so
            // inserting, removing or reordering entries shifts these references and they must be
            // renumbered to match. The four tendril roots share their last six motion values, and
            // the four _end entries share a different last six.
            Parts = new[]
            {
                Part("tendril_0", -1, -0.1f, -0.04f, 0f, 0f, false, 2, true, new[] { 0f, 4f, 0.33f, 0f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2.2f, 0.35f, 0.8f, 22f },
                    95, 286, 45, 75, 0.72f, 0.91573f, 128f, 91, 222, 40, 55, 0.6175f, 0.788f, 64f),
                Part("tendril_0_end", 0, -0.28f, -0.52f, 0f, 0f, false, 2, true, new[] { 0f, 7f, 0.4f, 0.3f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 1.8f, 0.3f, 0.9f, 30f },
                    104, 416, 58, 92, 0.83379f, 0.93739f, 128f, 397, 303, 42, 58, 0.68286f, 0.80379f, 64f),
                Part("tendril_1", -1, -0.03f, -0.05f, 0f, 0f, false, 3, true, new[] { 0f, 5f, 0.37f, 0.21f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2.2f, 0.35f, 0.8f, 22f },
                    435, 430, 35, 78, 0.61029f, 0.94103f, 128f, 48, 221, 35, 56, 0.548f, 0.80714f, 64f),
                Part("tendril_1_end", 2, -0.12f, -0.58f, 0f, 0f, false, 3, true, new[] { 0f, 8f, 0.45f, 0.5f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 1.8f, 0.3f, 0.9f, 30f },
                    350, 428, 32, 80, 0.6825f, 0.9445f, 128f, 261, 224, 31, 53, 0.56194f, 0.79774f, 64f),
                Part("tendril_3", -1, 0.1f, -0.04f, 0f, 0f, false, 5, true, new[] { 0f, 7f, 0.45f, 0.63f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2.2f, 0.35f, 0.8f, 22f },
                    260, 292, 36, 69, 0.33333f, 0.87942f, 128f, 300, 225, 35, 52, 0.41429f, 0.75654f, 64f),
                Part("tendril_3_end", 4, 0.2f, -0.48f, 0f, 0f, false, 5, true, new[] { 0f, 10f, 0.55f, 0.9f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 1.8f, 0.3f, 0.9f, 30f },
                    304, 294, 32, 67, 0.30625f, 0.9009f, 128f, 380, 227, 33, 50, 0.40606f, 0.7636f, 64f),
                Part("tendril_2", -1, 0.04f, -0.05f, 0f, 0f, false, 6, true, new[] { 0f, 6f, 0.41f, 0.42f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2.2f, 0.35f, 0.8f, 22f },
                    57, 285, 30, 76, 0.444f, 0.92632f, 128f, 139, 222, 32, 55, 0.47375f, 0.79455f, 64f),
                Part("tendril_2_end", 6, 0.05f, -0.56f, 0f, 0f, false, 6, true, new[] { 0f, 9f, 0.5f, 0.7f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 1.8f, 0.3f, 0.9f, 30f },
                    148, 288, 24, 73, 0.4f, 0.93315f, 128f, 343, 225, 29, 52, 0.45862f, 0.78962f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.33f, 0f, 0f },
                    4, 369, 92, 139, 0.50217f, 0.14245f, 128f, 170, 421, 63, 87, 0.50159f, 0.21724f, 64f),
                Part("arm_b_upper", 8, -0.26f, 0.72f, -0.26f, 0.35f, true, 11, true, NoMotion,
                    390, 429, 37, 79, 0.48432f, 0.7843f, 128f, 447, 304, 36, 57, 0.485f, 0.7014f, 64f),
                Part("arm_b_lower", 9, -0.26f, 0.35f, -0.26f, 0.01f, true, 12, true, NoMotion,
                    180, 289, 32, 72, 0.4975f, 0.78611f, 128f, 179, 224, 33, 53, 0.49879f, 0.69434f, 64f),
                Part("fist_b", 10, -0.26f, 0.01f, -0.26f, -0.14f, true, 13, true, NoMotion,
                    334, 178, 33, 34, 0.45212f, 0.76706f, 128f, 292, 178, 34, 34, 0.46941f, 0.63353f, 64f),
                Part("pad_b", 8, -0.26f, 0.72f, 0f, 0f, false, 14, true, NoMotion,
                    59, 176, 45, 36, 0.53156f, 0.36f, 128f, 161, 177, 40, 35, 0.5115f, 0.428f, 64f),
                Part("head", 8, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    241, 423, 56, 85, 0.46f, 0.128f, 128f, 344, 301, 45, 60, 0.47511f, 0.24067f, 64f),
                Part("arm_f_upper", 8, 0.24f, 0.73f, 0.24f, 0.36f, true, 17, true, NoMotion,
                    305, 428, 37, 80, 0.48432f, 0.778f, 128f, 4, 220, 36, 57, 0.485f, 0.69509f, 64f),
                Part("arm_f_lower", 14, 0.24f, 0.36f, 0.24f, 0.02f, true, 18, true, NoMotion,
                    220, 289, 32, 72, 0.4975f, 0.79f, 128f, 220, 224, 33, 53, 0.49879f, 0.69698f, 64f),
                Part("fist_f", 15, 0.24f, 0.02f, 0.24f, -0.13f, true, 19, true, NoMotion,
                    251, 177, 33, 35, 0.45212f, 0.75314f, 128f, 209, 177, 34, 35, 0.46941f, 0.63371f, 64f),
                Part("gem", 16, 0.39f, -0.06f, 0f, 0f, false, 21, true, new[] { 4f, 0.08f, 0.55f, 0f, 0f },
                    412, 189, 23, 23, 0.48348f, 0.48348f, 128f, 375, 183, 29, 29, 0.48483f, 0.50207f, 64f),
                Part("splash", 15, 0.24f, 0.02f, 0f, 0f, false, 22, true, new[] { 9f, 0f, 0f, 0f, 0f, 4f, 0.06f, 1f, 0f, 0f },
                    4, 285, 45, 76, 0.46489f, 0.95211f, 128f, 421, 230, 40, 47, 0.474f, 0.95064f, 64f),
                Part("pad_f", 8, 0.24f, 0.73f, 0f, 0f, false, 20, true, NoMotion,
                    4, 175, 47, 37, 0.40255f, 0.35784f, 128f, 112, 176, 41, 36, 0.43805f, 0.43389f, 64f),
            };
            // Idle and Gesture take the same argument shape, two flags and six numbers. Here the
            // third and fourth numbers move from -98 and -70 in Idle to -14 and 2 in Gesture.
            Idle = MakePose(true, -35f, 62f, true, -98f, -70f, -2f, 0f);
            Gesture = MakePose(true, -8f, 4f, true, -14f, 2f, -6f, -2f);
            // These values are stored through StandDesign's own setters rather than by assignment.
            // Every design here passes a negative first value.
            SetStrikeBack(-125f, -30f);
            SetChamber(-120f, 80f);
            // Each design builds its own StandStyleDef, so edits here affect only this design even
            // though most fields repeat the other designs' values (IdleOffsetX -0.85, IdleOffsetY
            // 0.7, Bob 0.08, Follow 10). This one differs in ChestX 0.25 and ChestY 0.55, where
            // the others use 0 and 0.5.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0.25f, ChestY = 0.55f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 12f, LeanRush = 9f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f,
                Ghosts = 5,
            };
            // Each StandClipDef takes a name, a flag, a number, an integer, two flags, a list of
            // part names and a flat number array. The names must match Parts entries. "gem" and
            // "splash" are entries 17 and 18. "barrier" lists the four tendril roots but none of
            // their _end entries. Renaming a part means updating these strings as well.
            Clips = new[]
            {
                new StandClipDef("splash", false, 0f, 0, true, false,
                    new[] { "gem", "splash" },
                    new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f, 1f, -30f, 50f, 1f, 1f, -22f, 58f, 4f, 2f, -0.06f, 0.02f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.45f, 1f, 1f, 1f, -4f, 4f, 1f, 1f, 2f, 4f, -12f, -3f, 0.12f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1.2f, 1.2f, 1f, 0.65f, 3f, 1f, 1f, -4f, 4f, 1f, 1f, 2f, 4f, -10f, -3f, 0.1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, -0.3f, 0f, 1.6f, 1.6f, 0.3f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("barrier", false, 0f, 0, false, false,
                    new[] { "tendril_0", "tendril_1", "tendril_2", "tendril_3" },
                    new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 5f, 1f, 0f, 10f, 30f, 1f, 0f, 170f, 150f, 6f, 8f, 0f, -0.1f, 0f, 1.04f, 1f, 0f, 0f, -38f, 1f, 1f, 0f, 0f, 0f, -14f, 1f, 1f, 0f, 0f, 0f, 14f, 1f, 1f, 0f, 0f, 0f, 36f, 1f, 1f, 0f, 0.75f, 3f, 1f, 0f, 6f, 26f, 1f, 0f, 172f, 154f, 5f, 6f, 0f, -0.12f, 0f, 1.03f, 1f, 0f, 0f, -38f, 1f, 1f, 0f, 0f, 0f, -14f, 1f, 1f, 0f, 0f, 0f, 14f, 1f, 1f, 0f, 0f, 0f, 36f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }

    [StandDesign]
    internal sealed class HighwayStarDesign : StandDesign
    {
        /// <summary>
        /// Same constructor shape as the design above, with a twelve-entry Parts table.
        /// </summary>
        public HighwayStarDesign()
        {
            Key = "highway_star";
            JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Highway Star" };
            Atlas = "stand_highway_star";
            // Arm entries chain their coordinates: each segment's first pair equals the previous
            // segment's second pair. arm_b_upper runs from (-0.31, 0.73) to (-0.31, 0.34),
            // arm_b_lower starts at (-0.31, 0.34) and ends at -0.02, and fist_b starts at -0.02.
            // pad_b reuses arm_b_upper's start, so moving a shoulder means editing several entries
            // together. Only the legs and torso pass motion arrays. The two leg arrays share their
            // last six values and differ earlier.
            Parts = new[]
            {
                Part("leg_far", -1, 0.11f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 2.2f, 0.31f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    191, 369, 53, 139, 0.42038f, 0.84345f, 128f, 4, 181, 44, 82, 0.44636f, 0.76366f, 64f),
                Part("leg_near", -1, -0.1f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 2.6f, 0.31f, 0.2f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    127, 367, 56, 141, 0.57857f, 0.83149f, 128f, 195, 276, 45, 83, 0.54889f, 0.75446f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1.2f, 0.35f, 0f, 0f },
                    4, 367, 115, 141, 0.51478f, 0.14043f, 128f, 4, 271, 75, 88, 0.508f, 0.21477f, 64f),
                Part("arm_b_upper", 2, -0.31f, 0.73f, -0.31f, 0.34f, true, 11, true, NoMotion,
                    87, 271, 46, 88, 0.46783f, 0.76409f, 128f, 4, 112, 40, 61, 0.4815f, 0.69049f, 64f),
                Part("arm_b_lower", 3, -0.31f, 0.34f, -0.31f, -0.02f, true, 12, true, NoMotion,
                    120, 184, 39, 79, 0.50051f, 0.7762f, 128f, 153, 116, 37, 57, 0.49351f, 0.69579f, 64f),
                Part("fist_b", 4, -0.31f, -0.02f, -0.31f, -0.185f, true, 13, true, NoMotion,
                    160, 69, 40, 35, 0.463f, 0.77829f, 128f, 51, 25, 37, 35, 0.48f, 0.64629f, 64f),
                Part("pad_b", 2, -0.31f, 0.73f, 0f, 0f, false, 14, true, NoMotion,
                    59, 69, 44, 35, 0.55727f, 0.34971f, 128f, 4, 25, 39, 35, 0.53231f, 0.432f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    56, 182, 56, 81, 0.40643f, 0.25778f, 128f, 100, 115, 45, 58, 0.44178f, 0.33517f, 64f),
                Part("arm_f_upper", 2, 0.29f, 0.74f, 0.29f, 0.35f, true, 17, true, NoMotion,
                    141, 272, 46, 87, 0.46348f, 0.7646f, 128f, 52, 112, 40, 61, 0.479f, 0.69279f, 64f),
                Part("arm_f_lower", 8, 0.29f, 0.35f, 0.29f, -0.01f, true, 18, true, NoMotion,
                    167, 184, 39, 79, 0.49538f, 0.77975f, 128f, 198, 116, 37, 57, 0.49081f, 0.69825f, 64f),
                Part("fist_f", 9, 0.29f, -0.01f, 0.29f, -0.175f, true, 19, true, NoMotion,
                    208, 69, 40, 35, 0.458f, 0.75771f, 128f, 96, 25, 37, 35, 0.4773f, 0.636f, 64f),
                Part("pad_f", 2, 0.29f, 0.74f, 0f, 0f, false, 21, true, NoMotion,
                    4, 68, 47, 36, 0.41106f, 0.34778f, 128f, 111, 69, 41, 35, 0.44293f, 0.42171f, 64f),
            };
            // Both poses pass true for both flags, as in the other designs.
            Idle = MakePose(true, -80f, 30f, true, -100f, 24f, -4f, 0f);
            Gesture = MakePose(true, -10f, 20f, true, -150f, -40f, -10f, 2f);
            // Unlike Hierophant Green, the second value here is positive (20 against -30).
            SetStrikeBack(-120f, 20f);
            SetChamber(-136f, 94f);
            // This style differs from the other two designs. Size is 1.04, LeanStrike and LeanRush
            // are larger at 16 and 12, RushRate is 9, RushSpread 0.4 and GhostLife 0.32. It is the
            // only one that sets WindupPull; the others leave it at StandStyleDef's default.
            Style = new StandStyleDef
            {
                Size = 1.04f,
                IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 16f, LeanRush = 12f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 9f, RushSpread = 0.4f, RushReach = 1f,
                GhostLife = 0.32f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, WindupPull = 0.18f,
                Ghosts = 5,
            };
            // Both clips pass an empty name list and true as their second argument, where the
            // other designs' clips pass false and 0. Each number array splits into three 17-value
            // blocks led by 0, 0.5 and 1. In "split" the first and last blocks match after their
            // lead value, so the clip begins and ends on the same numbers. In "latch" they differ
            // in two values, -0.3 and -0.4 against -0.35 and -0.55.
            Clips = new[]
            {
                new StandClipDef("split", true, 0.6f, 0, false, false,
                    new string[0],
                    new[] { 0f, 3f, 1f, 0f, -90f, -10f, 1f, 0f, -95f, -10f, -6f, 0f, 0f, -0.2f, 0f, 0.86f, 0.3f, 0.5f, 3f, 1f, 0f, -88f, -8f, 1f, 0f, -96f, -12f, -8f, 0f, 0f, -0.24f, 0f, 0.84f, 0.22f, 1f, 3f, 1f, 0f, -90f, -10f, 1f, 0f, -95f, -10f, -6f, 0f, 0f, -0.2f, 0f, 0.86f, 0.3f }),
                new StandClipDef("latch", true, 0.3f, 4, true, false,
                    new string[0],
                    new[] { 0f, 3f, 1f, 0f, -20f, 100f, 1f, 0f, -8f, 112f, -24f, -14f, -0.3f, -0.4f, 0f, 1f, 0.92f, 0.5f, 3f, 1f, 0f, -24f, 104f, 1f, 0f, -12f, 116f, -28f, -16f, -0.28f, -0.43f, 0f, 0.97f, 0.92f, 1f, 3f, 1f, 0f, -20f, 100f, 1f, 0f, -8f, 112f, -24f, -14f, -0.35f, -0.55f, 0f, 1f, 0.92f }),
            };
        }
    }

    [StandDesign]
    internal sealed class InASilentWayDesign : StandDesign
    {
        /// <summary>
        /// Same constructor shape again, with a thirteen-entry Parts table.
        /// </summary>
        public InASilentWayDesign()
        {
            // Key and Atlas keep the shared "stand_" prefix pattern, which is why both must be
            // renamed together.
            Key = "in_a_silent_way";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "In a Silent Way" };
            Atlas = "stand_in_a_silent_way";
            // crest passes 6, the position of head, rather than hanging from the torso.
            // hand_f_open and fist_f both pass 9 (arm_f_lower), both start at (0.26, 0.01) and
            // both carry 19 as their eighth argument, so they share anchor and start point.
            // "sound" is the only root besides the legs and torso, placed at (0.62, 0.42). It is
            // the only entry here with a ten-value motion array.
            Parts = new[]
            {
                Part("leg_far", -1, 0.09f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 2.5f, 0.35f, 0.4f, 0f, 2f, -4f, 0f, 9f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    177, 370, 48, 138, 0.43167f, 0.85681f, 128f, 361, 426, 41, 82, 0.46f, 0.77585f, 64f),
                Part("leg_near", -1, -0.09f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 2.5f, 0.35f, 0f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    113, 369, 56, 139, 0.61929f, 0.85065f, 128f, 309, 425, 44, 83, 0.56455f, 0.77253f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.35f, 0f, 0f },
                    4, 368, 101, 140, 0.50693f, 0.14143f, 128f, 233, 421, 68, 87, 0.50147f, 0.21149f, 64f),
                Part("arm_b_upper", 2, -0.28f, 0.71f, -0.28f, 0.34f, true, 11, true, NoMotion,
                    410, 427, 39, 81, 0.47077f, 0.77383f, 128f, 222, 302, 37, 58, 0.47784f, 0.69552f, 64f),
                Part("arm_b_lower", 3, -0.28f, 0.34f, -0.28f, 0f, true, 12, true, NoMotion,
                    4, 287, 33, 73, 0.46545f, 0.78521f, 128f, 312, 306, 34, 54, 0.47588f, 0.69741f, 64f),
                Part("fist_b", 4, -0.28f, 0f, -0.28f, -0.15f, true, 13, true, NoMotion,
                    279, 246, 35, 33, 0.46743f, 0.75152f, 128f, 193, 245, 35, 34, 0.47657f, 0.62941f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    163, 292, 51, 68, 0.42667f, 0.16f, 128f, 456, 309, 43, 51, 0.4507f, 0.27333f, 64f),
                Part("crest", 6, 0f, 1.24f, 0f, 0f, false, 14, true, new[] { 0f, 3f, 0.4f, 0f, 0f, 2f, -8f, 0f, 14f, 0f, 8f, 2.4f, 0.4f, 0.75f, 20f },
                    86, 292, 69, 68, 0.8f, 0.09588f, 128f, 396, 309, 52, 51, 0.69423f, 0.23059f, 64f),
                Part("arm_f_upper", 2, 0.26f, 0.72f, 0.26f, 0.35f, true, 17, true, NoMotion,
                    457, 427, 39, 81, 0.47385f, 0.77728f, 128f, 267, 302, 37, 58, 0.47946f, 0.69793f, 64f),
                Part("arm_f_lower", 8, 0.26f, 0.35f, 0.26f, 0.01f, true, 18, true, NoMotion,
                    45, 288, 33, 72, 0.46909f, 0.78611f, 128f, 354, 307, 34, 53, 0.47765f, 0.69434f, 64f),
                Part("fist_f", 9, 0.26f, 0.01f, 0.26f, -0.14f, true, 19, true, NoMotion,
                    322, 246, 35, 33, 0.47086f, 0.76f, 128f, 236, 245, 35, 34, 0.47829f, 0.63353f, 64f),
                Part("hand_f_open", 9, 0.26f, 0.01f, 0f, 0f, false, 19, true, new[] { 9f, 0f, 0f, 0f, 0f },
                    4, 234, 40, 45, 0.412f, 0.80178f, 128f, 102, 239, 37, 40, 0.45243f, 0.676f, 64f),
                Part("sound", -1, 0.62f, 0.42f, 0f, 0f, false, 21, true, new[] { 1f, 0f, 0.05f, 0.6f, 0f, 0f, 8f, 0.5f, 0f, 0f },
                    52, 236, 42, 43, 0.51333f, 0.47814f, 128f, 147, 240, 38, 39, 0.50737f, 0.49436f, 64f),
            };
            // Idle here differs from Gesture mainly in the first two numbers, -70 and 40 against
            // 30 and 30.
            Idle = MakePose(true, -70f, 40f, true, -105f, 30f, -3f, 0f);
            Gesture = MakePose(true, 30f, 30f, true, -115f, 40f, -6f, 0f);
            SetStrikeBack(-118f, 25f);
            SetChamber(-130f, 85f);
            // Matches Hierophant Green's style except for ChestX and ChestY, LeanRush 10,
            // GhostLife 0.28 and Ghosts 4, where both other designs use 5.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 12f, LeanRush = 10f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.28f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f,
                Ghosts = 4,
            };
            // "write" names fist_f, hand_f_open and sound, which are entries 10, 11 and 12 of
            // Parts above. It is the only clip that lists both hand entries. Its number array
            // opens with 0 and 3, and later runs are led by 0.3, 0.6 and 1 in rising order,
            // matching the rising lead values in the other clips.
            Clips = new[]
            {
                new StandClipDef("write", false, 0f, 0, true, false,
                    new[] { "fist_f", "hand_f_open", "sound" },
                    new[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f, 1f, 40f, 40f, 1f, 0f, -120f, 30f, -8f, -4f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.6f, 3f, 1f, 1f, -20f, -10f, 1f, 0f, -110f, 30f, -14f, -6f, 0.12f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.5f, 0f, 0f, 1.8f, 1.8f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 0f, 0f, 0.4f, 0.4f, -0.9f }),
            };
        }
    }
}
