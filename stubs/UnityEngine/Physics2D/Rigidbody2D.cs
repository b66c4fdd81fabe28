// Stand-in for UnityEngine.Rigidbody2D (headless): a unit-mass body without gravity or rotation whose velocity and
// forces Physics2D integrates in the fixed step, moving the transform.
namespace UnityEngine {
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    [System.Flags]
    public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public class Rigidbody2D : Component {
        public Vector2 velocity;
        public bool isKinematic;
        public RigidbodyConstraints2D constraints;
        [System.NonSerialized] Vector2 force;

        public Rigidbody2D() {
            Physics2D.Hook();
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
            if (isKinematic) {
                return;
            }
            if (mode == ForceMode2D.Impulse) {
                velocity = new Vector2(velocity.x + force.x, velocity.y + force.y);
            } else {
                this.force = new Vector2(this.force.x + force.x, this.force.y + force.y);
            }
        }

        /// <summary>
        /// Bodies here never sleep, so this does nothing; in Unity it wakes a sleeping body.
        /// </summary>
        public void WakeUp() {
        }

        internal void Integrate(float dt) {
            if (!isKinematic) {
                velocity = new Vector2(velocity.x + force.x * dt, velocity.y + force.y * dt);
            }
            force = new Vector2(0, 0);
            velocity = Constrain(velocity.x, velocity.y);
            if (velocity.x != 0 || velocity.y != 0) {
                transform.position += new Vector3(velocity.x * dt, velocity.y * dt, 0);
            }
        }

        internal Vector2 Constrain(float x, float y) {
            return new Vector2((constraints & RigidbodyConstraints2D.FreezePositionX) != 0 ? 0 : x,
                               (constraints & RigidbodyConstraints2D.FreezePositionY) != 0 ? 0 : y);
        }
    }
}
