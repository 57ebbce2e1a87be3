/*
 * Defines the Vitamin C stand as data. The constructor sets the inherited key, part label, title
 * and atlas name, then builds a fifteen-entry part table with five tentacle parts ahead of the
 * torso. It assigns idle and gesture poses and strike-back and chamber values, sets a style block
 * and adds one clip, smear. Because the tentacles come first, the torso sits at index 5 rather
 * than 3, and every parent index below is offset to match.
 */
using UnityEngine;
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class VitaminCDesign : StandDesign
    {
        public VitaminCDesign() : base()
        {
            Key = "vitamin_c";
            JojoPart = "Part 8: JoJolion";
            Titles = new string[] { "Vitamin C" };
            Atlas = "stand_vitamin_c";
            // Parent indices follow that layout. The arms and head pass 5 (torso), both horns pass
            // 9 (head), arm_b_lower and fist_b pass 6 and 7, and the front arm chain passes 12
            // then 13. The tentacles pass -1 and share one motion shape. Across tent_1 to tent_5,
            // its third value steps 0.4, 0.47, 0.54, 0.61, 0.68 and its fourth steps 0, 0.2, 0.4,
            // 0.6, 0.8, so no two tentacles get identical values.
            Parts = new StandPartDef[]
            {
                StandDesign.Part("tent_1", -1, -0.3f, 0.5f, 0f, 0f, false, 3, true, new float[]{0f, 6f, 0.4f, 0f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 1.8f, 0.3f, 0.85f, 30f}, 137, 421, 39, 87, 0.81538f, 0.96322f, 128f, 210, 256, 35, 58, 0.64f, 0.82586f, 64f),
                StandDesign.Part("tent_2", -1, -0.14f, 0.46f, 0f, 0f, false, 4, true, new float[]{0f, 6f, 0.47f, 0.2f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 1.9f, 0.3f, 0.85f, 30f}, 46, 408, 30, 100, 0.24267f, 0.9668f, 128f, 68, 250, 29, 64, 0.41862f, 0.84125f, 64f),
                StandDesign.Part("tent_3", -1, 0.06f, 0.45f, 0f, 0f, false, 6, true, new float[]{0f, 6f, 0.54f, 0.4f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 2f, 0.3f, 0.85f, 30f}, 4, 399, 34, 109, 0.79059f, 0.96697f, 128f, 190, 323, 31, 68, 0.61097f, 0.84853f, 64f),
                StandDesign.Part("tent_4", -1, 0.2f, 0.47f, 0f, 0f, false, 7, true, new float[]{0f, 6f, 0.61f, 0.6f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 2.1f, 0.3f, 0.85f, 30f}, 84, 416, 45, 92, 0.17333f, 0.96696f, 128f, 166, 254, 36, 60, 0.34444f, 0.833f, 64f),
                StandDesign.Part("tent_5", -1, 0.32f, 0.5f, 0f, 0f, false, 5, true, new float[]{0f, 6f, 0.68f, 0.8f, 0f, 2f, -6f, 2f, 18f, 0f, 8f, 2.2f, 0.3f, 0.85f, 30f}, 184, 436, 52, 72, 0.13769f, 0.94167f, 128f, 161, 189, 40, 51, 0.302f, 0.79216f, 64f),
                StandDesign.Part("torso", -1, 0f, 0.6f, 0f, 0f, false, 10, true, new float[]{7f, 1.4f, 0.3f, 0f, 0f}, 74, 323, 108, 68, 0.50185f, 0.36176f, 128f, 82, 189, 71, 51, 0.50141f, 0.40784f, 64f),
                StandDesign.Part("arm_b_upper", 5, -0.26f, 0.6f, -0.26f, 0.26f, true, 11, true, StandDesign.NoMotion, 4, 322, 27, 69, 0.51556f, 0.8058f, 128f, 4, 188, 31, 52, 0.49871f, 0.70769f, 64f),
                StandDesign.Part("arm_b_lower", 6, -0.26f, 0.26f, -0.26f, -0.08f, true, 12, true, StandDesign.NoMotion, 4, 248, 24, 66, 0.49667f, 0.81939f, 128f, 209, 190, 29, 50, 0.49862f, 0.7108f, 64f),
                StandDesign.Part("fist_b", 7, -0.26f, -0.08f, -0.26f, -0.24f, true, 13, true, StandDesign.NoMotion, 56, 81, 37, 41, 0.43027f, 0.79415f, 128f, 196, 84, 36, 38, 0.45722f, 0.66526f, 64f),
                StandDesign.Part("head", 5, 0.02f, 0.86f, 0f, 0f, false, 15, true, StandDesign.NoMotion, 105, 252, 53, 62, 0.41057f, 0.14323f, 128f, 41, 132, 44, 48, 0.44045f, 0.26958f, 64f),
                StandDesign.Part("horn_b", 9, -0.04f, 1.2f, 0f, 0f, false, 14, true, new float[]{0f, 3f, 0.35f, 0.5f, 0f, 8f, 2f, 0.35f, 0.7f, 18f}, 93, 133, 54, 47, 0.85333f, 0.37021f, 128f, 4, 81, 44, 41, 0.71682f, 0.43171f, 64f),
                StandDesign.Part("horn_f", 9, 0.08f, 1.2f, 0f, 0f, false, 16, true, new float[]{0f, 3f, 0.35f, 0f, 0f, 8f, 2f, 0.35f, 0.7f, 18f}, 155, 135, 49, 45, 0.17224f, 0.34222f, 128f, 146, 82, 42, 40, 0.30286f, 0.4175f, 64f),
                StandDesign.Part("arm_f_upper", 5, 0.24f, 0.6f, 0.24f, 0.26f, true, 17, true, StandDesign.NoMotion, 39, 322, 27, 69, 0.51556f, 0.8058f, 128f, 43, 188, 31, 52, 0.49871f, 0.70769f, 64f),
                StandDesign.Part("arm_f_lower", 12, 0.24f, 0.26f, 0.24f, -0.08f, true, 18, true, StandDesign.NoMotion, 36, 248, 24, 66, 0.49667f, 0.81939f, 128f, 4, 130, 29, 50, 0.49862f, 0.7108f, 64f),
                StandDesign.Part("fist_f", 13, 0.24f, -0.08f, 0.24f, -0.24f, true, 19, true, StandDesign.NoMotion, 101, 81, 37, 41, 0.43027f, 0.79415f, 128f, 4, 35, 36, 38, 0.45722f, 0.66526f, 64f)
            };
            Idle = StandDesign.MakePose(true, -78f, 28f, true, -104f, -22f, -2f, 0f);
            Gesture = StandDesign.MakePose(true, -10f, 6f, true, -108f, -20f, -6f, 4f);
            // The second value here is -10, where the other two designs pass 20.
            SetStrikeBack(-120f, -10f);
            SetChamber(-134f, 84f);
            // Windup, WindupPull and Foot are not set, so they keep StandStyleDef's defaults.
            // IdleOffsetY 0.85 and BobHz 0.35 also differ from the 0.7 and 0.382 the other designs
            // use.
            Style = new StandStyleDef { Size = 1.02f, IdleOffsetX = -0.85f, IdleOffsetY = 0.85f, Bob = 0.1f, BobHz = 0.35f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.65f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 14f, LeanRush = 10f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 10f, RushSpread = 0.42f, RushReach = 1f, GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Ghosts = 6 };
            // smear names tent_3 and tent_4 by key, the third and fourth entries above, so
            // renaming either part means changing this list too. Its float array is read by
            // position only.
            Clips = new StandClipDef[]
            {
                new StandClipDef("smear", false, 0f, 0, true, false, new []{"tent_3", "tent_4"}, new float[]{0f,3f,0f,0f,0f,0f,0f,0f,0f,0f, -2f,0f,0f,0f,0f, 1f,1f,0f,0f,0f, 1f,1f,0f,0f,0f, 0f,1f,1f,0f,0.2f, 2f,1f,0f,-120f,70f, 1f,0f,-100f,-40f, 8f,6f,-0.08f,0f,0f, 1f,1f,0f,0f,0f, 1f,1f,0f,0f,0f, 0f,1f,1f,0f,0.45f, 1f,1f,1f,-2f,0f, 1f,0f,-120f,-30f, -14f,-4f,0.3f,0f,0f, 1f,1f,0f,0f,-30f, 1f,1f,0f,0f,0f, -40f,1f,1f,0f,0.7f, 3f,1f,1f,-4f,2f, 1f,0f,-120f,-30f, -12f,-3f,0.26f,0f,0f, 1f,1f,0f,0f,-24f, 1f,1f,0f,0f,0f, -30f,1f,1f,0f,1f, 3f,0f,0f,0f,0f,0f,0f,0f,0f, -2f,0f,0f,0f,0f, 1f,1f,0f,0f,0f, 1f,1f,0f,0f,0f,0f, 1f,1f,0f })
            };
        }
    }
}
