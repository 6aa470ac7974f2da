using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's manager: the player's data, the current track and stage, the menus, and loading a
/// stage to play. UserData is kept in PlayerPrefs as JSON. Its track list holds, besides the
/// songs, the rate entry (index -1) and the get-more entry (index 9999) the stage list draws.
/// </summary>
public class GameUIManager : MonoBehaviour
{
    public static GameUIManager instance;
    public static UserData UserData;
    public static GameConfig GameConfig => UserData != null ? UserData.gameConfig : null;
    public static Track curTrack;
    public static Stage curStage;
    public static StageViewSnap curStageView;
    public static CharacterView curCharView;
    public static MapView curMapView;
    public static GameStatus GameStatus;
    public static bool easyMode;
    public static AdsRewardedHelper AdsRewarded;
    public static int installVersion;
    public static double lastHoursAgo;

    public static int totalStars => UserData.stages.Sum(x => x.rank);
    public static TimeSpan timeSpanFromFirstOpen => DateTime.Now - new DateTime(UserData.firstTimeOpen);

    const string userDataKey = "UserData";

    public GameObject touchPanel;
    public UIAnimation menuTop;
    public UIAnimation menuInGame;
    public UIAnimation menuPause;
    public UIAnimation stagesCanvas;
    public Transform loadStageCanvas;
    public GameObject gamePlayCanvas;
    public UIIAP popupIAP;
    public UIMesBox popupMesBox;
    public UIGameOver popupGameOver;
    public ToastPerfect toastPerfectPrefab;
    public MusicController musicController;
    public GiftHelper gift;
    public UIButtonRestore restoreButton;
    public Text languageText;

    void Awake()
    {
        instance = this;
        ToastPerfect.instance = toastPerfectPrefab;
        LoadUserData();
    }

    void Start()
    {
        installVersion = PlayerPrefs.GetInt("installVersion", GameHelper.instance.buildVersion);
        PlayerPrefs.SetInt("installVersion", installVersion);
        GameStatus = GameStatus.MENU;
        LocalizationHelper.localizationText = languageText;
        LocalizationHelper.UpdateView();
        ReloadListViews();
        LifeCountdownHelper.instance.StartUpdate();
        gift.CheckToShow();
        restoreButton.OnRestore += OnRestore;
        CheckNotifications();
        StartCoroutine(FetchRemoteConfig());
    }

    static void CheckNotifications()
    {
        NotifiHelper.CheckNotifiData(notifications => UILog.Log("[GameUIManager] Notifications: " + notifications.Count));
    }

    /// <summary>
    /// Firebase's check and initialisation, then the remote config: each value found replaces
    /// the GameConfig field of its name, and its testingAB is the player's A/B group.
    /// </summary>
    IEnumerator FetchRemoteConfig()
    {
        while (FirebaseHelper.Status == FirebaseStatus.Checking)
        {
            yield return null;
        }
        yield return FirebaseHelper.DoCheckStatus(true, true);
        FirebaseHelper.FetchRemoteData(status =>
        {
            UILog.Log("[GameUIManager] Remote config: " + status);
            if (status == FirebaseStatus.Completed)
            {
                ApplyRemoteConfig();
                UserData.ABtesting = GameConfig.testingAB;
                FirebaseHelper.UserABTesting(UserData.ABtesting);
                SaveUserData(false, false);
            }
        }, TimeSpan.FromHours(GameConfig.checkPerHour));
    }

    static void ApplyRemoteConfig()
    {
        foreach (var field in typeof(GameConfig).GetFields())
        {
            string value = FirebaseHelper.RemoteGetValueString(field.Name);
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }
            if (field.FieldType == typeof(int))
            {
                field.SetValue(GameConfig, FirebaseHelper.RemoteGetValueInt(field.Name));
            }
            else if (field.FieldType == typeof(float))
            {
                field.SetValue(GameConfig, FirebaseHelper.RemoteGetValueFloat(field.Name));
            }
            else if (field.FieldType == typeof(string))
            {
                field.SetValue(GameConfig, value);
            }
        }
    }

    /// <summary>
    /// A restored purchase: no ads, or VIP.
    /// </summary>
    public void OnRestore(string productId)
    {
        UILog.Log("[GameUIManager] Restored: " + productId);
        UserData.removedAds |= productId == "removeads";
        UserData.vip |= productId == "vip";
        SaveUserData(false, false);
    }

    /// <summary>
    /// The player's data from the cloud save, when there is one.
    /// </summary>
    public void LoadCloudData()
    {
        GooglePlayGamesHelper.instance.LoadGameData<UserData>((status, data) =>
        {
            UILog.Log("[GameUIManager] LoadGameData: " + status);
            if (data != null)
            {
                UserData = data;
                SaveUserData(false, true);
            }
        });
    }

    /// <summary>
    /// Leaving the game stops the lives countdown and saves; coming back counts the time away.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            LifeCountdownHelper.instance.StopUpdate();
            SaveUserData(false, false);
            GiftHelper.SetNotifiGift();
            NotifiHelper.SetReminder();
            NotifiHelper.SetLivesIsFull(LifeCountdownHelper.secondsToMaxLife);
        }
        else
        {
            LifeCountdownHelper.instance.StartUpdate();
            CheckNotifications();
        }
    }

    static void LoadUserData()
    {
        string json = PlayerPrefs.GetString(userDataKey, "");
        bool firstOpen = string.IsNullOrEmpty(json);
        UserData = firstOpen ? new UserData() : JsonUtility.FromJson<UserData>(json);
        lastHoursAgo = (DateTime.Now - DateTime.Parse(UserData.updateTime)).TotalHours;
        UserData.totalOpen++;
        if (firstOpen)
        {
            UserData.tracks.AddRange(JsonUtility.FromJson<GameContentData>(Resources.Load<TextAsset>("content").text).tracks);
        }
        UpdateStageList();
    }

    public static void SaveUserData(bool toCloud, bool reloadList)
    {
        PlayerPrefs.SetString(userDataKey, JsonUtility.ToJson(UserData));
        PlayerPrefs.Save();
        if (toCloud && GooglePlayGamesHelper.instance != null)
        {
            GooglePlayGamesHelper.instance.SaveGameData<UserData>(status => UILog.Log("[GameUIManager] SaveGameData: " + status), UserData);
        }
        if (reloadList)
        {
            ReloadStageListView();
        }
    }

    /// <summary>
    /// A song's stage has its id; the rate and get-more entries, with no id, go by index.
    /// </summary>
    public static Stage GetStage(Track track)
    {
        return UserData.stages.FirstOrDefault(x => string.IsNullOrEmpty(track.id) ? string.IsNullOrEmpty(x.id) && x.index == track.index : x.id == track.id);
    }

    public static void UpdateTrackData(Track track)
    {
        int i = UserData.tracks.FindIndex(x => x.id == track.id);
        if (i >= 0)
        {
            UserData.tracks[i] = track;
        }
    }

    public static void UpdateStageData(Stage stage)
    {
        int i = UserData.stages.FindIndex(x => x.id == stage.id);
        if (i >= 0)
        {
            UserData.stages[i] = stage;
        }
    }

    /// <summary>
    /// The tracks in index order; each caller goes on with UpdateStageList, which saves.
    /// </summary>
    public static void UpdateTrackList()
    {
        UserData.tracks = UserData.tracks.OrderBy(x => x.index).ToList();
    }

    /// <summary>
    /// Every track gets its stage, numbered by the track's place in the list.
    /// </summary>
    public static void UpdateStageList()
    {
        var tracks = UserData.tracks.OrderBy(x => x.index).ToList();
        for (int i = 0; i < tracks.Count; i++)
        {
            var stage = GetStage(tracks[i]);
            if (stage == null)
            {
                stage = new Stage { id = tracks[i].id };
                UserData.stages.Add(stage);
            }
            stage.numb = i;
            stage.index = tracks[i].index;
        }
        UserData.stages = UserData.stages.OrderBy(x => x.index).ToList();
        SaveUserData(false, false);
    }

    public static void ReloadStageListView()
    {
        StageListView.instance.FillData(true, null);
    }

    /// <summary>
    /// The score of a tap that far from its turn: pointBonus's first range that holds it, else 0.
    /// A score of 1 is a perfect.
    /// </summary>
    public static int GetBonusByRange(float distance)
    {
        var bonus = GameConfig.pointBonus.FirstOrDefault(x => distance <= x.range);
        return bonus != null ? bonus.score : 0;
    }

    /// <summary>
    /// minTimePerNoteLevel of the pointStar section that the progress (0 to 100) lies in.
    /// </summary>
    public static float GetTimeLevelPerStarPoint(float progress)
    {
        for (int i = 0; i < GameConfig.pointStar.Length && i < GameConfig.minTimePerNoteLevel.Length; i++)
        {
            if (progress < GameConfig.pointStar[i])
            {
                return GameConfig.minTimePerNoteLevel[i];
            }
        }
        return GameConfig.minTimePerNoteLevel.LastOrDefault();
    }

    public static int GetMapOffsetAppear()
    {
        return GameConfig.mapOffsetAppear;
    }

    /// <summary>
    /// Plays the focused track's song as a preview.
    /// </summary>
    public static void LoadAudioClip(Action onDone)
    {
        if (curTrack != null && !string.IsNullOrEmpty(curTrack.id))
        {
            instance.StartCoroutine(instance.LoadTrackAudio(curTrack, clip =>
            {
                if (clip != null && GameStatus == GameStatus.MENU)
                {
                    MusicController.Init(onDone, clip);
                }
            }));
        }
    }

    IEnumerator LoadTrackAudio(Track track, Action<AudioClip> onLoad)
    {
        AudioClip clip = null;
        if (string.IsNullOrEmpty(track.urlAudio))
        {
            yield return musicController.DoLoadAudioClip((progress, c) => clip = c, "tracks/" + track.id);
        }
        else
        {
            yield return WWWHelper.DoLoadFile<AudioClip>((s, c) => clip = c, track.urlAudio, track.id + Path.GetExtension(track.urlAudio));
        }
        onLoad(clip);
    }

    IEnumerator LoadTrackNotes(Track track, Action<List<NoteData>> onLoad)
    {
        List<NoteData> notes = null;
        if (string.IsNullOrEmpty(track.urlMidi))
        {
            yield return MidiHelper.DoLoadMidi((s, n) => notes = n, $"tracks/{track.id}.mid", track.midiType);
        }
        else
        {
            yield return WWWHelper.DoLoadFile<byte[]>((s, bytes) =>
            {
                if (s == (int)LoadStatus.Success)
                {
                    if (track.midiType == (int)MidiHelper.MidiType.Default)
                    {
                        MidiHelper.GetNotesDefault(n => notes = n, track.midiType, bytes);
                    }
                    else
                    {
                        MidiHelper.GetNotesByAma(n => notes = n, track.midiType, bytes);
                    }
                }
            }, track.urlMidi, track.id + ".mid");
        }
        onLoad(notes);
    }

    public void LoadStage()
    {
        StartCoroutine(DoLoadStage());
    }

    IEnumerator DoLoadStage()
    {
        GameStatus = GameStatus.LOADING;
        UserData.lastPlayStage = curStage.numb;
        UserData.lastPlayStageId = curStage.id;
        MusicController.Stop(null, false, 0.25f);

        List<NoteData> notes = null;
        AudioClip clip = null;
        yield return LoadTrackNotes(curTrack, n => notes = n);
        yield return LoadTrackAudio(curTrack, c => clip = c);
        bool built = false;
        if (notes != null && notes.Count > 0 && clip != null)
        {
            bool songLoaded = false;
            MusicController.Init(() => songLoaded = true, clip, false);
            MapRegenaration.instance.Init(curMapView != null ? curMapView.data.id : "", curTrack.smoothCam);
            yield return MapRegenaration.Loading(notes, done => built = done);
            while (!songLoaded)
            {
                yield return null;
            }
        }
        if (!built)
        {
            AnalyticsHelper.LoadContentError("LoadStage");
            UIToast.ShowError(LocalizationHelper.Key("Oops") + "\n" + LocalizationHelper.Key("LoadFailed"));
            BackToMenu();
            yield break;
        }
        AnalyticsHelper.LoadContentDone("LoadStage");
        if (UILog.isDebugMode)
        {
            MapDataJSONHelper.Instance.GenarationMapDataToJSON(MapRegenaration.instance.playerActionQueue);
        }

        var player = MapRegenaration.instance.player;
        player.InitCharacter();
        player.EnableTouch(true);
        touchPanel.SetActive(true);
        loadStageCanvas.gameObject.SetActive(false);
        gamePlayCanvas.SetActive(true);
        GameStatus = GameStatus.PLAYING;
    }

    /// <summary>
    /// Loads more songs through the content service; new ones go after the last song.
    /// </summary>
    public void LoadMoreTracks()
    {
        AmaContentTools.Init((tracks, info) =>
        {
            UIToast.Hide();
            if (tracks == null)
            {
                UIToast.ShowError(LocalizationHelper.Key("Oops") + "\n" + info);
                return;
            }
            int index = UserData.tracks.Where(x => !string.IsNullOrEmpty(x.id)).Select(x => x.index).DefaultIfEmpty(-1).Max();
            foreach (var track in tracks.Where(t => !UserData.tracks.Any(x => x.id == t.id)))
            {
                track.index = ++index;
                UserData.tracks.Add(track);
            }
            UpdateTrackList();
            UpdateStageList();
            ReloadStageListView();
        });
    }

    /// <summary>
    /// Back from a run (or a failed load) to the stage list. A run left from the pause menu ends:
    /// the player is put away (its on-road check stops) until the next map is built.
    /// </summary>
    public void BackToMenu()
    {
        GameStatus = GameStatus.MENU;
        MapRegenaration.instance.player.gameObject.SetActive(false);
        TouchPanelEventScript.isPause = false;
        touchPanel.SetActive(false);
        loadStageCanvas.gameObject.SetActive(false);
        menuInGame.Hide();
        menuPause.Hide();
        menuTop.Show();
        stagesCanvas.Show();
        ReloadListViews();
        gift.CheckToShow();
    }

    /// <summary>
    /// A rewarded video opens the current stage for GameConfig.unlockStageTemp minutes.
    /// </summary>
    public void UnlockStageByVideo()
    {
        AdsRewarded.Show(() =>
        {
            curStage.unlockTemp = DateTime.Now.AddMinutes(GameConfig.unlockStageTemp).Ticks;
            SaveUserData(false, false);
            UIMesBox.Hide(null);
            curStageView.FillData();
        }, "UnlockStage");
    }

    /// <summary>
    /// The admin tools open the stage editor on the focused stage.
    /// </summary>
    public void ShowStageEdit()
    {
        UIStageEdit.Show(curTrack, curStage);
    }

    /// <summary>
    /// The language button: the next language, and the lists drawn again in it.
    /// </summary>
    public void NextLanguage()
    {
        LocalizationHelper.NextLanguage();
        ReloadListViews();
    }

    /// <summary>
    /// The stage, character and map lists drawn from the saved data: what the stars unlock.
    /// </summary>
    static void ReloadListViews()
    {
        ReloadStageListView();
        CharacterListView.instance.FillData();
        MapListView.instance.FillData();
    }

    /// <summary>
    /// Pauses the run; during a jump the pause waits for the landing (PlayerController.Jump).
    /// </summary>
    public void GamePause()
    {
        var player = MapRegenaration.instance.player;
        if (!player.isStart || player.isPause)
        {
            return;
        }
        if (player.character.isJumping)
        {
            player.waitForPause = true;
            return;
        }
        player.Pause();
        TouchPanelEventScript.isPause = true;
        GameStatus = GameStatus.PAUSE;
        menuPause.Show();
    }

    public void GameResume()
    {
        menuPause.Hide();
        TouchPanelEventScript.isPause = false;
        MapRegenaration.instance.player.Resume();
        GameStatus = GameStatus.PLAYING;
    }
}
