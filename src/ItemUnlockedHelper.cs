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

    private void Awake()
    {
        // Restores the original sprite when a later call passes no icon.
        defaultSprite = icon.sprite;
    }

    public void Show(string _title, string _description = null, Sprite _icon = null, Action onClick = null, Action onGetRewarded = null)
    {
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

        // Drops the previous call's action; a null onClick leaves the button inert.
        button.onClick.RemoveAllListeners();

        if (onClick != null)
        {
            button.onClick.AddListener(delegate { onClick(); });
        }

        UIManager.SoundEfx("sfx_unlock");

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
