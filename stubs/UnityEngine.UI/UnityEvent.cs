// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): an event keeps the listeners added at run time and
// calls them in order on Invoke. Listeners are not copied when the owning component is cloned, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent {
        [NonSerialized] List<UnityAction> calls;

        public void AddListener(UnityAction call) {
            if (calls == null) {
                calls = new List<UnityAction>();
            }
            calls.Add(call);
        }

        public void Invoke() {
            if (calls == null) {
                return;
            }
            foreach (UnityAction call in calls.ToArray()) {
                call();
            }
        }
    }
}
