// Stand-in for DOTween's shortcut tweens (DG.Tweening.ShortcutExtensions, ShortcutExtensions43 and 46):
// each tweens one property of the object it is called on, which is also the tween's target for Kill.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class ShortcutExtensions {
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) {
            return DOTween.Make(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, (a, b) => a + b, DOTween.Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return Move(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return Move(target, () => target.position, x => target.position = x, endValue, duration, snapping);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return DOTween.Make(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, (a, b) => a + b,
                (a, b, f) => new Vector3(Turn(a.x, b.x, f), Turn(a.y, b.y, f), Turn(a.z, b.z, f)));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            return DOTween.Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, (a, b) => a + b, DOTween.Lerp);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        // Swings the scale out by punch and back, vibrato times, shrinking to rest at the start scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
            return Offset(target, () => target.localScale, x => target.localScale = x, duration, f => {
                float wave = (float)Math.Sin(f * vibrato * Math.PI);
                return punch * ((wave < 0f ? wave * elasticity : wave) * (1f - f));
            });
        }

        // Circles the position around its start, strength far (fading out if asked), and ends back at the start.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
                                              float randomness = 90f, bool snapping = false, bool fadeOut = true) {
            // randomness is never read in this stub, so every shake traces the same circle.
            // DOTween instead turns each shake's direction by a random angle of up to randomness
            // degrees, and a value of 0 makes it shake along a single line.
            return Offset(target, () => target.position, x => target.position = snapping ? Snap(x) : x, duration, f => {
                double angle = f * vibrato * Math.PI * 2;
                float d = f >= 1f ? 0f : strength * (fadeOut ? 1f - f : 1f);
                return new Vector3((float)Math.Cos(angle) * d, (float)Math.Sin(angle) * d, 0f);
            });
        }

        public static int DOKill(this Component target, bool complete = false) {
            return DOTween.Kill(target, complete);
        }

        public static int DOKill(this Material target, bool complete = false) {
            return DOTween.Kill(target, complete);
        }

        static Tweener Move(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping) {
            return DOTween.Make(target, getter, setter, endValue, duration, (a, b) => a + b,
                (a, b, f) => snapping ? Snap(DOTween.Lerp(a, b, f)) : DOTween.Lerp(a, b, f));
        }

        static Tweener Offset(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset) {
            var t = new Tweener();
            Vector3 from = default(Vector3);
            t.begin = () => from = getter();
            t.apply = f => setter(from + offset(f));
            return DOTween.Add(t, target, duration);
        }

        static float Turn(float a, float b, float f) {
            float delta = ((b - a) % 360f + 540f) % 360f - 180f;
            return a + delta * f;
        }

        internal static Vector3 Snap(Vector3 v) {
            return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
        }
    }

    public static class ShortcutExtensions43 {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) {
            return DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) {
            return ShortcutExtensions46.Fade(target, () => target.color, x => target.color = x, endValue, duration);
        }
    }

    public static class ShortcutExtensions46 {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return DOTween.To(() => target.anchoredPosition, x => {
                target.anchoredPosition = snapping ? ShortcutExtensions.Snap(x) : x;
            }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration) {
            return DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOColor(this Text target, Color endValue, float duration) {
            return DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
            return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration) {
            return Fade(target, () => target.color, x => target.color = x, endValue, duration);
        }

        internal static Tweener Fade(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) {
            return DOTween.To(() => getter().a, x => {
                Color c = getter();
                c.a = x;
                setter(c);
            }, endValue, duration).SetTarget(target);
        }
    }
}
