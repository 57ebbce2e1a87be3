/*
 * Defines the Metallica stand as data with no torso or limbs: five iron entries and six unit/tail
 * pairs make up the parts. The poses are neutral, and two clips, burst and camo, move all eleven
 * non-tail entries together. Every tail names its unit by array index, and both clips list the
 * units and irons in the same order. The array and the clip name lists must therefore be edited
 * together. Both clips reuse one set of offsets scaled differently per key, which is what shapes
 * the spread and return.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class MetallicaDesign : StandDesign
    {
        public MetallicaDesign()
        {
            // As in ManInTheMirrorDesign, Atlas is this key with a "stand_" prefix.
            Key   = "metallica";
            JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "Metallica" };
            Atlas = "stand_metallica";

            // Order matters: iron_0 to iron_4 fill indices 0–4, then each unit sits at an odd
            // index from 5 to 15, and the tail after it names that index as its second argument
            // (for example, tail_3 gives 11 for unit_3). Each tail keeps its unit's x, sits 0.023
            // to 0.029 lower (0.82 vs 0.793 for the first pair), and has an integer after the
            // first bool one below its unit's. Across the units, the ninth motion value climbs by
            // 0.13 from 0.9 to 1.55 and the thirteenth by 0.08 from 0.6 to 1.00.
            Parts = new[]
            {
                // Spares.
                Part("iron_0", -1, -0.66f,  0.66f, 0,0,false, 3, true, new float[]{ 3,26f, 20f, 0,0, 5f,0.07f,0.05f,0.13f,0.1f }, 4,196, 60,33, 0.49533f, 0.49333f, 128f, 178,243, 47,34, 0.49702f, 0.50412f, 64f),
                Part("iron_1", -1,  0.44f,  1.16f, 0,0,false, 2, true, new float[]{ 3,-22f,-15f, 0,0, 5f,0.06f,0.05f,0.15f,0.5f }, 176,199, 53,30, 0.50038f, 0.50933f, 128f, 72,197, 44,32, 0.49455f, 0.50438f, 64f),
                Part("iron_2", -1,  0.62f,  0.36f, 0,0,false,10, true, new float[]{ 3,30f, 140, 0,0, 5f,0.05f,0.06f,0.17f,0.3f }, 84,141, 67,10, 0.5009f, 0.488f, 128f, 126,166, 51,22, 0.49569f, 0.49727f, 64f),
                Part("iron_3", -1, -0.32f,  0.08f, 0,0,false,10, true, new float[]{ 3,-18f,200, 0,0, 5f,0.06f,0.04f,0.14f,0.75f }, 4,131, 72,20, 0.545f  , 0.402f, 128f, 65,161, 53,27, 0.53057f, 0.4637f, 64f),
                Part("iron_4", -1, -0.18f,  1.2f,  0,0,false, 2, true, new float[]{ 3,14f, 60f, 0,0, 5f,0.05f,0.04f,0.16f,0.9f }, 4,159, 53,29, 0.41811f, 0.49655f, 128f, 124,197, 44,32, 0.445f  , 0.50625f, 64f),
                // First follower unit.
                Part("unit_0", -1, -0.36f, 0.82f, 0,0,false, 7, true, new float[]{ 5,0.05f,0.04f,0.2f,0f,1f,0,0.02f,0.9f,0f, 0,6.0f,0.6f,0,0 }, 198,392, 41,47, 0.49073f, 0.37787f, 128f, 138,286, 38,41, 0.48842f, 0.4361f, 64f),
                Part("tail_0", 5, -0.36f, 0.793f, 0,0,false, 6, true, new float[]{ 0,10f,0.7f,0.25f,0, 8f,2f,0.3f,0.85f,30f }, 106,452, 41,56, 0.49073f, 0.934f, 128f, 50,337, 38,45, 0.48842f, 0.77004f, 64f),
                // Second follower unit.
                Part("unit_1", -1,  0.06f, 1.02f, 0,0,false, 6, true, new float[]{ 5,0.06f,0.03f,0.26f,0.4f,1f,0,0.02f,1.03f,0.4f, 0,6.0f,0.68f,0.4f,0 }, 4,285, 37,42, 0.51027f, 0.38952f, 128f, 47,239, 36,38, 0.49833f, 0.43895f, 64f),
                Part("tail_1", 7, 0.06f, 0.996f, 0,0,false, 5, true, new float[]{ 0,10f,0.79f,0.65f,0, 8f,2f,0.3f,0.85f,30f }, 155,457, 38,51, 0.49684f, 0.92722f, 128f, 96,339, 36,43, 0.49833f, 0.75916f, 64f),
                // Third follower unit.
                Part("unit_2", -1,  0.42f, 0.62f, 0,0,false, 9, true, new float[]{ 5,0.05f,0.05f,0.22f,0.7f,1f,0,0.02f,1.16f,0.7f, 0,6.0f,0.76f,0.7f,0 }, 101,391, 42,48, 0.49905f, 0.37833f, 128f, 184,286, 38,41, 0.49947f, 0.42878f, 64f),
                Part("tail_2", 9, 0.42f, 0.592f, 0,0,false, 8, true, new float[]{ 0,10f,0.88f,0.95f,0, 8f,2f,0.3f,0.85f,30f }, 56,449, 42,59, 0.49905f, 0.92502f, 128f, 4,335, 38,47, 0.49947f, 0.77209f, 64f),
                // Fourth follower unit.
                Part("unit_3", -1, -0.12f, 0.38f, 0,0,false,10, true, new float[]{ 5,0.04f,0.05f,0.18f,0.2f,1f,0,0.02f,1.29f,0.2f, 0,6.0f,0.84f,0.2f,0 }, 4,390, 44,49, 0.49636f, 0.37633f, 128f, 184,340, 39,42, 0.49795f, 0.43381f, 64f),
                Part("tail_3", 11, -0.12f, 0.351f, 0,0,false, 9, true, new float[]{ 0,10f,0.97f,0.45f,0, 8f,2f,0.3f,0.85f,30f }, 4,447, 44,61, 0.49636f, 0.92997f, 128f, 151,391, 39,48, 0.49795f, 0.77842f, 64f),
                // Fifth follower unit.
                Part("unit_4", -1, -0.56f, 0.34f, 0,0,false, 5, true, new float[]{ 5,0.05f,0.04f,0.24f,0.85f,1f,0,0.02f,1.42f,0.85f, 0,6.0f,0.92f,0.85f,0 }, 49,285, 37,42, 0.50054f, 0.38857f, 128f, 91,239, 36,38, 0.49333f, 0.43842f, 64f),
                Part("tail_4", 13, -0.56f, 0.316f, 0,0,false, 4, true, new float[]{ 0,10f,1.06f,1.1f,0, 8f,2f,0.3f,0.85f,30f }, 201,457, 37,51, 0.50054f, 0.92643f, 128f, 140,339, 36,43, 0.49333f, 0.7587f, 64f),
                // Sixth follower unit.
                Part("unit_5", -1,  0.26f, 0.20f, 0,0,false, 8, true, new float[]{ 5,0.05f,0.04f,0.21f,0.55f,1f,0,0.02f,1.55f,0.55f, 0,6.0f,1.00f,0.55f,0 }, 4,237, 35,40, 0.49943f, 0.385f, 128f, 135,240, 35,37, 0.49257f, 0.43784f, 64f),
                Part("tail_5", 15,  0.26f, 0.177f, 0,0,false, 7, true, new float[]{ 0,10f,1.15f,0.8f,0, 8f,2f,0.3f,0.85f,30f }, 56,390, 37,49, 0.49946f, 0.92767f, 128f, 94,285, 36,42, 0.49278f, 0.75543f, 64f),
            };

            // Both poses pass false flags and zero angles, and unlike ManInTheMirrorDesign, no
            // SetStrikeBack or SetChamber call follows; the part list has no arm or torso entries
            // either.
            Idle    = MakePose(false, 0, 0, false, 0, 0, 0, 0);
            // Gesture is identical to Idle here.
            Gesture = MakePose(false, 0, 0, false, 0, 0, 0, 0);

            // Compared with ManInTheMirrorDesign's style, Bob is halved to 0.040 at 0.30 instead
            // of 0.382, Follow drops from 10 to 8, Glow and GlowPose are lower, LeanStrike and
            // LeanRush are 0, RushRate is 8.0, GhostLife is 0.24, and Reach is 0.35 with four
            // Ghosts.
            Style = new StandStyleDef
            {
                Size = 1.00f,
                IdleOffsetX = -0.88f, IdleOffsetY = 0.55f,
                Bob = 0.040f, BobHz = 0.30f, Drift = 0.05f, DriftHz = 0.207f, Breathe = 0.015f,
                Follow = 8f, FollowPose = 22f,
                ChestX = 0.0f, ChestY = 0.6f,
                Alpha = 0.90f, AlphaPose = 0.97f,
                Glow = 0.30f, GlowPose = 0.42f,
                HeadLook = 0.3f, HeadMax = 18f,
                LeanStrike = 0, LeanRush = 0,
                RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8.0f,
                RushSpread = 0.32f, RushReach = 1.00f,
                GhostLife = 0.24f, GhostAlpha = 0.55f, GestureTime = 0.6f,
                Reach = 0.35f, Ghosts = 4
            };

            // Keys use the same layout as in ManInTheMirrorDesign, so eleven names make each key
            // 17 + 11×6 = 83 floats. In burst, the 0.80 key holds the widest offsets, the 0.50 key
            // is 7/9 of them and the 0.30 key is -0.5 of them (unit_0 x: 0.162, -0.252, -0.324).
            // The irons' third value alternates sign, ±180 then ±320. In camo, the 0.30 key is 2/3
            // of burst's 0.80 offsets, its 0.80 key equals burst's 0.50 key but with ±90 and ±140
            // on the irons, and both clips end at zero.
            Clips = new[]
            {
                new StandClipDef("burst", loop:false, cycle:0, anchor:4, front:true, align:false,
                    partNames:new[]{ "unit_0","unit_1","unit_2","unit_3","unit_4","unit_5",
                                 "iron_0","iron_1","iron_2","iron_3","iron_4" },
                    keys: new float[]{
                         0.00f,3f, 0,0,0,0, 0,0,0,0, -3f,0, -1.4f,-0.6f,0,0.9f,0.85f,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                         0.30f,1f, 0,0,0,0, 0,0,0,0, -3f,0, -0.1f,-0.62f,0,0.7f,1,
                             0.162f,-0.09f,0,1,1,0,
                             -0.027f,-0.18f,0,1,1,0,
                             -0.189f,0,0,1,1,0,
                             0.054f,0.108f,0,1,1,0,
                             0.252f,0.126f,0,1,1,0,
                             -0.117f,0.189f,0,1,1,0,
                             0.4158f,-0.0252f,0,1,1,0,
                             -0.2772f,-0.3402f,0,1,1,0,
                             -0.3906f,0.1638f,0,1,1,0,
                             0.2016f,0.3402f,0,1,1,0,
                             0.1134f,-0.3654f,0,1,1,0,
                         0.50f,2f, 0,0,0,0, 0,0,0,0, -3f,0, 0,-0.62f,0,1.05f,1,
                             -0.252f,0.14f,0,1,1,0,
                             0.042f,0.28f,0,1,1,0,
                             0.294f,0,0,1,1,0,
                             -0.084f,-0.168f,0,1,1,0,
                             -0.392f,-0.196f,0,1,1,0,
                             0.182f,-0.294f,0,1,1,0,
                             -0.6468f,0.0392f,-180,1,1,0,
                             0.4312f,0.5292f,180,1,1,0,
                             0.6076f,-0.2548f,-180,1,1,0,
                             -0.3136f,-0.5292f,180,1,1,0,
                             -0.1764f,0.5684f,-180,1,1,0,
                         0.80f,3f, 0,0,0,0, 0,0,0,0, -3f,0, 0,-0.6f,0,1,0.8f,
                             -0.324f,0.18f,0,1,1,0,
                             0.054f,0.36f,0,1,1,0,
                             0.378f,0,0,1,1,0,
                             -0.108f,-0.216f,0,1,1,0,
                             -0.504f,-0.252f,0,1,1,0,
                             0.234f,-0.378f,0,1,1,0,
                             -0.8316f,0.0504f,-320,1,1,0,
                             0.5544f,0.6804f,320,1,1,0,
                             0.7812f,-0.3276f,-320,1,1,0,
                             -0.4032f,-0.6804f,320,1,1,0,
                             -0.2268f,0.7308f,-320,1,1,0,
                         1.00f,3f, 0,0,0,0, 0,0,0,0, -3f,0, -0.6f,-0.4f,0,0.95f,0,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0
                    }),

                new StandClipDef("camo", loop:false, cycle:0, anchor:0, front:false, align:false,
                    partNames:new[]{ "unit_0","unit_1","unit_2","unit_3","unit_4","unit_5",
                                 "iron_0","iron_1","iron_2","iron_3","iron_4" },
                    keys: new float[]{
                         0.00f,3f, 0,0,0,0, 0,0,0,0, -3f,0, 0,0,0,1,1,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                         0.30f,2f, 0,0,0,0, 0,0,0,0, -3f,0, 0,0,0,1.1f,0.3f,
                             -0.216f,0.12f,0,1,1,0,
                             0.036f,0.24f,0,1,1,0,
                             0.252f,0,0,1,1,0,
                             -0.072f,-0.144f,0,1,1,0,
                             -0.336f,-0.168f,0,1,1,0,
                             0.156f,-0.252f,0,1,1,0,
                             -0.5544f,0.0336f,-90,1,1,0,
                             0.3696f,0.4536f,90,1,1,0,
                             0.5208f,-0.2184f,-90,1,1,0,
                             -0.2688f,-0.4536f,90,1,1,0,
                             -0.1512f,0.4872f,-90,1,1,0,
                         0.80f,3f, 0,0,0,0, 0,0,0,0, -3f,0, 0,0,0,1.12f,0.22f,
                             -0.252f,0.14f,0,1,1,0,
                             0.042f,0.28f,0,1,1,0,
                             0.294f,0,0,1,1,0,
                             -0.084f,-0.168f,0,1,1,0,
                             -0.392f,-0.196f,0,1,1,0,
                             0.182f,-0.294f,0,1,1,0,
                             -0.6468f,0.0392f,-140,1,1,0,
                             0.4312f,0.5292f,140,1,1,0,
                             0.6076f,-0.2548f,-140,1,1,0,
                             -0.3136f,-0.5292f,140,1,1,0,
                             -0.1764f,0.5684f,-140,1,1,0,
                         1.00f,3f, 0,0,0,0, 0,0,0,0, -3f,0, 0,0,0,1,1,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,
                             0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0,  0,0,0,1,1,0
                    }),
            };
        }
    }
}
