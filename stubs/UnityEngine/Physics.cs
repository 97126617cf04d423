// Stand-in for Unity's Rigidbody and Colliders (UnityEngine): data only, no simulation; plain replacement written for
// this mod's tests; not Unity's code.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None, Interpolate, Extrapolate,
    }

    public enum CollisionDetectionMode
    {
        Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative,
    }

    public partial class Rigidbody : Component
    {
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float angularDrag { get; set; } = 0.05f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 velocity { get; set; }
    }

    public partial class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
    }

    public partial class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    }

    public partial class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
    }
}
