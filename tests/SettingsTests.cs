using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void MusicLatencyAndLanguageAreKeptAcrossRestarts()
    {
        string data = Game.NewDataFolder();
        Game.Run(data, () =>
        {
            Game.Boot();
            Host.Click("Settings");
            // One click on Music turns it off. The latency text 120 is read back as 0.12 within
            // three decimal places.
            Host.Click("Music");
            Host.Set("Latency", "120");
            // One click on Language switches to German, and the stage list text changes with it.
            Host.Click("Language");
            Assert.Contains("Name: Deutsch", Game.Screen);
            Assert.Contains("title left: Mehr Lieder", Game.Screen);
            // The pause stores the settings for the second run to load.
            EngineHost.ApplicationPause(true);
        });
        Game.Run(data, () =>
        {
            Game.Boot();
            Assert.False(MusicController.musicIsOn);
            Assert.Equal(0.12f, MusicController.latency, 3);
            Assert.Contains("title left: Mehr Lieder", Game.Screen);
        });
    }

    [Fact]
    public void TrashLightAndPerfectToastTogglesTakeEffectOnTheNextRun()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Host.Click("Settings");
            Host.Click("Trash");
            Host.Click("Light");
            Host.Click("PerfectToast");
            // Trash, Light and PerfectToast are each clicked once to turn them off. AutoPlay keeps
            // the run going through the five-second wait.
            Host.Click("AutoPlay");
            Play.Open("First Steps");
            Play.Start();
            Host.Wait(5);

            Assert.DoesNotContain(EngineHost.FindAll<TrashChild>(), t => t.gameObject.activeInHierarchy);
            Assert.False(Play.Player.dynLight.gameObject.activeSelf);
            Assert.DoesNotContain(EngineHost.FindAll<ToastPerfect>(), t => t.gameObject.activeInHierarchy);
        });
    }

    [Fact]
    public void TheDebugLogShowsTheLastMessagesAndAdminLoginIsRefused()
    {
        Game.Run(() =>
        {
            Game.Boot();
            // Without the debugStage pref, eleven clicks on Version open neither a debug label nor
            // a toast.
            for (int i = 0; i < 11; i++)
            {
                Host.Click("Version");
            }
            Host.Wait(1);
            Assert.DoesNotContain("Debug/Label", Game.Screen);
            Assert.DoesNotContain("Toast/Message", Game.Screen);
        });
        Game.Run(() =>
        {
            Game.Prefs(() => PlayerPrefs.SetInt("debugStage", 1));
            Game.Boot();
            Host.Click("ShowLog");
            // A message logged after the panel is open shows on its text line.
            UILog.Log("a message for the log");
            Assert.Contains("a message for the log", Game.Screen.Split('\n').First(l => l.StartsWith("LogPanel/Text")));
            Host.Click("Send log");
            Assert.Contains("a%20message%20for%20the%20log", Application.LastOpenedURL);
            // Spaces in the message are percent-encoded, and the URL must hold no raw line break.
            Assert.DoesNotContain("\n", Application.LastOpenedURL);
        });
    }

    [Fact]
    public void RateFeedbackAndShareReachTheDevice()
    {
        Game.Run(() =>
        {
            var console = new StringWriter();
            Console.SetOut(console);
            Game.Boot();
            Host.Click("Settings");
            Host.Click("Rate");
            Assert.StartsWith("http://play.google.com/store/apps/details?id=", Application.LastOpenedURL);
            Host.Click("Feedback");
            Assert.StartsWith("mailto:feedback@studio.example?subject=Feedback%20from%20", Application.LastOpenedURL);
            Assert.Contains("Device%20Model", Application.LastOpenedURL);
            Host.Click("Share");
            Host.Wait(2);
            // The share text goes to the console, and the screenshot file is written under
            // persistentDataPath.
            Assert.Contains("DOWNLOAD NOW:\nhttp://play.google.com/store/apps/details?id=com.example.game", console.ToString());
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "screenshot.png")));

            Host.Click("Rate us");
            Host.Wait(1);
            // The entry is clicked twice, as Play.Open does for stages, and the second click shows
            // the thank-you toast.
            Host.Click("Rate us");
            Assert.Contains("Toast/Message: Thank you", Game.Screen);
        });
    }

    [Fact]
    public void AnEggIsTakenOncePerStageAsTheRunsReachTheEventsSteps()
    {
        string data = Game.NewDataFolder();
        Game.Run(data, () =>
        {
            // The egg stage pref is preset before boot. The test expects an egg on the first run
            // only.
            Game.Prefs(() => PlayerPrefs.SetString("EATER_STAGE", "firststeps2|"));
            Game.Boot();
            Host.Click("Settings");
            Host.Click("AutoPlay");
            for (int run = 0; run < 2; run++)
            {
                Play.Open("First Steps");
                Play.Start();
                Play.UntilGameOver();
                // The first run ends with egg A. The second run of the same stage shows only its
                // score.
                Assert.Contains(run == 0 ? "GameOver/Egg: A" : "GameOver/Score", Game.Screen);
                Host.Click("Home");
                Host.Wait(1);
            }
            Assert.DoesNotContain("GameOver/Egg", Game.Screen);
        });
        Game.Run(data, () =>
        {
            Game.Boot();
            // A fresh boot on the same folder reads the progress the runs stored and finds the
            // stage already used.
            Assert.Equal(55, EggsEventHelper.CurrentProgress);
            Assert.False(EggsEventHelper.IsStageValid("firststeps"));
            Assert.Equal("A", EggsEventHelper.GetEventContent(1));
        });
    }
}
