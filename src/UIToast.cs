/*
 * One toast shared through static methods. Every Show variant logs the text, sets the message,
 * shows the loading icon only for ShowLoading, optionally plays a sound, and restarts an auto-hide
 * timer. Awake hides the toast, so it stays hidden until the first Show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One toast line for notices, warnings, errors and the loading message.
/// </summary>
public class UIToast : MonoBehaviour
{
    public Text message;
    public GameObject loadingIcon;

    static UIToast instance;

    void Awake()
    {
        instance = this;
        // Static calls still work after this, because Show activates the object before starting a
        // coroutine, and Unity refuses to start coroutines on an inactive object.
        gameObject.SetActive(false);
    }

    public static void ShowLoading(string text, float autoHide = 10f)
    {
        Show(text, autoHide, true, null);
    }

    public static void ShowNotice(string text, float autoHide = 3f, string sfx = null)
    {
        Show(text, autoHide, false, sfx);
    }

    public static void ShowWaring(string text, float autoHide = 3f)
    {
        Show(text, autoHide, false, null);
    }

    public static void ShowError(string text, float autoHide = 3f)
    {
        Show(text, autoHide, false, "sfx_lock");
    }

    public static void Hide(bool immediately = false)
    {
        if (instance != null)
        {
            // Stops a pending auto-hide so it cannot act later.
            instance.StopAllCoroutines();
            instance.gameObject.SetActive(false);
        }
    }

    static void Show(string text, float autoHide, bool loading, string sfx)
    {
        // Logged even when no toast exists.
        UILog.Log("[Toast] " + text);
        if (instance == null)
        {
            return;
        }
        instance.gameObject.SetActive(true);
        instance.message.text = text;
        instance.loadingIcon.SetActive(loading);
        if (!string.IsNullOrEmpty(sfx))
        {
            UIManager.SoundEfx(sfx);
        }
        // Drops the earlier timer, so an old toast cannot cut the new one short. For example, a 3
        // s notice replaced after 2 s by a loading toast leaves the loading toast up for the full
        // 10 s.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.AutoHide(autoHide));
    }

    IEnumerator AutoHide(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        gameObject.SetActive(false);
    }
}
