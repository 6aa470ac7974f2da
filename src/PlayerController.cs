/*
 * Drives the player avatar through a rhythm track. It waits for taps, or fires them itself in auto
 * play, and turns the avatar toward each upcoming map point while scoring each tap by its distance
 * to that point. The run ends when a periodic point test finds the avatar off the road or on the
 * finish map. Update moves the avatar every frame while a run is started, PlayerActionInTouch
 * consumes actions from MapRegenaration one at a time, and CheckRaycastWhileMovement runs
 * alongside and calls Die. EnableTouch must run first to place the avatar and load actions, and
 * StartGameAfterMusic then aligns the music with elapsedTime before StartGame begins the run.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds run state as a mix of inspector settings, flags read by other components, and private
/// counters that EnableTouch restores from the last star save point.
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// When true, Update triggers each action itself at its scheduled time, and MovementUpdate
    /// steers straight at the next point instead of using the correction blend.
    /// </summary>
    public bool isAutoPlay;
    [HideInInspector]
    public bool isStart;
    [HideInInspector]
    public bool isCanTouch;
    [HideInInspector]
    public bool isHighScore;
    [HideInInspector]
    public bool isPause;
    [HideInInspector]
    public bool isCompleted;
    /// <summary>
    /// Seconds passed to the character death animation; trail cleanup and the music stop callback
    /// wait this long too.
    /// </summary>
    public float timeDelayDie;
    [HideInInspector]
    public string[] perfectMesList;

    [Header("Light Settings")]
    public DynamicLight2D.DynamicLight dynLight;
    public Transform dynLightTransform;

    [HideInInspector]
    public int characterIndex;
    /// <summary>
    /// Static, so shared across instances; filled once from CharacterListView on enable and indexed
    /// by characterIndex.
    /// </summary>
    public static List<GameObject> allCharacters;
    public static List<PlayerTrail> allTrails;
    [HideInInspector]
    public ZenCharacter character;

    /// <summary>
    /// Only isJump is copied into lastAction, and Die uses it to decide whether the avatar keeps
    /// moving briefly.
    /// </summary>
    [HideInInspector]
    public PlayerState lastAction;
    [HideInInspector]
    public PlayerState currAction;
    /// <summary>
    /// The upcoming turn or jump point; null when MapRegenaration has no more actions.
    /// </summary>
    [HideInInspector]
    public PlayerState nextAction;

    /// <summary>
    /// Movement rate multiplier; distance per second is speed * 60, and the jump and animation
    /// timings are derived from it.
    /// </summary>
    [Header("Character Settings")]    
    [HideInInspector] public float speed = 1f;    
    
    /// <summary>
    /// Sum of bonus points from GetBonusByRange; the Saving twins hold the values at the last star
    /// and are copied back by EnableTouch.
    /// </summary>
    private int perfectCount;
    private int perfectCountSaving;
    /// <summary>
    /// Stars collected this run; it indexes save points, deltaLevels and pointStar, and becomes 3
    /// on reaching the finish.
    /// </summary>
    private int star;
    private int scoreSaving;
    private int checkRaycastCount;
    private int actionCount;
    private int actionCountSaving;

    /// <summary>
    /// Early in a song (process below 20), taps further than this from the next point are ignored
    /// unless that point is a star.
    /// </summary>
    private float minDistanceForTouch = 4f;

    [HideInInspector]
    public bool moveEfxOnlyPerfect = true;
    /// <summary>
    /// Offset kept between the avatar and the light transform after every move.
    /// </summary>
    public Vector3 dynLightPoint = new Vector3(3f, 6f, 0f);


    [HideInInspector]
    public int savePointAtStar;
    [HideInInspector]
    public int mapCount;

    /// <summary>
    /// Song time of the run in seconds, advanced only in MovementUpdate and set from a save point's
    /// atTime on respawn.
    /// </summary>
    private float elapsedTime;
    private float totalTime;
    /// <summary>
    /// Percent of the song reached, clamped to 0..100 and shown on the checkpoint slider.
    /// </summary>
    private float process;
    private float perfectRate;
    /// <summary>
    /// Auto play countdown; it is set to 0.2 when the next action is due, so PlayerActionInTouch
    /// runs on that frame and not again until the condition holds once more.
    /// </summary>
    private float delayAuto;

    private List<PlayerTrail> currTrails;

    private Coroutine checkingAliveCoroutine;
    private Vector3 currentVelocity;


    private MapChild lastMapChild;
    private bool waitForDie;

    [HideInInspector]
    public bool waitForPause;
    public bool isShowToastPerfect = true;
    /// <summary>
    /// Offsets of close taps against their scheduled times; Die averages them into
    /// autoLatencyForUser for the next start.
    /// </summary>
    public List<float> tapOffsetList;
    public float autoLatencyForUser;
    /// <summary>
    /// Only taps closer than this distance to the target point count toward the latency average.
    /// </summary>
    public float autoLatencyBound = 0.35f;

    private float delayEfxSpawn = 0.025f;
    private float delayMoveObjSpawn = 0.05f;

    private void Awake()
    {
        currAction = new PlayerState();
        lastAction = new PlayerState();
        currTrails = new List<PlayerTrail>();
        tapOffsetList = new List<float>();
        ToastPerfect.Show("", 0);
    }
    private void OnEnable()
    {
        // Copies the prefab lists only when the static list is still empty and the list view has
        // them, so later enables keep the existing lists.
        if (allCharacters == null || !allCharacters.Any())
        {
            if (CharacterListView.playerList != null && CharacterListView.playerList.Any())
            {
                allCharacters = CharacterListView.playerList;
                allTrails = CharacterListView.trailList;
            }
        }
        perfectMesList = new string[]
        {
            LocalizationHelper.Key("perfectMesList_0"),
            LocalizationHelper.Key("perfectMesList_1"),
            LocalizationHelper.Key("perfectMesList_2"),
            LocalizationHelper.Key("perfectMesList_3"),
            LocalizationHelper.Key("perfectMesList_4"),
        };
    }

    private void OnDisable()
    {
        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    /// <summary>
    /// Rebuilds the avatar for the character chosen in CharacterListView; pools are swapped only
    /// when the selection changed, so re-initialising the same character reuses its pools.
    /// </summary>
    public void InitCharacter()
    {
        int selectedCharacter = CharacterListView.charaterIndex;
        if (character != null)
        {
            // Trails attached to the old avatar are killed before recycling, so none outlive it.
            foreach(PlayerTrail t in currTrails)
            {
                t.Kill(true);
            }
            currTrails.Clear();

            character.gameObject.Recycle();
            allTrails[characterIndex].RecycleAll<PlayerTrail>();

            if (characterIndex != selectedCharacter)
            {
                // The old character's pool is removed, and the new one gets one avatar and five
                // trail instances.
                ObjectPool.RemovePooledByName(allCharacters[characterIndex].name);
                
                characterIndex = selectedCharacter;

                allCharacters[characterIndex].CreatePool(1);
                allTrails[characterIndex].CreatePool<PlayerTrail>(5);
            }
        }
        else
        {
            characterIndex = selectedCharacter;

            allCharacters[characterIndex].CreatePool(1);
            allTrails[characterIndex].CreatePool<PlayerTrail>(5);
        }

        characterIndex = selectedCharacter;

        character = allCharacters[characterIndex].Spawn().GetComponent<ZenCharacter>();
        character.transform.SetParent(this.transform);
        CheckParticleCollision();

        // The animation plays once per jump: with speed 1 the divisor is 60, so a jumpDistance of
        // 2.5 gives (2.5 + 0.5) / 60 = 0.05 s and an animation speed of 20.
        float totalJumptime = (MidiToGame.jumpDistance + 0.5f) / (speed * 60);
        character.SetAnimationSpeed(1 / totalJumptime);
    }

    void Update()
    {
        // waitForDie keeps the avatar moving for the short window that Die opens after a death
        // outside a jump.
        if ((isStart && !isPause) || waitForDie)
        {
            if (isAutoPlay)
            {
                // Fires once elapsedTime is within 0.02 s of the action time or past it; for
                // example, atTime 10.00 triggers from elapsedTime 9.99 on.
                if (nextAction != null && elapsedTime - nextAction.atTime > -0.02)
                {
                    delayAuto = 0.2f;
                }
                if (delayAuto >= 0.2f)
                {
                    PlayerActionInTouch();
                }
                delayAuto -= Time.deltaTime;
               
            }
            MovementUpdate();
        }
        // Counts down the respawn debounce used by EnableTouch, even when no run is active.
        rebornDelayTime -= Time.deltaTime;
    }

    public void TouchHandle()
    {
        
        // Touches are dropped and the panel hidden while the parent object is inactive.
        if (!transform.parent.gameObject.activeSelf)
        {
            GameUIManager.instance.touchPanel.SetActive(false);
            return;
        }
        if(!isAutoPlay)
        {
            PlayerActionInTouch();
        } else if(!isStart && isCanTouch)
        {
            // In auto play a tap only starts the run; later actions come from Update.
            StartCoroutine(StartGameAfterMusic());
            
        }

    }

    private void PlayerActionInTouch()
    {
        // Taps during map loading, during the start delay, or while paused are ignored.
        if (MapRegenaration.instance.isLoading || !isCanTouch || isPause)
        {
            return;
        }

        if (!isStart)
        {
            StartCoroutine(StartGameAfterMusic());
            return;
        }

        // Taps in the first 0.2 s of song time, and taps with no action left, do nothing; straight
        // segments below MapType.UP that are not jumps are also skipped.
        if (elapsedTime > 0.2f && nextAction != null)
        {
            if (nextAction.mapType >= MapType.UP || nextAction.isJump)
            {
                // Each accepted tap restarts the steering correction blend in MovementUpdate.
                elapsedToCorrectRoad = 0;

                Vector3 nextPoint = nextAction.point;
                float distanceToNextPoint = (nextPoint - transform.position).magnitude;
                if (process < 20f && distanceToNextPoint > minDistanceForTouch && !nextAction.isStar)
                {
                    return;
                }


                // The bonus depends on how close the avatar is to the target point; a point of 1
                // takes the perfect effect path below.
                int point = GameUIManager.GetBonusByRange(distanceToNextPoint);
                GameUIManager.UserData.totalPerfect += point;
                perfectCount += point;


                // Captured before currAction is overwritten, so the camera cut reflects the
                // segment just finished.
                bool isCutCamera = currAction.isCamera;
                if(distanceToNextPoint <= autoLatencyBound)
                {
                    tapOffsetList.Add(elapsedTime - nextAction.atTime);
                }
                    
                currAction.mapType = nextAction.mapType;
                currAction.isJump = nextAction.isJump;
                currAction.isStar = nextAction.isStar;
                // The current position, not the ideal point, becomes the new segment's start, so
                // tap error carries into the direction computed in MovementUpdate.
                currAction.point = transform.position;
                currAction.isCamera = nextAction.isCamera;
                lastAction.isJump = currAction.isJump;

                if (currAction.isJump)
                {
                    Jump(0.3f);
                }

                if (currAction.isStar)
                {
                    MapRegenaration.SpawnStarEfx(delayEfxSpawn, nextPoint);

                    // A star is a save point: the counts and score at this moment are what
                    // EnableTouch restores after a death.
                    perfectCountSaving = perfectCount;
                    actionCountSaving = actionCount;
                    scoreSaving = currentScore;
                    // A star is counted only when its point is not more than one unit below the
                    // avatar.
                    if (nextPoint.y - transform.position.y > -1)
                    {
                        MapRegenaration.SpawnObjMoveEfx(delayEfxSpawn, star);
                        star++;

                        // Shrinks the correction window with each star: with maxTimeToCorrect 1
                        // and a deltaLevels entry of 200, the window is 1 - 1 * 200 * 0.001 = 0.8
                        // s.
                        float secondsBeforeCorrect = maxTimeToCorrect - maxTimeToCorrect * deltaLevels[Mathf.Clamp(star, 0, deltaLevels.Length-1)] * 0.001f;
                        timeToCorrentRoad = secondsBeforeCorrect;
                    }
                }
                else if (point == 1)
                {
                    BGColorHelper.EmitParticle(MapRegenaration.instance.particleStarEmit + perfectCount*2);
                    MapRegenaration.SpawnEfxOnMoving(delayEfxSpawn, nextPoint, true);
                    MapRegenaration.SpawnObjMoveEfx(delayEfxSpawn, -1);
                }
                else
                {
                    MapRegenaration.SpawnEfxOnMoving(delayEfxSpawn, nextPoint, false);
                    if (distanceToNextPoint < 1 && !moveEfxOnlyPerfect)
                    {
                        MapRegenaration.SpawnObjMoveEfx(delayMoveObjSpawn, -1);
                    }
                }

                BGColorHelper.GoToNextColor(currAction.isJump);

                // Progress and perfect rate are refreshed half a second later through a coroutine
                // on this component.
                DelayedCall(0.5f, () =>
                {
                    CheckPerfect();
                });

                SetPerfectRank(point);

                if (GameLevelHelper.Active)
                {
                    // Splits the song into whole steps 0..7: at 60 s of a 120 s song, floor(60 * 7
                    // / 120) = 3. Because the value is whole, the >= 1.75 test passes from step 2.
                    float currentProcess = Mathf.FloorToInt(elapsedTime * 7 / totalTime);
                    float preTime = (8 - smoothCameraLevel) * 0.5f;
                    float time = smoothCameraLevel == 1 ? 1 : 2;

                    // With smoothCameraLevel 1 this is 4 * 0.8 + 0.6 = 3.8, so the clamps below
                    // keep the zoom within [3.8, 4]; at step 2, 6 - 3 = 3 is raised to 3.8.
                    float minZoomTo = (5 - smoothCameraLevel) * 0.8f + 0.6f;

                    if (currentProcess >= 1.75)
                    {
                        // The zoom chance grows with progress: at step 2 with an offset of 0.6,
                        // ratio is drawn from [0, 18] and must be at most 2.6.
                        float ratio = UnityEngine.Random.Range(0f, 20f - currentProcess);
                        float offsetLowZoom = GameUIManager.easyMode ? 0.075f * (GameUIManager.curTrack.level - 1) : 0.6f * smoothCameraLevel;
                        if (ratio <= (currentProcess + offsetLowZoom))
                        {
                            CameraFollow.instance.SetZoom(Mathf.Clamp(6 - (currentProcess * 1.5f), minZoomTo, 4), false);
                        }
                    }

                    if (isCutCamera)
                    {
                        // Rotation is ±45 degrees, multiplied by time once the step passes
                        // preTime; with smoothCameraLevel 2, preTime is 3 and time is 2, so from
                        // step 4 it becomes ±90.
                        float v = 45 * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) * (currentProcess <= preTime ? 1 : time);
                        CameraFollow.instance.SetRotate(v, Mathf.Clamp(6 - (currentProcess * 1.5f), minZoomTo, 4));
                    }
                }

                else
                {
                    // In this branch zoom and rotation change together through Change, under the
                    // same progress and chance tests, and isCutCamera is not used.
                    float currentProcess = Mathf.FloorToInt(elapsedTime * 7 / totalTime);
                    float ratio = UnityEngine.Random.Range(0f, 20f - currentProcess);
                    
                    float preTime = (8 - smoothCameraLevel) * 0.5f;
                    float time = smoothCameraLevel == 1 ? 1 : 2;

                    float minZoomTo = (5 - smoothCameraLevel) * 0.8f + 0.6f;


                    if (currentProcess >= 1.75)
                    {
                        float offsetLowZoom = GameUIManager.easyMode ? 0.075f * (GameUIManager.curTrack.level - 1) : 0.6f * smoothCameraLevel;

                        float v = 45 * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1) * (currentProcess <= preTime ? 1 : time);

                        if (ratio <= (currentProcess + offsetLowZoom))
                        {
                            CameraFollow.instance.Change(Mathf.Clamp(6 - (currentProcess * 1.5f), minZoomTo, 4), v);
                        }
                    }
                }

                // Advances to the following action; mapCount follows its index.
                nextAction = MapRegenaration.GetNextAction();
                Vector3 nextVelocity = Vector3.zero;
                if (nextAction != null)
                {
                    nextVelocity = nextAction.point - currAction.point;
                    mapCount = nextAction.index;
                }
                else
                {
                    MapChild enderMap = MapRegenaration.instance.GetEnd();
                    if (enderMap != null)
                    {
                        // With no action left, the avatar faces the end map.
                        nextVelocity = (enderMap.transform.position - currAction.point).normalized;
                    }
                }

                // Subtracting 90 makes a straight-up direction 0 degrees: (0, 1) gives atan2 = 90,
                // so the angle is 0.
                float angle = Mathf.Atan2(nextVelocity.y, nextVelocity.x) * Mathf.Rad2Deg - 90;
                character.SetDirector(angle);
            }
        }
    }

    /// <summary>
    /// Starts a run with music and movement lined up by the summed latency; taps stay blocked until
    /// it finishes or aborts.
    /// </summary>
    IEnumerator StartGameAfterMusic()
    {
        // With no lives and no VIP, CheckCanPlay shows the purchase popup and nothing starts.
        if (!CheckCanPlay())
        {
            yield break;
        }
        if (tapOffsetList != null)
        {
            tapOffsetList.Clear();
        }

        isCanTouch = false;

        // Includes autoLatencyForUser, the average tap offset stored by the previous death.
        float totalLatency = MusicController.latency + MusicController.latencyExtend + autoLatencyForUser;        
        var wait0dot1s = new WaitForSeconds(0.1f);

        character.Move();        

        // Negative latency: the run starts first, and the music starts once song time has moved
        // past the latency. For example, -0.3 at elapsedTime 0 waits until elapsedTime reaches
        // 0.3, then plays from there.
        if(totalLatency < 0)
        {
            isStart = true;
            isCanTouch = true;
            StartGame();
            while (elapsedTime + totalLatency < 0)
            {
                yield return wait0dot1s;
            }
            MusicController.Play(elapsedTime);
        }
        else
        {
            // Positive latency: music plays from elapsedTime, and the run starts once the music is
            // that far ahead. elapsedTime stays still meanwhile because isStart is false; latency
            // 0.2 at elapsedTime 10 starts the run when TimeReal reaches 10.2.
            MusicController.Play(elapsedTime);

            while (MusicController.TimeReal < elapsedTime + totalLatency)
            {
                // If playback stops during the wait, the start is abandoned and taps are allowed
                // again.
                if (!MusicController.IsRealPlaying)
                {
                    isStart = false;
                    isCanTouch = true;
                    yield break;
                }
                yield return wait0dot1s;
            }
            if (MusicController.IsRealPlaying)
            {
                isStart = true;
                isCanTouch = true;
                StartGame();
            }
        }
    }

    /// <summary>
    /// Begins a run: counts the play, spends a life, switches menus, spawns a trail and starts the
    /// coroutine that watches for falls.
    /// </summary>
    void StartGame()
    {
        process = Mathf.Clamp((elapsedTime * 100) / totalTime, 0, 100);
        AnalyticsHelper.LevelProgression(AnalyticsHelper.LevelProcess.level_start);
        AnalyticsHelper.LogTrack("Start", savePointAtStar, Mathf.FloorToInt(process), 0);
        ToastPerfect.Show("", 0);

        GameUIManager.curStage.totalPlay++;
        GameUIManager.UserData.totalStart++;
        LifeCountdownHelper.ReduceLife();
        GameUIManager.instance.menuTop.Hide();
        GameUIManager.instance.menuInGame.Show();

        checkRaycastCount = 0;

        SpawnTrail();
        isPause = false;
        isCompleted = false;
        waitForDie = false;
        checkingAliveCoroutine = StartCoroutine(CheckRaycastWhileMovement());

        // The correction window comes from the track setting reduced by deltaLevels at the current
        // star; a non-positive result falls back to 1 s.
        maxTimeToCorrect = GameLevelHelper.GetAutoCorrect(GameUIManager.curTrack.index);

        elapsedToCorrectRoad = 0;
        deltaLevels = GameLevelHelper.GetDeltaLevels();
        float secondsBeforeCorrect = maxTimeToCorrect - maxTimeToCorrect * deltaLevels[Mathf.Clamp(star, 0, deltaLevels.Length - 1)] * 0.001f;
        if(secondsBeforeCorrect <= 0)
        {
            secondsBeforeCorrect = 1;
        }
        timeToCorrentRoad = secondsBeforeCorrect;
    }

    /// <summary>
    /// Ends the run, on a fall or at the finish, then reports results and shows the result screen
    /// after the music stops.
    /// </summary>
    void Die()
    {
        // Stores the average offset of close taps, so the next StartGameAfterMusic shifts its
        // timing by it.
        if(tapOffsetList.Count > 0)
        {
            autoLatencyForUser = tapOffsetList.Average();
        }

        process = Mathf.Clamp((elapsedTime * 100) / totalTime, 0, 100);
        // Only a finished run may show 100 percent.
        if (!isCompleted)
        {
            if (process >= 100f)
            {
                process = 99f;
            }
        }

        try
        {
            // Progress cannot pass a checkpoint whose star was not collected. With no star it
            // stays one below realCheckpointProcess[0], and with at most one star one below [1].
            // If either lookup throws, star is set to 0.
            if (star <= 0 && process >= MapRegenaration.instance.realCheckpointProcess[0])
            {
                process = MapRegenaration.instance.realCheckpointProcess[0] - 1;
            }

            if (star <= 1 && process >= MapRegenaration.instance.realCheckpointProcess[1])
            {
                process = MapRegenaration.instance.realCheckpointProcess[1] - 1;
            }
        }
        catch (System.Exception ex)
        {
            star = 0;
            Debug.Log("PlayerController Die throw ex 1: " + ex.Message + " " + ex.StackTrace);
        }

        int starCount = star;
        savePointAtStar = starCount;

        float processTemp = process;

        try
        {
            // With stars, the reported progress is at least the star's configured point; star 2,
            // pointStar[1] of 60 and process 45 give 60. If the lookup throws, star is reset but
            // starCount keeps its value.
            processTemp = starCount <= 0 ? process : Mathf.Max(GameUIManager.GameConfig.pointStar[starCount - 1], process);
        }
        catch (System.Exception ex)
        {
            star = 0;
            Debug.Log("PlayerController Die throw ex 2: " + ex.Message + " " + ex.StackTrace);
        }

        CheckPerfect();
        UIToast.ShowLoading("", 5);
        ToastPerfect.Show("", 0);

        // The callback shakes the game canvas and the camera; the canvas position is reset to zero
        // in the delayed result step below.
        character.Die(isCompleted, timeDelayDie, () => {
            GameUIManager.instance.gamePlayCanvas.transform.DOShakePosition(1.5f, 1.5f, 10, 90);
            CameraFollow.instance.transform.DOShakePosition(1f, 1f, 10, 90, false, true);
        });
        // Trails are removed only after the death animation delay.
        DOVirtual.DelayedCall(timeDelayDie, () =>
        {
            foreach (PlayerTrail t in currTrails)
            {
                if(t != null)
                {
                    t.Kill(true);
                }
            }
            currTrails.Clear();
        });

        GameUIManager.instance.touchPanel.SetActive(false);

        // After a death outside a jump, Update keeps moving the avatar for 0.05 s, and then both
        // states are replaced with new objects.
        if (!lastAction.isJump)
        {
            waitForDie = true;
            DOVirtual.DelayedCall(0.05f, () =>
            {
                waitForDie = false;
                currAction = new PlayerState();
                lastAction = new PlayerState();
            });
        }

        // Keeps a reference to the dying state, so the result step still reads it after currAction
        // is replaced.
        PlayerState dieAction = currAction;
        MusicController.Stop(() =>
        {
            UIToast.Hide();
            DOVirtual.DelayedCall(1.5f, () =>
            {
                GameUIManager.instance.gamePlayCanvas.transform.localPosition = Vector3.zero;
                

                // Progress-weighted perfect rate: perfectRate 80 at processTemp 50 gives 40.
                int perfectPercent = (int)((perfectRate * processTemp) / 100);
                int gamePointInt = Mathf.FloorToInt(processTemp);
                float totalTimePlay = MusicController.TimeReal;
                string waysOfPlay = "normal";

                // Labels the death by segment type, checking small first, then jump, then camera.
                if (dieAction.isSmall)
                {
                    waysOfPlay = "small";
                }
                else if (dieAction.isJump)
                {
                    waysOfPlay = "jump";
                }
                else if (dieAction.isCamera)
                {
                    waysOfPlay = "camera";
                }
                else
                {
                    waysOfPlay = "normal";
                }

                // Three stars count as reaching the end and two as a pass; fewer are reported as a
                // fail only while the stage rank is below 2.
                if (starCount == 3)
                {
                    GameUIManager.curStage.totalPlayEnd++;
                    if (GameUIManager.curStage.rank != 3)
                    {
                        //no end
						if (GameUIManager.curStage.rank < 2)
                        {
                            AnalyticsHelper.FirstUnlock(3);
                        }
					}
                    else if (GameUIManager.curStage.rank == 3)
                    { //end
						AnalyticsHelper.MostPopulatedTrack();
					}

                    GameUIManager.UserData.totalEnd++;

                    AnalyticsHelper.LevelProgression(AnalyticsHelper.LevelProcess.level_end);
                    AnalyticsHelper.LogTrack("End", starCount, gamePointInt, perfectPercent);

                    FirebaseHelper.LogSong("song_end", starCount, gamePointInt, perfectPercent, currentScore, totalTimePlay);
                }
                else if (starCount == 2)
                {
                    GameUIManager.curStage.totalPlayPass++;
                    if(GameUIManager.curStage.rank < 2)
                    {
                        AnalyticsHelper.FirstUnlock(2);
                    }

                    GameUIManager.UserData.totalPass++;

                    AnalyticsHelper.LevelProgression(AnalyticsHelper.LevelProcess.level_complete);
                    AnalyticsHelper.LogTrack("Pass", starCount, gamePointInt, perfectPercent);

                    FirebaseHelper.LogSong("song_success", starCount, gamePointInt, perfectPercent, currentScore, totalTimePlay, waysOfPlay);
                }
                else
                {
                    if (GameUIManager.curStage.rank < 2)
                    {
                        //first fail
                        AnalyticsHelper.LevelProgression(AnalyticsHelper.LevelProcess.level_fail);
                        AnalyticsHelper.LogTrack("Fail", starCount, (int)processTemp, (int)(perfectRate * processTemp / 100));
                        FirebaseHelper.LogSong("song_fail", starCount, gamePointInt, perfectPercent, currentScore, totalTimePlay, waysOfPlay);
                        //Most Hard Stage
                        if (GameUIManager.curStage.totalPlay > 100) {
                            AnalyticsHelper.MostHardTrack(100);
                        } 
                        else if (GameUIManager.curStage.totalPlay > 50)
                        {
                            AnalyticsHelper.MostHardTrack(50);
                        }
                        else if (GameUIManager.curStage.totalPlay > 30)
                        {
                            AnalyticsHelper.MostHardTrack(30);
                        }
                        else if (GameUIManager.curStage.totalPlay > 20)
                        {
                            AnalyticsHelper.MostHardTrack(20);
                        }
                        else if (GameUIManager.curStage.totalPlay > 10)
                        {
                            AnalyticsHelper.MostHardTrack(10);
                        }
                        else if (GameUIManager.curStage.totalPlay > 5)
                        {
                            AnalyticsHelper.MostHardTrack(5);
                        }
                        else
                        {
                            AnalyticsHelper.MostHardTrack();
                        }
                    }
                }

                //Report total time play
                FirebaseHelper.UserPlayTime(Mathf.FloorToInt(this.elapsedTime));
                // Play time is added in whole seconds to user data but unrounded to the popup
                // total.
                GameUIManager.UserData.totalTimePlay += Mathf.FloorToInt(this.elapsedTime);
                GameUIManager.instance.popupGameOver.totalPlayTime += this.elapsedTime;

                //show gameover
                GameUIManager.instance.popupGameOver.Show(currentScore, perfectPercent, starCount, gamePointInt, totalTimePlay);
            });
        }, true, timeDelayDie);

        // Cleared at once, before the delayed result step, so Update stops moving the avatar
        // unless waitForDie is set.
        isStart = false;
        isCanTouch = false;
        isHighScore = false;

        if (checkingAliveCoroutine != null)
        {
            StopCoroutine(checkingAliveCoroutine);
        }
    }

    /// <summary>
    /// Freezes movement through isPause, pauses the music and plays the idle animation; clearing
    /// waitForPause stops a pending landing from pausing again.
    /// </summary>
    public void Pause()
    {
        waitForPause = false;
        isPause = true;
        MusicController.Pause(true);
        ToastPerfect.Show("", 0);
        character.Idle();
    }

    public void Resume()
    {
        isPause = false;
        MusicController.Pause(false);
        character.Move();
    }

    /// <summary>
    /// Debounce for EnableTouch; Update counts it down every frame.
    /// </summary>
    float rebornDelayTime;
    /// <summary>
    /// Prepares a run. It places the avatar at the save point for savePointAtStar, or at the
    /// origin, then rewinds song time, reloads actions and restores the saved counts. isReset true
    /// clears all progress first.
    /// </summary>
    public void EnableTouch(bool isReset)
    {
        // Repeat calls within 0.5 s are ignored unless isReset is true.
        if(rebornDelayTime > 0 && !isReset)
        {
            return;
        }
        rebornDelayTime = 0.5f;

        GameUIManager.instance.touchPanel.SetActive(true);
        if (isReset)
        {
            savePointAtStar = 0;

            perfectCount = 0;
            actionCount = 0;
            perfectCountSaving = 0;
            actionCountSaving = 0;
            scoreSaving = 0;
            star = 0;
            SetPerfectRank(-1);
        }
        currentVelocity = Vector3.up;
        lastMapChild = null;

        isCanTouch = true;
        isStart = false;        
        isPause = false;
        waitForPause = false;

        MapRegenaration.instance.completedEfx.gameObject.SetActive(false);
        character.StartGame();
        int mapSaveIndex = 0;
        // mapSaveIndex stays 0 when no save point is used; mapCount is set one past it.
        MapChild savePointMap = MapRegenaration.instance.GetMapAtStar(savePointAtStar, out mapSaveIndex);
        if (savePointMap == null)
        {
            transform.position = Vector3.zero;
            elapsedTime = 0;
        }
        else
        {
            transform.position = savePointMap.transform.position;
            elapsedTime = savePointMap.playerState.atTime;
        }
        mapCount = mapSaveIndex + 1;
        MapRegenaration.instance.Reborn(mapSaveIndex);
        // From the start, the first action becomes nextAction with the avatar heading UP. From a
        // save point, the first action returned describes the segment being resumed and the second
        // becomes nextAction.
        if (mapSaveIndex == 0)
        {
            currAction.mapType = MapType.UP;
            nextAction = MapRegenaration.GetNextAction();
        }
        else
        {
            PlayerState p = MapRegenaration.GetNextAction();
            currAction.mapType = p.mapType;
            currAction.isJump = p.isJump;
            nextAction = MapRegenaration.GetNextAction();
        }
        currAction.point = transform.position;
        dynLightTransform.position = transform.position + dynLightPoint;
        CameraFollow.instance.SetRotate(-1, 1);
        CameraFollow.instance.SetZoom(0.5f, true);
        totalTime = MapRegenaration.instance.midiDuration;
        checkRaycastCount = 0;

        // This CheckPerfect increments actionCount, but the counts are overwritten from the saved
        // values just below.
        CheckPerfect();
        
        // Respawning at the start discards saved counts and song time.
        if (mapSaveIndex == 0)
        {
            perfectCountSaving = 0;
            actionCountSaving = 0;
            elapsedTime = 0;
            star = 0;
        }
        else
        {
            // Replays the effect for the last collected star.
            MapRegenaration.SpawnObjMoveEfx(0.001f, star - 1);

        }
        perfectCount = perfectCountSaving;
        actionCount = actionCountSaving;
        currentScore = scoreSaving;

        if (nextAction != null)
        {
            Vector3 nextVelocity = nextAction.point - currAction.point;
            float angle = Mathf.Atan2(nextVelocity.y, nextVelocity.x) * Mathf.Rad2Deg - 90;
            character.SetDirector(angle);
        }
        else
        {
            character.SetDirector(0);
        }
    }

    /// <summary>
    /// Angles in degrees used by the manual steering blend.
    /// </summary>
    private float anglePerfect, angleReal;
    private float elapsedToCorrectRoad;
    private float[] deltaLevels;
    /// <summary>
    /// Moves the avatar each frame along the current segment and advances song time.
    /// </summary>
    void MovementUpdate()
    {
        currentVelocity = Vector3.up;
        // Without a usable next point, the avatar heads to the end map, or keeps the current
        // segment's direction if there is no end map.
        if (nextAction == null || nextAction.point == Vector3.zero)
        {
            if (lastMapChild == null)
            {
                lastMapChild = MapRegenaration.instance.GetEnd();
            }

            if (lastMapChild != null)
            {
                currentVelocity = (lastMapChild.transform.position - currAction.point).normalized;
            }
            else
            {
                currentVelocity = currAction.GetVelocity();
            }
        }
        else
        {
            var finalPoint = nextAction.point;
            var velocity = finalPoint - currAction.point;
            velocity = velocity.normalized;

            if (!isAutoPlay)
            {
                // The target angle is rounded to a whole degree, then shifted by 90 so it lies
                // within 45 degrees of the current rotation; a target of 170 against a current 90
                // becomes 80.
                anglePerfect = Mathf.Round(Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
                angleReal = currAction.GetRotate();
                if (anglePerfect > angleReal + 45)
                {
                    anglePerfect -= 90;
                }
                if (anglePerfect < angleReal - 45)
                {
                    anglePerfect += 90;
                }

                // The blend runs from the current angle (ratio 0) to the current angle reflected
                // about the target (ratio 1). Mathf.Lerp clamps the ratio, so after
                // timeToCorrentRoad the angle stays at the end value; current 90 with target 100
                // ends at 80.
                var lerpRatio = (elapsedToCorrectRoad / timeToCorrentRoad);
                var angleCorrect = Mathf.Lerp(angleReal, angleReal * 2 - anglePerfect, lerpRatio);
                // The x term is negated, so angle 90 gives (0, 1) and angle 0 gives (-1, 0).
                currentVelocity.Set(
                    -Mathf.Cos(angleCorrect * Mathf.Deg2Rad),
                    Mathf.Sin(angleCorrect * Mathf.Deg2Rad),
                    0);
            }
            else
            {
                currentVelocity = velocity;
            }
        }

        // Song time uses deltaTime, while movement uses smoothDeltaTime.
        elapsedTime += Time.deltaTime;

        if (isCompleted)
        {
            currentVelocity = Vector3.zero;
        }

        // Distance per second is speed * 60: at speed 1 and a 1/60 s frame, the avatar moves one
        // unit per frame.
        Vector3 movePosition = currentVelocity * speed * 60 * Time.smoothDeltaTime;
        transform.Translate(movePosition);
        dynLightTransform.position = transform.position + dynLightPoint;

        if(elapsedToCorrectRoad < timeToCorrentRoad)
        {
            elapsedToCorrectRoad += Time.smoothDeltaTime;
        }
    }

    /// <summary>
    /// Polls whether the avatar is still on the map, and ends the run when it is not or when it
    /// reaches the finish map.
    /// </summary>
    IEnumerator CheckRaycastWhileMovement()
    {
        bool onRoad = false;
        Vector3 rayOffset = Vector3.zero;
        Vector3 pos;

        int mapLayer = LayerMask.GetMask("Map Layer");

        string mapTag = "map";
        string jumpTag = "jump";
        string startTag = "start map";

        var wait0dot05s = new WaitForSeconds(0.05f);

        while (true)
        {
            // Mid-jump the avatar may be over a gap, so no test is made; the check repeats every
            // 0.05 s.
            if (character.isJumping)
            {
                onRoad = true;
                yield return wait0dot05s;
                continue;
            }

            onRoad = false;

            // During a jump segment, the test point is shifted ahead by a tenth of the velocity.
            rayOffset = currAction.isJump ? currAction.GetVelocity() * 0.1f : Vector3.zero;

            pos = transform.position + rayOffset;


            // A zero direction makes the raycast a point test at pos on the map layer.
            RaycastHit2D hitInfo = Physics2D.Raycast(pos, Vector3.zero, Mathf.Infinity, mapLayer);

            if (hitInfo.collider != null)
            {
                if (hitInfo.collider.CompareTag(mapTag) || hitInfo.collider.CompareTag(jumpTag))
                {
                    onRoad = true;
                    yield return wait0dot05s;
                    continue;
                }
                else if (hitInfo.collider.CompareTag(startTag))
                {
                    onRoad = true;
                    Vector3 hitPos = hitInfo.transform.position;
                    float playerY = transform.position.y;
                    // The finish counts only when the finish map is less than 0.25 above the
                    // avatar and more than 5 s of song time have passed; otherwise it counts as
                    // road and is checked again next frame.
                    if (hitPos.y - playerY < 0.25f && elapsedTime > 5)
                    {
                        MapRegenaration.instance.completedEfx.gameObject.SetActive(true);

                        MapRegenaration.SpawnStarEfx(0, hitPos);

                        var pos2 = MapRegenaration.instance.checkPointSlider.sliderHandle.position;
                        MapRegenaration.SpawnObjMoveEfx(0, 2);
                        star = 3;

                        isCompleted = true;
                        Die();

                        CameraFollow.instance.SetZoom(1, true);
                        yield break;
                    }
                    yield return null;
                }
            }

            // Off the road at a horizontal scale of 1 or less ends the loop and calls Die; at a
            // larger scale the test repeats next frame.
            if (transform.GetScaleX() <= 1 && !onRoad)
            {
                break;
            }
            if (!onRoad)
            {
                yield return null;
            }
        }

        Die();
    }

    /// <summary>
    /// Counts an action, then refreshes progress and the perfect rate on the slider.
    /// </summary>
    private void CheckPerfect()
    {
        actionCount++;
        process = Mathf.Clamp((elapsedTime * 100) / totalTime, 0, 100);
        if (!isCompleted)
        {
            if (process >= 100f)
            {
                process = 99f;
            }
        }
        // Perfect rate as a percentage of actions: 3 perfect points over 4 actions gives 75,
        // clamped to 100.
        perfectRate = Mathf.Clamp((float)(perfectCount * 100) / actionCount, 0, 100);

        MapRegenaration.instance.checkPointSlider.SetValue(process);
    }

    public bool CheckCanPlay()
    {
        // VIP users can play with zero lives.
        if (GameUIManager.UserData.currentLife <= 0 && !GameUIManager.UserData.vip)
        {
            AnalyticsHelper.LivesEmpty("inGameScreen");
            GameUIManager.instance.menuTop.Show();
            GameUIManager.instance.popupIAP.Show(LocalizationHelper.Key("Oops") + "\n" + LocalizationHelper.Key("YouHaventEnoughLiveToPlay"));
            return false;
        }
        return true;
    }

    public void CheckAutoPlay(Toggle toggle)
    {
        isAutoPlay = toggle.isOn;
        if (isAutoPlay)
        {
            UIToast.ShowNotice("Auto play is turn ON", 3, "sfx_show_all");
        }
        else
        {
            UIToast.ShowNotice("Auto play is turn OFF", 3, "sfx_show_all");
        }
    }

    /// <summary>
    /// Jump duration uses the same speed-based formula as the animation: speed 1, jumpDistance 2.5
    /// and offset 0.3 give 2.8 / 60 ≈ 0.047 s.
    /// </summary>
    private void Jump(float offset)
    {
        float jumpTime = (MidiToGame.jumpDistance + offset) / (speed * 60);

        character.Jump(jumpTime, () =>
        {
            // On landing, the jump flag is cleared, a new trail starts, and a pause requested
            // mid-jump is applied.
            currAction.isJump = false;
            SpawnTrail();
            if (waitForPause)
            {
                GameUIManager.instance.GamePause();
            }
        });

        // Existing trails are killed when the jump starts, leaving a gap in the trail.
        for (int i = 0; i < currTrails.Count; i++)
        {
            currTrails[i].Kill(false);
        }
    }

    private void SpawnTrail()
    {
        // Returns early when no trail prefab exists at the character's index, so the lookup below
        // cannot go out of range.
        if (allTrails.Count <= 0 || characterIndex > allTrails.Count - 1)
        {
            UILog.LogError("There isn't any trail prefab");
            return;
        }
        PlayerTrail trail = allTrails[characterIndex].Spawn<PlayerTrail>(this.transform);
        trail.trail.Clear();
        currTrails.Add(trail);
    }

    public void CheckParticleCollision()
    {
        character.SetMoveParticleCollisionEnable(UIManager.graphicQuality > GraphicQuality.Low);
    }

    public void ToggleOnToastPerfect(Toggle toggle)
    {
        isShowToastPerfect = toggle.isOn;
    }

    /// <summary>
    /// Runs action after delay seconds in a coroutine on this component; with a delay of 0 or less,
    /// it runs before StartCoroutine returns.
    /// </summary>
    void DelayedCall(float delay, System.Action action)
    {
        StartCoroutine(DoActionAfterDelay(delay, action));
    }

    IEnumerator DoActionAfterDelay(float delay, System.Action action)
    {
        if(delay > 0)
        {
            WaitForSeconds wait = new WaitForSeconds(delay);
            yield return wait;
        }
       
        action();
    }

    /// <summary>
    /// Seconds over which MovementUpdate blends the steering; set by StartGame and at each counted
    /// star.
    /// </summary>
    public float timeToCorrentRoad = 1;
    private float maxTimeToCorrect = 1f;

    public int perfectRank = 5;
    public int maxPerfectRanksInGame;

    /// <summary>
    /// Multipliers for perfectRank that give the combo threshold of each rank tier.
    /// </summary>
    float[] perfectRanks = new float[] { 1, 2, 5, 10, 20, 50 };
    /// <summary>
    /// Higher values lower the minimum zoom, move the rotation switch at preTime earlier, raise the
    /// zoom chance outside easy mode, and above 1 double the late rotation.
    /// </summary>
    public int smoothCameraLevel = 1;

    /// <summary>
    /// Score gains perfect + 1 per counted tap; currentPerfectRank is the current run of perfect
    /// points.
    /// </summary>
    int currentScore;
    int currentPerfectRank;

    int currentRank;
    
    public bool isSupportLightEffect = true;
    /// <summary>
    /// Updates score and combo for one tap and shows combo and rank toasts; -1 resets everything.
    /// </summary>
    public void SetPerfectRank(int perfect = 0)
    {
        if (perfect == -1)
        {
            currentScore = 0;
            currentPerfectRank = 0;
            currentRank = 0;
            maxPerfectRanksInGame = 0;
            return;
        }

        currentScore += perfect + 1;
        currentPerfectRank += perfect;

        // A non-perfect tap breaks the combo and drops the rank tier.
        if (perfect == 0)
        {
            currentRank = 0;
            currentPerfectRank = 0;
        }
        else if (perfect > 0)
        {
            if (currentPerfectRank > 1)
            {
                ToastPerfect.Show(LocalizationHelper.Key("perfectMes").ToUpper() + "x" + currentPerfectRank, 1.5f);
            }
            else
            {
                ToastPerfect.Show(LocalizationHelper.Key("perfectMes").ToUpper(), 1.5f);
            }
        }

        // Finds the first tier, from the current one, whose threshold exceeds the combo; with
        // perfectRank 5 the thresholds are 5, 10, 25, 50, 100 and 250. A combo of 12 stops at
        // index 2, shows perfectMesList_1 if the tier changed, and sets currentRank to 2. At 250
        // or more no tier matches and nothing changes.
        for (int i = currentRank; i < perfectRanks.Length; i++)
        {
            float f = perfectRank * perfectRanks[i];
            if (currentPerfectRank < f)
            {
                if (i == 0)
                {
                    currentRank = 0;
                }
                else
                {
                    int rankIndex = Mathf.Min(i - 1, 5);
                    if (maxPerfectRanksInGame < rankIndex)
                    {
                        maxPerfectRanksInGame = rankIndex;
                    }
                    string s = LocalizationHelper.Key("perfectMesList_" + rankIndex).ToUpper();
                    if (currentRank != i)
                    {
                        ToastPerfect.Show(s, 1.5f);
                    }

                    currentRank = i;
                }
                return;
            }
        }
    }
}
