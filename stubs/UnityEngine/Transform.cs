// Stand-in for UnityEngine (host engine): Transform hierarchy and RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        Transform _parent;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.destroyed) p = null;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            var ps = p is null ? Vector3.one : p.lossyScale;
            localScale = new(D(scale.x, ps.x), D(scale.y, ps.y), D(scale.z, ps.z));
        }
        static float D(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var l = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent is null ? l : _parent.TransformPoint(l);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var l = _parent is null ? w : _parent.InverseTransformPoint(w);
            var r = Quaternion.Inverse(localRotation) * (l - localPosition);
            return new(D(r.x, localScale.x), D(r.y, localScale.y), D(r.z, localScale.z));
        }

        public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform hit = null;
                foreach (var c in t.children) if (c.name == part) { hit = c; break; }
                if (hit is null) return null;
                t = hit;
            }
            return t;
        }
        internal static bool PathMatches(Transform t, string path)
        {
            var parts = path.Trim('/').Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, t = t._parent)
                if (t is null || t.name != parts[i]) return false;
            return !path.StartsWith("/") || t is null;
        }
        internal virtual void CopyFrom(Transform o) { localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale; }
        internal void TakeOver(Transform o)
        {
            _parent = o._parent;
            if (_parent is not null) _parent.children[_parent.children.IndexOf(o)] = this;
            foreach (var c in o.children) { children.Add(c); c._parent = this; }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        /// <summary>
        /// Equals localPosition here, ignoring the anchors, whereas in Unity it is measured from
        /// the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The size comes only from sizeDelta here, whereas Unity adds the span between the anchors
        /// within the parent's rect.
        /// </summary>
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        internal override void CopyFrom(Transform o)
        {
            base.CopyFrom(o);
            if (o is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; }
        }
    }
}
