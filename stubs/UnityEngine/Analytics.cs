// Stand-in for Unity Analytics (UnityEngine.Analytics): plain; every call is printed to the
// console and reports Ok.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string line = "[UnityAnalytics] CustomEvent " + customEventName;
            if (eventData != null && eventData.Count > 0)
            {
                line += " " + string.Join(" ", eventData.Select(x => x.Key + "=" + Convert.ToString(x.Value, CultureInfo.InvariantCulture)));
            }
            Console.WriteLine(line);
            return AnalyticsResult.Ok;
        }
    }
}
