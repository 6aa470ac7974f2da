/*
 * Tests of the menus and the player's progress: locked stages, lives, the daily gift, characters
 * and maps. Each test boots a fresh game with Game.Run and acts through Host clicks and waits.
 * Results are checked against screen text and saved data. Some tests seed the prefs first to stand
 * for an earlier session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void ALockedStageSaysWhatItNeedsAndAVideoOpensItForAWhile()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("Night Run");
            Assert.Contains("MessageBox/Message: OOPS |  | You must get 2 stars of | “FIRST STEPS” | to unlock it!", Game.Screen);

            Host.Click("WatchVideo");
            Host.Wait(1);
            var stage = Play.Saved.stages.First(x => x.id == "nightrun");
            Assert.Equal(0, stage.unlock);
            // The video leaves unlock at 0 and sets unlockTemp, stored as ticks, to about an hour
            // ahead.
            Assert.InRange(new DateTime(stage.unlockTemp) - DateTime.Now, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
            Assert.Contains("status left: 0% perfect", Game.Screen);
        });
    }

    [Fact]
    public void WithoutLivesTheShopOpensAndItsVideoGivesLivesWhilePurchasesStayUnpaid()
    {
        Game.Run(() =>
        {
            Game.Boot();
            // Fifteen runs use up all 15 lives, one per run.
            for (int run = 0; run < 15; run++)
            {
                Play.Through("First Steps");
            }
            Assert.Equal(0, Play.Saved.currentLife);
            Play.Open("First Steps");
            Assert.Equal(GameStatus.MENU, GameUIManager.GameStatus);
            Assert.Contains("Video/Text: Watch video", Game.Screen);

            Host.Click("lives_50");
            Host.Wait(0.5f);
            // The purchase fails with PurchasingUnavailable and adds no lives; the video alone
            // refills them to 15.
            Assert.Contains("Toast/Message: Oops | PurchasingUnavailable", Game.Screen);
            Assert.Equal(0, GameUIManager.UserData.currentLife);
            Host.Click("Video");
            Host.Wait(1);
            Assert.Contains("Lives/Text: 15/15", Game.Screen);
            Assert.Equal(15, Play.Saved.currentLife);
        });
    }

    [Fact]
    public void LivesComeBackOverTimeInPlayAndAway()
    {
        Game.Run(() =>
        {
            Game.Prefs(() =>
            {
                // Ten minutes away replays as: 30 s finishes the running countdown, then three 180
                // s periods give lives 12 to 14, and 30 s more leaves about 150 s on the timer.
                var away = new UserData { currentLife = 10, currentLifeCountDown = 30, updateTime = DateTime.Now.AddMinutes(-10).ToString() };
                away.tracks.AddRange(JsonUtility.FromJson<GameContentData>(Resources.Load<TextAsset>("content").text).tracks);
                PlayerPrefs.SetString("UserData", JsonUtility.ToJson(away));
            });
            Game.Boot();
            Assert.Equal(14, GameUIManager.UserData.currentLife);
            Assert.StartsWith("Lives/Text: 14/15 | 02:", Game.Screen.Split('\n').First(l => l.StartsWith("Lives")));
            Assert.InRange(GameUIManager.UserData.currentLifeCountDown, 140, 150);

            Play.Through("First Steps");
            Assert.Equal(13, GameUIManager.UserData.currentLife);
            // After 181 s one life has come back and the timer shows a fresh countdown under three
            // minutes.
            Host.Wait(181);
            Assert.Equal(14, GameUIManager.UserData.currentLife);
            Assert.StartsWith("Lives/Text: 14/15 | 02:", Game.Screen.Split('\n').First(l => l.StartsWith("Lives")));
        });
    }

    [Fact]
    public void TheDailyGiftWaitsForItsTimeThenGivesInfiniteLives()
    {
        string data = Game.NewDataFolder();
        Game.Run(data, () =>
        {
            Game.Boot();
            AssertTheGiftIsDueAtEight();
            Host.Click("Claim");
            Host.Wait(1);
            // Claiming before the gift is due gives no infinite lives.
            Assert.Equal(0, GameUIManager.UserData.infinityLifeCountDown);
        });
        Game.Run(data, () =>
        {
            Game.Boot();
            AssertTheGiftIsDueAtEight();
        });
        Game.Run(() =>
        {
            // This pref makes the gift due at once, and claiming it gives 15 minutes of infinite
            // lives, shown as 999+.
            Game.Prefs(() => PlayerPrefs.SetString("giftDataTimeClamp", "1"));
            Game.Boot();
            Assert.Contains("GiftButton/Status: HAPPY TIME | Get free lives", Game.Screen);

            Host.Click("GiftButton");
            Host.Wait(1);
            Host.Click("Claim");
            Host.Wait(2);
            Assert.InRange(GameUIManager.UserData.infinityLifeCountDown, 15 * 60 - 3, 15 * 60);
            Assert.Contains("Lives/Text: 999+ | 00:14:5", Game.Screen);
        });
    }

    /// <summary>A new gift is due at the next 20:00, after a restart too.</summary>
    static void AssertTheGiftIsDueAtEight()
    {
        Host.Click("GiftButton");
        Host.Wait(1);
        // The next 20:00 is today at 20 h, or 44 h after today's midnight once 20:00 has passed.
        // At 21:30, for example, it is 22.5 h away.
        var due = DateTime.Today.AddHours(DateTime.Now.Hour < 20 ? 20 : 44) - DateTime.Now;
        // The remaining time is the second |-separated field of the Claim status line and must
        // match within 5 s.
        var shown = TimeSpan.Parse(Game.Screen.Split('\n').First(l => l.StartsWith("Claim/Status: HAPPY TIME")).Split('|')[1]);
        Assert.InRange((due - shown).TotalSeconds, -5, 5);
    }

    [Fact]
    public void ACharacterUnlocksWhenItsVideosAreWatched()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Host.Click("robot");
            Assert.Contains("Info/Status: Collect 0/1* or", Game.Screen);
            Assert.Contains("Info/Video: watch video | 2 left", Game.Screen);
            // Each video lowers the count left by one; the second one unlocks the character in the
            // saved data.
            Host.Click("UnlockVideo");
            Assert.Contains("Info/Video: watch video | 1 left", Game.Screen);
            Host.Click("UnlockVideo");
            Assert.True(Play.Saved.chars.First(x => x.id == "robot").isUnlocked);
        });
    }

    [Fact]
    public void TheStarsOfARunUnlockCharactersInTheMenuAndTheSelectedOneRunsNext()
    {
        Game.Run(() =>
        {
            Game.Boot();
            PlayToThreeStars();
            Host.Click("robot");
            // Once unlocked, the character shows no lock info, and the player next spawns its
            // clone.
            Assert.DoesNotContain("Info/Status", Game.Screen);
            Play.Open("First Steps");
            Assert.Equal("Robot(Clone)", Play.Player.character.name);
        });
    }

    [Fact]
    public void MapsUnlockByStarsAndTheSelectedOneBuildsTheNextRun()
    {
        Game.Run(() =>
        {
            Game.Boot();
            // Before any stars the map cannot be chosen, so currentMap stays 0.
            Host.Click("Map_02");
            Assert.Equal(0, GameUIManager.UserData.currentMap);

            PlayToThreeStars();
            Host.Click("Map_02");
            Assert.Equal(1, GameUIManager.UserData.currentMap);
            // A map may have fewer light colours than backgrounds.
            MapRegenaration.instance.mapPrefabs[1].lightColors = new[] { Color.white };
            var exceptions = new List<string>();
            // Logged exceptions are collected so that any failure while the map is built and
            // played fails the test.
            EngineHost.MessageLogged += message =>
            {
                if (message.StartsWith("Exception: "))
                {
                    exceptions.Add(message);
                }
            };
            Play.Open("First Steps");
            Assert.Equal("Map_02", MapChild.currentSpriteName);
            Play.Start();
            Play.UntilGameOver();
            // The run on the chosen map still reaches 3 stars.
            Assert.Contains("Rank/Star 3: *", Game.Screen);
            Assert.Empty(exceptions);
        });
    }

    /// <summary>An auto-played run of the first song, to its 3 stars, and back to the menu.</summary>
    static void PlayToThreeStars()
    {
        // AutoPlay is switched on so the run reaches its 3 stars without taps.
        Host.Click("Settings");
        Host.Click("AutoPlay");
        Play.Through("First Steps");
    }
}
