/*
 * Holds stand motion clips as flat float data. StandClipDef packs each clip's settings and keys,
 * and derives how many floats one key takes and how many whole keys the array holds.
 * StandClips.Defaults lists the shared built-in set. StandDesign.Prepare walks Defaults in order,
 * swaps in any same-named clip a design supplies, then appends the design's other clips, so these
 * defaults keep the first indices of every resolved clip list.
 */
namespace StandverseCards.Stands
{
    // One stand motion clip written as data: keyCount keys of Stride floats each,
    // played over Cycle seconds (looping or not) at the given anchor.
    internal sealed class StandClipDef
    {
        /// <summary>
        /// Values for Anchor; the defaults below use Idle, Front, Below and Wall, and none of them
        /// uses Owner or Target.
        /// </summary>
        internal const int AnchorIdle = 0, AnchorFront = 1, AnchorOwner = 2, AnchorBelow = 3, AnchorTarget = 4, AnchorWall = 5;
        internal readonly string Name;
        internal readonly bool Loop, Front, Align;
        internal readonly float Cycle;
        /// <summary>
        /// Stride and KeyCount are computed in the constructor from PartNames and Keys rather than
        /// passed in, so they always match the arrays they describe.
        /// </summary>
        internal readonly int Anchor, Stride, KeyCount;
        /// <summary>
        /// Names of the parts this clip drives; StandDesign.Prepare turns each into a part index,
        /// with -1 when the design has no part of that name.
        /// </summary>
        internal readonly string[] PartNames;

        /// <summary>
        /// All keys back to back, Stride floats per key.
        /// </summary>
        internal readonly float[] Keys;

        internal StandClipDef(string name, bool loop, float cycle, int anchor, bool front, bool align,
                              string[] partNames, float[] keys)
        {
            // Null inputs become an empty name and empty arrays, so later reads of Name, PartNames
            // and Keys need no null check.
            Name = name ?? "";
            Loop = loop;
            Cycle = cycle;
            Anchor = anchor;
            Front = front;
            Align = align;
            PartNames = partNames ?? new string[0];
            Keys = keys ?? new float[0];
            // Every key has StandPoser.KeyBase floats plus StandPoser.PartStride more per named
            // part; with no part names, as in every default below, Stride is just KeyBase.
            Stride = StandPoser.KeyBase + StandPoser.PartStride * PartNames.Length;
            // Integer division counts whole keys only: floats left over past the last full Stride
            // are never read as a key, and fewer floats than one Stride give KeyCount 0.
            KeyCount = Keys.Length / Stride;
        }
    }

    // The built-in clips every design starts from; a design's own clip of the same name
    // replaces one of these.
    internal static class StandClips
    {
        /// <summary>
        /// Order matters here: Prepare keeps it, so a default clip's index in each design's
        /// ClipList is its position in this array. Each default drives no named parts and each row
        /// of its literal lists 17 floats. The looping clips carry a positive Cycle while the
        /// one-shot clips carry 0. Only zip sets Align, and summon, timestop, ride and wallride
        /// leave Front off.
        /// </summary>
        internal static readonly StandClipDef[] Defaults =
        {
            new StandClipDef("guard", true, 1.6f, StandClipDef.AnchorFront, true, false, new string[0], new float[]
            {
                0f, 3f, 1f, 0f, -38f, 98f, 1f, 0f, -22f, 112f, -7f, -8f, -0.18f, 0f, 0f, 1f, 1f,
                0.5f, 3f, 1f, 0f, -35f, 101f, 1f, 0f, -19f, 115f, -6f, -7f, -0.18f, 0.025f, 0f, 1f, 1f,
                1f, 3f, 1f, 0f, -38f, 98f, 1f, 0f, -22f, 112f, -7f, -8f, -0.18f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("throw", false, 0f, StandClipDef.AnchorIdle, true, false, new string[0], new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                0.38f, 2f, 1f, 0f, 150f, 105f, 1f, 0f, -40f, 25f, 11f, 5f, -0.14f, 0.03f, 0f, 1f, 1f,
                0.52f, 1f, 1f, 1f, 4f, 0f, 1f, 0f, -150f, -125f, -17f, -4f, 0.24f, 0f, 0f, 1f, 1f,
                0.7f, 2f, 1f, 1f, -38f, -45f, 1f, 0f, -128f, -100f, -12f, -3f, 0.18f, 0f, 0f, 1f, 1f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("summon", false, 0f, StandClipDef.AnchorIdle, false, false, new string[0], new float[]
            {
                0f, 3f, 1f, 0f, -92f, -88f, 1f, 0f, -88f, -92f, 10f, -12f, -0.1f, -0.75f, 0f, 0.35f, 0f,
                0.45f, 2f, 1f, 0f, 22f, 72f, 1f, 0f, 158f, 112f, 8f, 10f, 0f, 0.12f, 0f, 1.06f, 1f,
                0.75f, 3f, 1f, 0f, 12f, 62f, 1f, 0f, 165f, 116f, 6f, 8f, 0f, 0.07f, 0f, 1f, 1f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("timestop", false, 0f, StandClipDef.AnchorIdle, false, false, new string[0], new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                0.22f, 2f, 1f, 0f, -42f, 96f, 1f, 0f, -26f, 110f, -12f, -10f, 0f, -0.06f, 0f, 1f, 1f,
                0.42f, 5f, 1f, 0f, 30f, 56f, 1f, 0f, 150f, 124f, 10f, 14f, 0f, 0.18f, 0f, 1.06f, 1f,
                0.82f, 3f, 1f, 0f, 26f, 50f, 1f, 0f, 154f, 128f, 9f, 12f, 0f, 0.16f, 0f, 1.04f, 1f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("drill", true, 0.18f, StandClipDef.AnchorFront, true, false, new string[0], new float[]
            {
                0f, 3f, 1f, 1f, -3f, 0f, 1f, 0f, -62f, 82f, -15f, -3f, 0.08f, 0f, 0f, 1f, 1f,
                0.5f, 3f, 1f, 1f, 1f, 3f, 1f, 0f, -64f, 86f, -16f, -3f, 0.15f, 0.02f, 0f, 1f, 1f,
                1f, 3f, 1f, 1f, -3f, 0f, 1f, 0f, -62f, 82f, -15f, -3f, 0.08f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("zip", false, 0f, StandClipDef.AnchorFront, true, true, new string[0], new float[]
            {
                0f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f,
                0.25f, 2f, 1f, 0f, -150f, -60f, 1f, 0f, -150f, -70f, 12f, -8f, -0.28f, -0.1f, 0f, 1f, 1f,
                0.5f, 1f, 1f, 1f, 0f, 0f, 1f, 1f, -6f, -4f, -28f, -10f, 0.95f, 0f, 0f, 1f, 0.85f,
                0.75f, 2f, 1f, 1f, -10f, -6f, 1f, 1f, -14f, -10f, -22f, -8f, 1.05f, 0f, 0f, 1f, 0.9f,
                1f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, -3f, 0f, 0f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("ride", true, 0.42f, StandClipDef.AnchorBelow, false, false, new string[0], new float[]
            {
                0f, 3f, 1f, 0f, 74f, 96f, 1f, 0f, 106f, 84f, -8f, -12f, 0f, 0f, 0f, 1f, 1f,
                0.5f, 3f, 1f, 0f, 77f, 99f, 1f, 0f, 103f, 81f, -10f, -12f, 0f, -0.06f, 0f, 1f, 1f,
                1f, 3f, 1f, 0f, 74f, 96f, 1f, 0f, 106f, 84f, -8f, -12f, 0f, 0f, 0f, 1f, 1f
            }),
            new StandClipDef("wallride", true, 0.5f, StandClipDef.AnchorWall, false, false, new string[0], new float[]
            {
                0f, 3f, 1f, 0f, -38f, 22f, 1f, 0f, -142f, -62f, -22f, 8f, 0f, 0f, 0f, 1f, 1f,
                0.5f, 3f, 1f, 0f, -142f, -62f, 1f, 0f, -38f, 22f, -19f, 8f, 0f, 0.05f, 0f, 1f, 1f,
                1f, 3f, 1f, 0f, -38f, 22f, 1f, 0f, -142f, -62f, -22f, 8f, 0f, 0f, 0f, 1f, 1f
            })
        };
    }
}
