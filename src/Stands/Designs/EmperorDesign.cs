/*
 * Builds the Emperor stand in one constructor with a smaller setup than the other designs here:
 * three parts, two poses and a style block. It makes no SetStrikeBack or SetChamber call and
 * assigns no Clips.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class EmperorDesign : StandDesign
    {
        public EmperorDesign()
        {
            Key = "emperor";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Emperor" };
            Atlas = "stand_emperor";
            // Both bullets give 0 as their second argument, the head's index, while the head
            // itself gives -1.
            Parts = new[]
            {
                Part("head", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 1f, 0, 0.015f, 0.3f, 0 },
                    4, 140, 193, 112, 0.29637f, 0.67679f, 128f, 4, 59, 114, 73, 0.32544f, 0.63562f, 64f),
                Part("bullet_a", 0, 0.42f, 0.34f, 0f, 0f, false, 12, true,
                    new float[] { 5f, 0.32f, 0.07f, 0.21f, 0 },
                    208, 115, 32, 17, 0.4675f, 0.48941f, 128f, 126, 106, 33, 26, 0.48424f, 0.50615f, 64f),
                Part("bullet_b", 0, 0.2f, -0.3f, 0f, 0f, false, 6, true,
                    new float[] { 5f, 0.26f, 0.06f, 0.21f, 0.5f },
                    4, 34, 32, 17, 0.49375f, 0.49412f, 128f, 167, 106, 33, 26, 0.49697f, 0.50769f, 64f),
            };
            // Both poses pass false with zero angles and differ only in the final value: 4 for
            // idle and 38 for the gesture.
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 4f);
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 38f);
            // Reach 1.6, HeadLook 1 and HeadMax 40 depart from the 0, 0.3 and 18 used by the other
            // three designs, and Ghosts is 4 rather than 5.
            Style = new StandStyleDef
            {
                Size = 1.15f, IdleOffsetX = -0.95f, IdleOffsetY = 0.62f, Bob = 0.06f, BobHz = 0.382f,
                Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0.95f, ChestY = 0.03f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.34f, GlowPose = 0.46f,
                HeadLook = 1f, HeadMax = 40f, LeanStrike = 14f, LeanRush = 10f,
                RushOffsetX = 1.05f, RushOffsetY = 0.55f, RushRate = 8f, RushSpread = 0.32f,
                RushReach = 1f, GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.55f, Reach = 1.6f, Ghosts = 4
            };
        }
    }
}
