// Stand-in for the MidiCS library (MIDI file model, reader and writer): the file, track and
// message model. A MidiFile works out each NoteOnEvent's start time and length in seconds from
// the tempo events of all its tracks when it is constructed.
using System.Collections.Generic;
using System.Linq;
using MidiCS.Events;

namespace MidiCS
{
    public enum MidiFormat
    {
        Single = 0,
        MultiTrack = 1
    }

    public interface IMidiMessage
    {
    }

    // Gives the writer and the timing pass each message's delta time without widening the public API.
    internal interface ITimedMessage
    {
        uint DeltaTime { get; }
    }

    public class MidiTrack
    {
        // The second argument is accepted for the callers' sake and has no effect.
        public MidiTrack(List<IMidiMessage> messages, int number, string name)
        {
            Messages = messages ?? new List<IMidiMessage>();
            Name = name;
        }

        public List<IMidiMessage> Messages { get; }

        internal string Name { get; }
    }

    public class MidiFile
    {
        const uint DefaultMicrosPerQn = 500000;

        public MidiFile(MidiFormat format, List<MidiTrack> tracks, ushort ticksPerQn)
        {
            Format = format;
            Tracks = tracks ?? new List<MidiTrack>();
            TicksPerQn = ticksPerQn;
            ComputeTimes();
        }

        public List<MidiTrack> Tracks { get; }

        internal MidiFormat Format { get; }

        internal ushort TicksPerQn { get; }

        internal static long DeltaOf(IMidiMessage message)
        {
            return message is ITimedMessage timed ? timed.DeltaTime : 0;
        }

        void ComputeTimes()
        {
            // Tempo changes from every track, in tick order; later ones win on the same tick.
            var tempos = new List<KeyValuePair<long, uint>>();
            foreach (var track in Tracks)
            {
                long tick = 0;
                foreach (var message in track.Messages)
                {
                    tick += DeltaOf(message);
                    if (message is TempoEvent tempo)
                    {
                        tempos.Add(new KeyValuePair<long, uint>(tick, tempo.MicrosPerQn));
                    }
                }
            }
            var ordered = new List<KeyValuePair<long, uint>>();
            ordered.Add(new KeyValuePair<long, uint>(0, DefaultMicrosPerQn));
            // OrderBy is stable, so tempo events on the same tick keep their order.
            foreach (var pair in tempos.OrderBy(p => p.Key))
            {
                if (pair.Key == ordered[ordered.Count - 1].Key)
                {
                    ordered[ordered.Count - 1] = pair;
                }
                else
                {
                    ordered.Add(pair);
                }
            }

            // Seconds at the start of each tempo segment.
            var startSeconds = new double[ordered.Count];
            for (int i = 1; i < ordered.Count; i++)
            {
                startSeconds[i] = startSeconds[i - 1] + TicksToSeconds(ordered[i].Key - ordered[i - 1].Key, ordered[i - 1].Value);
            }

            foreach (var track in Tracks)
            {
                long tick = 0;
                foreach (var message in track.Messages)
                {
                    tick += DeltaOf(message);
                    if (message is NoteOnEvent note)
                    {
                        double start = SecondsAt(tick, ordered, startSeconds);
                        double end = SecondsAt(tick + note.DurationTicks, ordered, startSeconds);
                        note.atTime = (float)start;
                        note.Duration = end - start;
                    }
                }
            }
        }

        double SecondsAt(long tick, List<KeyValuePair<long, uint>> tempos, double[] startSeconds)
        {
            int segment = 0;
            while (segment + 1 < tempos.Count && tempos[segment + 1].Key <= tick)
            {
                segment++;
            }
            return startSeconds[segment] + TicksToSeconds(tick - tempos[segment].Key, tempos[segment].Value);
        }

        double TicksToSeconds(long ticks, uint microsPerQn)
        {
            return ticks * (double)microsPerQn / 1000000d / TicksPerQn;
        }
    }
}
