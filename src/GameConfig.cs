/*
 * Game tuning settings with defaults, extending RemoteConfig with stage, scoring, road and camera
 * parameters plus an admin list. The base constructor runs first, then this one assigns its own
 * defaults; fields marked NonSerialized hold runtime-only flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameConfig : RemoteConfig
{
    public string appIdAndroid;

    public string lastCheck;
    /// <summary>
    /// Hides RemoteConfig.contentUpdateTime with a field of the same name, so code typed as
    /// RemoteConfig reads the base value while this constructor sets only this one.
    /// </summary>
    public string contentUpdateTime;

    public int checkPerHour;
    public int countDieToRate;

    public int discountInHours;
    /// <summary>
    /// Not assigned by the constructor, so it starts at 0.
    /// </summary>
    public int discountEndDayOfWeek;

    public int starToUnlockNewStage;

    public int pointSaveDafault;
    public int[] pointSave;

    public int[] pointStar;
    public int[] coinOnStar;

    public int[] cameraBehaviour;

    public float minPlayerSpeed;

    public int[] minTimePerNoteLevel;

    public PointBonus[] pointBonus;

    public int unlockDefault;

    public int mapOffsetAppear;

    public int correctRoadRate;
    public int[] smallRoadRatePerStar;
    public float minDistanceForSmallRoad;

    public int[] jumpRatePerStar;

    public GameConfig()
    {
        this.appIdAndroid = "";
        
        // new DateTime() is DateTime.MinValue, so lastCheck starts as the earliest date, formatted
        // in the current culture.
        this.lastCheck = new DateTime().ToString();
        this.contentUpdateTime = "10/15/2018";
        this.checkPerHour = 12;
        
        this.countDieToRate = 20;

        this.discountInHours = 48;

        this.starToUnlockNewStage = 2;

        this.pointSaveDafault = 30;
        // Each int array assigned here holds three entries.
        this.pointSave = new int[] { 0, 30, 60 };

        this.pointStar = new int[] { 30, 60, 100 };
        this.coinOnStar = new int[] { 10, 30, 50 };

        this.cameraBehaviour = new int[] {0,1, 2 };

        this.minPlayerSpeed = 0.1f;

        this.minTimePerNoteLevel = new int[] { 50, 85, 100 };

        // Starts with one PointBonus carrying that class's own defaults.
        this.pointBonus = new PointBonus[] { new PointBonus() };

        this.unlockDefault = 1;

        this.mapOffsetAppear = 15;

        this.correctRoadRate = 20;
        this.smallRoadRatePerStar = new int[] { 10, 6, 3 };
        this.minDistanceForSmallRoad = 3f;

        this.jumpRatePerStar = new int[] { 1, 1, 1 };

        // The admin list is filled with a fixed set of addresses.
        this.admin = new List<string>(){"admin01@mail.example",
            "admin02@mail.example",
            "admin03@mail.example",
            "admin04@mail.example",
            "admin05@mail.example",
            "admin06@mail.example",
            "admin07@mail.example",
            "admin08@mail.example",
            "admin09@mail.example",
            "admin10@mail.example",
            "admin11@mail.example",
            "admin12@mail.example",
            "admin13@mail.example",
            "admin14@mail.example",
            "admin15@mail.example",
            "admin16@mail.example",
            "admin17@mail.example"
        };
    }

    public List<string> admin;

    /// <summary>
    /// Excluded from serialization, so saved data never carries these flags.
    /// </summary>
    [NonSerialized]
    public bool showRemoveAdsButton;
    [NonSerialized]
    public bool showVIPButton;
}
