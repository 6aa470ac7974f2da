/*
 * PlayerTrail colours a TrailRenderer with a two-key gradient and returns itself to the pool when
 * killed; DefaultTrail adds nothing to it. Awake fixes the key times and an alpha fade from 1 at
 * the head to 0 at the tail, so SetColor must come after Awake.
 */
using UnityEngine;
using DG.Tweening;
using DynamicLight2D;

public class DefaultTrail : PlayerTrail
{
}

public class PlayerTrail : MonoBehaviour
{
    Gradient gradient;
    GradientColorKey[] colorKeys;
    GradientAlphaKey[] alphaKeys;

    public TrailRenderer trail;

    private void Awake()
    {
        gradient = new Gradient();
        colorKeys = new GradientColorKey[2];
        colorKeys[0].time = 0;
        colorKeys[1].time = 1;

        alphaKeys = new GradientAlphaKey[2];
        alphaKeys[0].alpha = 1;
        alphaKeys[0].time = 0;
        alphaKeys[1].alpha = 0;
        alphaKeys[1].time = 1;
    }

    bool isKilled;
    /// <summary>
    /// Detaches from its parent so the trail stays in the world. A normal kill waits 5 s, using a
    /// scale tween to 1 as a timer, then clears and recycles. Repeat normal kills are ignored, but
    /// an immediate kill always proceeds and cancels the pending timer.
    /// </summary>
    public void Kill(bool immediately = false)
    {
        if (isKilled && !immediately)
            return;

        isKilled = true;
        transform.parent = null;

        if (immediately)
        {
            transform.DOKill();
            if (trail != null)
            {
                trail.Clear();
            }
            gameObject.Recycle();
        }
        else
        {
            transform.DOScale(1, 5).OnComplete(() =>
            {
                if (trail != null)
                {
                    trail.Clear();
                }
                gameObject.Recycle();
            });
        }
    }

    private void OnEnable()
    {
        // Resets the flag when the object is reused from the pool.
        isKilled = false;
    }

    /// <summary>
    /// `colors` needs at least two entries: [0] for the head and [1] for the tail.
    /// </summary>
    public void SetColor(Color[] colors)
    {
        colorKeys[0].color = colors[0];
        colorKeys[1].color = colors[1];
        gradient.SetKeys(colorKeys, alphaKeys);
        trail.colorGradient = gradient;
    }

    private void OnDestroy()
    {
        transform.DOKill();
    }
}
