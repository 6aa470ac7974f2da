/*
 * Sends the game's AppsFlyer analytics events. A single scene object keeps itself alive across
 * scene loads and exposes itself through a static instance. In Start it initialises the SDK and
 * then loads one persisted counter per eventId from PlayerPrefs. Every static logging method does
 * nothing until that instance exists. Log also needs the counter table, so it stays silent if
 * startup failed before LoadEvent ran. Log bumps and saves a counter, then sends events whose
 * names carry the count, thinning out frequent ad events. The other methods send one-off events.
 */
using UnityEngine;

public class AppsFlyerHelper : MonoBehaviour
{
    public static AppsFlyerHelper instance;
    public string devKey = "";
    public string androidAppId = "";
    public string iOSAppId = "";

    void Awake ()
    {
        // Assigned in Awake so the static methods can check it; if several of these objects exist,
        // the last one to run Awake wins.
        instance = this;
        // Keeps the GameObject across scene loads so the instance and the in-memory counters
        // survive scene changes.
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        try
        {
            AppsFlyer.init(instance.devKey);
            AppsFlyer.setAppID(instance.androidAppId);
            AppsFlyer.loadConversionData("StartUp");
            AppsFlyer.getConversionData();
            UILog.Log($"[AppsFlyer] Initialize: {instance.devKey} {instance.androidAppId}");

            // Runs only if the SDK calls above did not throw; otherwise eventDic stays null and
            // Log returns without sending anything.
            LoadEvent();
        }
        catch (System.Exception ex)
        {
            UILog.LogError($"[AppsFlyer] Exception: {ex.Message}\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// Member names are used as PlayerPrefs keys and as event-name prefixes, so renaming one resets
    /// its stored count and changes the names sent to AppsFlyer.
    /// </summary>
    public enum eventId
    {
        lvup,
        banner_ad,
        banner_ad_click,
        interstitial_ads,
        interstitial_ads_click,
        video_ads,
        video_ads_click,
        iap_vip,
        iap_vip_discount_75,
        iap_removead,
        iap_50_lives,
        iap_24_hours,
        session
    }

    public static void Log(eventId id)
    {
        // The eventDic check matters because the table is null until Start has run LoadEvent.
        if (instance == null || eventDic == null) return;
        try
        {
            // The new count is already written to PlayerPrefs here, even if the event below is
            // throttled or the send throws.
            int count = IncrementEvent(id);
            
            // Ad events also send one event named only by the id, with the raw count, before any
            // throttling, so every ad impression or click produces this event.
            if (id == eventId.banner_ad ||
                id == eventId.banner_ad_click ||
                id == eventId.interstitial_ads ||
                id == eventId.interstitial_ads_click ||
                id == eventId.video_ads ||
                id == eventId.video_ads_click)
            {
                AppsFlyer.trackRichEvent($"{id}", new System.Collections.Generic.Dictionary<string, string>() { { $"{id.ToString()}", $"{count}" } });
                Debug.Log($"[AppsFlyerHelper] Log {id} {count}");
            }

            // Counts above 10 collapse to the suffix "N", e.g. count 3 gives "video_ads_3" and
            // count 12 gives "video_ads_N".
            string countStr = count.ToString();
            if (count > 10) countStr = "N";
            string logName = $"{id}_{countStr}";

            if (id == eventId.interstitial_ads || id == eventId.interstitial_ads_click)
            {
                // Counts 1–4 are always sent; from 5 on, only multiples of 5 are sent. E.g. 7
                // returns here, while 5, 10 and 15 are sent, and 15 is sent under the "_N" name.
                if (count >= 5 && count % 5 != 0)
                {
                    UILog.Log("[AppsFlyerHelper] Log " + logName + " RETURN " + count);
                    return;
                }
            }
            if (id == eventId.video_ads || id == eventId.video_ads_click)
            {
                if (count >= 5 && count % 5 != 0)
                {
                    UILog.Log("[AppsFlyerHelper] Log " + logName + " RETURN " + count);
                    return;
                }
            }
            if (id == eventId.banner_ad || id == eventId.banner_ad_click)
            {
                // Banners are thinned more: counts 1–9 are sent, then only 10, 20, 30 and so on.
                if (count >= 10 && count % 10 != 0)
                {
                    UILog.Log("[AppsFlyerHelper] Log " + logName + " RETURN " + count);
                    return;
                }
            }
            // The parameter keeps the raw count under the bare id, so the exact number survives
            // even when the name ends in "N".
            AppsFlyer.trackRichEvent($"{logName}", new System.Collections.Generic.Dictionary<string, string>() { { $"{id.ToString()}", $"{count}" } });
            Debug.Log($"[AppsFlyerHelper] Log {logName} {count}");
        }
        catch (System.Exception e)
        {
            UILog.LogError("[AppsFlyerHelper] Log " + e.Message);
        }
    }

    public static void LogLevelUpMax(int max)
    {
        if (instance == null) return;
        string key = "lvup_max";
        // A max of 0 or less sends plain "lvup_max"; e.g. 5 sends "lvup_max_5". The key is passed
        // as both event name and value.
        if (max > 0) key += $"_{max}";
        AppsFlyer.trackEvent(key, key);
    }

    public static void LogFirstOpen()
    {
        if (instance == null) return;
        AppsFlyer.trackEvent("firstopen", "firstopen");
    }

    public static void LogUnlock(int count)
    {
        if (instance == null) return;

        // The cast truncates, so 7.9 days counts as 7, and the condition below holds for anything
        // under eight full days since first open.
        var days = ((long)GameUIManager.timeSpanFromFirstOpen.TotalDays);

        string key = "Unlock";
        // Only a third unlock within that window gets the separate name "Unlock_3"; every other
        // call sends "Unlock" with the count as a parameter.
        if (count == 3 && days <= 7) key += $"_{count}";
        AppsFlyer.trackRichEvent(key, new System.Collections.Generic.Dictionary<string, string>() { { "count", $"{count}" } });
        Debug.Log($"[AppsFlyerHelper] Log {key} {count}");
    }

    public static void LogStart(int count)
    {
        if (instance == null) return;

        var days = ((long)GameUIManager.timeSpanFromFirstOpen.TotalDays);

        string key = "Start";
        // The same rule applied to starts: only the 20th start within the first seven whole days
        // is named "Start_20".
        if (count == 20 && days <= 7) key += $"_{count}";
        AppsFlyer.trackRichEvent(key, new System.Collections.Generic.Dictionary<string, string>() { { "count", $"{count}" } });
        Debug.Log($"[AppsFlyerHelper] Log {key} {count}");
    }

    #region Event, auto log to Appsflyers
    /// <summary>
    /// Counter per event id, mirrored in PlayerPrefs under the enum name; null until LoadEvent
    /// runs.
    /// </summary>
    static System.Collections.Generic.Dictionary<eventId, int> eventDic;
    static void LoadEvent()
    {
        // A new dictionary is built on every call, so Add cannot hit a duplicate key; missing
        // PlayerPrefs entries start at 0.
        eventDic = new System.Collections.Generic.Dictionary<eventId, int>();
        var array = System.Enum.GetValues(typeof(eventId));
        foreach (eventId id in array)
        {
            int countEvent = PlayerPrefs.GetInt(id.ToString(), 0);
            eventDic.Add(id, countEvent);
        }
    }

    /// <summary>
    /// Writes every counter and flushes; does nothing if LoadEvent has not run.
    /// </summary>
    public static void SaveEvent()
    {
        if (eventDic != null)
        {
            foreach (var entry in eventDic)
            {
                PlayerPrefs.SetInt(entry.Key.ToString(), entry.Value);
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// With the default autoSave, each increment is written and flushed right away, which is what
    /// Log relies on.
    /// </summary>
    static int IncrementEvent(eventId id, bool autoSave = true)
    {
        if (eventDic != null && eventDic.ContainsKey(id))
        {
            eventDic[id]++;
            int newValue = eventDic[id];
            if (autoSave)
            {
                PlayerPrefs.SetInt(id.ToString(), newValue);
                PlayerPrefs.Save();
            }
            return newValue;
        }
        // Returns 0 without changing anything when the table is missing or has no entry for the
        // id.
        return 0;
    }
    #endregion
}
