// Stand-in for the MidiCS library (MIDI file model, reader and writer): writes a MidiFile as a
// standard MIDI file, with NAudio.Midi encoding the events. MidiFormat.Single merges all tracks
// into the one track of a type 0 file; otherwise each track is written to a type 1 file. Every
// note becomes a NoteOn followed by a NoteOff after its length in ticks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NAudio.Midi;

namespace MidiCS
{
    public static class MidiFileWriter
    {
        // Calls isDone(true) once the file is written and flushed, isDone(false) on any failure.
        public static void WriteSMF(MidiFile file, Stream stream, Action<bool> isDone)
        {
            try
            {
                var outTracks = new List<List<TimedEvent>>();
                if (file.Format == MidiFormat.Single)
                {
                    var merged = new List<TimedEvent>();
                    string name = file.Tracks.Select(t => t.Name).FirstOrDefault(n => n != null);
                    AddName(merged, name);
                    foreach (var track in file.Tracks)
                    {
                        AddMessages(merged, track);
                    }
                    outTracks.Add(merged);
                }
                else
                {
                    foreach (var track in file.Tracks)
                    {
                        var events = new List<TimedEvent>();
                        AddName(events, track.Name);
                        AddMessages(events, track);
                        outTracks.Add(events);
                    }
                }

                using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
                {
                    writer.Write(Encoding.ASCII.GetBytes("MThd"));
                    WriteBigEndian(writer, 6, 4);
                    WriteBigEndian(writer, file.Format == MidiFormat.Single ? 0u : 1u, 2);
                    WriteBigEndian(writer, (uint)outTracks.Count, 2);
                    WriteBigEndian(writer, file.TicksPerQn, 2);
                    foreach (var events in outTracks)
                    {
                        byte[] body = EncodeTrack(events);
                        writer.Write(Encoding.ASCII.GetBytes("MTrk"));
                        WriteBigEndian(writer, (uint)body.Length, 4);
                        writer.Write(body);
                    }
                }
                stream.Flush();
            }
            catch (Exception)
            {
                isDone?.Invoke(false);
                return;
            }
            isDone?.Invoke(true);
        }

        // Order within one tick: meta events, then note-offs of earlier notes, then note-ons,
        // then note-offs of zero-length notes, so every off follows its own on.
        class TimedEvent
        {
            public MidiEvent Event;
            public int Rank;
            public int Index;
        }

        static void AddName(List<TimedEvent> events, string name)
        {
            if (name != null)
            {
                Add(events, new TextEvent(name, MetaEventType.SequenceTrackName, 0), 0);
            }
        }

        static void AddMessages(List<TimedEvent> events, MidiTrack track)
        {
            long tick = 0;
            foreach (var message in track.Messages)
            {
                tick += MidiFile.DeltaOf(message);
                if (message is Events.NoteOnEvent note)
                {
                    int channel = (note.Channel & 0x0F) + 1;
                    int velocity = Math.Max(1, note.Velocity & 0x7F);
                    int key = note.Key & 0x7F;
                    Add(events, new NoteEvent(tick, channel, MidiCommandCode.NoteOn, key, velocity), 2);
                    Add(events, new NoteEvent(tick + note.DurationTicks, channel, MidiCommandCode.NoteOff, key, 0),
                        note.DurationTicks == 0 ? 3 : 1);
                }
                else if (message is Events.TempoEvent tempo)
                {
                    Add(events, new NAudio.Midi.TempoEvent((int)tempo.MicrosPerQn, tick), 0);
                }
                else if (message is Events.TimeSignature signature)
                {
                    Add(events, new TimeSignatureEvent(tick, signature.Numerator, signature.DenominatorPower,
                        signature.ClocksPerClick, signature.ThirtySecondsPerQn), 0);
                }
            }
        }

        static void Add(List<TimedEvent> events, MidiEvent e, int rank)
        {
            events.Add(new TimedEvent { Event = e, Rank = rank, Index = events.Count });
        }

        static byte[] EncodeTrack(List<TimedEvent> events)
        {
            var ordered = events
                .OrderBy(t => t.Event.AbsoluteTime)
                .ThenBy(t => t.Rank)
                .ThenBy(t => t.Index)
                .Select(t => t.Event)
                .ToList();
            long endTick = ordered.Count > 0 ? ordered[ordered.Count - 1].AbsoluteTime : 0;
            ordered.Add(new MetaEvent(MetaEventType.EndTrack, 0, endTick));

            using (var body = new MemoryStream())
            {
                var writer = new BinaryWriter(body);
                long lastTick = 0;
                foreach (var e in ordered)
                {
                    e.Export(ref lastTick, writer);
                }
                writer.Flush();
                return body.ToArray();
            }
        }

        static void WriteBigEndian(BinaryWriter writer, uint value, int byteCount)
        {
            for (int shift = (byteCount - 1) * 8; shift >= 0; shift -= 8)
            {
                writer.Write((byte)(value >> shift));
            }
        }
    }
}
