// Stand-in for UnityEngine.Transform: the parent/child tree with local position, rotation and scale, and the
// world values composed through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        [System.NonSerialized] internal List<Transform> children = new List<Transform>();
        [System.NonSerialized] Transform parentTransform;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = new Quaternion(0f, 0f, 0f, 1f);
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        internal Transform() {
        }

        public Transform parent {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount { get { return children.Count; } }

        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentTransform == null ? localRotation : Multiply(parentTransform.rotation, localRotation); }
            set { localRotation = parentTransform == null ? value : Multiply(Inverse(parentTransform.rotation), value); }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale {
            get {
                Vector3 s = localScale;
                // Scales multiply axis by axis with parent rotation ignored, whereas Unity derives
                // lossyScale from the world matrix, so rotated parents with non-uniform scale give
                // other values there.
                return parentTransform == null ? s : Scale(parentTransform.lossyScale, s);
            }
        }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 local = localPosition + Rotate(localRotation, Scale(localScale, point));
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unrotated = Rotate(Inverse(localRotation), p - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x == 0f ? 0f : unrotated.x / s.x, s.y == 0f ? 0f : unrotated.y / s.y, s.z == 0f ? 0f : unrotated.z / s.z);
        }

        public void SetParent(Transform newParent) {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            // Only this transform itself is refused as parent; one of its descendants is accepted,
            // whereas Unity never lets a transform become its own ancestor.
            if (newParent == this || ReferenceEquals(newParent, parentTransform)) {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) {
                newParent.children.Add(this);
                if (!gameObject.isAsset && newParent.gameObject.scene.handle != gameObject.scene.handle) {
                    gameObject.MoveToScene(newParent.gameObject.scene);
                }
            }
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? new Vector3(1f, 1f, 1f) : newParent.lossyScale;
                localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            gameObject.RefreshActive();
        }

        public Transform GetChild(int index) {
            // An index out of range throws the list's ArgumentOutOfRangeException here; Unity
            // throws a UnityException saying the child is out of bounds.
            return children[index];
        }

        public Transform Find(string path) {
            Transform current = this;
            foreach (string part in path.Split('/')) {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null) {
                    return null;
                }
            }
            return current;
        }

        public void DetachChildren() {
            foreach (Transform child in children.ToArray()) {
                child.SetParent(null);
            }
        }

        public void SetAsLastSibling() {
            // A root transform keeps its place here, whereas Unity moves it to the end of its
            // scene's root objects.
            if (parentTransform != null) {
                parentTransform.children.Remove(this);
                parentTransform.children.Add(this);
            }
        }

        public void Translate(Vector3 translation) {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.World ? translation : Rotate(rotation, translation);
        }

        public void Translate(float x, float y, float z) {
            Translate(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) {
                localRotation = Multiply(localRotation, turn);
            } else {
                rotation = Multiply(turn, rotation);
            }
        }

        public void Rotate(float x, float y, float z) {
            Rotate(new Vector3(x, y, z));
        }

        public IEnumerator GetEnumerator() {
            return children.ToArray().GetEnumerator();
        }

        // A new Transform subclass (RectTransform) takes this one's place on its GameObject.
        internal void MoveTo(Transform other) {
            other.localPosition = localPosition;
            other.localRotation = localRotation;
            other.localScale = localScale;
            other.parentTransform = parentTransform;
            other.children = children;
            if (parentTransform != null) {
                parentTransform.children[parentTransform.children.IndexOf(this)] = other;
            }
            foreach (Transform child in children) {
                child.parentTransform = other;
            }
            children = new List<Transform>();
            parentTransform = null;
        }

        static float Div(float a, float b) {
            return b == 0f ? 0f : a / b;
        }

        static Vector3 Scale(Vector3 a, Vector3 b) {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Quaternion Inverse(Quaternion q) {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        static Quaternion Multiply(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        static Vector3 Rotate(Quaternion q, Vector3 v) {
            if (q.x == 0f && q.y == 0f && q.z == 0f) {
                return v;
            }
            float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + (q.y * tz - q.z * ty), v.y + q.w * ty + (q.z * tx - q.x * tz), v.z + q.w * tz + (q.x * ty - q.y * tx));
        }
    }
}
