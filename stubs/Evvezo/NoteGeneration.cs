// Stand-in for the publisher's Evvezo content SDK (note generation from content files): reads a
// content file, which is a MIDI file, into one NoteData per note start time and thins the notes
// for the chosen difficulty by keeping a minimum gap between kept notes.
using System;
using System.Collections.Generic;
using System.Linq;
using MidiCS;
using MidiCS.Events;

namespace Evvezo.Data
{
    public enum Difficulty
    {
    }

    public enum NoteDataType
    {
        Normal = 0,
        Special = 1
    }

    public class NoteData
    {
        // Start time in seconds.
        public float timeAppear;
        // Length in seconds.
        public double duration;
        // The MIDI key of the note.
        public int nodeID;
        // Special when several notes start together.
        public NoteDataType type;
    }

    public static class NoteGeneration
    {
        // Smallest gap in seconds between kept notes, indexed by the Difficulty value, from 0 (super
        // easy) to 4 (super hard).
        static readonly float[] MinGaps = { 0.6f, 0.4f, 0.25f, 0.15f, 0f };

        // Calls onDone with the notes in time order, or onError with a message on bad input. Both
        // are called synchronously.
        public static void LoadFileContent(byte[] midiBytes, Difficulty difficulty, Action<List<NoteData>> onDone, Action<string> onError)
        {
            List<NoteData> notes;
            try
            {
                notes = Generate(midiBytes, difficulty, out string error);
                if (notes == null)
                {
                    onError?.Invoke(error);
                    return;
                }
            }
            catch (Exception e)
            {
                onError?.Invoke("Content could not be read: " + e.Message);
                return;
            }
            onDone?.Invoke(notes);
        }

        static List<NoteData> Generate(byte[] midiBytes, Difficulty difficulty, out string error)
        {
            error = null;
            if ((int)difficulty < 0 || (int)difficulty >= MinGaps.Length)
            {
                error = "Unknown difficulty " + (int)difficulty;
                return null;
            }
            if (midiBytes == null || midiBytes.Length == 0)
            {
                error = "Content is empty";
                return null;
            }
            MidiFile file = MidiFileReader.FromBytes(midiBytes);
            if (file == null)
            {
                error = "Content is not a readable MIDI file";
                return null;
            }

            // One entry per start time. The highest key of a chord stands for it, and its length is
            // the longest in the chord.
            var starts = file.Tracks
                .SelectMany(t => t.Messages.OfType<NoteOnEvent>())
                .GroupBy(n => n.atTime)
                .OrderBy(g => g.Key)
                .Select(g => new NoteData
                {
                    timeAppear = g.Key,
                    duration = g.Max(n => n.Duration),
                    nodeID = g.Max(n => n.Key),
                    type = g.Count() > 1 ? NoteDataType.Special : NoteDataType.Normal
                });

            float minGap = MinGaps[(int)difficulty];
            var kept = new List<NoteData>();
            foreach (var note in starts)
            {
                if (kept.Count == 0 || note.timeAppear - kept[kept.Count - 1].timeAppear >= minGap)
                {
                    kept.Add(note);
                }
            }
            return kept;
        }
    }
}
