// Stand-in for the Unity engine (UnityEngine.ScreenCapture, AndroidJavaClass and
// AndroidJavaObject): a screenshot is a blank 1x1 PNG written at once, and Java calls, with no
// Java behind them, are printed and answer with default values.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAX+XDSwAAAABJRU5ErkJggg==");

        /// <summary>A bare file name goes under persistentDataPath, as on a device.</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, blankPng);
        }
    }

    /// <summary>A Java object: each call prints as "[Android] owner.method(args)".</summary>
    public class AndroidJavaObject
    {
        readonly string description;

        public AndroidJavaObject(string className, params object[] args)
        {
            description = className;
            Console.WriteLine("[Android] new " + className + "(" + Format(args) + ")");
        }

        /// <summary>A Java class, or the result of a call: made without printing.</summary>
        internal AndroidJavaObject(bool silent, string description)
        {
            this.description = description;
        }

        public override string ToString() => description;

        public void Call(string methodName, params object[] args) => Print(methodName, args);

        public T Call<T>(string methodName, params object[] args) => Result<T>(Print(methodName, args));

        public void CallStatic(string methodName, params object[] args) => Print(methodName, args);

        public T CallStatic<T>(string methodName, params object[] args) => Result<T>(Print(methodName, args));

        public T GetStatic<T>(string fieldName)
        {
            string member = description + "." + fieldName;
            Console.WriteLine("[Android] " + member);
            return Result<T>(member);
        }

        string Print(string methodName, object[] args)
        {
            string member = description + "." + methodName;
            Console.WriteLine("[Android] " + member + "(" + Format(args) + ")");
            return member;
        }

        /// <summary>Java objects stand for what they came from; strings are null, numbers 0, bools false.</summary>
        static T Result<T>(string member)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(true, member);
            }
            return default;
        }

        static string Format(object[] args)
        {
            return string.Join(", ", (args ?? new object[0]).Select(a =>
                a == null ? "null"
                : a is string s ? "\"" + s + "\""
                : a is bool b ? (b ? "true" : "false")
                : Convert.ToString(a, CultureInfo.InvariantCulture)));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(true, className)
        {
        }
    }
}
