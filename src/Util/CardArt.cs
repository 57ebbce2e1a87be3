using StandverseCards.Core;
using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Util
{
    // Card art built from ArtSpec.Cards: one UI image per layer, drawn first to last, on a template
    // kept under an inactive holder, so only the copies the game puts on its cards are shown. A key
    // with no spec gets a blank template; a layer whose art is missing is left out.
    internal static class CardArt
    {
        private static Transform holder;

        internal static GameObject Get(string key)
        {
            if (holder == null)
            {
                var h = new GameObject("SV_CardArt");
                h.SetActive(false);
                Object.DontDestroyOnLoad(h);
                holder = h.transform;
            }
            var root = new GameObject("SV_Art_" + key, typeof(RectTransform));
            root.transform.SetParent(holder, false);
            if (key != null && ArtSpec.Cards.TryGetValue(key, out ArtSpec.Layer[] layers))
                foreach (ArtSpec.Layer l in layers)
                {
                    Sprite s = Fx.Sprite(l.Sprite);
                    if (s == null) continue;
                    var go = new GameObject(l.Sprite, typeof(RectTransform), typeof(Image));
                    var r = (RectTransform)go.transform;
                    r.SetParent(root.transform, false);
                    r.anchoredPosition = l.At;
                    r.sizeDelta = l.Size;
                    Image img = go.GetComponent<Image>();
                    img.sprite = s;
                    img.color = l.Tint;
                    img.raycastTarget = false;
                }
            return root;
        }
    }
}
