// Stand-in for the RhythmTool asset (its result types): Beat, Onset, OnsetType and AnalysisData,
// serializable because the game keeps them in a BinaryFormatter-saved SongData.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>A beat at analysis frame index, in a tempo of bpm; length is the beat's span in seconds.</summary>
[Serializable]
public class Beat
{
    public float length;
    public float bpm;
    public int index;

    public Beat(float length, float bpm, int index)
    {
        this.length = length;
        this.bpm = bpm;
        this.index = index;
    }
}

/// <summary>
/// An onset at analysis frame index: strength is its spectral flux above the local threshold,
/// rank (1 to 5) how it compares with the strongest onset of its band within two seconds (5: about
/// as strong).
/// </summary>
[Serializable]
public class Onset
{
    public int index;
    public float strength;
    public int rank;

    internal Onset(int index, float strength, int rank)
    {
        this.index = index;
        this.strength = strength;
        this.rank = rank;
    }
}

public enum OnsetType
{
    Low,
    Mid,
    High,
    All
}

/// <summary>One band's onsets, keyed by analysis frame.</summary>
[Serializable]
public class AnalysisData
{
    public ReadOnlyDictionary<int, Onset> onsets { get; private set; }

    internal AnalysisData(IDictionary<int, Onset> onsets)
    {
        this.onsets = new ReadOnlyDictionary<int, Onset>(onsets);
    }
}
