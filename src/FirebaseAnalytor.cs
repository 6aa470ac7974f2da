/*
 * Static wrappers for Firebase Analytics that skip empty names, shorten long names and turn
 * dictionary values into Firebase parameters. Exceptions are logged instead of thrown.
 * LogHelloWord is a private sample call.
 */
using System.Linq;
using UnityEngine;

public class FirebaseAnalytor : MonoBehaviour
{
    void LogHelloWord()
    {
        LogEvent("eventName",
                new System.Collections.Generic.Dictionary<string, object>()
                {
                    { "message", "Hello FirebaseAnalytics!" },
                    { "dateTime", System.DateTime.Now.ToString() },
                    { "parameterName", "object in here" }
                });
    }

    /// <summary>
    /// name: 32 chars
    /// </summary>
    public static void LogEvent(string name, System.Collections.Generic.Dictionary<string, object> dictionary = null)
    {
        if (string.IsNullOrEmpty(name)) return;
        // Names of 32 or more characters keep their first 32; a name of exactly 32 comes back
        // unchanged.
        if (name.Length >= 32)
        {
            name = name.Substring(0, 32);
        }
        try
        {
            if (dictionary != null)
            {
                // A float is kept, a long is kept, an int is widened to long, and anything else is
                // sent as text. A null value throws in ToString, and the catch below then drops
                // the whole event.
                var parameters = dictionary.Select(x =>
                {
                    if (x.Value is float)
                        return new Firebase.Analytics.Parameter(x.Key, (float)x.Value);

                    if (x.Value is long)
                        return new Firebase.Analytics.Parameter(x.Key, (long)x.Value);

                    if (x.Value is int)
                        return new Firebase.Analytics.Parameter(x.Key, (long)(int)x.Value);

                    return new Firebase.Analytics.Parameter(x.Key, x.Value.ToString());
                }).ToArray();
                Firebase.Analytics.FirebaseAnalytics.LogEvent(name, parameters);
            }
            else
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(name);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[Firebase] LogEvent: " + ex.Message);
        }
    }

    public static void LogScreen(string screenName, string screenPopup = "None")
    {
        try
        {
            // An empty or null popup name also skips the call, so callers must pass something
            // other than the "None" default only deliberately.
            if (string.IsNullOrEmpty(screenName) || string.IsNullOrEmpty(screenPopup)) return;
            Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen(screenName, screenPopup);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[Firebase] LogEvent: " + ex.Message);
        }
    }

    public static void SetUser(string name, object property)
    {
        try
        {
            // A null property throws here; the catch logs it and no user property is set.
            Firebase.Analytics.FirebaseAnalytics.SetUserProperty(name, property.ToString());
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[Firebase] SetUser: " + ex.Message);
        }
    }
}
