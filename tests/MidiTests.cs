/*
 * Checks two MIDI helpers: note data written to a MIDI file by MidiUtils and parsed back by
 * MidiHelper, and ConvertToNoteDatas thinning lane note times by a minimum gap. The round trip
 * compares each note's time and key, so the write must keep the notes' order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class MidiTests
{
    [Fact]
    public void NotesWrittenToAMidiFileReadBackAtTheSameTimes()
    {
        var times = new[] { 0.5f, 1.0f, 1.25f, 2.0f, 3.5f };
        var notes = times.Select((t, i) => new NoteData { atTime = t, noteKey = 60 + i }).ToList();
        // A random name in the temp folder keeps runs from sharing a file, and the file is deleted
        // once its bytes are read.
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mid");
        bool written = false;

        // The callback sets written, so the assert on it shows the writer reported completion.
        MidiUtils.NoteDataToFileMidi(done => written = done, path, notes);
        List<NoteData> read = null;
        byte[] file = File.ReadAllBytes(path);
        MidiHelper.GetNotesDefault(n => read = n, (int)MidiHelper.MidiType.Default, file);
        File.Delete(path);

        Assert.True(written);
        // Format 1 with its two tracks: the tempo's and the notes'.
        Assert.Equal(new byte[] { 0, 1, 0, 2 }, file.Skip(8).Take(4));
        Assert.Equal(times, read.Select(n => n.atTime).ToArray());
        Assert.Equal(notes.Select(n => n.noteKey), read.Select(n => n.noteKey));
    }

    [Fact]
    public void ConvertToNoteDatasKeepsOnlyNotesAtLeastMinDeltaAfterTheLastKeptOne()
    {
        var lanes = new[]
        {
            new List<float> { 0f, 0.12f },
            new List<float> { 0.05f, 0.3f },
            new List<float> { 0.35f }
        };

        // The lanes merge by time into 0, 0.05, 0.12, 0.3, 0.35. Each is kept only if it is at
        // least 0.1 after the last kept one: 0.05 and 0.35 fall inside that gap. Each key is 100
        // plus its lane index.
        var kept = MidiUtils.ConvertToNoteDatas(lanes, 0.1f);

        Assert.Equal(new[] { 0f, 0.12f, 0.3f }, kept.Select(n => n.atTime).ToArray());
        Assert.Equal(new[] { 100, 100, 101 }, kept.Select(n => n.noteKey).ToArray());
    }
}
