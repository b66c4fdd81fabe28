// Stand-in for UnityEngine.Object: Unity's fake-null (a destroyed object compares equal to null), instance ids,
// Instantiate as a deep copy of a GameObject hierarchy, deferred Destroy, and the scene-wide finds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {
    public class Object {
        static int nextId;
        [NonSerialized] readonly int instanceId = ++nextId;
        [NonSerialized] internal bool destroyed;
        string objectName = "";

        public virtual string name {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() {
            return instanceId;
        }

        public override bool Equals(object other) {
            Object o = other as Object;
            return (o != null || other == null) && this == o;
        }

        public override int GetHashCode() {
            return instanceId;
        }

        public override string ToString() {
            // Unity writes the full type name, as in "Cube (UnityEngine.GameObject)"; this stub
            // writes the short one, "Cube (GameObject)".
            return name + " (" + GetType().Name + ")";
        }

        static bool Alive(Object o) {
            return (object)o != null && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            if ((object)a == null || (object)b == null) {
                return !Alive(a) && !Alive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public static implicit operator bool(Object o) {
            return Alive(o);
        }

        internal virtual void DestroyNow() {
            destroyed = true;
        }

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (!Alive(obj)) {
                return;
            }
            Engine.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) {
            if (Alive(obj)) {
                obj.DestroyNow();
            }
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) {
                // A child object's whole root hierarchy is moved here, whereas Unity only warns
                // that DontDestroyOnLoad works for root GameObjects and leaves a child where it
                // is.
                go.transform.root.gameObject.MoveToScene(new SceneManagement.Scene(-1, "DontDestroyOnLoad", SceneManagement.Scene.DontDestroyOnLoadHandle));
            }
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Clone(original, go => {
                go.transform.position = position;
                go.transform.rotation = rotation;
            });
        }

        public static Object Instantiate(Object original) {
            return Clone(original, null);
        }

        static Object Clone(Object original, Action<GameObject> place) {
            if (!Alive(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so) {
                return Cloner.CloneAsset(so);
            }
            // Objects other than GameObjects, components and ScriptableObjects fail this Component
            // cast with an InvalidCastException, whereas Unity also clones assets such as
            // materials.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Cloner.CloneHierarchy(source);
            place?.Invoke(copy);
            copy.RefreshActive();
            if (original is GameObject) {
                return copy;
            }
            int index = source.components.IndexOf((Component)original);
            return copy.components[index];
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type) {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach (GameObject go in Engine.objects) {
                if (!go.activeInHierarchy) {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject))) {
                    found.Add(go);
                }
                foreach (Component c in go.components) {
                    if (type.IsInstanceOfType(c) && !c.destroyed) {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
