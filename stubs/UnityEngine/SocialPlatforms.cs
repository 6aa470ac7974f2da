// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: plain; no one can sign in,
// and every call that takes a callback answers it with a failure.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }

        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }

        string formattedValue { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }

        string title { get; }

        IScore[] scores { get; }

        void LoadScores(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportScore(long score, string board, Action<bool> callback);

        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);

        void ShowAchievementsUI();
    }

    // The platform in use until another one is made active.
    internal class LocalPlatform : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new LocalUser();

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback?.Invoke(new IUserProfile[0]);
        }

        public void ShowAchievementsUI()
        {
        }

        private class LocalUser : ILocalUser
        {
            public string id => "";

            public string userName => "";

            public bool authenticated => false;

            /// <summary>
            /// Always answers false and leaves authenticated false, and id and userName stay empty,
            /// in this stub; Unity's own local platform signs the user in under a made-up profile
            /// and answers true.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get
            {
                return active ??= new LocalPlatform();
            }
            set
            {
                active = value;
            }
        }

        public static ILocalUser localUser => Active.localUser;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            Active.LoadUsers(userIDs, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}
