// Stand-in for Firebase Remote Config: plain; the server is a local JSON file (a flat object,
// key -> value) at FirebaseRemoteConfig.ServerFilePath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Pending,
        Success,
        Failure
    }

    public enum FetchFailureReason
    {
        Error,
        Throttled
    }

    public class ConfigSettings
    {
        /// <summary>
        /// Has no effect here: no fetch is ever throttled, so Throttled is never reported, while in
        /// Firebase developer mode lifts the fetch throttling.
        /// </summary>
        public bool IsDeveloperMode { get; set; }
    }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; }

        public FetchFailureReason LastFetchFailureReason { get; internal set; }
    }

    public class ConfigValue
    {
        internal ConfigValue(string text)
        {
            StringValue = text ?? "";
        }

        public string StringValue { get; }

        public long LongValue
        {
            get
            {
                if (long.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                {
                    return number;
                }
                return (long)DoubleValue;
            }
        }

        public double DoubleValue
        {
            get
            {
                double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
                return number;
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private const string Prefix = "[FirebaseRemoteConfig] ";
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> fetched;
        private static Dictionary<string, string> active = new Dictionary<string, string>();
        private static string serverFilePath;

        // The local file standing in for the server. Setting null goes back to the default: the
        // REMOTE_CONFIG environment variable when set, else remote_config.json beside the program.
        public static string ServerFilePath
        {
            get
            {
                if (serverFilePath != null)
                {
                    return serverFilePath;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("REMOTE_CONFIG");
                if (!string.IsNullOrEmpty(fromEnvironment))
                {
                    return fromEnvironment;
                }
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "remote_config.json");
            }
            set
            {
                serverFilePath = value;
            }
        }

        public static ConfigSettings Settings { get; } = new ConfigSettings();

        public static ConfigInfo Info { get; } = new ConfigInfo();

        public static IEnumerable<string> Keys
        {
            get
            {
                lock (Gate)
                {
                    return Defaults.Keys.Union(active.Keys).ToList();
                }
            }
        }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            lock (Gate)
            {
                Defaults.Clear();
                foreach (KeyValuePair<string, object> pair in defaults)
                {
                    Defaults[pair.Key] = ToText(pair.Value);
                }
            }
        }

        // Reads the whole file at once; the cache expiration is ignored. A missing or unreadable
        // file ends as LastFetchStatus.Failure with FetchFailureReason.Error, not as an exception.
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            // The file is read on the calling thread and the task returned is already complete,
            // whereas Firebase fetches from its servers over the network and completes the task
            // later.
            string path = ServerFilePath;
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(path));
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (JProperty property in json.Properties())
                {
                    values[property.Name] = property.Value.Type == JTokenType.String
                        ? (string)property.Value
                        : property.Value.ToString(Formatting.None);
                }
                lock (Gate)
                {
                    fetched = values;
                    Info.LastFetchStatus = LastFetchStatus.Success;
                }
                Console.WriteLine(Prefix + "FetchAsync " + path + ": " + values.Count + " values");
            }
            catch (Exception ex)
            {
                lock (Gate)
                {
                    Info.LastFetchStatus = LastFetchStatus.Failure;
                    Info.LastFetchFailureReason = FetchFailureReason.Error;
                }
                Console.WriteLine(Prefix + "FetchAsync " + path + ": failed: " + ex.Message);
            }
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            lock (Gate)
            {
                if (fetched == null)
                {
                    return false;
                }
                active = fetched;
                fetched = null;
                return true;
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (Gate)
            {
                if (active.TryGetValue(key, out string text) || Defaults.TryGetValue(key, out text))
                {
                    return new ConfigValue(text);
                }
                return new ConfigValue("");
            }
        }

        private static string ToText(object value)
        {
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
