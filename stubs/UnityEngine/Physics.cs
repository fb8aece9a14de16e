// Stand-in for Unity's Physics queries (Raycast, RaycastAll, SphereCast, SphereCastAll, OverlapSphere) and
// the per-frame step: constant forces push, rigidbodies move by velocity and trigger overlaps raise
// OnTriggerEnter/OnTriggerExit, except between layers the collision matrix keeps apart.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        private Vector3 _direction;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    // Contacts between solid colliders are not solved here, so no Collision is ever sent.
    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        /// <summary>
        /// Fixed here; in Unity Physics.gravity is a public property that scripts can set.
        /// </summary>
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        // Colliders the queries can see: live, in the mask and, unless asked otherwise, triggers too
        // (Unity's default, queriesHitTriggers = true).
        static List<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            return Collider.AllLive().FindAll(c => (mask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (Geometry.Distance(c, position) <= radius) result.Add(c);
            }
            return result.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hit, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, 0f, ray.direction, out hit, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            SphereCastAll(ray.origin, 0f, ray.direction, maxDistance, layerMask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] all = SphereCastAll(origin, radius, direction, maxDistance, layerMask, q);
            hit = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        // Hits sorted nearest first. Like Unity, a collider the sweep starts inside is not reported.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-10f) return hits.ToArray();
            foreach (Collider c in Candidates(layerMask, q))
            {
                // A collider the sweep already overlaps fails the cast and is left out; Unity's
                // raycasts and SphereCast skip it too, but Unity's SphereCastAll reports it with
                // distance 0, a zero point and a normal opposite the sweep.
                if (Geometry.Cast(c, origin, dir, radius, out float t, out Vector3 normal, out Vector3 point) && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, distance = t, normal = normal, point = point });
                }
            }
            // Unity leaves the order of RaycastAll and SphereCastAll results undefined, so code
            // that takes the first element as nearest depends on this sort.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Trigger pairs overlapping at the end of the previous step.
        static readonly HashSet<(Collider, Collider)> s_overlaps = new HashSet<(Collider, Collider)>();

        // The project's layer collision matrix: pairs of layers that raise no trigger messages.
        static readonly HashSet<int> s_ignoredLayers = new HashSet<int>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2);
            if (ignore) s_ignoredLayers.Add(key); else s_ignoredLayers.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return s_ignoredLayers.Contains(Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2));
        }

        // Called once per frame by the engine loop.
        public static void Simulate(float dt)
        {
            // One step uses the frame's dt; Unity steps physics at its fixed timestep, which can
            // run zero or several times in one frame.
            foreach (Object o in Object.FindObjectsOfType(typeof(ConstantForce)))
            {
                var push = (ConstantForce)o;
                Rigidbody pushed = push.GetComponent<Rigidbody>();
                if (push.enabled && pushed) pushed.AddForce(push.force + push.transform.rotation * push.relativeForce);
            }
            foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody)))
            {
                ((Rigidbody)o).Step(dt);
            }

            // Sweep and prune on world bounds along x, then the exact shape test.
            var live = Collider.AllLive().ConvertAll(c => (c, c.bounds));
            live.Sort((p, r) => p.Item2.min.x.CompareTo(r.Item2.min.x));
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                (Collider a, Bounds ba) = live[i];
                Vector3 amin = ba.min, amax = ba.max;
                for (int j = i + 1; j < live.Count && live[j].Item2.min.x <= amax.x; j++)
                {
                    (Collider b, Bounds bb) = live[j];
                    // No rigidbody is required here, so two triggers or a trigger and a static
                    // collider raise messages, whereas Unity sends trigger events only when at
                    // least one side has a Rigidbody.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Vector3 bmin = bb.min, bmax = bb.max;
                    if (bmin.y > amax.y || bmax.y < amin.y || bmin.z > amax.z || bmax.z < amin.z) continue;
                    // Colliders of one object, or of one rigidbody, do not trigger each other.
                    if (a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !Geometry.Overlap(a, b)) continue;
                    Rigidbody body = a.attachedRigidbody;
                    if (body && body == b.attachedRigidbody) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }
            // Exits first (only between colliders still live: Unity sends none for destroyed or disabled ones).
            foreach (var pair in s_overlaps)
            {
                if (now.Contains(pair)) continue;
                if (pair.Item1.IsLive && pair.Item2.IsLive) Send(pair, "OnTriggerExit");
            }
            var entered = new List<(Collider, Collider)>();
            foreach (var pair in now)
            {
                if (!s_overlaps.Contains(pair)) entered.Add(pair);
            }
            s_overlaps.Clear();
            s_overlaps.UnionWith(now);
            // Only enter and exit are raised; Unity also sends OnTriggerStay to each overlapping
            // pair on every physics step.
            foreach (var pair in entered)
            {
                // A handler may have disabled or destroyed one side meanwhile.
                if (pair.Item1.IsLive && pair.Item2.IsLive) Send(pair, "OnTriggerEnter");
            }
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
            if (pair.b.IsLive && pair.a.IsLive) pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
        }
    }

    // Shape tests on the world-space capsules and boxes the colliders report.
    static class Geometry
    {
        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        static Vector3 ClosestInBox(Vector3 p, Vector3 c, Vector3 h, Quaternion r)
        {
            Vector3 l = Quaternion.Inverse(r) * (p - c);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c + r * l;
        }

        // Distance from a point to the collider's surface (0 inside).
        public static float Distance(Collider col, Vector3 p)
        {
            if (col is RoundCollider round)
            {
                round.GetCapsule(out Vector3 a, out Vector3 b, out float r);
                return Mathf.Max(0f, (p - ClosestOnSegment(p, a, b)).magnitude - r);
            }
            col.GetBox(out Vector3 c, out Vector3 h, out Quaternion rot);
            return (p - ClosestInBox(p, c, h, rot)).magnitude;
        }

        public static bool Overlap(Collider x, Collider y)
        {
            if (x is RoundCollider rx && y is RoundCollider ry)
            {
                rx.GetCapsule(out Vector3 a1, out Vector3 b1, out float r1);
                ry.GetCapsule(out Vector3 a2, out Vector3 b2, out float r2);
                return SegmentDistance(a1, b1, a2, b2) <= r1 + r2;
            }
            if (x is RoundCollider || y is RoundCollider)
            {
                var round = (RoundCollider)(x is RoundCollider ? x : y);
                Collider box = x is RoundCollider ? y : x;
                round.GetCapsule(out Vector3 a, out Vector3 b, out float r);
                box.GetBox(out Vector3 c, out Vector3 h, out Quaternion rot);
                // Iterate closest points between the segment and the box (converges fast for convex pairs).
                Vector3 p = (a + b) * 0.5f;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 q = ClosestInBox(p, c, h, rot);
                    p = ClosestOnSegment(q, a, b);
                }
                return (p - ClosestInBox(p, c, h, rot)).magnitude <= r;
            }
            x.GetBox(out Vector3 c1, out Vector3 h1, out Quaternion q1);
            y.GetBox(out Vector3 c2, out Vector3 h2, out Quaternion q2);
            return BoxesOverlap(c1, h1, q1, c2, h2, q2);
        }

        // Separating-axis test for two oriented boxes.
        static bool BoxesOverlap(Vector3 c1, Vector3 h1, Quaternion q1, Vector3 c2, Vector3 h2, Quaternion q2)
        {
            Vector3[] u = { q1 * Vector3.right, q1 * Vector3.up, q1 * Vector3.forward };
            Vector3[] v = { q2 * Vector3.right, q2 * Vector3.up, q2 * Vector3.forward };
            var axes = new List<Vector3>(u);
            axes.AddRange(v);
            foreach (Vector3 a in u)
                foreach (Vector3 b in v)
                {
                    Vector3 cr = Vector3.Cross(a, b);
                    if (cr.sqrMagnitude > 1e-8f) axes.Add(cr.normalized);
                }
            Vector3 d = c2 - c1;
            foreach (Vector3 ax in axes)
            {
                float r1 = h1.x * Mathf.Abs(Vector3.Dot(u[0], ax)) + h1.y * Mathf.Abs(Vector3.Dot(u[1], ax)) + h1.z * Mathf.Abs(Vector3.Dot(u[2], ax));
                float r2 = h2.x * Mathf.Abs(Vector3.Dot(v[0], ax)) + h2.y * Mathf.Abs(Vector3.Dot(v[1], ax)) + h2.z * Mathf.Abs(Vector3.Dot(v[2], ax));
                if (Mathf.Abs(Vector3.Dot(d, ax)) > r1 + r2) return false;
            }
            return true;
        }

        static float SegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            // Closest points of two segments (Ericson, Real-Time Collision Detection 5.1.9).
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
            if (a < 1e-12f && e < 1e-12f) return r.magnitude;
            if (a < 1e-12f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
        }

        // Sweeps a sphere of radius rad from o along unit dir; t is the travel distance at first contact.
        public static bool Cast(Collider col, Vector3 o, Vector3 dir, float rad, out float t, out Vector3 normal, out Vector3 point)
        {
            t = 0; normal = Vector3.zero; point = Vector3.zero;
            if (col is RoundCollider round)
            {
                round.GetCapsule(out Vector3 a, out Vector3 b, out float r);
                float R = r + rad;
                if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= R * R) return false;
                if (!RayCapsule(o, dir, a, b, R, out t)) return false;
                Vector3 centre = o + dir * t;
                normal = (centre - ClosestOnSegment(centre, a, b)).normalized;
                point = centre - normal * rad;
                return true;
            }
            col.GetBox(out Vector3 c, out Vector3 h, out Quaternion rot);
            // The box grown by the sweep radius (slightly generous at edges and corners).
            Vector3 g = h + new Vector3(rad, rad, rad);
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = inv * (o - c), ld = inv * dir;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-9f)
                {
                    if (Mathf.Abs(lo[i]) > g[i]) return false;
                    continue;
                }
                float t1 = (-g[i] - lo[i]) / ld[i], t2 = (g[i] - lo[i]) / ld[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0) return false;
            t = tmin;
            Vector3 n = Vector3.zero;
            n[axis] = ld[axis] > 0 ? -1f : 1f;
            normal = rot * n;
            point = ClosestInBox(o + dir * t, c, h, rot);
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r, disc = b * b - cc;
            t = disc < 0 ? 0 : -b - Mathf.Sqrt(disc);
            return disc >= 0 && t >= 0;
        }

        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            if (RaySphere(o, d, a, r, out float ta)) t = ta;
            if (RaySphere(o, d, b, r, out float tb) && tb < t) t = tb;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = ab / len, m = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
                float A = dp.sqrMagnitude, B = Vector3.Dot(mp, dp), C = mp.sqrMagnitude - r * r, disc = B * B - A * C;
                if (A > 1e-12f && disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / A;
                    float s = Vector3.Dot(o + d * tc - a, u);
                    if (tc >= 0 && s >= 0 && s <= len && tc < t) t = tc;
                }
            }
            return !float.IsPositiveInfinity(t);
        }
    }
}
