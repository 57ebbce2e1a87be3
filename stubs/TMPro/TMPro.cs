// Stand-in for TextMeshPro (text rendering): text components as plain holders of their text and style.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100 }
    public enum TextOverflowModes { Overflow = 0 }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public Color color = Color.white;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode;
        public bool enableWordWrapping = true;
        public bool richText = true;
        public bool raycastTarget = true;
        public float outlineWidth;
        public Color32 outlineColor = new Color32(0, 0, 0, 255);
        /// <summary>
        /// Adds a RectTransform on first access when the object has none. A real TextMeshProUGUI
        /// always sits on one already.
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

}
