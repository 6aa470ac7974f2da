// Stand-in for the UnityMainThreadDispatcher script: actions queued from any thread run on the
// main thread in the dispatcher's next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static UnityMainThreadDispatcher instance;

    readonly Queue<Action> queue = new Queue<Action>();

    /// <summary>The dispatcher in play; one is made, kept across scene loads, if there is none.</summary>
    public static UnityMainThreadDispatcher Instance()
    {
        if (!instance)
        {
            instance = FindObjectOfType<UnityMainThreadDispatcher>();
        }
        if (!instance)
        {
            var go = new GameObject("UnityMainThreadDispatcher");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<UnityMainThreadDispatcher>();
        }
        return instance;
    }

    public void Enqueue(Action action)
    {
        lock (queue)
        {
            queue.Enqueue(action);
        }
    }

    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
    }

    void Update()
    {
        Action[] due;
        lock (queue)
        {
            due = queue.ToArray();
            queue.Clear();
        }
        foreach (var action in due)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
