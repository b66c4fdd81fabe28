// Stand-in for UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D (headless): axis-aligned boxes and circles
// (world position + offset, scaled by lossyScale, no rotation) that Physics2D tests in its step and its queries.
using System;

namespace UnityEngine {
    public class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;

        protected Collider2D() {
            Physics2D.Hook();
        }

        internal Shape Shape() {
            Vector3 p = transform.position, k = transform.lossyScale;
            Shape s = new Shape { x = p.x + offset.x * k.x, y = p.y + offset.y * k.y, r = -1 };
            Size(ref s, Math.Abs(k.x), Math.Abs(k.y));
            return s;
        }

        internal virtual void Size(ref Shape s, float kx, float ky) {
        }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);

        internal override void Size(ref Shape s, float kx, float ky) {
            s.hx = size.x * kx / 2;
            s.hy = size.y * ky / 2;
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;

        internal override void Size(ref Shape s, float kx, float ky) {
            s.r = s.hx = s.hy = radius * Math.Max(kx, ky);
        }
    }
}
