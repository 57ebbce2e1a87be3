// Stand-in for UnityEngine (host engine): Time, Debug, Screen, quality and sorting-layer settings, scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, ut;
        internal static bool inFixed;
        public static float time => (float)t;
        public static float deltaTime { get => inFixed ? fixedDeltaTime : unscaledDeltaTime * timeScale; }
        // FixedUpdate runs once per frame, so the fixed step defaults to the frame's 1/60 s.
        public static float fixedDeltaTime { get; set; } = Frames.FrameTime;
        public static float timeScale { get; set; } = 1;
        public static float unscaledTime => (float)ut;
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarning(object m) => Console.WriteLine("Warning: " + m);
        public static void LogError(object m) => Console.WriteLine("Error: " + m);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public enum ColorSpace { Uninitialized = -1, Gamma, Linear }
    public static class QualitySettings { public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear; }

    public static class Screen
    {
        /// <summary>
        /// Width and height here are settable fixed numbers starting at 1920 by 1080, while in
        /// Unity both are read-only and follow the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Frames.Live(typeof(T), true).Cast<T>().ToArray();
    }

    public struct SortingLayer
    {
        // The game's sorting layers that the code names, back to front.
        internal static readonly List<string> names = new() { "Default", "MapParticle", "Front", "MostFront" };
        public int id { get; private set; }
        public string name => names[id];
        public static SortingLayer[] layers => names.Select((n, i) => new SortingLayer { id = i }).ToArray();
        public static int NameToID(string n) => Math.Max(0, names.IndexOf(n));
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
        public static int GetLayerValueFromID(int id) => id;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string n) { name = n; }
        public string name { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() { var n = name; return Frames.objects.Where(g => !g.destroyed && g.transform.parent is null && g.scene.name == n).ToArray(); }
    }

    public static class SceneManager
    {
        static Scene active = new("Main");
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// Only sets the keep flag, and only when the target scene is named DontDestroyOnLoad; the
        /// object's scene is not changed here, whereas Unity moves the root object into the given
        /// scene.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene s) { go.keep = s.name == "DontDestroyOnLoad"; }
    }
}
