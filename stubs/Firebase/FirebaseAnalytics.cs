// Stand-in for Firebase Analytics: plain; every call is printed to the console.
using System;
using System.Globalization;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Text = value;
        }

        public Parameter(string name, long value)
        {
            Name = name;
            Text = value.ToString(CultureInfo.InvariantCulture);
        }

        public Parameter(string name, double value)
        {
            Name = name;
            Text = value.ToString(CultureInfo.InvariantCulture);
        }

        internal string Name { get; }

        internal string Text { get; }
    }

    public static class FirebaseAnalytics
    {
        private const string Prefix = "[FirebaseAnalytics] ";

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            Console.WriteLine(Prefix + "SetAnalyticsCollectionEnabled " + (enabled ? "true" : "false"));
        }

        public static void SetUserProperty(string name, string property)
        {
            Console.WriteLine(Prefix + "SetUserProperty " + name + "=" + property);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Console.WriteLine(Prefix + "SetCurrentScreen " + screenName + " " + screenClass);
        }

        /// <summary>
        /// Events are printed even after SetAnalyticsCollectionEnabled(false), whereas Firebase
        /// stops collecting once that is set.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            string line = Prefix + "LogEvent " + name;
            if (parameters != null && parameters.Length > 0)
            {
                line += " " + string.Join(" ", parameters.Select(p => p.Name + "=" + p.Text));
            }
            Console.WriteLine(line);
        }
    }
}
