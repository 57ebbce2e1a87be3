// Stand-in for UnityEngine (host engine): renderers, sprites, textures, materials and cameras as plain data.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material(Shader.Find("Sprites/Default"));
        /// <summary>
        /// Both properties read and write one Material here, whereas in Unity reading material
        /// gives the renderer its own instanced copy and leaves sharedMaterial untouched.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        /// <summary>
        /// A plain Renderer has zero-size bounds at its position here, whereas Unity computes them
        /// from the rendered geometry.
        /// </summary>
        public virtual Bounds bounds => new(transform.position, Vector3.zero);
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var b = sprite.bounds; var s = transform.lossyScale;
                // Rotation is ignored and only the scale is applied to the sprite's size, whereas
                // Unity's world bounds are the axis-aligned box around the rotated sprite.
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
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot) => Create(tex, rect, pivot, 100);
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot, float ppu, uint extrude = 0, SpriteMeshType mesh = SpriteMeshType.Tight) =>
            new() { texture = tex, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = ppu, name = tex?.name ?? "" };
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
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        /// <summary>
        /// The mipChain and linear arguments are ignored, and every new texture starts with clear
        /// pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { Resize(width, height); this.format = format; }
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white is null) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; white.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray()); } return white; } }
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
        /// <summary>
        /// A coordinate outside the texture is dropped here, whereas Unity clamps or repeats it
        /// according to wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// An array of the wrong length is copied only as far as the shorter of the two arrays,
        /// whereas Unity reports an error.
        /// </summary>
        public void SetPixels32(Color32[] c) { Array.Copy(c, pixels, Math.Min(c.Length, pixels.Length)); }
        /// <summary>
        /// This does nothing here, whereas Unity copies pixels from the active render target into
        /// the texture.
        /// </summary>
        public void ReadPixels(Rect source, int x, int y, bool recalculateMipMaps = true) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data);
    }

    public static class ImageConversion
    {
        // Reads the PNG's size from its IHDR chunk; the pixels start clear (no decoding).
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // Only PNG data is accepted, so JPG gives false here, whereas Unity loads both
            // formats. The texture's format also stays as it is.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Be(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
            tex.Resize(Be(16), Be(20));
            return true;
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument, and the format in the second constructor, are not stored.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public void Release() { }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader with that name, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader s) { shader = s; name = s?.name ?? ""; }
        public Material(Material m) { shader = m.shader; name = m.name; color = m.color; renderQueue = m.renderQueue; mainTexture = m.mainTexture; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 3000;
        /// <summary>
        /// Only "_Color" is stored, and other names are ignored. SetInt ignores every call, and
        /// SetPass always reports success, whereas Unity records every property.
        /// </summary>
        public void SetColor(string n, Color c) { if (n == "_Color") color = c; }
        public void SetInt(string n, int i) { }
        public bool SetPass(int pass) => true;
    }

    public sealed class Camera : Behaviour
    {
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
        /// <summary>
        /// This is always the screen's ratio and cannot be set, whereas Unity uses the camera's
        /// pixel rect or target texture.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p); float h = orthographicSize, w = h * aspect;
            // The projection is always orthographic and ignores rect and fieldOfView, whereas
            // Unity projects perspective cameras and returns z as the distance from the camera.
            return new((l.x / w + 1) / 2 * Screen.width, (l.y / h + 1) / 2 * Screen.height, l.z);
        }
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
    }

    public struct Keyframe { public float time, value, inTangent, outTangent; public Keyframe(float t, float v) { time = t; value = v; inTangent = outTangent = 0; } }
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1;
        public AnimationCurve widthCurve { get; set; } = new(new Keyframe(0, 1));
        public Gradient colorGradient { get; set; } = new();
        public int numCapVertices { get; set; }
        /// <summary>
        /// A longer array grows positionCount here, whereas Unity's SetPositions leaves
        /// positionCount unchanged.
        /// </summary>
        public void SetPositions(Vector3[] p) { if (p.Length > points.Length) positionCount = p.Length; Array.Copy(p, points, p.Length); }
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public void MarkDynamic() { }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
    }

    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 m) { }
    }
    public static class GL { public static bool sRGBWrite { get; set; } }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) { Color32 k = c; return $"{k.r:X2}{k.g:X2}{k.b:X2}"; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient { public Color color, colorMin, colorMax; public MinMaxGradient(Color c) { color = colorMin = colorMax = c; } public MinMaxGradient(Color min, Color max) { color = colorMax = max; colorMin = min; } public static implicit operator MinMaxGradient(Color c) => new(c); }
        /// <summary>
        /// These setters keep only constant, so a range set with two values collapses to its
        /// maximum.
        /// </summary>
        public struct MinMaxCurve { public float constant, constantMin, constantMax; public MinMaxCurve(float c) { constant = constantMin = constantMax = c; } public MinMaxCurve(float a, float b) { constant = b; constantMin = a; constantMax = b; } public static implicit operator MinMaxCurve(float c) => new(c); }
        internal sealed class Data { public float lifetime = 5, speed = 5, size = 1, rate = 10; public int maxParticles = 1000; public MinMaxGradient color = Color.white; public ParticleSystemSimulationSpace space; }
        internal readonly Data d = new();
        public struct MainModule
        {
            internal Data d;
            public MinMaxCurve startLifetime { get => d.lifetime; set => d.lifetime = value.constant; }
            public MinMaxCurve startSpeed { get => d.speed; set => d.speed = value.constant; }
            public MinMaxCurve startSize { get => d.size; set => d.size = value.constant; }
            public MinMaxGradient startColor { get => d.color; set => d.color = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.space; set => d.space = value; }
        }
        public struct EmissionModule
        {
            internal Data d;
            public MinMaxCurve rateOverTime { get => d.rate; set => d.rate = value.constant; }
        }
        public MainModule main => new() { d = d };
        public EmissionModule emission => new() { d = d };
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only the flag changes here, and no particles are emitted or simulated.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Pause(bool withChildren = true) => isPlaying = false;
    }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public sealed class ParticleSystemRenderer : Renderer { public SpriteMaskInteraction maskInteraction { get; set; } }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CullMode { Off, Front, Back }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
