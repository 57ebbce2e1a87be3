/*
 * Defines one stand entirely as data. The parameterless constructor fills the inherited fields
 * with a 16-entry part list, two poses, strike and chamber settings, a style block and three
 * clips. Parts are addressed in two ways: by array index, through the second argument of Part, and
 * by name, through each clip's partNames. Both of these must stay in step with the array order.
 * Clip keys are flat float arrays, and the length of each key depends on how many names the clip
 * lists.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class ManInTheMirrorDesign : StandDesign
    {
        public ManInTheMirrorDesign()
        {
            // Atlas below is this key with a "stand_" prefix, the same pattern MetallicaDesign
            // follows.
            Key = "man_in_the_mirror";
            JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "Man in the Mirror" };
            Atlas = "stand_man_in_the_mirror";

            // The second argument is -1 or the index of an earlier entry, and it matches the body
            // layout by name: 3 is torso, 4 is arm_b_upper, 8 is head, and 10 and 11 are the front
            // arm's upper and lower entries, so fist_f, hand_f_open and shard all point at 11.
            // Inserting or reordering entries shifts these indices. Each entry ends with two
            // groups of atlas numbers, one closing with 128 and one with 64; mirror and shard
            // leave the second group all zeros.
            Parts = new[]
            {
                Part("leg_far",     -1,  0.09f, -0.02f, 0, 0f, false, 4, true, new float[]{ 0, 2.0f, 0.30f, 0.4f, 0, 2.0f, -3.0f, 0, 7.0f, 0f, 8.0f, 2.6f, 0.45f, 0.6f, 12f }, 297,372, 46,136, 0.45043f, 0.85471f, 128, 102,225, 40,80, 0.4715f, 0.77025f, 64),
                Part("leg_near",    -1, -0.09f, -0.02f, 0, 0f, false, 5, true, new float[]{ 0, 2.4f, 0.30f, 0.2f, 0, 2.0f, -4.0f, 0, 8.0f, 0f, 8.0f, 2.6f, 0.45f, 0.6f, 12f }, 237,371, 52,137, 0.59f,  0.84847f, 128, 52,224, 42,81, 0.54381f, 0.76691f, 64),
                Part("mirror",      -1,  1.05f, 0.35f, 0, 0f, false, 2, true, new float[]{ 9, 0f,0f,0f,0f,4f, 0.015f,0.7f,0f,0f }, 4,313, 115,195, 0.50087f, 0.50051f, 128, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("torso",       -1,  0.00f, 0.00f, 0, 0f, false, 10, true, new float[]{ 7, 1.0f, 0.33f, 0f, 0f }, 127,368, 102,140, 0.51176f, 0.14857f, 128, 351,421, 68,87, 0.50882f, 0.21724f, 64),
                Part("arm_b_upper", 3, -0.29f, 0.72f, -0.29f, 0.34f, true,  11, true, StandDesign.NoMotion, 4,223, 40,82, 0.477f, 0.78f, 128, 418,247, 37,58, 0.48757f, 0.69793f, 64),
                Part("arm_b_lower", 4, -0.29f, 0.34f, -0.29f, -0.01f, true,  12, true, StandDesign.NoMotion, 246,231, 34,74, 0.50235f, 0.78811f, 128, 73,161, 34,54, 0.50118f, 0.69741f, 64),
                Part("fist_b",      5, -0.29f,-0.01f, -0.29f, -0.165f, true, 13, true, StandDesign.NoMotion, 386,181, 36,34, 0.47444f, 0.75059f, 128, 4,119, 35,34, 0.48686f, 0.62529f, 64),
                Part("pad_b",       3, -0.29f, 0.72f, 0, 0f, false, 14, true, StandDesign.NoMotion, 185,122, 39,31, 0.56615f, 0.32129f, 128, 140,120, 37,33, 0.52811f, 0.42364f, 64),
                Part("head",        3,  0.02f, 0.86f, 0, 0f, false, 15, true, StandDesign.NoMotion, 150,230, 88,75, 0.30409f, 0.05173f, 128, 4,161, 61,54, 0.35869f, 0.18407f, 64),
                Part("hood_tail",   8, -0.12f, 1.24f, 0, 0f, false, 14, true, new float[]{ 2, -5f, 2f,12f, 0f, 8f, 2.2f, 0.35f, 0.8f, 22f }, 157,165, 36,50, 0.77333f, 0.7504f, 128, 251,173, 35,42, 0.64057f, 0.64905f, 64),
                Part("arm_f_upper", 3,  0.27f, 0.73f,  0.27f, 0.35f, true,  17, true, StandDesign.NoMotion, 427,425, 40,83, 0.469f, 0.77398f, 128, 373,246, 37,59, 0.48324f, 0.69695f, 64),
                Part("arm_f_lower", 10, 0.27f, 0.35f,  0.27f, 0f, true,    18, true, StandDesign.NoMotion, 288,231, 34,74, 0.49294f, 0.79189f, 128, 115,161, 34,54, 0.49647f, 0.7f, 64),
                Part("fist_f",      11, 0.27f, 0f,     0.27f, -0.155f, true, 19, true, StandDesign.NoMotion, 430,181, 36,34, 0.46556f, 0.75882f, 128, 47,119, 35,34, 0.48229f, 0.62941f, 64),
                Part("hand_f_open", 11, 0.27f, 0f, 0, 0f, false, 19, true, new float[]{ 9, 0f,0f,0f,0f }, 201,168, 42,47, 0.42286f, 0.80426f, 128, 294,174, 38,41, 0.45737f, 0.68049f, 64),
                Part("shard",       11, 0.27f, 0f, 0, 0f, false, 20, true, new float[]{ 9, 0f,0f,0f,0f }, 330,244, 35,61, 0.39314f, 0.94754f, 128, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pad_f",       3,  0.27f, 0.73f,  0, 0f, false, 20, true, StandDesign.NoMotion, 90,120, 42,33, 0.39905f, 0.34061f, 128, 340,181, 38,34, 0.44421f, 0.43f, 64)
            };

            // Idle and Gesture share one argument shape; Gesture swings the first angle pair from
            // -70/-30 up to 20/70, while the second pair stays near -100 and widens from -108/-96
            // to -120/-90.
            Idle = MakePose(true, -70f, -30f, true, -108f, -96f, -4f, -2f);
            Gesture = MakePose(true, 20f, 70f, true, -120f, -90f, -6f, 4f);
            // The strike-back pair (-125, -95) lies just past Gesture's second pair (-120, -90) in
            // the same direction.
            SetStrikeBack(-125, -95);
            SetChamber(-130, 85);

            // Compared with MetallicaDesign's style, this one has double the Bob (0.080 vs 0.040),
            // nonzero LeanStrike and LeanRush, Reach 0 instead of 0.35, and five Ghosts instead of
            // four.
            Style = new StandStyleDef
            {
                Size = 1.02f,
                IdleOffsetX = -0.85f, IdleOffsetY = 0.70f,
                Bob = 0.080f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 10f, FollowPose = 22f,
                ChestX = 0.0f, ChestY = 0.5f,
                Alpha = 0.90f, AlphaPose = 0.97f,
                Glow = 0.38f, GlowPose = 0.50f,
                HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 14f, LeanRush = 10f,
                RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8.5f,
                RushSpread = 0.32f, RushReach = 1.00f,
                GhostLife = 0.28f, GhostAlpha = 0.55f, GestureTime = 0.6f,
                Reach = 0f, Ghosts = 5
            };

            // Each key starts with its time (0 to 1) and 16 more values, then six values per
            // partNames entry in listed order, so a pull key is 17 + 3×6 = 35 floats and a summon
            // key 17 + 6 = 23; adding a name means adding six floats to every key. In pull, the
            // mirror's fourth and fifth values go 0.3, 1, 1, 1.05, then 0.4, while fist_f's sixth
            // slot reads -1 and hand_f_open's reads 1 through the middle keys, both returning to 0
            // at time 1.
            Clips = new[]
            {
                new StandClipDef("pull", loop:false, cycle:0f, anchor:4, front:true,
                    align:false,
                    partNames: new[]{ "mirror", "fist_f", "hand_f_open" },
                    keys: new float[]{
                        0f,   3f,  0, 0, 0, 0,       0, 0, 0, 0,          -3f,  0f,  -1.15f, -0.4f, 0f, 1f, 0f,
                              0, 0, 0, 0.3f, 0.3f, 1f,    0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0,
                        0.2f, 2f,  1f, 0, -40f, 60f,  1f, 0, -110f, -80f,  6f,   0f,  -1.15f, -0.4f, 0f, 1f, 1f,
                              0, 0, 0, 1f, 1f, 1f,        0, 0, 0, 1f, 1f, -1f,   0, 0, 0, 1f, 1f, 1f,
                        0.4f, 1f,  1f, 1f, 2f, 4f,    1f, 0, -130f, -100f, -16f, -3f, -0.95f, -0.4f, 0f, 1f, 1f,
                              0, 0, 0, 1f, 1f, 1f,        0, 0, 0, 1f, 1f, -1f,   0, 0, 0, 1f, 1f, 1f,
                        0.7f, 2f,  1f, 0, -60f, 80f,  1f, 0, -100f, -70f,  8f,   2f,  -1.2f, -0.4f, 0f, 1f, 1f,
                              0, 0, 0, 1.05f, 1.05f, 1f,  0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0,
                        1f,   3f,  0, 0, 0, 0,       0, 0, 0, 0,          -3f,  0f,  -1.2f, -0.4f, 0f, 1f, 0f,
                              0, 0, 0, 0.4f, 0.4f, 0,     0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0
                    }),
                new StandClipDef("summon", loop:false, cycle:0f, anchor:0, front:false,
                    align:false,
                    partNames: new[]{ "mirror" },
                    keys: new float[]{
                        0f,    3f,  1f, 0, -92f, -88f,  1f, 0, -88f, -92f,   6f, -8f,  -0.6f, 0, 0, 0.85f, 0,
                               -1.65f, 0, 0, 0.5f, 0.5f, 1f,
                        0.45f, 2f,  1f, 0, 10f, 40f,    1f, 0, -150f, -120f, -6f, 4f,  -0.2f, 0, 0, 1f, 1f,
                               -1.65f, 0, 0, 1f, 1f, 1f,
                        0.8f,  3f,  1f, 0, -60f, -20f,  1f, 0, -110f, -90f,  -3f, 0,   0, 0, 0, 1f, 1f,
                               -1.65f, 0, 0, 1f, 1f, 0.6f,
                        1f,    3f,  0, 0, 0, 0,         0, 0, 0, 0,          -3f, 0,   0, 0, 0, 1f, 1f,
                               -1.65f, 0, 0, 0.6f, 0.6f, 0
                    }),
                new StandClipDef("reflect", loop:false, cycle:0f, anchor:1, front:true,
                    align:false,
                    partNames: new[]{ "fist_f", "hand_f_open", "shard" },
                    keys: new float[]{
                        0f,   3f,  0, 0, 0, 0,       0, 0, 0, 0,          -3f, 0f,  0, 0, 0, 1f, 1f,
                              0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0,
                        0.3f, 5f,  1f, 0, 30f, 90f,   1f, 0, -110f, -80f,  -8f, -6f, -0.15f, 0, 0, 1f, 1f,
                              0, 0, 0, 1f, 1f, -1f,   0, 0, 0, 1f, 1f, 1f,    0, 0, 0, 1f, 1f, 1f,
                        0.8f, 3f,  1f, 0, 32f, 92f,   1f, 0, -112f, -82f,  -7f, -5f, -0.15f, 0.02f, 0, 1f, 1f,
                              0, 0, 0, 1f, 1f, -1f,   0, 0, 0, 1f, 1f, 1f,    0, 0, 0, 1f, 1f, 1f,
                        1f,   3f,  0, 0, 0, 0,       0, 0, 0, 0,          -3f, 0f,  0, 0, 0, 1f, 1f,
                              0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0,     0, 0, 0, 1f, 1f, 0
                    })
            };
        }
    }
}
