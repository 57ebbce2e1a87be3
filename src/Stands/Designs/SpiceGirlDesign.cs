/*
 * Configures one stand design entirely in its constructor, which assigns members inherited from
 * StandDesign. It sets the identifying strings, a list of sprite parts built with Part, idle and
 * gesture poses from MakePose, two angle pairs through SetStrikeBack and SetChamber, a
 * StandStyleDef of tuning numbers, and two animation clips. The class holds no other code, so
 * every value here is data read elsewhere. Clips refer to parts by the same name strings given to
 * Part, and parts refer to one another by their position in the Parts array, so names and order
 * must stay in step.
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
    internal sealed class SpiceGirlDesign : StandDesign
    {
        /// <summary>
        /// Key and Atlas are single strings, while Titles is an array holding one name here; the
        /// Star Platinum design passes three.
        /// </summary>
        public SpiceGirlDesign()
        {
            Key = "spice_girl";
            JojoPart = "Part 5: Golden Wind";
            Titles = new[] { "Spice Girl" };
            Atlas = "stand_spice_girl";

            // The integer after each part name is either -1 or the zero-based position of an
            // earlier entry. leg_far and leg_near are 0 and 1 and torso is 2, so sash,
            // arm_b_upper, pad_b, head and arm_f_upper give 2. arm_b_lower gives 4 (arm_b_upper)
            // and crest_tip gives 10 (crest). Inserting or reordering entries shifts these
            // positions, so every later number must be rechecked. Motion arrays hold five, ten or
            // fifteen values in runs of five, and each entry ends with two seven-value groups, one
            // closing in 128 and one in 64.
            Parts = new[]
            {
                Part("leg_far",     -1, 0.08f,-0.03f, 0f,0f, false,4, true,new[]{0f,2f,0.3f,0.4f,0f,2f,-3f,0f,7f,0f,8f,2.6f,0.45f,0.6f,12f},    155,369,42,139, .46286f,.87022f,128f, 322,426,38,82, .47947f,.78634f,64f),
                Part("leg_near",    -1,-0.08f,-0.03f, 0f,0f, false,5, true,new[]{0f,2.2f,0.3f,0.15f,0f,2f,-4f,0f,8f,0f,8f,2.6f,0.45f,0.6f,12f}, 4,367,46,141, .56435f,.85787f,128f, 275,424,39,84, .52513f,.77952f,64f),

                Part("torso",       -1, 0f, 0f, 0f,0f, false,10,true,new[]{7f,1f,0.33f,0f,0f},   58,369,89,139, .49663f,.14245f,128f, 205,421,62,87, .49355f,.21724f,64f),
                Part("sash",         2,-0.08f,-0.04f, 0f,0f, false,6, true,new[]{0f,5f,0.4f,0f,0f,2f,-6f,3f,20f,0f,8f,2f,0.3f,0.85f,30f},108,297,41,62, .70634f,.91419f,128f, 467,311,38,48, .60474f,.7675f,64f),

                Part("arm_b_upper",  2,-0.26f,0.72f,-0.26f,0.35f, true, 11,true, NoMotion,      368,429,35,79, .48343f,.7843f ,128f, 157,302,35,57, .48457f,.7014f ,64f),
                Part("arm_b_lower",  4,-0.26f,0.35f,-0.26f,0f, true, 12,true, NoMotion,       68,287,32,72, .4975f ,.8f   ,128f, 426,306,33,53, .49879f,.70377f,64f),
                Part("fist_b",       5,-0.26f, 0f ,-0.26f,-0.145f, true, 13,true, NoMotion,        4,193,34,32, .46824f,.74375f,128f, 376,246,34,33, .48412f,.61818f,64f),
                Part("hand_b_open",  5,-0.26f, 0f , 0f  ,0f, false,13,true,new[]{9f,0f,0f,0f,0f},156,237,38,42, .41895f,.80476f,128f, 287,241,36,38, .45722f,.66842f,64f),
                Part("pad_b",        2,-0.26f,0.72f,0f  ,0f, false,14,true, NoMotion,       135,195,37,30, .53838f,.332f  ,128f, 460,247,36,32, .51278f,.42125f,64f),

                Part("head",         2, 0.02f,0.86f, 0f,.0f, false,15,true, NoMotion,         4,287,56,72, .44214f,.15111f,128f, 373,306,45,53, .464f  ,.26302f,64f),
                Part("crest",        9, -0.02f,1.26f, 0f,0f, false,2,true,new[]{0f,3f,0.35f,0f,0f,2f,-6f,2f,16f,0f,8f,2.2f,0.32f,0.8f,30f},   243,304,81,55, .90914f,.74691f,128f, 42 ,234,58,45, .78138f,.65644f,64f),
                Part("crest_tip",   10, -0.5f,1.1f, 0f, 0f, false,1,true, new[]{0f,5f,0.42f,0.2f,0f,8f,1.9f,0.28f,0.9f,35f}, 4,233,30,46, .84f,.83913f,128f, 247,239,32,40, .65937f,.695f,64f),

                Part("arm_f_upper", 2, 0.24f,0.73f,0.24f, 0.36f, true, 17,true, NoMotion,       411,429,35,79,.48343f,.78785f,128f, 200, 302, 35,57, .48457f,.70386f,64f),
                Part("arm_f_lower",12, 0.24f,0.36f,0.24f, 0.01f, true, 18,true, NoMotion,       454,435,32,73, .4975f ,.79288f,128f, 332, 305, 33,54, .49879f,.70259f,64f),
                Part("fist_f",     13, 0.24f, 0.01f,0.24f,-0.135f,true, 19,true, NoMotion,      46,193,34,32, .46824f,.7525f ,128f, 418, 246,34,33, .48412f,.62242f,64f),
                Part("hand_f_open",13, 0.24f, 0.01f,0f,  0f,   false,19,true, new[]{9f,0f,0f,0f,0f}, 108,234,40,45,.423f,.80178f,128f,202,239,37,40,.45838f,.676f,64f),
                Part("pad_f",       2, 0.24f,0.73f,0f  ,0f, false,21,true, NoMotion,       88,194,39,31, .43385f,.33032f,128f, 331, 246, 37,33, .45838f,.42788f,64f),
            };


            // Both poses use the same eight-argument MakePose. The soften clip's 0.8 key repeats
            // Gesture's -12, 58 and -22, 68 angle pairs, so editing one without the other leaves
            // them out of step.
            Idle = MakePose(true, -72f, 54f, true, -106f, 30f, -2f, 2f);
            Gesture = MakePose(true, -12f, 58f, true, -22f, 68f, -5f, -4f);

            // Each call takes two angles; Star Platinum keeps the same -120 strike-back but with
            // 20 instead of 24, and uses -138, 96 instead of -134, 90 for the chamber.
            SetStrikeBack(-120f, 24f);
            SetChamber(-134f, 90f);

            // Most fields match Star Platinum's style exactly. This one differs in Size 1.02,
            // LeanStrike 14, LeanRush 10, RushSpread 0.38, GhostLife 0.32, GhostAlpha 0.56 and
            // GestureTime 0.7, and it leaves Windup and WindupPull unset.
            Style = new StandStyleDef
            {
                Size = 1.02f,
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
                LeanStrike = 14f,
                LeanRush = 10f,
                RushOffsetX = 1.15f,
                RushOffsetY = 0.3f,
                RushRate = 10f,
                RushSpread = 0.38f,
                RushReach = 1f,
                GhostLife = 0.32f,
                GhostAlpha = 0.56f,
                GestureTime = 0.7f,
                Reach = 0f,
                Ghosts = 6,
            };

            // Each key in a clip's float array is seventeen values followed by six for every name
            // in the part list, and its first value runs from 0 up to 1 across the keys. soften
            // lists four names, so a key is 17 + 4 × 6 = 41 values, and its six keys make 246;
            // summon has five keys, 205 values. In the middle keys the sixth per-part value is -1
            // for the fists and 1 for the open hands, and 0 in the end keys. soften's first and
            // last keys match apart from the leading value, while summon's first key differs from
            // its last.
            Clips = new[]
            {
                new StandClipDef("soften", false, 0f, 0, true, false,
                    new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" },
                    new[]
                    {
                        0f,   3f, 0f, 0f,   0f,  0f, 0f, 0f,   0f,  0f, -2f,  0f,  0f,    0f,  0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                        .2f,  2f, 1f, 0f, -10f, 60f, 1f, 0f, -20f, 70f, -6f, -6f, 0.1f,   0f,  0f, 1.06f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .4f,  3f, 1f, 0f, -14f, 56f, 1f, 0f, -24f, 66f, -4f, -4f, 0.1f, -0.03f, 0f, 0.94f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .6f,  3f, 1f, 0f, -10f, 60f, 1f, 0f, -20f, 70f, -6f, -6f, 0.1f, 0.02f, 0f, 1.04f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .8f,  3f, 1f, 0f, -12f, 58f, 1f, 0f, -22f, 68f, -5f, -5f, 0.1f,   0f,  0f, 0.98f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        1f,   3f, 0f, 0f,   0f,  0f, 0f, 0f,   0f,  0f, -2f,  0f,  0f,    0f,  0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                    }),
                new StandClipDef("summon", false, 0f, 0, false, false,
                    new[] { "fist_f", "fist_b", "hand_f_open", "hand_b_open" },
                    new[]
                    {
                        0f,   3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, 8f, -10f, -0.1f, -0.7f, 0f, 0.4f,  0f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                        .4f,  2f, 1f, 0f,  20f,  70f, 1f, 0f, 150f, 110f, 6f,   8f,   0f, 0.14f, 0f, 1.08f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .6f,  3f, 1f, 0f,  14f,  64f, 1f, 0f, 156f, 114f, 4f,   6f,   0f, 0.04f, 0f, 0.96f, 1f,
                            0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, -1f,   0f, 0f, 0f, 1f, 1f, 1f,   0f, 0f, 0f, 1f, 1f, 1f,
                        .8f,  3f, 1f, 0f,  12f,  62f, 1f, 0f, 158f, 116f, 4f,   6f,   0f, 0.07f, 0f, 1.02f, 1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                        1f,   3f, 0f, 0f,   0f,   0f, 0f, 0f,   0f,   0f, -2f,  0f,   0f,    0f, 0f, 1f,    1f,
                            0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f,  0f,   0f, 0f, 0f, 1f, 1f, 0f,   0f, 0f, 0f, 1f, 1f, 0f,
                    }),
            };
        }
    }
}
