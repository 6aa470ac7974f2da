// Stand-in for the Google Play Games plugin's GooglePlayGames.BasicApi: plain; the types the
// platform stand-in needs, with no sign-in behind them.
namespace GooglePlayGames.BasicApi
{
    public enum Gravity
    {
        TOP
    }

    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    // Success and below count as success; the failure codes are above it.
    public enum CommonStatusCodes
    {
        Success = 0,
        SignInRequired = 4
    }

    public enum UIStatus
    {
        NotAuthorized
    }

    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration()
        {
        }

        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }

    public class PlayerStats
    {
        public bool HasDaysSinceLastPlayed()
        {
            return false;
        }
    }

    public class Achievement
    {
        public bool IsUnlocked { get; }

        public bool IsIncremental { get; }
    }
}
