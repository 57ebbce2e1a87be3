/*
 * Builds the data for one mirrored arena as a single MapKitMap record, then fills its pieces,
 * ropes, spawns, breakables, pads and draw layers. Breaks, Pads and crate layers name pieces by
 * their index in Pieces, so that array's order is part of the map's contract. Every call allocates
 * and returns a new map.
 */
using UnityEngine;

namespace StandverseCards.Maps.Gen
{
    /// <summary>Cape Canaveral: a mirrored runway with a moving crate and a boost pad on each side.</summary>
    [MapKitData]
    internal static class CapeCanaveralMap
    {
        internal static MapKitMap Build()
        {
            // RefX and RefY match the position of piece 0, the piece RefObject names. PadColor
            // tints the jump pad caps that have no texture file of their own.
            var map = new MapKitMap
            {
                Key = "cape_canaveral", Id = "dalvovik.sv.cape_canaveral.v3", Name = "Cape Canaveral",
                DressId = null,
                WidthPx = 1620, HeightPx = 911, ViewportPx = 911, ObjectCount = 24,
                RefObject = 0, RefX = -16.8f, RefY = -14.675f, HideThemeParticles = true,
                PadColor = MK.C(0x5c8c4cff),
            };

            // Twenty pieces. Pieces 11 to 19 repeat pieces 0 and 3 to 10 in the same order with x
            // negated, and centre pieces 1 and 2 have no twin. Breaks, Pads and Layers point into
            // this array by index, so inserting or reordering pieces shifts what they attach to.
            // Each crate's key list repeats its bottom and top y before moving to the other end.
            map.Pieces = new[]
            {
                // 0-7: floor, centre deck and the left ledges.
                MK.P(0, -16.80f, -14.675f, 26.4f, 4.35f, 0f), MK.P(0, 0.00f, -15.625f, 7.2f, 2.45f, 0f),
                MK.P(0, 0.00f, -12.90f, 7.2f, 0.8f, 0f),      MK.P(0, -26.00f, -8.40f, 8.0f, 0.8f, 0f),
                MK.P(0, -28.00f, -3.90f, 4.0f, 0.8f, 0f),     MK.P(0, -12.50f, -3.90f, 6.0f, 0.8f, 0f),
                MK.P(0, -9.95f, -2.90f, 0.9f, 1.2f, 0f),      MK.P(0, -22.30f, -7.175f, 0.6f, 1.65f, 0f),
                // 8: rock block.
                MK.P(1, -12.50f, -11.50f, 2.4f, 2.4f, 0f),
                // 9: crate moving between -10.8 and -4.8.
                MK.P(0, -19.10f, -10.80f, 3.0f, 0.6f, 0f, new[]
                {
                    MK.K(-19.10f, -10.80f, 3.0f, 0.6f, 0f, 1.0f, 0),
                    MK.K(-19.10f, -10.80f, 3.0f, 0.6f, 0f, 1.4f, 0),
                    MK.K(-19.10f, -4.80f, 3.0f, 0.6f, 0f, 2.6f, 3),
                    MK.K(-19.10f, -4.80f, 3.0f, 0.6f, 0f, 1.4f, 0),
                    MK.K(-19.10f, -10.80f, 3.0f, 0.6f, 0f, 2.6f, 3),
                }),
                MK.P(0, -6.00f, -12.20f, 2.4f, 0.6f, 0f),
                // 11-19: the right side, mirrored.
                MK.P(0, 16.80f, -14.675f, 26.4f, 4.35f, 0f),  MK.P(0, 26.00f, -8.40f, 8.0f, 0.8f, 0f),
                MK.P(0, 28.00f, -3.90f, 4.0f, 0.8f, 0f),      MK.P(0, 12.50f, -3.90f, 6.0f, 0.8f, 0f),
                MK.P(0, 9.95f, -2.90f, 0.9f, 1.2f, 0f),       MK.P(0, 22.30f, -7.175f, 0.6f, 1.65f, 0f),
                MK.P(1, 12.50f, -11.50f, 2.4f, 2.4f, 0f),
                MK.P(0, 19.10f, -10.80f, 3.0f, 0.6f, 0f, new[]
                {
                    MK.K(19.10f, -10.80f, 3.0f, 0.6f, 0f, 1.0f, 0),
                    MK.K(19.10f, -10.80f, 3.0f, 0.6f, 0f, 1.4f, 0),
                    MK.K(19.10f, -4.80f, 3.0f, 0.6f, 0f, 2.6f, 3),
                    MK.K(19.10f, -4.80f, 3.0f, 0.6f, 0f, 1.4f, 0),
                    MK.K(19.10f, -10.80f, 3.0f, 0.6f, 0f, 2.6f, 3),
                }),
                MK.P(0, 6.00f, -12.20f, 2.4f, 0.6f, 0f),
            };

            // An empty array rather than null, so the map has no ropes.
            map.Ropes = new MapKitRope[0];
            // Four spawns in left and right pairs with mirrored x; the second argument alternates
            // 0 and 1 between the sides.
            map.Spawns = new[]
            {
                MK.S(0, 0, -23.80f, -6.90f), MK.S(1, 1, 23.80f, -6.90f),
                MK.S(2, 0, -9.20f, -11.40f), MK.S(3, 1, 9.20f, -11.40f),
            };
            // Breaks target piece 2 on the centre deck, pieces 6 and 8 on the left, and their
            // mirrors 15 and 17. A mirrored pair shares its name, numbers and colour.
            map.Breaks = new[]
            {
                MK.Brk(2, 165f, -1f, "brk0", true, 0x4e5055ffu), MK.Brk(6, 110f, -1f, "brk1", true, 0xd84b31ffu),
                MK.Brk(8, 165f, -1f, "brk2", true, 0x726f6fffu),
                MK.Brk(15, 110f, -1f, "brk1", true, 0xd84b31ffu), MK.Brk(17, 165f, -1f, "brk2", true, 0x726f6fffu),
            };
            // The two pads sit on pieces 10 and 19, the short ledges either side of the centre.
            // MapKitPads.Build skips a pad whose index falls outside Pieces or whose object can't
            // be found.
            map.Pads = new[]
            {
                MK.Pad(10, 169.885f, 11f, "pad0", 0.5f, 0f, 0f, 0f),
                MK.Pad(19, 169.885f, 11f, "pad0", 0.5f, 0f, 0f, 0f),
            };
            // The crate layers carry the crate piece indexes 9 and 18 where the other layers carry
            // -1, and they start at those crates' positions.
            map.Layers = new[]
            {
                MK.L(0, null, 0f, 0f, 480f, 269.9259f, 0f, 0, 0x231b39ffu, -1, 0, 0f, 0f, 0f),
                MK.L(1, "bg", 0f, 0f, 66f, 39.7407f, 0f, 0, 0xffffffffu, -1, 0, 0f, 0f, 0f),
                MK.L(3, "paint", 0f, -9.575f, 60.6f, 15.15f, 0f, 0, 0xffffffffu, -1, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -19.10f, -10.80f, 3f, 0.6f, 0f, 0, 0xffffffffu, 9, 0, 0f, 0f, 0f),   // crate skin
                MK.L(4, "skin0", 19.10f, -10.80f, 3f, 0.6f, 0f, 0, 0xffffffffu, 18, 0, 0f, 0f, 0f),  // crate skin, mirrored
            };
            return map;
        }
    }
}
