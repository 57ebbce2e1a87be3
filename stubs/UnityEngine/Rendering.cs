// Stand-in for UnityEngine (host engine): renderers, sprites, textures, materials and cameras as plain data.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool enabled { get; set; } = true;
        public Material material { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get; set; } = { new Material(Shader.Find("Sprites/Default")) };
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public virtual Bounds bounds => new(transform.position, Vector3.zero);
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var b = sprite.bounds; var s = transform.lossyScale;
                return new(transform.TransformPoint(b.center), new Vector3(Mathf.Abs(b.size.x * s.x), Mathf.Abs(b.size.y * s.y), 0));
            }
        }
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingOrder { get; set; }
        public int frontSortingLayerID { get; set; }
        public int backSortingLayerID { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot) => Create(tex, rect, pivot, 100);
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot, float ppu, uint extrude = 0, SpriteMeshType mesh = SpriteMeshType.Tight) =>
            new() { texture = tex, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = ppu, name = tex?.name ?? "" };
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot, float ppu, uint extrude, SpriteMeshType mesh, Vector4 border) => Create(tex, rect, pivot, ppu, extrude, mesh);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { Resize(width, height); this.format = format; }
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white is null) { white = new Texture2D(4, 4) { name = "UnityWhite" }; white.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray()); } return white; } }
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
        public bool Reinitialize(int w, int h) { Resize(w, h); return true; }
        int Idx(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        public Color GetPixel(int x, int y) => pixels[Idx(x, y)];
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public Color[] GetPixels(int x, int y, int w, int h) { var r = new Color[w * h]; for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j); return r; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels(Color[] c) { for (int i = 0; i < pixels.Length && i < c.Length; i++) pixels[i] = c[i]; }
        public void SetPixels(int x, int y, int w, int h, Color[] c) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, c[j * w + i]); }
        public void SetPixels32(Color32[] c) { Array.Copy(c, pixels, Math.Min(c.Length, pixels.Length)); }
        public void ReadPixels(Rect source, int x, int y, bool recalculateMipMaps = true) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data);
        public byte[] EncodeToPNG() => ImageConversion.EncodeToPNG(this);
    }

    public static class ImageConversion
    {
        // Reads the PNG's size from its IHDR chunk; the pixels start clear (no decoding).
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Be(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
            tex.Resize(Be(16), Be(20));
            return true;
        }
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            var raw = new MemoryStream();
            for (int y = tex.height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < tex.width; x++) { var p = tex.pixels[y * tex.width + x]; raw.Write(new[] { p.r, p.g, p.b, p.a }, 0, 4); }
            }
            var z = new MemoryStream();
            z.Write(new byte[] { 0x78, 0x9c }, 0, 2);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(d);
            uint a = 1, b = 0; foreach (var x in raw.ToArray()) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBe(z, b << 16 | a);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream(); WriteBe(ihdr, (uint)tex.width); WriteBe(ihdr, (uint)tex.height); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(o, "IHDR", ihdr.ToArray()); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static void WriteBe(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteBe(s, (uint)data.Length); s.Write(td, 0, td.Length);
            uint c = 0xffffffff;
            foreach (var x in td) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
            WriteBe(s, ~c);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new() { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new();
        readonly HashSet<string> keywords = new();
        public Shader shader { get; set; }
        public Material(Shader s) { shader = s; name = s?.name ?? ""; }
        public Material(Material m) { shader = m.shader; name = m.name; color = m.color; renderQueue = m.renderQueue; mainTexture = m.mainTexture; foreach (var kv in m.props) props[kv.Key] = kv.Value; keywords.UnionWith(m.keywords); }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 3000;
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetColor(string n, Color c) { if (n == "_Color") color = c; props[n] = c; }
        public Color GetColor(string n) => n == "_Color" ? color : props.TryGetValue(n, out var v) && v is Color c ? c : default;
        public void SetFloat(string n, float f) => props[n] = f;
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0;
        public void SetInt(string n, int i) => props[n] = (float)i;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetTexture(string n, Texture t) { if (n == "_MainTex") mainTexture = t; props[n] = t; }
        public Texture GetTexture(string n) => n == "_MainTex" ? mainTexture : props.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public bool SetPass(int pass) => true;
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> all = new();
        public Camera() { all.RemoveAll(c => c.destroyed); all.Add(this); }
        public static Camera main => all.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? all.FirstOrDefault(c => c && c.isActiveAndEnabled);
        public static Camera current => main;
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPreRender, onPostRender;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public Rect rect { get; set; } = new(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public float fieldOfView { get; set; } = 60;
        public float aspect => pixelWidth / (float)pixelHeight;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            var l = new Vector3((p.x / pixelWidth * 2 - 1) * w, (p.y / pixelHeight * 2 - 1) * h, p.z);
            return transform.TransformPoint(l);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p); float h = orthographicSize, w = h * aspect;
            return new((l.x / w + 1) / 2 * pixelWidth, (l.y / h + 1) / 2 * pixelHeight, l.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z));
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new(Color.white, 0), new(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new(1, 0), new(1, 1) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        static float Eval<T>(T[] keys, Func<T, float> t, Func<T, float> v, float at, int n)
        {
            if (keys.Length == 0) return 1;
            if (at <= t(keys[0])) return v(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (at <= t(keys[i])) return Mathf.Lerp(v(keys[i - 1]), v(keys[i]), Mathf.InverseLerp(t(keys[i - 1]), t(keys[i]), at));
            return v(keys[keys.Length - 1]);
        }
        public Color Evaluate(float at) => new(
            Eval(colorKeys, k => k.time, k => k.color.r, at, 0), Eval(colorKeys, k => k.time, k => k.color.g, at, 1),
            Eval(colorKeys, k => k.time, k => k.color.b, at, 2), Eval(alphaKeys, k => k.time, k => k.alpha, at, 3));
    }

    public struct Keyframe { public float time, value, inTangent, outTangent; public Keyframe(float t, float v) { time = t; value = v; inTangent = outTangent = 0; } }
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length => keys.Length;
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new(new Keyframe(t0, v), new Keyframe(t1, v));
    }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum LineAlignment { View, TransformZ }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get => startWidth; set { startWidth = endWidth = value; } }
        public AnimationCurve widthCurve { get; set; } = new(new Keyframe(0, 1));
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new();
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
        public void SetPositions(Vector3[] p) { if (p.Length > points.Length) positionCount = p.Length; Array.Copy(p, points, p.Length); }
        public int GetPositions(Vector3[] p) { int n = Math.Min(p.Length, points.Length); Array.Copy(points, p, n); return n; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5;
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public void MarkDynamic() { }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
        public void RecalculateBounds() { var b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetTriangles(int[] t, int sub) => triangles = t;
        public void SetColors(List<Color> c) => colors = c.ToArray();
        public void SetUVs(int ch, List<Vector2> u) => uv = u.ToArray();
    }
    public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }
    public sealed class MeshRenderer : Renderer { }

    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 m) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 p, Quaternion r) { }
    }
    public static class GL { public static bool sRGBWrite { get; set; } }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) { Color32 k = c; return $"{k.r:X2}{k.g:X2}{k.b:X2}"; }
        public static string ToHtmlStringRGBA(Color c) { Color32 k = c; return $"{k.r:X2}{k.g:X2}{k.b:X2}{k.a:X2}"; }
        public static bool TryParseHtmlString(string s, out Color c)
        {
            c = default; s = s.TrimStart('#');
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out var v)) return false;
            if (s.Length == 6) v = v << 8 | 0xff;
            c = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v); return true;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient { public Color color, colorMin, colorMax; public Gradient gradient; public MinMaxGradient(Color c) { color = colorMin = colorMax = c; gradient = null; } public MinMaxGradient(Color min, Color max) { color = colorMax = max; colorMin = min; gradient = null; } public MinMaxGradient(Gradient g) { color = colorMin = colorMax = Color.white; gradient = g; } public static implicit operator MinMaxGradient(Color c) => new(c); public static implicit operator MinMaxGradient(Gradient g) => new(g); }
        public struct MinMaxCurve { public float constant, constantMin, constantMax; public MinMaxCurve(float c) { constant = constantMin = constantMax = c; } public MinMaxCurve(float a, float b) { constant = b; constantMin = a; constantMax = b; } public static implicit operator MinMaxCurve(float c) => new(c); }
        internal sealed class Data { public float duration = 5, lifetime = 5, speed = 5, size = 1, gravity, rate = 10; public bool loop = true, playOnAwake = true; public int maxParticles = 1000; public MinMaxGradient color = Color.white; public ParticleSystemSimulationSpace space; }
        internal readonly Data d = new();
        public struct MainModule
        {
            internal Data d;
            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => d.lifetime; set => d.lifetime = value.constant; }
            public MinMaxCurve startSpeed { get => d.speed; set => d.speed = value.constant; }
            public MinMaxCurve startSize { get => d.size; set => d.size = value.constant; }
            public MinMaxCurve gravityModifier { get => d.gravity; set => d.gravity = value.constant; }
            public MinMaxGradient startColor { get => d.color; set => d.color = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.space; set => d.space = value; }
        }
        public struct EmissionModule
        {
            internal Data d;
            public bool enabled { get; set; }
            public MinMaxCurve rateOverTime { get => d.rate; set => d.rate = value.constant; }
        }
        public MainModule main => new() { d = d };
        public EmissionModule emission => new() { d = d };
        public bool isPlaying { get; private set; }
        public bool isEmitting => isPlaying;
        public int particleCount { get; private set; }
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Pause(bool withChildren = true) => isPlaying = false;
        public void Stop(bool withChildren = true) => isPlaying = false;
        public void Clear() => particleCount = 0;
        public void Emit(int count) => particleCount = Math.Min(particleCount + count, d.maxParticles);
    }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public sealed class ParticleSystemRenderer : Renderer { public ParticleSystemRenderMode renderMode { get; set; } public Mesh mesh { get; set; } public SpriteMaskInteraction maskInteraction { get; set; } }

    public struct Plane
    {
        public Vector3 normal; public float distance;
        public Plane(Vector3 n, Vector3 p) { normal = n.normalized; distance = -Vector3.Dot(normal, p); }
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
    }

    public sealed class Animation : Behaviour { public bool Play() => true; public void Stop() { } public bool isPlaying => false; }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
