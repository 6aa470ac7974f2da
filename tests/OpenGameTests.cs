/*
 * Boots the game inside Game.Run and reads the stage list from Game.Screen text. It checks the
 * first screen, data kept between two runs that share a data folder, the unlockDefault setting,
 * and the fallback for an unknown language.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OpenGameTests
{
    [Fact]
    public void TheSplashOpensTheStageListWithItsTracksAndFullLives()
    {
        Game.Run(() =>
        {
            Game.Boot();
            string screen = Game.Screen;

            Assert.Contains("Lives/Text: 15/15", screen);
            Assert.Contains("title right: First Steps | Studio Band", screen);
            Assert.Contains("status right: 0% perfect", screen);
            Assert.Contains("title left: Night Run | The Runners", screen);
            Assert.Contains("title right: City Lights | Neon Choir", screen);
            Assert.Contains("title left: Rate us", screen);
            Assert.Contains("title left: Get more songs", screen);
            // Exactly one line shows a perfect percentage, so at boot only one stage entry has a
            // status.
            Assert.Equal(1, screen.Split('\n').Count(line => line.Contains("% perfect")));
        });
    }

    [Fact]
    public void ASecondRunFindsTheDataTheFirstSaved()
    {
        // Both runs get the same folder, so the second boot loads what the first one stored.
        string data = Game.NewDataFolder();
        Game.Run(data, () =>
        {
            Game.Boot();
            Host.Click("random");
            // The first run ends with an application pause, and the second run's asserts depend on
            // the data stored at that point.
            EngineHost.ApplicationPause(true);
        });
        Game.Run(data, () =>
        {
            Game.Boot();

            // The test expects one open per boot, which gives 2 over the two runs.
            Assert.Equal(2, GameUIManager.UserData.totalOpen);
            Assert.Equal(-1, GameUIManager.UserData.currentChar);
            Assert.Equal(5, GameUIManager.UserData.tracks.Count);
        });
    }

    [Fact]
    public void UnlockDefaultOpensTheFirstStages()
    {
        Game.Run(() =>
        {
            Game.Boot();
            GameUIManager.GameConfig.unlockDefault = 2;
            // Changing the config after boot shows nowhere until the list view is reloaded.
            GameUIManager.ReloadStageListView();

            Assert.Contains("status left: 0% perfect", Game.Screen);
            // Besides the two stages, the entry with an empty id is unlocked too.
            Assert.Equal(new[] { "", "firststeps", "nightrun" }, GameUIManager.UserData.stages.Where(x => x.unlock == 1).Select(x => x.id));
        });
    }

    [Fact]
    public void AMissingLanguageFallsBackToEnglish()
    {
        Game.Run(() =>
        {
            // Game.Prefs sets the preference before Boot reads it. Because "fr-FR" has no strings,
            // boot rewrites it to "en-UK" and English text appears.
            Game.Prefs(() => PlayerPrefs.SetString("localize", "fr-FR"));
            Game.Boot();

            Assert.Contains("title left: Get more songs", Game.Screen);
            Assert.Equal("en-UK", PlayerPrefs.GetString("localize", ""));
        });
    }
}
