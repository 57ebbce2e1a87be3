/*
 * Defines Justice in its constructor by assigning identity strings, ten parts, idle and gesture
 * poses, a style block and two clips to inherited StandDesign members. Back_mist, hand_far,
 * curtain and torso have no parent. The rest hang from the torso or from each other, such as jaw
 * from head at 6 and strings from hand_near at 8. Unlike the two Stone Ocean designs, it has no
 * chained arm segments and calls neither SetStrikeBack nor SetChamber. Its two region groups end
 * in 96 and 48 rather than 128 and 64.
 */
using Sirenix.Serialization;
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // Justice - Stardust Crusaders. Parts by index:
    //  0 back_mist 1 hand_far 2 curtain 3 torso 4 wisp_a 5 wisp_b 6 head 7 jaw
    //  8 hand_near 9 strings.
    // The strings (9) hang from the near hand (8).
    [StandDesign]
    internal sealed class JusticeDesign : StandDesign
    {
        public JusticeDesign()
        {
            // Key and atlas follow the same stand_ prefix pattern: justice becomes stand_justice.
            Key = "justice";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Justice" };
            Atlas = "stand_justice";
            // Every flag is false and every second coordinate pair is (0, 0), since no part here
            // chains to another segment. Back_mist and strings pass zeros for the whole second
            // region group. Wisp_a and wisp_b pass the same integer, 11, after the flag, so that
            // value is not unique per part. Parent indices still point only at earlier entries, so
            // reordering needs the same renumbering as the other designs.
            Parts = new[]
            {
                Part("back_mist", -1, 0f, 1f, 0f, 0f, false, 1, true, new[] { 0f, 3f, 0.18f, 0f, 0f, 6f, 0.2f, 0.3f, 0f, 0f }, 150, 337, 190, 171, 0.52211f, 0.43509f, 96f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("hand_far", -1, -0.5f, 0.78f, 0f, 0f, false, 3, true, new[] { 1f, 0.04f, 0.06f, 0.27f, 0.4f, 0f, 6f, 0.23f, 0.2f, 0f, 8f, 2f, 0.4f, 0.6f, 18f }, 213, 173, 83, 31, 0.38795f, 0.58968f, 96f, 304, 175, 55, 29, 0.42f, 0.53931f, 48f),
                Part("curtain", -1, 0f, 0.2f, 0f, 0f, false, 5, true, new[] { 0f, 3f, 0.3f, 0f, 0f, 2f, -6f, 3f, 14f, 0f, 8f, 1.8f, 0.35f, 0.8f, 22f }, 95, 221, 120, 96, 0.55167f, 0.88125f, 96f, 397, 259, 74, 58, 0.54189f, 0.78103f, 48f),
                Part("torso", -1, 0f, 0.2f, 0f, 0f, false, 10, true, new[] { 7f, 1.6f, 0.22f, 0f, 0f }, 4, 325, 138, 183, 0.50145f, 0.15628f, 96f, 4, 212, 83, 105, 0.5012f, 0.1981f, 48f),
                Part("wisp_a", 3, -0.55f, 0.5f, 0f, 0f, false, 11, true, new[] { 0f, 8f, 0.25f, 0.3f, 0f, 2f, -10f, 4f, 22f, 0f, 8f, 1.8f, 0.33f, 0.85f, 28f }, 346, 251, 43, 66, 0.89302f, 0.91515f, 96f, 4, 157, 35, 47, 0.74857f, 0.79149f, 48f),
                Part("wisp_b", 3, 0.55f, 0.45f, 0f, 0f, false, 11, true, new[] { 0f, 7f, 0.21f, 0.6f, 0f, 2f, -8f, 3f, 18f, 0f, 8f, 1.9f, 0.33f, 0.85f, 26f }, 47, 158, 30, 46, 0.16667f, 0.88261f, 96f, 85, 168, 28, 36, 0.30357f, 0.75833f, 48f),
                Part("head", 3, 0.047f, 0.851f, 0f, 0f, false, 15, true, new[] { 7f, 1.2f, 0.2f, 0.3f, 0f }, 348, 401, 122, 107, 0.48944f, 0.08501f, 96f, 263, 250, 75, 67, 0.49141f, 0.1649f, 48f),
                Part("jaw", 6, -0.174f, 0.929f, 0f, 0f, false, 14, true, new[] { 0f, 2.5f, 0.19f, 0f, 0f }, 430, 177, 72, 27, 0.09022f, 0.79941f, 96f, 4, 122, 50, 27, 0.20496f, 0.64044f, 48f),
                Part("hand_near", 3, 0.62f, 0.62f, 0f, 0f, false, 18, true, new[] { 1f, 0.05f, 0.07f, 0.3f, 0f, 0f, 5f, 0.26f, 0f, 0f, 8f, 2f, 0.4f, 0.6f, 18f }, 121, 172, 84, 32, 0.38952f, 0.59125f, 96f, 367, 175, 55, 29, 0.42473f, 0.56759f, 48f),
                Part("strings", 8, 1.07f, 0.62f, 0f, 0f, false, 17, true, new[] { 9f, 0f, 0f, 0f, 0f, 0f, 4f, 0.8f, 0f, 0f }, 223, 221, 32, 96, 0.1225f, 0.93667f, 96f, 0, 0, 0, 0, 0f, 0f, 0f)
            };
            // Idle sets both flags false with all angles zero; Gesture changes only the final
            // pair, to (-8, 10).
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, -8f, 10f);
            // Compared with the other two designs, Reach is 1.1 instead of 0, Ghosts is 4 instead
            // of 5, Windup is 0.18 instead of 0.13, and Alpha and AlphaPose are lower at 0.8 and
            // 0.88.
            Style = new StandStyleDef
            {
                Size = 1.1f, IdleOffsetX = -1.15f, IdleOffsetY = 0.75f, Bob = 0.1f, BobHz = 0.22f, Drift = 0.08f,
                DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0.05f, ChestY = 1.1f,
                Alpha = 0.8f, AlphaPose = 0.88f, Glow = 0.30f, GlowPose = 0.50f, HeadLook = 0.35f, HeadMax = 16f,
                LeanStrike = 10f, LeanRush = 8f, RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8f,
                RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.7f,
                Reach = 1.1f, Windup = 0.18f, Ghosts = 4
            };
            // Puppet lists both hands, the jaw and the strings; summon lists only the jaw. These
            // names must match the Part names exactly, so a renamed part must also be renamed
            // here.
            Clips = new[]
            {
                new StandClipDef("puppet", false, 0f, 0, false, false, new[] { "hand_near", "hand_far", "jaw", "strings" }, new[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                    0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, -12f, -6f, 0.25f, 0.05f, 0f, 1.06f, 1f, 0.45f,
                    0.05f, -10f, 1f, 1f, 0f, 0.3f, 0.1f, 8f, 1f, 1f, 0f, 0f, 0f, -16f,
                    1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, 0.62f, 5f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, 8f, 10f, -0.05f, 0.1f, 0f, 1.1f, 1f, -0.15f,
                    0.2f, 24f, 1f, 1f, 0f, -0.1f, 0.15f, -14f, 1f, 1f, 0f, 0f, 0f, -22f,
                    1f, 1f, 0f, 0f, 0f, 0f, 1f, 0.75f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("summon", false, 0f, 0, false, false, new[] { "jaw" }, new[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 10f, -14f, -0.2f, -0.6f, 0f,
                    0.5f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.45f, 2f, 0f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, -6f, 8f, 0f, 0.1f, 0f, 1.1f, 0.95f, 0f, 0f, -14f, 1f, 1f,
                    0f, 0.75f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 4f, 0f, 0.05f,
                    0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f
                })
            };
        }
    }
}
