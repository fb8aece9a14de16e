// Stand-in for Unity's Transform and RectTransform: a local position/rotation/scale hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        [System.NonSerialized] internal Transform _parent;
        [System.NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        [System.NonSerialized] private Vector3 _localPosition;
        [System.NonSerialized] private Quaternion _localRotation = new Quaternion(0, 0, 0, 1);
        [System.NonSerialized] private Vector3 _localScale = new Vector3(1, 1, 1);

        internal Transform() { }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : Mul(_parent.rotation, _localRotation); }
            set { _localRotation = _parent == null ? value : Mul(Inv(_parent.rotation), value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Multiplies scales axis by axis and ignores parent rotation, unlike Unity, which folds
        /// rotated parent scale into this value.
        /// </summary>
        public Vector3 lossyScale { get { return _parent == null ? _localScale : Scale(_parent.lossyScale, _localScale); } }

        public Vector3 forward { get { return Rot(rotation, new Vector3(0, 0, 1)); } set { rotation = Quaternion.LookRotation(value, new Vector3(0, 1, 0)); } }
        public Vector3 right { get { return Rot(rotation, new Vector3(1, 0, 0)); } }
        public Vector3 up { get { return Rot(rotation, new Vector3(0, 1, 0)); } }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t._parent != null) { t = t._parent; } return t; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) { return; }
            for (Transform t = p; t != null; t = t._parent) { if (t == this) { Debug.LogError("Cannot parent a transform to its own child"); return; } }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                _localScale = p == null ? scale : Scale(scale, Recip(p.lossyScale));
            }
            // A child put under a prefab becomes part of that asset.
            if (p != null && p._isAsset && !_isAsset) { Resources.MakeAsset(gameObject); return; }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive && !_isAsset)
            {
                if (nowActive) { Lifecycle.Activate(gameObject); } else { Lifecycle.Deactivate(gameObject); }
            }
        }
        public void DetachChildren() { foreach (Transform c in _children.ToArray()) { c.SetParent(null); } }

        /// <summary>
        /// A root always gives 0 here, and SetSiblingIndex below does nothing for roots, unlike
        /// Unity, which orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) { return; }
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // Path of child names separated by '/'.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) { continue; }
                Transform next = null;
                foreach (Transform c in t._children) { if (c.name == part) { next = c; break; } }
                if (next == null) { return null; }
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = _localPosition + Rot(_localRotation, Scale(_localScale, p));
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = _parent == null ? p : _parent.InverseTransformPoint(p);
            return Scale(Rot(Inv(_localRotation), local - _localPosition), Recip(_localScale));
        }
        public Vector3 TransformDirection(Vector3 d) { return Rot(rotation, d); }

        public void Translate(Vector3 t) { Translate(t, Space.Self); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(Vector3 t, Space relativeTo) { position = position + (relativeTo == Space.Self ? TransformDirection(t) : t); }
        public void Translate(Vector3 t, Transform relativeTo) { position = position + (relativeTo != null ? relativeTo.TransformDirection(t) : t); }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) { _localRotation = Mul(_localRotation, q); }
            else { rotation = Mul(q, rotation); }
        }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) { _localRotation = Mul(_localRotation, q); }
            else { rotation = Mul(q, rotation); }
        }

        public void LookAt(Transform target) { LookAt(target.position, new Vector3(0, 1, 0)); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, new Vector3(0, 1, 0)); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.x * d.x + d.y * d.y + d.z * d.z > 1e-12f) { rotation = Quaternion.LookRotation(d, worldUp); }
        }

        // Own quaternion/vector helpers so the hierarchy maths relies only on the x/y/z/w fields.
        internal static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        internal static Quaternion Inv(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) { return new Quaternion(0, 0, 0, 1); }
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }
        internal static Vector3 Rot(Quaternion q, Vector3 v)
        {
            // v' = v + 2w(u x v) + 2u x (u x v)
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }
        private static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        private static Vector3 Recip(Vector3 a) { return new Vector3(a.x == 0 ? 0 : 1 / a.x, a.y == 0 ? 0 : 1 / a.y, a.z == 0 ? 0 : 1 / a.z); }

        // Copies the local placement and layout data of a clone's source.
        internal virtual void CopyFrom(Transform src)
        {
            _localPosition = src._localPosition; _localRotation = src._localRotation; _localScale = src._localScale;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Reads and writes localPosition x and y directly, unlike Unity, where anchoredPosition is
        /// measured from the anchors' reference point.
        /// </summary>
        public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector2 sizeDelta { get; set; }

        // No layout engine: the rect is the size delta around a centred pivot.
        public Rect rect { get { return new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
