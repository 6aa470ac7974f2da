using DG.Tweening;
using System;
using UnityEngine;

public class UIIAP : MonoBehaviour {

    [SerializeField]
    UIAnimation anim;

    public static UIIAP instance;

    void Awake() {
        // The last UIIAP to wake becomes the shared instance.
        instance = this;

        anim = GetComponent<UIAnimation>();
    }


    public static void Show()
    {
        if(instance) instance.anim.Show();
    }

    public static void Hide(Action action)
    {
        if (instance)
        {
            // action must not be null. Without an instance it never runs.
            instance.anim.Hide(() => { action(); });
        }
    }
}
