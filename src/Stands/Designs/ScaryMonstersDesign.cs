/*
 * Builds one stand's full definition as literal data inside a parameterless constructor: identity
 * strings, nine sprite parts, two poses, a style block and two clips. Nothing here runs per frame.
 * The inherited Part and MakePose helpers and the StandStyleDef and StandClipDef types take the
 * numbers as given, and each new instance gets freshly created arrays. The clips refer to parts by
 * the same strings passed to Part, so renaming a part means renaming it in the clip lists too.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    sealed class ScaryMonstersDesign : StandDesign
    {
        public ScaryMonstersDesign()
        {
            // Key is a lowercase, underscore-separated identifier, and Atlas is the same string
            // with a stand_ prefix; all three designs in this folder follow that pattern.
            Key = "scary_monsters";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new[] { "Scary Monsters" };
            Atlas = "stand_scary_monsters";
            // Each entry's second argument is either -1 or the position of an earlier entry in
            // this array. For example, tail_tip gives 1 (tail), arm_far, head and arm_near give 3
            // (torso), and jaw gives 5 (head). Inserting or reordering entries shifts which entry
            // those numbers land on. The two legs' fifteen-value arrays match except at the fourth
            // value (0.5 against 0) and the seventh and ninth (-5 and 10 against -6 and 12). The
            // two arms' arrays differ only at the fourth value (0.3 against 0).
            Parts = new[]
            {
                Part("leg_far", -1, 0.16f, 0.10f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2.5f, 0.42f, 0.5f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.8f, 0.4f, 0.6f, 14f }, 64, 381, 53, 127, 0.29208f, 0.85984f, 128f, 4, 291, 44, 81, 0.36909f, 0.78519f, 64f),
                Part("tail", -1, -0.28f, 0.16f, 0f, 0f, false, 6, true,
                    new float[] { 0f, 3f, 0.31f, 0.2f, 0f, 2f, 6f, -3f, 14f, 0f, 8f, 2.2f, 0.32f, 0.8f, 22f }, 4, 166, 95, 47, 0.88589f, 0.42298f, 128f, 107, 172, 65, 41, 0.77815f, 0.46195f, 64f),
                Part("tail_tip", 1, -0.84f, 0.29f, 0f, 0f, false, 6, true,
                    new float[] { 0f, 5f, 0.31f, 0.45f, 0f, 2f, 8f, -4f, 18f, 0f, 8f, 2f, 0.3f, 0.85f, 30f }, 4, 90, 77, 24, 0.88935f, 0.52167f, 128f, 82, 129, 56, 29, 0.76321f, 0.50897f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1.4f, 0.45f, 0f, 0f }, 107, 299, 127, 73, 0.37795f, 0.16986f, 128f, 81, 229, 81, 54, 0.40123f, 0.28148f, 64f),
                Part("arm_far", 3, 0.46f, 0.24f, 0f, 0f, false, 7, true,
                    new float[] { 0f, 6f, 0.6f, 0.3f, 0f }, 180, 175, 28, 38, 0.31714f, 0.76632f, 128f, 4, 122, 31, 36, 0.41742f, 0.64056f, 64f),
                Part("head", 3, 0.5f, 0.36f, 0f, 0f, false, 12, true,
                    NoMotion, 125, 418, 104, 90, 0.14423f, 0.21644f, 128f, 4, 221, 69, 62, 0.23188f, 0.29419f, 64f),
                Part("jaw", 5, 0.74f, 0.63f, 0f, 0f, false, 11, true,
                    new float[] { 0f, 1.5f, 0.5f, 0f, 0f }, 89, 95, 57, 19, 0.13544f, 0.52842f, 128f, 146, 131, 46, 27, 0.2687f, 0.51926f, 64f),
                Part("leg_near", -1, 0.06f, 0.08f, 0f, 0f, false, 14, true,
                    new float[] { 0f, 2.5f, 0.42f, 0f, 0f, 2f, -6f, 0f, 12f, 0f, 8f, 2.8f, 0.4f, 0.6f, 14f }, 4, 380, 52, 128, 0.32077f, 0.85656f, 128f, 56, 291, 43, 81, 0.39163f, 0.78173f, 64f),
                Part("arm_near", 3, 0.5f, 0.22f, 0f, 0f, false, 15, true,
                    new float[] { 0f, 6f, 0.6f, 0f, 0f }, 216, 176, 28, 37, 0.32143f, 0.77189f, 128f, 43, 122, 31, 36, 0.41935f, 0.64667f, 64f),
            };
            Idle = MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            // Idle and Gesture pass identical arguments except the last two, which are 0 and 0 for
            // Idle and 10 and 14 here, so those are the only values that separate the two poses.
            Gesture = MakePose(false, 0f, 0f, false, 0f, 0f, 10f, 14f);
            // Sets the same members as Silver Chariot, including Windup and WindupPull, which Sex
            // Pistols leaves at the type's initial values. Ghosts is the only integer member.
            Style = new StandStyleDef
            {
                Size = 1f,
                IdleOffsetX = -1.05f,
                IdleOffsetY = 0.15f,
                Bob = 0.04f,
                BobHz = 0.6f,
                Drift = 0.05f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0.4f,
                ChestY = 0.4f,
                Alpha = 0.9f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.35f,
                HeadMax = 20f,
                LeanStrike = 12f,
                LeanRush = 6f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.30f,
                RushRate = 7f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.24f,
                GhostAlpha = 0.55f,
                GestureTime = 0.6f,
                Reach = 1.1f,
                Windup = 0.18f,
                WindupPull = 0.25f,
                Ghosts = 4,
            };
            // Every name in the clips' string arrays matches a key given to Part above. pounce
            // names four parts (leg_near, leg_far, jaw, tail), while bite names only jaw. Apart
            // from the name, the two clips' leading arguments differ at the integer (0 against 4)
            // and the last boolean (true against false).
            Clips = new[]
            {
                new StandClipDef("pounce", false, 0f, 0, true, true, new[] { "leg_near", "leg_far", "jaw", "tail" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.18f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 8f, -10f, -0.12f, -0.12f, 0f, 1f, 1f, 0f, 0f, 18f, 1f, 1f, 0f, 0f, 0f, 18f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.5f, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -10f, 6f, 0.7f, 0.08f, 0f, 1f, 1f, 0f, 0f, -34f, 1f, 1f, 0f, 0f, 0f, -30f, 1f, 1f, 0f, 0f, 0f, -26f, 1f, 1f, 0f, 0f, 0f, -8f, 1f, 1f, 0f, 0.8f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -4f, 0f, 0.85f, 0f, 0f, 1f, 1f, 0f, 0f, -12f, 1f, 1f, 0f, 0f, 0f, -10f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
                new StandClipDef("bite", false, 0f, 4, true, false, new[] { "jaw" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -0.9f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.35f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -12f, 8f, -1f, 0f, 0f, 1f, 1f, 0f, 0f, -26f, 1f, 1f, 0f, 0.55f, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -18f, -4f, -0.75f, -0.02f, 0f, 1f, 1f, 0f, 0f, 4f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -1f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
