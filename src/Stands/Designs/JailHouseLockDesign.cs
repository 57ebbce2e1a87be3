/*
 * Defines the Jail House Lock stand entirely through constructor assignments to members inherited
 * from StandDesign: identity strings, an eighteen-entry part list, idle and gesture poses,
 * strike-back and chamber angles, a style block and two clips. Each Part call names a piece, links
 * it to a parent by array index (or -1 for none) and places it. It then gives a motion array and
 * two groups of region numbers. The clips refer to parts by name rather than by index, so the part
 * names, the parent indices and the index comment have to be kept consistent with each other.
 */
using Sirenix.Serialization;
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // Jail House Lock - Stone Ocean. Parts by index:
    //  0 leg_far 1 leg_near 2 torso 3 keyring 4 arm_b_upper 5 arm_b_lower 6 fist_b
    //  7 chain_b 8 pad_b 9 head 10 shackle 11 arm_f_upper 12 arm_f_lower 13 fist_f
    //  14 chain_f 15 key 16 hand_f_open 17 pad_f.
    // The shackle (10) hangs from the head; the key (15) and the open hand (16) ride the front forearm.
    [StandDesign]
    internal sealed class JailHouseLockDesign : StandDesign
    {
        /// <summary>
        /// All configuration happens in this constructor; the class declares no fields of its own,
        /// so the design is complete once the constructor returns.
        /// </summary>
        public JailHouseLockDesign()
        {
            // The atlas name below is this key with a stand_ prefix, so jail_house_lock becomes
            // stand_jail_house_lock; all three designs here follow that pattern, so rename both
            // together.
            Key = "jail_house_lock";
            JojoPart = "Part 6: Stone Ocean";
            Titles = new[] { "Jail House Lock" };
            Atlas = "stand_jail_house_lock";
            // Parent indices always point to an earlier entry (keyring to 2, arm_b_lower to 4,
            // shackle to 9), so inserting a part means renumbering every later parent index and
            // the index comment. The flag after the two coordinate pairs is true only for the six
            // arm segments, and each segment's second pair equals the next one's first:
            // arm_b_upper ends at (-0.26, 0.33) where arm_b_lower starts, and that ends at (-0.26,
            // -0.03) where fist_b starts. Motion arrays are NoMotion or blocks of five numbers.
            // Keyring, chain_b, chain_f and key pass zeros for the whole second region group.
            Parts = new[]
            {
                Part("leg_far", -1, 0.09f, -0.01f, 0f, 0f, false, 4, true, new[] { 0f, 2f, 0.28f, 0.45f, 0f, 2f, -3f, 0f, 7f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 168, 373, 42, 135, 0.44571f, 0.91496f, 128f, 343, 427, 38, 81, 0.47f, 0.8242f, 64f),
                Part("leg_near", -1, -0.09f, -0.01f, 0f, 0f, false, 5, true, new[] { 0f, 2.4f, 0.28f, 0.2f, 0f, 2f, -5f, 0f, 10f, 0f, 8f, 2.6f, 0.45f, 0.6f, 12f }, 107, 371, 53, 137, 0.6166f, 0.9162f, 128f, 291, 427, 44, 81, 0.56455f, 0.8242f, 64f),
                Part("torso", -1, 0f, 0f, 0f, 0f, false, 10, true, new[] { 7f, 1f, 0.3f, 0f, 0f }, 4, 370, 95, 138, 0.49684f, 0.12899f, 128f, 218, 422, 65, 86, 0.49385f, 0.20233f, 64f),
                Part("keyring", 2, 0.12f, -0.04f, 0f, 0f, false, 11, true, new[] { 0f, 6f, 0.5f, 0f, 0f, 8f, 2f, 0.25f, 0.85f, 35f }, 60, 246, 21, 41, 0.50286f, 0.91902f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("arm_b_upper", 2, -0.26f, 0.72f, -0.26f, 0.33f, true, 12, true, NoMotion, 389, 436, 38, 72, 0.49789f, 0.84667f, 128f, 193, 309, 36, 53, 0.49889f, 0.73547f, 64f),
                Part("arm_b_lower", 4, -0.26f, 0.33f, -0.26f, -0.03f, true, 13, true, NoMotion, 48, 296, 36, 66, 0.49778f, 0.84909f, 128f, 324, 312, 35, 50, 0.49886f, 0.7304f, 64f),
                Part("fist_b", 5, -0.26f, -0.03f, -0.26f, -0.175f, true, 14, true, NoMotion, 404, 255, 34, 32, 0.46824f, 0.74875f, 128f, 276, 254, 34, 33, 0.48412f, 0.62061f, 64f),
                Part("chain_b", 5, -0.32f, 0.01f, 0f, 0f, false, 11, true, new[] { 0f, 8f, 0.6f, 0f, 0f, 8f, 2.2f, 0.25f, 0.85f, 40f }, 183, 250, 16, 37, 0.515f, 0.84f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("pad_b", 2, -0.26f, 0.72f, 0f, 0f, false, 15, true, NoMotion, 52, 205, 38, 30, 0.57684f, 0.332f, 128f, 360, 255, 36, 32, 0.54056f, 0.42125f, 64f),
                Part("head", 2, 0.02f, 0.86f, 0f, 0f, false, 16, true, NoMotion, 92, 301, 59, 61, 0.41966f, 0.16197f, 128f, 367, 314, 47, 48, 0.44426f, 0.29042f, 64f),
                Part("shackle", 9, 0.18f, 1.2f, 0f, 0f, false, 15, true, new[] { 8f, 3.2f, 0.5f, 0.3f, 8f }, 4, 243, 48, 44, 0.8175f, 0.16818f, 128f, 134, 248, 41, 39, 0.68585f, 0.31282f, 64f),
                Part("arm_f_upper", 2, 0.24f, 0.73f, 0.24f, 0.34f, true, 17, true, NoMotion, 435, 436, 38, 72, 0.49789f, 0.85056f, 128f, 237, 309, 36, 53, 0.49889f, 0.73811f, 64f),
                Part("arm_f_lower", 11, 0.24f, 0.34f, 0.24f, -0.02f, true, 18, true, NoMotion, 4, 295, 36, 67, 0.49778f, 0.8406f, 128f, 281, 311, 35, 51, 0.49886f, 0.72863f, 64f),
                Part("fist_f", 12, 0.24f, -0.02f, 0.24f, -0.165f, true, 19, true, NoMotion, 446, 255, 34, 32, 0.46824f, 0.7575f, 128f, 318, 254, 34, 33, 0.48412f, 0.62485f, 64f),
                Part("chain_f", 12, 0.18f, 0.02f, 0f, 0f, false, 16, true, new[] { 0f, 8f, 0.6f, 0.3f, 0f, 8f, 2.2f, 0.25f, 0.85f, 40f }, 207, 250, 16, 37, 0.515f, 0.84757f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("key", 12, 0.26f, -0.12f, 0f, 0f, false, 21, true, new[] { 9f, 0f, 0f, 0f, 0f }, 159, 302, 26, 60, 0.44154f, 0.85733f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("hand_f_open", 12, 0.24f, -0.02f, 0f, 0f, false, 19, true, new[] { 9f, 0f, 0f, 0f, 0f }, 422, 316, 40, 46, 0.423f, 0.80957f, 128f, 89, 247, 37, 40, 0.45838f, 0.678f, 64f),
                Part("pad_f", 2, 0.24f, 0.73f, 0f, 0f, false, 20, true, NoMotion, 4, 204, 40, 31, 0.398f, 0.33032f, 128f, 231, 254, 37, 33, 0.44486f, 0.42788f, 64f)
            };
            // Gesture keeps Idle's flag layout (both true) but moves the second angle pair from
            // (-100, -70) to (-115, 30) and the last pair from (-2, -2) to (-8, 0).
            Idle = MakePose(true, -60f, 60f, true, -100f, -70f, -2f, -2f);
            Gesture = MakePose(true, -4f, 0f, true, -115f, 30f, -8f, 0f);
            // Not every design makes these two calls; the Justice design sets neither.
            SetStrikeBack(-122f, 16f);
            SetChamber(-128f, 88f);
            // Of the three designs shown, this is the only style block that sets WindupPull; the
            // others leave it at the StandStyleDef default.
            Style = new StandStyleDef
            {
                Size = 1.02f, IdleOffsetX = -0.85f, IdleOffsetY = 0.7f, Bob = 0.08f, BobHz = 0.382f, Drift = 0.05f,
                DriftHz = 0.207f, Breathe = 0.015f, Follow = 10f, FollowPose = 22f, ChestX = 0f, ChestY = 0.5f,
                Alpha = 0.9f, AlphaPose = 0.97f, Glow = 0.38f, GlowPose = 0.50f, HeadLook = 0.30f, HeadMax = 18f,
                LeanStrike = 13f, LeanRush = 9f, RushOffsetX = 1.15f, RushOffsetY = 0.30f, RushRate = 8f,
                RushSpread = 0.32f, RushReach = 1f, GhostLife = 0.30f, GhostAlpha = 0.55f, GestureTime = 0.6f,
                Reach = 0f, Windup = 0.13f, WindupPull = 0.15f, Ghosts = 5
            };
            // The lock clip is the only clip in these files whose fifth argument is true. Each
            // clip's name array is spelled exactly as the Part names above (shackle, key), so
            // renaming a part needs the same edit here. The float data is one flat sequence with
            // no delimiters, so adding or dropping a single value shifts every later number to a
            // different position.
            Clips = new[]
            {
                new StandClipDef("lock", false, 0f, 0, true, false, new[] { "shackle", "key" }, new[]
                {
                    0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f,
                    1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.25f,
                    2f, 1f, 0f, -110f, 60f, 1f, 0f, -100f, 30f, 8f, 2f, -0.08f, 0.02f,
                    0f, 1f, 1f, 0f, 0.08f, -25f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.45f, 1f, 1f, 1f, -4f, 0f, 1f, 0f, -125f, 10f, -14f, -3f, 0.2f,
                    0f, 0f, 1f, 1f, 0f, 0.08f, -25f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 1f,
                    0.65f, 5f, 1f, 1f, -4f, 0f, 1f, 0f, -125f, 10f, -14f, -3f, 0.2f,
                    0f, 0f, 1f, 1f, 0f,
                    0f, 0f, 1f, 1f, 0f, 0f, 0f, 90f, 1f, 1f, 1f, 1f, 3f, 0f, 0f, 0f, 0f,
                    0f, 0f, 0f, 0f, -2f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f
                }),
                new StandClipDef("summon", false, 0f, 0, false, false, new[] { "shackle" }, new[]
                {
                    0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, 10f, -12f, -0.1f, -0.7f, 0f,
                    0.4f, 0f, 0f, 0.1f, -40f, 1f, 1f, 0f, 0.45f, 2f, 1f, 0f, -40f, 70f, 1f, 0f,
                    -110f, 20f, 4f, 6f, 0f, 0.1f, 0f, 1.04f, 1f, 0f, 0.1f, -40f, 1f, 1f, 0f,
                    0.6f, 5f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 2f, 4f, 0f, 0f, 0f, 1f, 1f,
                    0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -2f,
                    0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f
                })
            };
        }
    }
}
