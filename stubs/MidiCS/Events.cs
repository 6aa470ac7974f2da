// Stand-in for the MidiCS library (MIDI file model, reader and writer): the note, tempo and
// time-signature messages. Delta times and note lengths are in ticks; atTime and Duration are in
// seconds and are filled in by the MidiFile that holds the note.
namespace MidiCS.Events
{
    public class NoteOnEvent : IMidiMessage, ITimedMessage
    {
        public NoteOnEvent(uint deltaTime, byte channel, byte velocity, uint duration)
        {
            this.deltaTime = deltaTime;
            Channel = channel;
            Velocity = velocity;
            DurationTicks = duration;
        }

        public byte Key { get; set; }

        // Start time in seconds from the start of the file.
        public float atTime { get; internal set; }

        // Length in seconds, up to the matching note-off.
        public double Duration { get; internal set; }

        readonly uint deltaTime;

        uint ITimedMessage.DeltaTime => deltaTime;

        internal byte Channel { get; }

        internal byte Velocity { get; }

        internal uint DurationTicks { get; }
    }

    public class TempoEvent : IMidiMessage, ITimedMessage
    {
        public TempoEvent(uint deltaTime, uint microsPerQn)
        {
            this.deltaTime = deltaTime;
            MicrosPerQn = microsPerQn;
        }

        readonly uint deltaTime;

        uint ITimedMessage.DeltaTime => deltaTime;

        internal uint MicrosPerQn { get; }
    }

    // The four bytes are the meta event's data in file order: numerator, denominator as a power
    // of two, MIDI clocks per metronome click, and 32nd notes per quarter note.
    public class TimeSignature : IMidiMessage, ITimedMessage
    {
        public TimeSignature(uint deltaTime, byte numerator, byte denominatorPower, byte clocksPerClick, byte thirtySecondsPerQn)
        {
            this.deltaTime = deltaTime;
            Numerator = numerator;
            DenominatorPower = denominatorPower;
            ClocksPerClick = clocksPerClick;
            ThirtySecondsPerQn = thirtySecondsPerQn;
        }

        readonly uint deltaTime;

        uint ITimedMessage.DeltaTime => deltaTime;

        internal byte Numerator { get; }

        internal byte DenominatorPower { get; }

        internal byte ClocksPerClick { get; }

        internal byte ThirtySecondsPerQn { get; }
    }
}
