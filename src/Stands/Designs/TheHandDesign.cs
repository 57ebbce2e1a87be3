/*
 * Fills in a second stand design the same way, all in the constructor: parts with their placement
 * and motion numbers, idle and gesture poses, strike and chamber angles, a style block and one
 * clip. The clip reaches into the part list by the name palm_glow, and the parts reach each other
 * by array position. Both links break if entries are renamed or reordered.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // "The Hand" — a brawler with two legs, two arms, a head, a towel and a glowing palm.
    [StandDesign]
    internal sealed class TheHandDesign : StandDesign
    {
        public TheHandDesign()
        {
            // Atlas is stand_ plus Key, the same pattern the other designs use.
            Key = "the_hand";
            JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "The Hand" };
            Atlas = "stand_the_hand";

            // Non-negative second arguments are array positions: 3 is torso, 4 arm_b_upper, 5
            // arm_b_lower, 11 arm_f_upper and 12 arm_f_lower. palm_glow and fist_f both hang off
            // 12, and palm_glow sits at fist_f's start (0.31, -0.01). The two legs share their
            // third motion group. They differ in the first group (2 with phase 0.45 for leg_far,
            // 2.4 with 0.2 for leg_near) and in the second group (-3 and 7 versus -5 and 10). The
            // integer after the flag is 17 to 19 for the front arm and 15 for the head, matching
            // the note that the front arm is drawn over the head.
            Parts = new[]
            {
                // the towel end flying behind his head
                Part("towel_back", -1, -0.28f, 0.86f, 0f, 0f, false, 3, true,
                    new[] { 0f, 3f, 0.40f, 0f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 2f, 0.30f, 0.85f, 30f }, 221, 291, 43, 66, 0.82233f, 0.84667f, 128, 60, 216, 39, 50, 0.67128f, 0.72880f, 64),

                // ---- far leg / near leg / torso ----
                Part("leg_far", -1, 0.12f, -0.02f, 0f, 0f, false, 4, true,
                    new[] { 0f, 2f, 0.30f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 198, 368, 54, 140, 0.43630f, 0.83743f, 128, 4, 274, 44, 83, 0.46091f, 0.76048f, 64),
                Part("leg_near", -1, -0.11f, -0.02f, 0f, 0f, false, 5, true,
                    new[] { 0f, 2.4f, 0.30f, 0.2f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 132, 366, 58, 142, 0.57103f, 0.82563f, 128, 459, 424, 46, 84, 0.54478f, 0.75143f, 64),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new[] { 7f, 1.0f, 0.33f, 0f, 0f }, 4, 365, 120, 143, 0.51000f, 0.13846f, 128, 260, 419, 77, 89, 0.50779f, 0.21236f, 64),

                // the rear arm, chained off the shoulder
                Part("arm_b_upper", 3, -0.33f, 0.73f, -0.33f, 0.34f, true, 11, true,
                    StandDesign.NoMotion, 345, 419, 49, 89, 0.46857f, 0.75551f, 128, 272, 295, 42, 62, 0.47571f, 0.68742f, 64),
                Part("arm_b_lower", 4, -0.33f, 0.34f, -0.33f, -0.02f, true, 12, true,
                    StandDesign.NoMotion, 104, 278, 39, 79, 0.48615f, 0.77620f, 128, 410, 300, 37, 57, 0.48595f, 0.69579f, 64),
                Part("fist_b", 5, -0.33f, -0.02f, -0.33f, -0.185f, true, 13, true,
                    StandDesign.NoMotion, 48, 170, 41, 35, 0.46244f, 0.77829f, 128, 97, 170, 38, 35, 0.47316f, 0.64629f, 64),
                Part("pad_b", 3, -0.33f, 0.73f, 0f, 0f, false, 14, true,
                    StandDesign.NoMotion, 170, 218, 53, 48, 0.54642f, 0.29667f, 128, 376, 225, 44, 41, 0.52227f, 0.38098f, 64),

                // the head
                Part("head", 3, 0.02f, 0.86f, 0f, 0f, false, 15, true,
                    StandDesign.NoMotion, 151, 286, 62, 71, 0.46387f, 0.15324f, 128, 4, 213, 48, 53, 0.47667f, 0.27245f, 64),

                // ---- the towel ----
                Part("towel", 3, 0f, 0.90f, 0f, 0f, false, 16, true,
                    StandDesign.NoMotion, 209, 182, 81, 23, 0.49630f, 0.39130f, 128, 143, 176, 58, 29, 0.49310f, 0.46552f, 64),
                Part("towel_front", 3, 0.20f, 0.90f, 0f, 0f, false, 16, true,
                    new[] { 0f, 2f, 0.40f, 0.3f, 0f, 2f, -3f, 2f, 10f, 0f, 8f, 2.2f, 0.32f, 0.8f, 22f }, 372, 298, 30, 59, 0.49333f, 0.88136f, 128, 283, 219, 32, 47, 0.49688f, 0.74468f, 64),

                // the front arm, drawn over the head
                Part("arm_f_upper", 3, 0.31f, 0.74f, 0.31f, 0.35f, true, 17, true,
                    StandDesign.NoMotion, 402, 419, 49, 89, 0.46694f, 0.75865f, 128, 322, 295, 42, 62, 0.47476f, 0.68968f, 64),
                Part("arm_f_lower", 11, 0.31f, 0.35f, 0.31f, -0.01f, true, 18, true,
                    StandDesign.NoMotion, 56, 277, 40, 80, 0.49700f, 0.77000f, 128, 455, 300, 37, 57, 0.49838f, 0.68947f, 64),
                Part("fist_f", 12, 0.31f, -0.01f, 0.31f, -0.21f, true, 19, true,
                    StandDesign.NoMotion, 231, 218, 44, 48, 0.42909f, 0.82333f, 128, 428, 225, 39, 41, 0.46000f, 0.68927f, 64),

                // palm glow — faded in by the erase clip
                Part("palm_glow", 12, 0.31f, -0.01f, 0f, 0f, false, 21, true,
                    new[] { 9f, 0f, 0f, 0f, 0f }, 4, 169, 36, 36, 0.49667f, 0.84778f, 128, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pad_f", 3, 0.31f, 0.74f, 0f, 0f, false, 22, true,
                    StandDesign.NoMotion, 107, 217, 55, 49, 0.43418f, 0.29633f, 128, 323, 224, 45, 42, 0.45422f, 0.38714f, 64),
            };

            // Here the second angle of each arm is positive: 40 at idle, and 80 and 44 in the
            // gesture. The erase clip does not repeat these Gesture numbers; its first peak uses
            // 118, 36 and -118, 34.
            Idle = StandDesign.MakePose(true, -60f, 40f, true, -102f, 40f, -4f, 0f);
            Gesture = StandDesign.MakePose(true, 30f, 80f, true, -110f, 44f, 4f, 4f);
            SetStrikeBack(-122f, 24f);
            SetChamber(-150f, 60f);

            // Of the three designs, only this one sets Windup and WindupPull. Its rush values
            // differ from TheGratefulDeadDesign's in LeanRush 11, RushRate 7.5, RushSpread 0.40,
            // GhostLife 0.32 and Ghosts 5.
            Style = new StandStyleDef
            {
                Size = 1.06f,
                IdleOffsetX = -0.85f, IdleOffsetY = 0.70f,
                Bob = 0.080f, BobHz = 0.382f,
                Drift = 0.050f, DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.90f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.50f,
                HeadLook = 0.30f, HeadMax = 18f,
                LeanStrike = 16f, LeanRush = 11f,
                RushOffsetX = 1.15f, RushOffsetY = 0.30f,
                RushRate = 7.5f, RushSpread = 0.40f, RushReach = 1f,
                GhostLife = 0.32f, GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0f,
                Windup = 0.16f, WindupPull = 0.2f,
                Ghosts = 5,
            };

            // erase lists only palm_glow, so each record is 17 + 6 = 23 values, at times 0, 0.32,
            // 0.55, 0.78 and 1. palm_glow's sixth per-part value is 0 in the first and last
            // records and 1 in the three between. The first and last records share their opening
            // 17 values, so the clip ends where it started.
            Clips = new[]
            {
                // GESTURE — the palm lights up while the arms swing up and then back through a sweep.
                new StandClipDef("erase", false, 0f, 0, true, false, new[] { "palm_glow" },
                    new[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.32f, 2f, 1f, 1f, 118f, 36f, 1f, 0f, -118f, 34f, 10f, 6f, -0.08f, 0.04f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.55f, 1f, 1f, 1f, -6f, -4f, 1f, 0f, -128f, 24f, -18f, -4f, 0.22f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.78f, 2f, 1f, 1f, -72f, -54f, 1f, 0f, -120f, 30f, -14f, -3f, 0.16f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
