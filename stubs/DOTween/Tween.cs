// Stand-in for DOTween (DG.Tweening): the tween object, its callbacks, eases and settings.
// A tween waits out its delay, reads its start value, then moves to its end value over the
// engine's clock; TweenRunner advances every tween once per frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Linear,
        OutQuad,
        InCubic,
        OutCubic
    }

    public abstract class Tween
    {
        const float Epsilon = 1e-4f;

        internal readonly object target;
        internal readonly float duration;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal bool independentUpdate;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal bool active = true;

        readonly Func<Action<float>> startup;
        Action<float> apply;
        bool started;
        float waited;
        float elapsed;

        /// <summary>startup runs when the delay is over: it reads the start value and returns
        /// the setter that takes the eased progress, from 0 to exactly 1 at the end.</summary>
        internal Tween(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
            TweenRunner.Add(this);
        }

        internal bool TargetGone => target is UnityEngine.Object o && !o;

        internal void Advance(float deltaTime)
        {
            if (TargetGone)
            {
                active = false;
                return;
            }
            if (!started)
            {
                waited += deltaTime;
                if (waited < delay - Epsilon)
                {
                    return;
                }
                deltaTime = Math.Max(0f, waited - delay);
                Begin();
                if (!active)
                {
                    return;
                }
            }
            elapsed += deltaTime;
            if (elapsed >= duration - Epsilon)
            {
                Complete();
            }
            else
            {
                apply(Evaluate(ease, elapsed / duration));
            }
        }

        /// <summary>Sends the tween to its end (starting it first if it was still waiting) and
        /// fires OnComplete.</summary>
        internal void Complete()
        {
            if (!started)
            {
                Begin();
            }
            if (!active)
            {
                return;
            }
            active = false;
            apply(1f);
            Call(onComplete);
        }

        void Begin()
        {
            started = true;
            apply = startup();
            Call(onStart);
        }

        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                default:
                    return t * (2f - t);
            }
        }
    }

    public sealed class Tweener : Tween
    {
        internal Tweener(object target, float duration, Func<Action<float>> startup) : base(target, duration, startup)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }
}
