// Stand-in for DOTween (DG.Tweening): the hidden object that advances every tween once per frame,
// by Time.deltaTime, or Time.unscaledDeltaTime for tweens that ignore the time scale. It is made
// on first use, kept across scene loads and made again if it was destroyed; its tweens die with it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    sealed class TweenRunner : MonoBehaviour
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenRunner runner;

        internal static void Add(Tween tween)
        {
            if (!runner)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            tweens.Add(tween);
        }

        /// <summary>Kills the running tweens of the target, sending them to their end first when
        /// complete is true. Returns how many it killed.</summary>
        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.active || !ReferenceEquals(tween.target, target))
                {
                    continue;
                }
                count++;
                if (complete && !tween.TargetGone)
                {
                    tween.Complete();
                }
                tween.active = false;
            }
            tweens.RemoveAll(t => !t.active);
            return count;
        }

        void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.active)
                {
                    continue;
                }
                try
                {
                    tween.Advance(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    tween.active = false;
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        void OnDestroy()
        {
            if (ReferenceEquals(runner, this))
            {
                tweens.Clear();
                runner = null;
            }
        }
    }
}
