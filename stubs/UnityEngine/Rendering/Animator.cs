// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimationEvent (headless): keeps its parameters
// and speed. The controller's states come with the prefab (Unity keeps them in the controller and its clips): the
// first is the default; a trigger of a state's name, or Play(name), enters it; after Update its clip runs on by
// deltaTime times speed, calling its events, and at its length goes on to next, or starts over if it loops. An event
// calls the method of its name on the object's scripts with the parameter that method takes, as Unity's do.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine {
    public class RuntimeAnimatorController : Object {
    }

    [Serializable]
    public class AnimationEvent {
        public float time;
        public string functionName = "";
        public float floatParameter;
        public int intParameter;
        public string stringParameter = "";
    }

    public class Animator : Behaviour {
        [Serializable]
        public class State {
            public string name = "";
            public float length = 1f;
            public bool loop;
            public string next = "";
            public AnimationEvent[] events = new AnimationEvent[0];
        }

        static Animator() {
            Engine.Updated += Advance;
        }

        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public State[] states = new State[0];
        State current;
        float clipTime;

        public float speed { get; set; } = 1f;

        public void Play(string stateName) {
            Enter(stateName);
        }

        public void SetFloat(string name, float value) {
            floats[name] = value;
        }

        public void SetBool(string name, bool value) {
            bools[name] = value;
        }

        public void SetTrigger(string name) {
            bools[name] = true;
            Enter(name);
        }

        void Enter(string name) {
            State state = Array.Find(states, s => s.name == name);
            if (state != null) {
                current = state;
                clipTime = 0f;
            }
        }

        static void Advance() {
            foreach (Animator animator in Object.FindObjectsOfType<Animator>()) {
                if (animator.enabled && animator.states.Length > 0) {
                    animator.Run();
                }
            }
        }

        void Run() {
            State state = current = current ?? states[0];
            float from = clipTime;
            clipTime += Time.deltaTime * speed;
            foreach (AnimationEvent e in state.events) {
                if ((e.time > from || (from == 0f && e.time == 0f)) && e.time <= clipTime) {
                    Fire(e);
                    if (current != state || !this) {
                        return;
                    }
                }
            }
            if (clipTime >= state.length) {
                if (state.next != "") {
                    Enter(state.next);
                } else if (state.loop) {
                    clipTime = 0f;
                }
            }
        }

        void Fire(AnimationEvent e) {
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>()) {
                MethodInfo m = Engine.FindMethod(script.GetType(), e.functionName);
                if (m == null) {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                Type type = ps.Length == 0 ? null : ps[0].ParameterType;
                object arg = type == typeof(float) ? e.floatParameter : type == typeof(string) ? e.stringParameter
                    : type != null && type.IsEnum ? Enum.ToObject(type, e.intParameter) : (object)e.intParameter;
                Engine.Invoke(script, m, arg, type != null);
            }
        }
    }
}
