// Stand-in for UnityEngine.MonoBehaviour: the script life cycle (Awake, OnEnable, Start, OnDisable, OnDestroy),
// coroutines, and Invoke/InvokeRepeating by method name, all run by the stand-in engine's frames.
using System;
using System.Collections;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool awakened;
        [NonSerialized] internal bool started;
        [NonSerialized] bool isOn;

        internal void Refresh() {
            if (destroyed || gameObject == null || gameObject.dying) {
                return;
            }
            bool live = gameObject.activeInHierarchy;
            if (live && !awakened) {
                awakened = true;
                Engine.Call(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) {
                    return;
                }
            }
            bool on = live && enabled && awakened;
            if (on && !isOn) {
                isOn = true;
                Engine.Call(this, "OnEnable");
            } else if (!on && isOn) {
                isOn = false;
                Engine.Call(this, "OnDisable");
            }
        }

        internal void Disable() {
            if (isOn) {
                isOn = false;
                Engine.Call(this, "OnDisable");
            }
        }

        internal override void DestroyNow() {
            if (destroyed) {
                return;
            }
            Disable();
            if (awakened) {
                Engine.Call(this, "OnDestroy");
            }
            StopAllCoroutines();
            CancelInvoke();
            base.DestroyNow();
            destroyed = true;
            Engine.behaviours.Remove(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = Engine.Invoke(this, m, value, value != null || m.GetParameters().Length == 1) as IEnumerator;
            return routine == null ? null : StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName) {
            if (routine == null) {
                return null;
            }
            if (!gameObject.activeInHierarchy) {
                // Logged as a warning here; Unity reports this inactive-object case as an error.
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine, methodName);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(string methodName) {
            StopWhere(c => c.methodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine) {
            StopWhere(c => c.root == routine);
        }

        public void StopCoroutine(Coroutine routine) {
            StopWhere(c => c == routine);
        }

        public void StopAllCoroutines() {
            StopWhere(c => true);
        }

        void StopWhere(Func<Coroutine, bool> match) {
            foreach (Coroutine c in Engine.coroutines.Concat(Engine.endOfFrame).Concat(Engine.fixedStep).Concat(Coroutine.running).ToArray()) {
                if (c.owner == this && match(c)) {
                    c.done = true;
                }
            }
        }

        public void Invoke(string methodName, float time) {
            InvokeRepeating(methodName, time, 0f);
        }

        /// <summary>
        /// Any repeat rate is accepted here, unlike Unity, which throws when repeatRate is not
        /// above 0.00001.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) {
            Engine.invokes.Add(new InvokeCall { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() {
            Engine.invokes.RemoveAll(c => c.owner == (object)this);
        }

        public void CancelInvoke(string methodName) {
            Engine.invokes.RemoveAll(c => c.owner == (object)this && c.method == methodName);
        }

        public bool IsInvoking(string methodName) {
            return Engine.invokes.Exists(c => c.owner == (object)this && c.method == methodName);
        }
    }
}
