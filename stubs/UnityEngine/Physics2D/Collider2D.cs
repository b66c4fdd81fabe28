// Stand-in for UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D (headless): boxes and circles (world position
// + offset, scaled by lossyScale and turned by the rotation; a turned box is kept as its axis-aligned bounds) that
// Physics2D tests in its step and its queries.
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
            Vector3 o = transform.rotation * new Vector3(offset.x * k.x, offset.y * k.y, 0);
            Shape s = new Shape { x = p.x + o.x, y = p.y + o.y, r = -1 };
            Size(ref s, Math.Abs(k.x), Math.Abs(k.y));
            return s;
        }

        internal virtual void Size(ref Shape s, float kx, float ky) {
        }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = new Vector2(1, 1);

        internal override void Size(ref Shape s, float kx, float ky) {
            Vector3 ax = transform.rotation * new Vector3(size.x * kx / 2, 0, 0);
            Vector3 ay = transform.rotation * new Vector3(0, size.y * ky / 2, 0);
            // A unit box turned 45° gets half-extents near 0.71; Unity keeps it turned.
            s.hx = Math.Abs(ax.x) + Math.Abs(ay.x);
            s.hy = Math.Abs(ax.y) + Math.Abs(ay.y);
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;

        internal override void Size(ref Shape s, float kx, float ky) {
            s.r = s.hx = s.hy = radius * Math.Max(kx, ky);
        }
    }
}
