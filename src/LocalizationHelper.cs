using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class LocalizationHelper : MonoBehaviour
{
    public static Text localizationText;
    private static LocalizationCode current;
    public static string stringCode { get; set; }
    public static LocalizationCode Current
    {
        get
        {
            if (current == null)
            {
                current = languages.FirstOrDefault(x => x.code == stringCode);
            }
            return current;
        }
        set
        {
            if (current != value)
            {
                current = value;
            }
        }
    }

    public static List<LocalizationCode> languages { get; set; }

    public delegate void SetLocalizedEvent(bool status);
    public static event SetLocalizedEvent onSetLocalized;

    public static Dictionary<string, string> localizedData { get; set; }
    public static List<UITextLocalized> textLocalizedList { get; set; }

    public static bool isLoaded { get; set; }

    public static LocalizationHelper instance { get; private set; }

    //==========================================================================================
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        DontDestroyOnLoad(this);

        localizedData = new Dictionary<string, string>();
        textLocalizedList = new List<UITextLocalized>();

        languages = new List<LocalizationCode>()
        {
            new LocalizationCode("en-UK","English"),
            new LocalizationCode("de-DE","Deutsch"),
            new LocalizationCode("es-ES","Español"),
            new LocalizationCode("fr-FR","Français"),
            new LocalizationCode("id-ID","Indonesian"),
            new LocalizationCode("ja-JP","日本"),
            new LocalizationCode("ko-KR","한국어"),
            new LocalizationCode("pt-BR","Português"),
            new LocalizationCode("ru-RU","Русский"),
            new LocalizationCode("vi-VN","Tiếng Việt"),
            new LocalizationCode("zh-Hans","中国"),
            new LocalizationCode("zh-Hant","中國"),
        };

        stringCode = PlayerPrefs.GetString("localize", "");
        SetLocalized(stringCode);
    }

    //==========================================================================================  
    public static void SetLocalized(string fileName = null)
    {
        isLoaded = false;

        if (!string.IsNullOrEmpty(fileName))
        {
            stringCode = fileName;
            PlayerPrefs.SetString("localize", stringCode);
            PlayerPrefs.Save();
        }
        else
        {
#if UNITY_IPHONE
        switch (Application.systemLanguage)
		{
			case SystemLanguage.German: fileName = "de-DE"; break;
			case SystemLanguage.Italian: fileName = "it-IT"; break;
			case SystemLanguage.English: fileName = "en-UK"; break;
			case SystemLanguage.Japanese: fileName = "ja-JP"; break;
			case SystemLanguage.Spanish: fileName = "es-ES"; break;
			case SystemLanguage.French: fileName = "fr-FR"; break;
			case SystemLanguage.Portuguese: fileName = "pt-BR"; break;
            case SystemLanguage.Chinese: fileName = ""; break;
			default: fileName = "en-UK"; break;
		}
            stringCode = PlayerPrefs.GetString("localize", fileName);
#else
            string systemLanguage = "en-UK";
            switch (Application.systemLanguage)
            {
                case SystemLanguage.German:
                    systemLanguage = "de-DE";
                    break;
                case SystemLanguage.Spanish: //34
                    systemLanguage = "es-ES";
                    break;
                case SystemLanguage.French:
                    systemLanguage = "fr-FR";
                    break;
                case SystemLanguage.Indonesian:
                    systemLanguage = "id-ID";
                    break;
                case SystemLanguage.Japanese:
                    systemLanguage = "ja-JP";
                    break;
                case SystemLanguage.Korean:
                    systemLanguage = "ko-KR";
                    break;
                case SystemLanguage.Portuguese://? Portugal
                    systemLanguage = "pt-BR";
                    break;
                case SystemLanguage.Russian:
                    systemLanguage = "ru-RU";
                    break;
                case SystemLanguage.Vietnamese:
                    systemLanguage = "vi-VN";
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    systemLanguage = "zh-Hans";
                    break;
                case SystemLanguage.ChineseTraditional:
                    systemLanguage = "zh-Hant";
                    break;

            }
            stringCode = PlayerPrefs.GetString("localize", systemLanguage);
#endif
        }
        LoadLocalized(stringCode);
    }

    private static void LoadLocalized(string fileName = "")
    {
        if (string.IsNullOrEmpty(fileName))
        {
            string fName = PlayerPrefs.GetString("localize", "en-UK");
            stringCode = fName;
            fileName = fName;
        }

        localizedData = new Dictionary<string, string>();
        TextAsset fileObject = Resources.Load<TextAsset>(fileName);

        if (fileObject != null)
        {
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(fileObject.ToString());

            for (int i = 0; i < loadedData.items.Length; i++)
            {
                try
                {
                    if (!localizedData.ContainsKey(loadedData.items[i].key))
                    {
                        localizedData.Add(loadedData.items[i].key, loadedData.items[i].value);
                    }
                    else
                    {
                        UILog.LogError(loadedData.items[i].key + " is EXIT");
                    }
                }
                catch (Exception e)
                {
                    UILog.LogError("[LocalizationHelper] SetLocalized: " + e.Message);
                }
            }
            if (onSetLocalized != null)
            {
                onSetLocalized(true);
            }
        }
        else
        {
            Debug.LogError("Cannot find file! " + fileName);
            PlayerPrefs.SetString("localize", "en-UK");
            PlayerPrefs.Save();
            SetLocalized("en-UK");
            if (onSetLocalized != null)
            {
                onSetLocalized(false);
            }
        }
        UpdateView();
        isLoaded = true;
    }


    private static void UpdateAllText()
    {
        if (instance != null && localizationText != null)
        {
            localizationText.text = Current.name;
        }
        foreach (UITextLocalized ui in textLocalizedList)
        {
            UpdateText(ui);
        }
    }

    public static void UpdateView()
    {
        UpdateAllText();
    }

    public static void UpdateText(UITextLocalized ui)
    {
        if (!string.IsNullOrEmpty(ui.key) && !string.IsNullOrEmpty(LocalizationHelper.Key(ui.key)))
        {
            ui.Text = LocalizationHelper.Key(ui.key);
        }
    }

    public static string Key(string key)
    {
        string str = "";

        if (instance != null && localizedData != null && localizedData.Any())
        {
            if (localizedData.ContainsKey(key))
            {
                str = localizedData[key];
            }
            else
            {
                str = "\"" + key.Replace("base_", "") + "\"";// 未找到字詞時 : Lang 未找到的字詞 網母加上符號.可用於搜尋
                UILog.LogError("[LocalizationHelper] " + str + " not found " + stringCode);
            }
            return str;
        }
        else
        {
            return "...";
        }
    }

    public static void NextLanguage(int next = 1)
    {
        if (languages != null && Current != null)
        {
            var idx = languages.IndexOf(Current) + next;
            if (idx >= languages.Count)
            {
                idx = 0;
            }
            else if (idx < 0)
            {
                idx = languages.Count - 1;
            }
            Current = languages[idx];
            SetLocalized(Current.code);
        }
    }
}
