/*
 * Converts between MIDI note-on tracks and flat lists of NoteData records, writes such lists out
 * as a two-track MIDI file, and computes rhythm statistics for a track. MidiToNoteData collapses
 * simultaneous note-ons into one record per time. ConvertToNoteDatas builds records from per-lane
 * time lists. NoteDataToMidiTrack turns records back into delta-timed note-ons, and
 * NoteDataToFileMidi wraps that track with a tempo track. MidiAnalysis thins a track into steps,
 * groups them into chains with GetNoteChains and returns one tab-separated summary line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidiCS;
using MidiCS.Events;
using System.IO;

public class NoteData
{
    public int noteKey;
    /// <summary>
    /// Time of the note; NoteDataToMidiTrack reads it as seconds when it computes tick deltas.
    /// </summary>
    public float atTime;
    public double duration;
    /// <summary>
    /// Number of note-ons that share this time; only the MidiTrack overload of MidiToNoteData sets
    /// it, and the other builders leave it at 0.
    /// </summary>
    public int numOfNotesAppear;
    public float spectrum;
}

public class MidiUtils
{
    /// <summary>
    /// Seconds per quarter note (60 / bpm) times the number of quarter notes; e.g. 960 ticks at 120
    /// bpm with 480 ticks per quarter gives 0.5 * 2 = 1 second.
    /// </summary>
    public static float ticksToSeconds(float ticks, float bpm, float ticksPerQn, int grid = 4) {
        return (1f * 60f / bpm) * (ticks / ticksPerQn);
    }
    /// <summary>
    /// Yields one record per distinct note-on time, taking its key and duration from the first note
    /// at that time once notes whose Key is in specialNotes are moved to the front.
    /// </summary>
    public static List<NoteData> MidiToNoteData(MidiTrack midi, params float[] specialNotes)
    {
        List<NoteData> noteDatas = new List<NoteData>();
        try
        {
            var ns = from m in midi.Messages where m is NoteOnEvent select new { time = (m as NoteOnEvent).atTime, note = (m as NoteOnEvent) };
            // OrderBy is stable, so within a time group the special notes come first in track
            // order and the rest follow in track order; e.g. keys 60 and 76 at one time with
            // specialNotes {76} give noteKey 76 and numOfNotesAppear 2.
            var notesAt = ns.GroupBy(n => n.time)
                .Select(n => new { time = n.Key, notes = n.Select(note=> note.note).ToList() })
                .Select(n => new { n.time, notes = n.notes.OrderBy(note => specialNotes.Contains(note.Key) ? 0 : 1).ToList() })
                .ToDictionary(n => n.time, n => n.notes);
            foreach (var key in notesAt.Keys)
            {
                int numOfAppear = notesAt[key].Count;
                if (numOfAppear > 0)
                {
                    int noteKey = notesAt[key][0].Key;
                    float atTime = key;
                    double duration = notesAt[key][0].Duration;
                    noteDatas.Add(new NoteData()
                    {
                        atTime = atTime,
                        duration = duration,
                        noteKey = noteKey,
                        numOfNotesAppear = numOfAppear
                    });
                }
            }
        }
        catch(Exception e)
        {
            // Any exception is logged and the records built so far are returned, so callers can
            // get an empty or partial list instead of an error.
            UILog.Log("MidiToNoteData: " + e.Message, false);
        }
        return noteDatas;
    }

    public static List<NoteData> MidiToNoteData(List<Evvezo.Data.NoteData> midi)
    {
        List<NoteData> noteDatas = new List<NoteData>();
        foreach(var m in midi)
        {
            // Copies the external record field by field; numOfNotesAppear stays 0.
            noteDatas.Add(new NoteData() { atTime = m.timeAppear, duration = m.duration, noteKey = m.nodeID });
        }
        return noteDatas;
    }

    /// <summary>
    /// Expects noteDatas in ascending atTime order, because each event's delta is its gap from the
    /// previous record and not its absolute time.
    /// </summary>
    public static MidiTrack NoteDataToMidiTrack(List<NoteData> noteDatas, ushort _ticksPerQn = 480, uint _microsPerQn = 500000)
    {
        MidiTrack track1 = new MidiTrack(new List<IMidiMessage>(), 1, "hehe");
        for (int i = 0; i < noteDatas.Count; i++)
        {
            // The delta in seconds is scaled to microseconds, divided by microseconds per quarter
            // note, then multiplied by ticks per quarter; e.g. a 0.5 s gap at 500000 µs and 480
            // ticks gives 480 ticks.
            var note = new NoteOnEvent(
                       (uint)((((i == 0 ? noteDatas[i].atTime : (noteDatas[i].atTime - noteDatas[i - 1].atTime)))*1000d * 1000) / _microsPerQn * _ticksPerQn),
                       0,
                       100,
                       1
            );
            // The key is cast to a byte, so values above 255 wrap.
            note.Key = (byte)noteDatas[i].noteKey;
            track1.Messages.Add(note);
        }

        return track1;
    }

    public static void NoteDataToFileMidi(Action<bool> onDone, string pathFile, List<NoteData> noteDatas, ushort _ticksPerQn = 480, uint _microsPerQn = 500000)
    {
        try
        {
            List<MidiTrack> tracks = new List<MidiTrack>();
            MidiTrack track0 = new MidiTrack(new List<IMidiMessage>(), 1, "created_By_Melderia");
            // Track 0 holds only the tempo and time signature at time zero, so the note track's
            // tick deltas map back through the same microseconds per quarter that
            // NoteDataToMidiTrack used.
            TempoEvent _tempoEvent = new TempoEvent(0, _microsPerQn);
            track0.Messages.Add(_tempoEvent);
            TimeSignature _timeSignature = new TimeSignature(0, 0, 0, 1, 1);
            track0.Messages.Add(_timeSignature);
            tracks.Add(track0);

            MidiTrack track1 = NoteDataToMidiTrack(noteDatas, _ticksPerQn, _microsPerQn);
            tracks.Add(track1);

            // FileMode.Create overwrites any existing file at pathFile.
            var file = File.Open(pathFile, FileMode.Create);
            MidiFileWriter.WriteSMF(new MidiFile(MidiFormat.MultiTrack, tracks, _ticksPerQn), file, onDone);
            file.Close();
            file.Dispose();
        }
        catch (Exception e)
        {
            // The callback gets false before the exception is logged and rethrown to the caller.
            if (onDone != null)
                onDone(false);
            UnityEngine.Debug.LogException(e);
            throw;
        }
    }


    /// <summary>
    /// Each index of timeNotes is a lane, and its times become notes with key 100 plus the lane
    /// index.
    /// </summary>
    public static List<NoteData> ConvertToNoteDatas(List<float>[] timeNotes, float minDelta = 0.1f)
    {
        List<NoteData> noteDatas = new List<NoteData>();

        for (int i = 0; i < timeNotes.Length; i++)
        {
            for (int j = 0; j < timeNotes[i].Count; j++)
            {
                var n = new NoteData();
                n.atTime = timeNotes[i][j];
                n.noteKey = 100 + i;
                noteDatas.Add(n);
            }
        }
        // Stable sort by time, so equal times keep lane order and the lower lane survives the
        // spacing filter below.
        noteDatas = noteDatas.OrderBy(x => x.atTime).ToList();
        List<NoteData> newnoteDatas = new List<NoteData>();
        for (int i = 0; i < noteDatas.Count; i++)
        {
            if (i == 0)
                newnoteDatas.Add(noteDatas[i]);
            else
            {
                var note = newnoteDatas.LastOrDefault();
                if (note != null)
                {
                    // A note is kept only when it lies at least minDelta after the last kept note;
                    // with minDelta 0.1, times 0, 0.05 and 0.12 keep 0 and 0.12 and drop 0.05,
                    // because 0.05 is measured against 0.
                    if ((noteDatas[i].atTime - note.atTime) >= minDelta)
                    {
                        newnoteDatas.Add(noteDatas[i]);
                    }
                }
            }
        }
        return newnoteDatas;
    }

    public static string MidiAnalysis(string id, MidiTrack midi, float speed)
    {
        int specialNoteKey = 76;

        var notesAt = midi.Messages
            .Where(x => x is NoteOnEvent)
            .Select(x => new { time = (x as NoteOnEvent).atTime, note = (x as NoteOnEvent) })
            .GroupBy(n => n.time)
            .Select(n => new { time = n.Key, notes = n.Select(note => note.note) })
            .Select(n => {
                // At each time, the note with key 76 is chosen if present, otherwise the first
                // note at that time.
                var chosen = n.notes.FirstOrDefault(nn => nn.Key == specialNoteKey) ?? n.notes.FirstOrDefault();
                return new { time = (n.time), note = chosen };
            })
            .ToDictionary(n => n.time, n => n.note);

        List<double> stepNotesList = new List<double>();
        double lastStep = 0;
        double minDelta = 100f;
        // Shortest accepted gap between steps; speed 1 gives 1/60 ≈ 0.0167.
        float msPerNote = 1f / (60f * speed);
        // Relies on keys arriving in ascending time. A step is kept only if its gap from the
        // previous kept step, or from 0 for the first step, reaches msPerNote. minDelta records
        // the smallest kept gap and stays 100 when nothing is kept.
        foreach (float sn in notesAt.Keys)
        {
            if (stepNotesList.Count > 0)
                lastStep = stepNotesList[stepNotesList.Count - 1];

            float atTime = notesAt[sn].atTime;
            double dur = atTime - lastStep;
            if (dur >= msPerNote)
            {
                if (dur < minDelta)
                {
                    minDelta = dur;
                }
                stepNotesList.Add(atTime);
            }
        }

        float totalTime = (float)stepNotesList.LastOrDefault();
        int numOfNote = stepNotesList.Count;
        var noteInChapters = new List<List<double>>();
        for (int i = 0; i < 20; i++)
        {
            // Chapter i is the open interval between i and i+1 twentieths of totalTime, so steps
            // exactly on a boundary, including the last step, fall in no chapter; with totalTime
            // 100, chapter 0 counts steps in (0, 5).
            var notesInChapter = stepNotesList.Where(x => x > i * 0.05f * totalTime && x < (i + 1) * 0.05f * totalTime).ToList();
            noteInChapters.Add(notesInChapter);
        }

        float missedGapSteps = 2.5f;

        var noteChains = GetNoteChains(stepNotesList, msPerNote);
        List<double> accurate = new List<double>();
        for (int i = 0; i < noteChains.Count; i++)
        {
            var noteInChain = noteChains[i].Count;
            if (noteInChain >= 3)
            {
                // Every step of a chain of three or more steps counts as accurate.
                accurate = accurate.Concat(noteChains[i].Take(noteInChain)).ToList();
            }
        }

        List<double> missed = new List<double>();
        for (int i = 1; i < stepNotesList.Count; i++)
        {
            var atTime = stepNotesList[i];
            var pre = stepNotesList[i - 1];
            // A step counts as missed when it follows a gap of at least 2.5 steps and the step
            // before it lies in such a chain.
            if ((atTime - pre) >= msPerNote * missedGapSteps && accurate.Contains(pre))
            {
                missed.Add(atTime);
            }
        }

        string stringToAppend = "";
        // The fields are id, totalTime, minDelta, the twenty chapter counts, the counts of chains
        // with at least 3, 5, 9 and 15 steps, and the missed count.
        stringToAppend += id +
            "\t" + totalTime +
            "\t" + minDelta +
            "\t" + string.Join("\t", noteInChapters.Select(x => x.Count+"").ToArray()) +
            "\t" + noteChains.Count(x => x.Count >= 3) +
            "\t" + noteChains.Count(x => x.Count >= 5) +
            "\t" + noteChains.Count(x => x.Count >= 9) +
            "\t" + noteChains.Count(x => x.Count >= 15) +
            "\t" + missed.Count;

        return stringToAppend;
    }

    /// <summary>
    /// A chain breaks at any gap wider than 2*msPerNote. Chains shorter than 2 are dropped. An
    /// empty or single-step list returns no chains.
    /// </summary>
    public static List<List<double>> GetNoteChains(List<double> stepNotesList, float msPerNote)
    {
        var noteChain = new List<double>() { stepNotesList.FirstOrDefault() };
        var noteChains = new List<List<double>>();
        for (int i = 1; i < stepNotesList.Count; i++)
        {
            var time = stepNotesList[i];

            // Gaps are measured from the last step of the current chain; with msPerNote 0.1, times
            // 0, 0.15, 0.3 and 0.8 give one chain [0, 0.15, 0.3], and the lone 0.8 is dropped.
            if (time - noteChain.LastOrDefault() > (msPerNote * 2))
            {
                if (noteChain.Count >= 2)
                {
                    noteChains.Add(noteChain);
                }
                noteChain = new List<double>() { stepNotesList[i] };
            }
            else
            {
                noteChain.Add(stepNotesList[i]);
            }

            // The final open chain is flushed only here, on the last iteration.
            if (i == stepNotesList.Count - 1)
            {
                if (noteChain.Count >= 2)
                {
                    noteChains.Add(noteChain);
                }
            }
        }
        return noteChains;
    }
}
