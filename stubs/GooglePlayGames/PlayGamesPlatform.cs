// Stand-in for the Google Play Games plugin (GooglePlayGames): plain; activation works, sign-in
// is refused, and every call that takes a callback answers it with a failure.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        internal PlayGamesLocalUser()
        {
        }

        public string id => "";

        public string userName => "";

        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public void GetStats(Action<CommonStatusCodes, PlayerStats> callback)
        {
            callback?.Invoke(CommonStatusCodes.SignInRequired, new PlayerStats());
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public ISavedGameClient SavedGame { get; } = new SignedOutSavedGameClient();

        /// <summary>
        /// The configuration is ignored here, while the plugin uses it to set up its client.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        // Makes this platform the one behind UnityEngine.Social.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void SetGravityForPopups(Gravity gravity)
        {
        }

        public void SignOut()
        {
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        /// <summary>
        /// Answers with no profiles whatever IDs are given, where the plugin looks the players up.
        /// </summary>
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback?.Invoke(new IUserProfile[0]);
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            callback?.Invoke(UIStatus.NotAuthorized);
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new Leaderboard();
        }

        // No achievements are known while signed out.
        public Achievement GetAchievement(string achievementId)
        {
            return null;
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        private class Leaderboard : ILeaderboard
        {
            public string id { get; set; }

            public string title => "";

            public IScore[] scores { get; } = new IScore[0];

            public void LoadScores(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}
