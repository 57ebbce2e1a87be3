/*
 * Defines a stand built from a bullet, a rider and five pistol parts, all filled in by the
 * constructor as literal data with no per-frame logic. The part array, poses, style block and
 * clips are created anew for each instance. Both clips name the same six parts by the strings
 * given to Part, so renaming any of them means editing both clip lists. The pistols' motion arrays
 * keep stepped numeric relations that nothing computes; they hold only because the literals were
 * written that way.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    sealed class SexPistolsDesign : StandDesign
    {
        public SexPistolsDesign()
        {
            // Key, Atlas and Titles follow the same naming pattern as the other designs: Atlas is
            // Key with a stand_ prefix.
            Key = "sex_pistols";
            JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "Sex Pistols" };
            Atlas = "stand_sex_pistols";
            // Only rider gives a non-negative second argument, 0, which is bullet's position in
            // this array; every other entry gives -1. The five pistols use twenty-value arrays,
            // unlike the fifteen values of bullet and rider. Across the pistols, the ninth value
            // rises by 0.13 (1.1, 1.23, 1.36, 1.49, 1.62), the thirteenth by 0.09 (0.7 to 1.06)
            // and the seventeenth by 0.2 (2.2 to 3.0). Each pistol's fifth value (0, 0.4, 0.7,
            // 0.2, 0.55) reappears as its tenth and fourteenth, so editing one of those three
            // alone breaks the match.
            Parts = new[]
            {
                Part("bullet", -1, -0.02f, 0.38f, 0f, 0f, false, 9, true,
                    new float[] { 5f, 0.08f, 0.05f, 0.19f, 0.1f, 0f, 5f, 0.37f, 0f, 0f, 8f, 2.4f, 0.35f, 0.6f, 20f }, 4, 16, 70, 29, 0.50914f, 0.49793f, 128f, 147, 71, 52, 32, 0.50615f, 0.50688f, 64f),
                Part("rider", 0, -0.06f, 0.445f, 0f, 0f, false, 10, true,
                    new float[] { 1f, 0f, 0.02f, 1.1f, 0f, 0f, 6f, 0.8f, 0.3f, 0f, 8f, 2.6f, 0.32f, 0.8f, 25f }, 60, 186, 46, 66, 0.44609f, 0.23879f, 128f, 208, 126, 40, 50, 0.469f, 0.3276f, 64f),
                Part("pistol_0", -1, -0.48f, 0.92f, 0f, 0f, false, 6, true,
                    new float[] { 5f, 0.06f, 0.05f, 0.23f, 0f, 1f, 0f, 0.025f, 1.1f, 0f, 0f, 7f, 0.7f, 0f, 0f, 8f, 2.2f, 0.3f, 0.85f, 30f }, 4, 184, 48, 68, 0.45333f, 0.47882f, 128f, 110, 125, 41, 51, 0.47268f, 0.48588f, 64f),
                Part("pistol_1", -1, 0.06f, 1.12f, 0f, 0f, false, 4, true,
                    new float[] { 5f, 0.07f, 0.04f, 0.29f, 0.4f, 1f, 0f, 0.025f, 1.23f, 0.4f, 0f, 7f, 0.79f, 0.4f, 0f, 8f, 2.4f, 0.3f, 0.85f, 30f }, 169, 187, 46, 65, 0.45391f, 0.47938f, 128f, 4, 53, 40, 50, 0.4735f, 0.4916f, 64f),
                Part("pistol_2", -1, 0.5f, 0.8f, 0f, 0f, false, 7, true,
                    new float[] { 5f, 0.05f, 0.06f, 0.26f, 0.7f, 1f, 0f, 0.025f, 1.36f, 0.7f, 0f, 7f, 0.88f, 0.7f, 0f, 8f, 2.6f, 0.3f, 0.85f, 30f }, 114, 187, 47, 65, 0.45106f, 0.48f, 128f, 159, 126, 41, 50, 0.46585f, 0.492f, 64f),
                Part("pistol_3", -1, -0.6f, 0.32f, 0f, 0f, false, 3, true,
                    new float[] { 5f, 0.05f, 0.05f, 0.31f, 0.2f, 1f, 0f, 0.025f, 1.49f, 0.2f, 0f, 7f, 0.97f, 0.2f, 0f, 8f, 2.8f, 0.3f, 0.85f, 30f }, 58, 114, 44, 62, 0.44091f, 0.48f, 128f, 100, 55, 39, 48, 0.46667f, 0.48708f, 64f),
                Part("pistol_4", -1, 0.52f, 0.24f, 0f, 0f, false, 8, true,
                    new float[] { 5f, 0.06f, 0.05f, 0.21f, 0.55f, 1f, 0f, 0.025f, 1.62f, 0.55f, 0f, 7f, 1.06f, 0.55f, 0f, 8f, 3f, 0.3f, 0.85f, 30f }, 4, 111, 46, 65, 0.4513f, 0.48492f, 128f, 52, 53, 40, 50, 0.472f, 0.4952f, 64f),
            };
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            // Both poses pass false for both flags and zero for every number, so Gesture is
            // identical to Idle in this design.
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            // Windup and WindupPull are not set here, so they keep whatever initial values
            // StandStyleDef gives them, while the other two designs set both. LeanStrike, LeanRush
            // and ChestX are zero. Reach is 0.35, against 1.1 and 2.1 elsewhere.
            Style = new StandStyleDef
            {
                Size = 1.04f,
                IdleOffsetX = -0.88f,
                IdleOffsetY = 0.55f,
                Bob = 0.05f,
                BobHz = 0.45f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 9f,
                FollowPose = 22f,
                ChestX = 0f,
                ChestY = 0.6f,
                Alpha = 0.9f,
                AlphaPose = 0.97f,
                Glow = 0.26f,
                GlowPose = 0.38f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 0f,
                LeanRush = 0f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.30f,
                RushRate = 8f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.24f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 0.35f,
                Ghosts = 4,
            };
            // pass and summon list pistol_0 through pistol_4 and then bullet, in the same order,
            // and neither lists rider. Apart from the name, their leading arguments differ only at
            // the integer (1 for pass, 0 for summon) and the boolean after it (true against
            // false).
            Clips = new[]
            {
                new StandClipDef("pass", false, 0f, 1, true, false, new[] { "pistol_0", "pistol_1", "pistol_2", "pistol_3", "pistol_4", "bullet" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.2f, 0f, 0f, 1f, 1f, 0.7f, 0f, -18f, 1f, 1f, 0f, 0.5f, 0.04f, -18f, 1f, 1f, 0f, 0.3f, 0f, -18f, 1f, 1f, 0f, 0.15f, 0f, 0f, 1f, 1f, 0f, 0.1f, 0f, 0f, 1f, 1f, 0f, 0.25f, 0f, -8f, 1f, 1f, 0f, 0.6f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.3f, 0f, 0f, 1f, 1f, 0.9f, 0f, -18f, 1f, 1f, 0f, 0.95f, 0.04f, -18f, 1f, 1f, 0f, 0.9f, 0f, -18f, 1f, 1f, 0f, 0.85f, 0.04f, -18f, 1f, 1f, 0f, 0.8f, 0f, -18f, 1f, 1f, 0f, 0.6f, 0f, -14f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("summon", false, 0f, 0, false, false, new[] { "pistol_0", "pistol_1", "pistol_2", "pistol_3", "pistol_4", "bullet" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.6f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0.2f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.9f, 1f, 0f, 0f, 0f, 1.15f, 1.15f, 0f, 0f, 0f, 0f, 0.5f, 0.5f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0.1f, 0.1f, 0f, 0.45f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1.15f, 1.15f, 0f, 0f, 0f, 0f, 0.8f, 0.8f, 0f, 0f, 0f, 0f, 0.4f, 0.4f, 0f, 0f, 0f, 0f, 0.5f, 0.5f, 0f, 0.7f, 5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1.1f, 1.1f, 0f, 0f, 0f, 0f, 1.1f, 1.1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
