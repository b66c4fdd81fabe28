// Stand-in for UnityEngine.AudioSource and AudioClip (headless): a source keeps its settings and plays a clip
// for the clip's length (a looping clip until Stop), nothing being heard. Sound runs on unscaled time, as
// Unity's does, so a pause (timeScale 0) doesn't hold it. A blank clip from Resources lasts 1 s.
using System;
using UnityEngine.Audio;

namespace UnityEngine {
    public enum AudioRolloffMode {
        Linear = 1
    }

    public class AudioClip : Object {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour {
        [NonSerialized] bool clipPlaying;
        [NonSerialized] float clipEnd;
        [NonSerialized] float shotEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying {
            get {
                float now = Time.unscaledTime;
                return isActiveAndEnabled && ((clipPlaying && (loop || now < clipEnd)) || now < shotEnd);
            }
        }

        public void Play() {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay) {
            if (clip == null || !isActiveAndEnabled) {
                return;
            }
            clipPlaying = true;
            clipEnd = Time.unscaledTime + delay + clip.length;
        }

        public void PlayOneShot(AudioClip clip) {
            if (clip == null || !isActiveAndEnabled) {
                return;
            }
            shotEnd = Math.Max(shotEnd, Time.unscaledTime + clip.length);
        }

        public void Stop() {
            clipPlaying = false;
            shotEnd = 0f;
        }
    }
}
