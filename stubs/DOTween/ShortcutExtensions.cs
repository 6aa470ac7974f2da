// Stand-in for DOTween (DG.Tweening): the DO... shortcuts that tween a transform, a colour or an
// alpha, the shakes, DOKill, and DOVirtual.DelayedCall.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                Vector3 to = new Vector3(endValue, endValue, endValue);
                return t => target.localScale = Vector3.LerpUnclamped(from, to, t);
            });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.position;
                return t => target.position = Vector3.LerpUnclamped(from, endValue, t);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 from = target.anchoredPosition;
                return t =>
                {
                    Vector2 p = from + (endValue - from) * t;
                    target.anchoredPosition = snapping ? new Vector2(Mathf.Round(p.x), Mathf.Round(p.y)) : p;
                };
            });
        }

        /// <summary>Shakes the local position in x and y; it ends where it started.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                Vector3[] points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return t =>
                {
                    Vector3 p = from + Shake(points, t);
                    target.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
                };
            }).SetEase(Ease.Linear);
        }

        /// <summary>Shakes the local scale in x and y; it ends where it started.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                Vector3[] points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return t => target.localScale = from + Shake(points, t);
            }).SetEase(Ease.Linear);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.Lerp(from, endValue, t);
            });
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.Lerp(from, endValue, t);
            });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>Tweens the alpha of the colour that get reads and set writes.</summary>
        static Tweener Fade(object target, System.Func<Color> get, System.Action<Color> set, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float from = get().a;
                return t =>
                {
                    Color c = get();
                    c.a = Mathf.LerpUnclamped(from, endValue, t);
                    set(c);
                };
            });
        }

        /// <summary>Kills the tweens whose target is this component, completing them first when
        /// complete is true.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenRunner.Kill(target, complete);
        }

        /// <summary>The shake's path: a point per vibration, each turned about half a circle from
        /// the last (give or take randomness degrees), shrinking to nothing when fadeOut is set,
        /// and back at the start at both ends.</summary>
        static Vector3[] ShakePoints(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            var points = new Vector3[count + 1];
            float angle = Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                angle += 180f + Random.Range(-randomness, randomness);
                float size = fadeOut ? strength * (count - i) / count : strength;
                points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * size;
            }
            return points;
        }

        static Vector3 Shake(Vector3[] points, float t)
        {
            float at = Mathf.Clamp01(t) * (points.Length - 1);
            int i = Mathf.Min(Mathf.FloorToInt(at), points.Length - 2);
            return Vector3.LerpUnclamped(points[i], points[i + 1], at - i);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after delay seconds, of real time unless ignoreTimeScale is false.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var tween = new Tweener(null, 0f, () => t => Tween.Call(callback)).SetDelay(delay);
            tween.independentUpdate = ignoreTimeScale;
            return tween;
        }
    }
}
