// Stand-in for UnityEngine (host engine): Canvas, CanvasGroup and the UnityEngine.UI components as plain holders.
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public float scaleFactor { get; set; } = 1;
        public float planeDistance { get; set; } = 100;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasRenderer : Component { public float GetAlpha() => 1; public void SetAlpha(float a) { } }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string name, int size) => new(name);
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        internal readonly System.Collections.Generic.List<(Vector3 p, Color32 c, Vector2 uv)> verts = new();
        internal readonly System.Collections.Generic.List<int> indices = new();
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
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
        public virtual Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() => OnPopulateMesh(vertices);
        public virtual void SetMaterialDirty() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
    }

    public abstract class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1;
        public bool fillClockwise { get; set; } = true;
        public bool preserveAspect { get; set; }
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class RawImage : MaskableGraphic { public Texture texture { get; set; } public Rect uvRect { get; set; } = new(0, 0, 1, 1); }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor { get; set; } = new(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }

    public class Mask : Behaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : Behaviour { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800, 600);
        public float matchWidthOrHeight { get; set; }
        public float dynamicPixelsPerUnit { get; set; } = 1;
    }
    public class GraphicRaycaster : Behaviour { }

    public class Button : Behaviour { public Button.ButtonClickedEvent onClick { get; set; } = new(); public class ButtonClickedEvent : UnityEvent { } }
}

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}
