/*
 * Runs one live cutscene instance through its whole life, from registration to teardown. The
 * constructor keeps the cut's waits that match the variant. Begin registers with CineHostLink,
 * initialises the CinePlay, pins anchors, sizes the hold and fires events due at time zero. Each
 * Tick then moves the play clock `ts` and the real clock `u`: Advance steps `ts` through events up
 * to each wait gate, and Frame samples presses, drives the seam tug, evaluates, starts cues, draws
 * and tries to decide. The outcome comes from Decide on the arbiter, a received resolve or a
 * fallback; the first one set wins. Finish runs once and undoes the hold, hidden renderers, view
 * and audio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// One live cutscene on one machine. Election is the caller's job: this records on every
    /// machine, draws only on locals, decides only on the arbiter. Clocks: `ts` is the .play clock (single
    /// pause, waits, flips, readout); `u` is real time (grace, holds, latency, fade - they must not ride pause).
    /// </summary>
    internal sealed class CineRun
    {
        const double Eps = 1e-9;
        /// <summary>
        /// Floor for the real-time cap in seconds; Begin raises it to the path duration plus 1, up
        /// to 12.
        /// </summary>
        const float HardCap = 4.5f;
        /// <summary>
        /// Real seconds after the mash closes during which the arbiter waits for missing press
        /// counts before deciding anyway.
        /// </summary>
        const float MashGrace = 0.3f;
        /// <summary>
        /// Seconds of fade-out once fewer than two teams are alive; FadeMul falls from 1 to 0 over
        /// this span and the run then ends.
        /// </summary>
        const float TeamFade = 0.2f;
        /// <summary>
        /// Holds longer than this count as long; if the budget player already used one, Begin cuts
        /// the hold to this value.
        /// </summary>
        const float LongHold = 0.5f;

        internal readonly CineDoc Doc;
        internal readonly string Id;
        internal readonly string Extra;
        /// <summary>
        /// TargetID keeps the passed id when no Player is given; Safety treats a non-negative
        /// TargetID with a missing or dead Target as a target that has gone.
        /// </summary>
        internal readonly int CasterID, TargetID, Seq, Cut, Variant, Seed;
        internal readonly Player Caster;
        internal Player Target;
        internal readonly CineHooks Hooks;

        internal int Mode;           // 0 Full, 1 Short, 2 Off
        internal int DrawMode;        // Mode for drawing; Off when not holding the screen
        internal bool Ended, Aborted;
        internal bool Screen;         // holds the check-free screen latch
        internal bool Stamped;        // host knows this instance
        internal bool Held;
        internal bool CasterHidden;
        /// <summary>
        /// Set once by Safety; from then on knockback and damage events are dropped and waits are
        /// skipped.
        /// </summary>
        internal bool TargetGone;
        internal int Outcome
        {
            get { return Play.Outcome; }
        }

        internal string OutcomeName
        {
            // Null while no outcome is set (Outcome is negative) or if the index is outside
            // Doc.Outcomes.
            get { return Play.Outcome >= 0 && Play.Outcome < Doc.Outcomes.Length ? Doc.Outcomes[Play.Outcome] : null; }
        }

        internal string EndReason;
        /// <summary>
        /// Caster presses minus target presses from Decide; 0 when a fallback supplied the outcome.
        /// </summary>
        internal float Margin;
        internal float HoldSeconds;
        /// <summary>
        /// Host link token from Begin; Frame demotes the run once CineHostLink.Get(5) no longer
        /// returns it.
        /// </summary>
        internal int Token;

        readonly float holdArg;
        readonly float x0, y0, x1, y1;
        readonly int flags;
        /// <summary>
        /// Recomputed in Begin from the path duration; Advance ends the run when `u` passes it.
        /// </summary>
        float hardCap = 4.5f;
        internal readonly CinePlay Play = new CinePlay();
        /// <summary>
        /// Sent with the outcome by Decide and replaced by the received extra in ApplyOutcome, so
        /// hooks read the decided value after resolve.
        /// </summary>
        internal string ResolveExtra = "";
        internal float FadeMul = 1f;

        readonly CineWait[] waits;
        readonly CineEvent[] events;
        readonly CineCue[] cues;
        /// <summary>
        /// One flag per cue, set when StartCues admits that flash.
        /// </summary>
        internal readonly bool[] CueOn;
        readonly bool[] firedEv;
        /// <summary>
        /// Cursors into the time-sorted events, cues and waits; FireUpTo and StartCues stop at the
        /// first entry later than the clock, so they rely on that order.
        /// </summary>
        int nextEvent, nextCue, waitIdx, bigFlashes;
        /// <summary>
        /// `waited` is real play time spent stalled at the current gate; `shakeUsed` sums shake cue
        /// durations against a 0.5 s budget.
        /// </summary>
        double ts, u, waited, shakeUsed;
        double mashCloseU = -1;
        /// <summary>
        /// Negative means no team fade is running; otherwise the `u` at which the run ends.
        /// </summary>
        double fadeEnd = -1;
        /// <summary>
        /// Play times of admitted flashes, used to allow at most three starting within one second.
        /// </summary>
        readonly List<double> flashStarts = new List<double>(4);

        bool mashOpen, mashClosed, decided, skipWaits;
        bool inputSet;
        int liveCaster, liveTarget;
        /// <summary>
        /// -1 means that side's count has not been reported yet; OnMash sets a value of at least 0.
        /// </summary>
        int casterCount = -1, targetCount = -1;
        readonly List<Renderer> hiddenR = new List<Renderer>();
        readonly List<Behaviour> hiddenB = new List<Behaviour>();
        CineView view;
        float wobble, frameDt;
        /// <summary>
        /// Index of the "seam" input, or -1 when the document has none, which disables Tug.
        /// </summary>
        int seamInput = -1;
        float powerA = 1f, powerB = 1f;
        double holdU0;
        double shakeU0 = -1, shakeDur, shakeAmp;
        /// <summary>
        /// NaN until Begin finds the first variant-matching mash_open / mash_close event time.
        /// </summary>
        double tugOpen = double.NaN, tugClose = double.NaN;
        bool frozen;
        /// <summary>
        /// First element -1 means no colour; ParseSlot fills RGB in 0..1.
        /// </summary>
        internal readonly float[] SlotA = { -1, 0, 0 };
        internal readonly float[] SlotB = { -1, 0, 0 };
        bool teamCheck;

        internal CineRun(CineDoc doc, Player caster, Player target, int targetID, int seq, int cut, int variant,
            int seed, float hold, float x0, float y0, float x1, float y1, int flags, string extra, CineHooks hooks)
        {
            this.Doc = doc;
            this.Id = doc.Id;
            this.Caster = caster;
            this.CasterID = caster.playerID;
            this.Target = target;
            this.TargetID = target != null ? target.playerID : targetID;
            this.Seq = seq;
            this.Cut = cut;
            // An out-of-range variant is clamped, e.g. variant 7 with three variants becomes 2.
            this.Variant = Mathf.Clamp(variant, 0, doc.Variants.Length - 1);
            this.Seed = seed;
            this.holdArg = hold;
            this.x0 = x0; this.y0 = y0; this.x1 = x1; this.y1 = y1;
            this.flags = flags;
            this.Extra = extra ?? "";
            this.Hooks = hooks;
            // Waits with a variant list are kept only if it names this variant; events and cues
            // are filtered later, when they come due.
            List<CineWait> w = new List<CineWait>();
            foreach (CineWait x in doc.Waits[cut])
                if (x.Filter.Variants == null || Array.IndexOf(x.Filter.Variants, Variant) >= 0) w.Add(x);
            waits = w.ToArray();
            events = doc.Events[cut];
            cues = doc.Cues[cut];
            CueOn = new bool[cues.Length];
            firedEv = new bool[events.Length];
        }

        internal double Clock { get { return ts; } }
        internal double RealTime { get { return u; } }
        internal bool IsOwner
        {
            get { return Cine.IsLocal(Caster); }
        }

        internal bool IsArbiter
        {
            get
            {
                int a = SafeArbiter();
                // A negative arbiter id from the hook makes every machine the arbiter; if the hook
                // throws, SafeArbiter uses the caster.
                return a < 0 || Cine.IsLocal(Cine.PlayerById(a));
            }
        }

        internal int LocalPresses(int playerID)
        {
            return playerID == CasterID ? liveCaster : playerID == TargetID ? liveTarget : 0;
        }

        internal void SetInput(string name, float value)
        {
            int i = Array.IndexOf(Doc.InputNames, name);
            if (i < 0) return;
            // Values are clamped to the input's range; setting the seam input marks inputSet, so
            // Tug no longer overwrites it for the rest of the run.
            Play.Inputs[i] = Math.Max(Doc.InputMin[i], Math.Min(Doc.InputMax[i], (double)value));
            if (i == seamInput) inputSet = true;
        }

        internal float GetInput(string name)
        {
            int i = Array.IndexOf(Doc.InputNames, name);
            return i < 0 ? 0f : (float)Play.Inputs[i];
        }

        internal string ExtraValue(string key)
        {
            // Extra is a ';'-separated key=value list; e.g. "ca=#ff0000; bp=2" with key "bp" gives
            // "2". The first match wins, and parts with no key before '=' are skipped.
            foreach (string part in Extra.Split(';'))
            {
                int e = part.IndexOf('=');
                if (e > 0 && part.Substring(0, e).Trim() == key) return part.Substring(e + 1).Trim();
            }
            return null;
        }

        internal bool TrySignal(string name, out float v)
        {
            v = 0f;
            CineLayer[] layers = Doc.Layers;
            // Only a layer of type 10 that is currently drawn and carries this SignalName counts;
            // the first such layer supplies the value through Play.Get.
            for (int i = 0; i < layers.Length; i++)
                if (layers[i].Type == 10 && Play.Drawn[i] && layers[i].SignalName == name)
                {
                    v = (float)Play.Get(i, 32, 0.0);
                    return true;
                }
            return false;
        }

        internal void SetPowers(float a, float b)
        {
            // The 0.001 floor keeps the sum in Tug's divisor positive.
            powerA = Mathf.Max(0.001f, a);
            powerB = Mathf.Max(0.001f, b);
        }

        // Seam pull from the two powers; on cut 0 it eases in between mash_open and mash_close,
        // with the press wobble on top.
        void Tug()
        {
            // Once an outcome exists the seam is left where it is.
            if (Play.Outcome >= 0 && Doc.Outcomes.Length > 0) return;
            // Normalised power difference scaled to -2.5..2.5, e.g. powers 3 and 1 give 2.5 * 2 /
            // 4 = 1.25.
            double tug = 2.5 * (powerA - powerB) / (powerA + powerB);
            double ramp = 1.0;
            if (Cut == 0 && !double.IsNaN(tugOpen) && !double.IsNaN(tugClose) && tugClose > tugOpen)
            {
                double f = Math.Max(0.0, Math.Min(1.0, (ts - tugOpen) / (tugClose - tugOpen)));
                // Smoothstep of the mash progress: f = 0.25 gives 0.15625, and f = 0.5 gives 0.5.
                ramp = f * f * (3.0 - 2.0 * f);
            }
            // Press wobble decays by e^(-6 dt); with frameDt 0 while paused it holds still.
            wobble *= Mathf.Exp(-6f * frameDt);
            // Capped at ±0.85 before the input's own range is applied, so the example's 1.25 is
            // written as 0.85.
            double v = Math.Max(-0.85, Math.Min(0.85, tug * ramp + (Cut == 0 ? wobble : 0f)));
            Play.Inputs[seamInput] = Math.Max(Doc.InputMin[seamInput], Math.Min(Doc.InputMax[seamInput], v));
        }

        static void ParseSlot(string hex, float[] dst)
        {
            if (string.IsNullOrEmpty(hex)) return;
            hex = hex.TrimStart('#');
            if (hex.Length < 6) return;
            try
            {
                // E.g. "#ff8000" gives 1, about 0.502 and 0; fewer than six hex digits leave the
                // slot as it was.
                for (int i = 0; i < 3; i++) dst[i] = Convert.ToInt32(hex.Substring(2 * i, 2), 16) / 255f;
            }
            catch
            {
                // A bad digit marks the slot unset again, even if earlier channels were written.
                dst[0] = -1;
            }
        }

        internal void Begin()
        {
            Mode = Cine.Mode;
            CinePath p = Doc.Path(Cut, Variant);
            // E.g. a 2 s path keeps 4.5, a 6 s path gives 7, and a 20 s path stops at 12.
            hardCap = Mathf.Min(12f, Mathf.Max(HardCap, (float)(p != null ? p.Dur : 0) + 1f));
            // Host budget is path duration plus its longest wait plus 0.5 s, or 2.5 s without a
            // path.
            float budget = (float)((p != null ? p.Dur + p.WaitMax : 2.0) + 0.5);
            Token = CineHostLink.Begin(Cine.ModName, Id, CasterID, Hooks.Priority(Doc), Hooks.Group(Doc), budget);
            Screen = Token > 0 && CineHostLink.Get(5) == Token;
            Stamped = !Screen;          // no host stamp: effect-free content, no camera, no gamefeel
            // Without the screen, drawing runs in mode 2 (Off) whatever the chosen Mode.
            DrawMode = Screen ? Mode : 2;
            Play.Init(Doc, Cut, Variant, DrawMode, (uint)Seed);
            PinAnchors();
            // A non-negative hold argument wins; otherwise the path's Max is used if it has a
            // hold, else 0.
            HoldSeconds = holdArg >= 0f ? holdArg : p != null && p.HasHold ? (float)p.Max : 0f;
            int bp = BudgetPlayer();
            if (HoldSeconds > LongHold && bp >= 0 && !CineHostLink.Long(bp, true))
            {
                HoldSeconds = LongHold;
                Cine.Once("long:" + Id, string.Format("[CINE] '{0}': player {1} already had a long hold this point, so this hold is 0.5 s.", Id, bp));
            }
            seamInput = Array.IndexOf(Doc.InputNames, "seam");
            // Only the variant filter applies here; the first matching times bound the seam ramp
            // in Tug.
            foreach (CineEvent e in events)
                if (e.Filter.Variants == null || Array.IndexOf(e.Filter.Variants, Variant) >= 0)
                {
                    if (e.Name == "mash_open" && double.IsNaN(tugOpen)) tugOpen = e.T;
                    if (e.Name == "mash_close" && double.IsNaN(tugClose)) tugClose = e.T;
                }
            ParseSlot(ExtraValue("ca"), SlotA);
            ParseSlot(ExtraValue("cb"), SlotB);
            // Team fading is armed only when at least two teams are alive at start.
            teamCheck = TeamsAlive() >= 2;
            view = new CineView(this);
            Cine.Log.LogInfo("[CINE] play '" + Id + "' cut " + (Cut == 1 ? "quick" : "full") + " variant " +
                Doc.Variants[Variant] + " caster " + CasterID + " target " + TargetID + " seq " + Seq +
                " mode " + (Mode == 0 ? "Full" : Mode == 1 ? "Short" : "Off") +
                (Screen ? " screen" : " stamp") + " hold " + HoldSeconds.ToString("0.00") + " s");
            // Events at time zero fire and one frame draws before the first Tick.
            FireUpTo(0.0, double.NaN);
            Frame();
        }

        int BudgetPlayer()
        {
            string s = ExtraValue("bp");
            int v;
            // An integer "bp" entry in Extra picks whose long-hold budget is charged; otherwise
            // the caster's.
            return s != null && int.TryParse(s, out v) ? v : CasterID;
        }

        void PinAnchors()
        {
            Vector2 c = Caster.transform.position;
            Vector2 t = Target != null ? (Vector2)Target.transform.position : Vector2.zero;
            var cc = MainCam.instance != null ? MainCam.instance.cam : null;
            Vector2 cam = cc != null ? (Vector2)cc.transform.position : Vector2.zero;
            // Bit 4 gives 1 and bit 8 gives -1 for SetAnchors' next argument, with 4 winning when
            // both are set; bits 1 and 2 accompany (x0, y0) and (x1, y1).
            int fromFlag = (flags & 4) != 0 ? 1 : (flags & 8) != 0 ? -1 : 0;
            Play.SetAnchors(c.x, c.y, Target != null, t.x, t.y, fromFlag, (flags & 1) != 0, x0, y0, (flags & 2) != 0, x1, y1, cam.x, cam.y);
            float w = Mathf.Max(1, UnityEngine.Screen.width), h = Mathf.Max(1, UnityEngine.Screen.height);
            // Scale is the geometric mean of the width and height ratios to 1920x1080: 3840x2160
            // gives 2 and a 1920x1080 canvas, while 2560x1080 gives about 1.155 and roughly
            // 2217x935.
            float scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w / 1920f, 2f), Mathf.Log(h / 1080f, 2f), 0.5f));
            Play.CanvasW = w / scale;
            Play.CanvasH = h / scale;
            // Canvas pixels per world unit.
            float ortho = cc != null && cc.orthographic ? cc.orthographicSize : 20f;
            // Without an orthographic camera a size of 20 is used; a 1080-high canvas then gets 27
            // canvas pixels per world unit.
            Play.Ppu = Play.CanvasH / (2.0 * Mathf.Max(1f, ortho));
        }

        internal void Tick(float dt, bool paused)
        {
            if (Ended) return;
            try
            {
                // Safety may end the run or jump the clock before any time is added.
                if (!Safety()) return;
                frameDt = paused ? 0f : dt;
                // While paused neither clock moves; the frame is still redrawn and the hold kept.
                if (!paused) Advance(dt);
                if (Ended) return;
                KeepHold();
                Frame();
                // Normal end: the play clock reached Dur, no resolve gate is stalling and no team
                // fade is running.
                if (fadeEnd < 0 && ts >= Play.Dur - 1e-9 && !WaitingNow()) Finish(false, "done");
            }
            catch (Exception e)
            {
                Cine.Log.LogWarning("[CINE] '" + Id + "' failed and stopped: " + e);
                // Any exception in a tick aborts the run with reason "error" so cleanup still
                // happens.
                Finish(true, "error");
            }
        }

        void Frame()
        {
            // Another cinematic took the host screen slot, so this run drops to essential layers.
            if (Screen && CineHostLink.Get(5) != Token) Demote();
            Sample();
            // Sample runs before the hook so OnTick sees this frame's presses; Tug runs after it
            // so a SetInput("seam") from the hook takes effect.
            try { Hooks.OnTick(this); }
            catch (Exception e) { Cine.Warn("ontick:" + Id, "[CINE] '" + Id + "' OnTick threw: " + e.Message); }
            if (!inputSet && seamInput >= 0) Tug();
            // Live positions are refreshed before Evaluate so layers follow moving players.
            FollowAnchors();
            Play.Evaluate(ts, u);
            StartCues();
            if (fadeEnd >= 0)
                FadeMul = Mathf.Clamp01((float)((fadeEnd - u) / TeamFade));
            view.Draw();
            if (Screen)
            {
                float sx, sy;
                ShakeOffset(out sx, out sy);
                // Camera control and shake are applied only while this run holds the screen.
                CineHostLink.Camera(Token, (float)Play.CamZoom, (float)Play.CamX + sx, (float)Play.CamY + sy);
            }
            TryDecide(false);
        }

        // Decide once: after the mash closes, when both counts are in or the grace is up;
        // without a mash, at the cut's resolve time.
        void TryDecide(bool force)
        {
            // Only the arbiter decides, once, and only when outcomes exist and none is set.
            if (decided || Doc.Outcomes.Length == 0 || Play.Outcome >= 0 || !IsArbiter) return;
            if (mashClosed)
            {
                // Both counts are in when the caster's is reported and the target's is too, unless
                // there is no target.
                bool both = casterCount >= 0 && (TargetID < 0 || Target == null || targetCount >= 0);
                // E.g. a mash closing at u = 2.0 with a missing target count is decided at u ≥
                // 2.3.
                if (force || both || (u - mashCloseU >= MashGrace)) Decide();
            }
            else if (force || (!mashOpen && !double.IsNaN(Play.ResolveT) && ts >= Play.ResolveT - 1e-9))
                Decide();
        }

        void FollowAnchors()
        {
            double[] v = Play.Live;
            Vector2 c = Caster.transform.position;
            // Slots 0-1 hold the caster, 2-3 the target (kept from before when the target is
            // null), 4-5 their midpoint and 10-11 the camera.
            v[0] = c.x; v[1] = c.y;
            if (Target != null)
            {
                Vector2 t = Target.transform.position;
                v[2] = t.x; v[3] = t.y;
            }
            v[4] = (v[0] + v[2]) / 2.0;
            v[5] = (v[1] + v[3]) / 2.0;
            var cam = MainCam.instance != null ? MainCam.instance.cam : null;
            if (cam != null)
            {
                Vector2 cp = cam.transform.position;
                v[10] = cp.x; v[11] = cp.y;
            }
        }

        void Advance(float dt)
        {
            u += dt;
            // Waits add 0.8 s of slack to the cap; this cap ends the run even mid-wait.
            if (u > hardCap + (waits.Length > 0 ? 0.8f : 0f)) { Finish(true, "hard cap"); return; }
            // During a team fade only real time matters, and the play clock stays put.
            if (fadeEnd >= 0)
            {
                if (u >= fadeEnd) Finish(true, "fewer than two teams alive");
                return;
            }
            double left = dt;
            // The guard bounds passes per tick, since each pass may only clear a gate without
            // using time.
            for (int guard = 0; guard < 32 && !Ended; guard++)
            {
                CineWait gate = skipWaits || waitIdx >= waits.Length ? null : waits[waitIdx];
                // A gate past the end of the play is treated as sitting at Dur.
                double gateAt = gate != null ? Math.Min(gate.T, Play.Dur) : Play.Dur;
                if (ts < gateAt - 1e-9)
                {
                    double step = Math.Min(left, gateAt - ts);
                    ts += step;
                    left -= step;
                    // When the step lands on the gate, its time is passed as holdAt so events
                    // there that are conditional or named resolve wait until the gate clears.
                    FireUpTo(ts, gate != null && ts >= gate.T - 1e-9 ? gate.T : double.NaN);
                    if (left <= 0) return;
                    continue;
                }
                if (gate == null) break;
                if (gate.Until == "resolve") TryDecide(false);
                // A satisfied gate costs no time, and events held at it fire now.
                if (Satisfied(gate))
                {
                    waitIdx++;
                    waited = 0;
                    FireUpTo(ts, double.NaN);
                    continue;
                }
                // E.g. Max 1.0 with 0.7 already waited and dt 0.5: 0.3 is consumed and the
                // remaining 0.2 moves the play clock past the gate.
                double rem = gate.Max - waited;
                if (left < rem)
                {
                    waited += left;
                    return;
                }
                left -= Math.Max(0, rem);
                waited = 0;
                waitIdx++;
                // On timeout a resolve gate forces the arbiter to decide, then falls back to
                // SafeFallback if still no outcome.
                if (gate.Until == "resolve" && Play.Outcome < 0) TryDecide(true);
                if (gate.Until == "resolve" && Play.Outcome < 0)
                    ApplyOutcome(SafeFallback(), 0f, "", "fallback (no resolve in time)");
                FireUpTo(ts, double.NaN);
            }
        }

        bool Satisfied(CineWait w)
        {
            // Only resolve waits can stall, and only while outcomes exist and none is set.
            return w.Until != "resolve" || Play.Outcome >= 0 || Doc.Outcomes.Length == 0;
        }

        bool WaitingNow()
        {
            if (skipWaits || waitIdx >= waits.Length) return false;
            CineWait w = waits[waitIdx];
            return ts >= w.T - 1e-9 && !Satisfied(w);
        }

        void FireUpTo(double upTo, double holdAt)
        {
            for (int i = nextEvent; i < events.Length && !Ended; i++)
            {
                CineEvent e = events[i];
                if (e.T > upTo + 1e-9) break;
                // An event fires unless it sits at or after the held gate time and is conditional
                // or named resolve; held events stay unfired and are picked up on a later call.
                if (!firedEv[i] && (double.IsNaN(holdAt) || !(e.T >= holdAt - 1e-9) || (!e.Filter.HasIf && e.Name != "resolve")))
                {
                    firedEv[i] = true;
                    FireEvent(e);
                }
            }
            while (nextEvent < events.Length && firedEv[nextEvent]) nextEvent++;
        }

        void FireEvent(CineEvent e)
        {
            // The event is already marked fired, so one that fails its variant or outcome filter
            // here is dropped for good.
            if (!e.Filter.Passes(Variant, Play.OutcomeAt(e.T))) return;
            switch (e.Name)
            {
                case "hold_on": StartHold(); break;
                case "hold_off": StopHold(); break;
                case "body_hide": BodyHide(e.ArgStr); break;
                case "body_show": BodyShow(); break;
                case "mash_open": mashOpen = true; break;
                case "mash_close": CloseMash(); break;
                case "resolve":
                    if (Play.Outcome < 0 && Doc.Outcomes.Length > 0)
                    {
                        // Non-arbiters, or an arbiter that has already decided without a result
                        // yet, take the fallback outcome so the play can go on.
                        if (IsArbiter && !decided) Decide();
                        else ApplyOutcome(SafeFallback(), 0f, "", "fallback (resolve without an outcome)");
                    }
                    break;
                case "knockback":
                case "damage":
                    // Target gone: these hits are dropped.
                    if (TargetGone) return;
                    break;
            }
            Cine.Once("ev:" + Id + ":" + e.Name, "[CINE] '" + Id + "' event " + e.Name + " at " + e.T.ToString("0.00") +
                " s (clock " + ts.ToString("0.00") + ", real " + u.ToString("0.00") + ").");
            // The freeze window is closed in finally, even if Cine.Fire throws.
            CineFreeze.Window(true);
            try
            {
                try { Hooks.OnEvent(this, e.Name, (float)e.ArgNum, e.ArgStr); }
                catch (Exception x) { Cine.Warn("onev:" + Id, "[CINE] '" + Id + "' OnEvent(" + e.Name + ") threw: " + x); }
                Cine.Fire(this, e.Name);
            }
            finally { CineFreeze.Window(false); }
        }

        void StartCues()
        {
            // Outcome-dependent cues are judged against the outcome in effect at the current play
            // time.
            int oc = Play.OutcomeAt(ts);
            while (nextCue < cues.Length && cues[nextCue].T <= ts + 1e-9)
            {
                int i = nextCue++;
                CineCue q = cues[i];
                // Cues failing the filter or the draw tier are consumed and never retried.
                if (!q.Filter.Passes(Variant, oc) || !CineK.ModeOk(DrawMode, q.Tier)) continue;
                if (q.Type == 3) { if (q.Name != null && Cine.Driver != null) Cine.Driver.Audio.Play(this, q.Name, (float)q.Vol, (float)q.Pitch); continue; }
                if (q.Type == 2)
                {
                    // Shake needs the screen and stops once 0.5 s are used; the check comes before
                    // adding, so 0.4 used plus a 0.3 cue reaches 0.7 and blocks later shakes.
                    if (!Screen || shakeUsed >= 0.5) continue;
                    shakeUsed += q.Dur;
                    // During a freeze the shake is drawn by ShakeOffset into the camera call
                    // rather than through GamefeelManager.
                    if (CineFreeze.Active)
                    {
                        shakeU0 = u;
                        shakeDur = Math.Max(0.05, q.Dur + 0.08);
                        shakeAmp = Mathf.Clamp((float)q.Amp, 0f, 2f);
                    }
                    else
                        try { GamefeelManager.GameFeel(new Vector2(0.25f * Play.Flip, 1f).normalized * Mathf.Clamp((float)q.Amp, 0f, 2f)); }
                        catch { }
                    continue;
                }
                int same = 0;
                // E.g. flashes admitted at 0.0, 0.2 and 0.5 block one at 0.9; one at 1.1 counts
                // only 0.2 and 0.5 and is admitted.
                foreach (double s in flashStarts) if (q.T - s < 1.0) same++;
                bool big = q.Big || q.Type == 1;
                // Big flashes are capped at two per run, and nothing is admitted without the
                // screen.
                if (same < 3 && (!big || bigFlashes < 2) && Screen)
                {
                    if (big) bigFlashes++;
                    flashStarts.Add(q.T);
                    CueOn[i] = true;
                }
            }
        }

        void StartHold()
        {
            if (Held) return;
            Held = true;
            // Held and the start time are set even for a zero hold, so StopHold still calls
            // Unhold.
            holdU0 = u;
            if (HoldSeconds <= 0f) return;
            CineHostLink.Hold(Token, HoldSeconds);
            bool full = false;
            // A true result from the hook turns the hold into a full freeze under the same token,
            // ended in StopHold.
            try { full = Hooks.Freeze(Doc); }
            catch (Exception e) { Cine.Warn("freeze:" + Id, "[CINE] '" + Id + "' Freeze threw: " + e.Message); }
            if (full)
            {
                frozen = true;
                CineFreeze.Begin(Token, HoldSeconds);
                Cine.Once("frz:" + Id, string.Format("[CINE] '{0}': full freeze for its hold ({1:0.00} s: no damage, timers stand still).", Id, HoldSeconds));
            }
        }

        void StopHold()
        {
            if (!Held) return;
            Held = false;
            CineHostLink.Unhold(Token);
            if (frozen)
            {
                frozen = false;
                CineFreeze.End(Token);
            }
        }

        void KeepHold()
        {
            // Re-requests the rest of the hold when the host no longer reports one, e.g.
            // HoldSeconds 1.0 and 0.6 s elapsed gives 0.4; under 0.05 s left it is allowed to
            // lapse.
            if (!Held || HoldSeconds <= 0f || CineHostLink.Held) return;
            float left = HoldSeconds - (float)(u - holdU0);
            if (left > 0.05f) CineHostLink.Hold(Token, left);
        }

        void ShakeOffset(out float x, out float y)
        {
            x = 0f;
            y = 0f;
            if (shakeU0 < 0) return;
            double f = (u - shakeU0) / shakeDur;
            if (f < 0.0 || f >= 1.0) return;
            // Amplitude falls quadratically: amp 1 halfway through gives 0.22 * 0.25 = 0.055.
            float m = 0.22f * (float)(shakeAmp * (1.0 - f) * (1.0 - f));
            x = m * Mathf.Sin((float)(u * 71.0)) * (Play.Flip < 0 ? -1f : 1f);
            y = m * Mathf.Cos((float)(u * 57.0));
        }

        void BodyHide(string tierName)
        {
            int tier = CineK.Index(CineK.TierNames, tierName, 2);
            // The body is hidden only if the draw mode allows the event's tier, and only once
            // until BodyShow.
            if (CasterHidden || !CineK.ModeOk(DrawMode, tier) || Caster == null) return;
            CharacterData d = Caster.data;
            HideUnder(Caster.transform);
            // Hand and gun are handled separately; the Contains checks keep parts also under the
            // caster transform from being recorded twice.
            if (d != null && d.hand != null) HideUnder(d.hand);
            if (d != null && d.weaponHandler != null && d.weaponHandler.gun != null) HideUnder(d.weaponHandler.gun.transform);
            CasterHidden = true;
        }

        void HideUnder(Transform t)
        {
            // Only components enabled now are disabled and recorded, so BodyShow re-enables
            // exactly what this run turned off.
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled && !hiddenR.Contains(r))
                {
                    r.enabled = false;
                    hiddenR.Add(r);
                }
            foreach (SFPolygon g in t.GetComponentsInChildren<SFPolygon>(true))
                if (g != null && g.enabled && !hiddenB.Contains(g))
                {
                    g.enabled = false;
                    hiddenB.Add(g);
                }
            foreach (Canvas c in t.GetComponentsInChildren<Canvas>(true))
                if (c != null && c.enabled && !hiddenB.Contains(c))
                {
                    c.enabled = false;
                    hiddenB.Add(c);
                }
        }

        void BodyShow()
        {
            if (!CasterHidden) return;
            foreach (Renderer r in hiddenR) if (r != null) r.enabled = true;
            foreach (Behaviour b in hiddenB) if (b != null) b.enabled = true;
            hiddenR.Clear();
            hiddenB.Clear();
            CasterHidden = false;
        }

        void Demote()
        {
            Screen = false;
            DrawMode = 2;
            Play.Mode = 2;
            // Hidden caster parts are restored, since the run no longer owns the picture.
            BodyShow();
            Cine.Log.LogInfo("[CINE] '" + Id + "' lost the screen to another cinematic: essential layers only from here.");
        }

        void Sample()
        {
            // Presses count only between mash_open and mash_close.
            if (!mashOpen || mashClosed) return;
            if (Pressed(Caster))
            {
                liveCaster++;
                wobble += 0.06f;
            }
            // A target that is the caster is not counted twice; caster presses push the wobble up
            // and target presses push it down.
            if (Target != null && Target != Caster && Pressed(Target))
            {
                liveTarget++;
                wobble -= 0.06f;
            }
        }

        static bool Pressed(Player p)
        {
            if (p == null || p.data == null || !Cine.IsLocal(p)) return false;
            try
            {
                PlayerActions pa = p.data.playerActions;
                // If the action check throws or shows no press, the frame recorded by CineHostLink
                // for this player is used instead.
                if (pa != null && pa.Block != null && pa.Block.WasPressed) return true;
            }
            catch
            {
            }
            return CineHostLink.BlockFrame(p.playerID) == Time.frameCount;
        }

        void CloseMash()
        {
            if (mashClosed) return;
            mashOpen = false;
            mashClosed = true;
            mashCloseU = u;
            // Each machine sends only the counts of players local to it.
            if (Cine.IsLocal(Caster)) CineNet.SendMash(this, CasterID, liveCaster);
            if (Target != null && Target != Caster && Cine.IsLocal(Target)) CineNet.SendMash(this, TargetID, liveTarget);
        }

        internal void OnMash(int fromID, int count)
        {
            // Reported counts below 0 become 0, which also marks that side as reported.
            if (fromID == CasterID) casterCount = Math.Max(0, count);
            else if (fromID == TargetID) targetCount = Math.Max(0, count);
        }

        void Decide()
        {
            if (decided || Ended) return;
            decided = true;
            // Sides that never reported count as 0 presses.
            int pc = Math.Max(0, casterCount), pt = Math.Max(0, targetCount);
            int idx;
            try { idx = Hooks.Decide(this, pc, pt); }
            catch (Exception e)
            {
                Cine.Warn("decide:" + Id, "[CINE] '" + Id + "' Decide threw: " + e.Message);
                idx = SafeFallback();
            }
            // The hook's index is clamped to a valid outcome.
            idx = Mathf.Clamp(idx, 0, Doc.Outcomes.Length - 1);
            // With no arbiter the result is applied here; otherwise it goes out through CineNet.
            if (SafeArbiter() < 0) OnResolve(idx, pc - pt, ResolveExtra, true);
            else CineNet.SendResolve(this, idx, pc - pt, ResolveExtra);
        }

        internal void OnResolve(int outcome, float margin, string extra, bool local)
        {
            if (Ended) return;
            // The first outcome wins; a different later one is logged once and ignored.
            if (Play.Outcome >= 0)
            {
                if (outcome != Play.Outcome)
                    Cine.Once("late:" + Id, string.Format("[CINE] '{0}': a late resolve ({1}) after the fallback ({2}) was ignored.", Id, outcome, Play.Outcome));
                return;
            }
            ApplyOutcome(outcome, margin, extra, local ? "decided here" : "resolve received");
        }

        void ApplyOutcome(int outcome, float margin, string extra, string how)
        {
            if (Doc.Outcomes.Length == 0) return;
            // Out-of-range indices are clamped, e.g. 5 with three outcomes becomes 2.
            Play.Outcome = Mathf.Clamp(outcome, 0, Doc.Outcomes.Length - 1);
            Margin = margin;
            ResolveExtra = extra ?? "";
            Cine.Log.LogInfo("[CINE] '" + Id + "' outcome " + Doc.Outcomes[Play.Outcome] + " (" + how + "; presses " +
                Math.Max(0, casterCount) + " vs " + Math.Max(0, targetCount) + ").");
        }

        int SafeFallback()
        {
            // A throwing Fallback hook gives outcome 0.
            try { return Hooks.Fallback(this); }
            catch { return 0; }
        }

        int SafeArbiter()
        {
            try { return Hooks.Arbiter(this); }
            catch { return CasterID; }
        }

        bool Safety()
        {
            // Losing the caster ends the run at once.
            if (Caster == null || Caster.data == null || Caster.data.dead || !Caster.gameObject.activeInHierarchy)
            {
                Finish(true, "caster gone");
                return false;
            }
            if (!TargetGone && TargetID >= 0 && (Target == null || Target.data == null || Target.data.dead || !Target.gameObject.activeInHierarchy))
            {
                TargetGone = true;
                skipWaits = true;
                if (Play.Outcome < 0 && Doc.Outcomes.Length > 0)
                    ApplyOutcome(SafeFallback(), 0f, "", "fallback (target gone)");
                // E.g. Dur 4 and ts 1.2 jump to 3.7, firing the skipped events minus knockback and
                // damage; within the last 0.3 s there is no jump.
                double tail = Math.Max(ts, Play.Dur - 0.3);
                if (tail > ts)
                {
                    ts = tail;
                    FireUpTo(ts, double.NaN);
                }
                Cine.Log.LogInfo("[CINE] '" + Id + "': the target is gone; jumping to the last 0.3 s, no more damage.");
            }
            if (teamCheck && fadeEnd < 0 && TeamsAlive() < 2)
            {
                // The fade starts once, and the hold is released so the game resumes during it.
                fadeEnd = u + TeamFade;
                StopHold();
            }
            return !Ended;
        }

        static int TeamsAlive()
        {
            if (PlayerManager.instance == null) return 0;
            int first = -1, count = 0;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;
                // Returns 0, 1, or 2 for two or more teams; it stops at the first living player of
                // a second team.
                if (count == 0) { first = p.teamID; count = 1; }
                else if (p.teamID != first) return 2;
            }
            return count;
        }

        internal void Abort(string reason)
        {
            Finish(true, reason);
        }

        void Finish(bool aborted, string reason)
        {
            // Repeated calls do nothing, so every end path can call it freely.
            if (Ended) return;
            Ended = true;
            Aborted = aborted;
            EndReason = reason;
            // Each cleanup step has its own try so one failure does not skip the rest, and the
            // host link is released before OnEnd runs.
            try { StopHold(); } catch { }
            try { BodyShow(); } catch { }
            try { if (view != null) view.Destroy(); } catch { }
            try { if (Cine.Driver != null) Cine.Driver.Audio.Stop(this); } catch { }
            CineHostLink.End(Token);
            try { Hooks.OnEnd(this, aborted, reason); }
            catch (Exception e) { Cine.Warn("onend:" + Id, "[CINE] '" + Id + "' OnEnd threw: " + e.Message); }
            Cine.Log.LogInfo(string.Format("[CINE] end '{0}' ({1}{2}; clock {3:0.00} s, real {4:0.00} s).",
                Id, aborted ? "aborted: " : "", reason, ts, u));
        }
    }
}
