// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence): time-based tweens that
// capture their start value when they start (after any delay) and set eased values each frame.
using System;
using System.Collections.Generic;

namespace DG.Tweening {
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T pNewValue);
    public delegate void TweenCallback();
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    /// <summary>
    /// Only a few of DOTween's eases are here. The real Ease enum also has values such as InQuad,
    /// OutBack, InOutElastic and OutBounce.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InCubic, OutCubic, OutQuart }
    /// <summary>
    /// Only Normal is here. DOTween's UpdateType also has Late, Fixed and Manual.
    /// </summary>
    public enum UpdateType { Normal }
    /// <summary>
    /// Only Fast is here. DOTween's RotateMode also has FastBeyond360, WorldAxisAdd and
    /// LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    public abstract class ABSSequentiable {
    }

    public class Tween : ABSSequentiable {
        internal object target, id;
        internal float duration, delay, elapsed;
        internal bool relative, independentUpdate, started, completed, active = true;
        internal EaseFunction ease = EaseFactory.Default;
        internal TweenCallback onStart, onPlay, onUpdate, onComplete;

        internal Tween() {
        }

        internal virtual void Begin() {
        }

        internal virtual void Apply(float time) {
        }

        // Moves the tween on by dt seconds (delay first); true once it has completed.
        internal bool Advance(float dt) {
            elapsed += dt;
            if (completed || elapsed < delay - 1e-5f) {
                return completed;
            }
            if (!started) {
                started = true;
                Begin();
                Fire(onStart);
                Fire(onPlay);
                if (!active) {
                    return false;
                }
            }
            float time = Math.Max(0f, elapsed - delay);
            bool done = time >= duration - 1e-5f;
            Apply(done ? duration : time);
            Fire(onUpdate);
            if (!done) {
                return false;
            }
            completed = true;
            Fire(onComplete);
            return true;
        }

        internal virtual void Kill(bool complete) {
            if (!active) {
                return;
            }
            if (complete) {
                Advance(float.PositiveInfinity);
            }
            active = false;
            DOTween.tweens.Remove(this);
        }

        static void Fire(TweenCallback callback) {
            if (callback == null) {
                return;
            }
            try {
                callback();
            } catch (Exception e) {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }
    }

    public class Tweener : Tween {
        internal Action begin;
        internal Action<float> apply;

        internal override void Begin() {
            begin();
        }

        internal override void Apply(float time) {
            apply(duration > 0f ? ease(time, duration, 1.70158f, 0f) : 1f);
        }
    }

    public sealed class Sequence : Tween {
        internal readonly List<Tween> items = new List<Tween>();
        internal readonly List<float> starts = new List<float>();

        internal void Add(Tween t) {
            DOTween.tweens.Remove(t);
            starts.Add(duration);
            items.Add(t);
            duration += t.delay + t.duration;
        }

        internal override void Apply(float time) {
            for (int i = 0; i < items.Count; i++) {
                Tween t = items[i];
                if (t.active && !t.completed && time >= starts[i]) {
                    float local = time >= duration ? float.PositiveInfinity : time - starts[i];
                    t.Advance(local - t.elapsed);
                }
            }
        }

        internal override void Kill(bool complete) {
            base.Kill(complete);
            foreach (Tween t in items) {
                t.active = false;
            }
        }
    }
}
