/*
 * Reads and evaluates the per-item pieces of a cinematic description parsed into CineJson.
 * CineFilter decides whether an item applies to a given variant and outcome. CineChan turns one
 * JSON value into an animatable channel that is constant, keyframed or bound to a named input
 * signal. CineK holds closed name catalogs whose array positions are the integer constants, with
 * Index mapping a name to its position and ModeOk gating tiers against the playback mode. Outcome
 * and input names are resolved to indices once at read time, so the name arrays given to Read
 * define the integers later compared.
 */
using System;
using TMPro;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    internal sealed class CineFilter
    {
        internal int[] Variants; // null = all
        internal bool HasIf;
        internal bool IfNot;
        internal int[] IfAny; // outcome indices

        /// <summary>
        /// The variant list is checked first. An outcome gate then needs a known outcome, so
        /// outcome -1 fails even when the gate is negated. For example, IfAny [1,0] with IfNot set
        /// passes outcome 2 and fails outcome 0.
        /// </summary>
        internal bool Passes(int variant, int outcome)
        {
            if (Variants != null && Array.IndexOf(Variants, variant) < 0) return false;
            if (!HasIf) return true;
            if (outcome < 0) return false; // no outcome known: an outcome gate fails
            bool any = IfAny != null && Array.IndexOf(IfAny, outcome) >= 0;
            return IfNot ? !any : any;
        }

        internal static CineFilter Read(CineJson item, string[] outcomes)
        {
            CineFilter f = new CineFilter();
            CineJson v = item["variants"];
            if (v != null && v.Kind == CineJson.JArr)
            {
                f.Variants = new int[v.Count];
                // Non-numeric entries become -1.
                for (int i = 0; i < v.Count; i++) f.Variants[i] = (int)CineJson.NumOf(v.At(i), -1);
            }
            CineJson iff = item["if"];
            if (iff != null && iff.Kind == CineJson.JObj)
            {
                f.HasIf = true;
                f.IfNot = CineJson.BoolOf(iff["not"], false);
                CineJson any = iff["any"];
                // A missing "any" gives an empty list, so a plain gate never passes and a negated
                // gate passes every known outcome.
                f.IfAny = new int[any != null ? any.Count : 0];
                for (int i = 0; i < f.IfAny.Length; i++)
                    f.IfAny[i] = Array.IndexOf(outcomes, CineJson.StrOf(any.At(i), ""));
            }
            return f;
        }
    }

    internal sealed class CineChan
    {
        /// <summary>
        /// Read picks one of these from the JSON value's shape.
        /// </summary>
        internal const int ConstNum = 0, ConstColor = 1, KeysNum = 2, KeysColor = 3, Bind = 4;
        internal int Kind;
        internal double V;                 // const
        internal double[] KT;              // keys
        internal double[] KV;              // flattened values (stride 4 for color)
        internal int[] KE;                 // easing per key
        internal string BindName;          // bind
        internal double Add = 0.0;         // bind: value = signal * mul + add

        internal static CineChan Read(CineJson j, string[] inputs)
        {
            CineChan c = new CineChan();
            // A missing or null channel is constant 0.
            if (j == null || j.Kind == CineJson.JNull) { c.Kind = ConstNum; return c; }
            if (j.Kind == CineJson.JNum) { c.Kind = ConstNum; c.V = j.N; return c; }
            if (j.Kind == CineJson.JObj)
            {
                // An object is a binding: mul defaults to 1, add to 0, and BindIndex stays -1 when
                // the name is not among inputs.
                c.Kind = Bind;
                c.BindName = CineJson.StrOf(j["bind"], "");
                c.BindIndex = Array.IndexOf(inputs, c.BindName);
                c.Mul = CineJson.NumOf(j["mul"], 1);
                c.Add = CineJson.NumOf(j["add"], 0);
                return c;
            }
            // An empty array or any other kind also falls back to constant 0.
            if (j.Kind != CineJson.JArr || j.Count == 0) { c.Kind = ConstNum; return c; }
            CineJson k0 = j.At(0);
            // An array of arrays is a key list of [time, value, ease]. The first key alone decides
            // whether values are colours, and every key is then read with that stride of 4 or 1.
            if (k0.Kind == CineJson.JArr)
            {
                int n = j.Count;
                bool col = k0.At(1) != null && k0.At(1).Kind == CineJson.JArr;
                c.Kind = col ? KeysColor : KeysNum;
                int stride = col ? 4 : 1;
                c.KT = new double[n]; c.KV = new double[n * stride]; c.KE = new int[n];
                for (int i = 0; i < n; i++)
                {
                    CineJson key = j.At(i);
                    c.KT[i] = CineJson.NumOf(key.At(0), 0);
                    if (col)
                        for (int s = 0; s < 4; s++) c.KV[i * 4 + s] = CineJson.NumOf(key.At(1).At(s), 0);
                    else c.KV[i] = CineJson.NumOf(key.At(1), 0);
                    // A missing or unknown ease name falls back to index 0, linear.
                    c.KE[i] = CineK.Index(CineK.EaseNames, CineJson.StrOf(key.At(2), "linear"), 0);
                }
                return c;
            }
            // A flat array is a constant colour of up to four channels; missing ones stay 0, so a
            // three-value colour has alpha 0.
            c.Kind = ConstColor;
            for (int i = 0; i < 4 && i < j.Count; i++) c.C[i] = CineJson.NumOf(j.At(i), 0);
            return c;
        }

        internal bool IsColor { get { return Kind == ConstColor || Kind == KeysColor; } }
        internal readonly double[] C = new double[4];
        /// <summary>
        /// -1 means the bound name was not found among the inputs.
        /// </summary>
        internal int BindIndex = -1;
        internal double Mul = 1.0;
    }

    /// <summary>Closed catalogs and their stable indices.</summary>
    internal static class CineK
    {
        /// <summary>
        /// Exact, case-sensitive match; a null or unlisted name returns def, so each caller chooses
        /// its own fallback.
        /// </summary>
        internal static int Index(string[] names, string s, int def)
        {
            if (s == null) return def;
            for (int i = 0; i < names.Length; i++) if (names[i] == s) return i;
            return def;
        }

        /// <summary>
        /// Each constant equals its name's position in the array below, so Index over these arrays
        /// returns them directly. The same pairing holds for anchors, tiers, shapes and eases.
        /// </summary>
        internal const int Sprite = 0, Shape = 1, Text = 2, Burst = 3, Wave = 4, Speedlines = 5, Shatter = 6, Puppet = 7, Camera = 8, Post = 9, Signal = 10;
        internal static readonly string[] TypeNames = { "sprite", "shape", "text", "burst", "wave", "speedlines", "shatter", "puppet", "camera", "post", "signal" };
        internal const int ACaster = 0, ATarget = 1, AMid = 2, AA = 3, AB = 4, ACam = 5, AScreen = 6;
        internal static readonly string[] AnchorNames = { "caster", "target", "mid", "a", "b", "cam", "screen" };
        internal const int CutBoth = 0, CutFull = 1, CutQuick = 2;
        internal static readonly string[] TierNames = { "essential", "main", "full", "short" };
        internal const int Full = 0, Quick = 1;
        internal const int TEssential = 0, TMain = 1, TFull = 2, TShort = 3;
        internal const int ModeFull = 0, ModeShort = 1, ModeOff = 2;
        internal const int ShowAll = 0, ShowParticipants = 1, ShowCaster = 2, ShowTarget = 3;
        internal const int World = 0, Screen = 1;
        internal const int SRect = 0, SBand = 1, SDisc = 2, SRing = 3, SLine = 4, SGlow = 5, SStar = 6, STicks = 7, SPoly = 8;
        internal static readonly string[] ShapeNames = { "rect", "band", "disc", "ring", "line", "glow", "star", "ticks", "poly" };
        internal const int Dot = 0, Spark = 1, Square = 2;
        internal const int Radial = 0, Dir = 1;
        internal const int CFlash = 0, CImpact = 1, CShake = 2, CSfx = 3;
        /// <summary>
        /// Linear has no named constant; it is index 0.
        /// </summary>
        internal static readonly string[] EaseNames = { "linear", "step", "in", "out", "inout", "in3", "out3", "inout3", "smooth", "back" };
        internal const int EStep = 1, EIn = 2, EOut = 3, EInOut = 4, EIn3 = 5, EOut3 = 6, EInOut3 = 7, ESmooth = 8, EBack = 9;
        internal static readonly string[] ChanNames = {
            "x","y","scale","sx","sy","rot","alpha","fade","pop","color","w","edge","edge_w","h","r","width","len","inner",
            "outline","outline_w","size","color2","size2","fill","len2","zoom","letterbox","dim","tint","desat","invert","vignette","v"};
        /// <summary>
        /// ChanCount is one past the last channel and equals the length of ChanNames.
        /// </summary>
        internal const int X = 0, Y = 1, Scale = 2, Sx = 3, Sy = 4, Rot = 5, Alpha = 6, Fade = 7, Pop = 8, Color = 9, W = 10,
            Edge = 11, EdgeW = 12, H = 13, R = 14, Width = 15, Len = 16, Inner = 17, Outline = 18, OutlineW = 19, Size = 20,
            Color2 = 21, Size2 = 22, Fill = 23, Len2 = 24, Zoom = 25, Letterbox = 26, Dim = 27, Tint = 28, Desat = 29,
            Invert = 30, Vignette = 31, V = 32, ChanCount = 33;

        internal static bool ModeOk(int mode, int tier)
        {
            // Essential runs in every mode, including ModeOff; main runs in full and short; full
            // runs only in full. Short and any unlisted tier run only in short, so ModeOff with
            // TMain gives false.
            switch (tier)
            {
                case TEssential: return true;
                case TMain: return mode == ModeFull || mode == ModeShort;
                case TFull: return mode == ModeFull;
                default: return mode == ModeShort;
            }
        }
    }
}
