// Stand-in for Unity's colliders: Collider, SphereCollider, CapsuleCollider, BoxCollider, PhysicMaterial.
// Every shape is reduced to world space as a capsule (a sphere is a capsule of zero length) or an oriented box.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Carries no friction or bounciness values, unlike Unity's PhysicMaterial, so it serves only
    /// as a reference that colliders hold.
    /// </summary>
    public class PhysicMaterial : Object
    {
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private PhysicMaterial m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicMaterial sharedMaterial { get => m_Material; set => m_Material = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Every collider made (scene or asset), so queries need not search the whole scene.
        private static readonly List<Collider> s_all = new List<Collider>();
        protected Collider() { s_all.Add(this); }

        // Live = not destroyed, not an asset, enabled and on an active object.
        internal bool IsLive => !_destroyed && !_isAsset && m_Enabled && gameObject.activeInHierarchy;

        internal static List<Collider> AllLive()
        {
            s_all.RemoveAll(c => c._destroyed);
            return s_all.FindAll(c => c.IsLive);
        }

        /// <summary>
        /// A disabled collider, or one on an inactive object, still reports its shape's bounds
        /// here, while Unity gives empty bounds for those.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                GetBox(out Vector3 c, out Vector3 h, out Quaternion r);
                // Axis-aligned extents of the rotated box.
                Vector3 ax = r * new Vector3(h.x, 0, 0), ay = r * new Vector3(0, h.y, 0), az = r * new Vector3(0, 0, h.z);
                var e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, e * 2f);
            }
        }

        // World-space centre from a local centre, honouring position, rotation and scale.
        protected Vector3 WorldPoint(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(local, transform.lossyScale);
        protected Vector3 AbsScale { get { Vector3 s = transform.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }

        // An oriented box enclosing the shape (exact for BoxCollider).
        internal abstract void GetBox(out Vector3 center, out Vector3 halfExtents, out Quaternion rotation);
    }

    // Round shapes: a segment a..b swept by a radius.
    public abstract class RoundCollider : Collider
    {
        internal abstract void GetCapsule(out Vector3 a, out Vector3 b, out float radius);
        internal override void GetBox(out Vector3 center, out Vector3 halfExtents, out Quaternion rotation)
        {
            GetCapsule(out Vector3 a, out Vector3 b, out float r);
            center = (a + b) * 0.5f;
            rotation = Quaternion.identity;
            halfExtents = new Vector3(Mathf.Abs(b.x - a.x) * 0.5f + r, Mathf.Abs(b.y - a.y) * 0.5f + r, Mathf.Abs(b.z - a.z) * 0.5f + r);
        }
    }

    public class SphereCollider : RoundCollider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override void GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = WorldPoint(m_Center);
            Vector3 s = AbsScale;
            r = m_Radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
        }
    }

    public class CapsuleCollider : RoundCollider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        // 0 = x, 1 = y, 2 = z axis.
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override void GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = AbsScale;
            int d = Mathf.Clamp(m_Direction, 0, 2);
            float along = s[d], across = d == 0 ? Mathf.Max(s.y, s.z) : d == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
            r = m_Radius * across;
            float half = Mathf.Max(0f, m_Height * along * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[d] = 1f;
            Vector3 c = WorldPoint(m_Center), w = transform.rotation * axis * half;
            a = c - w;
            b = c + w;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override void GetBox(out Vector3 c, out Vector3 halfExtents, out Quaternion rotation)
        {
            c = WorldPoint(m_Center);
            rotation = transform.rotation;
            Vector3 s = AbsScale;
            halfExtents = new Vector3(Mathf.Abs(m_Size.x) * s.x, Mathf.Abs(m_Size.y) * s.y, Mathf.Abs(m_Size.z) * s.z) * 0.5f;
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }
}
