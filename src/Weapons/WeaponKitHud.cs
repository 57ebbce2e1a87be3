/*
 * Builds a world-space canvas beside the game's own ammo canvas, or under the ammo or gun
 * transform when there is none, and draws an ammo readout as a grid of pips, a vertical bar or a
 * radial ring. The constructor creates every image once, disabled. Each frame `Draw` reads a float
 * state array through the `WeaponKitState` indices, fades a `CanvasGroup` toward shown or hidden,
 * moves its groups to track the vanilla pip and ring transforms, then enables, fills and tints the
 * images. The small setters write a Unity property only when it has changed beyond a tolerance.
 * `Hide` zeroes the fade at once, and `Destroy` removes the whole hierarchy, after which `Draw`
 * returns early.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StandverseCards.Weapons
{
    internal sealed class WeaponKitHud
    {
        private const float PipSize = 128f;
        /// <summary>
        /// Equal to `PipSize`, so pip centres in a row and between rows sit exactly one pip width
        /// apart.
        /// </summary>
        private const float PipStep = 128f;
        private const float RingSize = 300f;
        private const float BarWidth = 110f;
        private const float BarHeight = 400f;
        private const string SortingLayer = "Front";
        private const int SortingOrder = 200;
        private const int PerRow = 3;
        /// <summary>
        /// Alpha units per second, so a full fade in or out takes about 1/6 s.
        /// </summary>
        private const float FadeSpeed = 6f;
        /// <summary>
        /// Fallback local positions, used when the ammo object has no populate or reloadAnim
        /// transform.
        /// </summary>
        private static readonly Vector2 DefaultPipCentre = new Vector2(220f, 415f);
        private static readonly Vector2 DefaultRingCentre = new Vector2(220f, 350f);
        private static readonly Color Back = new Color(0.04f, 0.04f, 0.06f, 0.5f);

        private readonly GameObject root;
        private readonly CanvasGroup group;
        private readonly RectTransform ringGroup, pipGroup;
        private readonly Transform vanillaRing, vanillaPips;
        private readonly Image ringBack, ringFill, barBack, barFill;
        /// <summary>
        /// Fixed pool. A pip total above `MaxPips` is drawn as a bar instead.
        /// </summary>
        private readonly Image[] pips = new Image[WeaponKit.MaxPips];
        /// <summary>
        /// Local y of the bottom of the pip area. Bar and pip rows are both stacked upward from
        /// here.
        /// </summary>
        private readonly float gridBottom;
        private readonly Vector2 pipHome, ringHome;
        /// <summary>
        /// Converts the Lift value from parent units into canvas units in `Draw`.
        /// </summary>
        private readonly float canvasScale;
        private float alpha;
        /// <summary>
        /// The -1 sentinels make the first `DrawPips` call always assign sprites and run `Layout`.
        /// </summary>
        private int lastShape = -1, lastTotal = -1;
        /// <summary>
        /// Seconds the state has stayed empty without a break. Any non-empty frame resets it to
        /// zero.
        /// </summary>
        private float emptyFor;

        internal WeaponKitHud(Gun gun, GunAmmo ammo, Canvas vanilla)
        {
            Transform parent = vanilla != null ? vanilla.transform.parent
                : ammo != null ? ammo.transform : gun.transform;
            root = new GameObject("DalvovikWeaponHud", typeof(RectTransform));
            root.layer = vanilla != null ? vanilla.gameObject.layer : gun.gameObject.layer;
            var rootRect = (RectTransform)root.transform;
            rootRect.SetParent(parent, false);
            // Copying the vanilla canvas transform makes this canvas overlay it exactly, so the
            // same local positions line up.
            if (vanilla != null)
            {
                var anchor = (RectTransform)vanilla.transform;
                rootRect.localPosition = anchor.localPosition;
                rootRect.localRotation = anchor.localRotation;
                rootRect.localScale = anchor.localScale;
                rootRect.sizeDelta = anchor.sizeDelta;
            }
            else
            {
                // Without a vanilla canvas, a 1920×1080 canvas at 0.0018 scale spans about 3.46 ×
                // 1.94 parent units.
                rootRect.localScale = Vector3.one * 0.0018f;
                rootRect.sizeDelta = new Vector2(1920f, 1080f);
            }
            var canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.sortingLayerName = SortingLayer;
            canvas.sortingOrder = SortingOrder;
            group = root.AddComponent<CanvasGroup>();
            // Starts invisible. `Draw` fades it in.
            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;

            vanillaPips = ammo != null && ammo.populate != null ? ammo.populate.transform : null;
            vanillaRing = ammo != null && ammo.reloadAnim != null ? ammo.reloadAnim.transform : null;
            // Home positions are captured once. `Follow` falls back to them whenever the vanilla
            // transform is null or destroyed.
            pipHome = vanillaPips != null ? (Vector2)vanillaPips.localPosition : DefaultPipCentre;
            ringHome = vanillaRing != null ? (Vector2)vanillaRing.localPosition : DefaultRingCentre;
            pipGroup = MakeGroup("Pips", pipHome);
            ringGroup = MakeGroup("Ring", ringHome);
            // `Max` keeps the later division by `canvasScale` finite. `Abs` handles a mirrored
            // scale.
            canvasScale = Mathf.Max(0.0001f, Mathf.Abs(rootRect.localScale.y));
            var pipGroupRect = vanillaPips as RectTransform;
            // Uses 466 when there is no `RectTransform` or its height is 1 or less, giving
            // `gridBottom` = -233.
            float pipGroupHeight = pipGroupRect != null && pipGroupRect.rect.height > 1f
                ? pipGroupRect.rect.height : 466f;
            gridBottom = -0.5f * pipGroupHeight;

            barBack = MakeImage(pipGroup, "BarBack", WeaponKitSprites.Bar, new Vector2(BarWidth + 14f, BarHeight + 14f));
            barFill = MakeImage(pipGroup, "BarFill", WeaponKitSprites.Bar, new Vector2(BarWidth, BarHeight)) ;
            barFill.type = Image.Type.Filled;
            barFill.fillMethod = Image.FillMethod.Vertical;
            barFill.fillOrigin = (int)Image.OriginVertical.Bottom;
            // The bar centre sits `BarHeight`/2 above `gridBottom`, so its bottom edge rests on
            // it. With the 466 fallback the centre is at -33.
            barBack.rectTransform.anchoredPosition = barFill.rectTransform.anchoredPosition =
                new Vector2(0f, gridBottom + BarHeight * 0.5f);
            // Every pip starts with the Dot sprite. `DrawPips` swaps the sprite when the shape
            // index changes.
            for (int i = 0; i < pips.Length; i++)
                pips[i] = MakeImage(pipGroup, "Pip" + i, WeaponKitSprites.Shape(WeaponKit.Dot), new Vector2(PipSize, PipSize));
            // The back is 16 units wider than the fill, leaving an 8-unit border. The bar back
            // leaves 7.
            ringBack = MakeImage(ringGroup, "RingBack", WeaponKitSprites.RingSprite, new Vector2(316f, 316f));
            ringFill = MakeImage(ringGroup, "RingFill", WeaponKitSprites.RingSprite, new Vector2(RingSize, RingSize));
            ringFill.type = Image.Type.Filled;
            ringFill.fillMethod = Image.FillMethod.Radial360;
            ringFill.fillOrigin = (int)Image.Origin360.Top;
            ringFill.fillClockwise = true;
            barBack.color = ringBack.color = Back;
        }

        private RectTransform MakeGroup(string name, Vector2 at)
        {
            var go = new GameObject(name, typeof(RectTransform))
            {
                layer = root.layer
            };
            var r = (RectTransform)go.transform;
            r.SetParent(root.transform, false);
            r.anchoredPosition = at;
            return r;
        }

        private Image MakeImage(RectTransform parent, string name, Sprite sprite, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image))
            {
                layer = root.layer
            };
            var r = (RectTransform)go.transform;
            r.SetParent(parent, false);
            r.sizeDelta = size;
            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.raycastTarget = false;
            // Images start disabled. `Draw` enables only the ones the current mode needs.
            img.enabled = false;
            return img;
        }

        internal void Hide()
        {
            alpha = 0f;
            if (group != null) group.alpha = 0f;
        }

        internal void Destroy()
        {
            if (root != null) Object.Destroy(root);
        }

        internal void Draw(float[] s, float dt)
        {
            // Unity's overloaded null check is true here once `root` has been destroyed.
            if (root == null) return;
            float showT = 0f;
            int mode = 0;
            // With a null array `showT` stays 0, so the kit fades out, and the method returns
            // after the fade step.
            if (s != null)
            {
                mode = Mathf.RoundToInt(s[WeaponKitState.Mode]);
                bool isEmpty = s[WeaponKitState.Fill] <= 0.001f && s[WeaponKitState.Ring] <= 0.001f && s[WeaponKitState.Pulse] < 0.5f;
                emptyFor = isEmpty ? emptyFor + dt : 0f;
                // Modes 2 and 3 hide once that empty state has lasted over 0.35 s, and only while
                // s[15] is set; any non-empty frame resets the timer.
                bool waiting = s[WeaponKitState.AutoHide] > 0.5f &&
                    (mode == WeaponKit.Bar || mode == WeaponKit.Ring) &&
                    emptyFor > 0.35f;
                showT = s[WeaponKitState.Shown] > 0.5f && !waiting ? 1f : 0f;
            }
            // Eases toward the target at `FadeSpeed` per second. `group.alpha` is written only
            // when it differs by more than 0.002.
            alpha = Mathf.MoveTowards(alpha, showT, dt * FadeSpeed);
            if (Mathf.Abs(group.alpha - alpha) > 0.002f) group.alpha = alpha;
            // Skips all image work while fully faded out.
            if (alpha <= 0.001f || s == null) return;
            // Follow the vanilla anchors so the kit moves with them.
            float grow = s.Length > WeaponKitState.Lift ? s[WeaponKitState.Lift] / canvasScale : 0f;
            Follow(pipGroup, vanillaPips, pipHome, grow);
            Follow(ringGroup, vanillaRing, ringHome, grow);

            var c = new Color(s[WeaponKitState.R], s[WeaponKitState.G], s[WeaponKitState.B], s[WeaponKitState.A]);
            // Unlit pips use 32% of the colour's RGB and 60% of its alpha.
            var dim = new Color(c.r * 0.32f, c.g * 0.32f, c.b * 0.32f, 0.6f * c.a);
            int total = Mathf.Max(0, Mathf.RoundToInt(s[WeaponKitState.Total]));
            // Lit is clamped to [0, total], so a stale count never lights more pips than exist.
            int cur = Mathf.Clamp(Mathf.RoundToInt(s[WeaponKitState.Lit]), 0, total);
            float frac = Mathf.Clamp01(s[WeaponKitState.Fill]);
            float rfrac = Mathf.Clamp01(s[WeaponKitState.Ring]);

            bool pips15 = mode == WeaponKit.Pips && total > 0 && total <= WeaponKit.MaxPips;
            bool showBar = mode == WeaponKit.Bar || (mode == WeaponKit.Pips && total > WeaponKit.MaxPips);
            // Too many pips for the pool falls back to a bar showing Lit/Total, for example 30 of
            // 40 gives a fill of 0.75.
            if (mode == WeaponKit.Pips && total > WeaponKit.MaxPips) frac = (float)cur / total;
            // A reload ring overlays pips or bar only while s[5] is above zero; mode 3 always
            // shows the ring, filled from s[2].
            bool showRing = mode == WeaponKit.Ring || ((pips15 || showBar) && rfrac > 0.001f);
            float ringFrac = mode == WeaponKit.Ring ? frac : rfrac;

            SetEnabled(barBack, showBar);
            SetEnabled(barFill, showBar);
            if (showBar)
            {
                SetFill(barFill, frac);
                SetColor(barFill, c);
            }

            SetEnabled(ringBack, showRing);
            SetEnabled(ringFill, showRing);
            if (showRing)
            {
                SetFill(ringFill, ringFrac);
                SetColor(ringFill, c);
            }

            // While a reload ring runs with no pips lit, the pips are hidden by passing a total of
            // 0.
            bool empty = cur == 0 && rfrac > 0.001f;
            DrawPips(pips15 && !empty ? total : 0, cur, Mathf.RoundToInt(s[WeaponKitState.Shape]), c, dim);

            // Pulse mode scales both groups by ±5% at 7 rad/s, one cycle about every 0.9 s. Only
            // `ringGroup` is tested because both are always set together.
            float pulse = s[WeaponKitState.Pulse] > 0.5f ? 1f + 0.05f * Mathf.Sin(Time.time * 7f) : 1f;
            if (Mathf.Abs(ringGroup.localScale.x - pulse) > 0.001f)
                ringGroup.localScale = pipGroup.localScale = new Vector3(pulse, pulse, 1f);
        }

        /// <summary>
        /// The target is the vanilla position plus `lift` rotated by the vanilla rotation, so the
        /// offset follows a tilted anchor. Writes happen only past 0.1 units or 0.05°.
        /// </summary>
        private static void Follow(RectTransform mine, Transform vanilla, Vector2 home, float lift)
        {
            Quaternion vr = vanilla != null ? vanilla.localRotation : Quaternion.identity;
            Vector3 goal = (vanilla != null ? vanilla.localPosition : (Vector3)home)
                + vr * new Vector3(0f, lift, 0f);
            if ((mine.localPosition - goal).sqrMagnitude > 0.01f)
                mine.localPosition = goal;
            if (Quaternion.Angle(mine.localRotation, vr) > 0.05f)
                mine.localRotation = vr;
        }
        private static void SetEnabled(Image img, bool on)
        {
            if (img.enabled != on) img.enabled = on;
        }
        private static void SetFill(Image img, float f)
        {
            if (Mathf.Abs(img.fillAmount - f) > 0.002f) img.fillAmount = f;
        }
        /// <summary>
        /// Writes only when the summed RGBA difference exceeds 0.004, which avoids dirtying the
        /// canvas every frame.
        /// </summary>
        private static void SetColor(Image img, Color c)
        {
            Color cur = img.color;
            if (Mathf.Abs(cur.r - c.r) + Mathf.Abs(cur.g - c.g) + Mathf.Abs(cur.b - c.b) + Mathf.Abs(cur.a - c.a) > 0.004f)
                img.color = c;
        }

        /// <summary>
        /// A shape change re-sprites the whole pool. A total change re-lays it out. Pips at or past
        /// `total` are disabled, and the first `lit` pips get the full colour.
        /// </summary>
        private void DrawPips(int total, int lit, int shape, Color c, Color dim)
        {
            if (shape != lastShape)
            {
                lastShape = shape;
                Sprite s = WeaponKitSprites.Shape(shape);
                foreach (Image i in pips) i.sprite = s;
            }
            if (total != lastTotal)
            {
                lastTotal = total;
                Layout(total);
            }
            for (int i = 0; i < pips.Length; i++)
            {
                bool on = i < total;
                SetEnabled(pips[i], on);
                if (on) SetColor(pips[i], i < lit ? c : dim);
            }
        }

        /// <summary>
        /// Rows fill from the bottom, and any partial last row is centred. For total 5 there are 2
        /// rows: row 0 has x = -128, 0, 128 at y = `gridBottom`+64, and row 1 has x = -64, 64 at y
        /// = `gridBottom`+192. A total of 0 or less leaves positions unchanged.
        /// </summary>
        private void Layout(int total)
        {
            if (total <= 0) return;
            int rows = (total + PerRow - 1) / PerRow;
            for (int i = 0; i < total && i < pips.Length; i++)
            {
                int row = i / PerRow;
                int col = i % PerRow;
                int inRow = row < rows - 1 ? PerRow : total - PerRow * (rows - 1);
                float x = (col - (inRow - 1) * 0.5f) * PipStep;
                float y = gridBottom + PipSize * 0.5f + row * PipStep;
                ((RectTransform)pips[i].transform).anchoredPosition = new Vector2(x, y);
            }
        }
    }
}
