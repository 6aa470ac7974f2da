/*
 * Wraps the content tool. Init registers the key and sets newest-first sorting, and GetContent
 * asks the tool for song data with MIDI content links. Its callback turns each entry into a Track
 * and hands the caller's callback either the list with a status text or null with an error text.
 * Start runs Init without a callback when initAtStart is set, so it configures the tool but
 * fetches nothing.
 */
using Evvezo.ContentTool;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AmaContentTools : MonoBehaviour
{
    /// <summary>
    /// Key handed to the content tool on every Init call.
    /// </summary>
    static string key = "YOUR_CONTENT_TOOL_KEY";
    [SerializeField] bool initAtStart;
    void Start()
    {
        if (initAtStart)
        {
            Init();
        }
    }
    /// <summary>
    /// Sets the key and sorting before any fetch. A non-null callback chains straight into
    /// GetContent; a null one stops after setup.
    /// </summary>
    public static void Init(Action<List<Track>, string> onGetDone = null)
    {
        AmaContentTool.InitKey(key);
        AmaContentTool.InitSortingType(AmaContentSortingType.Newest); // Sorting type: Newest/Hottest

        if (onGetDone != null)
        {
            GetContent(onGetDone);
        }
    }
    public static void GetContent(Action<List<Track>, string> onGetDone)
    {
        // Load song data with Content Link (Midi Files)
        AmaContentTool.LoadDataWithMidiFiles((res) =>
        {
            // Load Link Data Success
            if (res != null && res.resultCode == AmaContentResultCode.SUCCESS)
            {
                // Nothing in the list
                // Load Success but empty
                if (res.linkData == null || !res.linkData.Any())
                {
                    // The load succeeded but returned no songs, so the logged count is zero and
                    // the callback gets a null list rather than an empty one.
                    Debug.LogError("[ContentTool] Load Success With Total Song: " + (res.linkData == null ? 0 : res.linkData.Count));
                    if (onGetDone != null)
                    {
                        onGetDone.Invoke(null, "[ContentTool] Error linkData NULL or EMPTY");
                    }
                }
                else
                {
                    List<Track> tracks = new List<Track>();
                    for (int i = 0; i < res.linkData.Count; i++)
                    {
                        // Get Data
                        AmaInfoWithContent linkData = res.linkData[i];

                        Debug.LogWarning($"Content Song {i + 1}:" +
                        $"{linkData.songName}," +
                        $"{linkData.singer}," +
                        $"{linkData.urlSong}," +
                        $"{linkData.urlContent}," +
                        $"{linkData.lastUpdated}");

                        Track track = new Track();
                        // The id is the song name with spaces removed: "Blue Sky Road" becomes
                        // "BlueSkyRoad". Two names that differ only in spaces therefore share an
                        // id.
                        track.id = linkData.songName.Replace(" ", "");
                        track.name = linkData.songName;
                        track.urlMidi = linkData.urlContent;
                        track.urlAudio = linkData.urlSong;
                        track.updateTime = linkData.lastUpdated;
                        tracks.Add(track);
                    }
                    if (onGetDone != null)
                    {
                        onGetDone.Invoke(tracks, "All most done!");
                    }
                }
            }
            else
            {
                // Failure path. A result whose code is not SUCCESS passes its info text along, and
                // a missing result passes a fixed text; in both cases the callback gets a null
                // list.
                if (res != null)
                {
                    Debug.LogError("[ContentTool] Error:" + res.info);
                    if (onGetDone != null)
                    {
                        onGetDone.Invoke(null, "[ContentTool] Error:" + res.info);
                    }
                }
                else
                {
                    Debug.LogError("[ContentTool] RES NULL");
                    if (onGetDone != null)
                    {
                        onGetDone.Invoke(null, "[ContentTool] RES NULL");
                    }
                }

            }
        });
    }
}
