// Stand-in for Unity's Rigidbody: carries velocity, forces and explosion impulses; Physics.Simulate moves it.
// Also ConstantForce, which Physics.Simulate applies to its Rigidbody each step.
// There is no contact solving: a body only flies by its velocity (and gravity).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [System.NonSerialized] private Vector3 _velocity, _angularVelocity, _force, _torque;

        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(1e-7f, value); }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 velocity { get => _velocity; set => _velocity = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Apply(force, mode, ref _force, ref _velocity); }

        // Inertia is taken as that of a unit sphere of this mass.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Apply(torque, mode, ref _torque, ref _angularVelocity); }

        // Force and Acceleration build up until the next step, Impulse and VelocityChange act at once;
        // the modes without "Acceleration" or "Change" in their name are divided by the mass.
        private void Apply(Vector3 v, ForceMode mode, ref Vector3 pending, ref Vector3 speed)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) { v = v / m_Mass; }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) { pending += v; }
            else { speed += v; }
        }

        // Pushes away from the explosion, fading linearly to nothing at radius; upwardsModifier lowers the
        // apparent explosion point, which lifts the push (as Unity documents).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 centre = transform.position;
            Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = centre - origin;
            float dist = (centre - explosionPosition).magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float fade = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up;
            AddForce(dir * explosionForce * fade, mode);
        }

        internal void Step(float dt)
        {
            if (m_IsKinematic || !this || !gameObject.activeInHierarchy)
            {
                _force = _torque = Vector3.zero;
                return;
            }
            _velocity += (_force + (m_UseGravity ? Physics.gravity : Vector3.zero)) * dt;
            _angularVelocity += _torque * dt;
            _force = _torque = Vector3.zero;
            _angularVelocity *= 1f / (1f + m_AngularDrag * dt);
            transform.position += _velocity * dt;
            float w = _angularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, _angularVelocity) * transform.rotation;
        }
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force;
        public Vector3 relativeForce;
    }
}
