// Stand-in for the Unity engine's audio (UnityEngine.AudioClip, AudioSource, FFTWindow): a clip
// holds decoded samples (WAV read here, MP3 through NLayer); a source makes no sound, its play
// position follows the engine clock (Time.unscaledTime) times its pitch.
using System;
using System.IO;
using System.Text;
using NLayer;

namespace UnityEngine
{
    /// <summary>
    /// Unity's FFTWindow also has Rectangular as 0, which is left out here; WindowAt treats 0 and
    /// any other unlisted value as a rectangular window of all ones.
    /// </summary>
    public enum FFTWindow
    {
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }

    public sealed class AudioClip : Object
    {
        // Interleaved samples, channels values per sample frame.
        readonly float[] sampleData;

        AudioClip(string name, float[] data, int channels, int frequency)
        {
            this.name = name;
            sampleData = data;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int channels { get; }
        public int frequency { get; }
        public int samples => sampleData.Length / channels;
        public float length => (float)samples / frequency;

        /// <summary>Copies interleaved samples from sample frame offsetSamples on, wrapping at the end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || sampleData.Length == 0)
            {
                return false;
            }
            int pos = (offsetSamples % samples + samples) % samples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = sampleData[pos];
                pos = pos + 1 == sampleData.Length ? 0 : pos + 1;
            }
            return true;
        }

        /// <summary>Decodes a .wav or .mp3 file (told apart by its header); null if it can't.</summary>
        internal static AudioClip FromFile(string path)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return null;
            }
            return FromBytes(data, Path.GetFileNameWithoutExtension(path), AudioType.UNKNOWN);
        }

        /// <summary>Decodes WAV or MPEG data; UNKNOWN looks at the header; null if it can't.</summary>
        internal static AudioClip FromBytes(byte[] data, string name, AudioType type)
        {
            if (data == null)
            {
                return null;
            }
            if (type == AudioType.UNKNOWN)
            {
                type = IsWav(data) ? AudioType.WAV : IsMp3(data) ? AudioType.MPEG : AudioType.UNKNOWN;
            }
            switch (type)
            {
                case AudioType.WAV:
                    return FromWav(data, name);
                case AudioType.MPEG:
                    return FromMp3(data, name);
                default:
                    return null;
            }
        }

        static string Ascii(byte[] b, int at) => b.Length >= at + 4 ? Encoding.ASCII.GetString(b, at, 4) : "";

        static bool IsWav(byte[] b) => Ascii(b, 0) == "RIFF" && Ascii(b, 8) == "WAVE";

        static bool IsMp3(byte[] b)
        {
            return b.Length >= 3 && (b[0] == 'I' && b[1] == 'D' && b[2] == '3' || b[0] == 0xFF && (b[1] & 0xE0) == 0xE0);
        }

        static AudioClip FromWav(byte[] b, string name)
        {
            if (!IsWav(b))
            {
                return null;
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            long pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Ascii(b, (int)pos);
                long size = BitConverter.ToUInt32(b, (int)pos + 4);
                int body = (int)pos + 8;
                if (id == "fmt " && size >= 16 && body + 16 <= b.Length)
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    if (format == 0xFFFE && size >= 26 && body + 26 <= b.Length)
                    {
                        // WAVE_FORMAT_EXTENSIBLE: the sub-format GUID starts with the format tag.
                        format = BitConverter.ToUInt16(b, body + 24);
                    }
                }
                else if (id == "data")
                {
                    int count = (int)Math.Min(size, b.Length - body);
                    return DecodePcm(b, body, count, format, channels, rate, bits, name);
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        static AudioClip DecodePcm(byte[] b, int start, int count, int format, int channels, int rate, int bits, string name)
        {
            int width = bits / 8;
            bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
            bool ieee = format == 3 && (bits == 32 || bits == 64);
            if (channels <= 0 || rate <= 0 || !pcm && !ieee)
            {
                return null;
            }
            int values = count / (width * channels) * channels;
            var data = new float[values];
            for (int i = 0, at = start; i < values; i++, at += width)
            {
                if (ieee)
                {
                    data[i] = bits == 32 ? BitConverter.ToSingle(b, at) : (float)BitConverter.ToDouble(b, at);
                }
                else if (bits == 8)
                {
                    data[i] = (b[at] - 128) / 128f;
                }
                else if (bits == 16)
                {
                    data[i] = BitConverter.ToInt16(b, at) / 32768f;
                }
                else if (bits == 24)
                {
                    data[i] = ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608f;
                }
                else
                {
                    data[i] = BitConverter.ToInt32(b, at) / 2147483648f;
                }
            }
            return new AudioClip(name, data, channels, rate);
        }

        // Samples an MP3 decoder's output lags its input by.
        const int DecoderDelay = 529;

        /// <summary>Encoder delay and padding (samples) from the LAME tag in an Xing/Info frame; null without one.</summary>
        static int[] EncoderGap(byte[] b)
        {
            int start = 0;
            if (b.Length >= 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
            {
                start = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]);
            }
            for (int i = start; i < Math.Min(b.Length - 8, start + 64); i++)
            {
                string id = Ascii(b, i);
                if (id != "Xing" && id != "Info")
                {
                    continue;
                }
                int flags = b[i + 7];
                int tag = i + 8 + ((flags & 1) != 0 ? 4 : 0) + ((flags & 2) != 0 ? 4 : 0) + ((flags & 4) != 0 ? 100 : 0) + ((flags & 8) != 0 ? 4 : 0);
                string encoder = Ascii(b, tag);
                if (tag + 24 > b.Length || encoder != "LAME" && encoder != "Lavc" && encoder != "Lavf")
                {
                    return null;
                }
                return new[] { b[tag + 21] << 4 | b[tag + 22] >> 4, (b[tag + 22] & 0xF) << 8 | b[tag + 23] };
            }
            return null;
        }

        static AudioClip FromMp3(byte[] b, string name)
        {
            try
            {
                using (var mpeg = new MpegFile(new MemoryStream(b)))
                {
                    int channels = mpeg.Channels;
                    int rate = mpeg.SampleRate;
                    var data = new float[Math.Max(1 << 16, b.Length * 6)];
                    int total = 0;
                    while (true)
                    {
                        if (data.Length - total < 1 << 14)
                        {
                            Array.Resize(ref data, data.Length * 2);
                        }
                        int read = mpeg.ReadSamples(data, total, data.Length - total);
                        if (read <= 0)
                        {
                            break;
                        }
                        total += read;
                    }
                    if (channels <= 0 || rate <= 0 || total < channels)
                    {
                        return null;
                    }
                    int frames = total / channels;
                    int skip = 0;
                    int[] gap = EncoderGap(b);
                    if (gap != null && gap[0] + DecoderDelay < frames - gap[0] - gap[1])
                    {
                        // Drop the encoder's and decoder's delay and the padding, as gapless players do.
                        skip = gap[0] + DecoderDelay;
                        frames -= gap[0] + gap[1];
                    }
                    var pcm = new float[frames * channels];
                    Array.Copy(data, skip * channels, pcm, 0, pcm.Length);
                    return new AudioClip(name, pcm, channels, rate);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        enum State
        {
            Stopped,
            Playing,
            Paused
        }

        AudioClip audioClip;
        State state;
        // While stopped or paused: the position in the clip. While playing, the position is
        // anchorPosition plus the engine time since anchorClock (later than now for a delayed start).
        float position;
        float anchorPosition;
        float anchorClock;
        float pitchValue = 1f;

        /// <summary>
        /// Only scales the result of GetSpectrumData here, because no sound is produced; in Unity
        /// it sets the loudness of the played audio.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public AudioClip clip
        {
            get => audioClip;
            set
            {
                Stop();
                audioClip = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Current();
                return state == State.Playing;
            }
        }

        /// <summary>Play position in seconds; setting it moves a playing source on from there.</summary>
        public float time
        {
            get => Current();
            set
            {
                float t = audioClip != null ? Mathf.Clamp(value, 0f, audioClip.length) : 0f;
                Current();
                if (state == State.Playing)
                {
                    anchorPosition = t;
                    anchorClock = Math.Max(anchorClock, Time.unscaledTime);
                }
                else
                {
                    position = t;
                }
            }
        }

        public float pitch
        {
            get => pitchValue;
            set
            {
                float now = Current();
                if (state == State.Playing)
                {
                    anchorPosition = now;
                    anchorClock = Math.Max(anchorClock, Time.unscaledTime);
                }
                pitchValue = value;
            }
        }

        /// <summary>Plays from the position set while stopped (0 after Stop); restarts a playing or paused source.</summary>
        public void Play()
        {
            PlayAfter(0f);
        }

        /// <summary>As Play, but the position starts moving only after delay seconds; the source counts as playing meanwhile.</summary>
        internal void PlayAfter(float delay)
        {
            if (audioClip == null)
            {
                Debug.LogWarning("AudioSource: no clip to play");
                return;
            }
            anchorPosition = state == State.Stopped ? position : 0f;
            anchorClock = Time.unscaledTime + Math.Max(0f, delay);
            state = State.Playing;
        }

        public void Stop()
        {
            state = State.Stopped;
            position = 0f;
        }

        public void Pause()
        {
            float now = Current();
            if (state == State.Playing)
            {
                position = now;
                state = State.Paused;
            }
        }

        public void UnPause()
        {
            if (state == State.Paused)
            {
                anchorPosition = position;
                anchorClock = Time.unscaledTime;
                state = State.Playing;
            }
        }

        /// <summary>
        /// Magnitude spectrum (samples.Length bins, a power of two from 64 to 8192) of the 2 *
        /// samples.Length samples of the channel up to the play position, times volume; zeros when
        /// not playing.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0)
            {
                throw new ArgumentException("Length of samples buffer must be a power of two between 64 and 8192.");
            }
            Array.Clear(samples, 0, n);
            if (!isPlaying || audioClip.samples == 0)
            {
                return;
            }
            int channels = audioClip.channels;
            int size = 2 * n;
            // The analysed samples end at the clock-derived play position in the clip's own data,
            // not at audio actually sent to an output as in Unity, so there is no output latency
            // or mixing. A negative window start reads wrapped data through GetData, which the
            // next loop replaces with zeros.
            int end = (int)(time * audioClip.frequency);
            var raw = new float[size * channels];
            audioClip.GetData(raw, end - size);
            var windowed = new double[size];
            var re = new double[n + 1];
            var im = new double[n + 1];
            int c = Mathf.Clamp(channel, 0, channels - 1);
            for (int i = 0; i < size; i++)
            {
                float value = end - size + i >= 0 ? raw[i * channels + c] : 0f;
                windowed[i] = value * WindowAt(window, i, size);
            }
            Fourier.RealTransform(windowed, re, im);
            for (int k = 0; k < n; k++)
            {
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n) * volume;
            }
        }

        static float WindowAt(FFTWindow window, int i, int size)
        {
            double x = 2 * Math.PI * i / (size - 1);
            switch (window)
            {
                case FFTWindow.Triangle:
                    return (float)(1 - Math.Abs(2.0 * i / (size - 1) - 1));
                case FFTWindow.Hamming:
                    return (float)(0.54 - 0.46 * Math.Cos(x));
                case FFTWindow.Hanning:
                    return (float)(0.5 - 0.5 * Math.Cos(x));
                case FFTWindow.Blackman:
                    return (float)(0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x));
                case FFTWindow.BlackmanHarris:
                    return (float)(0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x));
                default:
                    return 1f;
            }
        }

        /// <summary>The play position now; a source that ran past the end stops, or wraps if looping.</summary>
        float Current()
        {
            if (state != State.Playing)
            {
                return position;
            }
            float length = audioClip != null ? audioClip.length : 0f;
            float t = anchorPosition + Math.Max(0f, Time.unscaledTime - anchorClock) * pitchValue;
            if (t >= 0f && t < length)
            {
                return t;
            }
            if (loop && length > 0f)
            {
                t %= length;
                return t < 0f ? t + length : t;
            }
            Stop();
            return 0f;
        }
    }

    /// <summary>Spectra through FftSharp.</summary>
    internal static class Fourier
    {
        /// <summary>Spectrum bins 0 to n / 2 of n real samples (n a power of two).</summary>
        internal static void RealTransform(double[] samples, double[] re, double[] im)
        {
            var spectrum = FftSharp.FFT.ForwardReal(samples);
            for (int k = 0; k < spectrum.Length; k++)
            {
                re[k] = spectrum[k].Real;
                im[k] = spectrum[k].Imaginary;
            }
        }
    }
}
