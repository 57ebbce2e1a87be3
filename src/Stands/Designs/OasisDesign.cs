/*
 * Sets up one stand design entirely in its constructor, using literal data only. It assigns the
 * identity strings, a Parts array of sprite entries, idle and gesture poses, strike-back and
 * chamber values, a style block and two clips. Nothing here computes a value. Each number is
 * handed to inherited helpers (Part, MakePose, SetStrikeBack, SetChamber) or to the StandStyleDef
 * and StandClipDef types, which decide what it means. The one link within the file is by name: the
 * clips refer to Parts entries through their name strings.
 */
namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// The class adds no fields or methods of its own. All its state is what this constructor
    /// assigns to inherited members.
    /// </summary>
    [StandDesign]
    internal sealed class OasisDesign : StandDesign
    {
        public OasisDesign()
        {
            // Atlas below is this key with a "stand_" prefix, the same pattern the other two
            // designs follow. Renaming the key without the atlas, or the reverse, breaks that
            // match.
            Key = "oasis";
            JojoPart = "Part 5: Golden Wind";
            // A single title. Titles is still an array, so a design can supply more than one.
            Titles = new[] { "Oasis" };
            Atlas = "stand_oasis";
            // The second argument of each non-root entry equals another entry's position in this
            // array: arm_b_upper's 2 is torso, fist_b's 4 is arm_b_lower and flap's 8 is head.
            // Inserting or reordering entries therefore shifts what those numbers line up with.
            // Where the seventh argument is true, the fifth and sixth values equal the next link's
            // third and fourth. For example, arm_b_upper ends at (-0.3, 0.33), where arm_b_lower
            // starts, and arm_b_lower ends at (-0.3, -0.03), where fist_b starts. The motion
            // arrays hold 5, 10 or 15 values. Each entry then ends with two groups of seven
            // numbers, closing in 128f and 64f; splash's 64f group is all zeros.
            Parts = new[]
            {
                Part("leg_far", -1, 0.10f, -0.02f, 0f, 0f, false, 4, true,
                    new[]
                    {
                        0f, 2f, 0.30f, 0.4f,
                        0f, 2f, -3f,
                        0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f
                    },
                    192, 379, 60, 129, 0.38333f, 0.83132f, 128f,
                    4, 285, 47, 78, 0.42553f, 0.75154f, 64f),
                Part("leg_near", -1, -0.10f, -0.02f, 0f, 0f, false, 5, true,
                    new[]
                    {
                        0f, 2.4f, 0.30f, 0.2f,
                        0f, 2f, -4f,
                        0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f
                    },
                    126, 377, 58, 131, 0.54138f, 0.81863f, 128f,
                    447, 429, 45, 79, 0.51556f, 0.74203f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new[]
                    {
                        7f, 1.4f, 0.40f, 0f, 0f
                    },
                    4, 371, 114, 137, 0.5193f, 0.12993f, 128f,
                    260, 422, 74, 86, 0.51486f, 0.20814f, 64f),

                Part("arm_b_upper", 2, -0.3f, 0.71f, -0.3f, 0.33f, true, 11, true, NoMotion,
                    342, 422, 44, 86, 0.47273f, 0.76372f, 128f,
                    4, 217, 39, 60, 0.48462f, 0.68900f, 64f),
                Part("arm_b_lower", 3, -0.3f, 0.33f, -0.3f, -0.03f, true, 12, true, NoMotion,
                    59, 285, 36, 78, 0.49444f, 0.78256f, 128f,
                    51, 221, 35, 56, 0.49714f, 0.69679f, 64f),
                Part("fist_b", 4, -0.3f, -0.03f, -0.3f, -0.19f, true, 13, true, NoMotion,
                    148, 175, 38, 34, 0.46842f, 0.76353f, 128f,
                    285, 175, 36, 34, 0.48333f, 0.63176f, 64f),
                Part("fin_b", 4, -0.38f, 0.33f, 0f, 0f, false, 10, true,
                    new[]
                    {
                        8f, 2.6f, 0.40f, 0.5f, 12f
                    },
                    193, 228, 30, 49, 0.78533f, 0.91918f, 128f,
                    269, 235, 32, 42, 0.63375f, 0.75048f, 64f),
                Part("pad_b", 2, -0.3f, 0.71f, 0f, 0f, false, 14, true, NoMotion,
                    51, 175, 42, 34, 0.56667f, 0.34353f, 128f,
                    194, 175, 38, 34, 0.53684f, 0.42176f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    147, 289, 61, 74, 0.40590f, 0.14703f, 128f,
                    137, 223, 48, 54, 0.43500f, 0.25815f, 64f),
                Part("flap", 8, -0.09f, 1.20f, 0f, 0f, false, 14, true,
                    new[]
                    {
                        2f, -4f, 2f, 10f, 0f,
                        8f, 2.4f, 0.40f, 0.7f, 16f
                    },
                    349, 240, 38, 37, 0.83368f, 0.74054f, 128f,
                    395, 241, 36, 36, 0.67611f, 0.63056f, 64f),

                Part("arm_f_upper", 2, 0.28f, 0.72f, 0.28f, 0.34f, true, 17, true, NoMotion,
                    394, 423, 45, 85, 0.46756f, 0.76424f, 128f,
                    450, 303, 40, 60, 0.47550f, 0.69133f, 64f),
                Part("arm_f_lower", 10, 0.28f, 0.34f, 0.28f, -0.02f, true, 18, true, NoMotion,
                    103, 285, 36, 78, 0.47333f, 0.78615f, 128f,
                    94, 221, 35, 56, 0.48629f, 0.69929f, 64f),
                Part("fist_f", 11, 0.28f, -0.02f, 0.28f, -0.18f, true, 19, true, NoMotion,
                    101, 175, 39, 34, 0.46256f, 0.77176f, 128f,
                    240, 175, 37, 34, 0.47351f, 0.63588f, 64f),
                Part("fin_f", 11, 0.20f, 0.34f, 0f, 0f, false, 16, true,
                    new[]
                    {
                        8f, 2.6f, 0.40f, 0.5f, 12f
                    },
                    231, 228, 30, 49, 0.79333f, 0.92490f, 128f,
                    309, 235, 32, 42, 0.63750f, 0.75381f, 64f),
                Part("pad_f", 2, 0.28f, 0.72f, 0f, 0f, false, 20, true, NoMotion,
                    439, 242, 44, 35, 0.41000f, 0.34171f, 128f,
                    4, 174, 39, 35, 0.44923f, 0.42800f, 64f),

                Part("splash", -1, 0f, -0.55f, 0f, 0f, false, 24, true,
                    new[]
                    {
                        9f, 0f, 0f, 0f, 0f,
                        4f, 0.05f, 1.4f, 0f, 0f
                    },
                    216, 303, 226, 60, 0.50088f, 0.25667f, 128f,
                    0, 0, 0, 0, 0f, 0f, 0f)
            };

            // Both poses use MakePose's eight-argument shape and differ in every value except the
            // two leading true flags.
            Idle = MakePose(true, -55f, -10f, true, -100f, -70f, -14f, 8f);
            Gesture = MakePose(true, -20f, 20f, true, -140f, -120f, -18f, 12f);
            // Paisley Park calls these two with the same first value of -130f for the chamber but
            // different second values. Only this design and Paisley Park make these calls.
            SetStrikeBack(-130f, -95f);
            SetChamber(-130f, 85f);

            // In an object initializer, any property left unlisted keeps whatever StandStyleDef
            // gives it by default. Windup and WindupPull are set only in this design, and Ghosts
            // is 5 here against 4 in the other two.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -0.85f,
                IdleOffsetY = 0.7f,
                Bob = 0.08f,
                BobHz = 0.382f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0f,
                ChestY = 0.5f,
                Alpha = 0.90f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 18f,
                LeanRush = 12f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 8.5f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.28f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0f,
                Windup = 0.16f,
                WindupPull = 0.2f,
                Ghosts = 5
            };

            // Each clip's string array must name entries of Parts exactly; here both clips name
            // "splash". The float arrays are positional with no separators, so inserting or
            // dropping one value shifts every value after it. In "swim", the 21 values after the
            // leading 0f, 3f reappear unchanged as the last 21 values, so its last block equals
            // its first. "swim" is also the only clip in this file with true and 0.7f as its
            // second and third arguments.
            Clips = new[]
            {
                new StandClipDef("surface", false, 0f, 2, true, false, new[] { "splash" },
                    new[]
                    {
                        0f, 3f, 1f, 0f, -100f, -60f, 1f, 0f, -80f, -40f, -25f, -10f, 0.2f, -1.3f, 0f,
                        1f, 0f, 0f, 0f, 0f, 0.6f, 1f, 1f, 0.3f, 2f,
                        1f, 0f, 60f, 85f, 1f, 0f, -130f, -100f, 12f, 14f, 0.25f, 0.15f, 0f, 1.05f, 1f, 0f, -1f, 0f, 1.2f, 1f, 1f, 0.55f, 3f,
                        1f, 0f, 80f, 95f, 1f, 0f, -140f, -110f, 14f, 16f, 0.25f, 0.3f, 0f, 1.04f, 1f, 0f, -1.2f, 0f, 1.4f, 1f, 0.6f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),

                new StandClipDef("swim", true, 0.7f, 2, true, false, new[] { "splash" },
                    new[]
                    {
                        0f, 3f, 1f, 0f, 20f, 10f, 1f, 0f, 30f, 20f, -60f, 30f, 0f, -0.35f, 0f, 1f, 0.8f, 0f, 0f, 0f, 1f, 1f, 1f,
                        0.5f, 3f, 1f, 0f, -60f, -90f, 1f, 0f, -50f, -80f, -62f, 32f, 0.08f, -0.38f, 0f, 1f, 0.8f, 0f, 0f, 0f, 1.1f, 1f, 1f, 1f, 3f,
                        1f, 0f, 20f, 10f, 1f, 0f, 30f, 20f, -60f, 30f, 0f, -0.35f, 0f, 1f, 0.8f, 0f, 0f, 0f, 1f, 1f, 1f
                    })
            };
        }
    }
}
