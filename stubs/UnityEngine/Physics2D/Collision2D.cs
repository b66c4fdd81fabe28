// Stand-in for UnityEngine.Collision2D, ContactPoint2D and RaycastHit2D (headless): what Physics2D hands to
// OnCollision*2D and returns from its ray and line casts.
namespace UnityEngine {
    public class Collision2D {
        internal Collider2D other;
        internal Rigidbody2D otherBody;
        internal ContactPoint2D[] points;

        public Collider2D collider { get { return other; } }
        public Rigidbody2D rigidbody { get { return otherBody; } }
        public GameObject gameObject { get { return otherBody != null ? otherBody.gameObject : other.gameObject; } }
        public ContactPoint2D[] contacts { get { return points; } }
    }

    public struct ContactPoint2D {
        internal Vector2 at, towards;

        public Vector2 point { get { return at; } }
        public Vector2 normal { get { return towards; } }
    }

    public struct RaycastHit2D {
        internal Collider2D hitCollider;
        internal Vector2 hitPoint;
        internal float hitDistance;

        public Collider2D collider { get { return hitCollider; } }
        public Vector2 point { get { return hitPoint; } }
        public float distance { get { return hitDistance; } }
        public Transform transform { get { return hitCollider != null ? hitCollider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) {
            return hit.hitCollider != null;
        }
    }
}
