// Stand-in for UnityEngine.GameObject: components, activation with Awake/OnEnable/OnDisable, tags, layers,
// finds by name and tag, SendMessage, and the scene it belongs to. Prefab templates (Resources) are assets:
// never active in the world, never found.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine {
    public enum SendMessageOptions {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool suspended;
        internal bool wasActive;
        internal bool dying;
        internal Scene scene;
        bool active = true;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity rejects a tag that is not defined in
        /// its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted, while Unity requires a layer from 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, false) {
        }

        internal GameObject(string name, bool asset) {
            this.name = name;
            isAsset = asset;
            AttachComponent(new Transform());
            if (!asset) {
                scene = Engine.building != null ? Engine.loadingScene : Engine.activeScene;
                Engine.objects.Add(this);
                if (Engine.building != null) {
                    suspended = true;
                    Engine.building.Add(this);
                }
            }
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy {
            get {
                if (!active || isAsset || suspended || destroyed) {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) {
            if (active == value) {
                return;
            }
            active = value;
            RefreshActive();
        }

        // Brings every script of this object and its children in line with the object's state:
        // Awake once when it first becomes active, OnEnable/OnDisable as it turns on or off.
        internal void RefreshActive() {
            if (destroyed) {
                return;
            }
            bool now = activeInHierarchy;
            if (!now && wasActive) {
                foreach (Component c in components.ToArray()) {
                    (c as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            wasActive = now;
            foreach (Component c in components.ToArray()) {
                (c as MonoBehaviour)?.Refresh();
            }
            foreach (Transform child in transform.children.ToArray()) {
                child.gameObject.RefreshActive();
            }
        }

        internal void MoveToScene(Scene target) {
            scene = target;
            foreach (Transform child in transform.children) {
                child.gameObject.MoveToScene(target);
            }
        }

        public bool CompareTag(string tag) {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1 }) {
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) {
                        AddComponent(needed);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            if (component is Transform transformReplacement) {
                transform.MoveTo(transformReplacement);
                components[0] = transformReplacement;
                transformReplacement.gameObject = this;
                return transformReplacement;
            }
            AttachComponent(component);
            (component as MonoBehaviour)?.Refresh();
            return component;
        }

        internal void AttachComponent(Component component) {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour mb && !isAsset) {
                Engine.behaviours.Add(mb);
            }
        }

        public T GetComponent<T>() {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components) {
                if (type.IsInstanceOfType(c) && !c.destroyed) {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        // The object it is called on is searched whether it is active or not, as in Unity.
        public T GetComponentInChildren<T>(bool includeInactive = false) {
            T own = GetComponent<T>();
            return own != null ? own : GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found) {
            if (!includeInactive && !go.activeSelf) {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && t.gameObject.activeSelf) {
                    return found;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            foreach (Component c in components.ToArray()) {
                if (c is MonoBehaviour mb && !mb.destroyed) {
                    var m = Engine.FindMethod(mb.GetType(), methodName);
                    if (m != null) {
                        received = true;
                        Engine.Invoke(mb, m, value, m.GetParameters().Length == 1);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name) {
            // Slashes at both ends are trimmed, so "/Name" also matches a child called Name,
            // whereas in Unity a leading slash limits the search to root objects.
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.objects) {
                if (go.name == path[0] && go.activeInHierarchy && (path.Length == 1 || go.transform.parent == null)) {
                    Transform found = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            return FindWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            // A tag that is not defined simply matches nothing here, where Unity throws a
            // UnityException.
            return Engine.objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        internal override void DestroyNow() {
            if (destroyed || dying) {
                return;
            }
            dying = true;
            foreach (Component c in components.ToArray()) {
                (c as MonoBehaviour)?.Disable();
            }
            foreach (Transform child in transform.children.ToArray()) {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToArray()) {
                c.DestroyNow();
            }
            transform.SetParent(null, false);
            destroyed = true;
            Engine.objects.Remove(this);
        }
    }
}
