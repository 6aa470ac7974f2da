using System;

using UnityEngine;
using UnityEngine.UI;

public class ItemUnlockedHelper : MonoBehaviour
{
    [SerializeField]
    private Image icon = null;
    [SerializeField]
    private Text title = null, description = null;
    [SerializeField]
    private Button button = null;

    private Sprite defaultSprite;
    private bool hasDefaultSprite;

    private void Awake()
    {
        // Restores the original sprite when a later call passes no icon. A popup that starts
        // inactive runs Awake only when the first Show enables it, so Show keeps it first.
        if (!hasDefaultSprite)
        {
            defaultSprite = icon.sprite;
            hasDefaultSprite = true;
        }
    }

    public void Show(string _title, string _description = null, Sprite _icon = null, Action onClick = null, Action onGetRewarded = null)
    {
        Awake();

        // Off then on, so an already showing popup is enabled again.
        gameObject.SetActive(false);

        title.text = _title;

        if (!string.IsNullOrEmpty(_description))
        {
            description.gameObject.SetActive(true);
            description.text = _description;
        }
        else
        {
            description.gameObject.SetActive(false);
        }

        if (_icon != null)
        {
            icon.sprite = _icon;
        }
        else
        {
            icon.sprite = defaultSprite;
        }

        // Drops the previous call's actions; with neither onClick nor onGetRewarded the button is inert.
        button.onClick.RemoveAllListeners();

        if (onClick != null)
        {
            button.onClick.AddListener(delegate { onClick(); });
        }

        if (onGetRewarded != null)
        {
            button.onClick.AddListener(delegate { onGetRewarded(); });
        }

        UIManager.SoundEfx("sfx_unlock");

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
