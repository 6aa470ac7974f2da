/*
 * Track descriptions for game content: GameContentData wraps a list of Track, Track adds artist,
 * status and source text to TrackBase, and TrackBase carries playback, camera and update fields
 * with defaults. A TrackBase can be built from a Track, copying only part of it, and ComingSoon
 * supplies a placeholder track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameContentData
{
    public List<Track> tracks;
}

[System.Serializable]
public class Track : TrackBase
{ 
	public string artist;
	public string status;
    public string source;
    public string note;

    public string sourceUrl;

    public Track Clone()
    {
        // Every field is a value or a string but zoomCam, an array the copy shares.
        return (Track)MemberwiseClone();
    }
}

[Serializable]
public class TrackBase
{
    public int index;
    public string id;
    public string name;
    public string urlAudio;
    public string urlMidi;
    public int midiType;
    public bool isPublished;

    public float speed;
    public int level;
    public int smoothCam;
    public float[] zoomCam;

    public string updateTime;

    public TrackBase()
    {
        this.index = 9999;
        this.id = "";
        this.name = "coming soon...";
        this.midiType = -1;
        this.speed = 0.135f;
        this.smoothCam = 5;
        this.zoomCam = new float[] { 8, 5, 6, 9, 10 };
        this.updateTime = new DateTime().ToString();
    }

    /// <summary>
    /// Starts from the same defaults as the parameterless constructor, then copies only identity,
    /// URLs, publish flag and update time; speed, level, midiType, smoothCam and zoomCam keep their
    /// defaults instead of the track's values.
    /// </summary>
    public TrackBase(Track track)
    {
        this.index = 9999;
        this.id = "";
        this.name = "coming soon...";
        this.midiType = -1;
        this.speed = 0.135f;
        this.smoothCam = 5;
        this.zoomCam = new float[] { 8, 5, 6, 9, 10 };
        this.updateTime = new DateTime().ToString();
        index = track.index;
        id = track.id;
        name = track.name;
        urlAudio = track.urlAudio;
        urlMidi = track.urlMidi;
        isPublished = track.isPublished;
        updateTime = track.updateTime;
    }

    /// <summary>
    /// Builds a fresh Track on every read, so changing one placeholder does not affect the next.
    /// </summary>
    public static Track ComingSoon
    {
        get
        {
            return new Track()
            {
                id = "comingSoon",
                index = 9999,
                name = "Get more...",
                artist = "realy love it!?"
            };
        }
    }
}
