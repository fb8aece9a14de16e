// Stand-in for Unity's navigation (UnityEngine.AI): there is no baked NavMesh, so all space counts as walkable.
// An agent walks straight toward its destination and turns to face where it walks.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point lies on the (unbounded) walkable area, so the nearest walkable point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_Acceleration = 8f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private bool m_AutoBraking = true;
        [System.NonSerialized] private Vector3 _destination;
        [System.NonSerialized] private bool _hasPath;
        [System.NonSerialized] private Vector3 _velocity;

        public float speed { get => m_Speed; set => m_Speed = value; }
        // Degrees per second.
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        // Stored only: the agent reaches full speed at once.
        public float acceleration { get => m_Acceleration; set => m_Acceleration = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public bool autoBraking { get => m_AutoBraking; set => m_AutoBraking = value; }
        public bool isStopped { get; set; }
        public Vector3 velocity => _velocity;
        public Vector3 destination => _hasPath ? _destination : transform.position;
        public float remainingDistance => _hasPath ? (_destination - transform.position).magnitude : 0f;
        public Vector3 nextPosition { get => transform.position; set => transform.position = value; }

        // Like Unity, an agent that is disabled or on an inactive object takes no destination.
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void Stop() { isStopped = true; _velocity = Vector3.zero; }
        public void Resume() { isStopped = false; }
        public void Move(Vector3 offset) { if (isActiveAndEnabled) transform.position += offset; }

        protected internal override void EngineUpdate()
        {
            _velocity = Vector3.zero;
            if (!_hasPath || isStopped) return;
            Vector3 to = _destination - transform.position;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(m_StoppingDistance, 1e-4f)) return;
            // Never step past the stopping point.
            float step = Mathf.Min(m_Speed * Time.deltaTime, dist - m_StoppingDistance);
            if (step <= 0f) return;
            Vector3 dir = to / dist;
            transform.position += dir * step;
            if (Time.deltaTime > 0f) _velocity = dir * (step / Time.deltaTime);
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), m_AngularSpeed * Time.deltaTime);
            }
        }
    }
}
