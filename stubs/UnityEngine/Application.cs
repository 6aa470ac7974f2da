// Stand-in for the Unity engine (UnityEngine.Application, SystemInfo and PlayerPrefs): a desktop
// player whose persistent data lives in EngineHost.DataFolder, and player preferences kept in
// memory and written to PlayerPrefs.json in that folder on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's platforms, numbered 0 and 1 here, so their int values differ from those
    /// in Unity's own enum.
    /// </summary>
    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    /// <summary>
    /// Only some of Unity's languages, numbered from 0 in this order, so their int values differ
    /// from Unity's, whose enum starts with other languages.
    /// </summary>
    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish,
        Vietnamese,
        ChineseSimplified,
        ChineseTraditional
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.DataFolder);
                return EngineHost.DataFolder;
            }
        }

        /// <summary>
        /// Fixed values here; Unity returns the ones set in the project's Player Settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "Game";
        public static string identifier => "com.example.game";
        /// <summary>
        /// Always LinuxPlayer here, whatever the host actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>Host setting: the device language (English by default).</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>Host setting: set NotReachable to take the device offline.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>For the host: the last URL the game opened, or null.</summary>
        public static string LastOpenedURL { get; private set; }

        /// <summary>
        /// Only records and prints the URL; Unity hands it to the system's browser or URL handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Console.WriteLine("[OpenURL] " + url);
        }
    }

    /// <summary>
    /// Fixed values here; Unity reports the hardware of the device the game runs on.
    /// </summary>
    public static class SystemInfo
    {
        public static string deviceModel => "Desktop PC";
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 1024;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "Null 1.0";
    }

    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string loadedFrom;

        /// <summary>The values of the current data folder, read from its file on first use.</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                if (loadedFrom != EngineHost.DataFolder)
                {
                    loadedFrom = EngineHost.DataFolder;
                    values.Clear();
                    Read(Path.Combine(loadedFrom, FileName));
                }
                return values;
            }
        }

        static void Read(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            JObject json;
            try
            {
                json = JObject.Parse(File.ReadAllText(file));
            }
            catch (JsonException e)
            {
                Debug.LogWarning("PlayerPrefs: unreadable " + file + ": " + e.Message);
                return;
            }
            foreach (var pair in json)
            {
                switch (pair.Value.Type)
                {
                    case JTokenType.Integer:
                        values[pair.Key] = (int)(long)pair.Value;
                        break;
                    case JTokenType.Float:
                        values[pair.Key] = (float)(double)pair.Value;
                        break;
                    case JTokenType.String:
                        values[pair.Key] = (string)pair.Value;
                        break;
                }
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);

        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void DeleteAll() => Values.Clear();

        /// <summary>Writes every value to PlayerPrefs.json in the data folder.</summary>
        public static void Save()
        {
            var all = Values;
            Directory.CreateDirectory(loadedFrom);
            File.WriteAllText(Path.Combine(loadedFrom, FileName), JsonConvert.SerializeObject(all, Formatting.Indented));
        }
    }
}
