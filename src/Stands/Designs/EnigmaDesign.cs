/*
 * Builds the Enigma stand as data in its constructor: parts through Part, poses through MakePose,
 * strike-back and chamber through helper calls, a style block, and one clip. Beside the usual
 * limbs, it adds open-hand entries that sit exactly where the fists sit, plus shoulder pads and a
 * paper entry. The fold clip names those fists, hands and paper by key, so the Parts keys and the
 * clip's name list must stay in step.
 */
namespace StandverseCards.Stands.Designs
{
    /// <summary>
    /// All data is assigned in the parameterless constructor; the class has no other members.
    /// </summary>
    [StandDesign]
    internal sealed class EnigmaDesign : StandDesign
    {
        public EnigmaDesign()
        {
            // Atlas repeats the key after the "stand_" prefix, matching the other designs.
            Key = "enigma";
            JojoPart = "Part 4: Diamond is Unbreakable";
            Titles = new[] { "Enigma" };
            Atlas = "stand_enigma";
            // Indices differ from Echoes Act 3 because there is no tailspike here. arm_b_upper
            // sits at index 3, so arm_b_lower gives 3, while fist_b and hand_b_open both give 4.
            // On the front side, arm_f_upper is 9, arm_f_lower is 10, and fist_f, hand_f_open and
            // paper give 10. Each fist and its open hand share the same position, for example
            // (-0.29, -0.01). paper is the only entry in these designs with false as its ninth
            // argument, and, like freeze_ring, its second group of seven values is all zeros.
            // pad_b and pad_f refer to the torso and sit at the upper-arm start points.
            Parts = new[]
            {
                Part("leg_far", -1, 0.1f, -0.02f, 0f, 0f, false, 4, true,
                    new float[] { 0, 2, 0.3f, 0.45f, 0, 2, -3, 0, 7, 0, 8, 2.6f, 0.45f, 0.6f, 12 },
                    174, 370, 47, 138, 0.44681f, 0.84957f, 128f, 84, 278, 41, 82, 0.46341f, 0.76976f, 64f),
                Part("leg_near", -1, -0.1f, -0.02f, 0f, 0f, false, 5, true,
                    new float[] { 0, 2.4f, 0.3f, 0.2f, 0, 2, -5, 0, 10, 0, 8, 2.6f, 0.45f, 0.6f, 12 },
                    114, 369, 52, 139, 0.56538f, 0.84345f, 128f, 405, 425, 43, 83, 0.53953f, 0.76651f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true,
                    new float[] { 7f, 1f, 0.33f, 0f, 0f },
                    4, 368, 102, 140, 0.51176f, 0.14143f, 128f, 229, 421, 68, 87, 0.50882f, 0.21149f, 64f),
                Part("arm_b_upper", 2, -0.29f, 0.72f, -0.29f, 0.34f, true, 11, true, NoMotion,
                    305, 424, 42, 84, 0.4781f, 0.77333f, 128f, 221, 301, 38, 59, 0.48789f, 0.69458f, 64f),
                Part("arm_b_lower", 3, -0.29f, 0.34f, -0.29f, -0.01f, true, 12, true, NoMotion,
                    133, 284, 36, 76, 0.50222f, 0.78053f, 128f, 374, 305, 35, 55, 0.50114f, 0.69382f, 64f),
                Part("fist_b", 4, -0.29f, -0.01f, -0.29f, -0.17f, true, 13, true, NoMotion,
                    410, 235, 37, 35, 0.46162f, 0.75771f, 128f, 455, 235, 36, 35, 0.47333f, 0.636f, 64f),
                Part("hand_b_open", 4, -0.29f, -0.01f, 0f, 0f, false, 13, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    118, 222, 43, 48, 0.42047f, 0.82333f, 128f, 169, 229, 39, 41, 0.44974f, 0.68927f, 64f),
                Part("pad_b", 2, -0.29f, 0.72f, 0f, 0f, false, 14, true, NoMotion,
                    48, 177, 43, 34, 0.56f, 0.35176f, 128f, 99, 177, 39, 34, 0.52667f, 0.42588f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 15, true, NoMotion,
                    4, 278, 72, 82, 0.53833f, 0.13268f, 128f, 313, 302, 53, 58, 0.52604f, 0.24034f, 64f),
                Part("arm_f_upper", 2, 0.27f, 0.73f, 0.27f, 0.35f, true, 17, true, NoMotion,
                    355, 424, 42, 84, 0.47048f, 0.76476f, 128f, 267, 301, 38, 59, 0.48368f, 0.68847f, 64f),
                Part("arm_f_lower", 9, 0.27f, 0.35f, 0.27f, 0f, true, 18, true, NoMotion,
                    177, 285, 36, 75, 0.49333f, 0.78133f, 128f, 417, 305, 35, 55, 0.49657f, 0.69636f, 64f),
                Part("fist_f", 10, 0.27f, 0f, 0.27f, -0.16f, true, 19, true, NoMotion,
                    364, 235, 38, 35, 0.46737f, 0.76571f, 128f, 4, 176, 36, 35, 0.48278f, 0.64f, 64f),
                Part("hand_f_open", 10, 0.27f, 0f, 0f, 0f, false, 19, true,
                    new float[] { 9f, 0, 0, 0, 0 },
                    66, 222, 44, 48, 0.42636f, 0.80833f, 128f, 216, 229, 39, 41, 0.45846f, 0.68049f, 64f),
                Part("paper", 10, 0.43f, -0.15f, 0f, 0f, false, 20, false,
                    new float[] { 9f, 0, 0, 0, 0 },
                    4, 219, 54, 51, 0.50444f, 0.50196f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pad_f", 2, 0.27f, 0.73f, 0f, 0f, false, 21, true, NoMotion,
                    263, 234, 45, 36, 0.41689f, 0.36778f, 128f, 316, 235, 40, 35, 0.447f, 0.432f, 64f)
            };
            // Idle and Gesture use the same flag pattern, true and true, so only the angles and
            // the last two values change between them.
            Idle = MakePose(true, -70f, 54f, true, -100f, 30f, -3f, 0f);
            Gesture = MakePose(true, -10f, 50f, true, -14f, 60f, -8f, -4f);
            // The strike-back and chamber values are close to Echoes Act 3's, (-128, 20) and
            // (-134, 96), but not equal.
            SetStrikeBack(-118f, 20f);
            SetChamber(-132f, 90f);
            // These values mostly match Foo Fighters': Size 1, IdleOffsetX -0.85, IdleOffsetY 0.7
            // and Bob 0.08. They differ in LeanStrike 13, RushRate 8.5, RushSpread 0.36 and
            // GestureTime 0.6.
            Style = new StandStyleDef
            {
                Size = 1f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f,
                Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f,
                ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f,
                HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 13f, LeanRush = 9f,
                RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 8.5f, RushSpread = 0.36f,
                RushReach = 1f, GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Ghosts = 5
            };
            // fold lists five part keys, covering both fists, both open hands and paper; each one
            // matches a key in Parts above. Its fifth argument is true, as in freeze, whereas all
            // three Foo Fighters clips pass false.
            Clips = new[]
            {
                new StandClipDef("fold", false, 0f, 0, true, false,
                    new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open", "paper" }, new float[]
                    {
                        0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
                        -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f,
                        0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.25f, 2f, 1f,
                        1f, -10f, 30f, 1f, 1f, -14f, 40f, -8f, -4f, 0.1f,
                        0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, -1f,
                        0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f,
                        1f, 1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f,
                        0f, 1f, 1f, 1f, 0.6f, 1f, 1f, 1f, -6f, 50f,
                        1f, 1f, -10f, 60f, -10f, -6f, 0.14f, 0f, 0f, 1f,
                        1f, 0f, 0f, 0f, 1f, 1f, -1f, 0f, 0f, 0f,
                        1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, 1f, 0f,
                        0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 0.15f, 1f,
                        1f, 0.85f, 3f, 1f, 1f, -8f, 46f, 1f, 1f, -12f,
                        56f, -8f, -4f, 0.12f, 0f, 0f, 1f, 1f, 0f, 0f,
                        0f, 1f, 1f, -1f, 0f, 0f, 0f, 1f, 1f, -1f,
                        0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f,
                        1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f,
                        0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f,
                        0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f,
                        0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f,
                        1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f,
                        0f, 0f, 1f, 1f, 0f
                    })
            };
        }
    }
}
