// Stand-in for UnityEngine (host engine): Canvas, CanvasGroup and the UnityEngine.UI components as plain holders.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
    }

    public sealed class CanvasRenderer : Component { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly System.Collections.Generic.List<(Vector3 p, Color32 c, Vector2 uv)> verts = new();
        internal readonly System.Collections.Generic.List<int> indices = new();
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(Vector3 p, Color32 c, Vector2 uv) => verts.Add((p, c, uv));
        public void AddTriangle(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : Behaviour
    {
        protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;
        internal readonly VertexHelper vertices = new();
        public virtual Texture mainTexture => s_WhiteTexture;
        // Builds the graphic's vertices at once (the engine would at the next canvas update).
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public virtual void SetVerticesDirty() => OnPopulateMesh(vertices);
        /// <summary>
        /// Does nothing here, whereas Unity schedules a material rebuild for the next canvas
        /// update.
        /// </summary>
        public virtual void SetMaterialDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Image does not override OnPopulateMesh, so SetVerticesDirty only clears its vertices,
    /// whereas Unity's Image builds quads from its sprite, type and fill settings.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1;
        public bool fillClockwise { get; set; } = true;
    }

    public class Mask : Behaviour { public bool showMaskGraphic { get; set; } = true; }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public float matchWidthOrHeight { get; set; }
    }
}
