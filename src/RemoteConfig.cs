/*
 * Serializable base set of life, ad, reborn, unlock and scale settings whose constructor assigns
 * every field a default; GameConfig extends it.
 */
using System;
using UnityEngine;

[System.Serializable]
public class RemoteConfig
{
    public int lifeMax;
    public int lifeBySeconds;
    public int lifeEachWatchAds;
    public int lifeEachPurchase;
    public int lifeInfinityInHour;

    public int countDieToShowAds;
    public int timePlayToCountDie;
    public int timePlayToCountDieReduce;
    public int countRebornToShowAds;

    public int starShowAds;
    public int unlockStageTemp;

    public float timeRebornCountDown;

    public float levelScale;

    public string contentVerion;

    public float starToUnlockDiscount;
    public string contentUpdateTime;

    public string testingAB;


    /// <summary>
    /// Runs before any subclass constructor, so GameConfig can override these values.
    /// </summary>
    public RemoteConfig()
    {
        this.lifeMax = 15;
        this.lifeBySeconds = 180;
        this.lifeEachWatchAds = 15;
        this.lifeEachPurchase = 50;
        this.lifeInfinityInHour = 24;

        this.countDieToShowAds = 1;
        this.timePlayToCountDie = 15;
        this.timePlayToCountDieReduce = 15;
        this.countRebornToShowAds = -1;

        this.starShowAds = 3;
        this.unlockStageTemp = 60;

        this.timeRebornCountDown = 3f;

        this.levelScale = 1f;

        this.contentVerion = "";

        this.starToUnlockDiscount = 0.5f;

        // DateTime.MinValue formatted as culture-dependent text.
        this.contentUpdateTime = new DateTime().ToString();
        this.testingAB = "";
    }
}
