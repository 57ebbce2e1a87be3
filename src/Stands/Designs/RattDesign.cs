/*
 * Defines the Ratt stand as data in one parameterless constructor. It sets identity strings, a
 * seven-part layout of four root legs plus a torso, head and flash chain, two poses, a style block
 * and two clips. Unlike the humanoid designs it has no arm parts and calls neither SetStrikeBack
 * nor SetChamber.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class RattDesign : StandDesign
    {
        public RattDesign()
        {
            Key = "ratt"; JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Ratt" }; Atlas = "stand_ratt";

            // References by index: head names 4 (torso) and flash names 5 (head), while the four
            // legs and the torso are roots at -1. The legs' motion arrays differ only in their
            // fourth value, 0, 0.25, 0.5 and 0.75. Flash's 64f rectangle group is all zeros.
            Parts = new StandPartDef[]
            {
                // ---- first leg ----------------------------------------
                Part("leg_0", -1, -.26f, -.06f, 0f, 0f, false, 3, true,
                    new float[] { 0f, 6f, 0.9f, 0f, 0f, 8f, 3f, 0.4f, 0.6f, 14f },
                    214, 209, 34, 43, 0.82118f, 0.86326f, 128f, 105, 132, 34, 39, 0.66059f, 0.70667f, 64f),
                // ---- second leg ---------------------------------------
                Part("leg_1", -1, -.10f, -.08f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 6f, 0.9f, 0.25f, 0f, 8f, 3f, 0.4f, 0.6f, 14f },
                    46, 128, 22, 43, 0.7f, 0.85023f, 128f, 189, 132, 28, 39, 0.57857f, 0.69949f, 64f),
                // ---- third leg ----------------------------------------
                Part("leg_2", -1, .10f, -.08f, 0f, 0f, false, 3, true,
                    new float[] { 0f, 6f, 0.9f, 0.5f, 0f, 8f, 3f, 0.4f, 0.6f, 14f },
                    76, 128, 21, 43, 0.28571f, 0.85023f, 128f, 4, 81, 28, 39, 0.41071f, 0.69949f, 64f),
                // ---- fourth leg ---------------------------------------
                Part("leg_3", -1, .26f, -.06f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 6f, 0.9f, 0.75f, 0f, 8f, 3f, 0.4f, 0.6f, 14f },
                    4, 128, 34, 43, 0.19059f, 0.86326f, 128f, 147, 132, 34, 39, 0.34529f, 0.70667f, 64f),
                // ---- torso --------------------------------------------
                Part("torso", -1, 0f, 0.10f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 2f, 0.7f, 0f, 0f },
                    4, 179, 118, 73, 0.52712f, 0.46027f, 128f, 130, 198, 76, 54, 0.52105f, 0.47778f, 64f),
                // ---- head ---------------------------------------------
                Part("head", 4, .18f, .22f, 0f, 0f, false, 12, true, NoMotion,
                    40, 86, 107, 34, 0.13308f, 0.41059f, 128f, 155, 86, 71, 34, 0.22f, 0.45529f, 64f),
                // ---- muzzle flash -------------------------------------
                Part("flash", 5, .86f, .22f, 0f, 0f, false, 13, true,
                    new float[] { 9f, 0f, 0f, 0f, 0f },
                    4, 53, 29, 20, 0.1131f, 0.498f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
            };

            // Both booleans are false and every angle-position argument is zero. Only Gesture's
            // last pair (8, 14) is nonzero.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 8f, 14f);

            // Size 0.62 is the smallest among these designs. Reach 0.6 is the only nonzero Reach
            // among them, and LeanStrike and LeanRush are the only negative ones. Properties not
            // named, such as Windup, keep StandStyleDef's initial values.
            Style = new StandStyleDef
            {
                Size = 0.62f, IdleOffsetX = -0.95f, IdleOffsetY = 0.5f,
                Bob = 0.04f, BobHz = 0.6f, Drift = 0.03f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 12f, FollowPose = 22f, ChestX = 0.2f, ChestY = 0.22f,
                Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.9f, HeadMax = 40f,
                LeanStrike = -8f, LeanRush = -4f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.5f,
                Reach = 0.6f,
                Ghosts = 4,
            };

            // Plant lists no part names, so its rows are 17 floats (5 rows, 85 values). Fire lists
            // the part name "flash", so each row gains 6 values: 17 + 6 = 23 per row, 4 rows, 92
            // values. Changing the name list requires resizing every row to match.
            Clips = new[]
            {
                // -------- plant ----------------------------------------
                new StandClipDef("plant", false, 0f, 0, true, true, new string[0], new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f,
                    0.2f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 14f, 10f, -0.08f, 0.08f, 0f, 1f, 1f,
                    0.45f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -16f, -6f, 0.7f, 0.18f, 0f, 0.92f, 1f,
                    0.7f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, -2f, 0.4f, 0.04f, 0f, 1f, 1f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f,
                }),
                // -------- fire -----------------------------------------
                new StandClipDef("fire", false, 0f, 0, true, false, new[] { "flash" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0.15f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 8f, -0.06f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.5f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 2f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                }),
            };
        }
    }
}
