/*
 * Defines a humanoid stand design in its constructor, using literal data only. It sets the
 * identity strings, a nineteen-entry Parts array with a back and a front arm chain, poses,
 * strike-back and chamber values, a style block and two clips. Two extra front-hand sprites share
 * the front fist's attachment. Each clip pairs one of them with fist_f by name, so the part names,
 * their array positions and the clip lists have to change together.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class PaisleyParkDesign : StandDesign
    {
        public PaisleyParkDesign()
        {
            // The atlas name is this key with a "stand_" prefix.
            Key = "paisley_park";
            JojoPart = "Part 8: JoJolion";
            Titles = new[] { "Paisley Park" };
            Atlas = "stand_paisley_park";
            // Positions that other entries point to: 2 torso, 3 arm_b_upper, 4 arm_b_lower, 7
            // head, 12 arm_f_upper, 13 arm_f_lower. The chain values line up pairwise. For
            // example, arm_f_upper ends at (0.22, 0.37), where arm_f_lower starts; arm_f_lower
            // ends at (0.22, 0.04), where fist_f starts. point_f and hand_f_open copy fist_f's
            // parent 13, that start point and the value 20. pig_b1, pig_b2, hair_cap and pig_f all
            // pass 7 (head). The two back pigtail arrays differ only in their third, fourth,
            // twelfth and thirteenth values. Marker passes -1.
            Parts = new[]
            {
                Part("leg_far", -1, 0.08f, -0.02f, 0f, 0f, false, 4, true,
                    new[]
                    {
                        0f, 2f, 0.32f, 0.3f,
                        0f, 2f, -3f,
                        0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f
                    },
                    150, 371, 38, 137, 0.45895f, 0.87766f, 128f,
                    311, 426, 36, 82, 0.47833f, 0.79415f, 64f),
                Part("leg_near", -1, -0.08f, -0.02f, 0f, 0f, false, 5, true,
                    new[]
                    {
                        0f, 2.2f, 0.32f, 0f,
                        0f, 2f, -4f,
                        0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f
                    },
                    4, 368, 43, 140, 0.58047f, 0.87314f, 128f,
                    265, 425, 38, 83, 0.52579f, 0.79060f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new[]
                    {
                        7f, 1f, 0.36f, 0f, 0f
                    },
                    55, 370, 87, 138, 0.49655f, 0.14348f, 128f,
                    196, 422, 61, 86, 0.49344f, 0.21395f, 64f),
                Part("arm_b_upper", 2, -0.23f, 0.71f, -0.23f, 0.36f, true, 11, true, NoMotion,
                    355, 435, 32, 73, 0.49250f, 0.79014f, 128f,
                    195, 306, 33, 54, 0.49636f, 0.70074f, 64f),
                Part("arm_b_lower", 3, -0.23f, 0.36f, -0.23f, 0.03f, true, 12, true, NoMotion,
                    39, 293, 26, 67, 0.49077f, 0.80418f, 128f,
                    367, 309, 30, 51, 0.49600f, 0.70471f, 64f),
                Part("fist_b", 4, -0.23f, 0.03f, -0.23f, -0.10f, true, 13, true, NoMotion,
                    86, 199, 31, 31, 0.47613f, 0.73032f, 128f,
                    4, 197, 33, 33, 0.48121f, 0.61576f, 64f),
                Part("pad_b", 2, -0.23f, 0.71f, 0f, 0f, false, 14, true, NoMotion,
                    282, 205, 29, 25, 0.54345f, 0.34720f, 128f,
                    125, 200, 32, 30, 0.51187f, 0.44467f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    434, 441, 52, 67, 0.41846f, 0.16239f, 128f,
                    277, 309, 43, 51, 0.45070f, 0.28314f, 64f),
                Part("pig_b1", 7, -0.17f, 1.12f, 0f, 0f, false, 13, true,
                    new[]
                    {
                        0f, 4f, 0.4f, 0.2f,
                        0f, 2f, -5f, 3f, 14f, 0f, 8f, 2.2f, 0.32f, 0.85f, 30f
                    },
                    147, 301, 40, 59, 0.71100f, 0.81627f, 128f,
                    4, 238, 37, 47, 0.61405f, 0.70383f, 64f),
                Part("pig_b2", 7, -0.12f, 1.27f, 0f, 0f, false, 13, true,
                    new[]
                    {
                        0f, 4f, 0.36f, 0.6f,
                        0f, 2f, -5f, 3f, 14f, 0f, 8f, 2f, 0.30f, 0.85f, 30f
                    },
                    49, 241, 49, 44, 0.79265f, 0.75818f, 128f,
                    230, 246, 42, 39, 0.66476f, 0.64564f, 64f),
                Part("hair_cap", 7, 0f, 1.2f, 0f, 0f, false, 16, true, NoMotion,
                    73, 301, 66, 59, 0.50303f, 0.61695f, 128f,
                    443, 313, 50, 47, 0.50200f, 0.57872f, 64f),
                Part("pig_f", 7, 0.15f, 1.24f, 0f, 0f, false, 17, true,
                    new[]
                    {
                        0f, 3f, 0.4f, 0.4f,
                        0f, 2f, -4f, 2f, 10f, 0f, 8f, 2.4f, 0.35f, 0.8f, 25f
                    },
                    405, 310, 30, 50, 0.34667f, 0.81040f, 128f,
                    151, 243, 32, 42, 0.42812f, 0.68476f, 64f),
                Part("arm_f_upper", 2, 0.22f, 0.72f, 0.22f, 0.37f, true, 18, true, NoMotion,
                    395, 435, 31, 73, 0.49548f, 0.79397f, 128f,
                    236, 306, 33, 54, 0.49030f, 0.70333f, 64f),
                Part("arm_f_lower", 12, 0.22f, 0.37f, 0.22f, 0.04f, true, 19, true, NoMotion,
                    4, 293, 27, 67, 0.49481f, 0.80836f, 128f,
                    328, 309, 31, 51, 0.48968f, 0.70745f, 64f),
                Part("fist_f", 13, 0.22f, 0.04f, 0.22f, -0.09f, true, 20, true, NoMotion,
                    205, 200, 31, 30, 0.46323f, 0.73067f, 128f,
                    45, 198, 33, 32, 0.47515f, 0.60813f, 64f),
                Part("point_f", 13, 0.22f, 0.04f, 0f, 0f, false, 20, true,
                    new[]
                    {
                        9f, 0f, 0f, 0f, 0f
                    },
                    191, 244, 31, 41, 0.46323f, 0.80293f, 128f,
                    324, 247, 33, 38, 0.47515f, 0.67000f, 64f),
                Part("hand_f_open", 13, 0.22f, 0.04f, 0f, 0f, false, 20, true,
                    new[]
                    {
                        9f, 0f, 0f, 0f, 0f
                    },
                    106, 243, 37, 42, 0.41514f, 0.80762f, 128f,
                    280, 247, 36, 38, 0.44944f, 0.67000f, 64f),
                Part("pad_f", 2, 0.22f, 0.72f, 0f, 0f, false, 21, true, NoMotion,
                    244, 204, 30, 26, 0.41200f, 0.34462f, 128f,
                    165, 200, 32, 30, 0.45875f, 0.43267f, 64f),
                Part("marker", -1, 0.72f, 0.98f, 0f, 0f, false, 22, true,
                    new[]
                    {
                        1f, 0.07f, 0f, 0.5f,
                        0f, 5f, 0f,
                        0.05f, 0.25f, 0.2f, 4f, 0.05f, 0.5f, 0.25f, 0f
                    },
                    365, 251, 52, 34, 0.66077f, 0.50706f, 128f,
                    425, 251, 43, 34, 0.59721f, 0.50353f, 64f)
            };

            // Idle and Gesture both pass true for the first and fourth flags. They differ in the
            // remaining six numbers, for example -40f vs 14f for the second argument.
            Idle = MakePose(true, -40f, 10f, true, -100f, -70f, -1f, 2f);
            Gesture = MakePose(true, 14f, 22f, true, -110f, -60f, 3f, 10f);
            // Compared with Oasis, the strike-back pair is (-125, -30) rather than (-130, -95),
            // and the chamber pair is (-130, 80) rather than (-130, 85).
            SetStrikeBack(-125f, -30f);
            SetChamber(-130f, 80f);

            // Size is 0.98, the only one of the three designs not set to 1. Other unlisted
            // properties keep StandStyleDef's defaults.
            Style = new StandStyleDef
            {
                Size = 0.98f,
                IdleOffsetX = -0.82f,
                IdleOffsetY = 0.75f,
                Bob = 0.08f,
                BobHz = 0.382f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0.05f,
                ChestY = 0.55f,
                Alpha = 0.90f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 12f,
                LeanRush = 9f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 7.5f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.26f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0f,
                Ghosts = 4
            };

            // "point" names fist_f, point_f and marker, and "summon" names fist_f and hand_f_open.
            // Each alternate hand sprite is therefore listed only alongside fist_f. "summon"
            // passes false as its fifth argument, where every other clip in these designs passes
            // true. The float arrays are positional, so any added or removed value moves all later
            // ones.
            Clips = new[]
            {
                new StandClipDef("point", false, 0f, 0, true, false, new[] { "fist_f", "point_f", "marker" },
                    new[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.25f, 2f,
                        1f, 1f, -4f, 2f, 1f, 0f, -108f, -64f, 4f, 8f, 0.06f, 0.03f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.25f,
                        0f, 0f, 1.2f, 1.2f, 0f, 0.75f, 3f,
                        1f, 1f, -2f, 0f, 1f, 0f, -110f, -62f, 3f, 7f, 0.06f, 0.03f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.45f,
                        0f, 0f, 1.1f, 1.1f, 0f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),

                new StandClipDef("summon", false, 0f, 0, false, false, new[] { "fist_f", "hand_f_open" },
                    new[]
                    {
                        0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, -3f, 0f, 0f, -0.2f, 0f, 0.3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.45f, 2f,
                        1f, 0f, 20f, 70f, 1f, 0f, -100f, -60f, 4f, 10f, 0f, 0.1f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0.75f, 3f,
                        1f, 0f, 10f, 64f, 1f, 0f, -104f, -62f, 2f, 8f, 0f, 0.05f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    })
            };
        }
    }
}
