/*
 * Defines Jumpin' Jack Flash by filling inherited StandDesign members in the constructor: identity
 * strings, fourteen parts, idle and gesture poses, strike-back and chamber angles, a style block
 * and two clips. Pack, both legs, torso, bolt and pebble have no parent. Everything else hangs
 * from the torso at index 3, directly or through the arm chains and the head. The zero_g clip
 * names bolt and pebble, and summon names no parts at all.
 */
using Sirenix.Serialization;
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // Jumpin' Jack Flash - Stone Ocean. Parts by index:
    //  0 pack 1 leg_far 2 leg_near 3 torso 4 arm_b_upper 5 arm_b_lower 6 fist_b 7 head
    //  8 hose 9 arm_f_upper 10 arm_f_lower 11 fist_f 12 bolt 13 pebble.
    // The bolt (12) and the pebble (13) float free of the body.
    [StandDesign]
    internal sealed class JumpinJackFlashDesign : StandDesign
    {
        public JumpinJackFlashDesign()
        {
            // The atlas name follows the key with a stand_ prefix: jumpin_jack_flash becomes
            // stand_jumpin_jack_flash.
            Key = "jumpin_jack_flash";
            JojoPart = "Part 6: Stone Ocean";
            Titles = new[] { "Jumpin' Jack Flash" };
            Atlas = "stand_jumpin_jack_flash";
            // The pack and both legs sit before the torso, but because their parent is -1 nothing
            // needs renumbering. Every child still points at an earlier index, such as hose at 7
            // (head) and fist_f at 10. The arm chains join end to end: arm_f_upper runs from (0.3,
            // 0.73) to (0.3, 0.36), arm_f_lower picks up at (0.3, 0.36) and ends at (0.3, 0.02),
            // where fist_f starts. Bolt and pebble each carry three five-number motion blocks.
            // Bolt, pebble and hose pass zeros for the whole second region group.
            Parts = new[]
            {
                Part("pack", -1, -0.3f, 0.6f, 0f, 0f, false, 2, true, new[] { 7f, 1f, 0.25f, 0f, 0f }, 253, 396, 60, 112, 0.64667f, 0.58571f, 128f, 291, 282, 47, 73, 0.59362f, 0.56575f, 64f),
                Part("leg_far", -1, 0.11f, -0.02f, 0f, 0f, false, 4, true, new[] { 0f, 4f, 0.2f, 0.45f, 0f, 2f, -4f, 2f, 10f, 0f, 8f, 1.8f, 0.35f, 0.7f, 16f }, 75, 368, 52, 140, 0.44769f, 0.84457f, 128f, 140, 271, 43, 84, 0.46837f, 0.76929f, 64f),
                Part("leg_near", -1, -0.11f, -0.02f, 0f, 0f, false, 5, true, new[] { 0f, 4.5f, 0.2f, 0.2f, 0f, 2f, -5f, 2f, 12f, 0f, 8f, 1.8f, 0.35f, 0.7f, 16f }, 4, 363, 63, 145, 0.62095f, 0.83614f, 128f, 84, 269, 48, 86, 0.56375f, 0.76302f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1.2f, 0.25f, 0f, 0f }, 135, 370, 110, 138, 0.51091f, 0.12899f, 128f, 4, 269, 72, 86, 0.50833f, 0.20233f, 64f),
                Part("arm_b_upper", 3, -0.32f, 0.72f, -0.32f, 0.35f, true, 11, true, NoMotion, 321, 421, 44, 87, 0.48273f, 0.75816f, 128f, 346, 294, 39, 61, 0.49026f, 0.6882f, 64f),
                Part("arm_b_lower", 4, -0.32f, 0.35f, -0.32f, 0.01f, true, 12, true, NoMotion, 191, 276, 42, 79, 0.50571f, 0.76709f, 128f, 4, 204, 38, 57, 0.50316f, 0.68947f, 64f),
                Part("fist_b", 5, -0.32f, 0.01f, -0.32f, -0.14f, true, 13, true, NoMotion, 136, 226, 38, 35, 0.48f, 0.71657f, 128f, 228, 226, 36, 35, 0.48944f, 0.61543f, 64f),
                Part("head", 3, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion, 425, 422, 72, 86, 0.48278f, 0.10326f, 128f, 440, 295, 53, 60, 0.4883f, 0.21567f, 64f),
                Part("hose", 7, 0.16f, 0.92f, 0f, 0f, false, 16, true, new[] { 8f, 2f, 0.35f, 0.6f, 14f }, 96, 212, 32, 49, 0.3025f, 0.86857f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("arm_f_upper", 3, 0.3f, 0.73f, 0.3f, 0.36f, true, 17, true, NoMotion, 373, 421, 44, 87, 0.49091f, 0.76138f, 128f, 393, 294, 39, 61, 0.49487f, 0.69049f, 64f),
                Part("arm_f_lower", 9, 0.3f, 0.36f, 0.3f, 0.02f, true, 18, true, NoMotion, 241, 277, 42, 78, 0.49048f, 0.76769f, 128f, 50, 205, 38, 56, 0.49474f, 0.68643f, 64f),
                Part("fist_f", 10, 0.3f, 0.02f, 0.3f, -0.13f, true, 19, true, NoMotion, 182, 226, 38, 35, 0.48947f, 0.72457f, 128f, 272, 226, 36, 35, 0.49444f, 0.61943f, 64f),
                Part("bolt", -1, 0.55f, 1.15f, 0f, 0f, false, 22, true, new[] { 5f, 0.1f, 0.08f, 0.13f, 0f, 3f, 40f, 0f, 0f, 0f, 8f, 1.4f, 0.3f, 0.8f, 30f }, 349, 245, 35, 16, 0.36f, 0.5f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pebble", -1, -0.7f, 0.05f, 0f, 0f, false, 1, true, new[] { 5f, 0.08f, 0.1f, 0.11f, 0.4f, 3f, -30f, 0f, 0f, 0f, 8f, 1.4f, 0.3f, 0.8f, 30f }, 316, 239, 25, 22, 0.464f, 0.50909f, 128f, 0, 0, 0, 0, 0f, 0f, 0f)
            };
            // Both poses set both flags true; the first two angle pairs swap from negative in Idle
            // to positive in Gesture, and the last pair goes from (6, 4) to (10, 10).
            Idle = MakePose(true, -55f, -10f, true, -125f, -150f, 6f, 4f);
            Gesture = MakePose(true, 25f, 50f, true, 150f, 125f, 10f, 10f);
            // Both strike-back angles are negative here, whereas Jail House Lock passes (-122,
            // 16).
            SetStrikeBack(-130f, -140f);
            SetChamber(-125f, 80f);
            // Matches Jail House Lock's block except for Size, Bob, BobHz, Drift, DriftHz,
            // LeanStrike, RushRate and GestureTime, and, unlike that block, it leaves WindupPull
            // unset.
            Style = new StandStyleDef
            {
                Size = 1.04f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.14f, BobHz = 0.22f, Drift = 0.09f,
                DriftHz = 0.15f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.50f, HeadLook = 0.30f, HeadMax = 18f,
                LeanStrike = 12f, LeanRush = 9f, RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 7.5f,
                RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.30f, GhostAlpha = 0.55f, GestureTime = 0.8f,
                Reach = 0f, Windup = 0.13f, Ghosts = 5
            };
            // Summon passes an empty name array while zero_g lists the two parts with no parent
            // besides the body pieces. Both clips pass false for every flag and 0 for the float
            // and int. Names must match the Part names exactly, and each data array is positional,
            // so one extra value shifts all that follow.
            Clips = new[]
            {
                new StandClipDef("zero_g", false, 0f, 0, false, false, new[] { "bolt", "pebble" }, new[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 4f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.2f,
                    2f, 1f, 0f, 30f, 60f, 1f, 0f, 150f, 120f, 12f, 12f, 0f, 0.1f, 0f,
                    1f, 1f, 0.3f, 0.2f, 0f, 1f, 1f, 0f, -0.3f, -0.1f, 0f, 1f, 1f, 0f, 0.6f,
                    3f, 1f, 0f, 26f, 56f, 1f, 0f, 154f, 124f, 10f, 10f, 0f, 0.25f, -200f,
                    1f, 1f, 0.5f, 0.35f, 0f, 1f, 1f, 0f, -0.5f, -0.2f, 0f, 1f, 1f, 0f, 0.85f,
                    2f, 1f, 0f, 20f, 50f, 1f, 0f, 150f, 120f, 8f, 8f, 0f, 0.15f, -360f, 1f,
                    1f, 0.3f, 0.2f, 0f, 1f, 1f, 0f, -0.3f, -0.1f, 0f, 1f, 1f, 0f, 1f, 3f,
                    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 4f, 0f, 0f, -360f, 1f, 1f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("summon", false, 0f, 0, false, false, new string[0], new[]
                {
                    0f, 3f, 1f, 0f, 30f, 60f, 1f, 0f, 150f, 120f, 10f, 8f, 0.2f, 0.9f, 60f,
                    0.5f, 0f, 0.45f, 2f, 1f, 0f, -20f, 20f, 1f, 0f, -140f, -150f, 8f, 6f, 0f,
                    0.1f, -8f, 1.04f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 4f,
                    0f, 0f, 0f, 1f, 1f
                })
            };
        }
    }
}
