/*
 * Builds the White Album stand design entirely inside its constructor. It fills the StandDesign
 * base's identity strings, a part table, poses, strike and chamber settings, a style and three
 * clips. Three parts hang off others in addition to the body chain: a snowflake off the torso, two
 * cones off the head and frost off the forward forearm. A large sheets part is attached to no
 * other part. The clips animate parts by name, so renaming a part means updating every clip name
 * list that uses it.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs;

/// <summary>
/// White Album (Part 5) — a figure with floating snow, ice-cream cones above its head,
/// frost cast at the forward fist and a snow blanket at its feet.
/// </summary>
[StandDesign]
internal sealed class WhiteAlbumDesign : StandDesign
{
    public WhiteAlbumDesign()
    {
        // Only one title is given here, while Weather Report supplies two.
        Key = "white_album"; JojoPart = "Part 5: Golden Wind";
        Titles = new[] { "White Album" }; Atlas = "stand_white_album";

        // Parent indices follow array order: 2 is torso, 4 is arm_b_upper, 5 is arm_b_lower, 9 is
        // head, 12 is arm_f_upper and 13 is arm_f_lower. So cone_b and cone_f hang from the head,
        // and frost and both forward hands hang from arm_f_lower. Placing flake at index 3 pushes
        // every later index up by one compared with the plain body layout, so any insertion must
        // renumber the entries that follow it. The motion arrays come in groups of five values,
        // each led by a small integer, and every open-hand part starts with the same 9 group.
        Parts = new[]
        {
            Part("leg_far",   -1, 0.1f,-0.01f,0,0,false, 4, true, new float[] { 0, 2.5f, .22f, .4f, 0, 2, -3, 0, 6, 0, 8, 2.4f, .45f, .55f, 10 },
                4,179,92,128, 0.76087f, 0.83219f, 128f, 348,226,63,81, 0.69048f, 0.76247f, 64f),
            Part("leg_near",  -1,-0.1f,-0.01f,0,0,false, 5, true, new float[] { 0, 3, .22f, .1f, 0, 2, -3, 0, 6, 0, 8, 2.4f, .45f, .55f, 10 },
                273,357,88,151, 0.32273f, 0.85775f, 128f, 104,214,61,93, 0.37213f, 0.79312f, 64f),
            Part("torso",     -1, 0,0,0,0,false,10, true, new float[] { 7, 1, .30f, 0, 0 },
                369,369,106,139, 0.50189f, 0.13525f, 128f, 173,220,70,87, 0.50143f, 0.21149f, 64f),

            Part("flake",      2, -0.72f, 1.06f, 0,0,false, 2, true, new float[] { 5, .08f, .1f, .2f, 0, 3, 30, 0, 0, 0 },
                102,11,24,25, 0.50167f, 0.4992f, 128f, 0,0,0,0, 0f,0f,0f),

            Part("arm_b_upper",2, -0.3f, 0.72f, -0.3f,0.35f, true, 11, true, StandDesign.NoMotion,
                251,225,41,82, 0.48293f, 0.7678f, 128f, 139,113,38,58, 0.48421f, 0.68931f, 64f),
            Part("arm_b_lower",4, -0.3f,0.35f,-0.3f,0,true, 12, true, StandDesign.NoMotion,
                419,231,36,76, 0.49444f, 0.78421f, 128f, 230,116,35,55, 0.49714f, 0.69636f, 64f),
            Part("fist_b",     5, -0.3f,0,-0.3f,-0.15f,true, 13, true, StandDesign.NoMotion,
                381,56,38,33, 0.46842f, 0.75152f, 128f, 293,55,36,34, 0.48333f, 0.62941f, 64f),
            Part("hand_b_open",5, -0.3f,0,0,0,false,     13, true, new float[] { 9, 0, 0, 0, 0 },
                373,124,42,47, 0.42381f, 0.80426f, 128f, 107,48,38,41, 0.45789f, 0.68049f, 64f),
            Part("pad_b",      2, -0.3f,0.72f,0,0,false, 14, true, StandDesign.NoMotion,
                56,45,43,44, 0.55349f, 0.24909f, 128f, 246,50,39,39, 0.52308f, 0.35846f, 64f),
            Part("head",       2, 0.02f,0.86f,0,0,false, 15, true, StandDesign.NoMotion,
                4,97,63,74, 0.40889f, 0.12f, 128f, 316,117,49,54, 0.43633f, 0.23963f, 64f),
            Part("cone_b",     9, -0.05f,1.28f,0,0,false,14, true, new float[] { 8, 3.2f, .4f, .4f, 8 },
                72,6,22,30, 0.49091f, 0.32133f, 128f, 4,4,28,32, 0.49643f, 0.41625f, 64f),
            Part("cone_f",     9,  0.12f,1.3f, 0,0,false,16, true, new float[] { 8, 3.2f, .4f, .4f, 8 },
                40,6,24,30, 0.52333f, 0.24f, 128f, 472,57,29,32, 0.50966f, 0.37813f, 64f),
            Part("arm_f_upper",2, 0.28f, 0.73f, 0.28f,0.36f, true, 17, true, StandDesign.NoMotion,
                300,225,40,82, 0.476f, 0.77122f, 128f, 185,113,37,58, 0.48703f, 0.69172f, 64f),
            Part("arm_f_lower",12,0.28f,0.36f,0.28f,0.01f, true,18, true, StandDesign.NoMotion,
                463,232,36,75, 0.50111f, 0.78507f, 128f, 273,116,35,55, 0.50057f, 0.69891f, 64f),
            Part("fist_f",     13,0.28f,0.01f,0.28f,-0.14f,true,19, true, StandDesign.NoMotion,
                427,56,37,33, 0.46054f, 0.76f, 128f, 337,55,36,34, 0.47278f, 0.63353f, 64f),
            Part("hand_f_open",13,0.28f,0.01f,0,0,false,     19, true, new float[] { 9, 0, 0, 0, 0 },
                423,125,42,46, 0.42952f, 0.80609f, 128f, 200,49,38,40, 0.46105f, 0.676f, 64f),
            // The frost — cast at the forward fist.
            Part("frost",      13,0.28f,-0.27f,0,0,false,    22, true, new float[] { 9, 0, 0, 0, 0, 3, 40, 0, 0, 0, 4, .06f, 1.2f, 0, 0 },
                75,108,56,63, 0.50071f, 0.49587f, 128f, 0,0,0,0, 0f,0f,0f),
            Part("pad_f",      2, 0.28f, 0.73f, 0,0,false,   20, true, StandDesign.NoMotion,
                4,44,44,45, 0.41f, 0.24978f, 128f, 153,49,39,40, 0.44923f, 0.3655f, 64f),
            Part("sheets",    -1, 0,0.7f,0,0,false, 23, true, new float[] { 9, 0, 0, 0, 0, 4, .02f, .6f, 0, 0 },
                4,315,261,193, 0.52567f, 0.27668f, 128f, 0,0,0,0, 0f,0f,0f),
        };

        // The second pair (-112, -128) is close to strike-back's (-140, -150) two lines below, and
        // freeze's held rows use about -128/-138 in the same slots.
        Idle    = MakePose(true, -62f, -28f, true, -112f,-128f, -10f,4f);
        Gesture = MakePose(true,  18f,  30f, true,  162f, 150f,   6f,12f);
        SetStrikeBack(-140f,-150f);
        SetChamber(-120f, 70f);
        // This style sets no Windup or WindupPull, and GestureTime is 0.75 against Weather
        // Report's 0.8.
        Style = new StandStyleDef
        {
            Size = 1.0f, IdleOffsetX = -0.88f, IdleOffsetY = 0.78f,
            Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f,
            Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
            ChestX = 0f, ChestY = 0.5f,
            Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.28f, GlowPose = 0.4f,
            HeadLook = 0.30f, HeadMax = 18f,
            LeanStrike = 14f, LeanRush = 10f,
            RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
            GhostLife = 0.30f, GhostAlpha = 0.55f, GestureTime = 0.75f, Reach = 0f,
            Ghosts = 5,
        };

        // Rows are 17 shared values plus six per listed name. gently_weeps lists five names, so
        // its rows are 47 wide with the sheets group last. freeze lists three, so its rows are 35
        // wide. skate lists none, so its rows are just the 17 shared values. In gently_weeps, the
        // fourth and fifth sheets values go 0.6, 1.05 and then 1 over the middle rows, while the
        // group's last value falls from 1 to 0.6 before returning to 0. In freeze, the frost
        // group's scale values grow from 1.3 to 1.6 while its last value drops from 1 to 0.5.
        // skate's first and last rows are identical. Its middle row swaps the -120/-100 pair with
        // the -50/-20 pair between the fifth–sixth and ninth–tenth values, so the motion
        // alternates and comes back to where it started.
        Clips = new[]
        {
            new StandClipDef("gently_weeps", false, 0f, 0, false, false, new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open", "sheets" }, new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.2f, 2f, 1f, 0f, -40f, 90f, 1f, 0f, -25f, 105f, -12f, -8f, 0f, -0.05f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.42f, 5f, 1f, 0f, 24f, 40f, 1f, 0f, 156f, 140f, 8f, 12f, 0f, 0.14f, 0f, 1.05f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 0.6f, 0.6f, 1f,
                0.6f, 3f, 1f, 0f, 22f, 38f, 1f, 0f, 158f, 142f, 7f, 11f, 0f, 0.12f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1.05f, 1.05f, 1f,
                0.88f, 3f, 1f, 0f, 20f, 36f, 1f, 0f, 160f, 144f, 6f, 10f, 0f, 0.1f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0.6f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
            }),

            new StandClipDef("freeze", false, 0f, 0, true, false, new[] { "fist_f", "hand_f_open", "frost" }, new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.25f, 2f, 1f, 0f, -70f, 50f, 1f, 0f, -110f, -120f, 6f, 2f, -0.06f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.45f, 1f, 1f, 1f, 2f, 10f, 1f, 0f, -130f, -140f, -14f, -2f, 0.16f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1.3f, 1.3f, 1f,
                0.8f, 3f, 1f, 1f, 0f, 8f, 1f, 0f, -128f, -138f, -12f, -2f, 0.12f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1.6f, 1.6f, 0.5f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
            }),

            new StandClipDef("skate", true, 0.9f, 0, false, false, new string[0], new float[]
            {
                0f, 3f, 1f, 0f, -120f, -100f, 1f, 0f, -50f, -20f, -20f, 10f, 0.05f, -0.08f, 0f, 1f, 1f,
                0.5f, 3f, 1f, 0f, -50f, -20f, 1f, 0f, -120f, -100f, -18f, 10f, 0.08f, -0.05f, 0f, 1f, 1f,
                1f, 3f, 1f, 0f, -120f, -100f, 1f, 0f, -50f, -20f, -20f, 10f, 0.05f, -0.08f, 0f, 1f, 1f,
            }),
        };
    }
}
