/*
 * Describes one stand as data: a parameterless constructor assigns identity strings, an atlas
 * name, fifteen sprite parts, idle and gesture poses, strike and chamber angles, a style block and
 * two clips to inherited members. Every value is a literal, so each instance is the same. Parts
 * refer to each other by array position and the clips refer to parts by name, so renaming or
 * reordering a part has to be matched in the clip data.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class KillerQueenDesign : StandDesign
    {
        public KillerQueenDesign()
        {
            Key = "killer_queen";
            JojoPart = "Part 4: Diamond is Unbreakable";
            // Three titles here against one in the King Crimson design, so the array is not tied
            // to a fixed count.
            Titles = new string[] { "Killer Queen", "Bites the Dust", "Thermal First Bomb" };
            Atlas = "stand_killer_queen";
            // After each name comes either -1 or the position of an earlier entry in this array:
            // arm_b_lower passes 4 (arm_b_upper), fist_b passes 5 (arm_b_lower) and fist_f passes
            // 10 (arm_f_lower). Inserting or moving an entry therefore means renumbering later
            // references. Motion arrays hold 15, 10 or 5 floats, or NoMotion. Every entry ends
            // with two groups of seven atlas values, closing with 128f and 64f. thumb_f and
            // hand_f_open share both reference 10 and the value 20.
            Parts = new StandPartDef[]
            {
                Part("leg_far", -1, 0.1f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 2f, 0.3f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    179, 370, 50, 138, 0.42f, 0.84957f, 128f, 159, 271, 42, 82, 0.45238f, 0.76976f, 64f),
                Part("leg_near", -1, -0.1f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 2.4f, 0.3f, 0.2f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    117, 369, 54, 139, 0.56296f, 0.84345f, 128f, 107, 270, 44, 83, 0.53864f, 0.76651f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.33f, 0f, 0f },
                    4, 361, 105, 147, 0.50667f, 0.13469f, 128f, 237, 417, 70, 91, 0.50143f, 0.20769f, 64f),
                Part("cloth", 2, 0f, 0f, 0f, 0f, false, 9, true, new[] { 2f, -5f, 2f, 14f, 0f, 8f, 2.4f, 0.35f, 0.8f, 22f },
                    209, 290, 63, 63, 0.49524f, 0.88571f, 128f, 51, 212, 49, 49, 0.49184f, 0.75306f, 64f),
                Part("arm_b_upper", 2, -0.29f, 0.72f, -0.29f, 0.34f, true, 11, true, NoMotion,
                    382, 423, 43, 85, 0.46698f, 0.76424f, 128f, 335, 293, 39, 60, 0.47538f, 0.69133f, 64f),
                Part("arm_b_lower", 4, -0.29f, 0.34f, -0.29f, -0.01f, true, 12, true, NoMotion,
                    55, 270, 44, 83, 0.50182f, 0.72675f, 128f, 428, 294, 39, 59, 0.50103f, 0.66373f, 64f),
                Part("fist_b", 5, -0.29f, -0.01f, -0.29f, -0.17f, true, 13, true, NoMotion,
                    308, 226, 38, 35, 0.47579f, 0.75771f, 128f, 400, 226, 36, 35, 0.48722f, 0.636f, 64f),
                Part("pad_b", 2, -0.29f, 0.72f, 0f, 0f, false, 14, true, NoMotion,
                    100, 162, 41, 32, 0.56293f, 0.3425f, 128f, 54, 161, 38, 33, 0.52737f, 0.42364f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    315, 420, 59, 88, 0.45356f, 0.12364f, 128f, 280, 292, 47, 61, 0.46553f, 0.22852f, 64f),
                Part("arm_f_upper", 2, 0.27f, 0.73f, 0.27f, 0.35f, true, 17, true, NoMotion,
                    433, 423, 42, 85, 0.47048f, 0.76753f, 128f, 382, 293, 38, 60, 0.48368f, 0.69367f, 64f),
                Part("arm_f_lower", 9, 0.27f, 0.35f, 0.27f, 0f, true, 18, true, NoMotion,
                    4, 269, 43, 84, 0.50605f, 0.72143f, 128f, 4, 202, 39, 59, 0.49692f, 0.65763f, 64f),
                Part("fist_f", 10, 0.27f, 0f, 0.27f, -0.16f, true, 19, true, NoMotion,
                    354, 226, 38, 35, 0.46737f, 0.76571f, 128f, 444, 226, 36, 35, 0.48278f, 0.64f, 64f),
                Part("thumb_f", 10, 0.27f, 0f, 0f, 0f, false, 20, true, new[] { 9f, 0f, 0f, 0f, 0f },
                    149, 163, 49, 31, 0.36245f, 0.73548f, 128f, 4, 161, 42, 33, 0.41381f, 0.61818f, 64f),
                Part("hand_f_open", 10, 0.27f, 0f, 0f, 0f, false, 20, true, new[] { 9f, 0f, 0f, 0f, 0f },
                    108, 213, 44, 48, 0.42636f, 0.80833f, 128f, 160, 220, 39, 41, 0.45846f, 0.68049f, 64f),
                Part("pad_f", 2, 0.27f, 0.73f, 0f, 0f, false, 21, true, NoMotion,
                    207, 226, 45, 35, 0.41689f, 0.34971f, 128f, 260, 226, 40, 35, 0.447f, 0.432f, 64f)
            };
            // Gesture's four angles (-40, 80, -104, 34) reappear in the click clip's second
            // keyframe, so edit the two together to keep them aligned.
            Idle = MakePose(true, -62f, 72f, true, -98f, 22f, -2f, 2f);
            Gesture = MakePose(true, -40f, 80f, true, -104f, 34f, -3f, 4f);
            SetStrikeBack(-118f, 20f);
            SetChamber(-132f, 92f);
            // Windup and WindupPull are not set here, unlike the King Crimson style, so they keep
            // StandStyleDef's own initial values.
            Style = new StandStyleDef
            {
                Size = 1f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f,
                DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 12f, LeanRush = 9f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8.5f, RushSpread = 0.38f, RushReach = 1f,
                GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 0f, Ghosts = 5
            };
            // Each float array reads as keyframes 17 values wide plus 6 per listed part name, with
            // each frame led by a time from 0 to 1. Both clips name two parts, giving 29-value
            // frames: click has five, at 0, 0.3, 0.5, 0.8 and 1, and touch has four, at 0, 0.35,
            // 0.7 and 1. Adding or dropping a name changes the width every frame needs. In both
            // clips the first and last frames match apart from their times.
            Clips = new StandClipDef[]
            {
                new StandClipDef("click", false, 0f, 0, false, false, new[] { "fist_f", "thumb_f" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0.3f, 2f, 1f, 0f, -40f, 80f, 1f, 0f, -104f, 34f, -2f, 6f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.5f, 1f, 1f, 0f, -44f, 74f, 1f, 0f, -104f, 34f, -6f, -6f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, -25f, 1f, 1f, 1f, 0.8f, 3f,
                    1f, 0f, -42f, 78f, 1f, 0f, -104f, 34f, -4f, -2f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("touch", false, 0f, 0, true, false, new[] { "fist_f", "hand_f_open" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0.35f, 2f, 1f, 1f, -14f, -6f, 1f, 0f, -110f, 40f, -12f, -4f, 0.16f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.7f, 3f, 1f, 1f, -10f, -4f, 1f, 0f, -110f, 40f, -11f, -4f, 0.18f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                })
            };
        }
    }
}
