/*
 * Defines a stand with a rapier part, filled in by the constructor as literal data: identity
 * strings, one alternate atlas variant, sixteen sprite parts, idle and gesture poses, two further
 * calls (SetStrikeBack and SetChamber), a style block and two clips. Unlike the other two designs,
 * its arms are chains of upper, lower and fist entries, each pointing by array position at the
 * previous link, with the rapier attached after the front fist. Several Gesture pose numbers are
 * repeated literally inside the armor_off clip, so those places must be edited together.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    sealed class SilverChariotDesign : StandDesign
    {
        public SilverChariotDesign()
        {
            Key = "silver_chariot";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Silver Chariot" };
            Atlas = "stand_silver_chariot";
            // The single variant pairs a second atlas name, the base Atlas string plus a _kyber
            // suffix, with its own one-entry title list.
            Variants = new[]
            {
                new StandVariantDef("stand_silver_chariot_kyber", new[] { "Kyber Rapier" }),
            };
            // Only the six arm and fist entries pass true as the seventh argument, and each
            // carries a second coordinate pair equal to the first pair of the next link. For
            // example, arm_b_upper runs from (-0.27, 0.71) to (-0.27, 0.35), where arm_b_lower
            // starts, and fist_b ends at (-0.27, -0.13). The front arm chains the same way, and
            // the rapier starts at (0.26, -0.12), where fist_f ends. Each pad sits at its upper
            // arm's start point. The second-argument numbers (4 and 5 for the back arm; 11, 12 and
            // 13 for the front arm and rapier; 8 and 9 for the plume chain) are positions in this
            // array, so reordering entries means renumbering them.
            Parts = new[]
            {
                Part("leg_far", -1, 0.09f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0f, 2f, 0.30f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 124, 368, 43, 140, 0.43535f, 0.866f, 128f, 452, 425, 39, 83, 0.45795f, 0.78458f, 64f),
                Part("leg_near", -1, -0.09f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0f, 2.2f, 0.30f, 0.20f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 67, 366, 49, 142, 0.58531f, 0.86085f, 128f, 330, 424, 42, 84, 0.54381f, 0.78119f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1f, 0.34f, 0f, 0f }, 175, 376, 94, 132, 0.50213f, 0.09697f, 128f, 380, 425, 64, 83, 0.50156f, 0.17952f, 64f),
                Part("fauld", 2, 0f, 0f, 0f, 0f, false, 9, true,
                    new float[] { 2f, -4f, 2f, 10f, 0f, 8f, 2.6f, 0.40f, 0.7f, 16f }, 265, 296, 74, 57, 0.50270f, 0.80351f, 128f, 199, 219, 54, 46, 0.50185f, 0.69348f, 64f),
                Part("arm_b_upper", 2, -0.27f, 0.71f, -0.27f, 0.35f, true, 11, true,
                    NoMotion, 4, 273, 38, 80, 0.49053f, 0.77100f, 128f, 347, 296, 36, 57, 0.49500f, 0.69018f, 64f),
                Part("arm_b_lower", 4, -0.27f, 0.35f, -0.27f, 0.01f, true, 12, true,
                    NoMotion, 217, 281, 40, 72, 0.49100f, 0.78611f, 128f, 50, 212, 37, 53, 0.49514f, 0.69434f, 64f),
                Part("fist_b", 5, -0.27f, 0.01f, -0.27f, -0.13f, true, 13, true,
                    NoMotion, 311, 172, 35, 32, 0.47543f, 0.75250f, 128f, 225, 171, 35, 33, 0.48057f, 0.62242f, 64f),
                Part("pad_b", 2, -0.27f, 0.71f, 0f, 0f, false, 14, true,
                    NoMotion, 322, 223, 50, 42, 0.55280f, 0.42095f, 128f, 175, 166, 42, 38, 0.53143f, 0.45632f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true,
                    NoMotion, 96, 275, 64, 78, 0.51187f, 0.13949f, 128f, 435, 297, 49, 56, 0.50776f, 0.24893f, 64f),
                Part("plume", 8, -0.12f, 1.28f, 0f, 0f, false, 2, true,
                    new float[] { 0f, 3f, 0.40f, 0.2f, 0f, 2f, -6f, 3f, 18f, 0f, 8f, 2.3f, 0.35f, 0.8f, 26f }, 95, 217, 96, 48, 0.92542f, 0.68000f, 128f, 380, 224, 65, 41, 0.81415f, 0.60537f, 64f),
                Part("plume_tip", 9, -0.62f, 1.22f, 0f, 0f, false, 1, true,
                    new float[] { 0f, 5f, 0.50f, 0.4f, 0f, 2f, -5f, 3f, 16f, 0f, 8f, 1.8f, 0.30f, 0.9f, 32f }, 4, 163, 57, 41, 0.89193f, 0.73073f, 128f, 121, 166, 46, 38, 0.73739f, 0.63105f, 64f),
                Part("arm_f_upper", 2, 0.26f, 0.72f, 0.26f, 0.36f, true, 17, true,
                    NoMotion, 50, 273, 38, 80, 0.48632f, 0.77450f, 128f, 391, 296, 36, 57, 0.49278f, 0.69263f, 64f),
                Part("arm_f_lower", 11, 0.26f, 0.36f, 0.26f, 0.02f, true, 18, true,
                    NoMotion, 168, 281, 41, 72, 0.49951f, 0.79000f, 128f, 4, 212, 38, 53, 0.49316f, 0.69698f, 64f),
                Part("fist_f", 12, 0.26f, 0.02f, 0.26f, -0.12f, true, 19, true,
                    NoMotion, 354, 173, 35, 31, 0.47086f, 0.75355f, 128f, 268, 171, 35, 33, 0.47829f, 0.62667f, 64f),
                Part("rapier", 13, 0.26f, -0.12f, 0f, 0f, false, 16, true,
                    NoMotion, 4, 361, 55, 147, 0.49964f, 0.94857f, 128f, 277, 417, 45, 91, 0.49422f, 0.86505f, 64f),
                Part("pad_f", 2, 0.26f, 0.72f, 0f, 0f, false, 20, true,
                    NoMotion, 261, 221, 53, 44, 0.42415f, 0.43091f, 128f, 69, 165, 44, 39, 0.44864f, 0.46103f, 64f),
            };
            Idle = MakePose(true, -64f, 6f, true, -112f, -46f, -2f, 0f);
            // Gesture's six numbers (-38, 92, -124, -64, 4, 6) reappear in armor_off's array right
            // after its 0.45 value. The run after its 0.20 value differs only in -40 and 6 where
            // Gesture has -38 and 4. Changing this pose alone leaves the clip holding the old
            // numbers.
            Gesture = MakePose(true, -38f, 92f, true, -124f, -64f, 4f, 6f);
            // This is the only design here that calls SetStrikeBack and SetChamber. The other two
            // leave whatever StandDesign holds for them otherwise.
            SetStrikeBack(168f, 118f);
            SetChamber(-150f, 60f);
            // Compared with the other designs, Reach is the largest at 2.1 (Scary Monsters uses
            // 1.1). Ghosts is 6 where the others use 4, and LeanStrike 18 and LeanRush 12 are the
            // highest of the three. RushRate 10 and GhostLife 0.3 also exceed the other two
            // designs' values.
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
                Alpha = 0.9f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 18f,
                LeanRush = 12f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.30f,
                RushRate = 10f,
                RushSpread = 0.26f,
                RushReach = 1f,
                GhostLife = 0.3f,
                GhostAlpha = 0.55f,
                GestureTime = 0.7f,
                Reach = 2.1f,
                Windup = 0.12f,
                WindupPull = 0.12f,
                Ghosts = 6,
            };
            // parry passes an empty name list, while armor_off names pad_f, pad_b and fauld, all
            // keys given to Part above. parry is the only clip across the three designs whose
            // first boolean is true, paired with 0.36. The pair -120 and -30 recurs five times in
            // parry's array, so any change to it has to be made at every occurrence to stay
            // consistent.
            Clips = new[]
            {
                new StandClipDef("parry", true, 0.36f, 1, true, false, new string[0], new float[] { 0f, 3f, 1f, 1f, 30f, 40f, 1f, 0f, -120f, -30f, -6f, -4f, -0.35f, 0f, 0f, 1f, 1f, 0.25f, 4f, 1f, 1f, -10f, 20f, 1f, 0f, -120f, -30f, -9f, -4f, -0.33f, -0.02f, 0f, 1f, 1f, 0.50f, 4f, 1f, 1f, -45f, 0f, 1f, 0f, -120f, -30f, -6f, -4f, -0.35f, 0f, 0f, 1f, 1f, 0.75f, 4f, 1f, 1f, 5f, 60f, 1f, 0f, -120f, -30f, -9f, -4f, -0.33f, 0.02f, 0f, 1f, 1f, 1f, 4f, 1f, 1f, 30f, 40f, 1f, 0f, -120f, -30f, -6f, -4f, -0.35f, 0f, 0f, 1f, 1f }),
                new StandClipDef("armor_off", false, 0f, 0, true, false, new[] { "pad_f", "pad_b", "fauld" }, new float[] { 0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.20f, 2f, 1f, 0f, -40f, 92f, 1f, 0f, -124f, -64f, 6f, 6f, 0f, 0.06f, 0f, 1.04f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.45f, 2f, 1f, 0f, -38f, 92f, 1f, 0f, -124f, -64f, 4f, 6f, 0.10f, 0.05f, 0f, 0.96f, 1f, 0.25f, 0.3f, -40f, 1f, 1f, -0.8f, -0.3f, 0.25f, 40f, 1f, 1f, -0.8f, 0f, -0.35f, 10f, 1f, 1f, -0.8f, 0.8f, 3f, 1f, 0f, -20f, 20f, 1f, 0f, -120f, -50f, -6f, 0f, 0.2f, 0f, 0f, 1f, 1f, 0.25f, 0.3f, -40f, 1f, 1f, -0.8f, -0.3f, 0.25f, 40f, 1f, 1f, -0.8f, 0f, -0.35f, 10f, 1f, 1f, -0.8f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
