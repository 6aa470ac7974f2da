/*
 * Keeps a list of entry transforms and scrolls its content to one of them. ScrollTo tweens the
 * content to that entry's height. When the tween completes, it records the entry as current and
 * sends it SetFocus. GetCurrentView then reads a component from that entry.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A vertical list that snaps to one entry at a time. The entry it snaps to gets SetFocus.
/// </summary>
public class UIListView : MonoBehaviour
{
    public RectTransform content;
    public float itemHeight = 300f;
    public float snapTime = 0.3f;

    /// <summary>
    /// A value of -1 means no entry has focus; SetViews resets it until a scroll completes.
    /// </summary>
    [HideInInspector] public int currentIndex = -1;
    [HideInInspector] public bool isChanging;

    readonly List<Transform> views = new List<Transform>();

    public void SetViews(IEnumerable<Transform> items)
    {
        views.Clear();
        views.AddRange(items);
        currentIndex = -1;
    }

    public T GetCurrentView<T>()
    {
        if (currentIndex < 0 || currentIndex >= views.Count)
        {
            // Gives null for a reference type when nothing has focus.
            return default(T);
        }
        return views[currentIndex].GetComponent<T>();
    }

    public void ScrollTo(int index)
    {
        if (views.Count == 0)
        {
            return;
        }
        index = Mathf.Clamp(index, 0, views.Count - 1);
        isChanging = true;
        content.DOKill();
        // Entry index sits at anchored y index × itemHeight: index 2 at the default 300 gives y
        // 600.
        content.DOAnchorPos(new Vector2(0, index * itemHeight), snapTime).OnComplete(() =>
        {
            // A newer ScrollTo kills this tween without completing it, so only the last scroll
            // sets currentIndex and sends SetFocus.
            isChanging = false;
            currentIndex = index;
            views[index].SendMessage("SetFocus", null, SendMessageOptions.DontRequireReceiver);
        });
    }
}
