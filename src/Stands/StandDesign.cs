/*
 * Describes a stand's body as data and turns it into lookup tables used at play time. A concrete
 * design fills Parts, Idle, Style and Clips, and can set strike-back and chamber angles through
 * the protected helpers. Prepare then runs once, lazily, to derive per-part bone angles and
 * lengths, spring and hidden flags from motion entries, the two arm chains, a depth order, ghost
 * part lists and a resolved clip list. ClipIndex and TryGetSprites call Prepare themselves.
 * TryGetSprites builds part and glow sprites per atlas and caches the result, failed loads
 * included.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace StandverseCards.Stands
{
    // What makes one stand's body different from the next: parts cut from an atlas, an
    // idle pose, a style, and clips. Prepare derives the rig (bone angles, arms, depth
    // order, ghost parts) and resolves clips to indices once, so per frame work is
    // straight iteration.
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class StandDesignAttribute : Attribute
    {
    }

    /// <summary>
    /// One part's geometry, depth, sprite cut and motion entries, as built by StandDesign.Part.
    /// </summary>
    internal sealed class StandPartDef
    {
        internal string Name;
        /// <summary>
        /// Index of the parent part in the design's Parts array; ghost list building compares it
        /// against part indices.
        /// </summary>
        internal int Parent;
        internal float PivotX, PivotY, TipX, TipY;
        /// <summary>
        /// Only parts with HasTip get a bone angle and length in Prepare; the rest keep 0.
        /// </summary>
        internal bool HasTip;
        /// <summary>
        /// Sort key for drawing order; Prepare orders parts by ascending Z.
        /// </summary>
        internal int Z;
        internal bool Ghost;
        /// <summary>
        /// Read in groups of five floats, a leading code and four values; Prepare reacts to codes 8
        /// and 9.
        /// </summary>
        internal float[] Motions;
        internal Rect SpriteRect;
        internal Vector2 SpritePivot;
        internal float Ppu;
        internal Rect GlowRect;
        internal Vector2 GlowPivot;
        /// <summary>
        /// Stays 0 when the part has no glow cut, which makes TryGetSprites skip its glow sprite.
        /// </summary>
        internal float GlowPpu;
    }

    internal sealed class StandPoseDef
    {
        internal StandArmPose Front, Back;
        internal float Torso, Head;
    }

    internal sealed class StandVariantDef
    {
        internal readonly string Atlas;
        internal readonly string[] Titles;

        internal StandVariantDef(string atlas, string[] titles)
        {
            Atlas = atlas;
            // A null titles array becomes empty.
            Titles = titles ?? new string[0];
        }
    }

    internal sealed class StandStyleDef
    {
        internal float ChestX;
        /// <summary>
        /// A positive value overrides the reach Prepare would otherwise compute from the front arm.
        /// </summary>
        internal float Reach;
        internal float SaddleX;
        internal float Size = 1f;
        internal float IdleOffsetX = -0.85f;
        internal float IdleOffsetY = 0.7f;
        internal float Bob = 0.08f;
        internal float BobHz = 0.382f;
        internal float Drift = 0.05f;
        internal float DriftHz = 0.207f;
        internal float Breathe = 0.015f;
        internal float Follow = 10f;
        internal float FollowPose = 22f;
        internal float ChestY = 0.5f;
        internal float Alpha = 0.9f;
        internal float AlphaPose = 0.97f;
        internal float Glow = 0.38f;
        internal float GlowPose = 0.5f;
        internal float HeadLook = 0.3f;
        internal float HeadMax = 18f;
        internal float LeanStrike = 14f;
        internal float LeanRush = 10f;
        internal float RushOffsetX = 1.15f;
        internal float RushOffsetY = 0.3f;
        internal float RushRate = 8f;
        internal float RushSpread = 0.32f;
        internal float RushReach = 1f;
        internal float GhostLife = 0.24f;
        internal float GhostAlpha = 0.55f;
        internal float GestureTime = 0.6f;
        /// <summary>
        /// Prepare clamps this to 0..6 ghost slots, and uses 0 when the design has no complete arm.
        /// </summary>
        internal int Ghosts = 4;
        internal float Windup = 0.14f;
        internal float WindupPull = 0.16f;
        internal float WindupLean = 8f;
        internal float RushTwist = 3f;
        internal float Blend = 0.14f;
        internal float SaddleY = 1.55f;
        internal float Foot = 0.92f;
    }

    internal abstract class StandDesign
    {
        internal string Key = "";
        internal string JojoPart = "";
        internal string Atlas = "";
        internal string[] Titles = new string[0];
        internal StandVariantDef[] Variants = new StandVariantDef[0];
        internal StandPartDef[] Parts = new StandPartDef[0];
        internal StandPoseDef Idle = new StandPoseDef();
        internal StandStyleDef Style = new StandStyleDef();
        internal StandClipDef[] Clips = new StandClipDef[0];
        /// <summary>
        /// Shared empty motion array given to parts created with null motions.
        /// </summary>
        internal static readonly float[] NoMotion = new float[0];

        internal bool HasStrikeBack;
        internal float StrikeBackUpper, StrikeBackLower;

        internal bool Mount;
        /// <summary>
        /// Count through Reach are filled by Prepare; before it runs they hold defaults or null.
        /// </summary>
        internal int Count;
        internal float[] Bone, Length;
        /// <summary>
        /// Per part: 0 or 1 for the front or back upper arm, 2 or 3 for the front or back lower
        /// arm, -1 otherwise, fists included.
        /// </summary>
        internal int[] ArmRole;
        internal int[] Order;
        /// <summary>
        /// For each arm, the lower arm's index followed by the indices of ghost parts chained to
        /// it.
        /// </summary>
        internal int[][] GhostParts;
        internal int GhostSlots;
        internal float Reach;

        /// <summary>
        /// Hook for a subclass to change a pose; the base does nothing.
        /// </summary>
        internal virtual void Adjust(StandPoser pose)
        {
        }

        internal StandPoseDef Gesture;

        internal float[][] Springs;
        internal bool[] Hidden;
        internal StandClipDef[] ClipList;
        internal int[][] ClipParts;
        /// <summary>
        /// Set at the start of Prepare so later calls return at once.
        /// </summary>
        bool prepared;

        /// <summary>
        /// Builds a part from flat arguments. The glow rect is always built, but GlowPpu stays 0
        /// when the glow width is not positive, which marks the part as having no glow.
        /// </summary>
        protected static StandPartDef Part(string name, int parent, float px, float py, float tx, float ty,
                                         bool hasTip, int z, bool ghost, float[] motions,
                                         int rx, int ry, int rw, int rh, float spx, float spy, float ppu,
                                         int gx, int gy, int gw, int gh, float gpx, float gpy, float gppu)
        {
            return new StandPartDef
            {
                Name = name, Parent = parent, PivotX = px, PivotY = py, TipX = tx, TipY = ty,
                HasTip = hasTip, Z = z, Ghost = ghost, Motions = motions ?? NoMotion,
                SpriteRect = new Rect(rx, ry, rw, rh), SpritePivot = new Vector2(spx, spy), Ppu = ppu,
                GlowRect = new Rect(gx, gy, gw, gh), GlowPivot = new Vector2(gpx, gpy),
                GlowPpu = gw > 0 ? gppu : 0
            };
        }

        /// <summary>
        /// f and b say whether the front and back arm angles are set.
        /// </summary>
        protected static StandPoseDef MakePose(bool f, float fu, float fl, bool b, float bu, float bl,
                                             float torso, float head)
        {
            return new StandPoseDef
            {
                Front = new StandArmPose { Set = f, Upper = fu, Lower = fl },
                Back = new StandArmPose { Set = b, Upper = bu, Lower = bl },
                Torso = torso, Head = head
            };
        }

        /// <summary>
        /// Records strike-back arm angles and turns HasStrikeBack on; designs that never call it
        /// keep HasStrikeBack false.
        /// </summary>
        protected void SetStrikeBack(float upper, float lower)
        {
            HasStrikeBack = true;
            StrikeBackUpper = upper;
            StrikeBackLower = lower;
        }
        /// <summary>
        /// Chamber angles default to -125 and 70 unless a design calls SetChamber.
        /// </summary>
        internal float ChamberUpper = -125, ChamberLower = 70;
        protected void SetChamber(float upper, float lower)
        {
            ChamberUpper = upper;
            ChamberLower = lower;
        }

        /// <summary>
        /// Returns a clip's position in the resolved list, comparing names ordinally. Null, empty
        /// or unknown names give -1, and with duplicate names the first match wins. Prepare runs
        /// first so ClipList exists.
        /// </summary>
        internal int ClipIndex(string name)
        {
            Prepare();
            if (string.IsNullOrEmpty(name)) return -1;
            for (int c = 0; c < ClipList.Length; c++)
                if (string.Equals(ClipList[c].Name, name, StringComparison.Ordinal)) return c;
            return -1;
        }
        internal int TorsoIndex = -1, HeadIndex = -1;
        /// <summary>
        /// Per arm, slot 0 is front and slot 1 is back; each stays -1 until Prepare finds the part.
        /// </summary>
        internal readonly int[] Upper = { -1, -1 }, Lower = { -1, -1 }, Fist = { -1, -1 };
        internal readonly bool[] HasArm = new bool[2];

        /// <summary>
        /// Linear scan with exact, case-sensitive match; the first part of a name wins, and -1
        /// means none.
        /// </summary>
        internal int IndexOf(string name)
        {
            for (int i = 0; i < Parts.Length; i++) if (Parts[i].Name == name) return i;
            return -1;
        }

        // One-time wiring: read springs, bone angles, find arms, order by depth,
        // pair ghosts, resolve clips. Never per frame.
        internal void Prepare()
        {
            if (prepared) return;
            // The flag is raised before any work, so a repeat call returns immediately even while
            // this one is still running.
            prepared = true;

            Count = Parts.Length;
            Bone = new float[Count];
            Length = new float[Count];
            ArmRole = new int[Count];
            Springs = new float[Count][];
            Hidden = new bool[Count];
            for (int i = 0; i < Count; i++)
            {
                float[] m = Parts[i].Motions;
                // Entries are five floats each; a tail shorter than five is ignored.
                for (int j = 0; j + 5 <= m.Length; j += 5)
                {
                    // Only the first code 8 entry per part supplies the four spring values; later
                    // ones are skipped.
                    if ((int)m[j] == 8 && Springs[i] == null)
                        Springs[i] = new[] { m[j + 1], m[j + 2], m[j + 3], m[j + 4] };
                    // Any code 9 entry hides the part, which also keeps it out of the ghost lists.
                    if ((int)m[j] == 9)
                        Hidden[i] = true;
                }
            }

            for (int i = 0; i < Count; i++)
            {
                StandPartDef part = Parts[i];
                ArmRole[i] = -1;
                // Parts without a tip keep bone angle and length 0.
                if (!part.HasTip) continue;
                float dx = part.TipX - part.PivotX, dy = part.TipY - part.PivotY;
                // Angle in degrees from pivot to tip; for example, pivot (0,0) and tip (0,-1) give
                // -90 and a length of 1.
                Bone[i] = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                Length[i] = Mathf.Sqrt(dx * dx + dy * dy);
            }

            TorsoIndex = IndexOf("torso");
            HeadIndex = IndexOf("head");

            string[,] names = { { "arm_f_upper", "arm_f_lower", "fist_f" }, { "arm_b_upper", "arm_b_lower", "fist_b" } };
            for (int a = 0; a < 2; a++)
            {
                Upper[a] = IndexOf(names[a, 0]);
                Lower[a] = IndexOf(names[a, 1]);
                Fist[a] = IndexOf(names[a, 2]);
                // An arm counts only when all three of its parts exist; fists get no ArmRole.
                HasArm[a] = Upper[a] >= 0 && Lower[a] >= 0 && Fist[a] >= 0;
                if (HasArm[a])
                {
                    ArmRole[Upper[a]] = a;
                    ArmRole[Lower[a]] = 2 + a;
                }
            }

            // Otherwise reach comes from the front arm: the distance of its upper pivot from the
            // origin, plus 0.92 of the three segment lengths. Pivot (0.3,0.4) with lengths 0.5,
            // 0.5 and 0.2 gives 0.5 + 0.92 × 1.2 = 1.604. Without a front arm, reach is 0.6.
            if (Style.Reach > 0) Reach = Style.Reach;
            else if (HasArm[0])
            {
                StandPartDef up = Parts[Upper[0]];
                float toward = Mathf.Sqrt(up.PivotX * up.PivotX + up.PivotY * up.PivotY);
                Reach = toward + 0.92f * (Length[Upper[0]] + Length[Lower[0]] + Length[Fist[0]]);
            }
            else Reach = 0.6f;

            Order = new int[Count];
            for (int i = 0; i < Count; i++) Order[i] = i;
            // Insertion sort by Z. The strict > keeps parts with equal Z in index order, so Z
            // values 2, 0, 2 give the order 1, 0, 2.
            for (int i = 1; i < Count; i++)
            {
                int held = Order[i];
                int j = i - 1;
                while (j >= 0 && Parts[Order[j]].Z > Parts[held].Z)
                {
                    Order[j + 1] = Order[j];
                    j--;
                }
                Order[j + 1] = held;
            }

            // per arm: the lower arm, then each visible ghost part whose parent is already listed
            GhostParts = new int[2][];
            for (int a = 0; a < 2; a++)
            {
                List<int> list = new List<int>();
                // Parts are visited in index order, so a ghost part joins only if its parent was
                // added earlier in this pass; the lower arm itself is added whether or not it is
                // marked Ghost.
                if (HasArm[a])
                    for (int i = 0; i < Count; i++)
                        if (i == Lower[a] || (Parts[i].Ghost && !Hidden[i] && list.Contains(Parts[i].Parent)))
                            list.Add(i);
                GhostParts[a] = list.ToArray();
            }
            GhostSlots = HasArm[0] || HasArm[1] ? Mathf.Clamp(Style.Ghosts, 0, 6) : 0;

            // Defaults come first in their own order, each replaced by the first non-null design
            // clip of the same name; the design's other clips follow in their own order. Further
            // design clips sharing a default's name are dropped, while duplicates of a new name
            // are all kept and ClipIndex finds the first.
            List<StandClipDef> clips = new List<StandClipDef>();
            foreach (StandClipDef def in StandClips.Defaults)
            {
                StandClipDef use = def;
                foreach (StandClipDef own in Clips)
                    if (own != null && own.Name == def.Name) { use = own; break; }
                clips.Add(use);
            }
            foreach (StandClipDef own in Clips)
                if (own != null)
                {
                    bool builtIn = false;
                    foreach (StandClipDef def in StandClips.Defaults)
                        if (def.Name == own.Name) builtIn = true;
                    if (!builtIn) clips.Add(own);
                }
            ClipList = clips.ToArray();
            ClipParts = new int[ClipList.Length][];
            for (int c = 0; c < ClipList.Length; c++)
            {
                // Part names resolve to indices, with -1 for a name the design lacks.
                string[] want = ClipList[c].PartNames;
                ClipParts[c] = new int[want.Length];
                for (int k = 0; k < want.Length; k++) ClipParts[c][k] = IndexOf(want[k]);
            }
        }

        /// <summary>
        /// Keyed by atlas name: the built sprites, or null after a failed load so that atlas is not
        /// loaded again.
        /// </summary>
        Dictionary<string, SpriteSet> sprites = new Dictionary<string, SpriteSet>();
        sealed class SpriteSet
        {
            internal Sprite[] Parts, Glows;
        }

        internal bool TryGetSprites(string atlas, out Sprite[] parts, out Sprite[] glows)
        {
            parts = glows = null;
            SpriteSet cached;
            if (sprites.TryGetValue(atlas, out cached))
            {
                if (cached == null) return false;
                parts = cached.Parts;
                glows = cached.Glows;
                return true;
            }
            // A design with no parts never loads an atlas and is cached as a failure.
            Texture2D texture = Parts.Length > 0 ? StandDesigns.LoadAtlas(atlas) : null;
            if (texture == null)
            {
                sprites[atlas] = null;
                return false;
            }
            // Prepare runs here so Count is set before the arrays are sized.
            Prepare();
            cached = new SpriteSet { Parts = new Sprite[Count], Glows = new Sprite[Count] };
            for (int i = 0; i < Count; i++)
            {
                StandPartDef d = Parts[i];
                cached.Parts[i] = Sprite.Create(texture, d.SpriteRect, d.SpritePivot, d.Ppu, 0, SpriteMeshType.FullRect);
                // Sprite names combine Key and the part name, with a _glow suffix for glows.
                cached.Parts[i].name = "SV_" + Key + "_" + d.Name;
                // Glows holds null for parts without a glow cut.
                if (d.GlowPpu > 0)
                {
                    cached.Glows[i] = Sprite.Create(texture, d.GlowRect, d.GlowPivot, d.GlowPpu, 0, SpriteMeshType.FullRect);
                    cached.Glows[i].name = "SV_" + Key + "_" + d.Name + "_glow";
                }
            }
            sprites[atlas] = cached;
            parts = cached.Parts;
            glows = cached.Glows;
            return true;
        }
    }
}
