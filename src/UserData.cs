/*
 * Full local user record: PlayerOnCloud state plus game config, tracks, characters, and play,
 * purchase and ad counters, built with empty lists and default selections.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class UserData : PlayerOnCloud
{
    public GameConfig gameConfig;
    public List<Track> tracks;
    public List<CharacterData> chars;

    public int totalStart;
    public int totalPass;
    public int totalEnd;
    public int iapSuccess;
    public int adsBannerImpression;
    public int adsBannerClick;
    public int adsIntersititialImpression;
    public int adsIntersititialClick;
    public int adsRewardedImpression;
    public int adsRewardedClick;

    public int totalOpen;
    /// <summary>
    /// Set to the construction time as DateTime ticks of local time.
    /// </summary>
    public long firstTimeOpen = DateTime.Now.Ticks;

    public UserData()
    {
        this.gameConfig = new GameConfig();

        // Replaces the list PlayerBase already created with a new empty one.
        stages = new List<Stage>();
        tracks = new List<Track>();
        if (chars == null) chars = new List<CharacterData>();
        currentChar = 0;
        currentMap = 0;
    }
}
