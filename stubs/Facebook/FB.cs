// Stand-in for the Facebook Unity SDK: plain; init works, login is refused, and the Graph API,
// share and invite calls answer with an error. Every callback is still called.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }

        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    internal class FailedResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public FailedResult(string error)
        {
            Error = error;
        }

        public string Error { get; }

        public bool Cancelled => false;

        public string RawResult => "";
    }

    public class AccessToken
    {
        private AccessToken()
        {
        }

        // No one is ever logged in, so there is never a token.
        public static AccessToken CurrentAccessToken => null;

        public IEnumerable<string> Permissions => new string[0];

        public string UserId => "";
    }

    public static class FB
    {
        private const string Unavailable = "Facebook is unavailable in this build";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => false;

        /// <summary>
        /// onHideUnity is never called here, and onInitComplete runs at once on the calling thread,
        /// while the real SDK calls it only after its asynchronous setup finishes.
        /// </summary>
        public static void Init(Action onInitComplete, Action<bool> onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Does nothing here, while the real SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            callback?.Invoke(new FailedResult("Login refused: " + Unavailable));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            callback?.Invoke(new FailedResult("Graph API refused (not logged in): " + Unavailable));
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, Action<IShareResult> callback)
        {
            callback?.Invoke(new FailedResult("Share refused: " + Unavailable));
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, Action<IAppInviteResult> callback)
            {
                callback?.Invoke(new FailedResult("App invite refused: " + Unavailable));
            }
        }
    }
}
