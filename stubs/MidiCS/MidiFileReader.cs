// Stand-in for the MidiCS library (MIDI file model, reader and writer): reads a standard MIDI
// file (type 0 or 1) through NAudio.Midi. Notes, tempo changes, time signatures and track names
// are kept; other events are dropped and the deltas of the kept ones are measured between
// themselves. A NoteOn of velocity 0 counts as a note-off and only sets the length of its note.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Midi;

namespace MidiCS
{
    public static class MidiFileReader
    {
        // Returns null when the bytes are not a MIDI file this reader can time.
        public static MidiFile FromBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                NAudio.Midi.MidiFile source;
                using (var stream = new MemoryStream(data, false))
                {
                    source = new NAudio.Midi.MidiFile(stream, false);
                }
                // Ticks per quarter note must be positive; SMPTE time division is not supported.
                if (source.DeltaTicksPerQuarterNote <= 0 || source.DeltaTicksPerQuarterNote > 0x7FFF)
                {
                    return null;
                }

                var tracks = new List<MidiTrack>();
                for (int i = 0; i < source.Events.Tracks; i++)
                {
                    tracks.Add(ReadTrack(source.Events[i]));
                }
                var format = source.FileFormat == 0 ? MidiFormat.Single : MidiFormat.MultiTrack;
                return new MidiFile(format, tracks, (ushort)source.DeltaTicksPerQuarterNote);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static MidiTrack ReadTrack(IList<MidiEvent> events)
        {
            var messages = new List<IMidiMessage>();
            string name = null;
            long lastTick = 0;
            foreach (var e in events)
            {
                IMidiMessage message = null;
                uint delta = (uint)(e.AbsoluteTime - lastTick);
                if (e is NAudio.Midi.NoteOnEvent on && MidiEvent.IsNoteOn(on))
                {
                    long length = on.OffEvent != null ? on.OffEvent.AbsoluteTime - on.AbsoluteTime : 0;
                    message = new Events.NoteOnEvent(delta, (byte)(on.Channel - 1), (byte)on.Velocity, (uint)Math.Max(0, length))
                    {
                        Key = (byte)on.NoteNumber
                    };
                }
                else if (e is NAudio.Midi.TempoEvent tempo)
                {
                    message = new Events.TempoEvent(delta, (uint)tempo.MicrosecondsPerQuarterNote);
                }
                else if (e is TimeSignatureEvent signature)
                {
                    message = new Events.TimeSignature(delta, (byte)signature.Numerator, (byte)signature.Denominator,
                        (byte)signature.TicksInMetronomeClick, (byte)signature.No32ndNotesInQuarterNote);
                }
                else if (e is TextEvent text && text.MetaEventType == MetaEventType.SequenceTrackName && name == null)
                {
                    name = text.Text;
                }

                if (message != null)
                {
                    messages.Add(message);
                    lastTick = e.AbsoluteTime;
                }
            }
            return new MidiTrack(messages, 0, name);
        }
    }
}
