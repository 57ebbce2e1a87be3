/*
 * Draws a time-stop screen effect: a circle centred on a player that grows until it covers the
 * view, holds, then collapses, drawn after the main camera with a blend that inverts the picture,
 * or a tinted overlay if only Sprites/Default is found. Begin starts or resumes the growth, and
 * Tick, called each frame, advances the phase on unscaled time, sets the radius and calls Draw,
 * which keeps two child cameras of the main camera and the disk and ring meshes up to date. Camera
 * callbacks, hooked once, draw the meshes after the negative camera renders, switch sRGB writes
 * around that draw, and read back pixels to decide whether tints are given raw or linear. Lift
 * moves the caster's Stand renderers to a layer and sorting order that the lift camera draws over
 * the negative, and Unlift restores the saved values. All state is static and shared between the
 * per-frame calls and the callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace StandverseCards.Core
{
    internal static class TimeStopLook
    {
        /// <summary>
        /// Growth waits SphereAt seconds and then takes SphereSecs, both multiplied by growScale;
        /// CollapseSecs is the remaining time at which a running stop starts to collapse, and
        /// EarlyCollapseSecs is used when it ends early.
        /// </summary>
        internal const float SphereAt = 0.24f;
        internal const float SphereSecs = 0.42f;
        internal const float CollapseSecs = 0.3f;
        internal const float EarlyCollapseSecs = 0.22f;
        /// <summary>
        /// Lifted renderers get sorting orders LiftBase to LiftBase + LiftSpan, and Lift and Unlift
        /// treat a renderer in that range on the mostFront layer as lifted.
        /// </summary>
        private const int LiftBase = 30910;
        private const int LiftSpan = 80;
        /// <summary>
        /// The lift camera renders only this GameObject layer, and the helper cameras' own
        /// GameObjects are put on it too.
        /// </summary>
        private const int LookLayer = 30;
        private const int Segments = 96;
        /// <summary>
        /// World units added to the covering radius, so the circle's edge lies past the farthest
        /// screen corner.
        /// </summary>
        private const float CoverMargin = 1.5f;
        /// <summary>
        /// Probe settings: an 8 by 8 pixel read, at most 8 frames of tries, at least 24 usable
        /// channel samples, only once the radius is at least 3, and channels whose two predictions
        /// differ by under 0.06 are ignored.
        /// </summary>
        private const int ProbeSize = 8;
        private const int ProbeMaxTries = 8;
        private const int ProbeMinSamples = 24;
        private const float ProbeMinRadius = 3f;
        private const float ProbeMinGap = 0.06f;

        private static readonly Color BaseCore = new Color(0.7f, 0.34f, 0.78f, 1f);
        private static readonly Color BaseRim = new Color(0.18f, 0.58f, 0.62f, 1f);
        private static readonly Color LensTint = new Color(0.36f, 0.66f, 0.72f, 1f);

        private static Player center;
        /// <summary>
        /// Last known centre; it keeps the old position once the player dies or the centre is
        /// cleared.
        /// </summary>
        private static Vector2 lastCenter;
        private static Phase phase = Phase.Off;
        /// <summary>
        /// Start time of the current phase; for Grow it may be set back in time so growth resumes
        /// part way through.
        /// </summary>
        private static float phaseAt;
        private static float collapseFrom;
        private static float collapseSecs;
        private static float radius;
        /// <summary>
        /// Speeds up the delay and growth for short stops, from 0.25 to 1.
        /// </summary>
        private static float growScale = 1f;
        private static Color core = BaseCore;
        private static Color rim = BaseRim;
        private static Color edge = new Color(0.76f, 0.64f, 0.34f, 1f);
        private static Camera negCam;
        private static Camera liftCam;
        /// <summary>
        /// Set by Draw and read by the camera callbacks later in the same frame.
        /// </summary>
        private static bool drawNeg;
        private static bool drawEdge;
        private static Matrix4x4 diskM;
        private static Matrix4x4 ringM;
        private static Mesh disk;
        private static Mesh ring;
        private static Material negMat;
        private static Material edgeMat;
        /// <summary>
        /// MakeMaterials runs once; if it finds no shader the materials stay null and Ensure
        /// returns false from then on.
        /// </summary>
        private static bool matsTried;
        /// <summary>
        /// True only when the inverting shader was found; the probe, the sRGB switch and the lift
        /// all depend on it.
        /// </summary>
        private static bool inverting;
        private static bool hooked;
        /// <summary>
        /// Unknown until a probe decides, or until the first draw in a gamma project sets Raw.
        /// </summary>
        private static BlendSpace space = BlendSpace.Unknown;
        private static int probeTries;
        private static Texture2D probeTex;
        /// <summary>
        /// forcedRaw marks that sRGB writes are switched off, and savedSRGB holds the value to put
        /// back.
        /// </summary>
        private static bool forcedRaw;
        private static bool savedSRGB = true;
        /// <summary>
        /// int.MinValue means the sorting layer id has not been looked up yet.
        /// </summary>
        private static int mostFront = int.MinValue;
        private static StandSpirit lifted;
        /// <summary>
        /// Sorting layer, order and GameObject layer of each renderer before it was lifted, used by
        /// Unlift to put them back.
        /// </summary>
        private static readonly Dictionary<Renderer, Sort> Natural = new Dictionary<Renderer, Sort>();
        /// <summary>
        /// Index 0 is the disk's centre vertex and indices 1 to Segments are its rim.
        /// </summary>
        private static readonly Color[] DiskColors = new Color[Segments + 1];
        /// <summary>
        /// Radial offsets of the ring's six bands from the radius, scaled down for small circles in
        /// UpdateRing.
        /// </summary>
        private static readonly float[] EdgeOff = new float[] { -1.1f, -0.5f, -0.14f, -0.05f, 0.05f, 0.16f };
        /// <summary>
        /// Allocated on the first UpdateRing; null makes the next call rebuild the ring's vertices
        /// and triangles.
        /// </summary>
        private static Vector3[] ringV;
        private static Color[] ringC;

        /// <summary>
        /// Raw means the blend works on the stored, encoded values; Linear means it works on linear
        /// values, so tints go through Color.linear.
        /// </summary>
        private enum BlendSpace
        {
            Unknown = 0,
            Raw = 1,
            Linear = 2,
        }

        private enum Phase
        {
            Off = 0,
            Grow = 1,
            Hold = 2,
            Collapse = 3,
        }

        private struct Sort
        {
            public int Layer;
            public int Order;
            public int GoLayer;
        }

        /// <summary>
        /// Colours are updated on every call, even while growing or holding. seconds sets
        /// growScale: 1.06 gives (1.06 - 0.3 - 0.1) / 0.66 = 1, while 0.5 gives 0.15, clamped up to
        /// 0.25, so a short stop fills the screen sooner.
        /// </summary>
        internal static void Begin(Player caster, Color stopColor, float seconds)
        {
            if (caster != null)
            {
                SetCenter(caster);
            }

            growScale = Mathf.Clamp((seconds - CollapseSecs - 0.1f) / 0.66f, 0.25f, 1f);
            core = Color.Lerp(BaseCore, stopColor, 0.1f);
            rim = Color.Lerp(BaseRim, stopColor, 0.06f);
            edge = Mid(stopColor);
            if (phase == Phase.Grow || phase == Phase.Hold)
            {
                return;
            }

            float now = Time.unscaledTime;
            if (phase == Phase.Collapse && radius > 0.01f)
            {
                // Resume growing from the size the collapsing circle had reached.
                float progress = Mathf.Pow(Mathf.Clamp01(radius / Mathf.Max(1f, Cover(lastCenter))), 0.625f);
                phase = Phase.Grow;
                // progress undoes Tick's curve radius = cover * grown^1.6, since grown = (radius /
                // cover)^0.625. A circle at half cover gives 0.5^0.625 ≈ 0.65, so with growScale 1
                // phaseAt is moved back by 0.24 + 0.42 * 0.65 ≈ 0.51 seconds and the next Tick
                // carries on from that size.
                phaseAt = now - (SphereAt + SphereSecs * progress) * growScale;
                return;
            }

            // Fresh start: the circle grows from zero after the SphereAt delay.
            phase = Phase.Grow;
            phaseAt = now;
            radius = 0f;
        }

        /// <summary>
        /// Called each frame. A new caster takes over the centre except during a collapse, and Draw
        /// runs even when Off, so the cameras get switched off and renderers unlifted.
        /// </summary>
        internal static void Tick(bool active, Player caster, float remaining, float strength, bool hidden)
        {
            float now = Time.unscaledTime;
            if (active && caster != null && caster != center && phase != Phase.Collapse)
            {
                SetCenter(caster);
            }

            // The centre follows the player only while alive; after that the circle stays where it
            // last was.
            if (center != null && center.data != null && !center.data.dead)
            {
                lastCenter = CenterOf(center);
            }

            // remaining is divided by the time scale to get unscaled seconds, with 0.05 as the
            // lowest divisor: 0.1 left at time scale 0.25 gives 0.4, still above CollapseSecs,
            // while 0.1 at 0.5 gives 0.2 and starts the collapse.
            float left = remaining / Mathf.Max(0.05f, Time.timeScale);
            if (!active && (phase == Phase.Grow || phase == Phase.Hold))
            {
                // Deactivated while growing or holding: collapse quickly over EarlyCollapseSecs.
                Collapse(now, EarlyCollapseSecs);
            }
            else if (active && left <= CollapseSecs &&
                     (phase == Phase.Hold || (phase == Phase.Grow && radius > 0.01f)))
            {
                // Near the natural end the collapse lasts for the time that is left, at least 0.08
                // seconds; a Grow still in its delay has no radius and is not collapsed here.
                Collapse(now, Mathf.Max(0.08f, left));
            }

            float cover = Cover(lastCenter);
            switch (phase)
            {
                case Phase.Grow:
                {
                    // grown goes from 0 at the end of the delay to 1 when growth is done: with
                    // growScale 1, 0 at 0.24 s and 1 at 0.66 s. The power 1.6 starts slowly, so
                    // halfway gives 0.5^1.6 ≈ 0.33 of cover.
                    float grown = ((now - phaseAt) / growScale - SphereAt) / SphereSecs;
                    radius = grown <= 0f ? 0f : cover * Mathf.Pow(Mathf.Clamp01(grown), 1.6f);
                    if (grown >= 1f)
                    {
                        phase = Phase.Hold;
                    }

                    break;
                }
                case Phase.Hold:
                    // Follows the covering radius each frame, since the camera or centre may move.
                    radius = cover;
                    break;
                case Phase.Collapse:
                {
                    // Shrinks linearly from collapseFrom to zero over collapseSecs, then Stop
                    // clears the centre and unlifts.
                    float shrunk = Mathf.Clamp01((now - phaseAt) / Mathf.Max(0.01f, collapseSecs));
                    radius = collapseFrom * (1f - shrunk);
                    if (shrunk >= 1f)
                    {
                        Stop();
                    }

                    break;
                }
            }

            Draw(strength, hidden);
        }

        /// <summary>
        /// Ends the effect at once; drawing with hidden set turns off both helper cameras.
        /// </summary>
        internal static void Release()
        {
            Stop();
            Draw(0f, true);
        }

        /// <summary>
        /// Leaves the cameras as they are; the next Draw sees Off and turns them off.
        /// </summary>
        private static void Stop()
        {
            phase = Phase.Off;
            radius = 0f;
            center = null;
            Unlift();
        }

        /// <summary>
        /// A circle too small to see just stops. The starting radius is capped at the current cover
        /// so the shrink does not begin off screen.
        /// </summary>
        private static void Collapse(float now, float secs)
        {
            if (radius <= 0.01f)
            {
                Stop();
                return;
            }

            phase = Phase.Collapse;
            phaseAt = now;
            collapseSecs = secs;
            collapseFrom = Mathf.Min(radius, Cover(lastCenter));
        }

        /// <summary>
        /// A change of centre unlifts the old Stand first; Lift then picks up the new one's
        /// renderers.
        /// </summary>
        private static void SetCenter(Player p)
        {
            if (center != p)
            {
                Unlift();
            }

            center = p;
            lastCenter = CenterOf(p);
        }

        /// <summary>
        /// A visible player is centred 0.2 units above its position; otherwise the camera's
        /// position is used, or the last centre if there is no camera.
        /// </summary>
        private static Vector2 CenterOf(Player p)
        {
            if (p != null && BodyVisibility.Visible(p))
            {
                return (Vector2)p.transform.position + Vector2.up * 0.2f;
            }

            Camera cam = Cam();
            if (cam == null)
            {
                return lastCenter;
            }

            return cam.transform.position;
        }

        /// <summary>
        /// Distance from the point to the farthest corner of the view, plus the margin, so a circle
        /// there covers the screen. Orthographic size 10 at aspect 16/9 gives half width 17.78, so
        /// at the camera's own position sqrt(17.78² + 10²) ≈ 20.4, plus 1.5. Perspective cameras
        /// use a half height of 30, and with no camera the result is 60.
        /// </summary>
        private static float Cover(Vector2 at)
        {
            Camera cam = Cam();
            if (cam == null)
            {
                return 60f;
            }

            float halfHeight = cam.orthographic ? cam.orthographicSize : 30f;
            float halfWidth = halfHeight * Mathf.Max(0.5f, cam.aspect);
            Vector2 camAt = cam.transform.position;
            float dx = Mathf.Abs(at.x - camAt.x) + halfWidth;
            float dy = Mathf.Abs(at.y - camAt.y) + halfHeight;
            return Mathf.Sqrt(dx * dx + dy * dy) + CoverMargin;
        }

        private static Camera Cam()
        {
            if (MainCam.instance == null)
            {
                return null;
            }

            return MainCam.instance.cam;
        }

        /// <summary>
        /// Edge colour from the stop colour: same hue, saturation times 1.3 kept within 0.35 to
        /// 0.7, value kept within 0.55 to 0.8, and full alpha.
        /// </summary>
        private static Color Mid(Color c)
        {
            float hue, saturation, value;
            Color.RGBToHSV(c, out hue, out saturation, out value);
            Color result = Color.HSVToRGB(hue, Mathf.Clamp(saturation * 1.3f, 0.35f, 0.7f), Mathf.Clamp(value, 0.55f, 0.8f));
            result.a = 1f;
            return result;
        }

        private static void Draw(float strength, bool hidden)
        {
            // Nothing is drawn when Off, when the circle or strength is near zero, when hidden, or
            // when the cameras and materials cannot be made.
            bool show = phase != Phase.Off && radius > 0.01f && strength > 0.001f && !hidden;
            Camera main = show ? Cam() : null;
            if (!show || main == null || !Ensure(main))
            {
                drawNeg = drawEdge = false;
                if (negCam != null)
                {
                    negCam.enabled = false;
                }

                if (liftCam != null)
                {
                    liftCam.enabled = false;
                }

                Unlift();
                return;
            }

            Attach(negCam, main, 0.4f);
            Attach(liftCam, main, 0.5f);
            // Places the meshes just past the near plane for an orthographic camera, or 50 units
            // ahead for a perspective one.
            float z = main.transform.position.z + (main.orthographic ? main.nearClipPlane + 1f : 50f);
            Vector3 at = new Vector3(lastCenter.x, lastCenter.y, z);
            float alpha = Mathf.Clamp01(strength);
            // The disk mesh has radius 1 and is scaled here, while the ring is built at the real
            // radius and drawn unscaled.
            diskM = Matrix4x4.TRS(at, Quaternion.identity, new Vector3(radius, radius, 1f));
            ringM = Matrix4x4.TRS(at, Quaternion.identity, Vector3.one);
            SetDiskColors(alpha);
            drawNeg = true;
            // The edge shows only while growing or collapsing, and not once the circle is within
            // 0.2 of full cover.
            drawEdge = phase != Phase.Hold && radius < Cover(lastCenter) - 0.2f;
            if (drawEdge)
            {
                UpdateRing(radius, alpha);
            }

            negCam.enabled = true;
            // The lift camera only has work to do when the real inversion is drawn.
            liftCam.enabled = inverting;
            Lift();
        }

        /// <summary>
        /// Copies the main camera's projection and viewport; the depth offsets make the negative
        /// camera (+0.4) render after the main one and the lift camera (+0.5) after the negative.
        /// </summary>
        private static void Attach(Camera c, Camera main, float depthAfter)
        {
            if (c.transform.parent != main.transform)
            {
                c.transform.SetParent(main.transform, false);
            }

            c.transform.localPosition = Vector3.zero;
            c.transform.localRotation = Quaternion.identity;
            c.orthographic = main.orthographic;
            c.orthographicSize = main.orthographicSize;
            c.fieldOfView = main.fieldOfView;
            c.nearClipPlane = main.nearClipPlane;
            c.farClipPlane = main.farClipPlane;
            c.rect = main.rect;
            c.depth = main.depth + depthAfter;
        }

        /// <summary>
        /// Returns at once when everything exists. Otherwise it makes the materials if not yet
        /// tried, destroys whichever helper camera is left, builds any missing mesh, remakes both
        /// cameras, and hooks the global camera callbacks once.
        /// </summary>
        private static bool Ensure(Camera cam)
        {
            if (negCam != null && liftCam != null && disk != null && ring != null)
            {
                return true;
            }

            if (!matsTried)
            {
                MakeMaterials();
            }

            if (negMat == null || edgeMat == null)
            {
                return false;
            }

            if (mostFront == int.MinValue)
            {
                mostFront = MostFrontId();
            }

            if (negCam != null)
            {
                UnityEngine.Object.Destroy(negCam.gameObject);
            }

            if (liftCam != null)
            {
                UnityEngine.Object.Destroy(liftCam.gameObject);
            }

            if (disk == null)
            {
                disk = MakeDisk();
            }

            if (ring == null)
            {
                ring = new Mesh { name = "SV_TimeStopEdge" };
                ring.MarkDynamic();
                // A new ring mesh needs its topology built again by UpdateRing.
                ringV = null;
            }

            // The negative camera keeps the main picture (no clear) and renders no objects, so all
            // it shows is what OnPostRender draws. The lift camera clears only depth and renders
            // only LookLayer, putting the lifted Stand over the negative.
            negCam = MakeCam("SV_TimeStopNegativeCam", cam, CameraClearFlags.Nothing, 0);
            liftCam = MakeCam("SV_TimeStopLiftCam", cam, CameraClearFlags.Depth, 1 << LookLayer);
            if (!hooked)
            {
                hooked = true;
                Camera.onPreCull += OnPreCull;
                Camera.onPreRender += OnPreRender;
                Camera.onPostRender += OnPostRender;
            }

            return true;
        }

        private static Camera MakeCam(string name, Camera main, CameraClearFlags clear, int mask)
        {
            GameObject go = new GameObject(name) { layer = LookLayer };
            go.transform.SetParent(main.transform, false);
            Camera cam = go.AddComponent<Camera>();
            cam.clearFlags = clear;
            cam.cullingMask = mask;
            cam.allowHDR = false;
            cam.allowMSAA = false;
            cam.useOcclusionCulling = false;
            cam.renderingPath = RenderingPath.Forward;
            cam.enabled = false;
            return cam;
        }

        private static bool LinearProject
        {
            get { return QualitySettings.activeColorSpace == ColorSpace.Linear; }
        }

        /// <summary>
        /// In a linear project, sRGB writes are switched off around the negative draw until a probe
        /// has confirmed linear blending.
        /// </summary>
        private static bool UseRaw
        {
            get { return LinearProject && inverting && space != BlendSpace.Linear; }
        }

        /// <summary>
        /// Runs before every camera; for any camera other than the negative one it puts back an
        /// sRGB setting left switched off.
        /// </summary>
        private static void OnPreRender(Camera cam)
        {
            try
            {
                if (cam != null && cam == negCam && drawNeg && UseRaw)
                {
                    SetRaw(true);
                }
                else if (forcedRaw)
                {
                    SetRaw(false);
                }
            }
            catch (Exception e)
            {
                StandLog.Warn("ts_srgb", "Time stop look: sRGB switch failed: " + e.Message);
            }
        }

        /// <summary>
        /// The original value is saved only on the first switch-off, so a second call does not
        /// overwrite it with false.
        /// </summary>
        private static void SetRaw(bool on)
        {
            if (on)
            {
                if (!forcedRaw)
                {
                    savedSRGB = GL.sRGBWrite;
                }

                forcedRaw = true;
                GL.sRGBWrite = false;
                return;
            }

            if (!forcedRaw)
            {
                return;
            }

            forcedRaw = false;
            GL.sRGBWrite = savedSRGB;
        }

        /// <summary>
        /// Draws the disk and ring over what is already on screen, after the negative camera has
        /// rendered; the finally block always restores sRGB writes.
        /// </summary>
        private static void OnPostRender(Camera cam)
        {
            if (cam == null || cam != negCam || !drawNeg)
            {
                return;
            }

            bool raw = UseRaw;
            try
            {
                if (raw)
                {
                    SetRaw(true);
                }

                // Probing needs the inversion, an undecided space, tries left, and a circle large
                // enough that the probe patch lies inside it.
                bool probe = inverting && space == BlendSpace.Unknown && probeTries < ProbeMaxTries && radius >= ProbeMinRadius;
                // In a gamma project there is nothing to measure, so Raw is set without a probe.
                if (inverting && space == BlendSpace.Unknown && !LinearProject)
                {
                    space = BlendSpace.Raw;
                }

                // Reads the patch before and after the disk draw so Judge can compare the two
                // against the centre vertex's tint.
                Rect area = probe ? ProbeArea(cam) : default(Rect);
                Color[] before = probe ? Read(area) : null;
                if (negMat.SetPass(0))
                {
                    Graphics.DrawMeshNow(disk, diskM);
                }

                if (before != null)
                {
                    Judge(before, Read(area), DiskColors[0]);
                }

                if (drawEdge && edgeMat.SetPass(0))
                {
                    Graphics.DrawMeshNow(ring, ringM);
                }
            }
            catch (Exception e)
            {
                StandLog.Warn("ts_draw", "Time stop look: draw failed: " + e.Message);
            }
            finally
            {
                if (forcedRaw)
                {
                    SetRaw(false);
                }
            }
        }

        /// <summary>
        /// An 8 by 8 pixel patch around the circle's centre on screen, kept inside the screen.
        /// </summary>
        private static Rect ProbeArea(Camera cam)
        {
            Vector3 screen = cam.WorldToScreenPoint(new Vector3(lastCenter.x, lastCenter.y, cam.transform.position.z + 10f));
            float x = Mathf.Clamp(Mathf.Round(screen.x) - ProbeSize / 2, 0f, Mathf.Max(0f, Screen.width - ProbeSize));
            float y = Mathf.Clamp(Mathf.Round(screen.y) - ProbeSize / 2, 0f, Mathf.Max(0f, Screen.height - ProbeSize));
            return new Rect(x, y, ProbeSize, ProbeSize);
        }

        /// <summary>
        /// Reads from the current render target into a texture made as linear, so no colour
        /// conversion is done on the values read.
        /// </summary>
        private static Color[] Read(Rect area)
        {
            if (probeTex == null)
            {
                probeTex = new Texture2D(ProbeSize, ProbeSize, TextureFormat.RGBA32, false, true);
            }

            probeTex.ReadPixels(area, 0, 0, false);
            return probeTex.GetPixels();
        }

        // Compares the drawn pixels against what raw and linear blending would each have produced.
        private static void Judge(Color[] before, Color[] after, Color tint)
        {
            float errRaw = 0f;
            float errLinear = 0f;
            int samples = 0;
            for (int i = 0; i < before.Length && i < after.Length; i++)
            {
                for (int ch = 0; ch < 3; ch++)
                {
                    float src = tint[ch];
                    float keep = 1f - tint.a;
                    float dst = before[i][ch];
                    float got = after[i][ch];
                    // The negative's blend gives src * (1 - dst) + dst * (1 - alpha). The linear
                    // prediction decodes dst, blends and encodes again: with src 0.3, alpha 1 and
                    // dst 0.5, raw gives 0.15 and linear gives about 0.52.
                    float rawResult = src * (1f - dst) + dst * keep;
                    float linearResult = Enc(src * (1f - Dec(dst)) + Dec(dst) * keep);
                    // Channels where both predictions nearly agree say nothing about the space and
                    // are skipped; the negated test also skips NaN. A patch has at most 64 × 3 =
                    // 192 samples.
                    if (!(Mathf.Abs(rawResult - linearResult) < ProbeMinGap))
                    {
                        samples++;
                        errRaw += (got - rawResult) * (got - rawResult);
                        errLinear += (got - linearResult) * (got - linearResult);
                    }
                }
            }

            probeTries++;
            // Too few samples: try again on a later frame, and after the last try settle on
            // Linear.
            if (samples < ProbeMinSamples)
            {
                if (probeTries >= ProbeMaxTries)
                {
                    Decide(BlendSpace.Linear, samples, errRaw, errLinear, "undecided: the safe linear tints");
                }

                return;
            }

            // On equal error the choice is Raw.
            Decide(errRaw <= errLinear ? BlendSpace.Raw : BlendSpace.Linear, samples, errRaw, errLinear, "measured");
        }

        /// <summary>
        /// Stores the decision and logs it once.
        /// </summary>
        private static void Decide(BlendSpace s, int n, float eRaw, float eLin, string how)
        {
            space = s;
            StandLog.Once("ts_space",
                string.Format("Time stop look: the negative blends in {0} space ({1}; {2} samples, squared error ", s, how, n) +
                string.Format("raw {0:0.###}, linear {1:0.###}; try {2}).", eRaw, eLin, probeTries));
        }

        private static float Enc(float v)
        {
            return Mathf.LinearToGammaSpace(Mathf.Clamp01(v));
        }

        private static float Dec(float v)
        {
            return Mathf.GammaToLinearSpace(Mathf.Clamp01(v));
        }

        /// <summary>
        /// Only a decided Linear space converts the colour; Raw and Unknown pass it unchanged.
        /// </summary>
        private static Color InSpace(Color c)
        {
            if (space != BlendSpace.Linear)
            {
                return c;
            }

            return c.linear;
        }

        /// <summary>
        /// Without Hidden/Internal-Colored it falls back to Sprites/Default, a plain alpha overlay
        /// with inverting false, which turns off probing, the sRGB switch and the lift.
        /// </summary>
        private static void MakeMaterials()
        {
            matsTried = true;
            Shader colored = Shader.Find("Hidden/Internal-Colored");
            if (colored != null)
            {
                negMat = Blend(colored, "SV_TimeStopNegative", BlendMode.OneMinusDstColor, BlendMode.OneMinusSrcAlpha);
                edgeMat = Blend(colored, "SV_TimeStopEdge", BlendMode.SrcAlpha, BlendMode.OneMinusSrcAlpha);
                inverting = true;
                StandLog.Once("ts_negative",
                    "Time stop look: real colour inversion (Hidden/Internal-Colored, Blend OneMinusDstColor) drawn after the graded picture, colour space " +
                    QualitySettings.activeColorSpace.ToString() + ".");
                return;
            }

            Shader sprites = Shader.Find("Sprites/Default");
            if (sprites == null)
            {
                StandLog.Warn("ts_negative_none", "Time stop look: no usable shader (no Hidden/Internal-Colored, no Sprites/Default): no screen effect.");
                return;
            }

            negMat = new Material(sprites) { name = "SV_TimeStopOverlay", renderQueue = 3000 };
            edgeMat = new Material(sprites) { name = "SV_TimeStopEdge", renderQueue = 3000 };
            inverting = false;
            StandLog.Warn("ts_negative_fallback", "Time stop look: Hidden/Internal-Colored not found, a violet-teal overlay stands in for the negative.");
        }

        /// <summary>
        /// Sets the blend factors and draws with no culling, no depth write and ZTest Always, so
        /// the mesh covers everything behind it.
        /// </summary>
        private static Material Blend(Shader sh, string name, BlendMode src, BlendMode dst)
        {
            Material m = new Material(sh) { name = name, hideFlags = HideFlags.DontSave, renderQueue = 3000 };
            m.SetInt("_SrcBlend", (int)src);
            m.SetInt("_DstBlend", (int)dst);
            m.SetInt("_Cull", (int)CullMode.Off);
            m.SetInt("_ZWrite", 0);
            m.SetInt("_ZTest", (int)CompareFunction.Always);
            m.SetColor("_Color", Color.white);
            return m;
        }

        /// <summary>
        /// Uses the sorting layer named MostFront, else the last layer in the list, else 0 when
        /// there are none.
        /// </summary>
        private static int MostFrontId()
        {
            SortingLayer[] layers = SortingLayer.layers;
            if (layers == null || layers.Length == 0)
            {
                return 0;
            }

            foreach (SortingLayer layer in layers)
            {
                if (layer.name == "MostFront")
                {
                    return layer.id;
                }
            }

            return layers[layers.Length - 1].id;
        }

        /// <summary>
        /// A triangle fan of radius 1: vertex 0 is the centre, vertices 1 to 96 the rim, and the
        /// last triangle wraps back to vertex 1. Colours are filled later by SetDiskColors.
        /// </summary>
        private static Mesh MakeDisk()
        {
            Mesh mesh = new Mesh { name = "SV_TimeStopDisk" };
            Vector3[] vertices = new Vector3[Segments + 1];
            int[] triangles = new int[Segments * 3];
            vertices[0] = Vector3.zero;
            for (int i = 0; i < Segments; i++)
            {
                float angle = i * Mathf.PI * 2f / Segments;
                vertices[i + 1] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = i + 1 < Segments ? i + 2 : 1;
            }

            mesh.vertices = vertices;
            mesh.colors = new Color[Segments + 1];
            mesh.triangles = triangles;
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(2f, 2f, 1f));
            return mesh;
        }

        /// <summary>
        /// For the inversion, the tint is multiplied by alpha and alpha is also the amount of
        /// destination removed, so strength 0.5 gives half the effect. The overlay fallback uses
        /// fixed colours at 0.45 alpha.
        /// </summary>
        private static void SetDiskColors(float alpha)
        {
            Color middle, outer;
            if (inverting)
            {
                Color c = InSpace(core);
                Color r = InSpace(rim);
                middle = new Color(c.r * alpha, c.g * alpha, c.b * alpha, alpha);
                outer = new Color(r.r * alpha, r.g * alpha, r.b * alpha, alpha);
            }
            else
            {
                middle = new Color(0.36f, 0.3f, 0.5f, 0.45f * alpha);
                outer = new Color(0.22f, 0.4f, 0.44f, 0.45f * alpha);
            }

            DiskColors[0] = middle;
            for (int i = 1; i <= Segments; i++)
            {
                DiskColors[i] = outer;
            }

            disk.colors = DiskColors;
        }

        /// <summary>
        /// Topology is built once: each of 96 angles has 6 band vertices, and neighbouring angles
        /// and bands form two triangles per cell, 96 × 5 × 2 in all. Vertices go in before
        /// triangles so every index is in range.
        /// </summary>
        private static void UpdateRing(float r, float alpha)
        {
            int bands = EdgeOff.Length;
            if (ringV == null)
            {
                ringV = new Vector3[Segments * bands];
                ringC = new Color[Segments * bands];
                int[] triangles = new int[Segments * (bands - 1) * 6];
                int t = 0;
                for (int i = 0; i < Segments; i++)
                {
                    int next = (i + 1) % Segments;
                    for (int k = 0; k < bands - 1; k++)
                    {
                        int a0 = i * bands + k;
                        int a1 = i * bands + k + 1;
                        int b0 = next * bands + k;
                        int b1 = next * bands + k + 1;
                        triangles[t++] = a0;
                        triangles[t++] = b0;
                        triangles[t++] = a1;
                        triangles[t++] = a1;
                        triangles[t++] = b0;
                        triangles[t++] = b1;
                    }
                }

                ring.vertices = ringV;
                ring.triangles = triangles;
            }

            Color lens = InSpace(LensTint);
            Color rimEdge = InSpace(edge);
            // From inside out: a faint lens tint fading in, then the edge colour at its brightest
            // just inside the radius, fading out just past it.
            Color[] bandColors = new Color[]
            {
                new Color(lens.r, lens.g, lens.b, 0f),
                new Color(lens.r, lens.g, lens.b, 0.2f * alpha),
                new Color(lens.r, lens.g, lens.b, 0.08f * alpha),
                new Color(rimEdge.r, rimEdge.g, rimEdge.b, 0.55f * alpha),
                new Color(rimEdge.r, rimEdge.g, rimEdge.b, 0.3f * alpha),
                new Color(rimEdge.r, rimEdge.g, rimEdge.b, 0f),
            };
            for (int i = 0; i < Segments; i++)
            {
                float angle = i * Mathf.PI * 2f / Segments;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                for (int k = 0; k < bands; k++)
                {
                    // Offsets shrink by r / 1.5 for small circles and never go below zero: at r =
                    // 0.75 they are halved, so the innermost band sits at 0.75 - 0.55 = 0.2.
                    float at = Mathf.Max(0f, r + EdgeOff[k] * Mathf.Clamp01(r / 1.5f));
                    ringV[i * bands + k] = new Vector3(cos * at, sin * at, 0f);
                    ringC[i * bands + k] = bandColors[k];
                }
            }

            ring.vertices = ringV;
            ring.colors = ringC;
            // The outermost band is at r + 0.16, so bounds of r + 1 contain the whole ring.
            float extent = r + 1f;
            ring.bounds = new Bounds(Vector3.zero, new Vector3(extent * 2f, extent * 2f, 1f));
        }

        /// <summary>
        /// Before a helper camera culls, it is matched to the main camera again; before the lift or
        /// main camera renders, the lift is applied again.
        /// </summary>
        private static void OnPreCull(Camera cam)
        {
            try
            {
                if (phase == Phase.Off || cam == null || negCam == null || liftCam == null)
                {
                    return;
                }

                Camera main = Cam();
                if (main != null && cam == negCam)
                {
                    Attach(negCam, main, 0.4f);
                }

                if (main != null && cam == liftCam)
                {
                    Attach(liftCam, main, 0.5f);
                }

                if (cam == liftCam || cam == main)
                {
                    Lift();
                }
            }
            catch (Exception e)
            {
                StandLog.Warn("ts_lift", "Time stop look: Stand lift failed: " + e.Message);
            }
        }

        // Moves the caster's Stand renderers above the negative so it keeps its real colours.
        private static void Lift()
        {
            // Lifting only matters while the real negative is drawn.
            if (!inverting || !drawNeg)
            {
                return;
            }

            StandSpirit spirit = center != null ? StandSpirit.Of(center) : null;
            if (spirit != lifted)
            {
                Unlift();
            }

            if (spirit == null)
            {
                return;
            }

            Renderer[] renderers = spirit.StopLookRenderers();
            if (renderers == null || renderers.Length == 0)
            {
                return;
            }

            lifted = spirit;
            int lowest = int.MaxValue;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                if (r == null)
                {
                    continue;
                }

                // A renderer already in the lifted range must not have its lifted sorting recorded
                // as its natural one.
                bool alreadyLifted = r.gameObject.layer == LookLayer && r.sortingLayerID == mostFront &&
                                     r.sortingOrder >= LiftBase && r.sortingOrder <= LiftBase + LiftSpan;
                Sort natural;
                // First sighting records its current values; later, if it is not in the lifted
                // state, sorting layer and order are read again while the GameObject layer stays
                // as first recorded.
                if (!Natural.TryGetValue(r, out natural))
                {
                    natural = new Sort { Layer = r.sortingLayerID, Order = r.sortingOrder, GoLayer = r.gameObject.layer };
                }
                else if (!alreadyLifted)
                {
                    natural.Layer = r.sortingLayerID;
                    natural.Order = r.sortingOrder;
                }

                Natural[r] = natural;
                lowest = Mathf.Min(lowest, natural.Order);
            }

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                if (r == null)
                {
                    continue;
                }

                r.gameObject.layer = LookLayer;
                r.sortingLayerID = mostFront;
                // Keeps the Stand's parts in their natural relative order, clamped into the span:
                // natural orders 5, 7 and 12 become 30910, 30912 and 30917.
                r.sortingOrder = LiftBase + Mathf.Clamp(Natural[r].Order - lowest, 0, LiftSpan);
            }
        }

        /// <summary>
        /// Always puts back the GameObject layer, but puts back sorting only if the renderer is
        /// still in the lifted range, so sorting changed meanwhile is kept.
        /// </summary>
        private static void Unlift()
        {
            if (Natural.Count > 0)
            {
                foreach (KeyValuePair<Renderer, Sort> pair in Natural)
                {
                    Renderer r = pair.Key;
                    if (r == null)
                    {
                        continue;
                    }

                    r.gameObject.layer = pair.Value.GoLayer;
                    if (r.sortingLayerID == mostFront && r.sortingOrder >= LiftBase && r.sortingOrder <= LiftBase + LiftSpan)
                    {
                        r.sortingLayerID = pair.Value.Layer;
                        r.sortingOrder = pair.Value.Order;
                    }
                }

                Natural.Clear();
            }

            lifted = null;
        }
    }
}
