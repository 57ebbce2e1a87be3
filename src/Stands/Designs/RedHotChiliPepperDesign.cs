/*
 * Defines the Red Hot Chili Pepper stand as data in one parameterless constructor. It sets
 * identity strings, an eighteen-part layout with a two-piece tail, two arm chains and a spark on
 * each fist, two poses, strike and chamber settings, a style block and two clips. Both clips list
 * the two spark parts by name, and that makes their rows wider than a clip without names.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class RedHotChiliPepperDesign : StandDesign
    {
        public RedHotChiliPepperDesign()
        {
            Key = "red_hot_chili_pepper"; JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Red Hot Chili Pepper" }; Atlas = "stand_red_hot_chili_pepper";

            // Parents are array indices: tail_b names 0 (tail_a); spines, flap, the upper arms,
            // the pads and head name 4 (torso); the back chain runs 7, 8, 9, ending at spark_b,
            // and the front chain runs 13, 14, 15, ending at spark_f. Moving any entry breaks
            // these links. The two sparks are the only parts passing false in the boolean after
            // the depth number, and their 64f rectangle groups are all zeros.
            Parts = new StandPartDef[]
            {
                // ---- tail, behind everything ---------------------------
                Part("tail_a", -1, -.12f, -.02f, 0f, 0f, false, 2, true,
                    new float[] { 0f, 4f, 0.33f, 0f, 0f, 2f, -6f, 2f, 14f, 0f, 8f, 2f, 0.32f, 0.8f, 26f },
                    403, 307, 74, 57, 0.83568f, 0.74105f, 128f, 181, 229, 54, 46, 0.73f, 0.65478f, 64f),
                Part("tail_b", 0, -.50f, -.24f, 0f, 0f, false, 2, true,
                    new float[] { 0f, 8f, 0.33f, 0.2f, 0f, 8f, 1.8f, 0.3f, 0.88f, 32f },
                    276, 175, 74, 35, 0.89459f, 0.45943f, 128f, 358, 175, 54, 35, 0.77037f, 0.48686f, 64f),
                // ---- back (far) leg -----------------------------------
                Part("leg_far", -1, .09f, -.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2.2f, 0.33f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    63, 374, 46, 134, 0.45043f, 0.85254f, 128f, 102, 284, 40, 80, 0.4715f, 0.77025f, 64f),
                // ---- front (near) leg ----------------------------------
                Part("leg_near", -1, -.09f, -.02f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 2.6f, 0.33f, 0.2f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f },
                    4, 372, 51, 136, 0.58196f, 0.84735f, 128f, 449, 427, 42, 81, 0.5319f, 0.76691f, 64f),
                // ---- torso --------------------------------------------
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1.2f, 0.4f, 0f, 0f },
                    117, 376, 95, 132, 0.50737f, 0.13485f, 128f, 279, 425, 65, 83, 0.50154f, 0.20964f, 64f),
                // ---- the ridge of spines down the back -----------------
                Part("spines", 4, -.2f, .5f, 0f, 0f, false, 8, true, NoMotion,
                    220, 393, 51, 115, 0.77647f, 0.53739f, 128f, 150, 289, 43, 75, 0.65814f, 0.532f, 64f),
                // ---- flap ---------------------------------------------
                Part("flap", 4, 0f, -.06f, 0f, 0f, false, 11, true,
                    new float[] { 2f, -5f, 2f, 14f, 0f, 8f, 2.4f, 0.35f, 0.8f, 22f },
                    136, 224, 37, 51, 0.46486f, 0.84549f, 128f, 243, 232, 36, 43, 0.475f, 0.7107f, 64f),
                // ---- back arm -----------------------------------------
                Part("arm_b_upper", 4, -.28f, .70f, -.28f, .34f, true, 12, true, NoMotion,
                    53, 284, 41, 80, 0.4722f, 0.7675f, 128f, 4, 218, 38, 57, 0.47842f, 0.68772f, 64f),
                Part("arm_b_lower", 7, -.28f, .34f, -.28f, 0f, true, 13, true, NoMotion,
                    244, 291, 35, 73, 0.496f, 0.78521f, 128f, 50, 221, 35, 54, 0.49086f, 0.69741f, 64f),
                Part("fist_b", 8, -.28f, 0f, -.28f, -.16f, true, 14, true, NoMotion,
                    51, 172, 38, 38, 0.45684f, 0.78421f, 128f, 232, 174, 36, 36, 0.47722f, 0.65f, 64f),
                Part("pad_b", 4, -.28f, .70f, 0f, 0f, false, 15, true, NoMotion,
                    338, 234, 41, 41, 0.56976f, 0.22927f, 128f, 97, 172, 38, 38, 0.53105f, 0.36053f, 64f),
                Part("spark_b", 9, -.28f, -.16f, 0f, 0f, false, 15, false,
                    new float[] { 9f, 0f, 0f, 0f, 0f, 6f, 0.25f, 0.9f, 0.4f, 0f },
                    143, 173, 37, 37, 0.52324f, 0.46811f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                // ---- head ---------------------------------------------
                Part("head", 4, 0.02f, .84f, 0f, 0f, false, 16, true, NoMotion,
                    352, 427, 89, 81, 0.36809f, 0.13975f, 128f, 287, 306, 62, 58, 0.40129f, 0.25276f, 64f),
                // front arm -------------------------------------------
                Part("arm_f_upper", 4, .26f, .71f, .26f, .35f, true, 17, true, NoMotion,
                    4, 283, 41, 81, 0.47512f, 0.76148f, 128f, 357, 306, 38, 58, 0.48f, 0.6869f, 64f),
                Part("arm_f_lower", 13, .26f, .35f, .26f, .01f, true, 18, true, NoMotion,
                    201, 290, 35, 74, 0.49943f, 0.77838f, 128f, 93, 221, 35, 54, 0.49257f, 0.69074f, 64f),
                Part("fist_f", 14, .26f, .01f, .26f, -.15f, true, 19, true, NoMotion,
                    436, 236, 38, 39, 0.46f, 0.77128f, 128f, 188, 173, 36, 37, 0.47889f, 0.64973f, 64f),
                Part("spark_f", 15, .26f, -.15f, 0f, 0f, false, 21, false,
                    new float[] { 9f, 0f, 0f, 0f, 0f, 6f, 0.25f, 0.8f, 0f, 0f },
                    387, 234, 41, 41, 0.5239f, 0.47805f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pad_f", 4, .26f, .71f, 0f, 0f, false, 21, true, NoMotion,
                    287, 233, 43, 42, 0.40651f, 0.23048f, 128f, 4, 172, 39, 38, 0.44205f, 0.35105f, 64f),
            };

            // Same eight-argument shape as the Purple Haze poses. Here Idle's fifth argument is
            // negative (-60), whereas both Purple Haze designs use a positive one.
            Idle = MakePose(true, -50f, 30f, true, -120f, -60f, -6f, -2f);
            Gesture = MakePose(true, -30f, -10f, true, -150f, -170f, -14f, 6f);
            // The second strike value is negative (-30), unlike the positive 18 and 20 in the
            // Purple Haze designs.
            SetStrikeBack(-130f, -30f); SetChamber(-134f, 90f);

            // Size 0.96 is slightly smaller than Purple Haze's 1.06. WindupPull, WindupLean and
            // RushTwist are not set, so they keep StandStyleDef's initial values.
            Style = new StandStyleDef
            {
                Size = 0.96f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
                Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 18f, LeanRush = 12f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 9.5f, RushSpread = 0.36f, RushReach = 1f,
                GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f,
                Reach = 0f, Windup = 0.12f,
                Ghosts = 6,
            };

            // Both clips name "spark_f" and "spark_b", so each row is 17 + 2 × 6 = 29 floats: zip
            // holds 5 rows (145 values) and charge 4 rows (116 values). Zip is the only clip among
            // these designs whose integer argument is nonzero (1), and it passes true for both
            // following booleans, whereas charge passes false for both.
            Clips = new[]
            {
                // -------- zip ------------------------------------------
                new StandClipDef("zip", false, 0f, 1, true, true, new[] { "spark_f", "spark_b" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0.2f, 2f, 1f, 0f, -150f, -60f, 1f, 0f, -150f, -70f, 12f, -8f, -0.24f, -0.08f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.45f, 1f, 1f, 1f, 0f, 0f, 1f, 1f, -6f, -4f, -30f, -10f, 1.2f, 0f, 0f, 0.85f, 0.25f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.7f, 2f, 1f, 1f, -10f, -6f, 1f, 1f, -14f, -10f, -22f, -8f, 1.3f, 0f, 0f, 1f, 0.7f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                }),
                // -------- charge ---------------------------------------
                new StandClipDef("charge", false, 0f, 0, false, false, new[] { "spark_f", "spark_b" }, new float[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                    0.35f, 2f, 1f, 0f, -10f, -30f, 1f, 0f, -170f, -150f, -16f, 8f, 0f, -0.12f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.8f, 3f, 1f, 0f, -6f, -26f, 1f, 0f, -166f, -146f, -14f, 6f, 0f, -0.1f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                    1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                }),
            };
        }
    }
}
