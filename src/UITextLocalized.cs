/*
 * Wraps a Text component for localization. It registers itself in LocalizationHelper's shared list
 * on Start and OnEnable, and on enable it also asks LocalizationHelper to refresh it. The Text
 * setter writes only when the value differs, lowercasing it when toLower is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITextLocalized : MonoBehaviour
{
	private Text uiText;

	public bool toLower;

	public string key;

	public string Text
	{
		set
		{
			if (uiText && value != uiText.text)
			{
				if (toLower)
				{
					uiText.text = value.ToLower();
				}
				else
				{
					uiText.text = value;
				}
			}
		}
	}

	private void Awake()
	{
		uiText = GetComponent<Text>();
	}

	private void Start()
	{
		// The Contains check keeps the object from being listed twice across Start and repeated
		// enables.
		if (LocalizationHelper.textLocalizedList != null && !LocalizationHelper.textLocalizedList.Contains(this))
		{
			LocalizationHelper.textLocalizedList.Add(this);
		}
	}

	private void OnEnable()
	{
		if (LocalizationHelper.textLocalizedList != null && !LocalizationHelper.textLocalizedList.Contains(this))
		{
			LocalizationHelper.textLocalizedList.Add(this);
			LocalizationHelper.UpdateText(this);
		}
	}
}
