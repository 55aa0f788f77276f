// Stand-in for UnityEngine.AI and Unity.AI.Navigation, written from the callers in src/: once a
// surface is built, the walkable ground is the plane y = 0, and an agent walks straight to its
// destination at its speed.
namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static bool construida;

        /// <summary>The ground point under <paramref name="sourcePosition"/>, if it lies within maxDistance of it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return construida && Mathf.Abs(sourcePosition.y) <= maxDistance;
        }

        public static void SetAreaCost(int areaIndex, float cost) { }

        internal static void Reiniciar() => construida = false;
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3? destino;

        public float radius { get; set; }
        public float height { get; set; }
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; }
        public float acceleration { get; set; }
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; }
        public bool hasPath => destino != null;
        public bool pathPending => false;
        public Vector3 velocity { get; private set; }
        public float remainingDistance => destino == null ? 0f : Vector3.Distance(transform.position, destino.Value);

        public bool SetDestination(Vector3 target)
        {
            destino = target;
            return true;
        }

        public void ResetPath()
        {
            destino = null;
            velocity = Vector3.zero;
        }

        /// <summary>As in Unity, a point off the walkable ground (none within the agent's height) is refused and the agent stays.</summary>
        public bool Warp(Vector3 newPosition)
        {
            if (!NavMesh.SamplePosition(newPosition, out _, height, NavMesh.AllAreas)) return false;
            ResetPath();
            transform.position = newPosition;
            return true;
        }

        public void Move(Vector3 offset) => transform.position += offset;

        internal void Avanzar(float dt)
        {
            if (destino == null) return;
            Vector3 falta = destino.Value - transform.position;
            float paso = Mathf.Min(speed * dt, falta.magnitude);
            velocity = paso > 0f ? falta.normalized * speed : Vector3.zero;
            transform.position += falta.normalized * paso;
        }
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects { All, Volume, Children }

    public class NavMeshSurface : UnityEngine.MonoBehaviour
    {
        public CollectObjects collectObjects { get; set; }
        public UnityEngine.AI.NavMeshCollectGeometry useGeometry { get; set; }
        public void BuildNavMesh() => UnityEngine.AI.NavMesh.construida = true;
    }

    public class NavMeshModifier : UnityEngine.MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
