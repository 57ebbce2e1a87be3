/*
 * Holds the evaluation state for one cinematic of a document, in one cut and variant. Init sizes
 * the per-layer arrays and works out the duration and the earliest resolve time, and SetAnchors
 * fixes the facing and the anchor points. Each frame Evaluate runs in three passes: it draws root
 * layers, then children whose parent drew, then folds the drawn camera layers into a single zoom,
 * offset and letterbox. Transform composes each child's transform under its parent's, while
 * AnchorPoint maps anchors to world or canvas units.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace StandverseCards.Cutscene
{
/// One playing cinematic: its scene, time, per-layer values, and anchors.
internal sealed class CinePlay
{
    internal CineDoc Doc;
    internal int Cut;
    internal int Variant;
    internal int Mode;
    internal double Dur;
    internal double[] RetimeP;
    internal double[] Inputs;
    internal bool[] Drawn;
    internal double[] Tl;
    internal double[] Px, Py, Rot, U, Sx, Sy, Al;       // per-layer world transform
    internal int[] F;                                   // per-layer horizontal flip
    internal double[] Val;                              // 33 channels per layer, 4 values each
    internal int Flip = 1;
    /// <summary>
    /// -1 means no outcome; OutcomeAt only reports it once ResolveT has passed.
    /// </summary>
    internal int Outcome = -1;
    internal uint Seed = 1;
    /// <summary>
    /// NaN means the cut has no resolve point, so layers never see an outcome.
    /// </summary>
    internal double ResolveT = double.NaN;

    // ---- anchors ----
    internal readonly double[] Anchors = new double[12];  // casterX casterY targetX targetY midX midY aX aY bX bY camX camY
    /// <summary>
    /// Layers with Follow read Live; the others read Anchors.
    /// </summary>
    internal readonly double[] Live = new double[12];
    internal double Ppu = CineLib.RefPpu;
    internal double CanvasW = 1920, CanvasH = 1080;
    /// <summary>
    /// Recomputed from scratch by every Evaluate call.
    /// </summary>
    internal double CamZoom = 1, CamX, CamY, Letterbox;

    internal int ValStride { get { return CineK.ChanCount * 4; } }

    internal void Init(CineDoc doc, int cut, int variant, int mode, uint seed)
    {
        Doc = doc;
        Cut = cut;
        // Clamps to the variant table: with 3 variants, 7 becomes 2 and -4 becomes 0.
        Variant = Math.Max(0, Math.Min(variant, doc.Variants.Length - 1));
        Mode = mode;
        Seed = seed;
        Dur = doc.Dur[cut] != null ? doc.Dur[cut][Variant] : 0;
        RetimeP = doc.Retime[cut];
        // The defaults are cloned so that per-play input changes leave the document's defaults
        // unchanged.
        Inputs = (double[])doc.InputDefault.Clone();
        ResolveT = double.NaN;
        foreach (CineEvent en in doc.Events[cut])
        {
            // Only resolve events whose variant filter is null or includes this variant count.
            if (en.Name != "resolve" || (en.Filter.Variants != null && Array.IndexOf(en.Filter.Variants, Variant) < 0)) continue;
            // Keeps the earliest time: events at 1.2 and 0.8 give 0.8.
            ResolveT = double.IsNaN(ResolveT) ? en.T : Math.Min(ResolveT, en.T);
        }
        // A document with outcomes but no resolve event resolves at time 0, so outcome-filtered
        // layers apply from the start.
        if (double.IsNaN(ResolveT) && doc.Outcomes.Length > 0) ResolveT = 0;
        int n = doc.Layers.Length;
        Drawn = new bool[n];
        Tl = new double[n];
        Px = new double[n];  Py = new double[n];  Rot = new double[n];  U = new double[n];
        Sx = new double[n];  Sy = new double[n];  Al = new double[n];
        F = new int[n];
        Val = new double[n * ValStride];
    }

    /// Sets the anchors and copies them to the live set.
    internal void SetAnchors(double cx, double cy, bool hasTarget, double tx, double ty, int flip,
        bool hasA, double ax, double ay, bool hasB, double bx, double by, double camX, double camY)
    {
        // Flip 0 picks the facing automatically: caster at x 2 and target at -1 gives -1; no
        // target faces right.
        if (flip == 0) flip = (!hasTarget || tx >= cx) ? 1 : -1;
        Flip = flip;
        // Without a target, one is placed 8 units ahead on the facing side: caster x 2 with flip
        // -1 gives -6.
        if (!hasTarget) { tx = cx + 8 * flip; ty = cy; }
        double mx = (cx + tx) / 2, my = (cy + ty) / 2;
        // Points A and B fall back to the caster-target midpoint when absent.
        Set(Anchors, cx, cy, tx, ty, mx, my, hasA ? ax : mx, hasA ? ay : my, hasB ? bx : mx, hasB ? by : my, camX, camY);
        Array.Copy(Anchors, Live, 12);
    }

    static void Set(double[] a, params double[] v) { Array.Copy(v, a, 12); }

    internal int OutcomeAt(double ts)
    {
        return !double.IsNaN(ResolveT) && ts >= ResolveT ? Outcome : -1;
    }

    internal bool InCut(CineLayer L)
    {
        if (L.Cut == CineK.CutBoth) return true;
        return Cut == CineK.Full ? L.Cut == CineK.CutFull : L.Cut == CineK.CutQuick;
    }

    internal double LocalTime(CineLayer L, double ts)
    {
        // Only shared layers in the quick cut are retimed; all other layers use scene time
        // directly.
        return Cut == CineK.Quick && L.Cut == CineK.CutBoth && RetimeP != null ? CineMath.Retime(RetimeP, ts) : ts;
    }

    /// The layer's current value for a channel, or def if it has no track on that
    /// channel.
    internal double Get(int layer, int ch, double def)
    {
        // Reads the first of the channel's four values.
        return Doc.Layers[layer].Ch[ch] != null ? Val[layer * ValStride + ch * 4] : def;
    }

    internal int Slot(int layer, int ch) { return layer * ValStride + ch * 4; }

    internal void Evaluate(double ts, double u)
    {
        CineLayer[] ls = Doc.Layers;
        int oc = OutcomeAt(ts);
        for (int i = 0; i < ls.Length; i++)
        {
            // Every layer is reset here, children included, before anything draws.
            Drawn[i] = false;
            if (ls[i].Parent >= 0) continue;
            EvalLayer(i, ts, u, oc);
        }
        for (int i = 0; i < ls.Length; i++)
        {
            int p = ls[i].Parent;
            // A child draws only if its parent drew earlier in this pass, so a grandchild needs
            // its parent to have a lower index.
            if (p >= 0 && p < ls.Length && Drawn[p]) EvalLayer(i, ts, u, oc);
        }
        // Camera layers stack: zooms multiply (1.5 and 2 give 3), offsets add, and letterbox takes
        // the largest value.
        CamZoom = 1; CamX = 0; CamY = 0; Letterbox = 0;
        foreach (int i in Doc.Order)
        {
            if (!Drawn[i] || ls[i].Type != CineK.Camera) continue;
            CamZoom *= Get(i, CineK.Zoom, 1);
            CamX += Get(i, CineK.X, 0) * (ls[i].Mirror ? Flip : 1);
            CamY += Get(i, CineK.Y, 0);
            Letterbox = Math.Max(Letterbox, Get(i, CineK.Letterbox, 0));
        }
    }
    void EvalLayer(int i, double ts, double u, int oc)
    {
        CineLayer L = Doc.Layers[i];
        if (!InCut(L) || !L.Filter.Passes(Variant, oc)) return;
        // Signal layers ignore the mode tier check.
        if (L.Type != CineK.Signal && !CineK.ModeOk(Mode, L.Tier)) return;
        double lt = LocalTime(L, ts);
        // The window is half-open: a layer is drawn at T0 but not at T1.
        if (!(L.T0 <= lt && lt < L.T1)) return;
        int s = i * ValStride;
        for (int ch = 0; ch < CineK.ChanCount; ch++)
            if (L.Ch[ch] != null) CineMath.EvalChan(L.Ch[ch], lt, Inputs, Val, s + ch * 4);
        Drawn[i] = true;
        Tl[i] = lt;
        Transform(i, u);
    }

    void Transform(int i, double u)
    {
        CineLayer L = Doc.Layers[i];
        double lx = Get(i, CineK.X, 0), ly = Get(i, CineK.Y, 0);
        double us = Get(i, CineK.Scale, 1) * Get(i, CineK.Pop, 1);
        double sx = Get(i, CineK.Sx, 1), sy = Get(i, CineK.Sy, 1), rot = Get(i, CineK.Rot, 0);
        double al = Get(i, CineK.Alpha, 1) * Get(i, CineK.Fade, 1);
        double wx, wy;
        int f;
        // A root sits at its anchor plus its local offset, with x offset, rotation and x-scale
        // negated when a mirrored layer faces left.
        if (L.Parent < 0)
        {
            f = L.Mirror ? Flip : 1;
            double ax, ay;
            AnchorPoint(L, out ax, out ay);
            wx = ax + f * lx;  wy = ay + ly;  rot = f * rot;  sx = f * sx;
        }
        else
        {
            // A child's offset is scaled by the parent's scales and rotated by its rotation:
            // parent at (1,0), rotation 90, U 2, child x 1 gives (1,2).
            int p = L.Parent;
            f = F[p];
            double pr = Rot[p] * CineMath.Deg;
            double ex = lx * U[p] * Sx[p], ey = ly * U[p] * Sy[p];
            wx = Px[p] + ex * Math.Cos(pr) - ey * Math.Sin(pr);
            wy = Py[p] + ex * Math.Sin(pr) + ey * Math.Cos(pr);
            rot = Rot[p] + f * rot;  sx = f * sx;
            us = U[p] * us;
            al = Al[p] * al;
        }
        // Jitter is stored in the layer's position, so its children move with it.
        if (L.HasJitter) { double jx, jy; CineMath.Jitter(L.JitAmp, L.JitHz, L.Seed, u, out jx, out jy);  wx += jx;  wy += jy; }
        Px[i] = wx; Py[i] = wy; Rot[i] = rot; U[i] = us; Sx[i] = sx; Sy[i] = sy; Al[i] = al; F[i] = f;
    }

    /// An anchor's position, in world or canvas units by the layer's space.
    internal void AnchorPoint(CineLayer L, out double x, out double y)
    {
        double[] a = L.Follow ? Live : Anchors;
        double camX = a[10], camY = a[11];
        if (L.Anchor == CineK.AScreen)
        {
            // normalised to the canvas, centre origin; mirror flips it like a
            // caster anchor
            double fx = L.AtX;
            // Facing left mirrors the x fraction: 0.25 becomes 0.75.
            if (L.Mirror && Flip < 0) fx = 1 - fx;
            // Converts to pixels from the centre: AtX 0.75 on a 1920 canvas gives 480.
            double px = (fx - 0.5) * CanvasW, py = (L.AtY - 0.5) * CanvasH;
            if (L.Space == CineK.Screen) { x = px; y = py; return; }
            x = camX + px / Ppu;  y = camY + py / Ppu;
            return;
        }
        // The anchor index picks a coordinate pair in the Anchors layout; values above ACam read
        // the camera pair.
        int k = Math.Min(L.Anchor, CineK.ACam) * 2;
        double wx = a[k], wy = a[k + 1];
        if (L.Space == CineK.World) { x = wx; y = wy; return; }
        // Screen space is the offset from the camera, in pixels at Ppu.
        x = (wx - camX) * Ppu;  y = (wy - camY) * Ppu;
    }

    /// A cue's anchor, mirrored on x like a caster anchor.
    internal void CuePoint(CineCue c, out double x, out double y)
    {
        // Cues always read the fixed anchors, never the live set.
        int k = Math.Min(c.Anchor, CineK.ACam) * 2;
        x = Anchors[k] + Flip * c.X;
        y = Anchors[k + 1] + c.Y;
    }
}
}
