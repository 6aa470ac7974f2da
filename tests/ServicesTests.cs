/*
 * Exercises the outside services through the game's screen: the song catalogue, remote config,
 * Play Games sign-in and purchase restore. Results are read from screen text, the log panel line,
 * saved prefs and console output that is redirected before boot.
 */
using System;
using System.IO;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// Returns the screen line that starts with "LogPanel/Text", or an empty string when the panel
    /// is not shown. That way a Contains assert fails instead of throwing.
    /// </summary>
    static string LogPanel => Game.Screen.Split('\n').FirstOrDefault(l => l.StartsWith("LogPanel/Text")) ?? "";

    static void BootWithLogPanel()
    {
        // The debugStage pref is set before boot so that ShowLog can then open the log panel.
        Game.Prefs(() => PlayerPrefs.SetInt("debugStage", 1));
        Game.Boot();
        Host.Click("ShowLog");
    }

    [Fact]
    public void GetMoreAddsTheCataloguesSongsOnceAndTheyPlayFromTheCache()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("Get more songs");
            // Play.Open clicks twice per call. Two calls show that the catalogue is added only
            // once: tracks go from 5 to 7, not 9.
            Play.Open("Get more songs");
            Host.Wait(1);

            string screen = Game.Screen;
            Assert.Contains("title left: Last Light", screen);
            Assert.Contains("title right: Morning Drive", screen);
            Assert.Equal(7, GameUIManager.UserData.tracks.Count);
            // The new stage is unlocked by hand so it can be opened at once.
            GameUIManager.UserData.stages.First(x => x.id == "MorningDrive").unlock = 1;
            Play.Open("Morning Drive");
            Assert.Equal(GameStatus.PLAYING, GameUIManager.GameStatus);
            // Opening the stage leaves both its MIDI and its audio cached under
            // persistentDataPath.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "MorningDrive.mid")));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "MorningDrive.wav")));
        });
        Game.Run(() =>
        {
            Game.Boot();
            // With no network reachable, the catalogue click ends in a toast, and the track count
            // stays at the five from boot.
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.Click("Get more songs");
            Host.Wait(1);
            Host.Click("Get more songs");
            Assert.Contains("Toast/Message: Oops | No internet connection", Game.Screen);
            Assert.Equal(5, GameUIManager.UserData.tracks.Count);
        });
    }

    [Fact]
    public void RemoteValuesReplaceTheGameConfigFieldsTheyName()
    {
        Game.Run(() =>
        {
            string remote = Path.Combine(Game.Data, "remote.json");
            Directory.CreateDirectory(Game.Data);
            // Only keys that match GameConfig fields should apply, so "notAField" must be ignored.
            // testingAB is checked later in the analytics lines.
            File.WriteAllText(remote, "{\"lifeMax\": 20, \"levelScale\": 1.5, \"contentVerion\": \"7\", \"testingAB\": \"B\", \"notAField\": 3}");
            FirebaseRemoteConfig.ServerFilePath = remote;
            var console = new StringWriter();
            // The console is redirected before boot so the analytics event lines can be searched
            // afterwards.
            Console.SetOut(console);
            Game.Boot();

            Assert.Equal(20, GameUIManager.GameConfig.lifeMax);
            Assert.Equal(1.5f, GameUIManager.GameConfig.levelScale);
            Assert.Equal("7", GameUIManager.GameConfig.contentVerion);
            // A field the remote values do not name keeps its value.
            Assert.Equal(180, GameUIManager.GameConfig.lifeBySeconds);
            // The remote values also reach the stored user data.
            Assert.Equal(20, Play.Saved.gameConfig.lifeMax);
            Play.Open("First Steps");
            Play.Start();
            Assert.Contains("[FirebaseAnalytics] LogEvent level_start level_index=0 level_rank=0 testingAB=B", console.ToString());
            Assert.Contains("[UnityAnalytics] CustomEvent level_start level_index=0 level_rank=0 testingAB=B", console.ToString());
        });
    }

    [Fact]
    public void PlayGamesSignInIsRefusedAndEachCallReportsIt()
    {
        Game.Run(() =>
        {
            BootWithLogPanel();
            Host.Click("Settings");
            Host.Click("PlayGames");
            // A stored 0, rather than the default of -1, shows that the refused sign-in was
            // recorded.
            Assert.Equal(0, PlayerPrefs.GetInt("authenticated", -1));
            Assert.False(GooglePlayGamesHelper.instance.authenticatedToggle.isOn);
            Host.Click("CloudLoad");
            Assert.Contains("LoadGameData: -3", LogPanel);
            Host.Click("robot");
            Host.Click("UnlockVideo");
            // These clicks lead to a cloud save, which reports the same code as the load.
            Host.Click("UnlockVideo");
            Assert.Contains("SaveGameData: -3", LogPanel);
            Host.Click("Leaderboard");
            Host.Click("Achievements");
            Assert.False(GooglePlayGamesHelper.IsAuthenticated());
        });
    }

    [Fact]
    public void RestoreFindsNoReceiptsAndLogsEachProduct()
    {
        Game.Run(() =>
        {
            BootWithLogPanel();
            // An id with no matching product is added, so restore logs it as not found.
            GameUIManager.instance.restoreButton.productIdList.Add("unknown");
            Host.Click("Settings");
            Host.Click("Restore purchases");

            string log = LogPanel;
            Assert.Contains("removeads NOT Has Receipt", log);
            Assert.Contains("vip NOT Has Receipt", log);
            Assert.Contains("unknown NOT FOUND!!!", log);
            // No receipt was found, so neither flag gets set.
            Assert.False(GameUIManager.UserData.removedAds || GameUIManager.UserData.vip);
        });
    }
}
