using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shows and hides a panel with a short scale animation; state tells where it is. A hidden panel
/// is inactive, or at scale 0.
/// </summary>
public class UIAnimation : MonoBehaviour
{
    public enum State
    {
        IsHide,
        IsShow,
        IsAnimation
    }

    public State state = State.IsHide;
    public float time = 0.25f;

    /// <summary>
    /// A panel built at scale 0 starts hidden.
    /// </summary>
    void Awake()
    {
        state = transform.localScale.x > 0 ? State.IsShow : State.IsHide;
    }

    public void Show(Action onDone = null)
    {
        gameObject.SetActive(true);
        state = State.IsAnimation;
        transform.DOKill();
        transform.DOScale(1, time).OnComplete(() =>
        {
            state = State.IsShow;
            onDone?.Invoke();
        });
    }

    public void Hide(Action onDone = null)
    {
        if (!gameObject.activeInHierarchy)
        {
            state = State.IsHide;
            onDone?.Invoke();
            return;
        }
        state = State.IsAnimation;
        transform.DOKill();
        transform.DOScale(0, time).OnComplete(() =>
        {
            state = State.IsHide;
            gameObject.SetActive(false);
            onDone?.Invoke();
        });
    }
}
