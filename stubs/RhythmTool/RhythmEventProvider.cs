// Stand-in for the RhythmTool asset (RhythmEventProvider component): passes on the song, beat
// and onset events of the RhythmTool on its object or a parent.
using System;
using UnityEngine;

public class RhythmEventProvider : MonoBehaviour
{
    public event Action SongLoaded;
    public event Action SongEnded;
    public event Action<Beat> OnBeat;
    public event Action<OnsetType, Onset> OnSet;

    internal void RaiseSongLoaded() => SongLoaded?.Invoke();
    internal void RaiseSongEnded() => SongEnded?.Invoke();
    internal void RaiseBeat(Beat beat) => OnBeat?.Invoke(beat);
    internal void RaiseOnset(OnsetType type, Onset onset) => OnSet?.Invoke(type, onset);
}
