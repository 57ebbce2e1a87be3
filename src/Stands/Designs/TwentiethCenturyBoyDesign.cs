/*
 * Defines the 20th Century Boy stand as data. The constructor sets the inherited key, part label,
 * title and atlas name, then builds a thirteen-entry part table. It assigns idle and gesture poses
 * plus strike-back and chamber values, sets a style block and adds a single clip. That clip,
 * armor, names the cracks part by key, so that entry's key has to stay in step with the clip's
 * list.
 */
using UnityEngine;
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class TwentiethCenturyBoyDesign : StandDesign
    {
        public TwentiethCenturyBoyDesign() : base()
        {
            Key = "twentieth_century_boy";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new string[] { "20th Century Boy" };
            Atlas = "stand_twentieth_century_boy";
            // Parent indices count from zero in this order. arm_b_upper passes 3 (torso),
            // arm_b_lower passes 4 and fist_b passes 5 down the back arm, and the front arm uses 9
            // and 10; cracks, the legs and the torso pass -1. Each arm child starts where its
            // parent ends. For example, at -0.34 the back arm's second coordinate runs 0.73, 0.36,
            // 0.01, -0.17.
            Parts = new StandPartDef[]
            {
                StandDesign.Part("cracks", -1, 0f, -0.92f, 0f, 0f, false, 1, true, new float[]{9f, 0f, 0f, 0f, 0f, 4f, 0.05f, 1.2f, 0f, 0f}, 4, 176, 169, 21, 0.48639f, 0.81143f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                StandDesign.Part("leg_far", -1, 0.12f, -0.04f, 0f, 0f, false, 4, true, new float[]{0f, 1.2f, 0.3f, 0.45f, 0f, 2f, -2f, 0f, 5f, 0f, 8f, 2.6f, 0.5f, 0.5f, 8f}, 204, 365, 59, 143, 0.41627f, 0.82993f, 128f, 58, 266, 47, 86, 0.44213f, 0.75977f, 64f),
                StandDesign.Part("leg_near", -1, -0.12f, -0.04f, 0f, 0f, false, 5, true, new float[]{0f, 1.2f, 0.3f, 0.15f, 0f, 2f, -3f, 0f, 6f, 0f, 8f, 2.6f, 0.5f, 0.5f, 8f}, 4, 360, 67, 148, 0.60955f, 0.82216f, 128f, 355, 420, 51, 88, 0.56706f, 0.75386f, 64f),
                StandDesign.Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new float[]{7f, 0.8f, 0.3f, 0f, 0f}, 79, 362, 117, 146, 0.49744f, 0.15616f, 128f, 271, 418, 76, 90, 0.49474f, 0.22111f, 64f),
                StandDesign.Part("arm_b_upper", 3, -0.34f, 0.73f, -0.34f, 0.36f, true, 11, true, StandDesign.NoMotion, 414, 421, 46, 87, 0.4713f, 0.76138f, 128f, 295, 291, 40, 61, 0.4835f, 0.69049f, 64f),
                StandDesign.Part("arm_b_lower", 4, -0.34f, 0.36f, -0.34f, 0.01f, true, 12, true, StandDesign.NoMotion, 113, 271, 47, 81, 0.50383f, 0.76395f, 128f, 391, 294, 41, 58, 0.4961f, 0.68862f, 64f),
                StandDesign.Part("fist_b", 5, -0.34f, 0.01f, -0.34f, -0.17f, true, 13, true, StandDesign.NoMotion, 357, 220, 45, 37, 0.45956f, 0.78595f, 128f, 410, 221, 40, 36, 0.471f, 0.65389f, 64f),
                StandDesign.Part("pad_b", 3, -0.34f, 0.73f, 0f, 0f, false, 14, true, StandDesign.NoMotion, 130, 211, 58, 46, 0.54621f, 0.35304f, 128f, 251, 217, 46, 40, 0.52913f, 0.4155f, 64f),
                StandDesign.Part("head", 3, 0.02f, 0.86f, 0f, 0f, false, 15, true, StandDesign.NoMotion, 222, 282, 65, 70, 0.44246f, 0.12686f, 128f, 4, 205, 50, 52, 0.4576f, 0.24885f, 64f),
                StandDesign.Part("arm_f_upper", 3, 0.32f, 0.74f, 0.32f, 0.37f, true, 17, true, StandDesign.NoMotion, 4, 265, 46, 87, 0.48174f, 0.7531f, 128f, 343, 291, 40, 61, 0.4895f, 0.68459f, 64f),
                StandDesign.Part("arm_f_lower", 9, 0.32f, 0.37f, 0.32f, 0.02f, true, 18, true, StandDesign.NoMotion, 168, 271, 46, 81, 0.50348f, 0.76741f, 128f, 440, 294, 40, 58, 0.502f, 0.69103f, 64f),
                StandDesign.Part("fist_f", 10, 0.32f, 0.02f, 0.32f, -0.16f, true, 19, true, StandDesign.NoMotion, 305, 219, 44, 38, 0.45818f, 0.77263f, 128f, 458, 221, 39, 36, 0.47641f, 0.64389f, 64f),
                StandDesign.Part("pad_f", 3, 0.32f, 0.74f, 0f, 0f, false, 20, true, StandDesign.NoMotion, 62, 209, 60, 48, 0.436f, 0.365f, 128f, 196, 216, 47, 41, 0.45915f, 0.42098f, 64f)
            };
            Idle = StandDesign.MakePose(true, -82f, 20f, true, -98f, 18f, -1f, -2f);
            // Gesture's two pairs, (-84, -96) and (-98, -92), reappear at the start of the armor
            // clip's values, so edit both places together to keep them matching.
            Gesture = StandDesign.MakePose(true, -84f, -96f, true, -98f, -92f, -20f, -10f);
            SetStrikeBack(-118f, 20f);
            SetChamber(-130f, 90f);
            // Foot is not set here, so it keeps StandStyleDef's default. Ghosts is 4, where the
            // other two designs use 6.
            Style = new StandStyleDef { Size = 1.06f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.05f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.3f, HeadMax = 18f, LeanStrike = 10f, LeanRush = 7f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 6.5f, RushSpread = 0.3f, RushReach = 1f, GhostLife = 0.3f, GhostAlpha = 0.55f, GestureTime = 0.6f, Reach = 0f, Windup = 0.18f, WindupPull = 0.2f, Ghosts = 4 };
            // armor names cracks, the first entry in Parts. Its float array is positional, so each
            // value counts only by its place.
            Clips = new StandClipDef[]
            {
                new StandClipDef("armor", false, 0f, 2, true, false, new []{"cracks"}, new float[]{0f,3f,0f,0f,0f,0f,0f,0f,0f,0f, -2f,0f,0f,0f,0f, 0.9f,0.6f,0f,0f,0f, 1f,1f,0f,0.15f,2f, 1f,0f,-84f,-96f, 1f,0f,-98f,-92f, -26f,-14f,0f,-0.12f,0f, 0.82f,0.85f,0f,0f,0f, 0.6f,0.6f,1f,0.85f,3f, 1f,0f,-86f,-98f, 1f,0f,-96f,-90f, -28f,-16f,0f,-0.14f,0f, 0.82f,0.85f,0f,0f,0f, 1.2f,1.2f,1f,1f,3f, 0f,0f,0f,0f,0f,0f,0f,0f, -2f,0f,0f,0f,0f, 1f,1f,0f,0f,0f, 1f,1f,0f })
            };
        }
    }
}
