/*
 * One hovering design with no arm rig: every Part call passes a false flag and zero second
 * coordinates, and Idle and Gesture are built with both flags false. It fills the same inherited
 * StandDesign state as the other designs, except that it never calls SetStrikeBack or SetChamber.
 * torso, at position 3, is the parent of fin_top, antenna and lens, and flare hangs from lens at
 * position 6. The rings, tail, bottom fin and torso are roots. Its three clips use the same
 * packing as elsewhere: a 17-value shared block plus six values per listed part.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Armature for Manhattan Transfer: a hovering body framed by a back and a
    /// front ring, with a lens and a flare that light up in the relay clip.
    /// It declares no arm poses.
    /// </summary>
    [StandDesign]
    internal sealed class ManhattanTransferDesign : StandDesign
    {
        public ManhattanTransferDesign()
        {
            Key = "manhattan_transfer";
            JojoPart = "Part 6: Stone Ocean";
            Titles = new[] { "Manhattan Transfer" };
            Atlas = "stand_manhattan_transfer";
            // ring_back, antenna, flare and ring_front have an all-zero second group of seven
            // numbers. The two rings share a 140 by 25 size and hold the lowest and highest values
            // after the flag, 2 and 14.
            Parts = new[]
            {
                Part("ring_back", -1, 0f, 0f, 0f, 0f, false,  2, true,
                    new float[] { 3f, 0f, 0f, 0f, 0f, 1f, 0f, 0.015f, 0.6f, 0f },
                    4, 276, 140, 25,  0.5f, 0.216f, 128f,
                    0, 0, 0, 0,  0f, 0f, 0f),
                Part("tail",      -1, -0.42f, 0f, 0f, 0f,  false,  3, true,
                    new float[] { 0f, 8f, 0.6f, 0f, 0f, 2f, -6f, 2f, 20f, 0f, 8f, 2.4f, 0.3f, 0.8f, 30f },
                    152, 251, 32, 17,  0.8825f, 0.61176f, 128f,
                    206, 324, 33, 26,  0.68545f, 0.54615f, 64f),
                Part("fin_bot",   -1, -0.08f, -0.24f, 0f, 0f,  false,  4, true,
                    new float[] { 0f, 4f, 0.8f, 0.5f, 0f, 8f, 2.8f, 0.4f, 0.6f, 18f },
                    57, 311, 45, 39,  0.728f, 0.81231f, 128f,
                    158, 313, 40, 37,  0.622f, 0.67135f, 64f),
                Part("torso",     -1, 0f, 0f,  0f, 0f,    false, 10, true,
                    new float[] { 0f, 2f, 0.35f, 0f, 0f }, 4, 425, 112, 83,  0.54464f, 0.4988f, 128f,
                    4, 358, 73, 59,  0.53425f, 0.50339f, 64f),
                Part("fin_top",    3, -0.08f, 0.24f, 0f, 0f,  false, 11, true,
                    new float[] { 0f, 4f, 0.8f, 0f, 0f, 8f, 2.8f, 0.4f, 0.6f, 18f },
                    4, 309, 45, 41,  0.728f, 0.17366f, 128f,
                    110, 312, 40, 38,  0.622f, 0.33053f, 64f),
                Part("antenna",    3, -0.4f, 0.04f, 0f, 0f,   false,  9, true,
                    new float[] { 2f, -5f, 3f, 18f, 0f, 8f, 2.2f, 0.3f, 0.8f, 30f }, 144, 367, 51, 50,  0.91765f, 0.0904f, 128f,
                    0, 0, 0, 0,  0f, 0f, 0f),
                Part("lens",       3, 0.22f, 0f,   0f, 0f,    false, 12, true,
                    new float[] { 4f, 0.015f, 0.7f, 0f, 0f }, 85, 366, 51, 51,  0.49333f, 0.49804f, 128f,
                    203, 374, 43, 43,  0.49023f, 0.50465f, 64f),
                Part("flare",      6, 0.22f, 0f,    0f, 0f,   false, 13, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f, 3f, 90f, 0f, 0f, 0f }, 124, 432, 87, 76,  0.4731f, 0.50526f, 128f,
                    0, 0, 0, 0,  0f, 0f, 0f),
                Part("ring_front", -1, 0f, 0f, 0f, 0f,    false, 14, true,
                    new float[] { 1f, 0f, 0.015f, 0.6f, 0f }, 4, 243, 140, 25,  0.5f, 0.776f, 128f,
                    0, 0, 0, 0,  0f, 0f, 0f),
            };

            // Idle and Gesture differ only in the seventh argument, which is -8 in Gesture.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, -8f, 0f);

            // Reach is 0.4 here against 0 in the other two designs, Ghosts is 4 rather than 5, and
            // neither Windup nor WindupPull is assigned.
            Style = new StandStyleDef
            {
                Size = 0.8f, IdleOffsetX = -0.4f, IdleOffsetY = 1.35f,
                Bob = 0.1f, BobHz = 0.5f, Drift = 0.08f, DriftHz = 0.3f, Breathe = 0.015f,
                Follow = 6f, FollowPose = 7f, ChestX = 0f, ChestY = 0f, Alpha = 0.92f,
                AlphaPose = 0.97f, Glow = 0.32f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 10f, LeanRush = 6f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0.4f,
                Ghosts = 4,
            };

            // hover is the only clip whose first flag is true, with 2 and 4 after it. Listing no
            // parts, it packs 17 values per keyframe and returns to its start values at 1. relay
            // packs 29 values per keyframe: flare's pair moves 1, 1.3, 0.8, 1, and ring_front's
            // third value dips to -10 at 0.55. summon packs 23 values per keyframe and opens with
            // -180 in its shared block.
            Clips = new[]
            {
                new StandClipDef("hover", true, 2f, 4, false, false,
                    new string[] { },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f,
                        0.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f, 0.04f, 0f, 1f, 1f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f
                    }),
                new StandClipDef("relay", false, 0f, 4, false, false,
                    new[] { "flare", "ring_front" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.2f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -14f, 0f, -0.18f, 0.02f, 0f, 1.12f, 1f, 0f, 0f, 0f, 1.3f, 1.3f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.55f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 0f, 0.04f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0.8f, 0.8f, 0.6f, 0f, 0f, -10f, 1f, 1f, 0f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),
                new StandClipDef("summon", false, 0f, 0, false, false,
                    new[] { "flare" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.3f, 1.2f, -180f, 0.4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.45f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -10f, 0f, 0f, 0.1f, 0f, 1.1f, 1f, 0f, 0f, 0f, 1f, 1f, 0.8f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),
            };
        }
    }
}
