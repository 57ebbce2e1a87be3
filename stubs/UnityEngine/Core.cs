// Stand-in for UnityEngine (host engine): object model, GameObject, components, MonoBehaviour lifecycle, coroutines, frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        /// <summary>
        /// Gives the short type name, as in "Ball (GameObject)", where Unity prints the full one,
        /// "Ball (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
        public override int GetHashCode() => id;
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o)
        {
            if (o is null || o.destroyed) return;
            Frames.pendingDestroy.Add(o);
        }
        public static void DestroyImmediate(Object o) => Frames.DestroyNow(o);
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            // Marks the root of whatever hierarchy holds the object, so passing a child keeps its
            // whole tree. Unity accepts only a root object or a component on one, and otherwise
            // warns and keeps nothing.
            if (go) go.transform.root.gameObject.keep = true;
        }
        public static T Instantiate<T>(T o, Transform parent, bool worldStays) where T : Object => (T)Clone.Make(o, parent, worldStays);

        public static T[] FindObjectsOfType<T>() where T : Object => Frames.Live(typeof(T), false).Cast<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => Frames.Live(typeof(T), false).Cast<T>().FirstOrDefault();
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type t) { m_Type0 = t; } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new();
        internal bool keep;
        bool _active = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            transform.go = this; comps.Add(transform);
            Frames.objects.Add(this);
            foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        public Scene scene => keep ? new Scene("DontDestroyOnLoad") : SceneManager.GetActiveScene();
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool v)
        {
            if (_active == v) return;
            var was = Frames.ActiveBehaviours(this);
            _active = v;
            Frames.ActiveChanged(this, was);
        }
        internal void SetActiveRaw(bool v) => _active = v;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (!GetComponent(r.m_Type0)) AddComponent(r.m_Type0);
            if (t == typeof(RectTransform)) return transform as RectTransform ?? SwapRect();
            var c = (Component)Activator.CreateInstance(t);
            c.go = this; comps.Add(c);
            Frames.Added(c);
            return c;
        }
        RectTransform SwapRect()
        {
            var old = transform; var r = new RectTransform { go = this };
            r.CopyFrom(old); r.TakeOver(old); comps[comps.IndexOf(old)] = r; transform = r; old.destroyed = true;
            return r;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type t) => comps.Where(c => !c.destroyed && t.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => GetComponentsInChildren(t, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
        {
            var res = new List<Component>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                res.AddRange(g.GetComponents(t));
                foreach (var ch in g.transform.children.ToArray()) Walk(ch.gameObject);
            }
            Walk(this);
            return res.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => GetComponentsInParent(t, includeInactive).FirstOrDefault();
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false)
        {
            var res = new List<Component>();
            for (var tr = transform; tr is not null; tr = tr.parent)
                if (includeInactive || tr.gameObject.activeInHierarchy) res.AddRange(tr.gameObject.GetComponents(t));
            return res.ToArray();
        }
        public static GameObject Find(string name) => Frames.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && (name.Contains('/') ? Transform.PathMatches(g.transform, name) : g.name == name));
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                bool was = isActiveAndEnabled; _enabled = value;
                if (this is MonoBehaviour mb) Frames.EnableChanged(mb, was);
            }
        }
        internal void SetEnabledRaw(bool v) => _enabled = v;
        public bool isActiveAndEnabled => _enabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledCalled;
        internal readonly List<Coroutine> routines = new();
        public Coroutine StartCoroutine(IEnumerator e)
        {
            if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine(this, e); routines.Add(c); Frames.routines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine c) { c?.Stop(); }
        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float t; public WaitForSeconds(float seconds) { t = seconds; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new();
        internal bool done;
        internal object wait;
        internal float until;
        internal int since;
        internal Coroutine(MonoBehaviour o, IEnumerator e) { owner = o; stack.Add(e); }
        internal void Stop() { done = true; owner.routines.Remove(this); }
        // Resumed after Update (null, WaitForSeconds, nested), from the next frame on.
        internal bool Ready() => wait switch
        {
            _ when Time.frameCount <= since => false,
            WaitForSeconds => Time.time >= until,
            Coroutine c => c.done,
            _ => true,
        };
        internal void Advance()
        {
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
                var top = stack[stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { stack.RemoveAt(stack.Count - 1); if (stack.Count == 0) { Stop(); return; } continue; }
                var cur = top.Current;
                if (cur is IEnumerator ie) { stack.Add(ie); continue; }
                wait = cur is Coroutine cr && cr.done ? null : cur;
                since = Time.frameCount;
                if (cur is WaitForSeconds ws) until = Time.time + ws.t;
                return;
            }
        }
    }

    /// <summary>The host's frame loop and object registry.</summary>
    public static class Frames
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Coroutine> routines = new();
        internal static readonly List<Object> pendingDestroy = new();
        public const float FrameTime = 1f / 60f;

        public static void Step()
        {
            // Each Step is exactly one frame of 1/60 s of unscaled time, however long it really
            // takes. Unity's frames follow the real clock.
            Time.unscaledDeltaTime = FrameTime;
            Time.ut += FrameTime;
            Time.t += Time.deltaTime;
            Time.frameCount++;
            foreach (var b in Snapshot()) if (!b.started && b.isActiveAndEnabled) RunStart(b);
            // FixedUpdate runs once per Step, and not at all while timeScale is zero. Unity runs
            // it as many times as whole fixed timesteps fit into the frame, which may be zero or
            // several.
            if (Time.timeScale > 0)
            {
                Time.inFixed = true;
                Call("FixedUpdate");
                Time.inFixed = false;
            }
            Call("Update");
            Resume();
            Call("LateUpdate");
            var due = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (var o in due) DestroyNow(o);
        }
        public static void Run(float seconds)
        {
            // Only whole frames are stepped: Run(0.5f) makes 30 steps, Run(0.01f) rounds 0.6 up to
            // one, and Run(0.005f) rounds 0.3 down to none.
            int n = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < n; i++) Step();
        }
        public static void NewScene()
        {
            // Only roots marked through DontDestroyOnLoad survive, and hideFlags are not
            // consulted. Unity also keeps objects flagged DontSave across a scene load.
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parent is null && !g.keep) DestroyNow(g);
            pendingDestroy.RemoveAll(o => o.destroyed);
        }

        static List<MonoBehaviour> Snapshot() => behaviours.ToList();
        static void Call(string m)
        {
            foreach (var b in Snapshot())
                if (b.started && b.isActiveAndEnabled) Invoke(b, m);
        }
        static void Resume()
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) { routines.Remove(c); continue; }
                if (c.Ready()) c.Advance();
                if (c.done) routines.Remove(c);
            }
        }
        static void RunStart(MonoBehaviour b)
        {
            b.started = true;
            var m = Methods(b.GetType()).GetValueOrDefault("Start");
            if (m == null) return;
            try { if (m.Invoke(b, null) is IEnumerator e) b.StartCoroutine(e); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new();
        static readonly string[] messages = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static Dictionary<string, MethodInfo> Methods(Type t)
        {
            if (cache.TryGetValue(t, out var d)) return d;
            d = new();
            foreach (var n in messages) { var m = Find(t, n); if (m != null && m.GetParameters().Length == 0) d[n] = m; }
            return cache[t] = d;
        }
        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                if (m != null) return m;
            }
            return null;
        }
        internal static void Invoke(MonoBehaviour b, string m)
        {
            if (!Methods(b.GetType()).TryGetValue(m, out var mi)) return;
            try { mi.Invoke(b, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }
        internal static void Added(Component c)
        {
            if (c is not MonoBehaviour b) return;
            behaviours.Add(b);
            if (!b.gameObject.activeInHierarchy) return;
            b.awoken = true; Invoke(b, "Awake");
            if (b.isActiveAndEnabled && !b.enabledCalled) { b.enabledCalled = true; Invoke(b, "OnEnable"); }
        }
        internal static HashSet<MonoBehaviour> ActiveBehaviours(GameObject g) =>
            new(g.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.isActiveAndEnabled));
        internal static void ActiveChanged(GameObject g, HashSet<MonoBehaviour> was)
        {
            foreach (var b in g.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b.gameObject.activeInHierarchy && !b.awoken) { b.awoken = true; Invoke(b, "Awake"); }
                EnableChanged(b, was.Contains(b));
            }
        }
        internal static void EnableChanged(MonoBehaviour b, bool was)
        {
            bool now = b.isActiveAndEnabled;
            if (now && !b.awoken) { b.awoken = true; Invoke(b, "Awake"); }
            if (now && !b.enabledCalled) { b.enabledCalled = true; Invoke(b, "OnEnable"); }
            else if (!now && b.enabledCalled)
            {
                b.enabledCalled = false;
                if (!b.gameObject.activeInHierarchy) foreach (var c in b.routines.ToArray()) c.Stop();
                Invoke(b, "OnDisable");
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    foreach (var ch in g.transform.children.ToArray()) DestroyNow(ch.gameObject);
                    foreach (var c in g.comps.ToArray()) if (c is not Transform) DestroyNow(c);
                    g.transform.SetParent(null, false);
                    g.transform.destroyed = true; g.destroyed = true; objects.Remove(g);
                    break;
                case Transform: Debug.LogError("Can't destroy Transform component of '" + o.name + "'."); break;
                case MonoBehaviour b:
                    if (b.enabledCalled) { b.enabledCalled = false; Invoke(b, "OnDisable"); }
                    foreach (var c in b.routines.ToArray()) c.Stop();
                    if (b.awoken) Invoke(b, "OnDestroy");
                    b.destroyed = true; behaviours.Remove(b); b.go.comps.Remove(b);
                    break;
                case Component c: c.destroyed = true; c.go.comps.Remove(c); break;
                default: o.destroyed = true; break;
            }
        }

        internal static IEnumerable<Object> Live(Type t, bool inactive)
        {
            if (t == typeof(GameObject)) return objects.Where(g => !g.destroyed && (inactive || g.activeInHierarchy)).ToList();
            return objects.Where(g => !g.destroyed && (inactive || g.activeInHierarchy)).SelectMany(g => g.comps).Where(c => !c.destroyed && t.IsInstanceOfType(c)).Cast<Object>().ToList();
        }
    }

    static class Clone
    {
        internal static Object Make(Object src, Transform parent, bool worldStays)
        {
            GameObject root = src as GameObject ?? ((Component)src).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(root, map);
            foreach (var kv in map) if (kv.Key is Component sc && sc is not Transform) CopyFields(sc, (Component)kv.Value, map);
            var t = copy.transform; t.CopyFrom(root.transform);
            if (parent && worldStays) { t.position = root.transform.position; t.rotation = root.transform.rotation; t.localScale = root.transform.lossyScale; }
            if (parent) t.SetParent(parent, worldStays);
            copy.name = root.name + "(Clone)";
            var was = new HashSet<MonoBehaviour>();
            foreach (var b in copy.GetComponentsInChildren<MonoBehaviour>(true)) Frames.behaviours.Add(b);
            Frames.ActiveChanged(copy, was);
            return map[src];
        }
        static GameObject CopyTree(GameObject g, Dictionary<Object, Object> map)
        {
            var c = new GameObject(g.name, g.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { layer = g.layer, tag = g.tag };
            c.SetActiveRaw(g.activeSelf);
            map[g] = c; map[g.transform] = c.transform;
            c.transform.CopyFrom(g.transform);
            foreach (var comp in g.comps)
            {
                if (comp is Transform || comp.destroyed) continue;
                var n = (Component)Activator.CreateInstance(comp.GetType());
                n.go = c; c.comps.Add(n); map[comp] = n;
            }
            foreach (var ch in g.transform.children)
            {
                var cc = CopyTree(ch.gameObject, map);
                cc.transform.SetParent(c.transform, false);
                cc.transform.CopyFrom(ch);
            }
            return c;
        }
        static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
        {
            object Map(object v) => v is Object o && map.TryGetValue(o, out var m) ? m : v;
            for (var t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity copies serialized fields; the stand-in's own components copy all of theirs.
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly)) continue;
                    var v = f.GetValue(s);
                    // Arrays and List<T> get new containers with Object references remapped into
                    // the clone. Any other reference value, such as a nested class instance in a
                    // field or element, or a Dictionary, is shared with the source. Unity gives
                    // the clone its own copy of a serializable nested class and leaves a
                    // Dictionary field at the clone's own initial value.
                    if (v is Array a) { var n = (Array)a.Clone(); for (int i = 0; i < n.Length; i++) n.SetValue(Map(n.GetValue(i)), i); v = n; }
                    else if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) { var n = (IList)Activator.CreateInstance(v.GetType()); foreach (var e in l) n.Add(Map(e)); v = n; }
                    else v = Map(v);
                    f.SetValue(d, v);
                }
            if (s is Behaviour sb) ((Behaviour)d).SetEnabledRaw(sb.enabled);
        }
    }
}
