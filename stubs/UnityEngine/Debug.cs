// Stand-in for the Unity engine (UnityEngine.Debug and UnityEngine.Assertions): messages go to the
// console, and to EngineHost.MessageLogged for a host that keeps them.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => true;

        /// <summary>Host setting: when false only warnings and errors reach the console.</summary>
        public static bool ShowLogs { get; set; } = true;

        public static void Log(object message) => Write("", message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        public static void LogException(Exception exception) => Write("Exception: ", exception);

        static void Write(string kind, object message)
        {
            string text = kind + (message ?? "Null");
            EngineHost.Log(text);
            if (ShowLogs || kind.Length > 0)
            {
                Console.WriteLine(text);
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>The game imports the namespace and calls none of its members.</summary>
    public static class Assert
    {
    }
}
