// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject; a Behaviour can be
// switched off, which stops its Update but not its coroutines.
using System;

namespace UnityEngine {
    public class Component : Object {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform { get { return owner.transform; } }

        public string tag {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public override string name {
            get { return owner == null ? base.name : owner.name; }
            set {
                if (owner == null) {
                    base.name = value;
                } else {
                    owner.name = value;
                }
            }
        }

        public bool CompareTag(string tag) {
            return owner.CompareTag(tag);
        }

        public T GetComponent<T>() {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type) {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>() {
            return owner.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() {
            return owner.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            owner.SendMessage(methodName, value, options);
        }

        internal override void DestroyNow() {
            if (destroyed) {
                return;
            }
            // The Transform, always first, is kept silently while its object lives; Unity also
            // refuses to destroy it but logs an error saying so.
            if (owner != null && owner.components.IndexOf(this) == 0 && !owner.dying) {
                return;
            }
            destroyed = true;
            if (owner != null && !owner.dying) {
                owner.components.Remove(this);
            }
        }
    }

    public class Behaviour : Component {
        bool enabledFlag = true;

        public bool enabled {
            get { return enabledFlag; }
            set {
                if (enabledFlag == value) {
                    return;
                }
                enabledFlag = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled {
            get { return enabledFlag && owner != null && owner.activeInHierarchy; }
        }
    }
}
