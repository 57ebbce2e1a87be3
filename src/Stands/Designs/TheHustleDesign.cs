/*
 * Describes a stand with no jointed body: twelve parts, each with -1 as its second argument and
 * zero coordinates, move only by their own motion arrays. Idle and Gesture are built with both arm
 * flags false and all angles zero, and Style zeroes Bob, Drift and both lean values. The two
 * clips, vibrate and summon, push the bands' paired per-part values above or below 1 through short
 * runs of records, and vibrate does the same for the ticks. The records use the same
 * 17-plus-6-per-part layout as the other designs.
 */
using UnityEngine;

namespace StandverseCards.Stands.Designs
{
    // "The Hustle" — red bands with ticks fanning off them and knotted tufts at either end.
    // Self-animated: the parts carry their own motion.
    [StandDesign]
    internal sealed class TheHustleDesign : StandDesign
    {
        public TheHustleDesign()
        {
            Key = "the_hustle";
            JojoPart = "Part 9: The JOJOLands";
            Titles = new[] { "The Hustle" };
            Atlas = "stand_the_hustle";

            // The bands share one motion shape and differ only in a phase that appears twice, as
            // the fourth value of both the first and second groups. The phases are band_1 0,
            // band_4 0.15, band_2 0.3, band_5 0.45, band_3 0.6 and band_6 0.75, so neighbouring
            // numbers are not neighbouring phases. Ticks use a single five-value group with phases
            // 0 to 0.6 by 0.2, and the knots use 0.1 and 0.6. In the ticks the second seven-value
            // group is zero-filled, while bands and knots fill it. No entry chains to another part
            // by position.
            Parts = new[]
            {
                // six red bands, self-animated with staggered phases, never posed.
                Part("band_1", -1, 0f, 0f, 0f, 0f, false, 3, true, new float[] { 4f, 0.025f, 3.2f, 0f,    0f, 0f, 1.5f, 2.6f, 0f,    0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 4, 629, 178, 113, 0.48427f, 0.03363f, 128f, 4, 440, 106, 66, 0.48679f, 0.04394f, 64f),
                Part("band_2", -1, 0f, 0f, 0f, 0f, false, 2, true, new float[] { 4f, 0.025f, 3.2f, 0.3f,  0f, 0f, 1.5f, 2.6f, 0.3f,  0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 4, 881, 115, 139, 0.96696f, 0.72518f, 128f, 219, 534, 67, 87, 0.95672f, 0.68276f, 64f),
                Part("band_3", -1, 0f, 0f, 0f, 0f, false, 3, true, new float[] { 4f, 0.025f, 3.2f, 0.6f,  0f, 0f, 1.5f, 2.6f, 0.6f,  0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 190, 634, 121, 108, 0.19174f, 0.97037f, 128f, 118, 443, 78, 63, 0.25769f, 0.96667f, 64f),
                Part("band_4", -1, 0f, 0f, 0f, 0f, false, 1, true, new float[] { 4f, 0.025f, 3.2f, 0.15f, 0f, 0f, 1.5f, 2.6f, 0.15f, 0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 127, 885, 145, 135, 0.49793f, 0.02815f, 128f, 294, 544, 90, 77, 0.49556f, 0.03766f, 64f),
                Part("band_5", -1, 0f, 0f, 0f, 0f, false, 1, true, new float[] { 4f, 0.025f, 3.2f, 0.45f, 0f, 0f, 1.5f, 2.6f, 0.45f, 0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 81, 515, 130, 106, 0.97077f, 0.96981f, 128f, 256, 444, 74, 62, 0.96757f, 0.96613f, 64f),
                Part("band_6", -1, 0f, 0f, 0f, 0f, false, 1, true, new float[] { 4f, 0.025f, 3.2f, 0.75f, 0f, 0f, 1.5f, 2.6f, 0.75f, 0f, 8f, 3.2f, 0.5f, 0.40f, 6f }, 4, 750, 115, 123, 0.02783f, 0.97398f, 128f, 392, 550, 67, 71, 0.03134f, 0.97042f, 64f),

                // ticks fanning off the bands
                Part("ticks_0", -1, 0f, 0f, 0f, 0f, false, 4, true,
                    new[] { 4f, 0.06f, 5f, 0f, 0f }, 161, 756, 131, 117, 0.02443f, 0.03248f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("ticks_1", -1, 0f, 0f, 0f, 0f, false, 4, true,
                    new[] { 4f, 0.06f, 5f, 0.2f, 0f }, 280, 896, 124, 124, 0.96935f, 0.03065f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("ticks_2", -1, 0f, 0f, 0f, 0f, false, 4, true,
                    new[] { 4f, 0.06f, 5f, 0.4f, 0f }, 319, 635, 137, 107, 0.97226f, 0.97009f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),
                Part("ticks_3", -1, 0f, 0f, 0f, 0f, false, 4, true,
                    new[] { 4f, 0.06f, 5f, 0.6f, 0f }, 300, 757, 131, 116, 0.02443f, 0.97241f, 128f, 0, 0, 0, 0, 0f, 0f, 0f),

                // knots at either end — small tufts
                Part("knot_1", -1, 0f, 0f, 0f, 0f, false, 5, true,
                    new[] { 4f, 0.03f, 3.2f, 0.1f, 0f }, 127, 754, 26, 119, 0.16154f, 0.03193f, 128f, 467, 552, 30, 69, 0.35333f, 0.04203f, 64f),
                Part("knot_2", -1, 0f, 0f, 0f, 0f, false, 5, true,
                    new[] { 4f, 0.03f, 3.2f, 0.6f, 0f }, 4, 514, 69, 107, 0.04638f, 0.97009f, 128f, 204, 443, 44, 63, 0.04773f, 0.96667f, 64f),
            };

            // Self-animated: the parts above carry their own motion, so the base act never poses.
            Idle    = StandDesign.MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);
            // Both poses pass false for both arm flags, and no SetStrikeBack or SetChamber call
            // follows, unlike the other two designs.
            Gesture = StandDesign.MakePose(false, 0f, 0f, false, 0f, 0f, 0f, 0f);

            // Bob and Drift are zero, yet BobHz and DriftHz keep the other designs' 0.382 and
            // 0.207. LeanStrike and LeanRush are zero, and Follow and FollowPose are both 40 where
            // the others use 10 and 22. Reach is 0.3 here and 0 in the other two.
            Style = new StandStyleDef
            {
                Size = 1.0f,
                IdleOffsetX = 0f, IdleOffsetY = 0f,
                Bob = 0f,
                BobHz = 0.382f,
                Drift = 0f,
                DriftHz = 0.207f,
                Breathe = 0.020f,
                Follow = 40f,
                FollowPose = 40f,
                ChestX = 0f, ChestY = 0f,
                Alpha = 0.90f,
                AlphaPose = 0.97f,
                Glow = 0.22f,
                GlowPose = 0.32f,
                HeadLook = 0.30f,
                HeadMax = 18f,
                LeanStrike = 0f,
                LeanRush = 0f,
                RushOffsetX = 1.15f, RushOffsetY = 0.30f,
                RushRate = 8f,
                RushSpread = 0.32f,
                RushReach = 1f,
                GhostLife = 0.24f,
                GhostAlpha = 0.55f,
                GestureTime = 0.5f,
                Reach = 0.3f,

                Ghosts = 4,
            };

            // ORD fills only the six bands' paired per-part values in vibrate's 0.15, 0.3 and 0.45
            // records. The four ticks use 1.35 written out, so changing ORD leaves the ticks
            // unchanged.
            const float ORD = 1.22f;

            // vibrate lists ten parts, so each record is 17 + 60 = 77 values, at times 0, 0.15,
            // 0.3, 0.45, 0.6 and 1. Its fifteenth value rocks 0, 4, -4, 3, -2 and back to 0, and
            // its sixteenth runs 1, 1.12, 1.16, 1.12, 1.06, 1. summon lists the six bands, giving
            // 53 values per record at 0, 0.45 and 1. There the sixteenth value runs 1.6, 0.94, 1,
            // and the bands' pair runs 1, 0.92, 1. Adding a part to either list means adding six
            // values to every record of that clip.
            Clips = new[]
            {
                // GESTURE — the bands and ticks swell and rock back and forth, then settle.
                new StandClipDef("vibrate", false, 0f, 2,
                    false, false, new[] { "band_1", "band_2", "band_3", "band_4", "band_5", "band_6", "ticks_0", "ticks_1", "ticks_2", "ticks_3" },
                    new[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.15f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 4f, 1.12f, 1f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0.3f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, -4f, 1.16f, 1f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0.45f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 3f, 1.12f, 1f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, ORD, ORD, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0f, 0f, 0f, 1.35f, 1.35f, 0f, 0.6f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, -2f, 1.06f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),

                // CHAMBER — the bands stretch out, draw in slightly, and return to rest.
                new StandClipDef("summon", false, 0f, 2,
                    false, false, new[] { "band_1", "band_2", "band_3", "band_4", "band_5", "band_6" },
                    new[] {0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1.6f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0.45f, 2f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 0.94f, 1f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 0f, 0f, 0f, 0.92f, 0.92f, 0f, 1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f, 1f, 1f, 0f }),
            };
        }
    }
}
