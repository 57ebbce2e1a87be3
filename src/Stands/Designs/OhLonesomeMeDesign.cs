/*
 * Defines a stand design whose constructor assigns only literal data: identity strings, seven
 * sprite parts, two poses, a style block and two clips. Unlike the other two designs, it has no
 * arm chain, and it makes no strike-back or chamber call. Its clips name parts by string, so the
 * clip lists and the part names must stay in step.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class OhLonesomeMeDesign : StandDesign
    {
        public OhLonesomeMeDesign()
        {
            // The atlas name is this key with a "stand_" prefix.
            Key = "oh_lonesome_me";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "Oh! Lonesome Me" };
            Atlas = "stand_oh_lonesome_me";
            // Entries are referenced by position: piece_1, piece_2 and piece_3 pass 0, which is
            // tail, and noose passes 4, which is torso. Tail, torso and whirl pass -1. The three
            // piece entries have identical motion arrays except for the fifth value, which steps
            // 0, 0.3, 0.6. Every entry passes false as its seventh argument, so none of them
            // carries the end-point pairs used by arm entries in the other designs. Whirl's 64f
            // sprite group is all zeros.
            Parts = new[]
            {
                Part("tail", -1, -0.3f, 0.3f, 0f, 0f, false, 4, true,
                    new[]
                    {
                        0f, 5f, 0.35f, 0f,
                        0f, 2f, -10f,
                        0f, 20f, 0f, 8f, 2f, 0.35f, 0.75f, 22f
                    },
                    4, 373, 56, 135, 0.85000f, 0.93630f, 128f,
                    207, 280, 45, 85, 0.71778f, 0.84941f, 64f),
                Part("piece_1", 0, -0.5f, 0.1f, 0f, 0f, false, 5, true,
                    new[]
                    {
                        1f, 0f, 0.03f, 0.6f,
                        0f, 8f, 2.4f, 0.35f, 0.6f, 18f
                    },
                    148, 187, 51, 46, 0.54902f, 0.60435f, 128f,
                    4, 106, 43, 40, 0.52326f, 0.56000f, 64f),
                Part("piece_2", 0, -0.6f, -0.15f, 0f, 0f, false, 5, true,
                    new[]
                    {
                        1f, 0f, 0.03f, 0.6f,
                        0.3f, 8f, 2.4f, 0.35f, 0.6f, 18f
                    },
                    207, 192, 45, 41, 0.56000f, 0.65366f, 128f,
                    55, 108, 40, 38, 0.52750f, 0.58947f, 64f),
                Part("piece_3", 0, -0.55f, -0.42f, 0f, 0f, false, 5, true,
                    new[]
                    {
                        1f, 0f, 0.03f, 0.6f,
                        0.6f, 8f, 2.4f, 0.35f, 0.6f, 18f
                    },
                    103, 110, 39, 36, 0.40000f, 0.67333f, 128f,
                    150, 111, 37, 35, 0.44054f, 0.58914f, 64f),
                Part("torso", -1, 0f, 0.3f, 0f, 0f, false, 10, true,
                    new[]
                    {
                        7f, 1.5f, 0.40f, 0f, 0f
                    },
                    80, 268, 119, 97, 0.46218f, 0.33402f, 128f,
                    63, 167, 77, 66, 0.46753f, 0.38182f, 64f),
                Part("noose", 4, 0.42f, 0.42f, 0f, 0f, false, 12, true,
                    new[]
                    {
                        0f, 7f, 0.45f, 0f,
                        0f, 2f, -12f,
                        0f, 24f, 0f, 8f, 2.2f, 0.35f, 0.8f, 26f
                    },
                    4, 241, 68, 124, 0.34941f, 0.92548f, 128f,
                    4, 154, 51, 79, 0.39961f, 0.83392f, 64f),
                Part("whirl", -1, 0f, 0f, 0f, 0f, false, 14, true,
                    new[]
                    {
                        9f, 0f, 0f, 0f, 0f,
                        3f, 720f, 0f, 0f, 0f
                    },
                    68, 384, 124, 124, 0.50000f, 0.50000f, 128f,
                    0, 0, 0, 0, 0f, 0f, 0f)
            };

            // Both poses pass false with zeros for the first six arguments and differ only in the
            // seventh (-4 vs 14). The pose difference therefore comes down to that single value.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, -4f, 0f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 14f, 0f);

            // Reach is 0.6 here, while the other two designs set 0. Windup and WindupPull are left
            // at StandStyleDef's defaults.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -0.95f,
                IdleOffsetY = 0.85f,
                Bob = 0.07f,
                BobHz = 0.4f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0.3f,
                ChestY = 0.35f,
                Alpha = 0.90f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 14f,
                LeanRush = 8f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 8f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.24f,
                GhostAlpha = 0.55f,
                GestureTime = 0.5f,
                Reach = 0.6f,
                Ghosts = 4
            };

            // Clip targets are matched by name against Parts. "throw" names whirl and noose. "zip"
            // names tail together with all three pieces that pass tail's index as their second
            // argument. Both float arrays open with 0f, 3f followed by zeros. They are positional,
            // so adding a name to a clip's list does not adjust its numbers.
            Clips = new[]
            {
                new StandClipDef("throw", false, 0f, 0, true, false, new[] { "whirl", "noose" },
                    new[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.25f, 2f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 16f,
                        0f, -0.1f, 0.1f, 0f, 1f, 1f, 0f, 0.55f, 0f, 1f, 1f, 1f, 0f, 0f, 160f,
                        1f, 1f, 0f, 0.52f, 2f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -20f,
                        0f, 0.25f, 0.05f, 0f, 1f, 1f, 0.9f, 0.3f, 0f, 0.6f, 0.6f, 0.6f, 0.9f, 0.2f, -30f, 1.5f, 1.5f, 0f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    }),

                new StandClipDef("zip", false, 0f, 0, true, false, new[] { "piece_1", "piece_2", "piece_3", "tail" },
                    new[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0.3f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -24f,
                        0f, 0.35f, 0f, 0f, 1f, 1f, -0.25f, 0f, 0f, 1f, 1f, 0f, -0.45f, 0f, 0f, 1f, 1f, 0f, -0.65f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, -40f, 1f, 1f,
                        0f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f
                    })
            };
        }
    }
}
