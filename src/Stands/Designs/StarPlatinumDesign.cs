/*
 * Configures the Star Platinum stand in one constructor by assigning members inherited from
 * StandDesign. It sets the key, part label, three titles and atlas name, then twenty-seven sprite
 * parts, idle and gesture poses, strike-back and chamber angles, a StandStyleDef, and three clips.
 * Parts link to earlier parts by array position, and clips pick parts by the name strings passed
 * to Part, so editing either list means checking the other. Compared with Spice Girl, the rig adds
 * hair locks, scarf pieces, a cloth piece and a pointing hand with a separate finger, and the
 * style sets two windup fields.
 */
using System.Collections.Generic;
using IEnumerator = System.Collections.IEnumerator;
using BepInEx;
using HarmonyLib;
using Sirenix.Serialization;
using UnboundLib;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace StandverseCards.Stands.Designs
{
    [StandDesign]
    internal sealed class StarPlatinumDesign : StandDesign
    {
        /// <summary>
        /// Titles carries three entries where Spice Girl carries one; the other identity values are
        /// single strings as before.
        /// </summary>
        public StarPlatinumDesign()
        {
            Key = "star_platinum";
            JojoPart = "Part 3: Stardust Crusaders";
            Titles = new[] { "Star Platinum", "Platinum: The World", "Ora Kamehameha" };
            Atlas = "stand_star_platinum";

            // As in the other design, the number after each name is -1 or the zero-based position
            // of an earlier entry. torso sits at 9, so cloth, both upper arms, both pads, head and
            // scarf give 9. lock_1 to lock_3 give 0 (hair_back), scarf_tail_end gives 4
            // (scarf_tail), and hair_front and headband give 16 (head). finger_f gives 23, which
            // is point_f, itself pointing at 21, arm_f_lower. cloth's ten motion values have the
            // shape of the last two runs of the fifteen-value arrays used by the hair and scarf
            // pieces.
            Parts = new[]
            {
                // ---------------- far side
                Part("hair_back",   -1, -0.04f,1.22f, 0f,0f, false,2, true,new[]{0f,2.5f,0.38f,0.3f,0f,2f,-6f,2f,16f,0f,8f,2.4f,0.38f,0.8f,30f},   250,384,115,124, .87026f,.78194f,128f, 161,280,75,79, .78053f,.72127f,64f),
                Part("lock_1",       0, -0.5f,1.08f, 0f,0f, false,1,true,new[]{0f,4f,0.42f,0.1f,0f,2f,-5f,3f,14f,0f,8f,2f,0.3f,0.9f,35f}, 132,147,71,48, .93239f,.7925f,128f, 188,93,53,41, .78491f,.67122f,64f),
                Part("lock_2",       0, -0.44f,0.74f, 0f,0f, false,1,true,new[]{0f,4f,0.36f,0.6f,0f,2f,-5f,3f,14f,0f,8f,1.8f,0.3f,0.9f,35f}, 268,208,64,56, .90438f,.83071f,128f, 375,150,49,45, .76408f,.70578f,64f),
                Part("lock_3",       0, -0.06f,1.36f, 0f,0f, false,1,true,new[]{0f,3f,0.4f,0.35f,0f,2f,-6f,2f,16f,0f,8f,2.1f,0.32f,0.85f,30f}, 201,11,73,28, .87014f,.28143f,128f, 82,8,54,31, .74556f,.40129f,64f),
                Part("scarf_tail", -1, -0.1f,0.85f, 0f,0f, false,3,true,new[]{0f,4f,0.45f,0f,0f,2f,-6f,3f,20f,0f,8f,2.2f,0.32f,0.85f,30f}, 4,6,70,33, .90571f,.50303f,128f, 418,50,52,34, .77308f,.50882f,64f),
                Part("scarf_tail_end",4, -0.5f,0.84f, 0f,0f, false,3,true,new[]{0f,6f,0.5f,0.2f,0f,2f,-5f,3f,18f,0f,8f,1.7f,0.28f,0.9f,35f},  52,48,68,36, .91471f,.64778f,128f, 173,49,51,35, .77647f,.576f  ,64f),
                Part("scarf_tail_low",-1,-0.13f,0.78f, 0f,0f, false,2,true,new[]{0f,5f,0.4f,0.5f,0f,2f,-6f,4f,20f,0f,8f,1.9f,0.3f,0.9f,35f},  57,145,67,50, .93373f,.8128f,128f, 68,92,51,42, .78f,.68619f,64f),

                Part("leg_far",     -1, 0.11f,-0.02f, 0f,0f, false,4, true,new[]{0f,2.2f,0.31f,0.45f,0f,2f,-3f,0f,7f,0f,8f,2.6f,0.45f,0.6f,12f}, 191,369,51,139, .43686f,.84345f,128f, 110,277,43,82, .45674f,.76366f,64f),
                Part("leg_near",    -1, -0.1f,-0.02f, 0f,0f, false,5, true,new[]{0f,2.6f,0.31f,0.2f,0f,2f,-5f,0f,10f,0f,8f,2.6f,0.45f,0.6f,12f}, 127,367,56,141, .57857f,.83149f,128f, 58,276,44,83, .53864f,.75446f,64f),

                // ---------------- torso & cloth
                Part("torso",        -1, 0f, 0f, 0f,0f, false,10,true,new[]{7f,1.2f,0.35f,0f,0f}, 4,367,115,141, .51478f,.14043f,128f, 373,420,75,88, .508f,.21477f,64f),
                Part("cloth",        9, 0f,  0f, 0f,0f, false,9,true,new[]{2f,-5f,2f,14f,0f,8f,2.4f,0.35f,0.8f,25f}, 339,287,67,72, .49552f,.9f    ,128f, 412,211,51,53, .49216f,.77170f,64f),

                // ---------------- back arm
                Part("arm_b_upper",  9, -0.31f,0.73f,-0.31f,0.34f, true, 11,true, NoMotion,    456,420,46,88, .46783f,.76409f,128f, 4,203,40,61, .4815f ,.69049f,64f),
                Part("arm_b_lower", 11, -0.31f,0.34f,-0.31f,-0.02f,true,12,true, NoMotion,      244,280,40,79, .488f  ,.7762f ,128f, 178,207,37,57, .49351f,.69579f,64f),
                Part("fist_b",      12, -0.31f,-0.02f,-0.31f,-0.185f,true,13,true,NoMotion,     232,49,40,35, .463f  ,.77829f,128f, 328, 49,37,35, .48f  ,.64629f,64f),
                Part("hand_b_open", 12, -0.31f,-0.02f,0f,   0f,  false,13,true,new[]{9f,0f,0f,0f,0f}, 211,147,44,48, .42091f,.8175f ,128f, 249,93,39,41, .45538f,.68585f,64f),
                Part("pad_b",        9, -0.31f,0.73f,0f  ,0f,  false,14,true, NoMotion,      127,93,53,41, .53811f,.37171f,128f, 428, 96,44,38, .51727f,.43737f,64f),

                // ---------------- head & hair
                Part("head",         9,  0.02f,0.86f, 0f,.0f, false,15,true, NoMotion,      414,288,56,71, .40643f,.15324f,128f, 4,   142,45,53, .44178f,.27245f,64f),
                Part("hair_front",  16,  0.02f,1.2f,  0f,.0f, false,16,true, NoMotion,      100,206,70,58, .48229f,.52414f,128f, 315,149,52,46, .48808f,.51522f,64f),
                Part("headband",    16,  0.06f,1.19f, 0f,.0f, false,16,true, NoMotion,      282, 13,64,26, .4825f ,.62f   ,128f, 144,  9,49,30, .48857f,.552f  ,64f),
                Part("scarf",        9, 0f, 0.86f, 0f,.0f,  false,17,true, NoMotion,        340,210,64,54, .47187f,.70148f,128f, 454,151,49,44, .48163f,.62364f,64f),

                // ---------------- front arm
                Part("arm_f_upper",  9, 0.29f,0.74f,0.29f, 0.35f, true, 18,true, NoMotion,   4,272,46,87, .46348f,.7646f ,128f,52,203,40,61, .479f  ,.69279f,64f),
                Part("arm_f_lower", 20, 0.29f,0.35f,0.29f, -0.01f,true,19,true, NoMotion,    292,280,39,79, .49538f,.77975f,128f,223,207,37,57, .49081f,.69825f,64f),
                Part("fist_f",      21, 0.29f,-0.01f,0.29f,-0.175f,true,20,true, NoMotion,   280,49,40,35, .458f ,.75771f,128f,373, 49,37,35, .4773f ,.636f  ,64f),
                Part("point_f",     21, 0.29f,-0.01f,0f,  0f,   false,20,true, new[]{9f,0f,0f,0f,0f}, 4,47,40,37, .458f,.77081f,128f,128, 48,37,36, .4773f,.64611f,64f),
                Part("finger_f",    23, 0.325f,-0.17f,0f, 0f,   false,20,true, new[]{9f,0f,0f,0f,0f}, 432,150,14,45, .48571f,.82311f,128f, 343, 94,24,40, .49583f,.688f,64f),
                Part("hand_f_open", 21, 0.29f,-0.01f,0f,  0f,   false,20,true, new[]{9f,0f,0f,0f,0f}, 263,147,44,48, .41636f,.82333f,128f, 296,93,39,41, .45282f,.68927f,64f),
                Part("pad_f",        9, 0.29f, 0.74f,0f,  0f,   false,22,true, NoMotion,      4,92,56,42, .41643f,.36952f,128f, 375, 96,45,38, .448f  ,.42789f,64f),
            };


            // Gesture's angle pairs -2, 0 and -112, 48 sit close to star_finger's 0.22 key (-2, 2
            // and -112, 46), so the two are tuned together.
            Idle = MakePose(true, -76f, 42f, true, -104f, 38f, -3f, 0f);
            Gesture = MakePose(true, -2f, 0f, true, -112f, 48f, -8f, 2f);

            // Strike-back is -120, 20 and chamber -138, 96, against -120, 24 and -134, 90 in the
            // Spice Girl design.
            SetStrikeBack(-120f, 20f);
            SetChamber(-138f, 96f);

            // Windup and WindupPull are set only in this design. The other fields share Spice
            // Girl's values except Size 1.06, LeanStrike 16, LeanRush 12, RushSpread 0.42,
            // GhostLife 0.36, GhostAlpha 0.6 and GestureTime 0.6.
            Style = new StandStyleDef
            {
                Size = 1.06f,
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
                LeanStrike = 16f,
                LeanRush = 12f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 10f,
                RushSpread = 0.42f,
                RushReach = 1f,
                GhostLife = 0.36f,
                GhostAlpha = 0.6f,
                GestureTime = 0.6f,
                Reach = 0f,
                Windup = 0.15f,
                WindupPull = 0.2f,
                Ghosts = 6,
            };

            // Keys use the same layout of seventeen values plus six per named part. timestop names
            // four parts, so each of its five keys is 41 values; star_finger names three, giving
            // 35. guard names none, so its three keys are the bare seventeen. In star_finger,
            // finger_f's fifth per-part value goes 0.4, 3.4, 3.2, 0.4 across the middle keys while
            // the other parts stay at 1. guard alone passes true, 1.6 and 1 as its second to
            // fourth arguments. Its first and last keys are identical, and the middle key moves
            // the first four angles by 3.
            Clips = new[]
            {
                new StandClipDef("timestop", false, 0f, 0, false, false,
                    new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" },
                    new[]
                    {
                        0f,   3f, 0f, 0f,   0f,   0f, 0f, 0f,   0f,   0f, -3f,   0f, 0f,     0f, 0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                        .2f,  2f, 1f, 0f, -40f, 100f, 1f, 0f, -28f, 112f, -12f, -10f, 0f, -0.06f, 0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                        .42f, 5f, 1f, 0f,  18f,  40f, 1f, 0f, 162f, 140f,   9f,  12f, 0f,  0.16f, 0f, 1.05f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .84f, 3f, 1f, 0f,  14f,  36f, 1f, 0f, 166f, 144f,   8f,  10f, 0f,  0.14f, 0f, 1.03f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        1f,   3f, 0f, 0f,   0f,   0f, 0f, 0f,   0f,   0f,  -3f,   0f, 0f,     0f, 0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                    }),
                new StandClipDef("star_finger", false, 0f, 0, true, false,
                    new[] { "fist_f", "point_f", "finger_f" },
                    new[]
                    {
                        0f,   3f, 0f, 0f,   0f,  0f, 0f, 0f,    0f,  0f,  -3f,  0f,    0f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f,   0f,
                        .22f, 2f, 1f, 1f,  -2f,  2f, 1f, 0f, -112f, 46f, -10f, -2f, 0.06f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 0.4f, 1f,
                        .42f, 1f, 1f, 1f,   0f,  0f, 1f, 0f, -118f, 40f, -14f, -3f, 0.12f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 3.4f, 1f,
                        .7f,  3f, 1f, 1f,   0f,  0f, 1f, 0f, -118f, 40f, -13f, -3f, 0.12f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 3.2f, 1f,
                        .86f, 2f, 1f, 1f, -10f, -4f, 1f, 0f, -110f, 44f,  -8f, -2f,    0f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 0.4f, 1f,
                        1f,   3f, 0f, 0f,   0f,  0f, 0f, 0f,    0f,  0f,  -3f,  0f,    0f, 0f, 0f, 1f, 1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f,   0f,
                    }),
                new StandClipDef("guard", true, 1.6f, 1, true, false,
                    new string[0],
                    new[]
                    {
                        0f,   3f, 1f, 0f, -36f, 102f, 1f, 0f, -20f, 116f, -8f, -9f, -0.18f, 0f,     0f, 1f, 1f,
                        .5f,  3f, 1f, 0f, -33f, 105f, 1f, 0f, -17f, 119f, -7f, -8f, -0.18f, 0.025f, 0f, 1f, 1f,
                        1f,   3f, 1f, 0f, -36f, 102f, 1f, 0f, -20f, 116f, -8f, -9f, -0.18f, 0f,     0f, 1f, 1f,
                    }),
            };
        }
    }
}
