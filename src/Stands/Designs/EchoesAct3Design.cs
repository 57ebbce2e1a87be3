/*
 * Builds the Echoes Act 3 stand entirely in its constructor, assigning inherited StandDesign
 * members and calling the inherited helpers Part, MakePose, SetStrikeBack and SetChamber. The data
 * forms a body-part list, idle and gesture poses, strike settings, a style block and one clip.
 * Parts refer to each other by array index, and the clip names a part by its key, so reordering or
 * renaming entries has to be matched in those references.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// Every value lives in the parameterless constructor below; the class declares no other
    /// members.
    /// </summary>
    [StandDesign]
    internal sealed class EchoesAct3Design : StandDesign
    {
        public EchoesAct3Design()
        {
            // The key is lowercase snake case, and Atlas repeats it after a "stand_" prefix, as it
            // does in each design here; the display name is kept apart in Titles.
            Key = "echoes_act_3";
            JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Echoes Act 3" };
            Atlas = "stand_echoes_act_3";
            // The second argument is the array index of another entry, or -1 when there is none.
            // For example, arm_b_lower gives 4, which is arm_b_upper, and fist_b gives 5, which is
            // arm_b_lower. tailspike and head give 2, the torso. Inserting an entry shifts these
            // numbers. On chained limb entries, each start point repeats the end point of the
            // entry it refers to: arm_b_upper ends at (-0.28, 0.35), and arm_b_lower starts there.
            Parts = new[]
            {
                Part("leg_far", -1, 0.09f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0, 2, 0.34f, 0.4f, 0, 2, -3, 0, 7, 0, 8, 2.8f, 0.45f, 0.6f, 10 },
                    159, 402, 42, 106, 0.44571f, 0.83245f, 128f, 52, 198, 38, 68, 0.47f, 0.74441f, 64f),
                Part("leg_near", -1, -0.09f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0, 2.4f, 0.34f, 0.1f, 0, 2, -4, 0, 8, 0, 8, 2.8f, 0.45f, 0.6f, 10 },
                    106, 401, 45, 107, 0.57067f, 0.82467f, 128f, 4, 198, 40, 68, 0.5335f, 0.73706f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1.2f, 0.38f, 0f, 0f },
                    4, 369, 94, 139, 0.51277f, 0.25755f, 128f, 4, 274, 64, 87, 0.50937f, 0.3092f, 64f),
                Part("tailspike", 2, -0.12f, -0.02f, 0f, 0f, false, 6, true,
                    new float[] { 8, 2.6f, 0.4f, 0.6f, 12 },
                    4, 61, 35, 23, 0.79543f, 0.57565f, 128f, 190, 98, 35, 29, 0.64057f, 0.53862f, 64f),
                Part("arm_b_upper", 2, -0.28f, 0.65f, -0.28f, 0.35f, true, 11, true, NoMotion,
                    201, 291, 39, 70, 0.49641f, 0.75714f, 128f, 109, 138, 37, 52, 0.49135f, 0.67308f, 64f),
                Part("arm_b_lower", 4, -0.28f, 0.35f, -0.28f, 0.07f, true, 12, true, NoMotion,
                    98, 201, 35, 65, 0.496f, 0.76308f, 128f, 154, 140, 35, 50, 0.49086f, 0.676f, 64f),
                Part("fist_b", 5, -0.28f, 0.07f, -0.28f, -0.09f, true, 13, true, NoMotion,
                    4, 92, 40, 35, 0.459f, 0.76457f, 128f, 52, 92, 37, 35, 0.47784f, 0.63943f, 64f),
                Part("head", 2, 0.02f, 0.74f, 0f, 0f, false, 15, true, NoMotion,
                    76, 286, 70, 75, 0.468f, 0.1136f, 128f, 4, 135, 52, 55, 0.47846f, 0.24109f, 64f),
                Part("arm_f_upper", 2, 0.26f, 0.66f, 0.26f, 0.36f, true, 17, true, NoMotion,
                    154, 290, 39, 71, 0.49949f, 0.75042f, 128f, 64, 137, 37, 53, 0.49297f, 0.67245f, 64f),
                Part("arm_f_lower", 8, 0.26f, 0.36f, 0.26f, 0.08f, true, 18, true, NoMotion,
                    141, 201, 35, 65, 0.49943f, 0.76738f, 128f, 197, 140, 35, 50, 0.49257f, 0.6788f, 64f),
                Part("fist_f", 9, 0.26f, 0.08f, 0.26f, -0.08f, true, 19, true, NoMotion,
                    97, 93, 40, 34, 0.462f, 0.76588f, 128f, 145, 93, 37, 34, 0.47946f, 0.63294f, 64f),
                Part("freeze_ring", 10, 0.26f, -0.016f, 0f, 0f, false, 21, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    184, 211, 55, 55, 0.49964f, 0.50458f, 128f, 0, 0, 0, 0, 0f, 0f, 0f)
            };
            // Idle and Gesture use the same MakePose argument shape, so they differ only in the
            // numbers passed.
            Idle = MakePose(true, -66f, 52f, true, -104f, 46f, -3f, -4f);
            Gesture = MakePose(true, -48f, -82f, true, -128f, -30f, -12f, -10f);
            // Strike-back and chamber values go through helper calls rather than assignment.
            SetStrikeBack(-128f, 20f);
            SetChamber(-134f, 96f);
            // Size 0.8 is the smallest of the four designs here. Reach stays 0, as in Enigma and
            // Foo Fighters, unlike Emperor's 1.6.
            Style = new StandStyleDef
            {
                Size = 0.8f, IdleOffsetX = -0.74f, IdleOffsetY = 0.62f, Bob = 0.06f, BobHz = 0.382f,
                Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.4f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 14f, LeanRush = 10f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 9.5f, RushSpread = 0.28f,
                RushReach = 1f, GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.5f, Reach = 0f, Ghosts = 5
            };
            // The single clip, freeze, names freeze_ring, the last Parts entry, by key, so
            // renaming that part must be mirrored here. The float array is handed to StandClipDef
            // unchanged.
            Clips = new[]
            {
                new StandClipDef("freeze", false, 0f, 0, true, false, new[] { "freeze_ring" },
                    new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                        -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0.28f, 2f, 1f, 0f, 60f, 100f, 1f,
                        0f, -120f, 30f, 8f, 8f, -0.06f, 0.08f, 0f, 1f, 1f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0.48f, 1f, 1f, 1f,
                        -12f, -8f, 1f, 0f, -130f, 20f, -20f, -8f, 0.2f, -0.04f,
                        0f, 1f, 1f, 0f, 0f, 0f, 1.2f, 1.2f, 1f, 0.8f,
                        3f, 1f, 1f, -14f, -10f, 1f, 0f, -128f, 22f, -18f,
                        -7f, 0.18f, -0.05f, 0f, 1f, 1f, 0f, 0f, 0f, 0.9f,
                        0.9f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f,
                        0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 1f, 1f, 0f
                    })
            };
        }
    }
}
