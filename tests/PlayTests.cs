/*
 * Drives whole runs through the Play helpers: tapped turns, auto-play, pause and resume, leaving
 * from the pause menu, and continuing from a star. Each test checks screen text, the player's
 * position and music clock, and the data stored under Play.Saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void TappingEachTurnScoresAndAMissedTurnEndsTheRunWithItsRecordSaved()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("First Steps");
            Play.Start();
            // Taps the first 12 turns, with the third one (index 2) tapped early, then stops
            // tapping, so the 13th turn is missed.
            Play.TapTurns(12, early: 2);
            // The turn still ahead after the last tap is the missed one. It is captured before the
            // run ends.
            var missed = Play.Player.nextAction;
            Play.UntilGameOver();

            // The character stops within 2 units of the turn it failed to take.
            Assert.InRange((Play.Player.transform.position - missed.point).magnitude, 0f, 2f);
            string screen = Game.Screen;
            Assert.Contains("GameOver/Score: 23", screen);
            Assert.Contains("Rank/Star 1: *", screen);
            var stage = Play.Saved.stages.First(x => x.id == "firststeps");
            Assert.Equal(1, stage.rank);
            Assert.Equal(1, stage.totalPlay);
            // The progress percentage only needs to fall in a range, because where the run ends
            // depends on frame timing.
            Assert.InRange(stage.process, 30, 60);
            Assert.Contains("GameOver/Progress: " + stage.process + "%", screen);
            Assert.Contains("GameOver/Perfect: " + stage.perfect + "% perfect", screen);
            // A run costs one life, so the full 15 drops to 14.
            Assert.Equal(14, Play.Saved.currentLife);
        });
    }

    [Fact]
    public void AutoPlayCompletesTheSongWithThreeStars()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Host.Click("Settings");
            Host.Click("AutoPlay");
            Play.Open("First Steps");
            // More taps while the music leads in start the run once.
            Host.Tap();
            Host.Tap();
            // Play.Start adds a third tap. Only one run still starts, as the assert on totalPlay
            // checks.
            Play.Start();
            Play.UntilGameOver();

            Assert.Contains("Rank/Star 3: *", Game.Screen);
            var stage = Play.Saved.stages.First(x => x.id == "firststeps");
            Assert.Equal((3, 1, 14), (stage.rank, stage.totalPlay, Play.Saved.currentLife));
            // A three-star finish unlocks the next stage.
            Assert.Equal(1, Play.Saved.stages.First(x => x.id == "nightrun").unlock);
            Host.Click("Home");
            Host.Wait(1);
            Assert.Contains("status left: 0% perfect", Game.Screen);
            // The star total here comes only from this one stage's rank of 3.
            Assert.Equal(3, GameUIManager.totalStars);
        });
    }

    [Fact]
    public void PauseStopsTheCharacterAndTheMusicAndResumeGoesOn()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Host.Click("Settings");
            Host.Click("AutoPlay");
            Play.Open("First Steps");
            Play.Start();
            Host.Wait(3);
            Host.Click("Pause");
            // Position and music time are read right after pausing. Both must be unchanged after
            // two seconds of waiting.
            Vector3 position = Play.Player.transform.position;
            float music = MusicController.TimeReal;
            Host.Wait(2);

            Assert.Equal(position, Play.Player.transform.position);
            Assert.Equal(music, MusicController.TimeReal);
            Host.Click("Resume");
            Host.Wait(1);
            Assert.True(Play.Player.transform.position.y > position.y);
            // After one second resumed, the music has moved on by more than 0.9 s, which allows
            // 0.1 s for frame timing.
            Assert.True(MusicController.TimeReal > music + 0.9f);
            Play.UntilGameOver();
            Assert.Contains("Rank/Star 3: *", Game.Screen);
        });
    }

    [Fact]
    public void HomeFromThePauseMenuEndsTheRunWithNoRecordAndTheNextStageStartsClean()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("First Steps");
            Play.Start();
            Host.Click("Pause");
            Host.Click("Home");
            Host.Wait(1);
            Play.Open("First Steps");
            // No tap is made during these five seconds, so the stage stays PLAYING and no
            // game-over panel appears.
            Host.Wait(5);

            Assert.Equal(GameStatus.PLAYING, GameUIManager.GameStatus);
            Assert.DoesNotContain("GameOver/", Game.Screen);
            // Leaving through Home stores no progress for the abandoned run.
            Assert.Equal(0, Play.Saved.stages.First(x => x.id == "firststeps").process);
            Play.Start();
            Assert.True(Play.Player.isStart);
        });
    }

    [Fact]
    public void ContinueRestartsAtTheLastStarWithItsScore()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("First Steps");
            Play.Start();
            Play.TapTurns(12);
            Play.UntilGameOver();
            // The star's position is read before Continue, which must put the player exactly on
            // it.
            var star = MapRegenaration.instance.GetMapAtStar(1, out _);
            Host.Click("Continue");
            Host.Wait(1);

            Assert.Equal(star.transform.position, Play.Player.transform.position);
            Play.Start();
            Play.UntilGameOver();
            string screen = Game.Screen;
            Assert.Contains("Rank/Star 1: *", screen);
            // The score carries on from the first attempt instead of restarting at 0.
            Assert.DoesNotContain("GameOver/Score: 0", screen);
        });
    }
}
