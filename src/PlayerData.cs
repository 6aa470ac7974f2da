/*
 * Serializable player state in two layers: PlayerBase holds identity, ad and VIP flags, an update
 * time and the stage list, and PlayerOnCloud adds lives, last stage, selected character and map,
 * and totals.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class PlayerOnCloud : PlayerBase
{
    public int currentLife;
    public int currentLifeCountDown;
    public long infinityLifeCountDown;

    public int lastPlayStage;
    public string lastPlayStageId;

    public bool isRated;

    public int currentChar;
    public int currentMap;
    public int totalCoin;
    public long totalPerfect;
    public long totalTimePlay;

    public string ABtesting = "";

    public PlayerOnCloud()
    {
    }
}

[System.Serializable]
public class PlayerBase
{
    public string id;
    public string email;
    public string name;

    public bool removedAds;
    public bool vip;
    /// <summary>
    /// Formatted with the current culture, so the stored text depends on the device locale.
    /// </summary>
    public string updateTime = new DateTime(1999, 1, 1).ToString();
    public List<Stage> stages = new List<Stage>();
}
