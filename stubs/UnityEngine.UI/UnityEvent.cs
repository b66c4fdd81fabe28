// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): an event keeps the listeners added at run time and
// calls them in order on Invoke, after its persistent calls (the ones set in the inspector, in scene and prefab
// data: a target, a method name and one argument). Run-time listeners are not copied when the owning component
// is cloned, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent {
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<UnityAction> calls;

        public void AddListener(UnityAction call) {
            if (calls == null) {
                calls = new List<UnityAction>();
            }
            calls.Add(call);
        }

        public void Invoke() {
            foreach (PersistentCall call in m_PersistentCalls ?? new List<PersistentCall>()) {
                call.Invoke();
            }
            if (calls == null) {
                return;
            }
            foreach (UnityAction call in calls.ToArray()) {
                call();
            }
        }
    }

    // A call set in the inspector: a public method of the target (of one of its components when the target is a
    // GameObject), given the argument of its parameter's type.
    [Serializable]
    class PersistentCall {
        public Object m_Target;
        public string m_MethodName;
        public ArgumentCache m_Arguments = new ArgumentCache();

        public void Invoke() {
            if (m_Target == null) {
                return;
            }
            GameObject go = m_Target as GameObject;
            foreach (object target in go != null ? go.GetComponents<Component>() : new Component[] { (Component)m_Target }) {
                MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == m_MethodName && m.GetParameters().Length <= 1);
                if (method == null) {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                try {
                    method.Invoke(target, parameters.Length == 0 ? null : new[] { m_Arguments.For(parameters[0].ParameterType) });
                } catch (TargetInvocationException e) {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
            Debug.LogError("UnityEvent: " + m_Target.name + " has no method " + m_MethodName);
        }
    }

    [Serializable]
    class ArgumentCache {
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        public object For(Type type) {
            if (type == typeof(bool)) {
                return m_BoolArgument;
            }
            if (type == typeof(int)) {
                return m_IntArgument;
            }
            if (type == typeof(float)) {
                return m_FloatArgument;
            }
            if (type == typeof(string)) {
                return m_StringArgument ?? string.Empty;
            }
            GameObject go = m_ObjectArgument as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : m_ObjectArgument;
        }
    }
}
