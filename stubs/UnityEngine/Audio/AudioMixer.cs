// Stand-in for UnityEngine.Audio's mixer (headless): a mixer keeps its exposed parameters and update mode;
// snapshot transitions have nothing to mix, so they change nothing.
using System.Collections.Generic;

namespace UnityEngine.Audio {
    public enum AudioMixerUpdateMode {
        UnscaledTime = 1
    }

    public class AudioMixerGroup : Object {
    }

    public class AudioMixerSnapshot : Object {
        public void TransitionTo(float timeToReach) {
        }
    }

    public class AudioMixer : Object {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public AudioMixerUpdateMode updateMode { get; set; }

        public bool SetFloat(string name, float value) {
            parameters[name] = value;
            return true;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
        }
    }
}
