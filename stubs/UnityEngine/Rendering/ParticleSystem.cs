// Stand-in for UnityEngine.ParticleSystem (headless): keeps its settings, and plays from creation (play on awake)
// or Play until Stop. It is alive while it plays (a non-looping one for its duration) and, after that, while
// the last particles live (startLifetime). Its modules are handles whose setters write through to the system.
using System;

namespace UnityEngine {
    /// <summary>
    /// Tracks play state only through times: Begin applies playOnAwake on first use, Play and Stop
    /// stamp startTime or stopTime on this system and its children, and isPlaying and IsAlive
    /// compare Time.time with those stamps plus duration and startLifetime; no particles exist.
    /// </summary>
    public class ParticleSystem : Component {
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public uint randomSeed { get; set; }

        [NonSerialized] bool started;
        [NonSerialized] bool playing;
        [NonSerialized] float startTime = Time.time;
        [NonSerialized] float stopTime = float.NegativeInfinity;

        public MainModule main {
            get { return new MainModule(this); }
        }

        public EmissionModule emission {
            get { return new EmissionModule(this); }
        }

        public bool isPlaying {
            get {
                Begin();
                return playing && (loop || Time.time < startTime + duration);
            }
        }

        public bool IsAlive() {
            if (isPlaying) {
                return true;
            }
            float end = playing ? startTime + duration : stopTime;
            return Time.time < end + startLifetime;
        }

        public void Play() {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) {
                ps.Begin();
                if (!ps.isPlaying) {
                    ps.playing = true;
                    ps.startTime = Time.time;
                }
            }
        }

        public void Stop() {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) {
                ps.Begin();
                if (ps.isPlaying) {
                    ps.playing = false;
                    ps.stopTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Unity advances the simulation by t, but this only moves the start time back by t when
        /// restart is true, and ignores t otherwise.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) {
                ps.Begin();
                if (restart) {
                    ps.startTime = Time.time - t;
                }
            }
        }

        void Begin() {
            if (!started) {
                started = true;
                playing = playOnAwake;
            }
        }

        public struct MainModule {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) {
                this.system = system;
            }

            public MinMaxGradient startColor {
                get { return system.startColor; }
                set { system.startColor = value.color; }
            }
        }

        public struct EmissionModule {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) {
                this.system = system;
            }

            public bool enabled {
                get { return system.enableEmission; }
                set { system.enableEmission = value; }
            }

            public MinMaxCurve rateOverTime {
                get { return system.emissionRate; }
                set { system.emissionRate = value.constant; }
            }

            public float rateOverTimeMultiplier {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }
        }

        public struct MinMaxCurve {
            public float constant { get; set; }

            public MinMaxCurve(float constant) {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient {
            public Color color { get; set; }

            public MinMaxGradient(Color color) {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) {
                return new MinMaxGradient(color);
            }
        }
    }
}
