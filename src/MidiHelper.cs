/*
 * Turns an audio clip into note data by having RhythmTool analyze it and keeping onset times for
 * the low, mid and high bands, then can write those notes to a MIDI file. It also loads MIDI text
 * assets from resources and turns them into note lists. Results and beat figures live in static
 * fields that each run replaces. Coroutines run on the instance set in Awake, and RhythmTool
 * events set isLoaded and forward analysis progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evvezo.Data;
using UnityEngine;
using MidiCS;
using MidiCS.Events;

[RequireComponent(typeof(RhythmTool))]
public class MidiHelper : MonoBehaviour
{
    private static MidiHelper instance;
    private static RhythmTool rhythmTool;
    public static bool isLoaded = false;

    /// <summary>
    /// Indexes 0, 1 and 2 hold the kept onset times of the low, mid and high bands, each computed
    /// as onset index times frame length.
    /// </summary>
    public static List<float>[] timeNotes;
    public static int bpm = 0;
    public static Beat firstBeat;
    public static int totalBeats = 0;
    public static List<NoteData> noteDatas;
    /// <summary>
    /// Raised with each progress value RhythmTool reports while it analyzes.
    /// </summary>
    public static event ProcessChangedEvent OnProcessChanged;
    public delegate void ProcessChangedEvent(float process = 0f);
    private void Awake()
    {
        instance = this;
        ResetData();
    }
    /// <summary>
    /// Creates new lists instead of clearing the old ones, so lists already handed to a callback
    /// keep their contents.
    /// </summary>
    static void ResetData()
    {
        bpm = 0;
        totalBeats = 0;
        firstBeat = new Beat(0f, 0f, 0);
        timeNotes = new List<float>[3];
        timeNotes[0] = new List<float>();
        timeNotes[1] = new List<float>();
        timeNotes[2] = new List<float>();
        noteDatas = new List<NoteData>();
    }

    private void Start()
    {
        // Keeps an existing RhythmTool reference and looks one up only if none is set.
        rhythmTool = rhythmTool == null ? GetComponent<RhythmTool>() : rhythmTool;
        if (rhythmTool)
        {
            rhythmTool.SongLoaded += () =>
            {
                isLoaded = true;
            };
            rhythmTool.AnalyzeProcess += (process) =>
            {
                if (OnProcessChanged != null)
                {
                    OnProcessChanged(process);
                }
            };
        }
    }

    public static void AudioClipToMidiFile(System.Action<bool> onDone, AudioClip audioClip, string pathFile = null, float minRank = 4f, float minStrength = 5f, float maxStrength = 20f, float skipTime = 0.5f)
    {
        MidiHelper.GetTimeNotes((list) =>
        {
            if (rhythmTool.beats!=null && rhythmTool.beats.Any())
            {
                // BPM is the floored mean over all beats: 120 and 121 average 120.5, stored as
                // 120. With no beats, the values from ResetData remain.
                bpm = Mathf.FloorToInt(rhythmTool.beats.Average(x => x.Value.bpm));
                totalBeats = rhythmTool.beats.Count();
                firstBeat = rhythmTool.beats.FirstOrDefault().Value;
            }
            noteDatas = MidiUtils.ConvertToNoteDatas(list, 0.1f);
            // Drops as many leading notes as there are notes before skipTime, which removes
            // exactly the early notes when the list is in time order.
            noteDatas = noteDatas.Skip(noteDatas.Count(x => x.atTime < skipTime)).ToList();
            MidiUtils.NoteDataToFileMidi(onDone, pathFile, noteDatas);
        }, audioClip, minRank, minStrength, maxStrength);
    }

    public static void GetTimeNotes(System.Action<List<float>[]> onDone, AudioClip _audioClip, float minRank = 4f, float minStrength = 5f, float maxStrength = 20f)
    {
        instance.StartCoroutine(DoGetTimeNotes(onDone, _audioClip, minRank, minStrength, maxStrength));
    }

    static IEnumerator DoGetTimeNotes(System.Action<List<float>[]> onDone, AudioClip audioClip, float onSetMinRank = 4f, float onSetMinStrength = 5f, float onSetMaxStrength = 20f)
    {
        // Cleared before the clip is assigned, because SongLoaded sets it again; the loop below
        // then waits one frame at a time with no timeout.
        isLoaded = false;
        rhythmTool.FreeMemory();
        rhythmTool.preAnalyze = true;
        rhythmTool.audioClip = audioClip;
        while (!isLoaded)
        {
            yield return null;
        }

        rhythmTool.preAnalyze = false;
        // Reset after loading so that this run's onsets start from empty lists.
        ResetData();

        foreach (var onset in rhythmTool.low.onsets.Values)
        {

            // An onset is kept if its rank is high enough or its strength falls within the range.
            // With the defaults, rank 2 with strength 12 is kept, rank 2 with strength 25 is
            // dropped, and rank 5 with strength 25 is kept.
            if (onset.rank >= onSetMinRank || (onset.strength <= onSetMaxStrength && onset.strength >= onSetMinStrength))
            {
                // Turns the frame index into a time by multiplying it by RhythmTool's frame
                // length.
                var time = (onset.index * rhythmTool.getFrameLength());
                timeNotes[0].Add(time);
            }
        }

        foreach (var onset in rhythmTool.mid.onsets.Values)
        {
            if (onset.rank >= onSetMinRank || (onset.strength <= onSetMaxStrength && onset.strength >= onSetMinStrength))
            {
                var time = (onset.index * rhythmTool.getFrameLength());
                timeNotes[1].Add(time);
            }
        }

        foreach (var onset in rhythmTool.high.onsets.Values)
        {
            if (onset.rank >= onSetMinRank || (onset.strength <= onSetMaxStrength && onset.strength >= onSetMinStrength))
            {
                var time = (onset.index * rhythmTool.getFrameLength());
                timeNotes[2].Add(time);
            }
        }
        onDone?.Invoke(timeNotes);
    }

    /// <summary>
    /// Default selects GetNotesDefault; every other value is cast to Difficulty for GetNotesByAma.
    /// </summary>
    public enum MidiType
    {
        Default = -1,
        SuperEasy = 0,
        Easy = 1,
        Normal = 2,
        Advanced = 3,
        SuperHard = 4
    }

    public static void LoadMidi(System.Action<int, List<NoteData>> actionOnLoad, string fileName, int midiType = (int)MidiType.Default, bool isAsync = true)
    {
        instance.StartCoroutine(DoLoadMidi(actionOnLoad, fileName, midiType, isAsync));

    }

    public static IEnumerator DoLoadMidi(System.Action<int, List<NoteData>> actionOnLoad, string fileName, int midiType = (int)MidiType.Default, bool isAsync = true)
    {
        if (isAsync)
        {
            yield return WWWHelper.DoLoadResourceAsync<TextAsset>((status, result) =>
            {
                // Loaded is reported even when parsing gives a null list, so callers must check
                // the list as well as the status. A failed load reports Error with null.
                if (status == (int)Status.Loaded && result != null)
                {
                    if (midiType == (int)MidiType.Default)
                    {
                        GetNotesDefault((s) =>
                        {
                            actionOnLoad.Invoke((int)Status.Loaded, s);
                        }, midiType, result.bytes);
                    }
                    else
                    {
                        GetNotesByAma((s) =>
                        {
                            actionOnLoad.Invoke((int)Status.Loaded, s);
                        }, midiType, result.bytes);
                    }
                }
                else
                {
                    actionOnLoad.Invoke((int)Status.Error, null);
                }
            }, fileName);
        }
        else
        {
            // Handles the result the same way as the branch above.
            yield return WWWHelper.DoLoadResourceAsync<TextAsset>((status, result) =>
            {
                if (status == (int)Status.Loaded && result != null)
                {
                    if (midiType == (int)MidiType.Default)
                    {
                        GetNotesDefault((s) =>
                        {
                            actionOnLoad.Invoke((int)Status.Loaded, s);
                        }, midiType, result.bytes);
                    }
                    else
                    {
                        GetNotesByAma((s) =>
                        {
                            actionOnLoad.Invoke((int)Status.Loaded, s);
                        }, midiType, result.bytes);
                    }
                }
                else
                {
                    actionOnLoad.Invoke((int)Status.Error, null);
                }
            }, fileName);
        }
    }

    public static void GetNotesDefault(System.Action<List<NoteData>> actionOnDone, int midiType, byte[] data)
    {
        //Load Midi
        MidiFile midiFile = MidiFileReader.FromBytes(data);
        if (midiFile != null)
        {
            // Uses the first track that contains any NoteOn event.
            var trackMidi = midiFile.Tracks.Where(t => t.Messages.Any(x => x is NoteOnEvent)).FirstOrDefault();
            if (trackMidi != null)
            {
                var preloadNoteData = MidiUtils.MidiToNoteData(trackMidi);
                // An empty list is still passed on and only logged as an error.
                if (preloadNoteData.Count > 0)
                {
                    UILog.Log("[GetNotes]: Total: " + preloadNoteData.Count + " Difficulty: " + (MidiHelper.MidiType)midiType);
                }
                else
                {
                    UILog.LogError("[GetNotes]: Total: " + preloadNoteData.Count + " Difficulty: " + (MidiHelper.MidiType)midiType);
                }
                actionOnDone.Invoke(preloadNoteData);
            }
            else
            {
                // The callback runs before the error is logged.
                actionOnDone.Invoke(null);
                UILog.LogError("[GetNotes] Ex: MidiTrack Null");
            }
        }
        else
        {
            actionOnDone.Invoke(null);
            UILog.LogError("[GetNotes] Ex: MidiFile Null");
        }
    }

    /// <summary>
    /// Errors from NoteGeneration and null or empty results both end in a null list for the
    /// callback.
    /// </summary>
    public static void GetNotesByAma(System.Action<List<NoteData>> actionOnDone, int midiType, byte[] data)
    {
        //Load Midi
        NoteGeneration.LoadFileContent(data, (Difficulty)midiType, (result) =>
        {
            if (result != null && result.Count > 0)
            {
                UILog.Log("[GetNotesByAma]: Total: " + result.Count + " Difficulty: " + (MidiHelper.MidiType)midiType + " MultiCount: " + result.Count(x => x.type == NoteDataType.Special));
            }
            else
            {
                UILog.LogError("[GetNotesByAma]: Total: " + result?.Count + " Difficulty: " + (MidiHelper.MidiType)midiType);
            }
            if (result != null && result.Any())
            {
                actionOnDone.Invoke(MidiUtils.MidiToNoteData(result));
            }
            else
            {
                actionOnDone.Invoke(null);
            }
        }, (resError) =>
        {
            UILog.LogError("[GetNotesByAma] Ex: " + resError);
            actionOnDone.Invoke(null);
        });
    }

    public enum Status
    {
        Error = -1,
        Loading = 0,
        Loaded = 1,
        AnalyzeProcess = 2,
        Created = 3
    }
}
