// Stand-in for the AppsFlyer Unity SDK: plain; every call is printed to the console.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    private const string Prefix = "[AppsFlyer] ";

    public static void init(string devKey)
    {
        Console.WriteLine(Prefix + "init " + devKey);
    }

    public static void setAppID(string appId)
    {
        Console.WriteLine(Prefix + "setAppID " + appId);
    }

    public static void loadConversionData(string callbackObject)
    {
        Console.WriteLine(Prefix + "loadConversionData " + callbackObject);
    }

    public static void getConversionData()
    {
        Console.WriteLine(Prefix + "getConversionData");
    }

    /// <summary>
    /// Only prints the event; the AppsFlyer SDK sends it to AppsFlyer as an in-app event.
    /// </summary>
    public static void trackEvent(string eventName, string eventValue)
    {
        Console.WriteLine(Prefix + "trackEvent " + eventName + " " + eventValue);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string values = eventValues == null ? "" : string.Join(" ", eventValues.Select(x => x.Key + "=" + x.Value));
        Console.WriteLine(Prefix + "trackRichEvent " + eventName + " " + values);
    }

    public static void updateServerUninstallToken(string token)
    {
        Console.WriteLine(Prefix + "updateServerUninstallToken " + token);
    }
}
