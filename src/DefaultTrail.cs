using UnityEngine;
using DG.Tweening;
using DynamicLight2D;

public class DefaultTrail : PlayerTrail
{
}

public class PlayerTrail : MonoBehaviour
{
    Gradient g;
    GradientColorKey[] gck;
    GradientAlphaKey[] gak;

    public TrailRenderer trail;

    private void Awake()
    {
        g = new Gradient();
        gck = new GradientColorKey[2];
        gck[0].time = 0;
        gck[1].time = 1;

        gak = new GradientAlphaKey[2];
        gak[0].alpha = 1;
        gak[0].time = 0;
        gak[1].alpha = 0;
        gak[1].time = 1;
    }

    bool isKilled;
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
        isKilled = false;
    }

    public void SetColor(Color[] col)
    {
        gck[0].color = col[0];
        gck[1].color = col[1];
        g.SetKeys(gck, gak);
        trail.colorGradient = g;
    }

    private void OnDestroy()
    {
        transform.DOKill();
    }
}
