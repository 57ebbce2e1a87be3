/*
 * Builds one stand design entirely in its constructor: identity strings, a list of sprite parts
 * with placement and motion numbers, idle and gesture poses, strike and chamber angles, a style
 * block and two clips. The StandDesign base and whatever reads these members decide what the
 * numbers mean, so the values here only have to stay consistent with each other. Parts refer to
 * each other by array position, and clips name parts by their string keys. Reordering or renaming
 * a part therefore has to be mirrored in both places.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // "The Grateful Dead" — a cluster of tentacles under a body with two pipes, a head, two arms and a
    // haze of mist it breathes out.
    [StandDesign]
    internal sealed class TheGratefulDeadDesign : StandDesign
    {
        public TheGratefulDeadDesign()
        {
            // Key and Atlas use the lowercase underscored form of the title, and Atlas adds a
            // stand_ prefix; Titles is an array that holds one entry here.
            Key = "the_grateful_dead";
            JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "The Grateful Dead" };
            Atlas = "stand_the_grateful_dead";

            // Part's second argument is -1 or another entry's array position: 5 is torso, 7
            // arm_b_upper, 8 arm_b_lower, 12 arm_f_upper and 13 arm_f_lower, so inserting or
            // removing an entry above these shifts them. Entries with the true flag share
            // endpoints: arm_b_upper runs from (-0.34, 0.75) to (-0.34, 0.30), where arm_b_lower
            // starts, and fist_b starts at arm_b_lower's end (-0.34, -0.13). hand_f_open sits on
            // fist_f's start point. The four tentacle motion arrays differ only in the first
            // group's third value (0.32 to 0.47 by 0.05) and fourth value (0 to 0.6 by 0.2).
            Parts = new[]
            {
                // ---- the cluster: four tentacles with staggered phases ----
                Part("tentacle_0", -1, -0.15f, -0.06f, 0f, 0f, false, 4, true,
                    new[] { 0f, 7f, 0.32f, 0f, 0f, 2f, -6f, 2f, 16f, 0f, 8f, 2f, 0.30f, 0.85f, 26f }, 399, 408, 31, 100, 0.58065f, 0.87120f, 128, 424, 210, 33, 66, 0.53030f, 0.77364f, 64),
                Part("tentacle_1", -1, -0.05f, -0.08f, 0f, 0f, false, 5, true,
                    new[] { 0f, 7f, 0.37f, 0.2f, 0f, 2f, -6f, 2f, 16f, 0f, 8f, 2f, 0.30f, 0.85f, 26f }, 327, 395, 28, 113, 0.49286f, 0.87221f, 128, 346, 206, 31, 70, 0.49677f, 0.77543f, 64),
                Part("tentacle_2", -1, 0.06f, -0.08f, 0f, 0f, false, 5, true,
                    new[] { 0f, 7f, 0.42f, 0.4f, 0f, 2f, -6f, 2f, 16f, 0f, 8f, 2f, 0.30f, 0.85f, 26f }, 363, 398, 28, 110, 0.49571f, 0.87782f, 128, 385, 207, 31, 69, 0.49806f, 0.77942f, 64),
                Part("tentacle_3", -1, 0.15f, -0.06f, 0f, 0f, false, 4, true,
                    new[] { 0f, 7f, 0.47f, 0.6f, 0f, 2f, -6f, 2f, 16f, 0f, 8f, 2f, 0.30f, 0.85f, 26f }, 438, 411, 32, 97, 0.41875f, 0.86722f, 128, 49, 110, 33, 65, 0.46061f, 0.77015f, 64),

                // ---- the pipes + the body ----
                Part("pipe_b", -1, -0.32f, 0.72f, 0f, 0f, false, 3, true,
                    new[] { 8f, 2.4f, 0.40f, 0.5f, 10f }, 4, 110, 37, 65, 0.76324f, 0.10708f, 128, 369, 125, 36, 50, 0.62833f, 0.24960f, 64),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new[] { 7f, 1.3f, 0.28f, 0f, 0f }, 200, 366, 119, 142, 0.50588f, 0.13239f, 128, 104, 188, 77, 88, 0.50130f, 0.20341f, 64),
                Part("pipe_a", 5, -0.2f, 0.84f, 0f, 0f, false, 9, true,
                    new[] { 8f, 2.6f, 0.40f, 0.5f, 10f }, 465, 211, 39, 65, 0.50256f, 0.11262f, 128, 324, 125, 37, 50, 0.49459f, 0.25320f, 64),

                // ---- the rear arm, chained off the shoulder ----
                Part("arm_b_upper", 5, -0.34f, 0.75f, -0.34f, 0.30f, true, 11, true,
                    StandDesign.NoMotion, 4, 183, 42, 93, 0.46857f, 0.79355f, 128, 90, 111, 38, 64, 0.48263f, 0.71719f, 64),
                Part("arm_b_lower", 7, -0.34f, 0.30f, -0.34f, -0.13f, true, 12, true,
                    StandDesign.NoMotion, 189, 190, 35, 86, 0.47657f, 0.81628f, 128, 182, 115, 35, 60, 0.48114f, 0.72667f, 64),
                Part("fist_b", 8, -0.34f, -0.13f, -0.34f, -0.39f, true, 13, true,
                    StandDesign.NoMotion, 4, 53, 48, 49, 0.45167f, 0.81959f, 128, 167, 60, 41, 42, 0.47171f, 0.69238f, 64),
                Part("pad_b", 5, -0.34f, 0.75f, 0f, 0f, false, 14, true,
                    StandDesign.NoMotion, 401, 73, 37, 29, 0.55892f, 0.37241f, 128, 310, 70, 36, 32, 0.52333f, 0.45000f, 64),

                // ---- the head ----
                Part("head", 5, 0.02f, 0.86f, 0f, 0f, false, 15, true,
                    StandDesign.NoMotion, 274, 193, 64, 83, 0.38687f, 0.10699f, 128, 267, 116, 49, 59, 0.42612f, 0.22780f, 64),

                // ---- the front arm ----
                Part("arm_f_upper", 5, 0.32f, 0.76f, 0.32f, 0.31f, true, 17, true,
                    StandDesign.NoMotion, 54, 183, 42, 93, 0.48000f, 0.79656f, 128, 136, 111, 38, 64, 0.48895f, 0.71938f, 64),
                Part("arm_f_lower", 12, 0.32f, 0.31f, 0.32f, -0.12f, true, 18, true,
                    StandDesign.NoMotion, 232, 190, 34, 86, 0.47529f, 0.80791f, 128, 225, 115, 34, 60, 0.48765f, 0.72067f, 64),
                Part("fist_f", 13, 0.32f, -0.12f, 0.32f, -0.38f, true, 19, true,
                    StandDesign.NoMotion, 60, 53, 48, 49, 0.46167f, 0.82531f, 128, 216, 60, 41, 42, 0.47756f, 0.69571f, 64),
                // open hand on the same joint as the fist
                Part("hand_f_open", 13, 0.32f, -0.12f, 0f, 0f, false, 19, true,
                    new[] { 9f, 0f, 0f, 0f, 0f }, 413, 126, 51, 49, 0.45412f, 0.82531f, 128, 116, 60, 43, 42, 0.46698f, 0.69571f, 64),
                Part("pad_f", 5, 0.32f, 0.76f, 0f, 0f, false, 20, true,
                    StandDesign.NoMotion, 354, 71, 39, 31, 0.44000f, 0.38968f, 128, 265, 69, 37, 33, 0.46162f, 0.45576f, 64),

                // ---- the haze it breathes out ----
                Part("mist", -1, 0f, 0.40f, 0f, 0f, false, 24, true,
                    new[] { 9f, 0f, 0f, 0f, 0f, 4f, 0.08f, 0.5f, 0f, 0f, 6f, 0.2f, 0.6f, 0f, 0f }, 4, 284, 188, 224, 0.52234f, 0.52679f, 128, 0, 0, 0, 0, 0f, 0f, 0f),
            };

            // Both poses pass true for each arm flag. The Gesture numbers -30, -10, -150, -170,
            // 10, 10 reappear in the gas clip's 0.30 record, so editing one without the other
            // makes the clip's peak differ from this pose.
            Idle    = StandDesign.MakePose(true, -78f, -60f, true, -102f, -84f, -8f, -6f);
            Gesture = StandDesign.MakePose(true, -30f, -10f, true, -150f, -170f, 10f, 10f);
            SetStrikeBack(-130f, -110f);
            SetChamber(-140f, 70f);

            // Bob, Drift and their rates match TheHandDesign's values. This block sets no Windup
            // or WindupPull, so those members keep whatever StandStyleDef gives them without an
            // initializer.
            Style = new StandStyleDef
            {
                Size = 1.04f,
                IdleOffsetX = -0.9f, IdleOffsetY = 0.82f,
                Bob = 0.080f, BobHz = 0.382f,
                Drift = 0.050f, DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.90f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.50f,
                HeadLook = 0.30f, HeadMax = 18f,
                LeanStrike = 16f, LeanRush = 12f,
                RushOffsetX = 1.15f, RushOffsetY = 0.30f,
                RushRate = 7f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.28f, GhostAlpha = 0.55f,
                GestureTime = 0.7f,
                Reach = 0f,
                Ghosts = 4,
            };

            // Each clip's float array splits into records of 17 values plus 6 for every listed
            // part, and each record opens with a time from 0 to 1. gas lists one part, so it has
            // four records of 23 values at 0, 0.30, 0.75 and 1, which is 92 in all. grip lists two
            // parts, so it has five records of 29 at 0, 0.3, 0.5, 0.8 and 1. Adding a name to a
            // clip means adding six values to every record. In grip the sixth per-part value is -1
            // for fist_f and 1 for hand_f_open at 0.5 and 0.8, and 0 elsewhere.
            Clips = new[]
            {
                // GESTURE — the arms go to the gesture pose and the mist swells out and fades back.
                new StandClipDef("gas", false, 0f, 0, false, false, new[] { "mist" },
                    new[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.30f, 2f, 1f, 0f, -30f, -10f, 1f, 0f, -150f, -170f, 10f, 10f, 0f, 0.1f, 0f, 1.05f, 1f, 0f, 0f, 0f, 0.8f, 0.8f, 0.8f, 0.75f, 3f, 1f, 0f, -28f, -8f, 1f, 0f, -152f, -172f, 9f, 9f, 0f, 0.08f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1.4f, 1.3f, 0.9f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1.8f, 1.6f, 0f }),

                // CHAMBER — the front arm draws back, the fist gives way to the open hand, then it settles.
                new StandClipDef("grip", false, 0f, 0, true, false, new[] { "fist_f", "hand_f_open" },
                    new[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f, 0f, -120f, 60f, 1f, 0f, -80f, -40f, 10f, 4f, -0.10f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.5f, 1f, 1f, 1f, 4f, 8f, 1f, 0f, -130f, -100f, -20f, -4f, 0.30f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.8f, 3f, 1f, 1f, 0f, 20f, 1f, 0f, -128f, -98f, -16f, -3f, 0.26f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
