using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIIAP : MonoBehaviour {

    [SerializeField]
    UIAnimation anim;

    [SerializeField]
    Text message;

    public static UIIAP instance;

    void Awake() {
        // The last UIIAP to wake becomes the shared instance.
        instance = this;

        anim = GetComponent<UIAnimation>();
    }


    public void Show()
    {
        if(instance) instance.anim.Show();
    }

    public void Show(string text)
    {
        message.text = text;
        Show();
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
