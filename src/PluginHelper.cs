/*
 * Shared Android support for the helper classes. It caches the current Unity player activity and
 * reports whether a named Java class exists and returns a non-empty string from its static
 * Validate method.
 */
using System;
using UnityEngine;

public class PluginHelper : MonoBehaviour
{
    private static AndroidJavaObject activity;

    static string TAG = "[PluginHelper] ";
    
    public static string bundle
    {
        get
        {
            return Application.identifier;
        }
    }

    public static AndroidJavaObject Activity
    {
        get
        {
            // Fetched once from UnityPlayer.currentActivity and reused after that. Validate reads
            // it only after confirming the platform is Android.
            if (activity == null)
            {
                var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return activity;
        }
    }
    // check validate
    public static bool Validate(string className)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Activity != null)
            {
                try
                {
                    // An exception, such as a missing class, is logged and leads to false. An
                    // empty result also gives false. The helpers' lazy Ajc properties then stay
                    // null, and their plugin calls are skipped.
                    string res = new AndroidJavaClass(className).CallStatic<string>("Validate");
                    if (!string.IsNullOrEmpty(res))
                    {
                        return true;
                    }
                    else
                    {
                        UILog.Log("[PluginHelper] " + res);
                    }
                }
                catch (Exception ex)
                {
                    UILog.LogError("[PluginHelper] Validate " + ex.Message);
                }
            }
        }
        return false;
    }

}
