// Stand-in for DOTween's chained settings and controls (DG.Tweening.TweenSettingsExtensions, TweenExtensions).
namespace DG.Tweening {
    public static class TweenSettingsExtensions {
        public static Sequence Append(this Sequence s, Tween t) {
            s.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval) {
            s.duration += interval;
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            t.onComplete = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween {
            t.onPlay = action;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween {
            t.onUpdate = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            if (!t.started) {
                t.delay = delay;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            t.ease = EaseFactory.Get(ease);
            return t;
        }

        public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween {
            t.ease = customEase;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween {
            t.id = id;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween {
            if (!t.started) {
                t.relative = isRelative;
            }
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween {
            t.target = target;
            return t;
        }

        /// <summary>
        /// The updateType argument is ignored in this stub, so every tween advances in the same
        /// per-frame step. In DOTween, it chooses the Normal, Late, Fixed or Manual update loop.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }
    }

    public static class TweenExtensions {
        // Tweens play as soon as they are created; this resumes nothing else.
        public static T Play<T>(this T t) where T : Tween {
            return t;
        }

        public static bool IsActive(this Tween t) {
            return t.active;
        }

        public static void Kill(this Tween t, bool complete = false) {
            t?.Kill(complete);
        }
    }
}
