/*
 * Defines a fifteen-part stand the same way as the other designs: constructor-only assignments to
 * inherited members, with parts linked by list position and clips by part name. Unlike the armed
 * designs, it adds a magnet above the head and two free shards.
 */
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class TombOfTheBoomDesign : StandDesign
    {
        public TombOfTheBoomDesign()
        {
            Key = "tomb_of_the_boom";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "Tomb of the Boom" };
            Atlas = "stand_tomb_of_the_boom";
            // Second arguments point at earlier positions: arm_b_lower's 3 is arm_b_upper,
            // magnet's 7 is head, and fist_f's 10 is arm_f_lower. Inserting an entry before any of
            // these shifts the match. The arm chains keep matching endpoints, for example
            // arm_f_upper ending at (0.33, 0.37) where arm_f_lower begins. Magnet shares head's x
            // of 0.02 but sits at 1.20 instead of 0.86. The two shards have no link (-1) and
            // eighth values of 21 and 3, the highest and lowest in the list.
            Parts = new[] {
                Part("leg_far", -1, 0.12f, -0.04f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 1.4f, 0.30f, 0.45f, 0f, 2f, -2f, 0f, 6f, 0f, 8f, 2.6f, 0.5f, 0.5f, 8f },
                    200, 365, 56, 143, 0.43857f, 0.82993f, 128f,
                    4, 266, 45, 86, 0.46178f, 0.75977f, 64f),
                Part("leg_near", -1, -0.12f, -0.04f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 1.4f, 0.30f, 0.15f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.5f, 0.5f, 8f },
                    4, 360, 59, 148, 0.55661f, 0.82216f, 128f,
                    350, 420, 47, 88, 0.53021f, 0.75386f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 0.9f, 0.3f, 0f, 0f },
                    71, 362, 121, 146, 0.50579f, 0.15616f, 128f,
                    264, 418, 78, 90, 0.50128f, 0.22111f, 64f),
                Part("arm_b_upper", 2, -0.35f, 0.73f, -0.35f, 0.36f, true, 11, true, NoMotion,
                    405, 421, 47, 87, 0.47660f, 0.76138f, 128f,
                    241, 291, 41, 61, 0.48049f, 0.69049f, 64f),
                Part("arm_b_lower", 3, -0.35f, 0.36f, -0.35f, 0.010f, true, 12, true, NoMotion,
                    114, 272, 49, 80, 0.49796f, 0.77350f, 128f,
                    389, 295, 42, 57, 0.49286f, 0.69193f, 64f),
                Part("fist_b", 4, -0.35f, 0.010f, -0.35f, -0.170f, true, 13, true, NoMotion,
                    434, 221, 44, 37, 0.46364f, 0.78595f, 128f,
                    55, 159, 39, 36, 0.47949f, 0.65389f, 64f),
                Part("pad_b", 2, -0.35f, 0.73f, 0f, 0f, false, 14, true, NoMotion,
                    269, 218, 52, 40, 0.54615f, 0.33100f, 128f,
                    4, 158, 43, 37, 0.52791f, 0.40865f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    171, 285, 62, 67, 0.43161f, 0.13254f, 128f,
                    87, 207, 48, 51, 0.45583f, 0.26353f, 64f),
                Part("magnet", 7, 0.02f, 1.20f, 0f, 0f, false, 16, true,
                    new float[] { 8f, 2.8f, 0.45f, 0.5f, 12f },
                    4, 203, 75, 55, 0.51680f, 0.18909f, 128f,
                    143, 213, 55, 45, 0.50691f, 0.31556f, 64f),
                Part("arm_f_upper", 2, 0.33f, 0.74f, 0.33f, 0.37f, true, 17, true, NoMotion,
                    460, 421, 47, 87, 0.47745f, 0.75310f, 128f,
                    290, 291, 41, 61, 0.48098f, 0.68459f, 64f),
                Part("arm_f_lower", 9, 0.33f, 0.37f, 0.33f, 0.020f, true, 18, true, NoMotion,
                    57, 271, 49, 81, 0.49878f, 0.76741f, 128f,
                    339, 294, 42, 58, 0.49333f, 0.69103f, 64f),
                Part("fist_f", 10, 0.33f, 0.020f, 0.33f, -0.160f, true, 19, true, NoMotion,
                    382, 220, 44, 38, 0.46455f, 0.77263f, 128f,
                    102, 159, 39, 36, 0.48f, 0.64389f, 64f),
                Part("pad_f", 2, 0.33f, 0.74f, 0f, 0f, false, 20, true, NoMotion,
                    206, 216, 55, 42, 0.42618f, 0.34571f, 128f,
                    329, 220, 45, 38, 0.44933f, 0.41474f, 64f),
                Part("shard_a", -1, 0f, 0f, 0f, 0f, false, 21, true,
                    new float[] { 5f, 0.75f, 0.35f, 0.45f, 0f, 3f, 220f, 0f, 0f, 0f },
                    260, 177, 29, 18, 0.48966f, 0.43333f, 128f,
                    187, 169, 32, 26, 0.48750f, 0.47692f, 64f),
                Part("shard_b", -1, 0f, 0f, 0f, 0f, false, 3, true,
                    new float[] { 5f, 0.7f, 0.32f, 0.45f, 0.5f, 3f, -260f, 0f, 0f, 0f },
                    227, 171, 25, 24, 0.44800f, 0.49167f, 128f,
                    149, 166, 30, 29, 0.47f, 0.49655f, 64f),
            };
            // Both flags are true here. Gesture moves the first angle from -78 to -10 and the
            // second group from -100 to -120.
            Idle = MakePose(true, -78f, 30f, true, -100f, 24f, -1f, -2f);
            Gesture = MakePose(true, -10f, 20f, true, -120f, 40f, -8f, 0f);
            // The strike and chamber values sit a few degrees from Diego's -120 and -140.
            SetStrikeBack(-118f, 20f);
            SetChamber(-132f, 92f);
            // Compared with Diego, this style has smaller Bob, lean and rush values and a shorter
            // GestureTime, and it omits Windup and WindupPull.
            Style = new StandStyleDef
            {
                Size = 1.04f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.06f,
                BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f,
                FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 11f, LeanRush = 8f, RushOffsetX = 1.15f, RushOffsetY = 0.3f,
                RushRate = 7f, RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.28f,
                GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Ghosts = 4,
            };
            // The pull clip lists two names, so each run is 17 + 6 × 2 = 29 numbers. There are
            // four runs, starting at 0, 0.35, 0.7 and 1, and the last repeats the first except for
            // its leading 1. In the middle run, both name groups carry 1.4 where the end runs
            // carry 1.
            Clips = new[] {
new StandClipDef("pull", false, 0f, 0, true, false, new[] { "shard_a", "shard_b" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.35f, 2f, 1f, 1f, 0f, 10f, 1f, 1f, -10f, 20f, -12f, -6f, 0.1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1.4f, 1.4f, 0f, 0f, 0f, 0f, 1.4f, 1.4f, 0f, 0.7f, 1f, 1f, 1f, -30f, 60f, 1f, 1f, -40f, 70f, 6f, 2f, -0.08f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
