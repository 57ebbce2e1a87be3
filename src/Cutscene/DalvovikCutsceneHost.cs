/*
 * Tracks cinematics that callers begin and end by token, picks which one owns the screen, and
 * mirrors the count, owner and suppress flag into the shared float block S. A hold opened by
 * DalvovikHold captures local players' velocities, and the Harmony prefixes in CineHoldPatches
 * then swallow input, zero velocity, defer impulses and skip gravity, moving transforms and trail
 * ageing while the hold window in S is open. When the window closes, EndHold moves the captured
 * velocities into Pending, and the next velocity FixedUpdate gives them back together with any
 * deferred forces. Update ages holds, shifts their clocks during an offline pause and drops
 * overdue cinematics. PreCull and PostRender apply the published zoom and pan to the main camera
 * only around its render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using Photon.Pun;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Utils.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandverseCards.Cutscene
{
    /// <summary>
    /// The shared host of the cinematic kit. It keeps the running cinematics and decides which
    /// one owns the screen, holds the local players still while a cinematic asks for it (input,
    /// velocity, forces, gravity, moving transforms and trails are paused, the carried velocity
    /// comes back after the release), publishes its state in one float block, and applies the
    /// published zoom and pan to the main camera around the render only.
    /// </summary>
    internal sealed class DalvovikCutsceneHost : MonoBehaviour
    {
        /// <summary>
        /// Caps both a single request and the ceiling set when a hold window opens: a window opened
        /// at t=10 can never run past t=21, however often it is extended.
        /// </summary>
        private const float MaxHold = 11f;
        private const float StaleSeconds = 7f;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points here; DeadlinePassed
        /// uses it to reach EndHold from the static patches.
        /// </summary>
        internal static DalvovikCutsceneHost Instance;

        /// <summary> The published state block every other mod's compositor reads. </summary>
        internal static float[] S;

        // Hold state, kept local so the patched methods cost a boolean test while no
        // hold is in flight.
        internal static bool Active;

        /// <summary>
        /// The index of each name is the mode number kept in S[SMode]; SetMode clamps to
        /// Cine.ModeFull..ModeOff and indexes this array, so the order must match those constants.
        /// </summary>
        private static readonly string[] ModeNames = { "Full", "Short", "Off" };
        /// <summary>
        /// Running cinematics in begin order; removed by token in DalvovikEnd or at Expire by the
        /// watchdog in Update.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Per-token hold requests; SHoldUntil is the largest Until among them, or 0 when the list
        /// is empty.
        /// </summary>
        private readonly List<HoldEntry> holds = new List<HoldEntry>();
        /// <summary>
        /// Casters that already spent their long cinematic; cleared on BattleStart and PointEnd.
        /// </summary>
        private readonly HashSet<int> longUsed = new HashSet<int>();
        /// <summary>
        /// Cinematic counts per mod; registering the same mod again replaces its count, so the
        /// logged total does not grow twice.
        /// </summary>
        private readonly Dictionary<string, int> registry = new Dictionary<string, int>();
        /// <summary>
        /// True from the first DalvovikHold until EndHold, so the release work and its log run once
        /// per hold.
        /// </summary>
        private static bool wasHeld;
        /// <summary>
        /// Pre-incremented in DalvovikBegin, so the first token is 1 and 0 can mean "no owner" in
        /// screen.
        /// </summary>
        private int nextToken;
        private int screen;
        /// <summary>
        /// Unscaled time at which EndHold last filled Pending; -1 before any release. Update uses
        /// it to clear Pending after 0.5 s.
        /// </summary>
        private float pendingSince = -1f;

        // Held velocities while the hold runs; applied the frame after release.
        internal static readonly Dictionary<PlayerVelocity, Vector2> Stored =
            new Dictionary<PlayerVelocity, Vector2>();
        /// <summary>
        /// Velocities to give back on each player's first velocity FixedUpdate after release;
        /// Active stays true while this is non-empty.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, Vector2> Pending =
            new Dictionary<PlayerVelocity, Vector2>();
        /// <summary>
        /// Sum of the impulse velocity changes swallowed for each player during the hold.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, Vector2> DeferForce =
            new Dictionary<PlayerVelocity, Vector2>();
        /// <summary>
        /// The largest non-zero velocity the velocity prefix found on each player during the hold.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, Vector2> DeferDirect =
            new Dictionary<PlayerVelocity, Vector2>();
        /// <summary>
        /// Reads the private velocity of PlayerVelocity; Capture stores nothing when it is null.
        /// </summary>
        private static readonly FieldInfo VelField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        private ConfigFile cfg;
        private ConfigEntry<string> modeEntry;

        private TextMeshProUGUI menuLine;

        // Render hosts, built on the first request: the screen overlay canvas, the world
        // canvas and the plain prop root.
        private Transform overlay;
        private Transform world;
        private Transform props;
        private bool patched;

        /// <summary>
        /// camApplied is true between PreCull's override and its restore; camOf, camSize and camPos
        /// hold the camera's own values to put back. camFailed turns the override off for the rest
        /// of the session once it throws.
        /// </summary>
        private static bool camApplied;
        private static bool camFailed;
        private static bool camLogged;
        private static Camera camOf;
        private static float camSize;
        private static Vector3 camPos;

        // ------------------------------------------------------------------ Dalvovik surface

        public int DalvovikVersion() => CineHostLink.Version;
        public string DalvovikMod() => Cine.ModName;

        public float[] DalvovikState() => S;

        /// <summary>
        /// Expire is now + Clamp(maxSeconds, 0.5, 12) + 1, so maxSeconds 30 gives now+13 and 0
        /// gives now+1.5. A new entry takes the screen when there is no owner, when it shares the
        /// owner's non-empty group with equal or higher priority, or when it starts within 0.1 s of
        /// the owner with higher priority or equal priority and a lower caster number. Example: the
        /// owner has priority 5, caster 2, and started 0.05 s ago; a priority 5 entry from caster 0
        /// takes over, but 0.2 s later it would not. A losing entry is still added and counted in
        /// SPlaying.
        /// </summary>
        public int DalvovikBegin(string mod, string id, int caster, int priority, string group, float maxSeconds)
        {
            var now = Time.unscaledTime;
            var e = new Entry
            {
                Token = ++nextToken,
                Mod = mod,
                Id = id,
                Caster = caster,
                Priority = priority,
                Group = group ?? "",
                Start = now,
                Expire = now + Mathf.Clamp(maxSeconds, 0.5f, 12f) + 1f
            };
            // Read before the Add so the comparison is against the previous owner, not the new
            // entry.
            var prev = Owner();
            var takeOver = prev == null
                           || e.Group.Length > 0 && e.Group == prev.Group && priority >= prev.Priority
                           || now - prev.Start < 0.1f && (priority > prev.Priority
                                                          || priority == prev.Priority && caster < prev.Caster);
            entries.Add(e);
            if (takeOver)
            {
                if (prev != null) Cine.Log.LogInfo($"[CINE] host: '{id}' takes the screen from '{prev.Id}'.");
                screen = e.Token;
            }
            Sync();
            return e.Token;
        }

        /// <summary>
        /// Clearing screen does not hand it to another running entry; it stays 0 until a later
        /// Begin. The token's hold is dropped too, which ends the hold when it was the last one.
        /// </summary>
        public void DalvovikEnd(int token)
        {
            entries.RemoveAll(x => x.Token == token);
            if (screen == token) screen = 0;
            DalvovikUnhold(token);
            Sync();
        }

        /// <summary>
        /// A new window opens only when the current one has closed (past SHoldUntil or the
        /// deadline); only then are start, deadline and velocities captured. Later calls extend
        /// within the same deadline. Example: at t=5 with 3 s the window runs 5..8 with deadline
        /// 16; at t=7 with 20 s the request clamps to 18, is cut to 16, and SHoldUntil becomes 16.
        /// </summary>
        public void DalvovikHold(int token, float seconds)
        {
            var now = Time.unscaledTime;
            if (now >= S[CineHostLink.SHoldUntil] || now >= S[CineHostLink.SHoldDeadline])
            {
                S[CineHostLink.SHoldStart] = now; // held since
                S[CineHostLink.SHoldDeadline] = now + MaxHold; // ceiling
                Capture();
            }
            var until = Mathf.Min(now + Mathf.Clamp(seconds, 0f, MaxHold), S[CineHostLink.SHoldDeadline]);
            var h = holds.Find(x => x.Token == token);
            // An existing token's Until only ever grows; a shorter request does not shorten it.
            if (h == null) holds.Add(new HoldEntry { Token = token, Until = until });
            else h.Until = Mathf.Max(h.Until, until);
            Recompute();
            // Logged once per hold, on the call that opens it.
            if (!wasHeld) Cine.Log.LogInfo($"[CINE] hold on ({until - now:0.00} s, {Stored.Count} local players held).");
            wasHeld = true;
            Active = true;
        }

        /// <summary>
        /// A token without a hold changes nothing; otherwise the end time is recomputed from the
        /// remaining holds, and the hold ends if the window is no longer open.
        /// </summary>
        public void DalvovikUnhold(int token)
        {
            if (holds.RemoveAll(x => x.Token == token) == 0) return;
            Recompute();
            if (!HeldNow()) EndHold();
        }

        /// <summary>
        /// Returns whether the caster still has its long cinematic; only a call with note set
        /// spends it, so a query with note false leaves it free.
        /// </summary>
        public bool DalvovikLong(int caster, bool note)
        {
            var free = !longUsed.Contains(caster);
            if (note) longUsed.Add(caster);
            return free;
        }

        public void DalvovikRegister(string mod, int count)
        {
            registry[mod ?? "?"] = count;
            var total = 0;
            foreach (var kv in registry) total += kv.Value;
            Cine.Log.LogInfo($"[CINE] registry: {total} cinematics from {registry.Count} mods.");
        }

        /// <summary>
        /// 0 is the screen overlay, 1 the world canvas, and any other value the prop root. All
        /// three are built together on the first call; only overlay is checked.
        /// </summary>
        public Transform DalvovikRoot(int which)
        {
            if (overlay == null) BuildRoots();
            switch (which)
            {
                case 0:
                    return overlay;
                case 1:
                    return world;
                default:
                    return props;
            }
        }

        // ------------------------------------------------------------------ lifecycle

        private void Awake()
        {
            Instance = this;
            // Laid out by the CineHostLink indices. Zoom 1 is neutral, and -1 in each block slot
            // means no shield press has been stamped yet.
            S = new float[CineHostLink.SLength];
            S[CineHostLink.SVersion] = CineHostLink.Version;
            S[CineHostLink.SCamZoom] = 1f;
            for (var i = 0; i < CineHostLink.SBlockCount; i++) S[CineHostLink.SBlockBase + i] = -1f;
            // If the setting file fails, S[SMode] stays 0, which is Full.
            try
            {
                cfg = new ConfigFile(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "com.dalvovik.cinematics.cfg"),
                    true);
                modeEntry = cfg.Bind("Cinematics", "Ultimate cinematics", ModeNames[0],
                    new ConfigDescription(
                        "Full = every layer; Short = a quick name stamp and the essential layers; Off = only what " +
                        "carries gameplay information (barriers, props). Visual and local: the hold, timings and damage " +
                        "are the same in all three. Also in Options > Modded and the pause menu: DALVOVIK CINEMATICS.",
                        new AcceptableValueList<string>(ModeNames)));
                // IndexOf gives -1 for a value not in ModeNames; Max turns that into 0, which is
                // Full.
                S[CineHostLink.SMode] = Mathf.Max(0, Array.IndexOf(ModeNames, modeEntry.Value));
            }
            catch (Exception e)
            {
                Cine.Log.LogWarning($"[CINE] host: setting file failed (mode Full): {e.Message}");
            }

            Patch();
            // Static handlers, so every camera render passes through PreCull and PostRender; they
            // are removed in OnDestroy.
            Camera.onPreCull += PreCull;
            Camera.onPostRender += PostRender;
            Cine.Log.LogInfo($"[CINE] host: {Cine.ModName} hosts the cutscene kit (contract 2, " +
                             $"mode {ModeNames[(int)S[CineHostLink.SMode]]}, hold patches {(patched ? "on" : "FAILED")}).");
        }

        private void Start()
        {
            try
            {
                // Each listed hook bumps the abort epoch and releases every cinematic and hold
                // through OnGameHook.
                foreach (var hook in new[] { "PointEnd", "RoundEnd", "GameEnd", "BattleStart", "PickStart" })
                {
                    GameModeManager.AddHook(hook, gm => OnGameHook(hook));
                }
            }
            catch (Exception e)
            {
                Cine.Log.LogWarning($"[CINE] host: game hooks failed: {e.Message}");
            }

            try
            {
                Unbound.RegisterMenu("DALVOVIK CINEMATICS", () => { }, BuildMenu, null, true);
            }
            catch (Exception e)
            {
                Cine.Log.LogWarning($"[CINE] host: menu failed: {e.Message}");
            }
        }

        /// <summary>
        /// Shaped as a coroutine for GameModeManager hooks; all the work runs on the first step,
        /// before yield break.
        /// </summary>
        private IEnumerator OnGameHook(string hook)
        {
            // Readers can compare the epoch to tell that every running cinematic was cut.
            S[CineHostLink.SAbortEpoch]++;
            // The long-cinematic allowance resets only at these two hooks.
            if (hook == "BattleStart" || hook == "PointEnd") longUsed.Clear();
            ReleaseAll();
            yield break;
        }

        private void OnDestroy()
        {
            Camera.onPreCull -= PreCull;
            Camera.onPostRender -= PostRender;
            RestoreCamera();
            ReleaseAll();
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            var unscaled = Time.unscaledTime;
            // Offline pause (the game holds the time scale at 0): the unscaled hold clocks
            // move with the pause, so a long pause does not come back as an expired hold.
            var gameplayFrozen = !Cine.Networked && TimeHandler.timeScale < 0.01f;
            // Shifts every hold clock by this frame's unscaled delta, so a hold with 2 s left
            // still has 2 s left after a 30 s pause.
            if (gameplayFrozen && holds.Count > 0)
            {
                S[CineHostLink.SHoldUntil] += Time.unscaledDeltaTime;
                S[CineHostLink.SHoldDeadline] += Time.unscaledDeltaTime;
                foreach (var h in holds) h.Until += Time.unscaledDeltaTime;
            }

            var removed = false;
            // Walked backwards so that RemoveAt does not skip the next element.
            for (var i = holds.Count - 1; i >= 0; i--)
                if (holds[i].Until <= unscaled)
                {
                    holds.RemoveAt(i);
                    removed = true;
                }

            if (removed) Recompute();
            // Ends the hold when its requests expired or the deadline passed, without waiting for
            // a patch to notice.
            if (wasHeld && !HeldNow()) EndHold();

            // A pending release whose guard already ended must not sit forever.
            if (Pending.Count > 0 && pendingSince >= 0f && unscaled - pendingSince > 0.5f)
            {
                Pending.Clear();
                DeferForce.Clear();
                DeferDirect.Clear();
                // Active stays true only if a newer hold has captured velocities again.
                Active = Stored.Count > 0;
            }

            // Watchdog: a cinematic that never ends is dropped at its deadline.
            var before = entries.Count;
            // Drops any entry past its Expire, whether it owns the screen or not.
            for (var i = entries.Count - 1; i >= 0; i--)
                if (unscaled > entries[i].Expire)
                    entries.RemoveAt(i);
            if (entries.Count != before)
            {
                // Screen is cleared only if the owner itself was dropped; dropping a non-owner
                // keeps the current owner.
                if (Owner() == null) screen = 0;
                Cine.Log.LogWarning("[CINE] host watchdog: dropped a cinematic that never ended.");
                Sync();
            }
        }

        /// <summary>
        /// Restores the camera if PostRender did not run for the camera that PreCull changed.
        /// </summary>
        private void LateUpdate()
        {
            // Belt and suspenders around the render-only camera override.
            if (camApplied) RestoreCamera();
        }

        // ------------------------------------------------------------------ entries

        private Entry Owner()
        {
            if (screen == 0) return null;
            foreach (var e in entries)
                if (e.Token == screen)
                    return e;
            return null;
        }

        /// <summary>
        /// Publishes the entry count, the owner token and a suppress flag of 1 while any owner
        /// exists. Only the zoom is reset here; SCamX and SCamY are left as last published.
        /// </summary>
        private void Sync()
        {
            S[CineHostLink.SPlaying] = entries.Count;
            S[CineHostLink.SScreen] = screen;
            S[CineHostLink.SSuppress] = screen != 0 ? 1 : 0;
            if (screen == 0)
            {
                // No owner, no staging: the zoom resets.
                S[CineHostLink.SCamZoom] = 1f;
            }
        }

        /// <summary>
        /// The window is open only while now is before both SHoldUntil and the deadline; EndHold
        /// writes 0 to SHoldUntil, which closes it at once.
        /// </summary>
        private static bool HeldNow()
        {
            var t = Time.unscaledTime;
            return t < S[CineHostLink.SHoldUntil] && t < S[CineHostLink.SHoldDeadline];
        }

        /// <summary>
        /// Largest Until among the holds, or 0 when there are none.
        /// </summary>
        private void Recompute()
        {
            var until = 0f;
            foreach (var h in holds) until = Mathf.Max(until, h.Until);
            S[CineHostLink.SHoldUntil] = until;
        }

        /// <summary>
        /// Clears all four dictionaries, then stores the current velocity of each local player.
        /// Players that are not local, or whose reflection read throws, get no stored velocity, so
        /// nothing is carried back for them.
        /// </summary>
        private static void Capture()
        {
            Stored.Clear();
            Pending.Clear();
            DeferForce.Clear();
            DeferDirect.Clear();
            if (PlayerManager.instance == null || VelField == null) return;
            foreach (var player in PlayerManager.instance.players)
            {
                if (player == null || player.data == null || player.data.playerVel == null) continue;
                if (!Cine.IsLocal(player)) continue;
                try
                {
                    Stored[player.data.playerVel] = (Vector2)VelField.GetValue(player.data.playerVel);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Players with only deferred forces or a direct write get a zero base in Pending, so the
        /// velocity prefix still visits and applies them. DeferForce and DeferDirect are kept,
        /// because that prefix reads and removes them per player.
        /// </summary>
        private void EndHold()
        {
            if (!wasHeld) return;
            wasHeld = false;
            Pending.Clear();
            foreach (var kv in Stored) Pending[kv.Key] = kv.Value;
            foreach (var kv in DeferForce)
                if (!Pending.ContainsKey(kv.Key))
                    Pending[kv.Key] = Vector2.zero;
            foreach (var kv in DeferDirect)
                if (!Pending.ContainsKey(kv.Key))
                    Pending[kv.Key] = Vector2.zero;
            Stored.Clear();
            pendingSince = Time.unscaledTime;
            S[CineHostLink.SHoldUntil] = 0f;
            Active = Pending.Count > 0;
            Cine.Log.LogInfo($"[CINE] hold off (velocities of {Pending.Count} local players restored).");
        }

        /// <summary>
        /// Called from the patches when they find the window closed, so the release happens in that
        /// same physics or input step.
        /// </summary>
        internal static void DeadlinePassed()
        {
            if (Instance != null && wasHeld) Instance.EndHold();
        }

        /// <summary>
        /// Order matters: holds are cleared and recomputed before EndHold, so the hold ends and
        /// Pending still returns the captured velocities; then every entry and the owner are
        /// dropped.
        /// </summary>
        private void ReleaseAll()
        {
            holds.Clear();
            Recompute();
            EndHold();
            entries.Clear();
            screen = 0;
            Sync();
        }

        // ------------------------------------------------------------------ patches

        private void Patch()
        {
            try
            {
                // Priority 800 is above Harmony's default 400, so these prefixes run before
                // prefixes of default priority on the same methods.
                var harmony = new Harmony("dalvovik.cutscene.hold");
                var t = typeof(CineHoldPatches);
                // Looks up a non-public static method of CineHoldPatches by name and wraps it with
                // the given priority.
                HarmonyMethod M(string n, int prio)
                {
                    return new HarmonyMethod(t.GetMethod(n, BindingFlags.Static | BindingFlags.NonPublic)) { priority = prio };
                }

                // The postfix resets input again after Update, whatever the prefixes decided.
                harmony.Patch(AccessTools.Method(typeof(GeneralInput), "Update"), M("InputPrefix", 0),
                    M("InputPostfix", 0));
                harmony.Patch(AccessTools.Method(typeof(PlayerVelocity), "FixedUpdate"),
                    M("VelocityPrefix", 800));
                harmony.Patch(
                    AccessTools.Method(typeof(PlayerVelocity), "AddForce", new[] { typeof(Vector2), typeof(ForceMode2D) }),
                    M("ForcePrefix", 800));
                harmony.Patch(AccessTools.Method(typeof(Gravity), "FixedUpdate"), M("SkipPrefix", 800));
                harmony.Patch(AccessTools.Method(typeof(MoveTransform), "Update"), M("SkipPrefix", 800));
                harmony.Patch(AccessTools.Method(typeof(RayCastTrail), "Update"), M("TrailPrefix", 800));
                // Set only after every Patch call above has returned.
                patched = true;
            }
            catch (Exception e)
            {
                Cine.Log.LogError($"[CINE] host: hold patches failed (cinematics play without a hold): {e}");
            }
        }

        // ------------------------------------------------------------------ camera

        private static void PreCull(Camera cam)
        {
            if (camFailed || S == null) return;
            try
            {
                if (camApplied) RestoreCamera();
                var mc = MainCam.instance;
                if (mc == null || cam != mc.cam || S[CineHostLink.SScreen] <= 0f) return;
                // Zoom and pan are applied only when they were published this frame or the one
                // before.
                if (S[CineHostLink.SCamFrame] < Time.frameCount - 1) return; // no fresh publish this frame

                // Clamped to zoom 0.95..1.05 and pan ±3 units; with orthographic size 20 and zoom
                // 1.05 the rendered size is 20/1.05 ≈ 19.05.
                float pz = Mathf.Clamp(S[CineHostLink.SCamZoom], 0.95f, 1.05f), px = Mathf.Clamp(S[CineHostLink.SCamX], -3f, 3f),
                    py = Mathf.Clamp(S[CineHostLink.SCamY], -3f, 3f);
                // A neutral publish changes nothing, so no restore state is recorded.
                if (Mathf.Abs(pz - 1f) < 0.0001f && Mathf.Abs(px) < 0.0001f && Mathf.Abs(py) < 0.0001f) return;
                camOf = cam;
                camSize = cam.orthographicSize;
                camPos = cam.transform.position;
                camApplied = true;
                cam.orthographicSize = camSize / pz;
                cam.transform.position = camPos + new Vector3(px, py, 0f);
                if (!camLogged)
                {
                    camLogged = true;
                    Cine.Log.LogInfo($"[CINE] camera: zoom x{pz:0.000} pan ({px:0.00}, {py:0.00}) applied for the render only " + $"(size {camSize:0.00} -> {cam.orthographicSize:0.00}, restored in onPostRender).");
                }
            }
            catch (Exception e)
            {
                camFailed = true;
                RestoreCamera();
                Cine.Log.LogWarning($"[CINE] camera override failed, cinematics play without zoom: {e.Message}");
            }
        }

        /// <summary>
        /// Restores only the camera that PreCull changed, so other cameras' renders leave the
        /// override in place.
        /// </summary>
        private static void PostRender(Camera cam)
        {
            if (camApplied && cam == camOf) RestoreCamera();
        }

        /// <summary>
        /// The flag is cleared before the writes, so a throw cannot lead to a second restore;
        /// instead camFailed turns the override off.
        /// </summary>
        private static void RestoreCamera()
        {
            if (!camApplied) return;
            camApplied = false;
            try
            {
                if (camOf != null)
                {
                    camOf.orthographicSize = camSize;
                    camOf.transform.position = camPos;
                }
            }
            catch
            {
                camFailed = true;
            }
        }

        // ------------------------------------------------------------------ render roots

        private void BuildRoots()
        {
            // Three objects kept across scene loads: a screen overlay canvas at sorting order
            // 31000, scaled from 1920x1080 with width and height matched equally; a 10x10
            // world-space canvas at the origin on CineArt's sorting layer; and a plain prop root.
            var go = new GameObject("DalvovikCineCanvas", typeof(RectTransform));
            DontDestroyOnLoad(go);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 31000;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            overlay = go.transform;

            var wgo = new GameObject("DalvovikCineWorld", typeof(RectTransform));
            DontDestroyOnLoad(wgo);
            var wc = wgo.AddComponent<Canvas>();
            wc.renderMode = RenderMode.WorldSpace;
            wc.sortingLayerName = CineArt.SortingLayer;
            wc.sortingOrder = 31000;
            var r = (RectTransform)wgo.transform;
            r.position = Vector3.zero;
            r.sizeDelta = new Vector2(10, 10);
            r.localScale = Vector3.one;
            world = wgo.transform;

            var pgo = new GameObject("DalvovikCineProps");
            DontDestroyOnLoad(pgo);
            props = pgo.transform;
        }

        // ------------------------------------------------------------------ menu

        private void SetMode(int m)
        {
            // Publishes and persists the clamped mode; a config error is ignored, so the mode
            // still applies for this session.
            m = Mathf.Clamp(m, Cine.ModeFull, Cine.ModeOff);
            S[CineHostLink.SMode] = m;
            try
            {
                if (modeEntry != null)
                {
                    modeEntry.Value = ModeNames[m];
                    cfg.Save();
                }
            }
            catch
            {
            }

            if (menuLine != null) menuLine.text = "NOW: " + ModeNames[m].ToUpperInvariant();
            Cine.Log.LogInfo($"[CINE] setting: Ultimate cinematics = {ModeNames[m]}");
        }

        private void BuildMenu(GameObject menu)
        {
            MenuHandler.CreateText("ULTIMATE CINEMATICS", menu, out _, 60);
            MenuHandler.CreateText("Visual only: holds, timings and damage stay the same.", menu, out _, 30);
            // menuLine is kept so SetMode can update this line when a button is pressed.
            MenuHandler.CreateText("NOW: " + ModeNames[(int)S[CineHostLink.SMode]].ToUpperInvariant(), menu, out menuLine, 40);
            MenuHandler.CreateButton("FULL", menu, () => SetMode(Cine.ModeFull), 50);
            MenuHandler.CreateButton("SHORT", menu, () => SetMode(Cine.ModeShort), 50);
            MenuHandler.CreateButton("OFF", menu, () => SetMode(Cine.ModeOff), 50);
        }

        // ------------------------------------------------------------------ records

        private sealed class Entry
        {
            /// <summary>
            /// Token is issued by DalvovikBegin; Start and Expire are unscaled times.
            /// </summary>
            public int Token;
            public int Caster;
            public int Priority;
            public string Mod;
            public string Id;
            public string Group;
            public float Start;
            public float Expire;
        }

        private sealed class HoldEntry
        {
            /// <summary>
            /// Until is an unscaled time, moved forward during an offline pause.
            /// </summary>
            public int Token;
            public float Until;
        }
    }

    // -------------------------------------------------------------------- patches

    /// <summary>
    /// The hold as prefixes. Inactive, every prefix is one boolean test; active, movement,
    /// input and trails are skipped so the frame renders still.
    /// </summary>
    internal static class CineHoldPatches
    {
        /// <summary>
        /// Unlike the host's check, a closed window here also triggers DeadlinePassed, so the first
        /// patch to see it releases the hold.
        /// </summary>
        private static bool HeldNow()
        {
            var t = Time.unscaledTime;
            var s = DalvovikCutsceneHost.S;
            if (t < s[CineHostLink.SHoldUntil] && t < s[CineHostLink.SHoldDeadline]) return true;
            DalvovikCutsceneHost.DeadlinePassed();
            return false;
        }

        // The stamp records the frame a shield press went through an open hold.
        private static void NoteBlock(GeneralInput gi, CharacterData data)
        {
            // Writes the frame number into the block slot of the shield-pressing player; a player
            // ID outside 0..SBlockCount-1 is ignored.
            if (gi.shieldWasPressed && data != null && data.player != null)
            {
                var id = data.player.playerID;
                if (id >= 0 && id < CineHostLink.SBlockCount) DalvovikCutsceneHost.S[CineHostLink.SBlockBase + id] = Time.frameCount;
            }
        }

        /// <summary>
        /// Returns false to skip the game's Update while the window is open, stamping a shield
        /// press before the input is reset.
        /// </summary>
        private static bool InputPrefix(GeneralInput __instance, CharacterData ___data)
        {
            if (!DalvovikCutsceneHost.Active || !HeldNow()) return true;
            try
            {
                NoteBlock(__instance, ___data);
                // The whole Update is skipped - a half-finished pass would leave jump and
                // shield half confirmed.
                __instance.ResetInput();
            }
            catch
            {
            }

            return false;
        }

        private static void InputPostfix(GeneralInput __instance, CharacterData ___data)
        {
            if (!DalvovikCutsceneHost.Active || !HeldNow()) return;
            try
            {
                NoteBlock(__instance, ___data);
                __instance.ResetInput();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Data without a view counts as local.
        /// </summary>
        private static bool Mine(CharacterData data)
        {
            return data == null || data.view == null || data.view.IsMine;
        }

        /// <summary>
        /// Missing keys read as zero, so sums and comparisons need no separate check.
        /// </summary>
        private static Vector2 Get(Dictionary<PlayerVelocity, Vector2> d, PlayerVelocity k)
        {
            return d.TryGetValue(k, out var v) ? v : Vector2.zero;
        }

        /// <summary>
        /// During the hold, remote players only have their FixedUpdate skipped; local players have
        /// their largest direct write recorded and their velocity zeroed. On release the base is
        /// the carried velocity, replaced by the direct write and then by any velocity already set
        /// this step; deferred force is added and the total clamped to 60. Example: carried (4,0)
        /// plus a deferred (0,10) gives (4,10), magnitude about 10.8, above 6 with non-zero force,
        /// so flyingFor becomes at least 0.5.
        /// </summary>
        private static bool VelocityPrefix(PlayerVelocity __instance, ref Vector2 ___velocity, CharacterData ___data)
        {
            if (!DalvovikCutsceneHost.Active) return true;
            try
            {
                if (HeldNow())
                {
                    if (!Mine(___data)) return false;
                    // A direct velocity write during the hold is remembered here and
                    // applied right after the release.
                    if (___velocity.sqrMagnitude > 0.0001f &&
                        ___velocity.sqrMagnitude > Get(DalvovikCutsceneHost.DeferDirect, __instance).sqrMagnitude)
                        DalvovikCutsceneHost.DeferDirect[__instance] = ___velocity;
                    ___velocity = Vector2.zero;
                    return false;
                }

                // The frame after the release: the player's carried velocity plus the
                // deferred forces (jumps) come back, clamped to the ordinary ceiling.
                if (DalvovikCutsceneHost.Pending.Count > 0 && DalvovikCutsceneHost.Pending.TryGetValue(__instance, out var carried))
                {
                    var baseVel = carried;
                    if (DalvovikCutsceneHost.DeferDirect.TryGetValue(__instance, out var direct)) baseVel = direct;
                    if (___velocity.sqrMagnitude > 0.0001f) baseVel = ___velocity;
                    var force = Get(DalvovikCutsceneHost.DeferForce, __instance);
                    var total = baseVel + force;
                    var clamped = Vector2.ClampMagnitude(total, 60f);
                    ___velocity = clamped;
                    if ((direct.sqrMagnitude > 0.0001f || force.sqrMagnitude > 0.0001f) && clamped.magnitude > 6f &&
                        ___data != null && ___data.healthHandler != null)
                        // The same short fly flag the stomp uses.
                        ___data.healthHandler.flyingFor = Mathf.Max(___data.healthHandler.flyingFor, 0.5f);
                    DalvovikCutsceneHost.Pending.Remove(__instance);
                    DalvovikCutsceneHost.DeferDirect.Remove(__instance);
                    DalvovikCutsceneHost.DeferForce.Remove(__instance);
                    // Once every pending player has been consumed, the prefixes go back to a
                    // single boolean test.
                    if (DalvovikCutsceneHost.Pending.Count == 0) DalvovikCutsceneHost.Active = false;
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Only impulses on local players are deferred, as force divided by mass (a mass of 0 or
        /// less counts as 1): force (0,200) with mass 20 adds (0,10). Other force modes and remote
        /// impulses are dropped for the hold.
        /// </summary>
        private static bool ForcePrefix(PlayerVelocity __instance, Vector2 force, ForceMode2D forceMode, float ___mass,
            CharacterData ___data)
        {
            if (!DalvovikCutsceneHost.Active || !HeldNow()) return true;
            try
            {
                if (forceMode == ForceMode2D.Impulse && Mine(___data))
                {
                    var dv = force / (___mass > 0f ? ___mass : 1f);
                    DalvovikCutsceneHost.DeferForce[__instance] = Get(DalvovikCutsceneHost.DeferForce, __instance) + dv;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Gravity and moving transforms skip their whole update while the window is open.
        /// </summary>
        private static bool SkipPrefix()
        {
            return !DalvovikCutsceneHost.Active || !HeldNow();
        }

        // While a hold runs, the trail's spawn time is pushed forward every frame so the
        // trail does not age during the hold.
        private static readonly AccessTools.FieldRef<RayCastTrail, float> TrailSpawnTime = TrailRef();

        /// <summary>
        /// Null when the field is missing; TrailPrefix then logs a warning once instead of freezing
        /// the trail.
        /// </summary>
        private static AccessTools.FieldRef<RayCastTrail, float> TrailRef()
        {
            try { return AccessTools.FieldRefAccess<RayCastTrail, float>("timeAtSpawn"); }
            catch { return null; }
        }

        private static bool trailWarned;

        /// <summary>
        /// Resetting timeAtSpawn to Time.time every frame keeps the trail's age near zero, and the
        /// trail's Update is skipped for the whole window.
        /// </summary>
        private static bool TrailPrefix(RayCastTrail __instance)
        {
            if (!DalvovikCutsceneHost.Active || !HeldNow()) return true;
            if (TrailSpawnTime != null)
            {
                try { TrailSpawnTime(__instance) = Time.time; }
                catch { }
            }
            else if (!trailWarned)
            {
                trailWarned = true;
                Cine.Log.LogWarning("[CINE] host: no RayCastTrail.timeAtSpawn; a bullet held at its shooter can hit them at a hold's release.");
            }
            return false;
        }
    }
}
