// Stand-in for the RhythmTool asset (its song analysis): spectra of the clip mixed to mono,
// 2048-sample Hann windows centred every 1024 samples (a frame); per frame the spectral flux (mean
// rise in dB per bin over the frame two before) of the low (below 250 Hz), mid (250 to 2000 Hz)
// and high (above 2000 Hz) bands and of all bins; onsets are flux peaks over a moving threshold,
// beats follow the tempo at which the onset envelope repeats (autocorrelation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

sealed class SongAnalysis
{
    public const int Hop = 1024;
    const int Size = 2048;
    const double FloorDb = -80;
    const double FloorPower = 1e-8;
    // Threshold: the mean flux over ThresholdSpan frames each side, times ThresholdRatio, plus ThresholdDelta dB.
    const int ThresholdSpan = 8;
    const float ThresholdRatio = 1.5f;
    const float ThresholdDelta = 1f;
    const int PeakSpan = 3;
    const float StrengthScale = 0.25f;
    const float RankSeconds = 2f;

    static readonly double[] window = Enumerable.Range(0, Size).Select(i => 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / Size)).ToArray();
    static readonly double windowNorm = Math.Sqrt(window.Sum(w => w * w));

    readonly AudioClip clip;
    readonly int[] firstBin;
    readonly int[] endBin;
    readonly float[][] flux;
    readonly float[][] loudness;
    // dB levels of the two frames before: flux compares a frame with the one two before, whose
    // window it doesn't overlap, so an onset between two frame centres still shows its full rise.
    double[] before = Enumerable.Repeat(FloorDb, Size / 2 + 1).ToArray();
    double[] last = Enumerable.Repeat(FloorDb, Size / 2 + 1).ToArray();
    int done;

    public SongAnalysis(AudioClip clip)
    {
        this.clip = clip;
        frameLength = (float)Hop / clip.frequency;
        frameCount = clip.samples / Hop + 1;
        int lowEnd = Math.Min(Size / 2, (int)Math.Ceiling(250.0 * Size / clip.frequency));
        int midEnd = Math.Min(Size / 2, (int)Math.Ceiling(2000.0 * Size / clip.frequency));
        firstBin = new[] { 1, lowEnd, midEnd, 1 };
        endBin = new[] { lowEnd, midEnd, Size / 2 + 1, Size / 2 + 1 };
        flux = Enumerable.Range(0, 4).Select(_ => new float[frameCount]).ToArray();
        loudness = Enumerable.Range(0, 4).Select(_ => new float[frameCount]).ToArray();
    }

    public float frameLength { get; }
    public int frameCount { get; }
    public float progress => frameCount == 0 ? 1f : (float)done / frameCount;

    /// <summary>Onsets of OnsetType Low, Mid, High and All, in that order; set by Finish.</summary>
    public AnalysisData[] bands { get; private set; }
    public ReadOnlyDictionary<int, Beat> beats { get; private set; }

    /// <summary>Analyses up to count more frames; true once every frame is done.</summary>
    public bool Step(int count)
    {
        int end = Math.Min(frameCount, done + count);
        if (end <= done)
        {
            return true;
        }
        // Frame f's window covers samples [f * Hop - Size / 2, f * Hop + Size / 2).
        int from = Math.Max(0, done * Hop - Size / 2);
        int to = Math.Min(clip.samples, (end - 1) * Hop + Size / 2);
        int channels = clip.channels;
        var mono = new float[Math.Max(0, to - from)];
        if (mono.Length > 0)
        {
            var raw = new float[mono.Length * channels];
            clip.GetData(raw, from);
            for (int i = 0; i < mono.Length; i++)
            {
                float sum = 0f;
                for (int c = 0; c < channels; c++)
                {
                    sum += raw[i * channels + c];
                }
                mono[i] = sum / channels;
            }
        }
        var samples = new double[Size];
        var re = new double[Size / 2 + 1];
        var im = new double[Size / 2 + 1];
        var power = new double[Size / 2 + 1];
        for (int f = done; f < end; f++)
        {
            var level = new double[Size / 2 + 1];
            int start = f * Hop - Size / 2;
            for (int i = 0; i < Size; i++)
            {
                int s = start + i - from;
                samples[i] = s >= 0 && s < mono.Length ? mono[s] * window[i] : 0.0;
            }
            Fourier.RealTransform(samples, re, im);
            for (int k = 0; k < level.Length; k++)
            {
                power[k] = (re[k] * re[k] + im[k] * im[k]) / (windowNorm * windowNorm);
                level[k] = power[k] > FloorPower ? 10 * Math.Log10(power[k]) : FloorDb;
            }
            for (int band = 0; band < 4; band++)
            {
                double rise = 0;
                double sum = 0;
                for (int k = firstBin[band]; k < endBin[band]; k++)
                {
                    rise += Math.Max(0, level[k] - before[k]);
                    sum += power[k];
                }
                int bins = Math.Max(1, endBin[band] - firstBin[band]);
                flux[band][f] = (float)(rise / bins);
                loudness[band][f] = (float)(sum / bins);
            }
            before = last;
            last = level;
        }
        done = end;
        return done >= frameCount;
    }

    /// <summary>Picks the onsets of each band and the beats, from the flux of every frame.</summary>
    public void Finish()
    {
        while (!Step(int.MaxValue / 2))
        {
        }
        bands = Enumerable.Range(0, 4).Select(band => PickOnsets(flux[band], loudness[band])).ToArray();
        beats = new ReadOnlyDictionary<int, Beat>(TrackBeats(flux[3]));
    }

    static float[] MovingMean(float[] values, int span)
    {
        var prefix = new double[values.Length + 1];
        for (int i = 0; i < values.Length; i++)
        {
            prefix[i + 1] = prefix[i] + values[i];
        }
        var mean = new float[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            int a = Math.Max(0, i - span);
            int b = Math.Min(values.Length, i + span + 1);
            mean[i] = (float)((prefix[b] - prefix[a]) / (b - a));
        }
        return mean;
    }

    AnalysisData PickOnsets(float[] values, float[] loud)
    {
        float[] mean = MovingMean(values, ThresholdSpan);
        var found = new List<Onset>();
        for (int i = 0; i < values.Length; i++)
        {
            float threshold = mean[i] * ThresholdRatio + ThresholdDelta;
            if (values[i] <= threshold || !IsPeak(values, i))
            {
                continue;
            }
            // An onset between two frame centres rises in both: it goes to the louder one, nearer its centre.
            int at = i;
            foreach (int j in new[] { i - 1, i + 1 })
            {
                if (j >= 0 && j < values.Length && values[j] >= 0.7f * values[i] && loud[j] > loud[at])
                {
                    at = j;
                }
            }
            found.Add(new Onset(at, (values[i] - threshold) * StrengthScale, 1));
        }
        int reach = Mathf.CeilToInt(RankSeconds / frameLength);
        var onsets = new Dictionary<int, Onset>();
        foreach (var onset in found)
        {
            float strongest = found.Where(o => Math.Abs(o.index - onset.index) <= reach).Max(o => o.strength);
            onset.rank = Mathf.Clamp(Mathf.CeilToInt(5f * onset.strength / strongest - 0.001f), 1, 5);
            onsets[onset.index] = onset;
        }
        return new AnalysisData(onsets);
    }

    // Highest within PeakSpan frames each side; on a tie the earliest counts.
    static bool IsPeak(float[] values, int i)
    {
        for (int j = Math.Max(0, i - PeakSpan); j <= Math.Min(values.Length - 1, i + PeakSpan); j++)
        {
            if (j < i && values[j] >= values[i] || j > i && values[j] > values[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The tempo is the lag (60 to 200 bpm, leaning to 120) at which the onset envelope best
    /// matches itself; beats are laid on that grid from the first onset, each drawn to the
    /// strongest onset near it, with its bpm from the spacing of the beats around it.
    /// </summary>
    Dictionary<int, Beat> TrackBeats(float[] values)
    {
        var result = new Dictionary<int, Beat>();
        float[] mean = MovingMean(values, ThresholdSpan);
        var envelope = values.Select((v, i) => Math.Max(0f, v - mean[i])).ToArray();
        int n = envelope.Length;
        int minLag = Math.Max(2, (int)Math.Floor(60f / (200f * frameLength)));
        int maxLag = (int)Math.Ceiling(60f / (60f * frameLength));
        if (n <= maxLag + 2)
        {
            return result;
        }
        var acf = new double[maxLag + 2];
        for (int lag = minLag - 1; lag <= maxLag + 1; lag++)
        {
            double sum = 0;
            for (int i = 0; i + lag < n; i++)
            {
                sum += envelope[i] * envelope[i + lag];
            }
            acf[lag] = sum / (n - lag);
        }
        // Onsets sit on whole frames, so a period falls between two lags: score each lag with its neighbours.
        Func<int, double> smooth = lag => 0.5 * acf[lag - 1] + acf[lag] + 0.5 * acf[lag + 1];
        int best = 0;
        double bestScore = 0;
        for (int lag = minLag; lag <= maxLag; lag++)
        {
            double octaves = Math.Log(60.0 / (lag * frameLength) / 120.0, 2);
            double score = smooth(lag) * Math.Exp(-0.5 * octaves * octaves / 0.49);
            if (score > bestScore)
            {
                bestScore = score;
                best = lag;
            }
        }
        if (best == 0)
        {
            return result;
        }
        double left = smooth(Math.Max(minLag, best - 1));
        double right = smooth(Math.Min(maxLag, best + 1));
        double centre = smooth(best);
        double bend = left - 2 * centre + right;
        double period = best + (bend < 0 ? Mathf.Clamp((float)(0.5 * (left - right) / bend), -0.5f, 0.5f) : 0);

        float peak = envelope.Max();
        int first = Array.FindIndex(envelope, v => v > 0.1f * peak);
        int reach = Math.Max(2, (int)(0.15 * period));
        var positions = new List<int>();
        for (double t = first; t < n; t = positions[positions.Count - 1] + period)
        {
            int guess = Math.Min(n - 1, (int)Math.Round(t));
            int earliest = positions.Count > 0 ? positions[positions.Count - 1] + 1 : 0;
            int at = Math.Max(guess, earliest);
            if (at >= n)
            {
                break;
            }
            for (int i = Math.Max(earliest, guess - reach); i <= Math.Min(n - 1, guess + reach); i++)
            {
                if (envelope[i] > envelope[at] && envelope[i] > 0.1f * peak)
                {
                    at = i;
                }
            }
            positions.Add(at);
        }
        for (int b = 0; b < positions.Count; b++)
        {
            int a = Math.Max(0, b - 4);
            int c = Math.Min(positions.Count - 1, b + 4);
            double spacing = c > a ? (double)(positions[c] - positions[a]) / (c - a) : period;
            float seconds = (float)(spacing * frameLength);
            result[positions[b]] = new Beat(seconds, 60f / seconds, positions[b]);
        }
        return result;
    }
}
