/*
 * Sends game events to Unity Analytics and FirebaseHelper. Each helper gathers values from
 * GameUIManager's static state (current stage, current track, user data) into a string-keyed
 * dictionary and passes it to LogEvent. LogEvent drops the event while no instance exists, the
 * name is empty or UILog's debug mode is on; otherwise it cuts long names and forwards to both
 * services. Awake publishes the component as instance, so most helpers do nothing until one has
 * woken. A few ad and click helpers call FirebaseHelper directly and skip LogEvent's checks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsHelper : MonoBehaviour
{
    /// <summary>
    /// LevelProgression uses these member names verbatim as event names.
    /// </summary>
    public enum LevelProcess
    {
        level_start,
        level_complete, //pass
        level_end,
        level_fail,
    };

    /// <summary>
    /// Set in Awake, and the last component to wake replaces any earlier one. The helpers test it
    /// for null as their on/off switch.
    /// </summary>
    public static AnalyticsHelper instance;

    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Nothing is sent without a current stage, or while debug mode is on.
    /// </summary>
    public static void LogTrack(string _event, int _rank = 0, int _process = 0, int _perfect = 0)
    {
        if (instance == null || GameUIManager.curStage == null || UILog.isDebugMode) return;

        // process and perfect are caller values that default to zero; the remaining fields are
        // running totals read from the current stage.
        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "event", _event },
            { "rank",_rank},
            { "process", _process},
            { "perfect", _perfect},
            { "totalPlay",GameUIManager.curStage.totalPlay},
            { "totalPlayPass",GameUIManager.curStage.totalPlayPass},
            { "totalPlayEnd",GameUIManager.curStage.totalPlayEnd},
            { "totalTime",GameUIManager.curStage.totalTime},
            { "index",GameUIManager.curStage.index},
            { "testingAB",GameUIManager.UserData.ABtesting},
            { "installVersion",GameUIManager.installVersion },
        };

        // The current track's id is the event name, giving one event per track. LogEvent cuts ids
        // of 32 characters or more to 32.
        LogEvent(GameUIManager.curTrack.id, eventData);
    }

    public static void FirstUnlock(int stars)
    {
        if (instance == null) return;
        // Whole minutes since first open; the cast drops the fraction, so 90.9 minutes is sent as
        // 90.
        long minutesSinceFirstOpen = (long)GameUIManager.timeSpanFromFirstOpen.TotalMinutes;

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "id", GameUIManager.curTrack.id},
            {"index",GameUIManager.curTrack.index},
            { "finishIn", minutesSinceFirstOpen},
            { "trackRank",stars},
            { "totalPlayPass", GameUIManager.curStage.totalPlayPass},
            { "totalPlayEnd", GameUIManager.curStage.totalPlayEnd},
            { "testingAB",GameUIManager.UserData.ABtesting}
        };
        LogEvent("FirstUnlock", eventData);
    }

    public static void MostHardTrack(int count = 0)
    {
        // Skipped unless both a current stage and a current track exist.
        if (instance == null || GameUIManager.curStage == null || GameUIManager.curTrack == null) return;

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "id", GameUIManager.curTrack.id },
            { "totalPlay",GameUIManager.curStage.totalPlay},
            { "totalPlayPass", GameUIManager.curStage.totalPlayPass},
            { "totalPlayEnd", GameUIManager.curStage.totalPlayEnd},
        };


        // A positive count becomes a name suffix, so 3 gives "MostHardTrack_3". Zero or a negative
        // count sends plain "MostHardTrack".
        if (count > 0)
            LogEvent("MostHardTrack_" + count, eventData);
        else
            LogEvent("MostHardTrack", eventData);
    }
    public static void MostPopulatedTrack()
    {
        if (instance == null || GameUIManager.curTrack == null || GameUIManager.curStage == null) return;
        // Sent only for stages whose rank is 2 or higher; lower ranks log nothing.
        if (GameUIManager.curStage.rank >= 2)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object> {
                { "id", GameUIManager.curTrack.id },
                { "totalPlay",GameUIManager.curStage.totalPlay}
            };
            LogEvent("MostPopulatedTrack", eventData);
        }
    }

    /// <summary>
    /// Reports a content load failure for the current track with shortened URLs. Nothing is sent
    /// for a track missing either URL.
    /// </summary>
    public static void LoadContentError(string message)
    {
        if (instance == null) return;
        if (GameUIManager.curTrack == null) return;
        // Both URLs must be present because the shortening below reads each one.
        if (string.IsNullOrEmpty(GameUIManager.curTrack.urlAudio)) return;
        if (string.IsNullOrEmpty(GameUIManager.curTrack.urlMidi)) return;

        string urlAudio = GameUIManager.curTrack.urlAudio;
        // Keeps the first and last thirds and puts "..." in place of the middle. A 30-character
        // URL keeps characters 0 to 9 and 20 to 29; at 31 characters split is still 10, so the
        // tail holds 11.
        int split = urlAudio.Length / 3;
        string remoteAudio = urlAudio.Substring(0, split) + "..." + urlAudio.Substring(split * 2);

        string urlMidi = GameUIManager.curTrack.urlMidi;
        int splitMidi = urlMidi.Length / 3;
        string remoteMidi = urlMidi.Substring(0, splitMidi) + "..." + urlMidi.Substring(splitMidi * 2);

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "message", message },
            { "trackId", GameUIManager.curTrack.id },
            { "urlAudio", remoteAudio },
            { "urlMidi", remoteMidi },
        };
        LogEvent("LoadContentError", eventData);
    }

    public static void LoadContentDone(string message)
    {
        if (instance == null) return;
        if (GameUIManager.curTrack == null) return;
        if (string.IsNullOrEmpty(GameUIManager.curTrack.urlAudio)) return;
        if (string.IsNullOrEmpty(GameUIManager.curTrack.urlMidi)) return;

        string urlAudio = GameUIManager.curTrack.urlAudio;
        // Same shortening as LoadContentError, so the URLs in the two events line up.
        int split = urlAudio.Length / 3;
        string remoteAudio = urlAudio.Substring(0, split) + "..." + urlAudio.Substring(split * 2);

        string urlMidi = GameUIManager.curTrack.urlMidi;
        int splitMidi = urlMidi.Length / 3;
        string remoteMidi = urlMidi.Substring(0, splitMidi) + "..." + urlMidi.Substring(splitMidi * 2);

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "message", message },
            { "trackId", GameUIManager.curTrack.id },
            { "urlAudio", remoteAudio },
            { "urlMidi", remoteMidi },
        };
        LogEvent("LoadContentDone", eventData);
    }

    public void ShowAd_ToGetLifes(string _action)
    {
        // These instance wrappers differ only in the event name they pass to ShowAd.
        ShowAd("ShowAd_ToGetLifes", _action);
    }

    public void ShowAd_ToReborn(string _action)
    {
        ShowAd("ShowAd_ToReborn", _action);
    }

    public void ShowAd_ToUnlock(string _action)
    {
        ShowAd("ShowAd_ToUnlock", _action);
    }

    public void ShowAd_ToUnlockChar(string _action)
    {
        ShowAd("ShowAd_ToUnlockChar", _action);
    }

    public void ShowAd_GameOver(string _action)
    {
        ShowAd("ShowAd_GameOver", _action);
    }

    public static void ShowAdRewarded_Success(string placementName)
    {
        // The ShowAd event goes out first, behind its own guards. The Firebase events below are
        // sent only once this method's checks pass, and they skip LogEvent's debug-mode and
        // name-length rules.
        ShowAd("ShowAd_Rewarded", placementName);
        if (instance == null || GameUIManager.UserData == null) return;

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "action", placementName },
            { "lives", GameUIManager.UserData.currentLife },
            { "stageUnlocked", GameUIManager.UserData.stages.Count(x => x.unlock == 1) }};

        FirebaseHelper.LogEvent("VideoAds_Show", eventData);
        // Sent twice, once under a shared name and once with the placement appended, so both
        // totals and per-placement counts are available.
        FirebaseHelper.LogEvent("VideoAds_Show_" + placementName, eventData);
    }

    public static void ShowAdInterstitial_Success(string placementName)
    {
        ShowAd("ShowAd_Interstitial", placementName);

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "action", placementName },
        };
        // Goes to FirebaseHelper alone with no instance or debug-mode check, as the banner helper
        // below also does.
        FirebaseHelper.LogEvent("FullAds_Show", eventData);
    }

    public static void ShowAdBanner_Success(string placementName)
    {
        ShowAd("ShowAd_Banner", placementName);

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "action", placementName },
        };
        FirebaseHelper.LogEvent("BannerAds_Show", eventData);
    }

    public static void ShowAd(string eventName, string _action)
    {
        // Needs user data for the AB group; the stage field falls back to "Main" when no track is
        // current.
        if (instance == null || GameUIManager.UserData == null) return;

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "testingAB", GameUIManager.UserData.ABtesting},
            { "stage",  GameUIManager.curTrack != null ? GameUIManager.curTrack.name : "Main"},
            { "internet", Application.internetReachability.ToString() },
            { "action",_action}};

        LogEvent(eventName, eventData);
    }

    public static void Interstitial_Click(string placementName)
    {
        // Both click helpers send to FirebaseHelper alone, without LogEvent's instance or
        // debug-mode checks.
        Dictionary<string, object> eventData = new Dictionary<string, object> { { "event", placementName }, };
        FirebaseHelper.LogEvent("Interstitial_Click", eventData);
    }

    public static void Rewarded_Click(string placementName)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object> { { "event", placementName } };
        FirebaseHelper.LogEvent("Rewarded_Click", eventData);
    }

    public void ButtonClick(string name)
    {
        // Uses the button name itself as the event name, with the track index and id as fields.
        if (instance == null || GameUIManager.curTrack == null) return;
        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "trackIndex", GameUIManager.curTrack.index },
            { "trackId", GameUIManager.curTrack.id },
            { "action","Click" }};
        LogEvent(name, eventData);
    }
    public static void Rate(string _event)
    {
        if (instance == null) return;
        LogEvent("Rate", new Dictionary<string, object> { { "event", _event } });
    }

    public static void CharacterSelect(string _id, string _unlockType)
    {
        if (instance == null) return;
        Dictionary<string, object> eventData = new Dictionary<string, object> { { "id", _id }, { "unlockType", _unlockType } };
        LogEvent("CharacterSelect", eventData);
        // Also sent to Firebase alone, with the unlock type in the name and no parameters.
        FirebaseHelper.LogEvent("CharacterSelect_" + _unlockType, null);
    }

    public static void LogException(string message, System.Exception ex = null)
    {
        // Caps the caller's message at 99 characters; a null or shorter one is left as is.
        if (!string.IsNullOrEmpty(message) && message.Length > 99)
        {
            message = message.Substring(0, 99);
        }

        Dictionary<string, object> eventData = new Dictionary<string, object> { { "message", message } };

        // When an exception is given, its Message replaces the capped text and its Source is
        // added, so the cap covers only the caller's message.
        if (ex != null)
        {
            eventData.Add("source", ex.Source);
            eventData["message"] = ex.Message;
        }

        LogEvent("Exception", eventData);
    }

    public static void MapClick(string _id)
    {
        if (instance == null) return;
        Dictionary<string, object> eventData = new Dictionary<string, object> { { "id", _id } };
        LogEvent("MapSelect", eventData);
    }

    public static void LevelProgression(LevelProcess process)
    {
        // Needs user data with both stage and track lists plus a current stage, and is muted in
        // debug mode.
        if (instance == null || GameUIManager.UserData == null || GameUIManager.UserData.stages == null || GameUIManager.UserData.tracks == null || GameUIManager.curStage == null || UILog.isDebugMode) return;

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "level_index", GameUIManager.curStage.index },
            { "level_rank", GameUIManager.curStage.rank },
            { "testingAB", GameUIManager.UserData.ABtesting},
            { "installVersion", GameUIManager.installVersion }
        };

        // The enum member name is the event name: LevelProcess.level_fail sends "level_fail".
        LogEvent(process.ToString(), eventData);
    }

    public enum IAPAction
    {
        Show,
        Click,
        Success,
        Fail
    }

    public static void IAP(string productId, IAPAction action)
    {
        if (instance == null) return;
        if (GameUIManager.UserData != null)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object> {
                { "productId",productId },
                { "screenId",UIManager.screenMainName+"-"+UIManager.screenPopupName },
                { "testingAB", GameUIManager.UserData.ABtesting },
                { "action", action.ToString() }
            };
            // Every action logs "IAP"; a success also logs "IAP_Success" with the same fields.
            LogEvent("IAP", eventData);

            if (action == IAPAction.Success)
            {
                eventData = new Dictionary<string, object> {
                    { "productId",productId },
                    { "screenId",UIManager.screenMainName+"-"+UIManager.screenPopupName },
                    { "testingAB", GameUIManager.UserData.ABtesting },
                    { "action", action.ToString() }
                };
                LogEvent("IAP_Success", eventData);
            }
        }
    }

    public static void LogUser(string _action)
    {
        if (instance == null) return;
        // Needs both user data and a GameHelper instance for the build version; otherwise nothing
        // is sent.
        if (GameUIManager.UserData != null && GameHelper.instance != null)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "action", _action },
                { "testingAB", GameUIManager.UserData.ABtesting },
                { "buildVersion", GameHelper.instance.buildVersion  },
                { "installVersion", GameUIManager.installVersion }
            };
            LogEvent("LogUser", eventData);
        }
    }

    public static void Clamp(string _type, int _value, System.DateTime _timeClamp)
    {
        if (instance == null) return;
        // Only the time of day is sent; the date part of _timeClamp is dropped.
        Dictionary<string, object> eventData = new Dictionary<string, object> { { "type", _type }, { "timeClamp", _timeClamp.ToString("HH:mm:ss") }, { "value", _value } };
        LogEvent("Clamp", eventData);
    }

    public static void ComeBack(string _from)
    {
        if (instance == null) return;

        if (GameUIManager.UserData != null)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "testingAB", GameUIManager.UserData.ABtesting },
                { "lastHour", GameUIManager.lastHoursAgo },
                { "from",_from},
                { "session",GameUIManager.UserData.totalOpen}
            };
            LogEvent("ComeBack", eventData);
        }
    }

    public static void ContentVersion(string _version)
    {
        if (instance == null) return;
        if (GameUIManager.UserData != null)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>
            {
                { "testingAB", GameUIManager.UserData.ABtesting },
                { "version", _version }
            };
            LogEvent("ContentVersion", eventData);
        }
    }

    public static void DownloadContentDone(string url, string mes, float speed, float size, float time)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "url", url },
            { "mes", mes },
            { "size", size.ToString("0.0") },
            { "speed", speed.ToString("0.0") },
            { "time", time.ToString("0.0") }
        };
        LogEvent("DownloadContentDone", eventData);
    }
    public static void DownloadContentFail(string url, string mes, float speed, float size, float time)
    {
        // Same fields as DownloadContentDone; only the event name differs.
        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            { "url", url },
            { "mes", mes },
            { "size", size.ToString("0.0") },
            { "speed", speed.ToString("0.0") },
            { "time", time.ToString("0.0") }
        };
        LogEvent("DownloadContentFail", eventData);
    }
    public static void Timer(string actionName, double seconds, string internet)
    {
        string eventName = "Timer";
        // Picks the highest bucket whose bound the seconds exceed. For example, 12 s gives
        // "Timer_10", exactly 30 gives "Timer_20", and 5 s or less keeps plain "Timer".
        if (seconds > 30)
        {
            eventName = eventName + "_30";
        }
        else if (seconds > 20)
        {
            eventName = eventName + "_20";
        }
        else if (seconds > 15)
        {
            eventName = eventName + "_15";
        }
        else if (seconds > 10)
        {
            eventName = eventName + "_10";
        }
        else if (seconds > 7)
        {
            eventName = eventName + "_7";
        }
        else if (seconds > 5)
        {
            eventName = eventName + "_5";
        }

        Dictionary<string, object> eventData = new Dictionary<string, object> {
            { "event", actionName },
            { "seconds", seconds.ToString("0.0") },
            { "internet",internet},
            { "testingAB", GameUIManager.UserData.ABtesting}};

        LogEvent(eventName, eventData);
    }
    public static void Start(int count)
    {
        // Whole days since first open, truncated, so 7.9 days still counts as 7.
        long dayClamp = (long)GameUIManager.timeSpanFromFirstOpen.TotalDays;
        string eventName = "Start";
        // Only a count of 20 within the first seven days gets its own name, "Start_20"; any other
        // count logs plain "Start" with the count as a field.
        if (count == 20 && dayClamp <= 7)
        {
            eventName = eventName + "_" + count;
        }
        LogEvent(eventName, new Dictionary<string, object> { { "count", count } });
    }
    public static void Unlock(int count)
    {
        long dayClamp = (long)GameUIManager.timeSpanFromFirstOpen.TotalDays;
        string eventName = "Unlock";
        // Same rule as Start, keyed on a count of 3: "Unlock_3".
        if (count == 3 && dayClamp <= 7)
        {
            eventName = eventName + "_" + count;
        }
        LogEvent(eventName, new Dictionary<string, object> { { "count", count } });
    }

    public static void LivesEmpty(string screen)
    {
        LogEvent("LivesEmpty", new Dictionary<string, object> { { "screen", screen } });
    }

    public static void LivesEmptyThenQuit(string screen)
    {
        LogEvent("LivesEmptyThenQuit", new Dictionary<string, object> { { "screen", screen } });
    }

    public static void LivesEmptyThenComeBack(string screen)
    {
        LogEvent("LivesEmptyThenComeBack", new Dictionary<string, object> { { "screen", screen } });
    }

    public static void SuggestUnlock(string action)
    {
        LogEvent("SuggestUnlock", new Dictionary<string, object> { { "action", action } });
    }

    public void LivesByAds(string screen)
    {
        // Logged only when lives are at zero at the moment of the call.
        if (GameUIManager.UserData.currentLife == 0)
        {
            LogEvent("LivesByAds", new Dictionary<string, object> { { "screen", screen } });
        }
    }
    public static void LivesByIAP(string package)
    {
        // Like LivesByAds, this is counted only when the purchase happens at zero lives.
        if (GameUIManager.UserData.currentLife == 0)
        {
            LogEvent("LivesByIAP", new Dictionary<string, object> { { "package", package } });
        }
    }

    public static void LogEvent(string eventName, Dictionary<string, object> eventData = null)
    {
        // Every send in this method passes these three checks; the direct FirebaseHelper calls
        // elsewhere in the class do not.
        if (instance == null) return;
        if (string.IsNullOrEmpty(eventName)) return;
        if (UILog.isDebugMode) return;

        // Names of 32 characters or more keep their first 32, so a 40-character name loses its
        // last 8; shorter names pass unchanged.
        if (eventName.Length >= 32)
        {
            eventName = eventName.Substring(0, 32);
        }
        // A null dictionary is forwarded to both services as a parameterless event.
        if (eventData == null)
        {
            Analytics.CustomEvent(eventName, null);
            FirebaseHelper.LogEvent(eventName);
        }
        else
        {
            // Both services get the same name and the same dictionary object.
            Analytics.CustomEvent(eventName, eventData);
            FirebaseHelper.LogEvent(eventName, eventData);
        }
    }
}
