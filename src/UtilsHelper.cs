/*
 * Exposes one Android share call. The Java class is looked up lazily and validated through
 * PluginHelper until that succeeds. ShareText passes the activity and its three strings to it, and
 * does nothing off Android or when the class is unavailable.
 */
using UnityEngine;

public class UtilsHelper : MonoBehaviour
{
    static string TAG = "[UtilsHelper] ";
    public static string javaClass = "com.melderia.helper.Utils";

    static AndroidJavaClass ajc;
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

    public static void ShareText(string name, string title, string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null)
            {
                Ajc.CallStatic("ShareText", PluginHelper.Activity, name, title, message);
            }
        }
    }
}
