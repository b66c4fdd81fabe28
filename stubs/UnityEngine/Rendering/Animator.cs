// Stand-in for UnityEngine.Animator and RuntimeAnimatorController (headless): keeps its parameters and speed;
// there are no clips, so no state ever changes by itself.
using System.Collections.Generic;

namespace UnityEngine {
    public class RuntimeAnimatorController : Object {
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1f;

        public void Play(string stateName) {
        }

        public void SetFloat(string name, float value) {
            floats[name] = value;
        }

        public void SetBool(string name, bool value) {
            bools[name] = value;
        }

        public void SetTrigger(string name) {
            bools[name] = true;
        }
    }
}
