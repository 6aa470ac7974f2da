/*
 * Tests of how maps are built from notes and how taps are scored. Two tests build the map of a
 * built-in track and check its geometry. The others call the level-design and scoring helpers
 * directly on hand-made note times and config values, inside a fresh Game.Run.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class MapRulesTests
{
    [Fact]
    public void TheMapHasRoadsBetweenTurnsOnlyTurnsToTapAndStarsOnTurns()
    {
        Game.Run(() =>
        {
            Game.Boot();
            Play.Open("First Steps");
            var taps = MapRegenaration.instance.playerActionQueue.ToList();
            // The player's pending action is no longer in the queue, so it is put in front to
            // cover every tap.
            taps.Insert(0, Play.Player.nextAction);
            float unitsPerSecond = GameUIManager.curTrack.speed * 60;

            Assert.All(taps, t => Assert.True(t.mapType > MapType.NORMAL));
            Assert.Equal(taps.Count, MapRegenaration.instance.totalActions);
            Assert.Equal(2, taps.Count(t => t.isStar));
            for (int i = 1; i < taps.Count; i++)
            {
                // Each road is straight: the distance between consecutive turns equals their time
                // gap × speed × 60, to three decimals.
                Assert.Equal((taps[i].atTime - taps[i - 1].atTime) * unitsPerSecond, (taps[i].point - taps[i - 1].point).magnitude, 3);
            }
        });
    }

    [Fact]
    public void ATapScoresByItsDistanceFromTheTurn()
    {
        Game.Run(() =>
        {
            GameUIManager.UserData = new UserData();
            GameUIManager.GameConfig.pointBonus = new[] { new PointBonus { range = 0.2f, score = 2 }, new PointBonus { range = 0.35f, score = 1 } };

            // The first range that contains the distance gives the bonus: 0.1 ≤ 0.2 gives 2, 0.3 ≤
            // 0.35 gives 1, and 0.5 is outside both ranges, giving 0.
            Assert.Equal(2, GameUIManager.GetBonusByRange(0.1f));
            Assert.Equal(1, GameUIManager.GetBonusByRange(0.3f));
            Assert.Equal(0, GameUIManager.GetBonusByRange(0.5f));
        });
    }

    [Fact]
    public void LevelDesignPicksItsShareOfTheNotesThatCanCarryEachFeature()
    {
        Game.Run(() =>
        {
            GameUIManager.curTrack = new Track { level = 4 };
            // Notes every 0.5 s, then five chains of quick notes, each followed by a long gap.
            var notes = Enumerable.Range(0, 40).Select(i => 1.0 + 0.5 * i).ToList();
            // The chain ends are 22.5, 25.5 … 34.5. Each has three notes 0.1 s apart before it
            // (for example 21.0, 21.1, 21.2) and then a 1.3 s gap.
            var afterChains = Enumerable.Range(0, 5).Select(k => 22.5 + 3 * k).ToList();
            notes.AddRange(afterChains.SelectMany(n => new[] { n - 1.5, n - 1.4, n - 1.3, n }));

            var cameras = GameLevelHelper.GetCameraValid(notes, 20);
            var chains = GameLevelHelper.GetSmallAtChainValid(notes, 20, 0.3f, 0.12f, 0.1f);
            var smalls = GameLevelHelper.GetSmallValid(notes, chains, 20, 0.45f, out float lower, out float upper);
            var jumps = GameLevelHelper.GetJumpValid(notes, chains.Concat(smalls).ToList(), 20, 0.45f, out _, out _);

            // Every camera note lies after 5.75 s (34.5 / 6). The second argument changes the
            // count: 20 gives 12 notes and 0 gives 6.
            Assert.All(cameras, n => Assert.True(n > 34.5 / 6));
            Assert.Equal(12, cameras.Count);
            Assert.Equal(6, GameLevelHelper.GetCameraValid(notes, 0).Count);
            // Only one of the five chain ends is picked, and it is then kept out of the small
            // notes.
            Assert.Single(chains);
            Assert.Contains(chains[0], afterChains);
            Assert.Equal((0f, 36f), (lower, upper));
            Assert.Equal(17, smalls.Count);
            Assert.DoesNotContain(chains[0], smalls);
            Assert.All(jumps, n => Assert.DoesNotContain(n, smalls));
            // Each jump note is followed by a gap of at least 0.45 s.
            Assert.All(jumps, n => Assert.True(notes[notes.IndexOf(n) + 1] - n >= 0.45));
        });
    }

    [Fact]
    public void TheOldRulesTakeTheLastJumpRateForStarsPastAShortList()
    {
        Game.Run(() =>
        {
            GameUIManager.UserData = new UserData();
            GameUIManager.GameConfig.jumpRatePerStar = new[] { 1 };
            GameUIManager.curTrack = new Track { level = 1 };
            GameUIManager.curStage = new Stage();
            // Notes fall every second from 2 to 41 s, and the one-entry jump-rate table must still
            // serve the stars past it, so jumps appear beyond 0.7 × 41 = 28.7 s.
            var notes = Enumerable.Range(0, 40).Select(i => new NoteData { atTime = 2 + i }).ToList();

            var map = MidiToGame.MidiToStepsCode(notes, 0.15f, 0.1f);

            Assert.Contains(map, s => s.isJump && s.atTime > 0.7 * 41);
        });
    }
}
