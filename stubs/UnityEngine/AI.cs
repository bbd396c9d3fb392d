// Stand-in for Unity's navigation (UnityEngine.AI): the ground plane y = 0 is the whole walkable
// navmesh, and each agent walks straight toward its destination at its speed, turning to face its way.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public float distance { get; internal set; }
        public bool hit { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// areaMask is ignored here, unlike Unity, which samples only the masked areas.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var onGround = new Vector3(sourcePosition.x, 0f, sourcePosition.z);
            float d = Mathf.Abs(sourcePosition.y);
            hit = d <= maxDistance ? new NavMeshHit { position = onGround, distance = d, hit = true } : default;
            return hit.hit;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3? target;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float baseOffset { get; set; }
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; private set; }

        public Vector3 destination => target ?? transform.position;
        public bool hasPath => target.HasValue;
        public float remainingDistance => target.HasValue ? Vector3.Distance(Flat(transform.position), Flat(target.Value)) : 0f;

        public bool SetDestination(Vector3 position)
        {
            if (!isActiveAndEnabled) return false;
            target = Flat(position);
            return true;
        }

        public void ResetPath() => target = null;
        /// <summary>
        /// Warp always succeeds here; Unity returns false when no navmesh lies near the position.
        /// </summary>
        public bool Warp(Vector3 position)
        {
            transform.position = Flat(position) + Vector3.up * baseOffset;
            return true;
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        void Move(float dt)
        {
            velocity = Vector3.zero;
            if (isStopped || !target.HasValue) return;
            Vector3 pos = Flat(transform.position), to = target.Value - pos;
            float left = to.magnitude - stoppingDistance;
            if (left <= 1e-4f) return;
            Vector3 step = to.normalized * Mathf.Min(speed * dt, left);
            velocity = dt > 0 ? step / dt : Vector3.zero;
            transform.position = pos + step + Vector3.up * baseOffset;
            if (updateRotation && step != Vector3.zero)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(step), angularSpeed * dt);
        }

        internal static void StepAll(float dt)
        {
            foreach (var c in Engine.ActiveComponents())
                if (c is NavMeshAgent agent && agent.enabled) agent.Move(dt);
        }
    }
}
