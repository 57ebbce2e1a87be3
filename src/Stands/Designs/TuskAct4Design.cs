/*
 * Defines the Tusk Act 4 stand as data. The constructor fills the properties inherited from
 * StandDesign: a key, a part label, titles, an atlas name, a sixteen-entry part table, two poses,
 * strike-back and chamber values, a style block and four named clips. Almost nothing is computed:
 * values are literals passed to the StandDesign helpers Part, MakePose, SetStrikeBack and
 * SetChamber, or to StandStyleDef and StandClipDef. The order of Parts matters, because entries
 * point at one another by array index and clips name parts by key.
 */
using UnityEngine;
using StandverseCards.Stands;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class TuskAct4Design : StandDesign
    {
        /// <summary>
        /// The base constructor runs before this body, so anything it assigns to these properties
        /// is replaced by the values below.
        /// </summary>
        public TuskAct4Design() : base()
        {
            Key = "tusk_act_4";
            JojoPart = "Part 7: Steel Ball Run";
            Titles = new string[] { "Tusk Act 4" };
            // The atlas name is the key with a stand_ prefix, the same pattern the other two
            // designs follow.
            Atlas = "stand_tusk_act_4";
            // The second argument of each entry is the array index of the entry it hangs from, and
            // root parts give -1. For example, arm_f_lower passes 10, the slot of arm_f_upper, and
            // both spin parts pass 12, the slot of fist_f. Inserting, removing or reordering
            // entries therefore shifts those numbers. In the jointed arm entries, the third and
            // fourth values repeat the parent's fifth and sixth: arm_b_upper ends at (-0.38, 0.44)
            // and arm_b_lower starts there.
            Parts = new StandPartDef[]
            {
                StandDesign.Part("evo", -1, 0f, 0.30f, 0f, 0f, false, 1, true, new float[]{3f, -90f, 0f, 0f, 0f, 9f, 0f, 0f, 0f, 0f}, 4, 790, 269, 230, 0.49145f, 0.37478f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                StandDesign.Part("leg_far", -1, 0.15f, 0f, 0f, 0f, false, 4, true, new float[]{0f, 1.8f, 0.31f, 0.45f, 0f, 2f, -3f, 0f, 6f, 0f, 8f, 2.6f, 0.45f, 0.6f, 10f}, 4, 628, 58, 154, 0.38621f, 0.85584f, 128f, 429, 688, 46, 94, 0.42826f, 0.79149f, 64f),
                StandDesign.Part("leg_near", -1, -0.15f, 0f, 0f, 0f, false, 5, true, new float[]{0f, 2f, 0.31f, 0.2f, 0f, 2f, -4f, 0f, 8f, 0f, 8f, 2.6f, 0.45f, 0.6f, 10f}, 421, 863, 58, 157, 0.58621f, 0.85223f, 128f, 375, 686, 46, 96, 0.55435f, 0.79062f, 64f),
                StandDesign.Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new float[]{7f, 1.1f, 0.33f, 0f, 0f}, 281, 856, 132, 164, 0.50152f, 0.03537f, 128f, 284, 683, 83, 99, 0.5012f, 0.11515f, 64f),
                StandDesign.Part("curtain", 3, 0.04f, 0.02f, 0f, 0f, false, 12, true, new float[]{0f, 2.2f, 0.36f, 0.3f, 0f, 2f, -7f, 0f, 12f, 0f, 8f, 2f, 0.35f, 0.75f, 14f}, 70, 648, 85, 134, 0.52141f, 0.9206f, 128f, 114, 536, 60, 84, 0.511f, 0.83548f, 64f),
                StandDesign.Part("arm_b_upper", 3, -0.38f, 0.85f, -0.38f, 0.44f, true, 8, true, StandDesign.NoMotion, 4, 529, 47, 91, 0.45872f, 0.76484f, 128f, 345, 557, 41, 63, 0.47024f, 0.69524f, 64f),
                StandDesign.Part("arm_b_lower", 5, -0.38f, 0.44f, -0.38f, 0.06f, true, 9, true, StandDesign.NoMotion, 182, 538, 39, 82, 0.4759f, 0.78195f, 128f, 443, 562, 37, 58, 0.48054f, 0.69931f, 64f),
                StandDesign.Part("fist_b", 6, -0.38f, 0.06f, -0.38f, -0.11f, true, 10, true, StandDesign.NoMotion, 388, 485, 40, 36, 0.464f, 0.76333f, 128f, 4, 420, 37, 35, 0.48054f, 0.63543f, 64f),
                StandDesign.Part("pad_b", 3, -0.38f, 0.85f, 0f, 0f, false, 11, true, StandDesign.NoMotion, 222, 483, 53, 38, 0.53887f, 0.25263f, 128f, 336, 485, 44, 36, 0.51773f, 0.36944f, 64f),
                StandDesign.Part("head", 3, 0f, 0.62f, 0f, 0f, false, 11, true, new float[]{1f, 0.02f, 0.015f, 0.23f, 0f}, 276, 552, 61, 68, 0.36393f, 0.32588f, 128f, 49, 470, 48, 51, 0.40833f, 0.38392f, 64f),
                StandDesign.Part("arm_f_upper", 3, 0.37f, 0.86f, 0.37f, 0.45f, true, 17, true, StandDesign.NoMotion, 59, 529, 47, 91, 0.45872f, 0.76791f, 128f, 394, 557, 41, 63, 0.47024f, 0.69746f, 64f),
                StandDesign.Part("arm_f_lower", 10, 0.37f, 0.45f, 0.37f, 0.07f, true, 18, true, StandDesign.NoMotion, 229, 538, 39, 82, 0.4759f, 0.78537f, 128f, 4, 463, 37, 58, 0.48054f, 0.70172f, 64f),
                StandDesign.Part("fist_f", 11, 0.37f, 0.07f, 0.37f, -0.1f, true, 19, true, StandDesign.NoMotion, 436, 485, 40, 36, 0.464f, 0.77111f, 128f, 49, 420, 37, 35, 0.48054f, 0.63943f, 64f),
                StandDesign.Part("spin", 12, 0.37f, -0.0235f, 0f, 0f, false, 21, true, new float[]{3f, -200f, 0f, 0f, 0f}, 105, 478, 46, 43, 0.4687f, 0.50679f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                StandDesign.Part("spin_big", 12, 0.37f, -0.0835f, 0f, 0f, false, 22, true, new float[]{3f, -480f, 0f, 0f, 0f, 9f, 0f, 0f, 0f, 0f}, 163, 670, 113, 112, 0.50053f, 0.501f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                StandDesign.Part("pad_f", 3, 0.37f, 0.86f, 0f, 0f, false, 20, true, StandDesign.NoMotion, 159, 482, 55, 39, 0.42836f, 0.25333f, 128f, 283, 484, 45, 37, 0.45067f, 0.37676f, 64f)
            };
            // MakePose takes two groups of a flag and a number pair, followed by two more numbers,
            // while SetStrikeBack and SetChamber below each take a single pair.
            Idle = StandDesign.MakePose(true, -62f, 28f, true, -120f, 55f, -3f, 0f);
            Gesture = StandDesign.MakePose(true, -3f, 0f, true, -116f, 46f, -9f, 2f);
            SetStrikeBack(-122f, 20f);
            SetChamber(-140f, 100f);
            // Fields not named in this initializer keep StandStyleDef's own defaults. Of the three
            // designs, this is the only one that sets Foot.
            Style = new StandStyleDef { Size = 1.12f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.7f, Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.5f, HeadLook = 0.45f, HeadMax = 16f, LeanStrike = 15f, LeanRush = 11f, RushOffsetX = 1.15f, RushOffsetY = 0.3f, RushRate = 9f, RushSpread = 0.4f, RushReach = 1f, GhostLife = 0.34f, GhostAlpha = 0.58f, GestureTime = 0.6f, Reach = 0f, Windup = 0.16f, WindupPull = 0.22f, Foot = 0.95f, Ghosts = 6 };
            // Each clip's string array lists keys of parts defined above (spin_big, spin, evo), so
            // renaming one of those parts means changing these lists too; wallride lists none. The
            // float arrays carry meaning only by position, so a dropped or extra value misaligns
            // everything after it. wallride's array opens and closes with the same run of values,
            // starting 3, 1, 0, -62, -92.
            Clips = new StandClipDef[]
            {
                new StandClipDef("infinite", false, 0f, 1, true, false, new []{"spin_big", "spin"}, new float[]{0f,3f,0f,0f,0f,0f,0f,0f,0f,0f, -3f,0f,0f,0f,0f, 1f,1f,0f,0f,0f, 0.3f,0.3f,0f,0f,0f,0f, 1f,1f,0f,0.3f,2f, 1f,0f,-150f,110f, 1f,0f,-50f,80f, 10f,-6f,-0.18f,0.04f,0f, 1f,1f,0f,0f,-240f, 0.75f,0.75f,1f,0f,0f,0f, 1f,1f,-1f,0.48f,1f, 1f,1f,0f,0f,1f,0f,-150f,-120f, -18f,-6f,0.24f,0f,0f, 1f,1f,0f,0f,-540f, 1.3f,1.3f,1f,0f,0f,0f, 1f,1f,-1f,0.82f,0f, 1f,1f,-2f,-2f,1f,0f,-150f,-120f,-16f,-5f,0.26f,0f,0f,1f,1f,0f,0f,-1260f, 1.35f,1.35f,1f,0f,0f,0f, 1f,1f,-1f,1f,3f, 0f,0f,0f,0f,0f,0f,0f,0f, -3f,0f,0f,0f,0f, 1f,1f,0f,0f,-1500f, 0.5f,0.5f,0f,0f,0f,0f, 1f,1f,0f }),
                new StandClipDef("nail_shot", false, 0f, 0, false, false, new []{"spin"}, new float[]{0f,3f,0f,0f,0f,0f,0f,0f,0f,0f, -3f,0f,0f,0f,0f, 1f,1f,0f,0f,0f, 1.2f,1.2f,0f,0.25f,2f, 1f,1f,-2f,0f, 1f,0f,-120f,70f, -12f,-4f,0.1f,0f,0f, 1f,1f,0f,0f,-480f, 1.8f,1.8f,0f,0.45f,2f, 1f,1f,8f,22f, 1f,0f,-118f,72f, -5f,-2f,-0.03f,0.02f,0f, 1f,1f,0f,0f,-840f, 1.4f,1.4f,0f,1f,3f, 0f,0f,0f,0f,0f,0f,0f,0f, -3f,0f,0f,0f,0f, 1f,1f,0f,0f,-1080f, 1f,1f,0f }),
                new StandClipDef("wallride", true, 0.6f, 5, false, false, new string[0], new float[]{0f,3f,1f,0f,-62f,-92f, 1f,0f,-168f,-150f, -26f,12f,0.78f,-0.02f,0f, 1f,1f,0.5f,3f,1f, 0f,-96f,-120f,1f,0f, -150f,-128f,-21f,10f,0.86f, 0.03f,0f,1f,1f,1f, 3f,1f,0f,-62f,-92f, 1f,0f,-168f,-150f, -26f,12f,0.78f,-0.02f,0f, 1f,1f}),
                new StandClipDef("summon", false, 0f, 0, false, false, new []{"evo"}, new float[]{0f,3f,1f,0f,-90f,-80f, 1f,0f,-90f,-80f, 12f,-12f,0f,-0.6f,0f, 0.5f,0f,0f,0f,0f, 0.4f,0.4f,1f,0.5f,2f, 1f,0f,40f,60f, 1f,0f,140f,120f, -6f,6f,0f,0.12f,0f, 1.06f,1f,0f,0f,-120f, 1.05f,1.05f,1f,0.78f,3f, 1f,0f,-30f,70f, 1f,0f,-115f,75f, -4f,0f,0f,0.03f,0f, 0.99f,1f,0f,0f,-200f, 1.2f,1.2f,0.5f,1f,3f, 0f,0f,0f,0f,0f,0f,0f,0f, -3f,0f,0f,0f,0f, 1f,1f,0f,0f,-260f, 1.3f,1.3f,0f})
            };
        }
    }
}
