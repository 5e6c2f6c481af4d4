// Stand-in for Unity's navigation (UnityEngine.AI): the whole floor is walkable, so an agent moves
// straight toward its destination at its speed each frame and every path is complete.
using System.Linq;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Always succeeds with the source position itself in this stub, ignoring maxDistance and
        /// areaMask; Unity returns false when no point of the navigation mesh lies within
        /// maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool updatePosition = true;
        [System.NonSerialized] Vector3? next;
        [System.NonSerialized] Vector3? target;

        public Vector3 destination
        {
            get => target ?? transform.position;
            set => target = value;
        }

        public Vector3 nextPosition
        {
            get => next ?? transform.position;
            set => next = value;
        }

        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => enabled ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        internal static void StepAll(float dt)
        {
            foreach (NavMeshAgent agent in EngineHost.LiveBehaviours().OfType<NavMeshAgent>().Where(a => a.isActiveAndEnabled).ToArray())
            {
                agent.next = Vector3.MoveTowards(agent.nextPosition, agent.destination, agent.speed * dt);
                if (agent.updatePosition) agent.transform.position = agent.next.Value;
            }
        }
    }
}
