using UnityEngine;

namespace StandverseCards.Stands
{
    /// <summary>
    /// Turns a design's looks and rest pose (plus a world translation) into each part's pose for
    /// this frame. One downward pass accumulates parent-then-child angles and folds each joint's
    /// pivot gap into the child's own position, so everything hanging off a part follows it.
    /// A strike, a rush, a gesture and a clip are all layered on the same rest pose.
    /// </summary>
    internal sealed class StandPoser
    {
        internal const int Idle = 0, Strike = 1, Rush = 2, Gesture = 3, Clip = 4;

        // Pose rows carry translation and angle per part, plus scale and opacity (neutral 1 and 0).
        internal const int KeyBase = 17;
        internal const int PartStride = 6;

        internal const float JabPeak = 0.36f;        // jab phase at which a ghost fist sits on the land
        internal const float SpringDt = 0.05f;       // longest step a spring takes in one solve
        const float Tau2 = Mathf.PI * 2f;

        // Driving state, assigned by the caller before each Solve.
        internal float T;                  // Stand's clock: breath, sway, motions
        internal float U;                  // normalised event time
        internal float PoseLen = 1f;       // seconds the active pose runs
        internal int Pose;
        internal Vector2 Target;           // the world point a strike is aiming at
        internal Vector2 Aim = Vector2.right;
        internal Vector2 Vel;              // body speed, for motions that lean with it
        internal Vector2 RushDir = Vector2.right;
        internal float PoseTime;           // seconds into the pose
        internal float Dt;                 // seconds since the last Solve, 0 freezes time
        internal float Turn;               // degrees to carry the whole body about its feet
        internal int ClipIndex = -1;       // the clip a Pose==Clip unit is on: an index in StandDesign.ClipList
        internal float RootScale = 1f;     // scales every part after the solve

        // Output, read after Solve.
        internal readonly float[] X, Y, A;
        internal readonly float[] SX, SY;  // multiply; 1 is a part's own size
        internal readonly float[] Alpha;   // multiply; 1 keeps the part's own opacity
        internal float RootX, RootY, RootTurn;   // the body's place this frame

        readonly float[] ang, ox, oy;    // motion and clip deltas, summed into the pose
        readonly int n;
        internal readonly int Slots;
        internal readonly float[] GhostAlpha;
        internal readonly float[] GhostX, GhostY, GhostA;

        // Springs persist per part: the last target, how far behind it the part is, its velocity.
        readonly bool[] spInit;
        readonly float[] spPrev, spOff, spVel;

        // The frame shown when the pose last changed. A new pose moves smoothly from this rather
        // than snapping back to rest.
        readonly float[] snX, snY, snA, snSX, snSY, snAl;
        bool hasOut, blending;
        float blendT, lastTau;
        int lastPose;

        internal readonly StandDesign D;

        internal StandPoser(StandDesign design)
        {
            D = design;
            D.Prepare();
            n = D.Count;
            X = new float[n]; Y = new float[n]; A = new float[n];
            SX = new float[n]; SY = new float[n]; Alpha = new float[n];
            ang = new float[n]; ox = new float[n]; oy = new float[n];
            Slots = D.GhostSlots;
            GhostAlpha = new float[2 * Mathf.Max(1, Slots)];
            GhostX = new float[GhostAlpha.Length * n];
            GhostY = new float[GhostAlpha.Length * n];
            GhostA = new float[GhostAlpha.Length * n];
            spInit = new bool[n]; spPrev = new float[n]; spOff = new float[n]; spVel = new float[n];
            snX = new float[n]; snY = new float[n]; snA = new float[n];
            snSX = new float[n]; snSY = new float[n]; snAl = new float[n];
        }

        /// <summary>A brand-new subject starts from rest, nowhere near a blend.</summary>
        internal void Reset()
        {
            for (int i = 0; i < n; i++) spInit[i] = false;
            hasOut = false;
            blending = false;
        }

        internal void Solve()
        {
            var st = D.Style;
            // An out-of-range clip index gives c = -1, and the next line then falls back to Idle
            // instead of posing a clip that does not exist.
            int c = Pose == Clip && ClipIndex >= 0 && ClipIndex < D.ClipList.Length ? ClipIndex : -1;
            int pose = Pose != Clip || c >= 0 ? Pose : Idle;

            // A change of pose or clip, or time running backwards, starts a blend from what is
            // showing rather than snapping back to rest.
            if (hasOut && (pose != lastPose || c != lastClip || PoseTime < lastTau - 1e-6f))
            {
                for (int k = 0; k < n; k++)
                {
                    snX[k] = X[k]; snY[k] = Y[k]; snA[k] = A[k];
                    snSX[k] = SX[k]; snSY[k] = SY[k]; snAl[k] = Alpha[k];
                }
                blendT = 0f; blending = true;
            }
            // Recorded every frame, blend or not, so the next comparison is always against the
            // frame just shown.
            lastPose = pose; lastClip = c; lastTau = PoseTime;

            float t = T;
            for (int i = 0; i < n; i++)
            {
                ang[i] = 0; ox[i] = 0; oy[i] = 0;
                SX[i] = 1; SY[i] = 1; Alpha[i] = 1;
                ApplyMotions(i, t);
            }

            // The strike's phases run off the event clock.
            float windup = Mathf.Clamp(st.Windup, 0f, 0.3f);
            float u = Mathf.Clamp01(U);
            float m = pose == Strike ? StrikeEnv(u, windup) : 0f;
            float wind = pose == Strike ? WindupEnv(u, windup) : 0f;
            float bump = pose == Strike ? StrikeBump(u) : 0f;
            float g = pose == Gesture && D.Gesture != null ? GestureEnv(u) : 0f;
            // A rush fades in over its first 0.08 s and out over its last 0.08 s; with PoseLen 1
            // and PoseTime 0.04 the weight is 0.5, and a PoseLen under 0.16 s never reaches full
            // weight.
            float rush = pose == Rush ? Mathf.Clamp01(PoseTime / 0.08f) * Mathf.Clamp01((PoseLen - PoseTime) / 0.08f) : 0f;
            float rdeg = Mathf.Atan2(RushDir.y, RushDir.x) * Mathf.Rad2Deg;

            // A clip gives the torso and head lean itself and offset, angle, scale and opacity for
            // each of its parts; motions, lag and the adjust hook still sit on top.
            bool hasClip = c >= 0;
            float cx, cy;
            if (hasClip)
            {
                ClipFrame(c);
                cx = ClipValue(10);
                cy = ClipValue(11);
                var cp = D.ClipParts[c];
                for (int k = 0; k < cp.Length; k++)
                {
                    int part = cp[k];
                    if (part < 0) continue;
                    // Keys are laid out as 17 shared fields (time, ease, two arm blocks, torso,
                    // head, root) followed by six fields for each clip part, in ClipParts order.
                    int b = KeyBase + PartStride * k;
                    ox[part] += ClipValue(b);       oy[part] += ClipValue(b + 1);  ang[part] += ClipValue(b + 2);
                    // Opacity is added rather than multiplied, so a key value of -1 hides a part
                    // and 0 leaves it as it is; scale keys multiply and need 1 for neutral.
                    SX[part] *= ClipValue(b + 3);   SY[part] *= ClipValue(b + 4);  Alpha[part] += ClipValue(b + 5);
                }
            }
            else
            {
                // Strike lean is a dip with a small bump at the hit.
                cx = D.Idle.Torso + st.WindupLean * wind - st.LeanStrike * (m + 0.18f * bump);
                cx += (-st.LeanRush + st.RushTwist * Mathf.Sin(Tau2 * st.RushRate * PoseTime)) * rush;
                if (D.Gesture != null) cx = Lerp(cx, D.Gesture.Torso, g);

                // Look follows the aim's direction, scaled and capped.
                float look = Mathf.Clamp(Mathf.Atan2(Aim.y, Mathf.Max(Aim.x, 0.05f)) * Mathf.Rad2Deg * st.HeadLook,
                    -st.HeadMax, st.HeadMax);
                cy = D.Idle.Head + look;
                float strikeA = Mathf.Max(m, wind);
                if (strikeA > 0f)
                {
                    // The x gap is floored at 0.05 so a target behind the chest still gives a
                    // forward-facing angle instead of flipping the head round.
                    float towardTarget = Mathf.Atan2(Target.y - st.ChestY, Mathf.Max(Target.x - st.ChestX, 0.05f)) * Mathf.Rad2Deg;
                    // Half the target angle, capped to ±25°, is what the head turns to at full
                    // strike weight.
                    cy = Lerp(cy, D.Idle.Head + Mathf.Clamp(towardTarget * 0.5f, -25f, 25f), strikeA);
                }
                if (rush > 0f)
                {
                    float heading = Mathf.Atan2(RushDir.y, Mathf.Max(RushDir.x, 0.05f)) * Mathf.Rad2Deg;
                    cy = Lerp(cy, D.Idle.Head + Mathf.Clamp(heading * 0.5f, -25f, 25f), rush);
                }
                if (D.Gesture != null) cy = Lerp(cy, D.Gesture.Head, g);
            }

            if (D.TorsoIndex >= 0) ang[D.TorsoIndex] += cx;
            if (D.HeadIndex >= 0) ang[D.HeadIndex] += cy;

            for (int i = 0; i < n; i++)
            {
                var p = D.Parts[i];
                int pa = p.Parent;
                float px = 0f, py = 0f, pr = 0f;
                float pivx = 0f, pivy = 0f;
                // Parents must come before children in Parts, because X, Y and A of the parent are
                // read here as already solved for this frame.
                if (pa >= 0) { px = X[pa]; py = Y[pa]; pr = A[pa]; pivx = D.Parts[pa].PivotX; pivy = D.Parts[pa].PivotY; }
                float rx, ry;
                // The offset from the parent's pivot to this pivot, plus any motion offset, is
                // turned by the parent's world angle, so a child orbits its parent's joint when
                // the parent rotates.
                Rot(p.PivotX - pivx + ox[i], p.PivotY - pivy + oy[i], pr, out rx, out ry);
                X[i] = px + rx;
                Y[i] = py + ry;
                A[i] = pr + ang[i];

                int role = D.ArmRole[i];
                if (role >= 0 && role <= 1)
                {
                    float up, lo;
                    ArmPose(role, X[i], Y[i], pr, m, wind, g, rush, hasClip, rdeg, out up, out lo);
                    // Relative to the upper segment's own rest angle.
                    A[i] = up - D.Bone[i];
                    armLower[role] = lo;
                }
                else if (role >= 2)
                {
                    // The forearm takes the world angle its arm pose worked out.
                    A[i] = armLower[role - 2] - D.Bone[i];
                }
                else if (D.Springs[i] != null)
                {
                    // Lag acts after the pose and never touches position: it can carry no part out
                    // of its link, so it cannot separate limbs.
                    A[i] = SpringStep(i, A[i], Dt);
                }
            }

            // Every ghost slot is cleared first, so after a rush ends no stale afterimage survives
            // into Bake.
            for (int k = 0; k < GhostAlpha.Length; k++) GhostAlpha[k] = 0f;
            if (rush > 0f && Slots > 0) Ghosts(rush);

            // After the solve, so a design can adjust whatever is already settled.
            D.Adjust(this);

            Bake(hasClip, c, rdeg);
            // Blending runs after Bake, so the stored snapshot and the new frame are both in baked
            // space and the turn and root move are eased as well.
            if (blending) Blend(st.Blend);
            hasOut = true;
        }

        readonly float[] armLower = new float[2];  // world angle of each forearm
        int lastClip = -1;                          // which clip, if any, the displayed pose was using

        // Each part's motions are rows of five: a kind, then four numbers the kind reads.
        void ApplyMotions(int i, float t)
        {
            var mo = D.Parts[i].Motions;
            // b + 4 < Length skips a partial row at the end instead of reading past the array.
            for (int b = 0; b + 4 < mo.Length; b += 5)
            {
                int kind = (int)mo[b];
                float p0 = mo[b + 1], p1 = mo[b + 2], p2 = mo[b + 3], p3 = mo[b + 4];
                switch (kind)
                {
                    // Kind 7 reads exactly like kind 0; both add a sine angle.
                    case 0:
                    case 7:
                        ang[i] += p0 * Mathf.Sin(Tau2 * (p1 * t + p2));
                        break;
                    case 1:
                        {
                            float s = Mathf.Sin(Tau2 * (p2 * t + p3));
                            ox[i] += p0 * s;
                            oy[i] += p1 * s;
                        }
                        break;
                    case 2:
                        ang[i] += Mathf.Clamp(p0 * Vel.x + p1 * Vel.y, -p2, p2);
                        break;
                    case 3:
                        ang[i] += p0 * t + p1;
                        break;
                    case 4:
                        {
                            float s = 1f + p0 * Mathf.Sin(Tau2 * (p1 * t + p2));
                            SX[i] *= s;
                            SY[i] *= s;
                        }
                        break;
                    case 5:
                        {
                            float ph = Tau2 * (p2 * t + p3);
                            ox[i] += p0 * Mathf.Cos(ph);
                            oy[i] += p1 * Mathf.Sin(ph);
                        }
                        break;
                    case 6:
                        // With p0 = 1 opacity swings between 0 and 1; with p0 = 0.4 it swings
                        // between 0.6 and 1.
                        Alpha[i] *= 1f - p0 * (0.5f + 0.5f * Mathf.Sin(Tau2 * (p1 * t + p2)));
                        break;
                    case 9:
                        // Together with the additive clip opacity, this starts the part hidden (0
                        // before Bake clamps it) until a clip adds it back.
                        Alpha[i] -= 1f;
                        break;
                }
            }
        }

        // --- clip -------------------------------------------------------------------------------

        // The keyframe pair around this frame and how far between them, cached so that the
        // values Solve reads per frame do not each repeat the search. The keys sit in a flat
        // array at a fixed stride.
        float[] cKeys;
        int cK0, cK1;
        float cE;

        void ClipFrame(int c)
        {
            var cl = D.ClipList[c];
            cKeys = cl.Keys;
            int stride = cl.Stride;
            int count = cl.KeyCount;

            float f;
            if (cl.Loop)
            {
                // A cycle length of zero means the clip loops once over the pose's own length.
                float cycle = cl.Cycle > 1e-4f ? cl.Cycle : Mathf.Max(PoseLen, 1e-3f);
                f = PoseTime / cycle;
                // Only the fraction is kept, so f stays in [0, 1) on every loop.
                f -= Mathf.Floor(f);
            }
            else
            {
                // A one-shot holds its last frame.
                f = Mathf.Clamp01(PoseTime / Mathf.Max(PoseLen, 1e-3f));
            }

            // If f is past every key's time, the last key is the one in force.
            int i0 = count - 1;
            for (int k = 0; k < count - 1; k++)
            {
                // Field 0 of each key is its time as a fraction of the cycle, and keys must be
                // sorted by it.
                if (f < cKeys[(k + 1) * stride])
                {
                    i0 = k;
                    break;
                }
            }
            cK0 = i0 * stride;
            float next;
            if (i0 < count - 1)
            {
                cK1 = (i0 + 1) * stride;
                next = cKeys[cK1];
            }
            else if (cl.Loop)
            {
                // The wrap goes back to key 0's values at f = 1, so key 0 should start at time 0
                // for a seamless loop.
                cK1 = 0;  // the wrap key is where the cycle comes around
                next = 1f;
            }
            else
            {
                cK1 = cK0;
                cE = 1f;
                return;
            }
            float span = next - cKeys[cK0];
            // Two keys at the same time give a jump straight to the later one.
            float raw = span > 1e-6f ? Mathf.Clamp01((f - cKeys[cK0]) / span) : 1f;
            // The ease is read from the destination key's field 1, so each key says how the motion
            // arrives at it.
            cE = EaseBy((int)cKeys[cK1 + 1], raw);
        }

        // A value at a field of the current keys (q), interpolated.
        float ClipValue(int q) { return cKeys[cK0 + q] + (cKeys[cK1 + q] - cKeys[cK0 + q]) * cE; }

        // The arm pair as a key gives it: field 2 is the front arm, 6 the back. Each is an on
        // flag, a flag to measure from the aim instead of the parent's frame, then upper and lower.
        void KeyArm(int key, int side, float up, float lo, float frame, float aimDir,
            out float ku, out float kl)
        {
            int m0 = key + (side == 0 ? 2 : 6);
            if (cKeys[m0] < 0.5f)
            {
                ku = up; kl = lo;
                return;
            }
            // With the aim flag set, the keyed angles are measured from the rush or aim direction
            // in degrees rather than from the parent's angle.
            float lean = cKeys[m0 + 1] > 0.5f ? aimDir : frame;
            ku = cKeys[m0 + 2] + lean;
            kl = cKeys[m0 + 3] + lean;
        }

        // --- per-part ----------------------------------------------------------------------------

        // A damped spring on one part's angle, stepped once per solve with the step capped at
        // SpringDt. The position it lags never moves, so it can carry a part away from where the
        // pose put it but never away from its link.
        float SpringStep(int i, float target, float dt)
        {
            var sp = D.Springs[i];
            if (!spInit[i])
            {
                spInit[i] = true;
                spPrev[i] = target; spOff[i] = 0f; spVel[i] = 0f;
                return target;
            }
            if (dt > 0f)
            {
                float step = Mathf.Min(dt, SpringDt);
                // The pose moved by the difference in rotation terms; the off moves the opposite
                // way relative to it, so that it decays to the pose rather than growing away from it.
                float off = spOff[i] - sp[2] * DeltaAngle(spPrev[i], target);
                float v = spVel[i];
                // sp[0] is the frequency in Hz and sp[1] the damping ratio; 1 settles without
                // overshoot.
                float w = Tau2 * sp[0];
                // Semi-implicit Euler: velocity first, then offset from the new velocity, which is
                // stable at the 0.05 s cap.
                v += (-w * w * off - 2f * sp[1] * w * v) * step;
                off += v * step;
                float lim = sp[3];
                if (off > lim || off < -lim)
                {
                    // Hitting the limit drops the velocity, so the part rests against the bound
                    // instead of bouncing off it.
                    off = Mathf.Clamp(off, -lim, lim);
                    v = 0f;
                }
                spOff[i] = off; spVel[i] = v;
            }
            spPrev[i] = target;
            return target + spOff[i];
        }

        /// <summary>
        /// Carry the clip's root displacement, rotation, scale and opacity, and the body's Turn,
        /// about Stand's feet onto every part and every live ghost.
        /// </summary>
        void Bake(bool hasClip, int clip, float aimDir)
        {
            float px = 0f, py = 0f, phi = 0f, sc = 1f, opS = 1f;
            if (hasClip)
            {
                px = ClipValue(12); py = ClipValue(13); phi = ClipValue(14); sc = ClipValue(15); opS = ClipValue(16);

                // An aligned clip's root offset is keyed along the aim.
                if (D.ClipList[clip].Align)
                {
                    float ax, ay;
                    Rot(px, py, aimDir, out ax, out ay);
                    px = ax; py = ay;
                }
                float qx, qy;
                // The root offset is turned by the body's Turn too, so the clip's motion follows a
                // turned body.
                Rot(px, py, Turn, out qx, out qy);
                px = qx; py = qy;
            }
            phi += Turn;
            float co = Mathf.Cos(phi * Mathf.Deg2Rad), si = Mathf.Sin(phi * Mathf.Deg2Rad);
            for (int i = 0; i < n; i++)
            {
                float x = X[i], y = Y[i];
                X[i] = px + sc * (x * co - y * si);
                Y[i] = py + sc * (x * si + y * co);
                A[i] += phi;
                SX[i] *= sc; SY[i] *= sc;
                // Opacity is clamped only here, so sums and products before Bake can leave [0, 1].
                Alpha[i] = Mathf.Clamp01(Alpha[i] * opS);
            }

            for (int s = 0; s < 2; s++)
                for (int k = 0; k < Slots; k++)
                {
                    int gi = s * Slots + k;
                    if (GhostAlpha[gi] <= 0f) continue;
                    int b = gi * n;
                    var gp = D.GhostParts[s];
                    for (int q = 0; q < gp.Length; q++)
                    {
                        int p = gp[q];
                        float x = GhostX[b + p], y = GhostY[b + p];
                        GhostX[b + p] = px + sc * (x * co - y * si);
                        GhostY[b + p] = py + sc * (x * si + y * co);
                        GhostA[b + p] += phi;
                    }
                }

            // RootScale is overwritten with the clip scale, or 1 without a clip, so any value set
            // before Solve is replaced.
            RootX = px; RootY = py; RootTurn = phi; RootScale = sc;
        }

        // --- blend -----------------------------------------------------------------------------------

        /// <summary>
        /// A new pose eases in from what is showing rather than snapping: eased so it lands with no
        /// discontinuity, and length zero means the old snap.
        /// </summary>
        void Blend(float len)
        {
            blendT += Mathf.Max(0f, Dt);
            // f is the share of the old frame still shown: 1 at the start, falling along
            // smoothstep to 0 at len seconds.
            float f = len > 1e-4f ? 1f - EaseBy(4, Mathf.Clamp01(blendT / len)) : 0f;
            if (f <= 0f) { blending = false; return; }
            for (int i = 0; i < n; i++)
            {
                X[i] += (snX[i] - X[i]) * f;
                Y[i] += (snY[i] - Y[i]) * f;
                // Angles blend along the shortest way round, so 350° to 10° passes through 0°
                // instead of 180°.
                A[i] += DeltaAngle(A[i], snA[i]) * f;
                SX[i] += (snSX[i] - SX[i]) * f;
                SY[i] += (snSY[i] - SY[i]) * f;
                Alpha[i] += (snAl[i] - Alpha[i]) * f;
            }
        }

        // --- arms ---------------------------------------------------------------------------------

        // Solved in world space from the shoulder, because a strike targets a point in the world;
        // Solve writes each arm back relative to its parent. Two-bone IK, elbows down, always solvable
        // (the reach is clamped short of full extension).
        void IdleArm(int side, out float u0, out float l0)
        {
            var p = side == 0 ? D.Idle.Front : D.Idle.Back;
            if (p.Set) { u0 = p.Upper; l0 = p.Lower; }
            else { u0 = -95f; l0 = -80f; }
        }

        void ArmPose(int side, float sx, float sy, float frame,
            float k, float w, float g, float r, bool hasClip, float aimDir, out float up, out float lo)
        {
            // Without a set idle arm, both segments hang close to straight down at -95° and -80°
            // in world angle.
            IdleArm(side, out float u0, out float l0);

            // Breathing plays under any pose.
            float phase = 0.25f * side;
            // The back arm's breath runs a quarter cycle behind the front one, so the two arms do
            // not move in step.
            up = u0 + frame + 2f * Mathf.Sin(Tau2 * (0.3f * T + phase));
            lo = l0 + frame + 3f * Mathf.Sin(Tau2 * (0.3f * T + 0.1f + phase));
            float upperLen = D.Length[D.Upper[side]], lowerLen = D.Length[D.Lower[side]];

            if (hasClip)
            {
                float au, al, bu, bl;
                KeyArm(cK0, side, up, lo, frame, aimDir, out au, out al);
                KeyArm(cK1, side, up, lo, frame, aimDir, out bu, out bl);
                up = Lerp(au, bu, cE);
                lo = Lerp(al, bl, cE);
            }
            else
            {
                if (g > 0f && D.Gesture != null)
                {
                    var gp = side == 0 ? D.Gesture.Front : D.Gesture.Back;
                    if (gp.Set)
                    {
                        up = LerpAngle(up, gp.Upper + frame, g);
                        lo = LerpAngle(lo, gp.Lower + frame, g);
                    }
                }
                if (side == 0)
                {
                    if (w > 0f)
                    {
                        up = LerpAngle(up, D.ChamberUpper + frame, w);
                        lo = LerpAngle(lo, D.ChamberLower + frame, w);
                    }
                    if (k > 0f)
                    {
                        // Pull the point the fist was about to hit back by the fist's own length,
                        // so that the fist itself lands on the target.
                        float curTx = sx + upperLen * Mathf.Cos(up * Mathf.Deg2Rad)
                                    + lowerLen * Mathf.Cos(lo * Mathf.Deg2Rad);
                        float curTy = sy + upperLen * Mathf.Sin(up * Mathf.Deg2Rad)
                                    + lowerLen * Mathf.Sin(lo * Mathf.Deg2Rad);
                        float txv = Target.x, tyv = Target.y;
                        float ddx = txv - sx, ddy = tyv - sy;
                        float dlen = Mathf.Max(1e-4f, Mathf.Sqrt(ddx * ddx + ddy * ddy));
                        float reach = D.Length[D.Fist[0]];
                        // With a target 100 units off and a 12-unit fist, the wrist aims 88 units
                        // along the same line.
                        txv -= ddx / dlen * reach;
                        tyv -= ddy / dlen * reach;
                        // The wrist point moves from where the chambered arm points to the target
                        // as k rises, rather than blending angles straight away.
                        float atx = Lerp(curTx, txv, k), aty = Lerp(curTy, tyv, k);
                        float su, sl;
                        Ik(sx, sy, atx, aty, upperLen, lowerLen, out su, out sl);
                        up = LerpAngle(up, su, k);
                        lo = LerpAngle(lo, sl, k);
                    }
                }
                else if (D.HasStrikeBack)
                {
                    // The other hand comes up and stays there through the windup and the hit alike.
                    float held = Mathf.Max(k, w);
                    if (held > 0f)
                    {
                        up = LerpAngle(up, D.StrikeBackUpper + frame, held);
                        lo = LerpAngle(lo, D.StrikeBackLower + frame, held);
                    }
                }
            }

            // A rush is a jab cycle: each fist reaches along the rush direction, wavering
            // sideways about the travel line.
            if (r > 0f)
            {
                float tx, ty;
                JabTarget(side, sx, sy, -1, out tx, out ty);
                float su, sl;
                Ik(sx, sy, tx, ty, upperLen, lowerLen, out su, out sl);
                up = LerpAngle(up, su, r);
                lo = LerpAngle(lo, sl, r);
            }
        }

        /// <summary>
        /// Where a fist aims on a jab: with peak below zero it follows the cycle now, otherwise it
        /// is land number peak at full reach. The lateral waver is seeded per land and side, so it
        /// repeats.
        /// </summary>
        void JabTarget(int side, float sx, float sy, int peak, out float jx, out float jy)
        {
            var st = D.Style;
            float upperLen = D.Length[D.Upper[side]], lowerLen = D.Length[D.Lower[side]];
            // The back arm's cycle is half a land behind the front one, so the fists alternate.
            float arrival = PoseTime * st.RushRate + 0.5f * side;
            int j; float e;
            if (peak < 0)
            {
                j = Mathf.FloorToInt(arrival);
                e = JabExt(arrival - j);
            }
            else { j = peak; e = 1f; }
            float lat = JabNoise(j, side);
            float fx = RushDir.x, fy = RushDir.y;
            float lx = -fy, ly = fx;
            // Reach runs from 30% of the arm at rest up to 95% at full extension, scaled by
            // RushReach.
            float reach = (upperLen + lowerLen) * st.RushReach * (0.3f + 0.65f * e);
            float sway = st.RushSpread * lat * e;
            jx = sx + fx * reach + lx * sway;
            jy = sy + fy * reach + ly * sway;
        }

        /// <summary>
        /// Afterimages of the last lands: each ghost arm sits at its land's full reach and fades
        /// over its life. Keyed off the land index, so each ghost stays where its land was.
        /// </summary>
        void Ghosts(float r)
        {
            var st = D.Style;
            for (int s = 0; s < 2; s++)
            {
                if (!D.HasArm[s]) continue;
                int up0 = D.Upper[s];
                float sx = X[up0], sy = Y[up0];
                float upperLen = D.Length[up0], lowerLen = D.Length[D.Lower[s]];
                float arrival = PoseTime * st.RushRate + 0.5f * s;
                // This is the latest land whose peak has already passed; slot k holds the land k
                // before it.
                int j0 = Mathf.FloorToInt(arrival - JabPeak);
                for (int k = 0; k < Slots; k++)
                {
                    int j = j0 - k;
                    // Age is in seconds since that land peaked; RushRate is lands per second.
                    float age = (arrival - (j + JabPeak)) / st.RushRate;
                    int slot = s * Slots + k;
                    if (j < 0 || age < 0 || age >= st.GhostLife)
                    {
                        GhostAlpha[slot] = 0f;
                        continue;
                    }
                    // A ghost starts at GhostAlpha and fades straight down to 0 over GhostLife
                    // seconds, also scaled by the rush weight.
                    GhostAlpha[slot] = st.GhostAlpha * (1f - age / st.GhostLife) * r;

                    JabTarget(s, sx, sy, j, out float jx, out float jy);
                    Ik(sx, sy, jx, jy, upperLen, lowerLen, out float su, out float sl);

                    float fex = sx + upperLen * Mathf.Cos(su * Mathf.Deg2Rad);
                    float fey = sy + upperLen * Mathf.Sin(su * Mathf.Deg2Rad);
                    int b = slot * n;
                    foreach (int p in D.GhostParts[s])
                    {
                        // The forearm ghost pivots at the IK elbow; every later chain part is
                        // placed from its ghost parent, so GhostParts must list the forearm before
                        // its children.
                        if (p == D.Lower[s])
                        {
                            GhostX[b + p] = fex;
                            GhostY[b + p] = fey;
                            GhostA[b + p] = sl - D.Bone[p];
                        }
                        else
                        {
                            int pa = D.Parts[p].Parent;
                            // The ghost parent's own angle is what a chain part is rotated by.
                            float pAngle = GhostA[b + pa];
                            float qx, qy;
                            Rot(D.Parts[p].PivotX - D.Parts[pa].PivotX,
                                D.Parts[p].PivotY - D.Parts[pa].PivotY, pAngle, out qx, out qy);
                            GhostX[b + p] = GhostX[b + pa] + qx;
                            GhostY[b + p] = GhostY[b + pa] + qy;
                            // Chain parts past the forearm keep the relative angle they have in
                            // the live pose.
                            GhostA[b + p] = GhostA[b + pa] + (A[p] - A[pa]);
                        }
                    }
                }
            }
        }

        /// <summary>Two-bone IK toward a target, upper segment from the shoulder. Elbows down.</summary>
        internal static void Ik(float sx, float sy, float tx, float ty, float a, float b,
            out float upper, out float lower)
        {
            float dx = tx - sx, dy = ty - sy;
            // The distance is clamped between |a - b| and 99.9% of a + b, so the cosine stays in
            // range and the arm never locks straight.
            float reach = Mathf.Clamp(Mathf.Sqrt(dx * dx + dy * dy), Mathf.Abs(a - b) + 1e-4f, (a + b) * 0.999f);
            float toTarget = Mathf.Atan2(dy, dx);
            float cos = Mathf.Clamp((a * a + reach * reach - b * b) / (2f * a * reach), -1f, 1f);
            // Taking the negative angle sets the elbow bend to one fixed side.
            float uw = toTarget - Mathf.Acos(cos);
            float ex = sx + a * Mathf.Cos(uw), ey = sy + a * Mathf.Sin(uw);
            float fx = sx + reach * Mathf.Cos(toTarget), fy = sy + reach * Mathf.Sin(toTarget);
            upper = uw * Mathf.Rad2Deg;
            lower = Mathf.Atan2(fy - ey, fx - ex) * Mathf.Rad2Deg;
        }

        // A repeatable value in about (-1, 1) for jab j, seeded by land and side only.
        internal static float JabNoise(int j, int side)
        {
            unchecked
            {
                // Only the land index and side feed the hash, so a land's waver is the same each
                // time it is asked for, which lets ghosts match the fist that made them.
                uint h = (uint)(j * 73856093) ^ (uint)(side * 19349663 + (int)2654435761);
                h = (h ^ (h >> 13)) * 1540483477u;
                h = (h ^ (h >> 15)) >> 8;
                // The top 16 bits of the shifted hash map onto [-1, 1].
                return ((h & 0xFFFF) / 65535f) * 2f - 1f;
            }
        }

        // 0 linear, 1 ease-in, 2 ease-out, 3 ease-in-out (all quadratic), 4 smoothstep,
        // 5 overshoot (backOut), anything else snap.
        internal static float EaseBy(int kind, float x)
        {
            switch (kind)
            {
                case 0: return x;
                case 1: return x * x;
                case 2: { float o = 1f - x; return 1f - o * o; }
                case 3: return x < 0.5f ? 2f * x * x : 1f - 2f * (1f - x) * (1f - x);
                case 4: return x * x * (3f - 2f * x);
                // The constants set backOut's overshoot to about 10% before it settles at 1.
                case 5: { float cc = x - 1f; return 1f + 2.70158f * cc * cc * cc + 1.70158f * cc * cc; }
                default: return x < 1f ? 0f : 1f;   // snap
            }
        }

        // --- strike phases --------------------------------------------------------------------------

        // Rising after the windup, full through the hit, eased away after it.
        internal static float StrikeEnv(float u, float windup)
        {
            if (u < windup) return 0f;
            // A windup at 0.3 still leaves 0.1 of the clock for the rise, since windup is clamped
            // to at most 0.3.
            if (u < 0.40f) return EaseBy(4, (u - windup) / (0.40f - windup));
            if (u < 0.56f) return 1f;
            // Hit is held from 0.40 to 0.56, then eased out over the rest.
            return 1f - EaseBy(3, (u - 0.56f) / 0.44f);
        }

        internal static float WindupEnv(float u, float windup)
        {
            if (windup <= 0f) return 0f;
            if (u < windup) return EaseBy(2, u / windup);
            // The windup falls away over 0.12 after it peaks, overlapping the strike's rise.
            if (u < windup + 0.12f) return 1f - EaseBy(1, (u - windup) / 0.12f);
            return 0f;
        }

        internal static float StrikeBump(float u)
        {
            // One half sine over 0.40–0.62 peaks at 0.51, inside the held hit.
            return u >= 0.40f && u < 0.62f ? Mathf.Sin(Mathf.PI * (u - 0.40f) / 0.22f) : 0f;
        }

        internal static float GestureEnv(float u)
        {
            if (u < 0.25f) return Ease(u / 0.25f);
            if (u < 0.65f) return 1f;
            return 1f - Ease((u - 0.65f) / 0.35f);
        }

        /// <summary>
        /// One land's extension over its phase ph: rising over the first 0.3, held to 0.42, and
        /// drawn back over the rest.
        /// </summary>
        internal static float JabExt(float ph)
        {
            // Cubic ease-out: the fist snaps out fast and slows into full reach.
            if (ph < 0.3f) { float q = 1f - ph / 0.3f; return 1f - q * q * q; }
            if (ph < 0.42f) return 1f;
            return 1f - EaseBy(4, (ph - 0.42f) / 0.58f);
        }

        static float Ease(float x) { float o = 1f - x; return 1f - o * o; }
        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        /// <summary>Signed shortest angle from a to b, in degrees.</summary>
        internal static float DeltaAngle(float a, float b)
        {
            // C# % keeps the sign of the dividend, so negatives are brought into [0, 360) before
            // folding to (-180, 180].
            float d = (b - a) % 360f;
            if (d < 0f) d += 360f;
            if (d > 180f) d -= 360f;
            return d;
        }
        static float LerpAngle(float a, float b, float t) { return a + DeltaAngle(a, b) * Mathf.Clamp01(t); }

        static void Rot(float x, float y, float deg, out float rx, out float ry)
        {
            float co = Mathf.Cos(deg * Mathf.Deg2Rad), si = Mathf.Sin(deg * Mathf.Deg2Rad);
            rx = x * co - y * si;
            ry = x * si + y * co;
        }

        /// <summary>A part-space point carried into this frame's world: the body's turn, scale and place, no more.</summary>
        internal Vector2 BakePoint(float x, float y)
        {
            float co = Mathf.Cos(RootTurn * Mathf.Deg2Rad), si = Mathf.Sin(RootTurn * Mathf.Deg2Rad);
            return new Vector2(RootX + RootScale * (x * co - y * si), RootY + RootScale * (x * si + y * co));
        }

        /// <summary>
        /// The fist's tip, posed and carried like everything else; the chest point for a design
        /// without that arm.
        /// </summary>
        internal Vector2 FistTip(int side)
        {
            // With no arm, the chest point goes through the same root turn, scale and position.
            if (!D.HasArm[side]) return BakePoint(D.Style.ChestX, D.Style.ChestY);
            int f = D.Fist[side];
            var p = D.Parts[f];
            // A[f] is already baked, so only the pivot-to-tip offset needs scaling by RootScale
            // here.
            Rot((p.TipX - p.PivotX) * RootScale, (p.TipY - p.PivotY) * RootScale, A[f], out float jx, out float jy);
            return new Vector2(X[f] + jx, Y[f] + jy);
        }
    }
}
