/*
 * Builds one stand design entirely inside its constructor by assigning literals: lookup key,
 * display metadata, atlas name, a 17-row part table, idle and gesture poses, strike-back and
 * chamber settings, a style block and two clips. Part rows refer to one another by array position,
 * and the clips refer to parts by name string, so the table and the clips have to be edited
 * together.
 */
namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class SilverChariotRequiemDesign : StandDesign
    {
        public SilverChariotRequiemDesign()
        {
            Key = "silver_chariot_requiem";
            JojoPart = "Part 5: Golden Wind";
            Titles = new string[] { "Silver Chariot Requiem" };
            Atlas = "stand_silver_chariot_requiem";
            // Rows are positional: each second argument is -1 or the zero-based index of an
            // earlier row, so mantle_tail's 0 is mantle, arm_b_lower's 5 is arm_b_upper and soul's
            // 13 is arm_f_lower; inserting or deleting a row leaves these literals pointing at the
            // wrong entries. The six arm and fist rows, the only ones with true as sixth argument,
            // carry a second coordinate pair that the next such row repeats as its first:
            // arm_b_upper runs from (-0.27, 0.79) to (-0.27, 0.36), arm_b_lower continues to -0.04
            // and fist_b to -0.21.
            Parts = new StandPartDef[]
            {
StandDesign.Part("mantle", -1, 0f, 0.94f, 0f, 0f, false, 2, true, new float[] {0f, 3f, 0.24f, 0f, 0f, 2f, -8f, 4f, 20f, 0f, 8f, 2f, 0.34f, 0.8f, 26f}, 48, 270, 109, 82, 0.74495f, 0.86732f, 128f, 47, 201, 72, 58, 0.68194f, 0.75966f, 64f),
StandDesign.Part("mantle_tail", 0, -0.52f, 0.5f, 0f, 0f, false, 1, true, new float[] {0f, 5f, 0.28f, 0.4f, 0f, 2f, -6f, 4f, 18f, 0f, 8f, 1.6f, 0.28f, 0.9f, 32f}, 204, 409, 71, 99, 0.57239f, 0.92727f, 128f, 310, 285, 53, 67, 0.54377f, 0.8194f, 64f),
StandDesign.Part("leg_far", -1, 0.08f, -0.02f, 0f, 0f, false, 4, true, new float[] {0f, 3f, 0.22f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.2f, 0.4f, 0.7f, 14f}, 56, 361, 39, 147, 0.44718f, 0.89279f, 128f, 401, 423, 37, 85, 0.46541f, 0.80729f, 64f),
StandDesign.Part("leg_near", -1, -0.08f, -0.02f, 0f, 0f, false, 5, true, new float[] {0f, 3.2f, 0.22f, 0.2f, 0f, 2f, -4f, 0f, 9f, 0f, 8f, 2.2f, 0.4f, 0.7f, 14f}, 4, 360, 44, 148, 0.59f, 0.88676f, 128f, 355, 422, 38, 86, 0.53895f, 0.80372f, 64f),
StandDesign.Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new float[] {7f, 2.2f, 0.2f, 0f, 0f}, 103, 363, 93, 145, 0.50753f, 0.11586f, 128f, 283, 418, 64, 90, 0.50156f, 0.19333f, 64f),
StandDesign.Part("arm_b_upper", 4, -0.27f, 0.79f, -0.27f, 0.36f, true, 11, true, StandDesign.NoMotion, 446, 423, 36, 85, 0.49f, 0.81082f, 128f, 456, 292, 35, 60, 0.49486f, 0.72433f, 64f),
StandDesign.Part("arm_b_lower", 5, -0.27f, 0.36f, -0.27f, -0.04f, true, 12, true, StandDesign.NoMotion, 233, 275, 31, 77, 0.50452f, 0.81662f, 128f, 182, 203, 33, 56, 0.49455f, 0.72214f, 64f),
StandDesign.Part("fist_b", 6, -0.27f, -0.04f, -0.27f, -0.21f, true, 13, true, StandDesign.NoMotion, 381, 219, 36, 40, 0.43444f, 0.792f, 128f, 468, 222, 35, 37, 0.46629f, 0.65784f, 64f),
StandDesign.Part("pad_b", 4, -0.27f, 0.79f, 0f, 0f, false, 14, true, StandDesign.NoMotion, 335, 158, 40, 33, 0.566f, 0.30061f, 128f, 290, 157, 37, 34, 0.53568f, 0.41059f, 64f),
StandDesign.Part("head", 4, 0.02f, 0.94f, 0f, 0f, false, 15, true, new float[] {6f, 0.06f, 0.3f, 0f, 0f}, 165, 275, 60, 77, 0.47933f, 0.1574f, 128f, 127, 203, 47, 56, 0.48681f, 0.26893f, 64f),
StandDesign.Part("plume", 9, -0.02f, 1.36f, 0f, 0f, false, 3, true, new float[] {0f, 4f, 0.27f, 0.3f, 0f, 2f, -7f, 3f, 18f, 0f, 8f, 2.4f, 0.36f, 0.8f, 26f}, 47, 155, 76, 36, 0.83737f, 0.38556f, 128f, 131, 156, 55, 35, 0.73309f, 0.44114f, 64f),
StandDesign.Part("plume_tip", 10, -0.45f, 1.4f, 0f, 0f, false, 3, true, new float[] {0f, 5f, 0.3f, 0.5f, 0f, 2f, -6f, 3f, 16f, 0f, 8f, 1.9f, 0.3f, 0.9f, 32f}, 371, 291, 77, 61, 0.86494f, 0.7541f, 128f, 263, 211, 56, 48, 0.74643f, 0.66667f, 64f),
StandDesign.Part("arm_f_upper", 4, 0.25f, 0.8f, 0.25f, 0.37f, true, 17, true, StandDesign.NoMotion, 4, 267, 36, 85, 0.50556f, 0.81412f, 128f, 4, 199, 35, 60, 0.50286f, 0.72667f, 64f),
StandDesign.Part("arm_f_lower", 12, 0.25f, 0.37f, 0.25f, -0.03f, true, 18, true, StandDesign.NoMotion, 272, 275, 30, 77, 0.50667f, 0.82026f, 128f, 223, 203, 32, 56, 0.50312f, 0.72464f, 64f),
StandDesign.Part("fist_f", 13, 0.25f, -0.03f, 0.25f, -0.2f, true, 19, true, StandDesign.NoMotion, 425, 219, 35, 40, 0.43429f, 0.799f, 128f, 4, 154, 35, 37, 0.46f, 0.66162f, 64f),
StandDesign.Part("soul", 13, 0.25f, -0.27f, 0f, 0f, false, 21, true, new float[] {4f, 0.08f, 0.9f, 0f, 0f, 9f, 0f, 0f, 0f, 0f}, 327, 213, 46, 46, 0.50435f, 0.50522f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
StandDesign.Part("pad_f", 4, 0.25f, 0.8f, 0f, 0f, false, 20, true, StandDesign.NoMotion, 194, 156, 42, 35, 0.40952f, 0.32f, 128f, 244, 156, 38, 35, 0.45f, 0.41714f, 64f)
            };
            // Both poses turn on their two flags and give nonzero pairs, the gesture values (18,
            // 30, 160, 150) sitting far from the idle ones (-88, -96, -94, -100); compare the
            // all-false, all-zero poses in the Smooth Operators design.
            Idle = StandDesign.MakePose(true, -88, -96, true, -94, -100, -6, -8);
            Gesture = StandDesign.MakePose(true, 18, 30, true, 160, 150, 6, 10);
            SetStrikeBack(-130, -110);
            SetChamber(-130, 70);
            // Only the listed properties are set; any StandStyleDef member left out, such as the
            // SaddleY that Smooth Operators sets, keeps the type's default. Windup and WindupPull
            // appear here but not there, and Reach is 0 here against 0.35 there.
            Style = new StandStyleDef
            {
                Size = 1.06f,
                IdleOffsetX = -0.85f,
                IdleOffsetY = 0.7f,
                Bob = 0.1f,
                BobHz = 0.25f,
                Drift = 0.08f,
                DriftHz = 0.207f,
                Breathe = 0.015f,
                Follow = 10f,
                FollowPose = 22f,
                ChestX = 0.05f,
                ChestY = 0.6f,
                Alpha = 0.9f,
                AlphaPose = 0.97f,
                Glow = 0.38f,
                GlowPose = 0.5f,
                HeadLook = 0.3f,
                HeadMax = 18f,
                LeanStrike = 12f,
                LeanRush = 9f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 7.5f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.34f,
                GhostAlpha = 0.5f,
                GestureTime = 0.9f,
                Reach = 0f,
                Windup = 0.16f,
                WindupPull = 0.18f,
                Ghosts = 5
            };
            // Each clip names the parts it drives by string, and the integer before the two flags
            // equals the length of that list in every clip here: soul_swap gives 1 for the single
            // "soul" entry and summon gives 0 for an empty list. The "soul" string is the name of
            // the sixteenth Part row, so renaming that row without renaming it here breaks the
            // match between the clip and the table.
            Clips = new StandClipDef[]
            {
                new StandClipDef("soul_swap", false, 0f, 1, true, false,
                    new string[] { "soul" },
                    new float[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, -8f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0.3f, 2f, 1f, 1f, 4f, 6f, 1f, 0f, -150f, -120f, -16f, -4f, 0.22f, 0.04f, 0f, 1f, 1f, 0f, 0f, 0f, 0.7f, 0.7f, 1f, 0.62f, 3f, 1f, 0f, 172f, 160f, 1f, 1f, 8f, 10f, 10f, 6f, -0.08f, 0.06f, 0f, 1f, 1f, 0f, 0f, 0f, 1.15f, 1.15f, 1f, 0.82f, 3f, 1f, 0f, 160f, 150f, 1f, 1f, -20f, -10f, 7f, 4f, -0.04f, 0.04f, 0f, 1f, 1f, 0f, 0f, 0f, 1.4f, 1.4f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, -8f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f}),
                new StandClipDef("summon", false, 0f, 0, false, false,
                    new string[] { },
                    new float[] {0f, 3f, 1f, 0f, -92f, -96f, 1f, 0f, -90f, -98f, -10f, -20f, 0f, -0.8f, 0f, 0.6f, 0f, 0.45f, 2f, 1f, 0f, -86f, -92f, 1f, 0f, -92f, -100f, -8f, -14f, 0f, 0.05f, 0f, 1.04f, 1f, 0.75f, 3f, 1f, 0f, -60f, -40f, 1f, 0f, -110f, -100f, -2f, 6f, 0f, 0.08f, 0f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -6f, -8f, 0f, 0f, 0f, 1f, 1f})
            };
        }
    }
}
