/*
 * Drives one on-screen message box through static calls. Awake stores the component and its
 * UIAnimation in static fields, so Show, Hide and Unlock act on the most recently awakened box and
 * need an Awake to have run first. Show fills the title, message and note, then rewires the
 * buttons. Unlock builds an unlock prompt in which the watch-ads button is shown and the left and
 * right buttons are hidden. Every wired button calls Hide, which passes that button's callback on
 * to the hide animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIMesBox : MonoBehaviour
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private int titleSize;

    [SerializeField]
    private Text messages;

    [SerializeField]
    private Text note;

    [Header("ButtonBase")]
    [SerializeField]
    private Button rightButton;

    [SerializeField]
    private Text rightButtonContent;

    [SerializeField]
    private Button leftButton;

    [SerializeField]
    private Text leftButtonContent;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button watchAdsToUnlockButton;

    /// <summary>
    /// These are shared by every instance, so a second UIMesBox awaking replaces both.
    /// </summary>
    private static UIAnimation anim;

    private static UIMesBox instance;

    private void Awake()
    {
        anim = GetComponent<UIAnimation>();
        instance = this;
    }

    public static void Show(string _title, string _mes, string _note = "", string buttonRightContent = "Ok", TweenCallback buttonRightAction = null, string buttonLeftContent = "Cancel", TweenCallback buttonLeftAction = null, bool showCloseButton = false, TweenCallback closeAction = null)
    {
        // The title is upper-cased and sized through a rich-text size tag built from titleSize.
        instance.title.text = "<size=" + instance.titleSize + ">" + _title.ToUpper() + "</size>";
        instance.messages.text = _mes;
        instance.note.text = _note;
        // Each setter removes old listeners before adding one, so repeated Show calls do not stack
        // callbacks.
        instance.SetRightButton(buttonRightContent, buttonRightAction);
        instance.SetLeftButton(buttonLeftContent, buttonLeftAction);
        // showCloseButton defaults to false, so Show hides the close button unless asked.
        instance.SetCloseButton(closeAction, showCloseButton);
        instance.watchAdsToUnlockButton.gameObject.SetActive(false);
        anim.Show();
    }

    public static void Hide(TweenCallback actionOnHide)
    {
        // The wrapper lets callers pass null, in which case the box only closes.
        anim.Hide(delegate
        {
            if (actionOnHide != null)
            {
                actionOnHide();
            }
        });
    }

    public static void Unlock(string trackTitle, bool lastStageUnlockTemp, int mustGetStarsToUnlock)
    {
        if (lastStageUnlockTemp)
        {
            instance.title.text = "<size=" + instance.titleSize + ">" + "Unlock!?".ToUpper() + "</size>";
            // The track name is drawn at half the title size, so titleSize 60 gives size 30. Only
            // this branch wraps the title in a size tag.
            instance.messages.text = "You must get " + mustGetStarsToUnlock + " stars of\n\n<size=" + instance.titleSize * 0.5f + ">\"" + trackTitle.Trim().ToUpper() + "\"</size>\n\nto unlock it";
        }
        else
        {
            instance.title.text = "Unlock!?".ToUpper();
            instance.messages.text = "Do you want to unlock\n\n<size=" + instance.titleSize * 0.5f + ">\"" + trackTitle.Trim().ToUpper() + "\"</size>";
        }
        instance.note.text = "Watch a video to unlock temporarily";
        // Both text buttons are hidden, while the close button stays visible because
        // SetCloseButton's active parameter defaults to true.
        instance.SetRightButton("", null, false);
        instance.SetLeftButton("", null, false);
        instance.SetCloseButton(null);
        instance.watchAdsToUnlockButton.gameObject.SetActive(true);
        anim.Show();
    }

    public void Show(string _title, string _mes, string _note, bool showCloseButton, TweenCallback onOk, TweenCallback onCancel = null)
    {
        // A null note becomes empty. The call goes to the static Show, which writes to the static
        // instance rather than necessarily to this object.
        Show(_title, _mes, _note ?? "", "Ok", onOk, "Cancel", onCancel, showCloseButton);
    }

    /// <summary>
    /// The unlock prompt with the caller's own message.
    /// </summary>
    public void Unlock(string message, bool isVideo)
    {
        // Builds the prompt with an empty track name and zero stars, then replaces the message.
        // The title, note and buttons go to the static instance, while messages here is this
        // object's own field.
        Unlock("", isVideo, 0);
        messages.text = message;
    }

    private void SetRightButton(string content, TweenCallback action, bool active = true)
    {
        // Unity's implicit bool is false for an unassigned or destroyed reference, so a missing
        // button is skipped.
        if (rightButton)
        {
            if (rightButtonContent)
            {
                rightButtonContent.text = content;
            }
            rightButton.gameObject.SetActive(active);
            rightButton.onClick.RemoveAllListeners();
            // The lambda captures action, so each click hides the box and hands that same callback
            // to Hide.
            rightButton.onClick.AddListener(delegate
            {
                Hide(action);
            });
        }
    }

    private void SetCloseButton(TweenCallback action, bool active = true)
    {
        if (closeButton)
        {
            closeButton.gameObject.SetActive(active);
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(delegate
            {
                Hide(action);
            });
        }
    }

    private void SetLeftButton(string content, TweenCallback action, bool active = true)
    {
        if (leftButton)
        {
            if (leftButtonContent)
            {
                leftButtonContent.text = content;
            }
            leftButton.gameObject.SetActive(active);
            leftButton.onClick.RemoveAllListeners();
            leftButton.onClick.AddListener(delegate
            {
                Hide(action);
            });
        }
    }
}
