// Stand-in for UnityEngine.Collision2D, ContactPoint2D and RaycastHit2D (headless): what Physics2D hands to
// OnCollision*2D and returns from its ray and line casts.
namespace UnityEngine {
    public class Collision2D {
        internal Collider2D other;
        internal Rigidbody2D otherBody;
        internal ContactPoint2D[] points;

        public Collider2D collider { get { return other; } }
        public GameObject gameObject { get { return otherBody != null ? otherBody.gameObject : other.gameObject; } }
        public ContactPoint2D[] contacts { get { return points; } }
    }

    public struct ContactPoint2D {
        internal Vector2 at;

        public Vector2 point { get { return at; } }
    }

    public struct RaycastHit2D {
        internal Collider2D hitCollider;
        internal float hitDistance;

        public Collider2D collider { get { return hitCollider; } }
    }
}
