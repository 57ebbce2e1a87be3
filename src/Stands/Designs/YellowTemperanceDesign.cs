/*
 * All drawing and motion data for one Stand is assigned in the constructor to members inherited
 * from StandDesign: identity strings, an atlas name, ten named parts, two poses, a style block and
 * two clips. No logic runs here beyond building those values with the base helpers Part and
 * MakePose and the StandStyleDef and StandClipDef types. The [StandDesign] attribute marks the
 * class. The clips list parts by the same name strings used in Parts, so those names must be kept
 * matching.
 */
using StandverseCards.Core;

namespace StandverseCards.Stands.Designs
{
    /// <summary>YELLOW TEMPERANCE — a pair of floating pods with yellow bubbles.</summary>
    [StandDesign]
    internal sealed class YellowTemperanceDesign : StandDesign
    {
        public YellowTemperanceDesign()
        {
            // Key is the lowercase underscore form of the title.
            Key = "yellow_temperance";
            JojoPart = "Part 3: Stardust Crusaders";
            // Titles holds a single entry.
            Titles = new[] { "Yellow Temperance" };

            // Atlas is Key with a stand_ prefix.
            Atlas = "stand_yellow_temperance";
            // Each Part call takes a name, an integer, four floats, a bool, a second integer,
            // another bool and a float array, followed by two groups of seven numbers; the first
            // group ends in 128f and the second in 64f. The arrays come in three lengths: 15
            // values for pod_b and pod_f, 5 for head and speck, and 10 for the other six parts.
            Parts = new[]
            {
                Part("pod_b", -1, -0.5f, 0.32f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 8f, 0.27f, 0.4f, 0f, 2f, -10f, 4f, 22f, 0f, 8f, 1.9f, 0.32f, 0.85f, 30f },
                      4, 110,  75,  59, 0.86933f, 0.53831f, 128f,
                      4,  55,  55,  47, 0.74727f, 0.52936f,  64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 2f, 0.3f, 0f, 0f, 4f, 0.025f, 0.42f, 0f, 0f },
                      4, 352, 164, 156, 0.50122f, 0.37051f, 128f,
                      4, 249,  99,  95, 0.50101f, 0.39368f,  64f),
                Part("head", 1, 0f, 0.45f, 0f, 0f, false, 9, true,
                    new float[] { 7f, 2.5f, 0.27f, 0.2f, 0f },
                    111, 251, 112,  93, 0.49286f, 0.19785f, 128f,
                    102, 177,  73,  64, 0.49452f, 0.28438f,  64f),
                Part("bubble_a", 1, -0.12f, 0.05f, 0f, 0f, false, 12, true,
                    new float[] { 1f, 0f, 0.18f, 0.35f, 0f, 4f, 0.2f, 0.7f, 0f, 0f },
                    196,  30,  17,  17, 0.52f,    0.48235f, 128f,
                     74,  21,  26,  26, 0.49692f, 0.50385f,  64f),
                Part("bubble_b", 1, 0.12f, 0.35f, 0f, 0f, false, 12, true,
                    new float[] { 1f, 0.02f, 0.14f, 0.43f, 0.5f, 4f, 0.2f, 0.6f, 0.3f, 0f },
                    221,  33,  15,  14, 0.504f,   0.47143f, 128f,
                    108,  23,  25,  24, 0.4912f,  0.49167f,  64f),
                Part("pod_f", 1, 0.48f, 0.3f, 0f, 0f, false, 14, true,
                    new float[] { 0f, 7f, 0.31f, 0f, 0f, 2f, -8f, 4f, 20f, 0f, 8f, 2f, 0.32f, 0.85f, 28f },
                    127, 113,  79,  56, 0.10937f, 0.52143f, 128f,
                    108,  57,  57,  45, 0.22491f, 0.51333f,  64f),
                Part("pod_f_tip", 5, 0.93f, 0.16f, 0f, 0f, false, 14, true,
                    new float[] { 0f, 9f, 0.31f, 0.2f, 0f, 8f, 1.8f, 0.3f, 0.9f, 36f },
                     87, 112,  32,  57, 0.445f,   0.86456f, 128f,
                     67,  56,  33,  46, 0.47333f, 0.7313f,   64f),
                Part("drip_a", -1, -0.38f, -0.36f, 0f, 0f, false, 8, true,
                    new float[] { 1f, 0f, -0.08f, 0.5f, 0f, 8f, 2.4f, 0.4f, 0.5f, 20f },
                    141,  23,  20,  24, 0.478f,   0.73833f, 128f,
                      4,  18,  27,  29, 0.49185f, 0.59862f,  64f),
                Part("drip_b", -1, 0.34f, -0.38f, 0f, 0f, false, 8, true,
                    new float[] { 1f, 0f, -0.07f, 0.43f, 0.6f, 8f, 2.4f, 0.4f, 0.5f, 20f },
                    169,  25,  19,  22, 0.51158f, 0.82545f, 128f,
                     39,  19,  27,  28, 0.49481f, 0.62786f,  64f),
                Part("speck", -1, 0f, 0.2f, 0f, 0f, false, 6, true,
                    new float[] { 5f, 0.08f, 0.06f, 0.2f, 0f },
                      4, 177,  90,  64, 0.95778f, 0.05313f, 128f,
                    173,  61,  54,  41, 0.95556f, 0.05366f,  64f),
            };

            // Idle and Gesture differ only in their last two arguments: 0 and 0 for Idle, -10 and
            // 12 for Gesture.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, -10f, 12f);

            // Several settings come in base and Pose pairs, and each Pose value is set higher than
            // its base: Follow 10 against 22, Alpha 0.9 against 0.97, Glow 0.38 against 0.5.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -0.95f, IdleOffsetY = 0.45f,
                Bob = 0.06f, BobHz = 0.33f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0.1f, ChestY = 0.3f,
                Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.25f, HeadMax = 14f,
                LeanStrike = 18f, LeanRush = 10f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
                GhostLife = 0.24f, GhostAlpha = 0.55f,
                GestureTime = 0.6f, Reach = 0.8f,
                Windup = 0.2f, WindupPull = 0.22f, WindupLean = 12f,
                Ghosts = 4,
            };

            // Both clips drive the same three parts, pod_f, pod_f_tip and pod_b. They differ in
            // their leading arguments (4 and true for engulf, 2 and false for summon). Every row
            // in both tables is 35 values long. Engulf has six rows and summon four, and in each
            // table the first value of the rows climbs from 0 to 1.
            Clips = new[]
            {
                new StandClipDef("engulf", false, 0f, 4, true, false, new[] { "pod_f", "pod_f_tip", "pod_b" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -0.6f, -0.15f, 0f, 0.9f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.15f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -18f, -10f, -0.15f, -0.25f, 0f, 1.25f, 1f, 0f, 0f, 28f, 1.25f, 1.1f, 0f, 0f, 0f, 40f, 1f, 1f, 0f, 0f, 0f, -30f, 1.2f, 1f, 0f,
                        0.3f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 8f, 0f, -0.3f, 0f, 1.35f, 1f, 0f, 0f, -70f, 1.1f, 1f, 0f, 0f, 0f, -60f, 1f, 1f, 0f, 0f, 0f, 70f, 1.1f, 1f, 0f,
                        0.65f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, -6f, 0f, -0.28f, 0f, 1.3f, 1f, 0f, 0f, -70f, 1.1f, 1f, 0f, 0f, 0f, -60f, 1f, 1f, 0f, 0f, 0f, 70f, 1.1f, 1f, 0f,
                        0.85f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, -0.3f, 0f, 1.34f, 1f, 0f, 0f, -70f, 1.1f, 1f, 0f, 0f, 0f, -60f, 1f, 1f, 0f, 0f, 0f, 70f, 1.1f, 1f, 0f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -0.4f, -0.2f, 0f, 1f, 0.6f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    }),

                new StandClipDef("summon", false, 0f, 2, false, false, new[] { "pod_f", "pod_f_tip", "pod_b" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -0.4f, 0f, 0.4f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.3f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 6f, 0f, -0.3f, 0f, 1.2f, 0.75f, 0f, 0f, -70f, 1.1f, 1f, 0f, 0f, 0f, -60f, 1f, 1f, 0f, 0f, 0f, 70f, 1.1f, 1f, 0f,
                        0.65f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, -4f, 0f, -0.28f, 0f, 1.15f, 0.8f, 0f, 0f, -70f, 1.1f, 1f, 0f, 0f, 0f, -60f, 1f, 1f, 0f, 0f, 0f, 70f, 1.1f, 1f, 0f,
                        1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    }),
            };
        }
    }
}
