// Stand-in for UnityEngine.Physics2D (headless): a plain 2D world, no rotation and no solver. Each fixed step moves the
// Rigidbody2Ds by their velocity, finds touching colliders, pushes dynamic bodies out of solid ones and sends
// OnTrigger*2D / OnCollision*2D (Enter, Stay, Exit); the queries test the same boxes and circles.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
    internal struct Shape {
        public float x, y, hx, hy, r;

        public bool Round { get { return r >= 0; } }
    }

    internal struct Hit {
        public float nx, ny, depth, px, py;
    }

    public class Physics2D {
        const float Skin = 0.01f;
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesHitTriggers = true;

        static readonly HashSet<long> ignored = new HashSet<long>();
        static readonly int[] layerMasks = new int[32];
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        class Entry {
            public Collider2D c;
            public Rigidbody2D body;
            public GameObject go, bodyGo;
            public Shape s;
            public int id, layer;
        }

        class Contact {
            public Entry a, b;
            public bool trigger;
            public Hit hit;
        }

        static Physics2D() {
            Engine.FixedStepped += Step;
            Engine.Resetting += Reset;
            Reset();
        }

        internal static void Hook() {
        }

        static void Reset() {
            ignored.Clear();
            contacts = new Dictionary<long, Contact>();
            queriesHitTriggers = true;
            for (int i = 0; i < 32; i++) {
                layerMasks[i] = ~0;
            }
            // The project's collision matrix: Carrier parks a pickup on "Dead" so that nothing touches it.
            int dead = LayerMask.NameToLayer("Dead");
            for (int i = 0; i < 32; i++) {
                IgnoreLayerCollision(dead, i, true);
            }
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) {
            long key = Key(collider1.GetInstanceID(), collider2.GetInstanceID());
            if (ignore) {
                ignored.Add(key);
            } else {
                ignored.Remove(key);
            }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            if (ignore) {
                layerMasks[layer1] &= ~(1 << layer2);
                layerMasks[layer2] &= ~(1 << layer1);
            } else {
                layerMasks[layer1] |= 1 << layer2;
                layerMasks[layer2] |= 1 << layer1;
            }
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) {
            return Select(layerMask, s => Contains(s, point.x, point.y));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) {
            Shape q = new Shape { x = point.x, y = point.y, hx = radius, hy = radius, r = radius };
            return Select(layerMask, s => Overlap(q, s, out _));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
                                                int layerMask = DefaultRaycastLayers) {
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 0 ? direction.x / len : 0, dy = len > 0 ? direction.y / len : 0;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Entry e in Colliders(false)) {
                float t;
                if (Queried(e, layerMask) && Ray(e.s, origin.x, origin.y, dx, dy, distance, out t)) {
                    hits.Add(new RaycastHit2D { hitCollider = e.c, hitDistance = t });
                }
            }
            hits.Sort((p, q) => p.hitDistance.CompareTo(q.hitDistance));
            return hits.ToArray();
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) {
            Vector2 d = new Vector2(end.x - start.x, end.y - start.y);
            return RaycastAll(start, d, (float)Math.Sqrt(d.x * d.x + d.y * d.y), layerMask);
        }

        static bool Queried(Entry e, int layerMask) {
            return (layerMask & (1 << e.layer)) != 0 && (queriesHitTriggers || !e.c.isTrigger);
        }

        static Collider2D[] Select(int layerMask, Func<Shape, bool> test) {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Entry e in Colliders(false)) {
                if (Queried(e, layerMask) && test(e.s)) {
                    found.Add(e.c);
                }
            }
            return found.ToArray();
        }

        static List<Entry> Colliders(bool bodies) {
            List<Entry> list = new List<Entry>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) {
                GameObject go = c.gameObject;
                if (!c.enabled || !go.activeInHierarchy) {
                    continue;
                }
                Entry e = new Entry { c = c, go = go, s = c.Shape(), id = c.GetInstanceID(), layer = go.layer };
                Rigidbody2D body = bodies ? c.GetComponentInParent<Rigidbody2D>() : null;
                if (body != null) {
                    e.body = body;
                    e.bodyGo = body.gameObject;
                }
                list.Add(e);
            }
            return list;
        }

        static long Key(int a, int b) {
            return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        }

        static void Step(float dt) {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) {
                body.Integrate(dt);
            }
            List<Entry> all = Colliders(true);
            List<Entry> moving = all.FindAll(e => e.body != null);
            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            foreach (Entry a in moving) {
                foreach (Entry b in all) {
                    if (ReferenceEquals(a.body, b.body) || (b.body != null && b.id < a.id)) {
                        continue;
                    }
                    long key = Key(a.id, b.id);
                    if (ignored.Contains(key) || (layerMasks[a.layer] & (1 << b.layer)) == 0) {
                        continue;
                    }
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    bool dynA = !a.body.isKinematic, dynB = b.body != null && !b.body.isKinematic;
                    Hit h;
                    // Solid pairs where neither body is dynamic are skipped before any test, so a
                    // kinematic body meeting a static or kinematic collider gets no collision
                    // messages, as in Unity's default; a trigger still reports such pairs.
                    if ((!trigger && !dynA && !dynB) || !Overlap(a.s, b.s, out h)) {
                        continue;
                    }
                    if (!trigger) {
                        Separate(a, b, h, dynA, dynB, moving);
                    }
                    now[key] = new Contact { a = a, b = b, trigger = trigger, hit = h };
                }
            }
            Dictionary<long, Contact> before = contacts;
            contacts = now;
            foreach (KeyValuePair<long, Contact> pair in now) {
                Contact old;
                bool had = before.TryGetValue(pair.Key, out old);
                if (had && old.trigger != pair.Value.trigger) {
                    Send(old, "Exit");
                    had = false;
                }
                Send(pair.Value, had ? "Stay" : "Enter");
            }
            foreach (KeyValuePair<long, Contact> pair in before) {
                if (!now.ContainsKey(pair.Key)) {
                    Send(pair.Value, "Exit");
                }
            }
        }

        /// <summary>
        /// Unlike Unity's Box2D solver, which weighs mass and applies material friction and
        /// bounciness, this moves two dynamic bodies half the overlap each (a lone dynamic body
        /// takes all of it). Each pushed body loses only the part of its velocity heading into the
        /// other, so there is no bounce; depth 0.004 between two dynamic boxes moves each by 0.002.
        /// </summary>
        static void Separate(Entry a, Entry b, Hit h, bool dynA, bool dynB, List<Entry> moving) {
            float share = dynA && dynB ? 0.5f : 1;
            float push = Math.Max(h.depth, 0) * share;
            if (dynA) {
                Push(a.body, h.nx, h.ny, push, moving);
            }
            if (dynB) {
                Push(b.body, -h.nx, -h.ny, push, moving);
            }
        }

        static void Push(Rigidbody2D body, float nx, float ny, float push, List<Entry> moving) {
            Vector2 v = body.velocity;
            float into = v.x * nx + v.y * ny;
            if (into < 0) {
                body.velocity = body.Constrain(v.x - nx * into, v.y - ny * into);
            }
            Vector2 d = body.Constrain(nx * push, ny * push);
            if (d.x == 0 && d.y == 0) {
                return;
            }
            body.transform.position += new Vector3(d.x, d.y, 0);
            foreach (Entry e in moving) {
                if (ReferenceEquals(e.body, body)) {
                    e.s.x += d.x;
                    e.s.y += d.y;
                }
            }
        }

        static void Send(Contact c, string phase) {
            Hit h = c.hit;
            if (c.trigger) {
                Deliver(c.a, "OnTrigger" + phase + "2D", c.b.c);
                Deliver(c.b, "OnTrigger" + phase + "2D", c.a.c);
                return;
            }
            bool exit = phase == "Exit";
            Deliver(c.a, "OnCollision" + phase + "2D", Collision(c.b, exit, h.px, h.py));
            Deliver(c.b, "OnCollision" + phase + "2D", Collision(c.a, exit, h.px, h.py));
        }

        static Collision2D Collision(Entry other, bool exit, float px, float py) {
            ContactPoint2D[] points = exit ? new ContactPoint2D[0]
                : new[] { new ContactPoint2D { at = new Vector2(px, py) } };
            return new Collision2D { other = other.c, otherBody = other.body, points = points };
        }

        static void Deliver(Entry e, string message, object argument) {
            if (e.go != null) {
                e.go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
            if (e.bodyGo != null && !ReferenceEquals(e.bodyGo, e.go)) {
                e.bodyGo.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Box2D's boxes carry a skin of Skin, so boxes touch within it; the normal points from b to a.
        static bool Overlap(Shape a, Shape b, out Hit h) {
            h = new Hit();
            float dx = a.x - b.x, dy = a.y - b.y;
            float skin = (a.Round ? 0 : Skin) + (b.Round ? 0 : Skin);
            if (Math.Abs(dx) > a.hx + b.hx + skin || Math.Abs(dy) > a.hy + b.hy + skin) {
                return false;
            }
            if (a.Round && b.Round) {
                float d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d > a.r + b.r) {
                    return false;
                }
                h.nx = d > 0 ? dx / d : 0;
                h.ny = d > 0 ? dy / d : 1;
                h.depth = a.r + b.r - d;
                h.px = b.x + h.nx * b.r;
                h.py = b.y + h.ny * b.r;
                return true;
            }
            if (a.Round) {
                return CircleBox(a, b, out h);
            }
            if (b.Round) {
                bool hit = CircleBox(b, a, out h);
                h.nx = -h.nx;
                h.ny = -h.ny;
                return hit;
            }
            float ox = a.hx + b.hx - Math.Abs(dx), oy = a.hy + b.hy - Math.Abs(dy);
            if (ox < oy) {
                h.nx = dx < 0 ? -1 : 1;
                h.depth = ox;
            } else {
                h.ny = dy < 0 ? -1 : 1;
                h.depth = oy;
            }
            h.px = (Math.Max(a.x - a.hx, b.x - b.hx) + Math.Min(a.x + a.hx, b.x + b.hx)) / 2;
            h.py = (Math.Max(a.y - a.hy, b.y - b.hy) + Math.Min(a.y + a.hy, b.y + b.hy)) / 2;
            return true;
        }

        static bool CircleBox(Shape c, Shape b, out Hit h) {
            h = new Hit();
            float qx = Math.Clamp(c.x, b.x - b.hx, b.x + b.hx), qy = Math.Clamp(c.y, b.y - b.hy, b.y + b.hy);
            float dx = c.x - qx, dy = c.y - qy;
            if (dx != 0 || dy != 0) {
                float d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d > c.r + Skin) {
                    return false;
                }
                h.nx = dx / d;
                h.ny = dy / d;
                h.depth = c.r - d;
                h.px = qx;
                h.py = qy;
                return true;
            }
            float ex = b.hx - Math.Abs(c.x - b.x), ey = b.hy - Math.Abs(c.y - b.y);
            if (ex < ey) {
                h.nx = c.x < b.x ? -1 : 1;
                h.depth = ex + c.r;
            } else {
                h.ny = c.y < b.y ? -1 : 1;
                h.depth = ey + c.r;
            }
            h.px = c.x;
            h.py = c.y;
            return true;
        }

        static bool Contains(Shape s, float x, float y) {
            float dx = x - s.x, dy = y - s.y;
            return s.Round ? dx * dx + dy * dy <= s.r * s.r : Math.Abs(dx) <= s.hx && Math.Abs(dy) <= s.hy;
        }

        static bool Ray(Shape s, float ox, float oy, float dx, float dy, float max, out float t) {
            t = 0;
            if (s.Round) {
                float fx = ox - s.x, fy = oy - s.y, b = fx * dx + fy * dy, c = fx * fx + fy * fy - s.r * s.r;
                if (c <= 0) {
                    return true;
                }
                float disc = b * b - c;
                if (disc < 0) {
                    return false;
                }
                t = -b - (float)Math.Sqrt(disc);
                return t >= 0 && t <= max;
            }
            float lo = 0, hi = max;
            if (!Slab(ox, dx, s.x - s.hx, s.x + s.hx, ref lo, ref hi) || !Slab(oy, dy, s.y - s.hy, s.y + s.hy, ref lo, ref hi)) {
                return false;
            }
            t = lo;
            return true;
        }

        static bool Slab(float o, float d, float min, float max, ref float lo, ref float hi) {
            if (Math.Abs(d) < 1e-9f) {
                return o >= min && o <= max;
            }
            float t1 = (min - o) / d, t2 = (max - o) / d;
            lo = Math.Max(lo, Math.Min(t1, t2));
            hi = Math.Min(hi, Math.Max(t1, t2));
            return lo <= hi;
        }
    }
}
