/*
 * Tests of the stage editor and of the MIDI and file-name helpers it relies on. Each scenario runs
 * inside Game.Run, which gives a fresh start of the game, and drives it through Host clicks, field
 * sets and waits. Results are read back from the visible text in Game.Screen and from the saved
 * user data in Play.Saved. ClickTrain writes a WAV file with clicks at known times, so notes found
 * in the audio can be checked against those times. Several tests call Game.Run twice on one data
 * folder, so the second run sees what the first one saved, as after a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EditorTests
{
    /// <summary>A click train: eight (or that many) clicks every half second from 1 s, 22.05 kHz mono.</summary>
    static string ClickTrain(string name, int clicks = 8)
    {
        const int rate = 22050;
        var samples = new short[rate * 5];
        for (int k = 0; k < clicks; k++)
        {
            int at = (int)((1.0 + 0.5 * k) * rate);
            for (int i = 0; i < 100; i++)
            {
                // Each click is a 100-sample burst that flips sign every sample and decays from
                // 20000 (at i = 20 it is about 20000 × e⁻¹ ≈ 7358). This gives a sharp onset for
                // analysis to find.
                samples[at + i] = (short)(20000 * Math.Exp(-i / 20.0) * (i % 2 == 0 ? 1 : -1));
            }
        }
        // A random subfolder keeps the file name exactly as given, since the game takes title,
        // artist and id from that name.
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // The tags are written as char arrays so they go out as four bare ASCII bytes;
            // Write(string) would add a length prefix and break the RIFF header.
            w.Write("RIFF".ToCharArray());
            // The RIFF size counts everything after this field: 36 header bytes plus the data,
            // which is 36 + 220500 = 220536 for five seconds.
            w.Write(36 + samples.Length * 2);
            w.Write("WAVEfmt ".ToCharArray());
            // This is a 16-byte fmt chunk: PCM format 1, one channel, the sample rate, a byte rate
            // of 44100 (2 bytes per sample), a block align of 2 and 16 bits per sample.
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write("data".ToCharArray());
            w.Write(samples.Length * 2);
            foreach (var s in samples)
            {
                w.Write(s);
            }
        }
        return path;
    }

    /// <summary>
    /// Opens the editor from a menu entry by its label and waits one second after each click so
    /// each screen can finish appearing.
    /// </summary>
    static void OpenEditor(string entry)
    {
        Host.Click(entry);
        Host.Wait(1);
        Host.Click("EditStage");
        Host.Wait(1);
    }

    [Fact]
    public void TheEditorAddsEditsAndDeletesATrack()
    {
        string data = Game.NewDataFolder();
        Game.Run(data, () =>
        {
            // The pref is written to this run's data before Boot, so the game reads it at start.
            Game.Prefs(() => PlayerPrefs.SetInt("debugStage", 1));
            Game.Boot();
            OpenEditor("Get more songs");
            Host.Click("Save");
            // Saving an empty form is refused first with a request for the audio source.
            Assert.Contains("StageEdit/Info: Please fill mp3 source...", Game.Screen);

            string audio = ClickTrain("clicks.wav");
            string midi = Path.ChangeExtension(audio, ".mid");
            // Its notes all lie in the first second, where no step is made of them.
            MidiUtils.NoteDataToFileMidi(null, midi, new[] { 0.25f, 0.5f, 0.75f }.Select(t => new NoteData { atTime = t, noteKey = 60 }).ToList());
            Host.Set("Audio", audio);
            Host.Set("Midi", midi);
            Host.Set("Title", "Clicks");
            Host.Set("Id", "clicks");
            Host.Click("Save");
            Host.Wait(1);
            Assert.Contains("title left: Clicks", Game.Screen);
            OpenEditor("Clicks");
            Host.Set("Title", "Clicks Two");
            Host.Click("Save");
            Host.Wait(1);
            // The MIDI's only notes lie in the first second, so the edited track yields no steps
            // and opening it leaves the game in the menu with a load error.
            Play.Open("Clicks Two");
            Assert.Equal(GameStatus.MENU, GameUIManager.GameStatus);
            Assert.Contains("The song could not be loaded", Game.Screen);
            // The first run ends with a pause; the second run, on the same folder, expects to find
            // the renamed title.
            EngineHost.ApplicationPause(true);
        });
        Game.Run(data, () =>
        {
            Game.Boot();
            Assert.Contains("title left: Clicks Two", Game.Screen);
            OpenEditor("Clicks Two");
            // Deleting needs a confirmation: first Delete, then Ok in the dialog.
            Host.Click("Delete");
            Host.Wait(0.5f);
            Host.Click("Ok");
            Host.Wait(1);

            // This check also covers "Clicks Two", because it contains "title left: Clicks".
            Assert.DoesNotContain("title left: Clicks", Game.Screen);
            Assert.DoesNotContain(Play.Saved.tracks, t => t.id == "clicks");
            Assert.DoesNotContain(Play.Saved.stages, s => s.id == "clicks");
        });
    }

    /// <summary>
    /// The seeded prefs hold the built-in tracks plus a stage "gone" that has no track. Saving a
    /// track under that id must be refused, while saving the played track as "copy" must carry its
    /// record along.
    /// </summary>
    [Fact]
    public void ATrackSavedUnderANewIdIsACopyWithItsRecordButNotUnderAnIdAStageWasLeftWith()
    {
        Game.Run(() =>
        {
            Game.Prefs(() =>
            {
                PlayerPrefs.SetInt("debugStage", 1);
                var left = new UserData();
                left.tracks.AddRange(JsonUtility.FromJson<GameContentData>(Resources.Load<TextAsset>("content").text).tracks);
                left.stages.Add(new Stage { id = "gone" });
                PlayerPrefs.SetString("UserData", JsonUtility.ToJson(left));
            });
            Game.Boot();
            Host.Click("Settings");
            Host.Click("AutoPlay");
            // An auto-played run gives First Steps a best score; EditStage then opens the editor
            // on that track.
            Play.Through("First Steps");
            Host.Click("EditStage");
            Host.Wait(1);
            Host.Set("Audio", "copy.wav");
            Host.Set("Midi", "copy.mid");
            Host.Set("Id", "copy");
            Host.Click("Save");
            Host.Wait(1);

            var saved = Play.Saved;
            // The copy keeps the played track's settings (smoothCam 3 here) and gets a stage whose
            // best score and play count equal the original's.
            Assert.Equal(3, saved.tracks.First(t => t.id == "copy").smoothCam);
            var (stage, copy) = (saved.stages.First(x => x.id == "firststeps"), saved.stages.First(x => x.id == "copy"));
            Assert.True(stage.bestScore > 0);
            Assert.Equal((stage.bestScore, stage.totalPlayEnd), (copy.bestScore, copy.totalPlayEnd));

            OpenEditor("Get more songs");
            Host.Set("Audio", "gone.wav");
            Host.Set("Midi", "gone.mid");
            Host.Set("Title", "Gone");
            Host.Set("Id", "gone");
            Host.Click("Save");
            Assert.Contains("Toast/Message: gone stage id is exit", Game.Screen);
            // The refusal also leaves the in-memory user data without a "gone" track, not just the
            // saved copy.
            Assert.DoesNotContain(GameUIManager.UserData.tracks, t => t.id == "gone");
        });
    }

    /// <summary>
    /// The same flow runs on a WAV and on an MP3 of the same clicks. The name "X - Band" gives
    /// title X, artist Band and id XBand with spaces dropped, so "Wave Clicks - Band.wav" becomes
    /// WaveClicksBand.
    /// </summary>
    [Fact]
    public void AMidiMadeFromAClickTrainHasItsNotesAtTheClicksAndPlays()
    {
        Game.Run(() =>
        {
            Game.Prefs(() => PlayerPrefs.SetInt("debugStage", 1));
            Game.Boot();
            // The eight click times expected in both files: 1.0, 1.5, … 4.5 s.
            var clicks = Enumerable.Range(0, 8).Select(k => 1.0f + 0.5f * k).ToArray();
            string mp3 = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Mp3 Clicks - Band.mp3");
            Directory.CreateDirectory(Path.GetDirectoryName(mp3));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Clicks - Band.mp3"), mp3);
            foreach (var (audio, title, id) in new[] { (ClickTrain("Wave Clicks - Band.wav"), "Wave Clicks", "WaveClicksBand"), (mp3, "Mp3 Clicks", "Mp3ClicksBand") })
            {
                OpenEditor("Get more songs");
                Host.Click("BrowseAudio");
                Host.Pick(audio);
                Host.Click("CreateMidi");
                // MIDI creation analyses the audio, so the test waits 3 s before reading its
                // result.
                Host.Wait(3);

                Assert.Contains(id + ".mid is created", Game.Screen.Split('\n').First(l => l.StartsWith("StageEdit/Info")));
                // The generated MIDI is written to persistentDataPath under the track id.
                string midi = Path.Combine(Application.persistentDataPath, id + ".mid");
                List<NoteData> notes = null;
                MidiHelper.GetNotesDefault(n => notes = n, (int)MidiHelper.MidiType.Default, File.ReadAllBytes(midi));
                // Zip pairs each found note with a click time in order, and every difference must
                // stay within ±30 ms.
                Assert.All(notes.Zip(clicks, (n, c) => n.atTime - c), d => Assert.InRange(d, -0.03f, 0.03f));
                Host.Click("Save");
                Host.Wait(1);
                var track = Play.Saved.tracks.First(t => t.id == id);
                // The saved track points at the audio file that was picked, not at a copy.
                Assert.Equal((title, "Band", audio), (track.name, track.artist, track.urlAudio));
                Play.Open(title);
                Assert.Equal(GameStatus.PLAYING, GameUIManager.GameStatus);
                Assert.Equal(midi, GameUIManager.curTrack.urlMidi);
                // The run is started, paused and left through Home, so the next loop begins from
                // the menu.
                Play.Start();
                Host.Click("Pause");
                Host.Wait(0.5f);
                Host.Click("Home");
                Host.Wait(1);
            }

            // A path typed after another track's audio was picked: the MIDI is made from it.
            OpenEditor("Get more songs");
            // The path is typed after the loop's last track used the picker. Four clicks must give
            // exactly four notes, which shows the MIDI came from the typed file.
            Host.Set("Audio", ClickTrain("Four - Band.wav", 4));
            Host.Set("Title", "Four");
            Host.Set("Id", "four");
            Host.Click("CreateMidi");
            Host.Wait(3);
            List<NoteData> four = null;
            MidiHelper.GetNotesDefault(n => four = n, (int)MidiHelper.MidiType.Default, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "four.mid")));
            Assert.Equal(4, four.Count);
        });
    }

    /// <summary>
    /// With genAllMidiData the game logs, for each track, its map as JSON and a tab-separated
    /// analysis line that starts with the track's index and id.
    /// </summary>
    [Fact]
    public void DebugModeLogsTheMapAndTheMidiAnalysisOfEachTrack()
    {
        Game.Run(() =>
        {
            var console = new StringWriter();
            EngineHost.MessageLogged += message => console.WriteLine(message);
            Game.Prefs(() => PlayerPrefs.SetInt("debugStage", 1));
            Game.Boot(genAllMidiData: true);
            Play.Open("First Steps");

            Assert.Contains("{\"id\":\"firststeps\",\"map\":[{\"time\":", console.ToString());
            // The leading newline anchors each analysis line at the start of a log line. In the
            // example test, 5.125 and 0.125 match the last note time and the shortest gap, so
            // 20.25 and 0.5 play those roles here.
            Assert.Contains("\n0\tfirststeps\t20.25\t0.5\t", console.ToString());
            Assert.Contains("\n1\tnightrun\t", console.ToString());
            Assert.Contains("\n2\tcitylights\t", console.ToString());
        });
    }

    /// <summary>
    /// Convert splits "Title - Artist.ext" or "Title_Artist.ext", builds the id by joining the
    /// parts without spaces, and gives a null artist when there is no separator. A path with no
    /// extension keeps filePath and has no name, and blank input gives null.
    /// </summary>
    [Fact]
    public void FileNamesGiveTitleArtistTypeAndId()
    {
        var full = FileUtils.Convert("music/Night Run - The Runners.mp3");
        Assert.Equal(("Night Run", "The Runners", "mp3", "NightRunTheRunners"), (full.name, full.artist, full.fileType, full.id));
        var underscore = FileUtils.Convert("Song_Band.wav");
        Assert.Equal(("Song", "Band", "SongBand"), (underscore.name, underscore.artist, underscore.id));
        var plain = FileUtils.Convert("/tmp/Plain.mid");
        Assert.Equal(("Plain", null, "Plain"), (plain.name, plain.artist, plain.id));
        var noExtension = FileUtils.Convert("folder/noextension");
        Assert.Equal(("folder/noextension", null), (noExtension.filePath, noExtension.name));
        Assert.Null(FileUtils.Convert("  "));
    }

    [Fact]
    public void OnsetsPassByRankOrByStrengthInItsWindow()
    {
        Game.Run(() =>
        {
            Game.Boot();
            AudioClip clip = null;
            // The clip loads through a coroutine, so the test waits before using it.
            GameUIManager.instance.StartCoroutine(WWWHelper.DoLoadFile<AudioClip>((s, c) => clip = c, ClickTrain("c.wav"), ""));
            Host.Wait(0.1f);
            // GetTimeNotes answers through a callback, so the 2 s wait must come before reading
            // lanes; the result is the sum of the three lanes.
            int Notes(float minRank, float minStrength, float maxStrength)
            {
                List<float>[] lanes = null;
                MidiHelper.GetTimeNotes(l => lanes = l, clip, minRank, minStrength, maxStrength);
                Host.Wait(2);
                return lanes[0].Count + lanes[1].Count + lanes[2].Count;
            }

            // With rank 1, all 24 onsets pass even with a 1000–2000 strength window. With rank 6,
            // all pass with the 0–1000 window and none pass with 1000–2000.
            Assert.Equal(24, Notes(1, 1000, 2000));
            Assert.Equal(24, Notes(6, 0, 1000));
            Assert.Equal(0, Notes(6, 1000, 2000));
        });
    }

    [Fact]
    public void TheAnalysisLineHasTheTracksColumns()
    {
        // The gaps are 0.5, 0.5, 0.125 × 3 (3.125 to 3.5) and 1.625, so the line has a shortest
        // gap of 0.125 and a last note at 5.125.
        var notes = new[] { 2.125f, 2.625f, 3.125f, 3.25f, 3.375f, 3.5f, 5.125f }.Select(t => new NoteData { atTime = t }).ToList();

        string line = MidiToGame.MidiAnalysisRawData(notes, new Track { index = 7, id = "mytrack" });

        Assert.Equal("7\tmytrack\t5.125\t0.125\t3\t0\t0\t0\t0\t0\t0\t0\t0\t1\t0\t1\t0\t2\t2\t0\t0\t0\t0\t0\t0\t2\t0\t0\t0\t2\t1", line);
        string empty = MidiUtils.MidiAnalysis("empty", MidiUtils.NoteDataToMidiTrack(new List<NoteData>()), 1);
        // An empty note list still yields a full line: the name, then 0 and 100, then 25 zeros.
        Assert.Equal("empty\t0\t100\t" + string.Join("\t", Enumerable.Repeat("0", 25)), empty);
    }
}
