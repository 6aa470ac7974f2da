using System;
using System.Collections.Generic;
using UnityEngine;

public class NotifiHelper : MonoBehaviour {

    static string TAG = "[NotifiHelper] ";
    public static string javaClass = "com.melderia.helper.Notifer";
    static AndroidJavaClass ajc;
    public static AndroidJavaClass Ajc {
        get {
            if (ajc == null) {
                if (PluginHelper.Validate(javaClass)) {
                    ajc = new AndroidJavaClass(javaClass);
                }
            }
            return ajc;
        }
    }

    public static NotifiHelper instance;
    void Awake() {
        instance = this;
    }

    void SetListener()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null) {
                Ajc.CallStatic("SetCallbackObject", "NotifiHelper");
                Ajc.CallStatic("SetCallbackMethodSuccess", "OnReceive");
            }
        }
    }

    public void SetTest()
    {
        SetOneDayReminder(0, 0, 1, 0);
        SetTwoDayReminder(0, 0, 2, 0);
        SetThreeDayReminder(0, 0, 3, 0);
    }

    public static void SetReminder()
    {
        SetOneDayReminder(); SetTwoDayReminder(); SetThreeDayReminder();
    }

    public static void SetOneDayReminder(int days = 1, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now) time = time.AddDays(1);

        var delayMs = (int)(time - DateTime.Now).TotalMilliseconds;
        SetNotification(
            new NotiData(NotiId.RemiderOne, time, NotiRewardType.LiveInfinite, 15), 
            delayMs, "😎 Hey, did you miss something?", "Take this booster and explore...");
    }

    public static void SetTwoDayReminder(int days = 2, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now) time = time.AddDays(1);

        var delayMs = (int)(time - DateTime.Now).TotalMilliseconds;
        SetNotification(
            new NotiData(NotiId.RemiderTwo, time, NotiRewardType.LiveInfinite, 30), 
            delayMs, "🎁 You've got 30 minutes infinity live!", "Check it right now!");
    }

    public static void SetThreeDayReminder(int days = 3, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now) time = time.AddDays(1);

        var delayMs = (int)(time - DateTime.Now).TotalMilliseconds;
        SetNotification(
            new NotiData(NotiId.RemiderThree, time, NotiRewardType.LiveInfinite, 45), 
            delayMs, "🎁 You've got 45 minutes infinity live!", "Get it right now and let's play!");
    }

    public static void SetLivesIsFull(int secondsToMaxLife = 30)
    {
        int delayMs = 0;
        if (secondsToMaxLife >= TimeSpan.FromMinutes(5).TotalSeconds) {
            delayMs = (int)TimeSpan.FromSeconds(secondsToMaxLife).TotalMilliseconds;
            SetNotification(new NotiData(NotiId.LiveIsFull, DateTime.Now.AddMilliseconds(delayMs)), delayMs, "👆 Keep tapping!", "Your lives are full now!");
        }
    }

    public static void SetDailyBonus(int delayTime, string title, string message, int infinityMinutes)
    {
        SetNotification(new NotiData(NotiId.HappyTime, DateTime.Now.AddMilliseconds(delayTime), NotiRewardType.LiveInfinite, infinityMinutes), delayTime, title, message);
    }

    public static void SetNotification(NotiData notiData, int delayMs, string title, string message)
    {
        SetNotification(
            (int)notiData.type, delayMs, title, message,
            "ic_stat_album", "app_icon", "default", "default",
            notiData.type.ToString(), JsonUtility.ToJson(notiData));
    }

    public static void SetNotification(int id, int delayMs, string title, string message, string smallIconResource, string largeIconResource, string soundName, string channel, string notiName, string notiData = "{}")
    {
#if UNITY_EDITOR
        return;
#endif
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null) {
                Ajc.CallStatic("SetNotification", PluginHelper.Activity, id, delayMs, title, message, smallIconResource, largeIconResource, soundName, PluginHelper.bundle, channel, notiName, notiData);
            }
        }
    }

    public static void CheckNotifiData(Action<List<NotiData>> actionOnDone, bool autoDel = true, bool autoClear = true, bool autoCancel = true)
    {
        var res = new List<NotiData>();
        foreach (NotiId item in Enum.GetValues(typeof(NotiId)))
        {
            var data = GetNotifiData(item, autoDel);
            if (data != null)
                res.Add(data);
        }

        if (autoClear)
            Clear();

        if (autoCancel)
            CancelAll();

        actionOnDone(res);
    }

    public static void Cancel(NotiId id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null){
                Ajc.CallStatic("CancelNotification", PluginHelper.Activity, (int)id);
            }
        }
    }

    public static void CancelAll()
    {
        foreach (NotiId item in Enum.GetValues(typeof(NotiId)))
        {
            Cancel(item);
        }
    }

    public static void Clear()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null){
                Ajc.CallStatic("ClearNotifications", PluginHelper.Activity);
            }
        }
    }

    public delegate void OnNotifiDelegate(NotiData notiData);
    public event OnNotifiDelegate OnNotifiReceice;

    public static NotiData GetNotifiData(NotiId id, bool autoDel = true, bool autoClear = false)
    {
        NotiData res = null;
        try {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (Ajc != null){
                    var value = Ajc.CallStatic<string>("GetNotifiData", PluginHelper.Activity, id.ToString());
                    res = FromString(value);
                    if (autoDel)
                        DelNotifiData(id);
                    if (autoClear)
                        Clear();
                }
            }
        } catch(Exception ex) {
            Debug.LogError(TAG + "GetNotifiData: " + ex.Message);
        }
        return res;
    }
    public static void DelNotifiData(NotiId id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null){
                Ajc.CallStatic("DelNotifiData", PluginHelper.Activity, id.ToString());
            }
        }
    }

    void OnReceive(string stringData)
    {
        var res = FromString(stringData);
        if (OnNotifiReceice != null && res != null)
            OnNotifiReceice(res);
        Debug.Log(TAG + "OnReceive: " + stringData);
    }

    public static NotiData FromString(string stringData)
    {
        NotiData res = null;
        try {
            if (!string.IsNullOrEmpty(stringData))
            {
                Debug.Log(stringData);
                res = JsonUtility.FromJson<NotiData>(stringData);
            }
            
            if (res != null)
            {
                if (res.expires < DateTime.Now.Ticks)
                {
                    Debug.Log(TAG + res.type.ToString() + " is expires");
                    res = null;
                }
            }
        } catch(Exception ex) {
            Debug.LogError(TAG + "FromString: " + ex.Message);
        }
        return res;
    }
}
