/*
 * Connects to a cutscene host component and calls it by reflection, creating and keeping a host
 * across scene loads when none is found by name. Connect resolves the host's methods into an array
 * indexed by position, and the wrappers call them through that index. It also keeps the float
 * array returned by the host's state method, which Get, Set, Held, BlockFrame and Camera read or
 * write by fixed slot indices. Any failed lookup or call logs a warning and returns null, so each
 * wrapper falls back to a default such as 0, true or null.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandverseCards.Cutscene
{
/// The host's public surface, reached by reflection. If no host object is found
/// one is created.
internal static class CineHostLink
{
    internal const int Version = 2;
    internal const string HostName = "DalvovikCutsceneHost";
    /// <summary>
    /// Slot indices into the state array; the hold, camera and flag slots sit below SBlockBase.
    /// </summary>
    internal const int SHoldUntil = 0, SHoldDeadline = 1, SPlaying = 2, SMode = 3, SVersion = 4, SScreen = 5;
    internal const int SCamZoom = 6, SCamX = 7, SCamY = 8, SCamFrame = 9, SSuppress = 10;
    internal const int SAbortEpoch = 11, SHoldStart = 12;
    /// <summary>
    /// Slots 16 to 47 hold one value per player; SLength is the minimum state length Connect
    /// accepts without a warning.
    /// </summary>
    internal const int SBlockBase = 16, SBlockCount = 32, SLength = 64;
    /// <summary>
    /// Slots 13 to 15 fill the gap below the block range, and 48 is the first slot past it.
    /// </summary>
    internal const int SFreezeUntil = 13, SDamageOk = 14, SFreezePatched = 15, SFrozenTotal = 48;

    static Component host;
    static float[] state;
    static MethodInfo[] api;

    /// <summary>
    /// Indices at or past the array's length read 0 and are ignored on write, so a short state
    /// array degrades instead of throwing.
    /// </summary>
    internal static float Get(int i) { return Alive() && i < state.Length ? state[i] : 0f; }
    internal static void Set(int i, float v) { if (Alive() && i < state.Length) state[i] = v; }
    internal static bool Held
    {
        get
        {
            if (!Alive()) return false;
            float t = Time.unscaledTime;
            // Both limits must still lie ahead: with HoldUntil 10, HoldDeadline 8 and time 9, the
            // hold has already ended.
            return t < Get(SHoldUntil) && t < Get(SHoldDeadline);
        }
    }
    internal static float BlockFrame(int playerID)
    {
        // Player 3 reads slot 19; IDs outside 0 to 31 return -1.
        return playerID < 0 || playerID >= SBlockCount ? -1f : Get(SBlockBase + playerID);
    }

    static bool Alive()
    {
        if (host != null && state != null) return true;
        // A destroyed Unity object compares equal to null but keeps a non-null reference, so this
        // reconnects after the host is destroyed, and also whenever no state array was obtained.
        if (!ReferenceEquals(host, null) || state == null) Connect();
        return host != null && state != null;
    }

    internal static void Connect()
    {
        host = null;
        state = null;
        GameObject go = GameObject.Find(HostName);
        if (go != null)
        {
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
            if (b != null && b.GetType().Name == HostName) { host = b; break; }
        }
        if (host == null)
        {
            go = new GameObject(HostName);
            // Marking the new host with DontDestroyOnLoad keeps it alive across scene changes.
            GameObject.DontDestroyOnLoad(go);
            host = go.AddComponent<DalvovikCutsceneHost>();
        }
        // Records which assembly supplied the host, for warning text.
        HostMod = host.GetType().Assembly.GetName().Name;
        Type t = host.GetType();
        const BindingFlags BF = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
        // Array position is the index that Call and Api use: 0 state, 1 begin, 2 end, 3 hold, 4
        // unhold, 5 long, 6 register, 7 root; a method not found leaves a null entry.
        api = new MethodInfo[]
        {
            t.GetMethod("DalvovikState", BF, null, Type.EmptyTypes, null),
            t.GetMethod("DalvovikBegin", BF, null, new Type[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(string), typeof(float) }, null),
            t.GetMethod("DalvovikEnd", BF, null, new Type[] { typeof(int) }, null),
            t.GetMethod("DalvovikHold", BF, null, new Type[] { typeof(int), typeof(float) }, null),
            t.GetMethod("DalvovikUnhold", BF, null, new Type[] { typeof(int) }, null),
            t.GetMethod("DalvovikLong", BF, null, new Type[] { typeof(int), typeof(bool) }, null),
            t.GetMethod("DalvovikRegister", BF, null, new Type[] { typeof(string), typeof(int) }, null),
            t.GetMethod("DalvovikRoot", BF, null, new Type[] { typeof(int) }, null),
        };
        state = Call(0) as float[];
        // A short array is kept anyway; Get and Set guard each index against its length.
        if (state == null || state.Length < SLength)
            Cine.Warn("host-state", "[CINE] " + Cine.ModName + ": the cutscene host from " + HostMod
                + " has no usable state; cinematics draw without a hold.");
    }

    static object Call(int i, params object[] args)
    {
        if (host == null || api == null || api[i] == null) return null;
        // Invoke wraps exceptions thrown by the host, so the inner message is preferred when
        // logging.
        try { return api[i].Invoke(host, args); }
        catch (Exception ex)
        {
            Cine.Warn("host-call" + i, "[CINE] " + Cine.ModName + ": host call " + i + " failed: "
                + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            return null;
        }
    }

    static object Api(int i, params object[] args) { return Alive() ? Call(i, args) : null; }

    internal static int Begin(string mod, string id, int caster, int priority, string group, float maxSeconds)
    { object r = Api(1, mod, id, caster, priority, group ?? "", maxSeconds); return r is int ? (int)r : 0; }
    internal static void End(int token) { if (token > 0) Api(2, token); }
    internal static void Hold(int token, float seconds) { if (token > 0) Api(3, token, seconds); }
    internal static void Unhold(int token) { if (token > 0) Api(4, token); }
    /// <summary>
    /// Only an explicit false from the host gives false; no host or no answer counts as true.
    /// </summary>
    internal static bool Long(int caster, bool note) { object r = Api(5, caster, note); return !(r is bool) || (bool)r; }
    internal static void Register(string mod, int count) { Api(6, mod, count); }
    internal static Transform Root(int which) { return Api(7, which) as Transform; }

    internal static void Camera(int token, float zoom, float x, float y)
    {
        // Writes only when this token owns the screen slot, so other tokens cannot move the
        // camera.
        if (!Alive() || token <= 0 || state.Length <= SCamFrame || state[SScreen] != token) return;
        state[SCamZoom] = zoom;
        state[SCamX] = x;
        state[SCamY] = y;
        // Stamps the frame on which the camera values were written.
        state[SCamFrame] = Time.frameCount;
    }

    /// <summary>
    /// Stays "none" until Connect finds or creates a host.
    /// </summary>
    internal static string HostMod = "none";
}
}
