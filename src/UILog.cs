/*
 * A Unity on-screen log. The static Log and LogError methods write to the Unity console when debug
 * mode is on. Once Awake has set the static instance, they also prepend timestamped lines to a
 * shared list, which is drawn into a Text while its panel is active. Debug mode is stored in
 * PlayerPrefs under "debugStage". Awake and DebugCheck read it back to set the toggle, its
 * visibility and a group of objects. Repeated ShowDebugMode calls start a login that can reveal
 * the hidden toggle for admins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
[DisallowMultipleComponent]
class UILog : MonoBehaviour
{
    /// <summary>
    /// Log trims the list to this count before inserting, so the list can exceed it. With 10,
    /// trimming leaves 10 entries and an error then adds 3, giving 13.
    /// </summary>
    [Range(10, 100)] public int eventsDebugShow = 10;
    public List<GameObject> debugGroup;
    public Text textLog;
    public GameObject textLogPanel;
    public Toggle debugToggle;
    public Color normalColor = new Color(255, 255, 255, 255);
    public Color errorColor = new Color(200, 0, 0, 255);
    public Text debugIcon;


    private static string datePatt = "hh:mm:ss tt";
    /// <summary>
    /// Newest entries come first. The list is static, so entries are shared by all instances.
    /// ClearLog replaces it rather than emptying it.
    /// </summary>
    private static IList<string> events = new List<string>();
    public static bool isDebugMode = true;
    private static string logData = "";
    /// <summary>
    /// Each read rebuilds the text from scratch by concatenating every entry in list order, newest
    /// first.
    /// </summary>
    private static string LogData
    {
        get
        {
            logData = "";
            foreach (var log in events)
            {
                logData += log;
            }
            return logData;
        }
    }

    private int showDebugModeCount = 0;


    private void Awake()
    {
        instance = this;
        // Loads the stored flag before Start calls DebugCheck, so Log calls made in between
        // already respect it.
        isDebugMode = PlayerPrefs.GetInt("debugStage", 0) == 1 ? true : false;
        textLog.color = normalColor;

        ToggleShow(debugToggle);
    }


    private void Start()
    {
        DebugCheck();
    }
    /// <summary>
    /// In ra log 
    /// </summary>
    public static void LogError(object log)
    {
        Log(log, true);
    }

    public static UILog instance;
    public static void Log(object log, bool isError = false)
    {
        try
        {
            if (instance != null)
            {

                string message = "";


                var stackFrame = new StackFrame(1, true);

                message += log.ToString();

                if (isDebugMode)
                {
                    if (isError)
                    {
                        Debug.LogError(message);
                    }
                    else
                    {
                        Debug.Log(message);
                    }

                }

                var currentTime = DateTime.Now.ToString(datePatt);
                // Removes the oldest entries from the end of the list.
                while (events.Count > instance.eventsDebugShow)
                {
                    events.RemoveAt(events.Count - 1);
                }

                if (isError)
                {
                    // Three inserts at index 0 in this order read top to bottom as separator,
                    // message, separator.
                    events.Insert(0, "--------------------" + "\n");
                    events.Insert(0, currentTime + " - " + "[ERROR] " + " - " + message + "\n");
                    events.Insert(0, "--------------------" + "\n");

                    instance.debugIcon.color = instance.errorColor;
                    AnalyticsHelper.LogException(log.ToString());

                }
                else
                {
                    events.Insert(0, currentTime + " - " + message + "\n");
                }
                // Only refreshes the Text when the panel is active, so entries still build up
                // while it is hidden.
                instance.SetLog();
            }
            else
            {
                if (isError)
                {
                    Debug.LogError(log.ToString());
                }
                else
                {
                    Debug.Log(log.ToString());
                }
            }
        }
        catch (Exception e)
        {
            // Any exception is reported to the console instead of reaching the caller. For
            // example, a null log fails at ToString.
            Debug.LogError("UILogView: " + e.Message);
        }
    }

    public void SendLog()
    {
        GameHelper.instance.Feedback(LogData);
    }

    public void ToggleShow(Toggle toggle)
    {
        if (textLogPanel)
        {
            textLogPanel.SetActive(toggle.isOn);
            // Hiding the panel also discards every entry and resets the icon color.
            if (!toggle.isOn)
                ClearLog();
            else
            {
                SetLog();
            }
        }
    }

    void SetLog()
    {
        if (textLogPanel && textLogPanel.activeSelf)
        {
            textLog.text = LogData;
        }
    }

    public void ClearLog()
    {
        events = new List<string>();
        textLog.text = "";
        debugIcon.color = normalColor;
    }

    public void ToggleDebug()
    {
        if (debugToggle != null)
        {
            // Stores the toggle state, and DebugCheck then reads it back from PlayerPrefs.
            PlayerPrefs.SetInt("debugStage", debugToggle.isOn ? 1 : 0);

            PlayerPrefs.Save();

            DebugCheck();
        }
    }

    public void DebugCheck()
    {
        if (debugToggle != null)
        {
            showDebugModeCount = 0;
            debugToggle.isOn = PlayerPrefs.GetInt("debugStage", 0) == 1 ? true : false;
            // When debug is off, the toggle hides itself, and only ShowDebugMode can show it
            // again.
            debugToggle.gameObject.SetActive(debugToggle.isOn);

            isDebugMode = debugToggle.isOn;

            foreach (var debug in debugGroup)
            {
                if (debug != null)
                {
                    debug.SetActive(debugToggle.isOn);
                }
            }
        }
    }

    public static void ShowAdminTools(bool show)
    {
        // Uses the static instance, so this needs Awake to have run.
        foreach (var debug in instance.debugGroup)
        {
            if (debug != null)
            {
                debug.SetActive(show);
            }
        }
    }
    public void ShowDebugMode()
    {
        if (instance.debugToggle != null && !instance.debugToggle.isOn)
        {
            // The first ten calls while the toggle is off only count. The eleventh and every later
            // call start the login, until DebugCheck resets the count to zero.
            if (showDebugModeCount >= 10)
            {
                UIToast.ShowLoading("", 10f);


                FacebookHelper.instance.Login((result) =>
                {
                    if (result && FacebookHelper.instance.isAdmin)
                    {
                        instance.debugToggle.gameObject.SetActive(true);
                        UIToast.ShowNotice("Admin mode is show", 3f, "sfx_show_all");
                    }
                    else
                    {
                        UIToast.Hide(true);
                    }
                });
            }
            else
            {
                showDebugModeCount++;
            }
        }
    }
}
