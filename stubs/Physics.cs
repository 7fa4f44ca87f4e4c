// Stand-in for Unity's physics (Collider, BoxCollider, CharacterController, Rigidbody, Physics.Raycast,
// LayerMask): every collider is a box aligned with the world axes, which is all the game's scenes need.
using System.Linq;

namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public enum ForceMode
    {
        VelocityChange
    }

    public abstract class Collider : Behaviour
    {
        internal abstract (Vector3 min, Vector3 max) Box(Vector3 position);

        internal (Vector3 min, Vector3 max) Bounds => Box(transform.position);

        internal static Collider[] Live => FindObjectsByType<Collider>().Where(c => c.enabled).ToArray();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override (Vector3, Vector3) Box(Vector3 position) => (position + center - size * 0.5f, position + center + size * 0.5f);
    }

    public class CharacterController : Collider
    {
        private const float Touch = 1e-4f;

        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override (Vector3, Vector3) Box(Vector3 position)
        {
            var half = new Vector3(radius, height * 0.5f, radius);
            return (position + center - half, position + center + half);
        }

        /// <summary>
        /// Moves one axis at a time (y first), stopping at any collider outside this object's own
        /// hierarchy, and records what was hit.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var others = Collider.Live.Where(c => !c.transform.IsChildOf(transform)).ToArray();
            Vector3 start = transform.position;
            Vector3 position = start;
            var flags = CollisionFlags.None;

            // There is no step offset, slope limit or sliding here, so any box in the way stops
            // motion along that axis; Unity's controller climbs ledges up to its stepOffset and
            // slides along slopes.
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float delta = motion[axis];
                if (delta == 0f)
                    continue;

                var (min, max) = Box(position);
                foreach (var other in others)
                {
                    var (otherMin, otherMax) = other.Bounds;
                    bool across = Enumerable.Range(0, 3).Where(a => a != axis)
                        .All(a => min[a] < otherMax[a] - Touch && max[a] > otherMin[a] + Touch);
                    if (!across)
                        continue;
                    if (delta > 0f && otherMin[axis] >= max[axis] - Touch)
                        delta = Mathf.Max(0f, Mathf.Min(delta, otherMin[axis] - max[axis]));
                    else if (delta < 0f && otherMax[axis] <= min[axis] + Touch)
                        delta = Mathf.Min(0f, Mathf.Max(delta, otherMax[axis] - min[axis]));
                }

                if (delta != motion[axis])
                    flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                position[axis] += delta;
            }

            transform.position = position;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = (position - start) / Time.deltaTime;
            collisionFlags = flags;
            return flags;
        }
    }

    /// <summary>
    /// Keeps its velocities; nothing integrates them.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest enabled collider in the mask within range, skipping any that holds the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;

            foreach (var collider in Collider.Live.Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                var (min, max) = collider.Bounds;
                float enter = 0f;
                float exit = float.MaxValue;
                int enterAxis = -1;
                for (int a = 0; a < 3; a++)
                {
                    if (Mathf.Abs(dir[a]) < 1e-8f)
                    {
                        if (origin[a] < min[a] || origin[a] > max[a])
                            exit = -1f;
                        continue;
                    }
                    float t1 = (min[a] - origin[a]) / dir[a];
                    float t2 = (max[a] - origin[a]) / dir[a];
                    if (t1 > t2)
                        (t1, t2) = (t2, t1);
                    if (t1 > enter)
                    {
                        enter = t1;
                        enterAxis = a;
                    }
                    exit = Mathf.Min(exit, t2);
                }

                if (enterAxis < 0 || enter > exit || enter > best)
                    continue;

                best = enter;
                var normal = Vector3.zero;
                normal[enterAxis] = dir[enterAxis] > 0f ? -1f : 1f;
                hitInfo = new RaycastHit { point = origin + dir * enter, normal = normal, collider = collider };
            }

            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// The project's layer names by index, as the Tags and Layers settings hold them.
        /// </summary>
        public static readonly string[] layerNames = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(layerNames, layerName);
    }
}
