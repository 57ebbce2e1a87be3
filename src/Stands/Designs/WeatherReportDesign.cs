/*
 * Builds the Weather Report stand design entirely inside its constructor. It sets identity
 * strings, a table of sprite parts, idle and gesture poses, strike and chamber settings, a visual
 * style and two clips, all through fields and helpers on the StandDesign base. The class adds no
 * logic of its own, so changing its look or motion means changing numbers. The clips refer to
 * parts by the same name strings used in the Parts table, and inside the table the parts refer to
 * one another by array position.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs;

/// <summary>
/// Weather Report (Part 6) — a figure with its rain cloud floating beside it.
/// </summary>
[StandDesign]
internal sealed class WeatherReportDesign : StandDesign
{
    public WeatherReportDesign()
    {
        // Key is the lowercase, underscore form of the first title, and the atlas name on the next
        // line is "stand_" followed by that key.
        Key = "weather_report"; JojoPart = "Part 6: Stone Ocean";
        Titles = new[] { "Weather Report", "Heavy Weather" }; Atlas = "stand_weather_report";

        // Each Part's second argument is a position in this array, where -1 means no other part.
        // Here 3 is torso, 4 is arm_b_upper, 5 is arm_b_lower, 10 is arm_f_upper and 11 is
        // arm_f_lower. Each arm piece starts where the piece it names ends: arm_f_lower starts at
        // (0.28, 0.35), which is where arm_f_upper ends. Because rain_cloud sits at index 0, torso
        // lands at 3, so inserting or reordering entries changes which part every later number
        // points to.
        Parts = new[]
        {
            Part("rain_cloud", -1,-0.52f, 1.44f, 0,0,false, 1, true, new float[] { 5, .08f, .04f, .12f, 0, 1, 0, .03f, .27f, .30f, 8, 1.6f, .35f, .70f, 12 },
                381,303,53,55, 0.46491f, 0.51127f, 128f, 0,0,0,0, 0f,0f,0f),
            Part("leg_far",   -1, 0.1f,-0.01f,0,0,false, 4, true, new float[] { 0, 2, .28f, .45f, 0, 2, -3, 0, 7, 0, 8, 2.6f, .45f, .60f, 12 },
                65,368,47,140, 0.44681f, 0.85371f, 128f, 87,275,41,83, 0.46341f, 0.77422f, 64f),
            Part("leg_near",  -1,-0.1f,-0.01f,0,0,false, 5, true, new float[] { 0, 2.4f, .28f, .2f, 0, 2, -5, 0, 10, 0, 8, 2.6f, .45f, .60f, 12 },
                4,366,53,142, 0.57358f, 0.84169f, 128f, 412,424,44,84, 0.53864f, 0.765f, 64f),
            Part("torso",     -1, 0,0,0,0,false,10, true, new float[] { 7, 1, .30f, 0, 0 },
                120,369,105,139, 0.49714f, 0.14245f, 128f, 233,421,70,87, 0.49429f, 0.21724f, 64f),

            Part("arm_b_upper",3, -0.3f, 0.72f, -0.3f, 0.34f, true, 11, true, StandDesign.NoMotion,
                362,423,42,85, 0.47143f, 0.76424f, 128f, 272,298,38,60, 0.48421f, 0.69133f, 64f),
            Part("arm_b_lower",4, -0.3f, 0.34f, -0.3f,-0.01f, true, 12, true, StandDesign.NoMotion,
                181,282,36,76, 0.49444f, 0.78053f, 128f, 4,212,35,55, 0.49714f, 0.69382f, 64f),
            Part("fist_b",    5, -0.3f,-0.01f,-0.3f,-0.16f, true, 13, true, StandDesign.NoMotion,
                48,171,38,33, 0.46842f, 0.74303f, 128f, 470,233,36,34, 0.48333f, 0.62529f, 64f),
            Part("hand_b_open",5,-0.3f,-0.01f, 0,0,false,    13, true, new float[] { 9, 0, 0, 0, 0 },
                47,219,43,48, 0.41395f, 0.82333f, 128f, 272,226,39,41, 0.44615f, 0.68927f, 64f),
            Part("pad_b",     3, -0.3f, 0.72f, 0,0,false,    14, true, StandDesign.NoMotion,
                211,225,53,42, 0.5434f, 0.33238f, 128f, 418,229,44,38, 0.52045f, 0.40737f, 64f),
            Part("head",      3,  0.02f,0.86f, 0,0,false,    15, true, StandDesign.NoMotion,
                4,275,75,83, 0.54347f, 0.13108f, 128f, 318,299,55,59, 0.52509f, 0.24475f, 64f),
            Part("arm_f_upper",3, 0.28f, 0.73f, 0.28f, 0.35f, true, 17, true, StandDesign.NoMotion,
                311,423,43,85, 0.46605f, 0.76753f, 128f, 225,298,39,60, 0.47487f, 0.69367f, 64f),
            Part("arm_f_lower",10,0.28f, 0.35f, 0.28f, 0,    true, 18, true, StandDesign.NoMotion,
                136,282,37,76, 0.48757f, 0.78421f, 128f, 442,303,36,55, 0.48667f, 0.69636f, 64f),
            Part("fist_f",    11, 0.28f, 0,    0.28f,-0.15f, true, 19, true, StandDesign.NoMotion,
                94,171,37,33, 0.46054f, 0.75152f, 128f, 4,170,36,34, 0.47278f, 0.62941f, 64f),
            Part("hand_f_open",11,0.28f, 0,    0,0,false,     19, true, new float[] { 9, 0, 0, 0, 0 },
                98,219,43,48, 0.41953f, 0.80833f, 128f, 319,226,39,41, 0.44923f, 0.68049f, 64f),
            Part("pad_f",     3, 0.28f, 0.73f, 0,0,false,     20, true, StandDesign.NoMotion,
                149,222,54,45, 0.44519f, 0.33867f, 128f, 366,227,44,40, 0.46636f, 0.4155f, 64f),
        };

        // Storm's middle rows reuse values close to Gesture's. Row 0.75 carries 66/88, 116/100 and
        // 7/14 against Gesture's 64/88, 118/96 and 7/14, so retuning this pose may call for
        // retuning storm too.
        Idle    = MakePose(true, -74f,  18f, true, -104f, -36f, -1f, 2f);
        Gesture = MakePose(true,  64f,  88f, true,  118f,  96f,  7f,14f);
        SetStrikeBack(-124f, 16f);
        SetChamber(-128f, 84f);
        // Unlike White Album's style, this one also sets Windup and WindupPull.
        Style = new StandStyleDef
        {
            Size = 1.05f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f,
            Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f,
            Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
            ChestX = 0f, ChestY = 0.5f,
            Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
            HeadLook = 0.30f, HeadMax = 18f,
            LeanStrike = 13f, LeanRush = 10f,
            RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8f, RushSpread = 0.32f, RushReach = 1f,
            GhostLife = 0.30f, GhostAlpha = 0.55f, GestureTime = 0.8f, Reach = 0f, Windup = 0.13f, WindupPull = 0.15f,
            Ghosts = 5,
        };

        // Every clip row holds 17 shared values plus six for each listed part name, in list order.
        // Storm lists five names, so its rows are 17 + 5×6 = 47 values wide, and gale lists four,
        // so its rows are 41 wide. The first value rises from 0 to 1 down the rows. The first and
        // last rows match except for that value, so each clip ends in the state it began. In the
        // middle rows, the last value of each part's group is -1 for the fists and +1 for the open
        // hands and the cloud.
        Clips = new[]
        {
            new StandClipDef("storm", false, 0f, 0, false, false, new[] { "rain_cloud", "fist_f", "fist_b", "hand_f_open", "hand_b_open" }, new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.3f, 2f, 1f, 0f, 70f, 92f, 1f, 0f, 112f, 96f, 8f, 16f, 0f, 0.1f, 0f, 1f, 1f, 0f, 0.15f, 0f, 1.6f, 1.6f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                0.75f, 3f, 1f, 0f, 66f, 88f, 1f, 0f, 116f, 100f, 7f, 14f, 0f, 0.08f, 0f, 1f, 1f, 0f, 0.18f, 0f, 1.7f, 1.7f, 0f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
            }),

            new StandClipDef("gale", false, 0f, 0, true, false, new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" }, new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                0.25f, 2f, 1f, 0f, 150f, 100f, 1f, 0f, 160f, 110f, 12f, 4f, -0.12f, 0.03f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                0.45f, 1f, 1f, 1f, 0f, 4f, 1f, 1f, 6f, 8f, -14f, -2f, 0.24f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                0.8f, 3f, 1f, 1f, 2f, 6f, 1f, 1f, 8f, 10f, -12f, -2f, 0.22f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
            }),
        };
    }
}
