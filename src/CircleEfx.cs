/*
 * A pooled ring effect. Run moves it to `pos` and scales it from startSize to endSize over
 * totalTime, fading the sprite out during the second half. It is recycled to the pool when the
 * scale tween completes.
 */
using DG.Tweening;
using UnityEngine;

public class CircleEfx : MonoBehaviour
{
    public SpriteRenderer sprite;
    public float startSize = 1;
    public float endSize = 2.5f;
    public float totalTime = 1;

    public void Run(Vector3 pos)
    {
        transform.position = pos;
        transform.SetScale(startSize);
        transform.DOScale(endSize, totalTime).OnComplete(() =>
        {
            gameObject.Recycle();
        });
        if (sprite != null)
        {
            sprite.SetAlpha(1);
            sprite.DOFade(0, totalTime * 0.5f).SetDelay(totalTime * 0.5f);
        }
    }

    /// <summary>
    /// Kills the tweens on this transform and sprite so that no completion callback runs on a
    /// destroyed object.
    /// </summary>
    void OnDestroy()
    {
        transform.DOKill();
        sprite.DOKill();
    }
}
