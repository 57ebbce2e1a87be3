/*
 * Turns a parsed JSON cutscene document into plain data objects and evaluates that data over time
 * without any engine calls. CineDoc.Load reads the document in a fixed order: variants, outcomes
 * and inputs, then two cuts ("full" at index 0, "quick" at index 1), then layers, then per-cut
 * cues, events, waits and paths, because later readers take earlier results as arguments. Missing
 * keys fall back to defaults, mostly through CineJson.NumOf/StrOf/BoolOf. CineMath then maps a
 * time to output values: eased keyframe channels, a piecewise-linear retime map and its inverse,
 * and seeded generators for bursts, speed lines and shatter shards that write into caller-owned
 * buffers.
 */
using System;

namespace StandverseCards.Cutscene;

/// <summary>
/// One layer's settings. The field initializers are the defaults, because ReadProps passes each
/// current value back in as the fallback for a missing key.
/// </summary>
internal sealed class CineLayer
{
    /// <summary>
    /// Type, Space, Anchor, Cut, Tier and Show hold CineK codes picked from strings in ReadLayers;
    /// Rank orders stacking through CineDoc.Order.
    /// </summary>
    internal int Index, Type, Space, Anchor, Cut, Tier, Show, Rank;
    internal string Id;
    internal int Parent = -1;
    internal double AtX = 0.5, AtY = 0.5, T0, T1 = 1e6;
    internal bool Follow, Mirror = true, Clip, Sil;
    /// <summary>
    /// Indexed by a CineK.ChanNames position; a null slot means the channel was not authored, which
    /// Has tests.
    /// </summary>
    internal readonly CineChan[] Ch = new CineChan[CineK.ChanCount];

    internal string Font = "bold", Align = "center", Src, Text, SignalName, Preview;
    internal bool HasJitter; internal double JitAmp, JitHz; internal uint Seed; internal CineFilter Filter;
    internal int ShapeKind, BurstShape, LineMode, Region;
    internal int N = 5; internal double PivotX=0.5, PivotY=0.5;
    internal double Emit, Life=0.6, Speed=6, Speed2=12, Angle=90, Spread=360, Gravity, Drag, SpawnR;
    internal double RIn=8, ROut=44, Band=30, R=4, TBreak=double.NaN, Spin=240;
    /// <summary>
    /// RGBA values in place; ReadColor overwrites these arrays' entries rather than replacing the
    /// arrays.
    /// </summary>
    internal readonly double[] InvertColor = { 0.1804, 0.3529, 0.3882, 1 }, DesatColor = { 0.2196, 0.2196, 0.2196, 1 };
    internal double[] Points;

    internal bool Has(int ch) { return Ch[ch] != null; }

    /// <summary>
    /// Type must already be set, because the defaults for N, Speed, Angle, Gravity and the shape
    /// field depend on it; a null p leaves every default untouched.
    /// </summary>
    internal void ReadProps(CineJson p)
    {
        if (p == null) return;
        Src = CineJson.StrOf(p["src"], Src); Text = CineJson.StrOf(p["text"], Text);
        Font = CineJson.StrOf(p["font"], Font); Align = CineJson.StrOf(p["align"], Align);
        SignalName = CineJson.StrOf(p["name"], SignalName); Preview = CineJson.StrOf(p["preview"], Preview);
        CineJson a = p["pivot"]; if (a!=null && a.Count==2){PivotX=CineJson.NumOf(a.At(0),0.5);PivotY=CineJson.NumOf(a.At(1),0.5);}
        string sh = CineJson.StrOf(p["shape"],null);
        // "spark" and "square" are matched; any other value or a missing shape gives Dot.
        if (Type==CineK.Burst) BurstShape = sh=="spark"?CineK.Spark:(sh=="square"?CineK.Square:CineK.Dot);
        else ShapeKind = CineK.Index(CineK.ShapeNames, sh, CineK.SRect);
        // Default count when "n" is missing: 24 for Burst, 32 for Speedlines, 16 for Shatter,
        // otherwise 5; the current N is not used as the fallback.
        N=(int)CineJson.NumOf(p["n"],Type==CineK.Burst?24:(Type==CineK.Speedlines?32:(Type==CineK.Shatter?16:5)));
        // Only "dir" selects directional lines; anything else is radial.
        LineMode = CineJson.StrOf(p["mode"],"radial")=="dir"?CineK.Dir:CineK.Radial;
        Region = CineJson.StrOf(p["region"],"screen")=="disc"?1:0;
        Emit=CineJson.NumOf(p["emit"],Emit); Life=CineJson.NumOf(p["life"],Life);
        // A missing speed defaults to 40 for Speedlines and 8 for Shatter; other types keep the
        // current value of 6.
        Speed=CineJson.NumOf(p["speed"],Type==CineK.Speedlines?40:(Type==CineK.Shatter?8:Speed));
        Speed2=CineJson.NumOf(p["speed2"],Speed2);
        Angle=CineJson.NumOf(p["angle"],Type==CineK.Speedlines?0:Angle); Spread=CineJson.NumOf(p["spread"],Spread);
        Gravity=CineJson.NumOf(p["gravity"],Type==CineK.Shatter?14:Gravity);
        Drag=CineJson.NumOf(p["drag"],Drag); SpawnR=CineJson.NumOf(p["spawn_r"],SpawnR);
        RIn=CineJson.NumOf(p["r_in"],RIn); ROut=CineJson.NumOf(p["r_out"],ROut);
        Band=CineJson.NumOf(p["band"],Band); R=CineJson.NumOf(p["r"],R);
        Spin=CineJson.NumOf(p["spin"],Spin);
        // Only a numeric t_break counts; otherwise NaN, which Shards reads as breaking at the
        // layer's own start.
        CineJson tb=p["t_break"]; TBreak = (tb!=null && tb.Kind==CineJson.JNum) ? tb.N : double.NaN;
        CineJson pts=p["points"];
        // Each point is a two-entry array, flattened as x0,y0,x1,y1,...; a missing coordinate
        // becomes 0.
        if (pts!=null && pts.Kind==CineJson.JArr)
        { Points=new double[pts.Count*2]; for (int i=0;i<pts.Count;i++){Points[2*i]=CineJson.NumOf(pts.At(i).At(0),0);Points[2*i+1]=CineJson.NumOf(pts.At(i).At(1),0);} }
        ReadColor(p["invert_color"],InvertColor); ReadColor(p["desat_color"],DesatColor);
    }
    /// <summary>
    /// An array shorter than four entries is ignored entirely, and a non-numeric entry keeps the
    /// previous value in that slot.
    /// </summary>
    private static void ReadColor(CineJson j,double[] dst)
    { if (j==null||j.Kind!=CineJson.JArr||j.Count<4)return; for(int i=0;i<4;i++)dst[i]=CineJson.NumOf(j.At(i),dst[i]); }
}

/// <summary>
/// A timed one-shot of type flash, impact, shake or sfx for one cut; R stays NaN unless a numeric
/// radius was given.
/// </summary>
internal sealed class CineCue
{
    internal double T, X, Y, Alpha = 0.35, Dur = 0.12, R = double.NaN, Amp = 1.0, Vol = 1.0, Pitch = 1.0;
    internal int Type, Tier, Anchor;
    internal bool Big, WhoCaster, WhoTarget;
    internal string Name;
    internal CineFilter Filter;
    internal readonly double[] Color = new double[4], Field = new double[4], SilColor = new double[4];
}

/// <summary>
/// ArgNum is NaN unless the arg is a number, and ArgStr is null unless it is a string, so at most
/// one of them carries the argument.
/// </summary>
internal sealed class CineEvent {
    internal double T, ArgNum = double.NaN;
    internal string Name, ArgStr;
    internal CineFilter Filter;
}

internal sealed class CineWait {
    internal double T, Max;
    internal string Until;
    internal CineFilter Filter;
}

/// <summary>
/// On, Off, Nominal and Max are read only when HasHold is true; otherwise they stay 0.
/// </summary>
internal sealed class CinePath
{
    internal int Variant;
    internal double Dur, On, Off, Nominal, Max, WaitMax;
    internal bool HasHold;
}

/// <summary>
/// Each two-slot array is indexed by cut: 0 for "full", 1 for "quick".
/// </summary>
internal sealed class CineDoc
{
    internal string Id, Mod, Cls, Title;
    internal string[] Variants, Outcomes, InputNames, Sprites, Sfx;
    internal double[] InputDefault, InputMin, InputMax;
    internal bool HasQuick;                                      // does the document carry a quick cut?
    internal readonly double[][] Dur = new double[2][];          // per cut, per variant
    /// <summary>
    /// Flat (authored, delivered) time pairs per cut for CineMath.Retime and RetimeInv; null when
    /// the cut has no retime array.
    /// </summary>
    internal readonly double[][] Retime = new double[2][];
    internal CineLayer[] Layers;
    internal int[] Order;                                        // field stacking order (rank, then key index)
    internal readonly CineCue[][] Cues = new CineCue[2][];
    internal readonly CineEvent[][] Events = new CineEvent[2][];
    internal readonly CineWait[][] Waits = new CineWait[2][];
    internal readonly CinePath[][] Paths = new CinePath[2][];

    /// <summary>
    /// Returns -1 for an unknown name; after Load, Outcomes is at least an empty array.
    /// </summary>
    internal int OutcomeIndex(string name) { return Array.IndexOf(Outcomes, name); }

    /// <summary>
    /// Picks the path authored for this variant, falls back to the cut's first path, and returns
    /// null only when the cut has no paths.
    /// </summary>
    internal CinePath Path(int cut, int variant)
    {
        CinePath[] ps = Paths[cut];
        if (ps == null) return null;
        foreach (CinePath p in ps) if (p.Variant == variant) return p;
        return ps.Length > 0 ? ps[0] : null;
    }

    internal static CineDoc Load(string json) { return Load(CineJson.Parse(json)); }

    /// <summary>
    /// Outcomes and InputNames are read before layers and cues because CineFilter.Read and
    /// CineChan.Read take them to resolve names.
    /// </summary>
    internal static CineDoc Load(CineJson j)
    {
        var d = new CineDoc { Id = CineJson.StrOf(j["id"],"?"), Mod = CineJson.StrOf(j["mod"],"?"),
            Cls = CineJson.StrOf(j["class"],"ultimate"), Title = CineJson.StrOf(j["title"],"") };
        // A document without variants still gets one, so every Dur row has at least one entry.
        d.Variants = Strings(j["variants"]); if (d.Variants.Length == 0) d.Variants = new[] { "base" };
        d.Outcomes = Strings(j["outcomes"]);
        d.Sprites = Strings(j["sprites"]); d.Sfx = Strings(j["sfx"]);
        CineJson ins = j["inputs"];
        // Inputs are an object keyed by name; the key order becomes the input index that bound
        // channels use.
        int ni = ins != null && ins.Keys != null ? ins.Keys.Count : 0;
        d.InputNames = new string[ni]; d.InputDefault = new double[ni]; d.InputMin = new double[ni]; d.InputMax = new double[ni];
        for (int i = 0; i < ni; i++)
        {
            string k = ins.Keys[i]; d.InputNames[i] = k;
            d.InputDefault[i] = CineJson.NumOf(ins[k]["default"], 0);
            d.InputMin[i] = CineJson.NumOf(ins[k]["min"], double.NegativeInfinity);
            d.InputMax[i] = CineJson.NumOf(ins[k]["max"], double.PositiveInfinity);
        }

        CineJson cuts = j["cuts"];
        for (int c = 0; c < 2; c++)
        {
            CineJson cc = cuts != null ? cuts[c == 0 ? "full" : "quick"] : null;
            // A missing or null cut leaves Dur[c] and Retime[c] null and, for the quick cut,
            // clears HasQuick.
            if (cc == null || cc.IsNull) { if (c == 1) d.HasQuick = false; continue; }
            if (c == 1) d.HasQuick = true;
            CineJson du = cc["dur"];
            d.Dur[c] = new double[d.Variants.Length];
            for (int v = 0; v < d.Variants.Length; v++)
                d.Dur[c][v] = CineJson.NumOf(du != null ? du.At(Math.Min(v, du.Count - 1)) : null, 1);
            CineJson rt = cc["retime"];
            if (rt != null && rt.Kind == CineJson.JArr)
            {
                d.Retime[c] = new double[rt.Count * 2];
                for (int k = 0; k < rt.Count; k++)
                { d.Retime[c][2 * k] = CineJson.NumOf(rt.At(k).At(0), 0); d.Retime[c][2 * k + 1] = CineJson.NumOf(rt.At(k).At(1), 0); }
            }
        }

        // Layers are read after the inputs are known, so channel bindings can be resolved by name.
        ReadLayers(d, j["layers"]);

        // Cues, events, waits and paths are read for both cuts even without a quick cut; a missing
        // section becomes an empty array.
        for (int c = 0; c < 2; c++)
        {
            string cn = c == 0 ? "full" : "quick";
            d.Cues[c] = ReadCues(j["cues"] != null ? j["cues"][cn] : null, d.Outcomes);
            d.Events[c] = ReadEvents(j["events"] != null ? j["events"][cn] : null, d.Outcomes);
            d.Waits[c] = ReadWaits(j["waits"] != null ? j["waits"][cn] : null, d.Outcomes);
            d.Paths[c] = ReadPaths(j["paths"] != null ? j["paths"][cn] : null);
        }
        return d;
    }

    /// <summary>
    /// Anything other than an array yields an empty array, and non-string entries become empty
    /// strings.
    /// </summary>
    private static string[] Strings(CineJson a)
    {
        if (a == null || a.Kind != CineJson.JArr) return Array.Empty<string>();
        string[] r = new string[a.Count];
        for (int i = 0; i < r.Length; i++) r[i] = CineJson.StrOf(a.At(i), "");
        return r;
    }

    private static void ReadLayers(CineDoc d, CineJson a)
    {
        int n = a != null ? a.Count : 0;
        d.Layers = new CineLayer[n];
        for (int i = 0; i < n; i++)
        {
            CineJson e = a.At(i);
            var L = new CineLayer
            {
                Index = i, Id = CineJson.StrOf(e["id"], "l" + i),
                Type = CineK.Index(CineK.TypeNames, CineJson.StrOf(e["type"], "shape"), CineK.Shape),
                Space = CineJson.StrOf(e["space"], "world") == "screen" ? CineK.Screen : CineK.World,
                Anchor = CineK.Index(CineK.AnchorNames, CineJson.StrOf(e["anchor"], "caster"), CineK.ACaster),
                Follow = CineJson.BoolOf(e["follow"], false), Mirror = CineJson.BoolOf(e["mirror"], true),
                Parent = (int)CineJson.NumOf(e["parent"], -1),
                Clip = CineJson.BoolOf(e["clip"], false),
                T0 = CineJson.NumOf(e["t0"], 0), T1 = CineJson.NumOf(e["t1"], 1e6),
                Tier = CineK.Index(CineK.TierNames, CineJson.StrOf(e["tier"], "full"), CineK.TFull),
                Seed = (uint)(long)CineJson.NumOf(e["seed"], i + 1),
                Sil = CineJson.BoolOf(e["sil"], false),
                Rank = (int)CineJson.NumOf(e["rank"], i),
                Filter = CineFilter.Read(e, d.Outcomes)
            };
            // Any value other than "full" or "quick", including a missing one, shows the layer in
            // both cuts.
            string cut = CineJson.StrOf(e["cut"], "both");
            L.Cut = cut == "full" ? CineK.CutFull : (cut == "quick" ? CineK.CutQuick : CineK.CutBoth);
            string sh = CineJson.StrOf(e["show"], "all");
            L.Show = sh == "participants" ? CineK.ShowParticipants : (sh == "caster" ? CineK.ShowCaster : (sh == "target" ? CineK.ShowTarget : CineK.ShowAll));
            // The anchor point is taken only from an entry with exactly two values.
            CineJson at = e["at"]; if (at != null && at.Count == 2) { L.AtX = CineJson.NumOf(at.At(0), 0.5); L.AtY = CineJson.NumOf(at.At(1), 0.5); }
            // Jitter is an [amplitude, frequency] pair; any other shape leaves HasJitter false.
            CineJson j2 = e["jitter"]; if (j2 != null && j2.Kind == CineJson.JArr && j2.Count == 2) { L.HasJitter = true; L.JitAmp = CineJson.NumOf(j2.At(0), 0); L.JitHz = CineJson.NumOf(j2.At(1), 0); }
            // ReadProps runs after the initializer has set Type, which its defaults depend on.
            L.ReadProps(e["p"]);
            CineJson ch = e["ch"];
            if (ch != null && ch.Keys != null)
                foreach (string k in ch.Keys)
                {
                    // Unknown channel names are skipped, so extra keys in "ch" are ignored.
                    int ki = CineK.Index(CineK.ChanNames, k, -1);
                    if (ki >= 0) L.Ch[ki] = CineChan.Read(ch[k], d.InputNames);
                }
            d.Layers[i] = L;
        }
        // Array.Sort is not stable, so equal ranks are broken by layer index to keep authoring
        // order: ranks [2, 0, 2] give Order [1, 0, 2].
        d.Order = new int[n];
        for (int i = 0; i < n; i++) d.Order[i] = i;
        Array.Sort(d.Order, (x, y) => { int rc = d.Layers[x].Rank.CompareTo(d.Layers[y].Rank); return rc != 0 ? rc : x.CompareTo(y); });
    }

    /// <summary>
    /// Unknown or missing types become sfx; impact defaults to alpha 0.92, dur 0.07 and big, shake
    /// to dur 0.15, and the rest to alpha 0.35 and dur 0.12.
    /// </summary>
    private static CineCue[] ReadCues(CineJson a, string[] outcomes)
    {
        int n = a != null ? a.Count : 0;
        var r = new CineCue[n];
        for (int i = 0; i < n; i++)
        {
            CineJson e = a.At(i);
            string ty = CineJson.StrOf(e["type"], "sfx");
            var c = new CineCue { T = CineJson.NumOf(e["t"], 0),
                Type = ty == "flash" ? CineK.CFlash : (ty == "impact" ? CineK.CImpact : (ty == "shake" ? CineK.CShake : CineK.CSfx)),
                Tier = CineK.Index(CineK.TierNames, CineJson.StrOf(e["tier"], "full"), CineK.TFull),
                Alpha = CineJson.NumOf(e["alpha"], ty == "impact" ? 0.92 : 0.35),
                Dur = CineJson.NumOf(e["dur"], ty == "impact" ? 0.07 : (ty == "shake" ? 0.15 : 0.12)),
                Big = CineJson.BoolOf(e["big"], ty == "impact"),
                X = CineJson.NumOf(e["x"], 0), Y = CineJson.NumOf(e["y"], 0),
                Anchor = CineK.Index(CineK.AnchorNames, CineJson.StrOf(e["anchor"], "caster"), CineK.ACaster),
                Amp = CineJson.NumOf(e["amp"], 1), Name = CineJson.StrOf(e["name"], null),
                Vol = CineJson.NumOf(e["vol"], 1), Pitch = CineJson.NumOf(e["pitch"], 1),
                Filter = CineFilter.Read(e, outcomes)
            };
            CineJson rj = e["r"]; c.R = rj != null && rj.Kind == CineJson.JNum ? rj.N : double.NaN;
            Copy(e["color"], c.Color, 0.847, 0.824, 0.769, 1.0);
            Copy(e["field"], c.Field, 0.165, 0.125, 0.149, 1.0);
            Copy(e["sil"], c.SilColor, 0.043, 0.043, 0.051, 1.0);
            // A missing "who" applies the cue to both caster and target, while a present but empty
            // list applies it to neither.
            CineJson w = e["who"];
            if (w == null) { c.WhoCaster = c.WhoTarget = true; }
            else for (int k = 0; k < w.Count; k++)
                { string ws = CineJson.StrOf(w.At(k), ""); if (ws == "caster") c.WhoCaster = true; if (ws == "target") c.WhoTarget = true; }
            r[i] = c;
        }
        return r;
    }
    /// <summary>
    /// Defaults are written first, so a short array keeps the remaining defaults: [1, 0] with the
    /// color defaults gives 1, 0, 0.769, 1.
    /// </summary>
    private static void Copy(CineJson j, double[] dst, double r, double g, double b, double a)
    {
        dst[0] = r; dst[1] = g; dst[2] = b; dst[3] = a;
        if (j == null || j.Kind != CineJson.JArr) return;
        for (int i = 0; i < 4 && i < j.Count; i++) dst[i] = CineJson.NumOf(j.At(i), dst[i]);
    }

    private static CineEvent[] ReadEvents(CineJson a, string[] outcomes)
    {
        int n = a != null ? a.Count : 0;
        var r = new CineEvent[n];
        for (int i = 0; i < n; i++)
        {
            CineJson e = a.At(i); CineJson arg = e["arg"];
            r[i] = new CineEvent { T = CineJson.NumOf(e["t"], 0), Name = CineJson.StrOf(e["name"], "?"),
                ArgNum = arg != null && arg.Kind == CineJson.JNum ? arg.N : double.NaN,
                ArgStr = arg != null && arg.Kind == CineJson.JStr ? arg.S : null,
                Filter = CineFilter.Read(e, outcomes) };
        }
        return r;
    }

    /// <summary>
    /// A missing "until" waits for "resolve", and a missing max is 0.
    /// </summary>
    private static CineWait[] ReadWaits(CineJson a, string[] outcomes)
    {
        int n = a != null ? a.Count : 0;
        var r = new CineWait[n];
        for (int i = 0; i < n; i++)
        { CineJson e = a.At(i); r[i] = new CineWait { T = CineJson.NumOf(e["t"], 0), Max = CineJson.NumOf(e["max"], 0),
            Until = CineJson.StrOf(e["until"], "resolve"), Filter = CineFilter.Read(e, outcomes) }; }
        return r;
    }

    private static CinePath[] ReadPaths(CineJson a)
    {
        int n = a != null ? a.Count : 0;
        var r = new CinePath[n];
        for (int i = 0; i < n; i++)
        {
            // A hold counts only when it is an object; Max falls back to Nominal when it is
            // absent.
            CineJson e = a.At(i); CineJson h = e["hold"];
            r[i] = new CinePath { Variant = (int)CineJson.NumOf(e["variant"], 0), Dur = CineJson.NumOf(e["dur"], 1),
                WaitMax = CineJson.NumOf(e["wait_max"], 0), HasHold = h != null && h.Kind == CineJson.JObj };
            if (r[i].HasHold)
            {
                r[i].On = CineJson.NumOf(h["on"], 0); r[i].Off = CineJson.NumOf(h["off"], 0);
                r[i].Nominal = CineJson.NumOf(h["nominal"], 0); r[i].Max = CineJson.NumOf(h["max"], r[i].Nominal);
            }
        }
        return r;
    }

}

// =======================================================================
// Pure evaluation.
//
// Everything here is deterministic and engine-free: time -> field values.
// =======================================================================
internal struct CineShard
{
    /// <summary>vertex count: 3 (corner triangle) or 4 (quad)</summary>
    internal int N;
    /// <summary>triangle 0..S-1 / quad S..2S-1</summary>
    internal int Index;
    /// <summary>
    /// Corners in drawing order; a triangle uses only the first three.
    /// </summary>
    internal double X0, Y0, X1, Y1, X2, Y2, X3, Y3;

    /// <summary>
    /// Index 3, or any index outside 0..2, reads the fourth corner.
    /// </summary>
    internal double Xi(int i) { return i==2?X2:(i==1?X1:(i==0?X0:X3)); }
    internal double Yi(int i) { return i==2?Y2:(i==1?Y1:(i==0?Y0:Y3)); }
}

internal static class CineMath
{
    internal const double Deg = Math.PI / 180.0;

    /// <summary>
    /// Maps progress u, expected in 0..1, to eased progress. EStep returns 0, so the previous key
    /// holds until the next key time, and EBack rises above 1 before settling at 1 when u reaches
    /// 1. For example ESmooth at u = 0.25 gives 0.0625 * 2.5 = 0.15625; unknown codes are linear.
    /// </summary>
    internal static double Ease(int e, double u)
    {
        switch (e)
        {
            case CineK.EStep: return 0;
            case CineK.EIn: return u * u;
            case CineK.EOut: return 1 - (1 - u) * (1 - u);
            case CineK.EInOut: return u < 0.5 ? 2 * u * u : 1 - 2 * (1 - u) * (1 - u);
            case CineK.EIn3: return u * u * u;
            case CineK.EOut3: { double a = 1 - u; return 1 - a * a * a; }
            case CineK.EInOut3: { if (u < 0.5) return 4 * u * u * u; double b = 1 - u; return 1 - 4 * b * b * b; }
            case CineK.ESmooth: return u * u * (3 - 2 * u);
            case CineK.EBack: { double b = 1.70158, t = u - 1; return 1 + (b + 1) * t * t * t + b * t * t; }
            default: return u;
        }
    }

    /// <summary>eased keyframe interpolation, held before the first and after the last key</summary>
    internal static void EvalKeys(CineChan c, double t, double[] o, int off)
    {
        // Color keys store four values per key in KV, other keys one, so key a starts at a * c4.
        int c4 = c.Kind == CineChan.KeysColor ? 4 : 1;
        double[] kt = c.KT; int n = kt.Length;
        // Needs at least one key; times before the first key hold the first value.
        if (t < kt[0]) { for (int i = 0; i < c4; i++) o[off + i] = c.KV[i]; return; }
        int a = 0;
        // Linear scan for the last key at or before t; with ascending key times, kt[a + 1] is then
        // greater than t, so the division below is by a positive span.
        for (int i = 0; i < n; i++) if (kt[i] <= t) a = i;
        if (a == n - 1) { for (int i = 0; i < c4; i++) o[off + i] = c.KV[a * c4 + i]; return; }
        double u = (t - kt[a]) / (kt[a + 1] - kt[a]);
        // The easing stored on the destination key shapes the segment: keys at 0 and 2 with t =
        // 0.5 give u = 0.25, and EIn turns that into 0.0625.
        double eu = Ease(c.KE[a + 1], u);
        for (int i = 0; i < c4; i++)
        {
            double v0 = c.KV[a * c4 + i], v1 = c.KV[(a + 1) * c4 + i];
            o[off + i] = v0 + (v1 - v0) * eu;
        }
    }

    internal static void EvalChan(CineChan c, double t, double[] inputs, double[] o, int off)
    {
        switch (c.Kind)
        {
            case CineChan.ConstNum: o[off] = c.V; return;
            case CineChan.ConstColor: o[off] = c.C[0]; o[off + 1] = c.C[1]; o[off + 2] = c.C[2]; o[off + 3] = c.C[3]; return;
            // A bind whose index is out of range, or that has no inputs array, reads 0, so the
            // result is just Add.
            case CineChan.Bind: o[off] = (c.BindIndex >= 0 && inputs != null && c.BindIndex < inputs.Length ? inputs[c.BindIndex] : 0) * c.Mul + c.Add; return;
            default: EvalKeys(c, t, o, off); return;
        }
    }

    /// <summary>Piecewise-linear time map P (authored timestamps ts -> delivered timestamps tf).</summary>
    internal static double Retime(double[] P, double ts)
    {
        // P holds flat (authored, delivered) pairs. Before the first point the first segment is
        // extended linearly, and from the last point on the last delivered time is held. With P =
        // [0,0, 1,1, 2,1, 3,2], ts 1.5 gives 1 inside the pause and ts 2.5 gives 1.5.
        int n = P.Length / 2;
        int a = 0;
        for (int i = 0; i < n; i++) if (P[2 * i] <= ts) a = i;
        if (a == n - 1) return P[2 * a + 1];
        return P[2 * a + 1] + (P[2 * a + 3] - P[2 * a + 1]) * (ts - P[2 * a]) / (P[2 * a + 2] - P[2 * a]);
    }

    /// <summary>
    /// Inverse of Retime: the authored timestamp whose delivered timestamp is EXACTLY
    /// tf, or NaN when no authored t in [0, dur] maps to tf (a pause maps an interval
    /// to one tf, so P is many-to-one there).
    /// </summary>
    internal static double RetimeInv(double[] P, double tf, double dur)
    {
        const double EPS = 1e-9;
        int n = P.Length / 2;
        // Any target at or below the first delivered time maps to authored 0, not to P[0].
        if (tf <= P[1] + EPS) return 0;
        for (int i = 0; i < n - 1; i++)
        {
            double a0 = P[2 * i], f0 = P[2 * i + 1], a1 = P[2 * i + 2], f1 = P[2 * i + 3];
            if (f1 < tf - EPS) continue;                     // keep to the first f1 >= tf
            // On the P above, tf 1 stops at the first segment and returns 1, the authored start of
            // the pause; tf 1.5 skips both segments ending at 1 and returns 2.5. A segment with no
            // authored span returns its start.
            double t = a1 == a0 ? a0 : (a0 + (tf - f0) * (a1 - a0) / (f1 - f0));
            return t <= dur + EPS ? t : double.NaN;
        }
        // A target past the last delivered time has no authored time.
        return double.NaN;
    }

    /// <summary>
    /// Unlike %, the result for positive m always lies in [0, m), even for negative a: Fmod(-1, 5)
    /// is 4.
    /// </summary>
    internal static double Fmod(double a, double m) { return a - m * Math.Floor(a / m); }

    /// <summary>deterministic per-index hash, so streams do not have to re-roll each frame</summary>
    internal static uint H32(uint x)
    {
        // Shifts and multiplications on uint wrap modulo 2^32, so every input maps to one fixed
        // output with no overflow error.
        x ^= x >> 16; x *= 0x7feb352d; x ^= x >> 15; x *= 0x846ca68b; x ^= x >> 16; return x;
    }

    internal static uint MixSeed(uint run, uint layer) { return run + layer * 0x27D4EB2Fu; }

    internal static double Rnd(uint seed, uint i, uint k)
    {
        // Dividing by 2^32 gives a value in [0, 1). The same seed, index i and slot k always
        // return the same number, and each k gives a separate stream for one property of the same
        // item.
        return H32(seed * 2654435761u + i * 0x85ebca77u + k * 0xc2b2ae3du) / 4294967296.0;
    }

    internal static void Jitter(double amp, double hz, double seed, double u, out double jx, out double jy)
    {
        // The two axes use different frequencies (hz and 1.31 * hz) and seed phases, so x and y do
        // not move in step; each offset stays within ±amp.
        jx = amp * Math.Sin(2.0 * Math.PI * hz * u + 1.7 * seed);
        jy = amp * Math.Sin(2.0 * Math.PI * hz * 1.31 * u + 0.9 * seed);
    }

    /// <summary>Drag(): closed-form distance under linear drag, ->(v0*a) as drag->0</summary>
    private static double Disp(double v0, double drag, double a)
    {
        // The integral of v0 * exp(-drag * t) from 0 to a: v0 = 10, drag = 2, a = 0.5 gives 10 *
        // (1 - e^-1) / 2, about 3.16. Drag of 0 or less falls back to plain v0 * a.
        return v0 * (drag > 0 ? (1 - Math.Exp(-drag * a)) / drag : a);
    }

    // ---- shape layer generators ------------------------------------------

    internal static int Burst(CineLayer L, double[] ch, int chOff, double t0, double tl, uint seed, CinePart[] buf)
    {
        // ch is a flat channel buffer with four slots per channel starting at chOff; scalar
        // channels use the first slot.
        int n = Math.Min(L.N, buf.Length), k = 0;
        int cR = chOff + CineK.Color * 4, cE = chOff + CineK.Color2 * 4;
        double s0 = ch[chOff + CineK.Size * 4], s1 = ch[chOff + CineK.Size2 * 4];
        for (int i = 0; i < n; i++)
        {
            uint a = (uint)i;
            // Each particle is keyed by its index, so its launch time (within Emit after t0),
            // life, direction and speed stay the same every frame without stored state.
            double st = t0 + L.Emit * Rnd(seed, a, 0);
            if (tl < st) continue;                                          // not emitted yet
            // Life varies from 0.75 to 1.25 times L.Life.
            double life = L.Life * (0.75 + 0.5 * Rnd(seed, a, 1));
            double age = tl - st;
            // Dead and not-yet-emitted particles are skipped without taking a slot, so buf[0..k)
            // is packed and k is the live count.
            if (age >= life) continue;                                      // dead
            double dir = L.Angle + L.Spread * (Rnd(seed, a, 2) - 0.5);
            double speed = L.Speed + (L.Speed2 - L.Speed) * Rnd(seed, a, 3);
            // The square root spreads spawn points evenly over the area of the SpawnR disc instead
            // of bunching them at the centre.
            double r0 = L.SpawnR * Math.Sqrt(Rnd(seed, a, 4));
            double sa = 360.0 * Rnd(seed, a, 5) * Deg;
            double head = dir * Deg;
            double disp = Disp(speed, L.Drag, age), e = age / life;
            ref CinePart q = ref buf[k++];
            q.X = r0 * Math.Cos(sa) + Math.Cos(head) * disp;
            // Gravity pulls y down by 0.5 * g * age^2 on top of the drag-slowed flight.
            q.Y = r0 * Math.Sin(sa) + Math.Sin(head) * disp - 0.5 * L.Gravity * age * age;
            q.Size = s0 + (s1 - s0) * e;
            q.R = ch[cR] + (ch[cE] - ch[cR]) * e; q.G = ch[cR + 1] + (ch[cE + 1] - ch[cR + 1]) * e;
            q.B = ch[cR + 2] + (ch[cE + 2] - ch[cR + 2]) * e; q.A = ch[cR + 3] + (ch[cE + 3] - ch[cR + 3]) * e;
            // Full opacity until the last 30% of life, then a linear fade: e = 0.85 gives 0.5.
            q.Alpha = Math.Min(1, (1 - e) / 0.3);
            q.Ang = dir;
        }
        return k;
    }

    internal static int Lines(CineLayer L, double[] ch, int chOff, double t0, double tl, uint seed, CineSeg[] buf)
    {
        // Unlike Burst, every index writes a segment, so the result is always n.
        int n = Math.Min(L.N, buf.Length);
        double len0 = ch[chOff + CineK.Len * 4], len1 = ch[chOff + CineK.Len2 * 4];
        double w0 = ch[chOff + CineK.W * 4];
        for (int i = 0; i < n; i++)
        {
            uint a = (uint)i;
            double length = len0 + (len1 - len0) * Rnd(seed, a, 1);
            // Width varies per line from 0.6 to 1.4 times the W channel.
            double wb = w0 * (0.6 + 0.8 * Rnd(seed, a, 3));               // base width (per index)
            var q = buf[i]; q.Alpha = 0.5 + 0.5 * Rnd(seed, a, 4);
            if (L.LineMode == CineK.Radial)
            {
                double ph = 360.0 * Rnd(seed, a, 0) * Deg;                // slit angle, constant per line
                double rspan = L.ROut - L.RIn;
                // The radius cycles outward from RIn to ROut at Speed units per time unit with a
                // random phase: RIn 8, ROut 44, phase draw 0.5, Speed 40 and one time unit elapsed
                // give 8 + Fmod(18 + 40, 36) = 30.
                double rr = L.RIn + Fmod(Rnd(seed, a, 2) * rspan + L.Speed * (tl - t0), rspan);
                double cp = Math.Cos(ph), sph = Math.Sin(ph);
                q.X0 = rr * cp; q.Y0 = rr * sph; q.X1 = (rr + length) * cp; q.Y1 = (rr + length) * sph;
            }
            else
            {
                double span = L.ROut;
                double q0 = L.Band * (Rnd(seed, a, 0) - 0.5);             // row offset across the band
                // Progress along the Angle direction wraps within [-ROut/2, ROut/2), and q0 places
                // the line's row across the band.
                double prog = -span / 2 + Fmod(Rnd(seed, a, 2) * span + L.Speed * (tl - t0), span);
                double h = L.Angle * Deg, v = (L.Angle + 90) * Deg;
                double ch2 = Math.Cos(h), sh = Math.Sin(h), cv = Math.Cos(v), sv = Math.Sin(v);
                q.X0 = ch2 * prog + cv * q0; q.Y0 = sh * prog + sv * q0;
                q.X1 = q.X0 + ch2 * length; q.Y1 = q.Y0 + sh * length;
            }
            q.W = wb;
            buf[i] = q;
        }
        return n;
    }

    /// <summary>
    /// The shatter: a disc of radius R split into triangle and quad shards that
    /// fly apart from the break time on.
    /// </summary>
    internal static int Shards(CineLayer L, double t0, double tl, uint seed, double[] th, double[] rho, CineShard[] buf)
    {
        // A layer with N = 16 gives 8 sectors and 16 shards, and the count is never below 3
        // sectors; th and rho are scratch arrays of at least n + 1 entries, and buf needs at least
        // 2n.
        int n = Math.Max(3, L.N / 2);
        if (th.Length < n + 1 || buf.Length < 2 * n) return 0;            // caller sizing

        double r = L.R;
        for (int i = 0; i < n; i++)
        {
            // Sector boundaries sit at even angles, each shifted by up to ±0.175 of a sector, and
            // the inner break radius falls between 0.35R and 0.6R.
            th[i] = (360.0 * (i + 0.35 * (Rnd(seed, (uint)i, 0) - 0.5))) / n;
            rho[i] = r * (0.35 + 0.25 * Rnd(seed, (uint)i, 1));
        }
        // Repeating the first boundary a full turn later closes the ring, so sector n - 1 ends
        // where sector 0 starts.
        th[n] = th[0] + 360.0; rho[n] = rho[0];

        // Without a t_break the layer breaks at its own start.
        double tBreak = double.IsNaN(L.TBreak) ? t0 : L.TBreak;
        // Before the break tau is 0, so the shards keep their place and form the whole disc.
        double tau = Math.Max(0, tl - tBreak);
        int k = 0;
        for (int i = 0; i < n; i++)
        {
            double x1 = rho[i] * Math.Cos(th[i] * Deg), y1 = rho[i] * Math.Sin(th[i] * Deg);
            double x2 = rho[i + 1] * Math.Cos(th[i + 1] * Deg), y2 = rho[i + 1] * Math.Sin(th[i + 1] * Deg);
            double cx = r * Math.Cos(th[i] * Deg), cy = r * Math.Sin(th[i] * Deg);
            double cx1 = r * Math.Cos(th[i + 1] * Deg), cy1 = r * Math.Sin(th[i + 1] * Deg);

            // Each sector gives an inner triangle from the centre to the break line and an outer
            // quad from the break line to the rim. Triangles use indices 0..n-1 and quads n..2n-1,
            // so their random draws differ.
            var tri = buf[k++]; tri.N = 3; tri.Index = i;
            tri.X0 = 0; tri.Y0 = 0; tri.X1 = x1; tri.Y1 = y1; tri.X2 = x2; tri.Y2 = y2;
            // Inner triangles fly at 0.7 times the speed of the outer quads.
            Fly(ref tri, L, seed, tau, 0.7); buf[k - 1] = tri;

            var quad = buf[k++]; quad.N = 4; quad.Index = n + i;
            quad.X0 = x1; quad.Y0 = y1; quad.X1 = cx; quad.Y1 = cy; quad.X2 = cx1; quad.Y2 = cy1; quad.X3 = x2; quad.Y3 = y2;
            Fly(ref quad, L, seed, tau, 1.0); buf[k - 1] = quad;
        }
        return k;
    }

    private static void Fly(ref CineShard s, CineLayer L, uint seed, double tau, double f)
    {
        double cx = 0, cy = 0;
        // The corner average is the centroid; the shard moves away from the origin through it, and
        // a centroid at the origin uses 1 as its length to avoid dividing by zero.
        for (int i = 0; i < s.N; i++) { cx += s.Xi(i); cy += s.Yi(i); }
        cx /= s.N; cy /= s.N;
        double cm = Math.Sqrt(cx * cx + cy * cy); if (cm == 0) cm = 1;
        uint ii = (uint)s.Index;
        double vm = L.Speed * (0.6 + 0.8 * Rnd(seed, ii, 2)) * f;
        // The spin angle grows with tau at a rate between -Spin and +Spin degrees per time unit,
        // and the shard turns about its own centroid before it is moved.
        double omega = L.Spin * (2 * Rnd(seed, ii, 3) - 1) * tau;
        double disp = Disp(vm, L.Drag, tau);
        double dx = cx / cm * disp, dy = cy / cm * disp - 0.5 * L.Gravity * tau * tau;
        double cs = Math.Cos(omega * Deg), sn = Math.Sin(omega * Deg);
        for (int i = 0; i < s.N; i++)
        {
            double rx = s.Xi(i) - cx, ry = s.Yi(i) - cy;
            double xn = cx + rx * cs - ry * sn + dx;
            double yn = cy + rx * sn + ry * cs + dy;
            if (i == 0) { s.X0 = xn; s.Y0 = yn; }
            else if (i == 1) { s.X1 = xn; s.Y1 = yn; }
            else if (i == 2) { s.X2 = xn; s.Y2 = yn; }
            else { s.X3 = xn; s.Y3 = yn; }
        }
    }

    /// <summary>"#rrggbb" or "#rrggbbaa", optional "@alpha". No names, no hsl().</summary>
    internal static double[] ParseColor(string s)
    {
        double a = 1.0;
        int at = s.IndexOf('@');
        if (at >= 0) { a = double.Parse(s.Substring(at + 1), System.Globalization.CultureInfo.InvariantCulture); s = s.Substring(0, at); }
        string h = s.TrimStart('#');
        // Six hex digits get an opaque alpha byte appended.
        if (h.Length == 6) h += "FF";
        var o = new double[4];
        for (int i = 0; i < 4; i++) o[i] = Convert.ToInt32(h.Substring(2 * i, 2), 16) / 255.0;
        o[3] *= a;
        // Rounding to four decimals keeps parsed colors at the same precision as the default
        // colors in this file.
        for (int i = 0; i < 4; i++) o[i] = Math.Round(o[i], 4);
        return o;
    }
}
