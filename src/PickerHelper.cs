/*
 * Connects an Android file picker to C#. Awake stores the instance and registers this object's
 * name and two method names with the Java class. The Java class then sends each result back as a
 * string message, which raises the static OnPickCompleted or OnPickFailed event. PickFile opens
 * the picker only on Android, and only when both the class and an instance exist.
 */
using UnityEngine;

public class PickerHelper : MonoBehaviour 
{
    static string TAG = "[PickerHelper] ";
    public static string javaClass = "com.melderia.helper.Picker";
    static AndroidJavaClass ajc;
    /// <summary>
    /// Created lazily, and only after PluginHelper.Validate succeeds. If validation fails, it stays
    /// null and is tried again on the next access.
    /// </summary>
    public static AndroidJavaClass Ajc 
    {
        get 
        {
            if (ajc == null) 
            {
                if (PluginHelper.Validate(javaClass)) 
                {
                    ajc = new AndroidJavaClass(javaClass);
                }
            }
            
            return ajc;
        }
    }

    public delegate void OnPickerDelegate(string data);
    public static event OnPickerDelegate OnPickCompleted;
    public static event OnPickerDelegate OnPickFailed;

    /// <summary>
    /// Set in Awake. PickFile refuses to open the picker without it, because results come back as
    /// messages to this object.
    /// </summary>
    private static PickerHelper instance;
    private void Awake()
    {
        instance = this;
        SetListener();
    }

    void SetListener()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null) 
            {
                // Results are sent to the GameObject by this name, so the object holding this
                // component must be named PickerHelper.
                Ajc.CallStatic("SetCallbackObject", "PickerHelper");
                Ajc.CallStatic("SetCallbackMethodSuccess", "OnPickerComplete");
                Ajc.CallStatic("SetCallbackMethodFailure", "OnPickerFailure");
            }
        }
    }

    public static void PickFile(string title, string fileType, bool copyToLocal = true, string fileNameCopyToLocal = "")
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null && instance != null)
            {
                Ajc.CallStatic("Show", PluginHelper.Activity, title, fileType, copyToLocal, fileNameCopyToLocal);
            }
        }
    }

    /// <summary>
    /// Called from Java with the picker's result string. The event is raised only when someone
    /// subscribes.
    /// </summary>
    void OnPickerComplete(string data)
    {
        if (OnPickCompleted != null)
            OnPickCompleted(data);
        UILog.Log("[PluginHelper] " + data);
    }

    void OnPickerFailure(string data)
    {
        if (OnPickFailed != null)
            OnPickFailed(data);
        UILog.Log("[PluginHelper] " + data);
    }
}
