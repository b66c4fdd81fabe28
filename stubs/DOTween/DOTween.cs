// Stand-in for DOTween's static entry points (DG.Tweening.DOTween, DOVirtual, EaseFactory): keeps the live
// tweens and advances them on the engine's frames, after the scripts' Update, on scaled or unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening {
    public static class DOTween {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() {
            Engine.Updated += Update;
            Engine.Resetting += () => {
                foreach (Tween t in tweens) {
                    t.active = false;
                }
                tweens.Clear();
            };
        }

        public static Sequence Sequence() {
            return Add(new Sequence(), null, 0f);
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return Make(null, getter, setter, endValue, duration, (a, b) => a + b, Lerp);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
            return Make(null, getter, setter, endValue, duration, (a, b) => a + b, Lerp);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
            return Make(null, getter, setter, endValue, duration, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a), Lerp);
        }

        /// <summary>
        /// The alsoCheckIfIsPlaying argument is ignored in this stub, unlike DOTween, where true
        /// limits the check to tweens that are playing.
        /// </summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) {
            return tweens.Exists(t => t.active && !t.completed && Matches(t, targetOrId));
        }

        public static int Kill(object targetOrId, bool complete = false) {
            List<Tween> found = tweens.FindAll(t => t.active && Matches(t, targetOrId));
            foreach (Tween t in found) {
                t.Kill(complete);
            }
            return found.Count;
        }

        static bool Matches(Tween t, object targetOrId) {
            return targetOrId != null && (ReferenceEquals(t.target, targetOrId) || (t.id != null && targetOrId.Equals(t.id)));
        }

        internal static T Add<T>(T t, object target, float duration) where T : Tween {
            t.target = target;
            t.duration = duration;
            tweens.Add(t);
            return t;
        }

        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
                                        Func<T, T, T> add, Func<T, T, float, T> lerp) {
            var t = new Tweener();
            T from = default(T), to = endValue;
            t.begin = () => {
                from = getter();
                to = t.relative ? add(from, endValue) : endValue;
            };
            t.apply = f => setter(lerp(from, to, f));
            return Add(t, target, duration);
        }

        internal static float Lerp(float a, float b, float f) {
            return a + (b - a) * f;
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float f) {
            return new Vector3(Lerp(a.x, b.x, f), Lerp(a.y, b.y, f), Lerp(a.z, b.z, f));
        }

        internal static Color Lerp(Color a, Color b, float f) {
            return new Color(Lerp(a.r, b.r, f), Lerp(a.g, b.g, f), Lerp(a.b, b.b, f), Lerp(a.a, b.a, f));
        }

        static void Update() {
            foreach (Tween t in tweens.ToArray()) {
                if (!t.active) {
                    continue;
                }
                if (t.target is UnityEngine.Object o && o == null) {
                    t.Kill(false);
                    continue;
                }
                try {
                    if (t.Advance(t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime)) {
                        t.Kill(false);
                    }
                } catch (Exception e) {
                    UnityEngine.Debug.LogWarning("DOTween: a tween was killed after an error: " + e.Message);
                    t.Kill(false);
                }
            }
        }
    }

    public static class DOVirtual {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) {
            Tween t = DOTween.Add(new Tween(), null, delay);
            t.onComplete = callback;
            t.independentUpdate = ignoreTimeScale;
            return t;
        }
    }

    public static class EaseFactory {
        // DOTween's default ease for tweens that set none (OutQuad).
        internal static readonly EaseFunction Default = (time, duration, o, p) => {
            float f = time / duration;
            return -f * (f - 2f);
        };

        // Holds the value between steps so it moves at motionFps frames per second.
        public static EaseFunction StopMotion(int motionFps, Ease? ease = null) {
            EaseFunction inner = ease.HasValue ? Get(ease.Value) : Default;
            float step = 1f / motionFps;
            return (time, duration, o, p) => {
                float stepped = (float)Math.Floor(time / step + 1e-4f) * step;
                return inner(Math.Min(stepped, duration), duration, o, p);
            };
        }

        internal static EaseFunction Get(Ease ease) {
            switch (ease) {
                case Ease.InSine:
                    return (t, d, o, p) => 1f - (float)Math.Cos(t / d * Math.PI / 2);
                case Ease.OutSine:
                    return (t, d, o, p) => (float)Math.Sin(t / d * Math.PI / 2);
                case Ease.InOutSine:
                    return (t, d, o, p) => -0.5f * ((float)Math.Cos(Math.PI * t / d) - 1f);
                case Ease.InCubic:
                    return (t, d, o, p) => (t /= d) * t * t;
                case Ease.OutCubic:
                    return (t, d, o, p) => (t = t / d - 1f) * t * t + 1f;
                case Ease.OutQuart:
                    return (t, d, o, p) => 1f - (t = t / d - 1f) * t * t * t;
                // Any ease not listed above falls back to linear in this stub, unlike DOTween,
                // which gives each Ease value its own curve.
                default:
                    return (t, d, o, p) => t / d;
            }
        }
    }
}

namespace DG {
    // `using DG;` appears in the scripts; the namespace needs a type to exist.
    internal static class Namespace {
    }
}
