/*
 * Builds a level's road from timed notes and keeps it updated while the player moves along it.
 * Regenarate turns the notes into a list of PlayerState entries on a worker thread. Loading polls
 * for that result on the main thread, then lays out one pooled MapChild per entry and queues every
 * action entry for the player to take with GetNextAction. Reborn relabels the pieces, places star
 * checkpoints from config percentages and refills the queue. DoUpdateRoad, or LateUpdate when the
 * coroutine is toggled off, then calls Run only on pieces near the player's map count. Init must
 * run before Loading, because layout spawns from the current map's pools.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class MapRegenaration : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; the static helpers below use it with no null check, so they work only
    /// after Awake has run.
    /// </summary>
    public static MapRegenaration instance;
    public static float startFillAmount = 0.9f;

    /// <summary>
    /// Set in Loading to the atTime of the last note. Reborn and GetMapAtProcess scale by it to
    /// turn seconds into a 0..1 share of the song.
    /// </summary>
    public float midiDuration;

    #region regenarate map
    public MapPrefab[] mapPrefabs;
    /// <summary>
    /// The generator reads only mapCodes[0]. Regenarate appends and ClearAll empties the list, so
    /// after a reset the fresh code sits at index 0.
    /// </summary>
    public List<List<PlayerState>> mapCodes = new List<List<PlayerState>>();
    /// <summary>
    /// GetMapAtProcess divides this by 60 * player.speed to get the minimum gap, in seconds, a
    /// piece needs before the next one to serve as a restart point.
    /// </summary>
    public int scaleCanBeReborn = 3;
    private MapPrefab currentMap;
    /// <summary>
    /// Road pieces in path order: index 0 is the START piece and, once generation finishes, the
    /// last is the END piece.
    /// </summary>
    private List<MapChild> allMaps;
    /// <summary>
    /// Decorations in spawn order; SpawnTrash spaces each new one from the last entry.
    /// </summary>
    private List<TrashChild> allTrashes;
    /// <summary>
    /// Road updates wait while this is non-null, so it has to be cleared once generation has
    /// reported.
    /// </summary>
    private Thread genThread;
    [HideInInspector]
    public bool onTrash = true;
    private bool onLight = true;
    /// <summary>
    /// Chooses the road updater: true starts DoUpdateRoad after generation, false lets LateUpdate
    /// do the same work every frame.
    /// </summary>
    private bool onCoroutine = true;

    public bool genAllMidiData = false;


    [Header("Effect Settings")]
    public CircleEfx starEfxPrefab;
    public int particleStarEmit = 6;
    public ObjectMoveEfx objMoveEfxPrefab;
    public ParticleSystem completedEfx;

    [Header("CheckPoints")]
    public List<Image> checkPoints;
    public ProcessSliderHelper checkPointSlider;
    public Color defaultCheckpointColor, doneCheckpointColor;
    /// <summary>
    /// Song-progress percentages of the star checkpoints, ending in 100; GetStarByProcess counts
    /// how many of them a progress value has reached.
    /// </summary>
    public List<float> realCheckpointProcess;

    [Space(10f)]
    public PlayerController player;
    /// <summary>
    /// Filled during layout and by Reborn with every action piece's state in path order; the player
    /// takes entries through GetNextAction.
    /// </summary>
    public Queue<PlayerState> playerActionQueue;
    [HideInInspector]
    public bool isLoading;
    /// <summary>
    /// Generator cursor shared by successive GenarateMapAtIndex calls: the world position of the
    /// last action piece, the last action entry, and the last action piece.
    /// </summary>
    private Vector3 currPosGen;
    private PlayerState lastCode;
    private MapChild lastMap;
    [HideInInspector]
    public int totalActions;


    #endregion
    #region public static function

    /// <summary>
    /// The lambda reads currentMap when it fires, not when it is scheduled, so the effect comes
    /// from whichever map is loaded at that moment.
    /// </summary>
    public static void SpawnEfxOnMoving(float delayEfxSpawn, Vector3 nextPoint, bool isPerfect)
    {
        if (isPerfect)
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.currentMap.perfectEfxPrefab.Spawn().Run(nextPoint);
            });
        }
        else
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.currentMap.normalEfxPrefab.Spawn().Run(nextPoint);
            });
        }
    }
    public static void SpawnStarEfx(float delayEfxSpawn, Vector3 nextPoint)
    {
        instance.DelayedCall(delayEfxSpawn, () =>
        {
            instance.starEfxPrefab.Spawn().Run(nextPoint);
        });
    }
    /// <summary>
    /// The slider handle position is taken at call time. A starCount of zero or more flies a STAR
    /// from the origin and recolours checkpoint starCount when it lands. A negative count flies a
    /// CIRCLE with no callback.
    /// </summary>
    public static void SpawnObjMoveEfx(float delayEfxSpawn, int starCount)
    {
        var targetPos = instance.checkPointSlider.sliderHandle.position;
        var dir = ObjectMoveEfx.RandomDir();
        var beginPos = Vector3.zero;
        if (starCount >= 0)
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.objMoveEfxPrefab.Spawn().Run(ObjectMoveType.STAR, beginPos, targetPos, 0, 0, dir, () =>
                {
                    instance.ChangeColorCheckpoint(starCount);
                });
            });
        }
        else
        {
            instance.DelayedCall(delayEfxSpawn, () =>
            {
                instance.objMoveEfxPrefab.Spawn().Run(ObjectMoveType.CIRCLE, beginPos, targetPos, 0, 0, dir, null);
            });
        }
    }
    /// <summary>
    /// Returns null once the queue is empty, which lets the caller tell that no actions are left.
    /// </summary>
    public static PlayerState GetNextAction()
    {
        if (instance.playerActionQueue.Any())
        {
            return instance.playerActionQueue.Dequeue();
        }
        return null;
    }
    #endregion
    #region Coroutine
    private void DelayedCall(float delay, System.Action action)
    {
        StartCoroutine(DoActionAfterDelay(delay, action));
    }
    /// <summary>
    /// With a delay of zero or less nothing is yielded before the action, so StartCoroutine runs
    /// the action at once, inside DelayedCall.
    /// </summary>
    IEnumerator DoActionAfterDelay(float delay, System.Action action)
    {
        if (delay>0)
        {
            yield return new WaitForSeconds(delay);
        }
        action();
    }
    #endregion
    #region private functions
    /// <summary>
    /// The player stays hidden until a successful layout shows it in DoRegenarate. The two effect
    /// pools are created only when their prefabs are assigned.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
        playerActionQueue = new Queue<PlayerState>();
        player.gameObject.SetActive(false);
        allMaps = new List<MapChild>();
        allTrashes = new List<TrashChild>();
        if (starEfxPrefab != null) starEfxPrefab.CreatePool(5);
        if (objMoveEfxPrefab != null) objMoveEfxPrefab.CreatePool(5);
    }
    /// <summary>
    /// ClearAll recycles every pooled piece and empties the lists. The pool named "Map 0" is
    /// removed and the light rebuilt only when a map had been loaded.
    /// </summary>
    public void ResetMap(bool resetPlayer)
    {
        
        if (resetPlayer && player != null)
        {
            player.EnableTouch(true);
            player.isCanTouch = false;
        }
        ClearAll();
        if (currentMap != null)
        {
            
            ObjectPool.RemovePooledByName("Map 0");
            player.dynLight.Rebuild();
        }
    }

    /// <summary>
    /// mapId is matched against prefab names, and the first prefab is used when nothing matches.
    /// isLoaded is set false just before it is tested, so the sprites load and every pool is
    /// created on each Init call.
    /// </summary>
    public void Init(string mapId, int smoothCameraLevel = 5)
    {
        player.smoothCameraLevel = smoothCameraLevel;
        CameraFollow.instance.Init();
        ResetMap(false);
        MapPrefab findMap = mapPrefabs.FirstOrDefault(x => x.name.Equals(mapId));
        if (findMap == null) findMap = mapPrefabs[0];
        findMap.isLoaded = false;
        currentMap = findMap;
        BGColorHelper.Init(currentMap.bgColors, currentMap.lightColors, currentMap.particle);
        if (!currentMap.isLoaded)
        { 
            MapChild.LoadSprites(currentMap.path);
            currentMap.childPrefab.CreatePool(100);
            currentMap.cornerPrefab.CreatePool(30);
            currentMap.jumpPrefab.CreatePool(30);
            currentMap.normalEfxPrefab.CreatePool(10);
            currentMap.perfectEfxPrefab.CreatePool(10);
            for (int i = 0; i < currentMap.trashObjPrefabs.Length; i++)
            {
                currentMap.trashObjPrefabs[i].CreatePool(50);
            }
            currentMap.isLoaded = true;
        }
        
    }

    /// <summary>
    /// The road coroutine was started by name, so it can be stopped by name here. Setting isLoading
    /// also keeps LateUpdate idle until the next layout finishes.
    /// </summary>
    private void OnDisable()
    {
        StopCoroutine("DoUpdateRoad");
        isLoading = true;
    }

    private void OnEnable()
    {
    }
    /// <summary>
    /// Goes through the tracks in index order, skipping the first and the last (i runs from 1 to
    /// Count - 2), and waits for each load in turn. A track with no URL loads tracks/{id}.mid, a
    /// URL containing "http" is downloaded, and any other URL is skipped. Each converted result is
    /// appended to one text that is logged at the end.
    /// </summary>
    private IEnumerator LoadAllMidi()
    {
        string debugCodeMap = "";
        var minSpeed = GameUIManager.GameConfig.minPlayerSpeed;
        var alltracks = GameUIManager.UserData.tracks.OrderBy(x => x.index).ToList();

        Dictionary<string, List<NoteData>> datas = new Dictionary<string, List<NoteData>>();
        for (int i = 1; i < alltracks.Count - 1; i++)
        {
            var track = alltracks[i];
            float trackSpeed = Mathf.Max(track.speed, 0.1f);
            if (string.IsNullOrEmpty(track.urlMidi))
            {

                yield return MidiHelper.DoLoadMidi((status, note) =>
                {
                    if (status == (int)LoadStatus.Success)
                    {
                        if (note != null && note.Any())
                        {
                            debugCodeMap += MidiToGame.MidiAnalysisRawData(note, track) + "\n";
                        }
                    }
                }, $"tracks/{track.id}.mid", track.midiType);
            }
            else
            {
                if (track.urlMidi.Contains("http"))
                {
                    yield return WWWHelper.DoLoadFile<byte[]>((status, stream) =>
                    {
                        if (status == (int)LoadStatus.Success)
                        {
                            if (stream != null)
                            {
                                if (track.midiType == (int)MidiHelper.MidiType.Default)
                                {
                                    MidiHelper.GetNotesDefault((notes) =>
                                    {
                                        if (notes != null && notes.Any())
                                        {
                                            debugCodeMap += MidiToGame.MidiAnalysisRawData(notes, track) + "\n";
                                        }
                                    }, track.midiType, stream);
                                }
                                else
                                {
                                    MidiHelper.GetNotesByAma((notes) =>
                                    {
                                        if (notes != null && notes.Any())
                                        {
                                            debugCodeMap += MidiToGame.MidiAnalysisRawData(notes, track) + "\n";
                                        }
                                    }, track.midiType, stream);
                                }
                            }
                        }
                    }, track.urlMidi, track.id + ".mid");
                }
            }
        }
        Debug.Log("--------------------------------------");
        Debug.Log(debugCodeMap);
        Debug.Log("--------------------------------------");
        yield return null;
    }

    /// <summary>
    /// minSpeed, clamped to at least 0.1, and the track index are read on the main thread before
    /// the worker starts. The worker converts the notes, appends the result to mapCodes and reports
    /// true when mapCodes has any entry. actionOnDone runs on the worker thread, so Loading's
    /// callback only sets flags that its coroutine polls.
    /// </summary>
    public void Regenarate(List<NoteData> notes, System.Action<bool> actionOnDone)
    {
        player.dynLight.gameObject.SetActive(onLight);
        if (genAllMidiData)
        {
            StartCoroutine(LoadAllMidi());
        }
        var minSpeed = GameUIManager.GameConfig.minPlayerSpeed;
        if (minSpeed <= 0) minSpeed = 0.1f;
        int trackIndex = GameUIManager.curTrack.index;
        genThread = null;
        genThread = new Thread(() =>
        {
            if (notes != null)
            {
                if (notes.Count > 0)
                {
                    List<PlayerState> code = null;
                    player.speed = GameUIManager.curTrack.speed;
                    code = MidiToGame.MidiToStepsCodev1(notes, trackIndex, player.speed, minSpeed);
                    if (code != null)
                    {
                        mapCodes.Add(code);
                        Debug.Log("[Genarate] " + GameUIManager.curTrack.name.Trim() + "\nspeed: " + player.speed + "\ttrackIndex: " + trackIndex + "\nnote count: " + code.Count);
                    }

                    if (mapCodes != null && mapCodes.Any())
                    {
                        actionOnDone?.Invoke(true);
                        genThread.Abort();
                        genThread = null;                       
                    }
                }
            }
            // Reaching this block means no success was reported: the notes were null or empty, or
            // no code was produced.
            if (genThread != null)
            {
                actionOnDone?.Invoke(false);
                genThread.Abort();
                genThread = null;
            }
        });
        genThread.Start();
    }
    /// <summary>
    /// Null or empty notes fail at once. Otherwise midiDuration becomes the last note's atTime (for
    /// example 92.5 s), and the coroutine waits one frame at a time until the worker reports. Only
    /// then does it clear genThread and run the layout.
    /// </summary>
    public static IEnumerator Loading(List<NoteData> notes, System.Action<bool> actionOnDone)
    {
        var onLoadDone = false;
        var onLoadReported = false;
        if (notes == null || notes.Count<= 0)
        {
            actionOnDone(false);
            yield break;
        }
        instance.midiDuration = notes.LastOrDefault().atTime;
        instance.Regenarate(notes, (onDone) =>
        {
            if (onDone)
            {
                onLoadDone = true;
            }
            else
            {
                onLoadDone = false;
            }
            onLoadReported = true;
        });
        while (!onLoadReported)
        {
            yield return null;
        }
        if (onLoadDone)
        {
            instance.genThread = null;
            yield return instance.DoRegenarate(actionOnDone);
        }
        else
        {
            actionOnDone(false);
        }

    }

    /// <summary>
    /// On success it rebuilds the light, forces a collection and dequeues the first action into
    /// player.nextAction, which leaves the rest in the queue. It then shows the player and zooms
    /// the camera.
    /// </summary>
    private IEnumerator DoRegenarate(System.Action<bool> actionOnDone)
    {
        yield return DoRegenarate(player.speed, (onDone) =>
        {
            if (onDone)
            {
                player.dynLight.Rebuild();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
                player.nextAction = GetNextAction();
                player.gameObject.SetActive(true);
                CameraFollow.instance.SetZoom(0.5f, true);
            }
            actionOnDone?.Invoke(onDone);
        });
    }

    /// <summary>
    /// Clears the queue and resets the cursor, so the first segment is measured from time 0 in the
    /// UP direction.
    /// </summary>
    private IEnumerator DoRegenarate(float speed, System.Action<bool> actionOnDone)
    {
        playerActionQueue.Clear();
        lastCode = new PlayerState() { atTime = 0, mapType = MapType.UP };
        lastMap = null;
        yield return DoRegenateMapAtLevel(0, Vector3.zero, speed, actionOnDone);
    }

    /// <summary>
    /// Yields once every 20 entries (after i = 19, 39, …) to update the progress bar and keep
    /// frames flowing. An exception stops the layout and reports false, and the pieces already
    /// spawned stay in place. When every entry is laid out, the queue size is recorded as
    /// totalActions and the road updater starts by name, so StopCoroutine with the same string can
    /// stop it.
    /// </summary>
    private IEnumerator DoRegenateMapAtLevel(int level, Vector3 pos, float speed, System.Action<bool> actionOnDone)
    {
        trashCount = 0;
        int count = mapCodes[0].Count;
        for (int i = 0; i < count; i++)
        {
            if (i % 20 == 19)
            {
                UILoadGame.Process(-1, 1, "");
                yield return null;
            }
            try
            {
                GenarateMapAtIndex(i, speed);
            }
            catch (System.Exception e)
            {
                UILog.LogError(e.Message + " at " + e.StackTrace);
                actionOnDone?.Invoke(false);
                yield break;
            }
        }
        totalActions = playerActionQueue.Count;
        isLoading = false;
        if (onCoroutine)
        {
            StartCoroutine("DoUpdateRoad");
        }
        
        UILog.Log("Genarate Map done!!", false);
        actionOnDone?.Invoke(true);
    }

    /// <summary>
    /// Does nothing when no map has been loaded; in that case mapCodes is not cleared either.
    /// </summary>
    private void ClearAll()
    {
        if (currentMap == null)
        {
            return;
        }
        if (currentMap.childPrefab != null)
        {
            currentMap.childPrefab.RecycleAll();
        }
        else Debug.Log("childPrefab is null!");
        if (currentMap.cornerPrefab != null)
        {
            currentMap.cornerPrefab.RecycleAll();
        }
        else Debug.Log("cornerPrefab is null!");
        if (currentMap.jumpPrefab != null)
        {
            currentMap.jumpPrefab.RecycleAll();
        }
        else Debug.Log("jumpPrefab is null!");
        for (int i = 0; i < currentMap.trashObjPrefabs.Length; i++)
        {
            if (currentMap.trashObjPrefabs[i] != null)
            {
                currentMap.trashObjPrefabs[i].RecycleAll();
            }
            else Debug.Log("trashObjPrefabs " + i + " is null!");
        }
        if (currentMap.normalEfxPrefab != null)
        {
            currentMap.normalEfxPrefab.RecycleAll();
        }
        else Debug.Log("normalEfxPrefab is null!");
        if (currentMap.perfectEfxPrefab != null)
        {
            currentMap.perfectEfxPrefab.RecycleAll();
        }
        else Debug.Log("perfectEfxPrefab is null!");
        allMaps.Clear();
        allTrashes.Clear();
        mapCodes.Clear();
    }

    /// <summary>
    /// Only the first 10 pieces stay active; the road updater turns on the rest later. Every star
    /// is removed before the checkpoints are placed again.
    /// </summary>
    public void Reborn(int fromIndex = 0)
    {
        int i = 0;
        int trashGencount = 0;
        playerActionQueue.Clear();
        int percentCount = 2;
        foreach (var map in allMaps)
        {
            map.gameObject.SetActive(!(i >= 10));
            map.star.SetActive(false);
            map.playerState.isStar = false;
            // Labels are set only when fromIndex is zero or less, which covers every action piece.
            // Among the first 10 pieces each gets "tap", and jumps are counted. After that, jumps
            // get "tap" until 3 jumps have been labelled in total, and other action pieces get
            // percentages.
            if (map.playerState.mapType > MapType.NORMAL && i >= fromIndex && fromIndex <= 0)
            {
                if (i < 10)
                {
                    map.ShowText(LocalizationHelper.Key("tap").ToUpper());
                    if (map.playerState.isJump)
                    {
                        trashGencount++;
                    }
                }
                else
                {
                    if (trashGencount < 3 && map.playerState.isJump)
                    {
                        trashGencount++;
                        map.ShowText(LocalizationHelper.Key("tap").ToUpper());
                    }
                    else if (map.playerState.atTime >= percentCount * 0.1f * midiDuration && percentCount < 10)
                    {
                        map.ShowText((percentCount * 10) + "%");
                        percentCount++;
                    }
                }
            }
            i++;
        }

        player.dynLight.Rebuild();
        // Resetting preCount makes the road updater redo its window as soon as player.mapCount
        // differs from zero.
        preCount = 0;
        if (realCheckpointProcess == null)
        {
            realCheckpointProcess = new List<float>();
        }
        else
        {
            realCheckpointProcess.Clear();
        }
        if (GameUIManager.GameConfig != null && GameUIManager.GameConfig.pointStar != null)
        {
            for (int starIndex = 0; starIndex < GameUIManager.GameConfig.pointStar.Length; starIndex++)
            {
                // Each config percentage is turned into a piece by GetMapAtProcess. Index 0 means
                // nothing suitable was found, so that star is skipped.
                var mapIndex = 0;
                var pointStar = GameUIManager.GameConfig.pointStar[starIndex];
                GetMapAtProcess(pointStar * 0.01f, out mapIndex);
                if (mapIndex == 0)
                {
                    continue;
                }
                var map = allMaps.ElementAtOrDefault(mapIndex);
                if (map != null)
                {
                    map.action.SetActive(false);
                    map.star.SetActive(true);
                    map.playerState.isStar = true;
                    // The checkpoint image is anchored vertically at the piece's share of the
                    // song, and that share times 100 is stored as its threshold.
                    var mapPoint = (float)(map.playerState.atTime / midiDuration);
                    var vect2Anchor = new Vector2(0.5f, mapPoint);
                    if (starIndex < checkPoints.Count)
                    {
                        checkPoints[starIndex].rectTransform.anchorMax = vect2Anchor;
                        checkPoints[starIndex].rectTransform.anchoredPosition = Vector2.zero;
                    }
                    realCheckpointProcess.Add(mapPoint * 100);
                }
            }
            // Exactly two stars found gives three thresholds once 100 is appended, e.g. 35 and 70
            // landing at 36 and 71 give [36, 71, 100]. Any other count falls back to 30, 60, 100.
            // When the config or its pointStar list is missing, the list stays empty.
            if (realCheckpointProcess.Count != 2)
            {
                realCheckpointProcess.Clear();
                realCheckpointProcess.Add(30);
                realCheckpointProcess.Add(60);
                realCheckpointProcess.Add(100);
            }
            else
            {
                realCheckpointProcess.Add(100);
            }
        }

        if (allMaps.Count > 0)
        {
            // The last piece, which is the END piece after generation, always shows a star.
            allMaps[allMaps.Count - 1].star.SetActive(true);
        }

        i = 0;
        // Refills the queue in path order, starting from fromIndex, so a restart resumes with the
        // actions at or after that piece.
        for (; i < allMaps.Count; i++)
        {
            var map = allMaps[i];
            if (map.playerState.mapType > MapType.NORMAL && i >= fromIndex)
            {
                playerActionQueue.Enqueue(map.playerState);
            }
        }
        // Only a full restart recounts totalActions and resets the three checkpoint colours; the
        // clamp in ChangeColorCheckpoint keeps these calls in range when there are fewer images.
        if(fromIndex == 0)
        {
            totalActions = playerActionQueue.Count;
            ChangeColorCheckpoint(0, true);
            ChangeColorCheckpoint(1, true);
            ChangeColorCheckpoint(2, true);
        }
    }

    /// <summary>
    /// Checks every 0.2 s, or every 1 s while generating or loading. When the player's map count
    /// changes it calls Run on the pieces in a window around mapChildIndex and then waits 0.7 s.
    /// With offset 4 and mapCount 20, mapChildIndex is 21, i runs from 11 to 31, and the pieces
    /// with i &gt; 15 get true.
    /// </summary>
    private IEnumerator DoUpdateRoad()
    {
        mapChildIndex = 0;
        int offset = GameUIManager.GetMapOffsetAppear();
        int i = 0;
        var waitAfterUpdate = new WaitForSeconds(0.7f);
        var waitForMoment = new WaitForSeconds(0.2f);
        var waitToRefreshState = new WaitForSeconds(1f);
        while (true)
        {
            if (genThread == null && !isLoading)
            {
                if (preCount != player.mapCount)
                {
                    preCount = player.mapCount;
                    mapChildIndex = player.mapCount + 1;

                    i = 0;
                    for (i = (mapChildIndex - (int)(offset * 2.5f)); i < mapChildIndex + offset + 7; i++)
                    {
                        if (i >= 0 && i < allMaps.Count)
                        {
                            allMaps[i].Run((i > mapChildIndex - offset * 1.5f));
                        }
                    }

                    yield return waitAfterUpdate;
                }
                else
                {
                    yield return waitForMoment;
                }
            }
            else
            {
                yield return waitToRefreshState;
            }
        }
    }


    int preCount;
    int mapChildIndex;
    float elapsedTime;
    /// <summary>
    /// Does the same work as DoUpdateRoad when the coroutine is off, but every frame and with a
    /// wider window behind the player. With offset 4 and mapCount 20, i runs from 2 to 31 and the
    /// pieces with i &gt; 12 get true.
    /// </summary>
    private void LateUpdate()
    {

        if (!onCoroutine && genThread == null && !isLoading)
        {
            int offset = GameUIManager.GetMapOffsetAppear();
            if (preCount != player.mapCount)
            {
                preCount = player.mapCount;
                mapChildIndex = player.mapCount + 1;

                for (int i = mapChildIndex - offset - 15; i < mapChildIndex + offset + 7; i++)
                {
                    if (i >= 0 && i < allMaps.Count)
                    {
                        allMaps[i].Run((i > mapChildIndex - offset - 5));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry 0 first inserts a START piece at the origin. Distance is the time since the last
    /// action entry times speed * 60, so with the previous action at 1.0 s, this entry at 1.5 s and
    /// speed 0.1, the distance is 3 units along the previous type's velocity.
    /// </summary>
    private void GenarateMapAtIndex(int i, float speed)
    {
        if (i == 0)
        {
            var beginChild = currentMap.childPrefab.Spawn();
            beginChild.SetType(new PlayerState { mapType = MapType.START }, MapType.NORMAL);
            beginChild.transform.SetParent(transform, false);
            beginChild.transform.position = Vector3.zero;
            beginChild.Run(false, false);
            allMaps.Insert(0, beginChild);
            currPosGen = Vector3.zero;
        }

        int count = mapCodes[0].Count;
        float preTime = lastCode.atTime;
        MapType preType = lastCode.mapType;
        var currentCode = mapCodes[0][i];
        var nextCode = i < count - 1 ? mapCodes[0][i + 1] : new PlayerState();
        float distance = (currentCode.atTime - preTime) * (speed * 60f);
        var velocity = PlayerState.GetVelocity((int)preType);
        // Action entries move the cursor to their end point and become pieces there. Only these
        // entries update lastCode, so a NORMAL entry measures from the last action and never moves
        // the cursor itself. Decoration is added only for non-jump entries from index 5 up to
        // count - 3.
        if (currentCode.mapType > MapType.NORMAL)
        {
            currPosGen += velocity * distance;
            var child = currentMap.childPrefab.Spawn();
            child.SetType(currentCode, preType);
            child.transform.SetParent(transform, false);
            child.transform.position = currPosGen;
            child.transform.localScale = Vector2.one;
            child.playerState.point = child.transform.position;

            lastCode = currentCode;
            if (i < count - 2 && i >= 5 && !currentCode.isJump)
            {
                SpawnTrash(child, 1, !onTrash);
            }
            child.playerState.index = allMaps.Count;
            child.Run(false, false);
            allMaps.Add(child);
            lastMap = child;
            playerActionQueue.Enqueue(child.playerState);
        }
        else if (currentCode.mapType == MapType.NORMAL)
        {
            bool hasJump = false;
            if (lastCode.isJump)
            {
                hasJump = true;
            }
            var jump = hasJump ? MidiToGame.jumpDistance : 0;

            distance -= jump;
            Vector3 midPoint = currPosGen + velocity * 0.5f + velocity * jump;
            if (hasJump) currentCode.isSmall = false;

            float center = distance - 1f;
            var map = currentMap.childPrefab.Spawn();
            map.SetType(new PlayerState { atTime = currentCode.atTime, isSmall = currentCode.isSmall }, preType);
            map.transform.SetParent(transform, false);
            if (nextCode.isJump)
            {
                center += 0.5f;
            }
            float maxRange = 1;
            // The narrow variant needs isSmall, a length of at least 1, and 8 <= i < count - 3. It
            // marks the previous action piece as small, cuts the straight by 1 and shifts it half
            // a unit forward, and fills the gap with a corner piece of size center + 1.
            if (currentCode.isSmall && center >= maxRange && i >= 8 && i < count - 3)
            {
                if (lastMap != null)
                {
                    lastMap.playerState.isSmall = currentCode.isSmall;
                }
                center -= maxRange;
                map.transform.position = midPoint + velocity * maxRange * 0.5f;
                map.SetScale(0.5f, Mathf.Max(center, 0));
                var corner = currentMap.cornerPrefab.Spawn();
                corner.SetSize(Mathf.Max(center + maxRange, 0));
                corner.transform.position = midPoint;
                corner.transform.SetParent(transform, false);
                corner.transform.SetRotation2D(map.transform.GetRotation2D());
                map.corner = corner.gameObject;
            }
            else
            {
                map.transform.position = midPoint;
                if (hasJump)
                {
                    var jumpEnd = currentMap.jumpPrefab.Spawn();
                    jumpEnd.transform.position = midPoint - velocity * (MidiToGame.jumpDistance + 0.5f);
                    jumpEnd.transform.SetParent(transform, false);
                    jumpEnd.transform.SetRotation2D(map.transform.GetRotation2D());
                    jumpEnd.SetSize(MidiToGame.jumpDistance);
                    map.jumpEnd = jumpEnd.gameObject;
                }
                map.SetScale(1, Mathf.Max(center, 0));
            }
            // Decoration size is half the whole length, rounded down; a center of 5.3 gives 5 / 2
            // = 2.
            if (center >= 1f && i >= 8 && i < count - 2)
            {
                int size = Mathf.FloorToInt(center) / 2;
                SpawnTrash(map, size, !onTrash);
            }
            map.Run(false, false);
            allMaps.Add(map);
        }
        // On the last entry the final piece is swapped for an END piece at the same position and
        // time, rotated like the piece before it. This needs at least two pieces in allMaps, which
        // the START piece and one entry provide.
        if (i == count - 1)
        {
            var preEnd = allMaps[allMaps.Count - 1];
            var mapLast = allMaps[allMaps.Count - 2];
            allMaps.Remove(preEnd);

            var endChild = currentMap.childPrefab.Spawn();
            endChild.SetType(new PlayerState { mapType = MapType.END, atTime = preEnd.playerState.atTime }, MapType.NORMAL);
            endChild.transform.SetParent(transform, false);
            endChild.transform.position = preEnd.transform.position;
            endChild.transform.SetRotation2D(mapLast.transform.GetRotation2D());
            endChild.playerState.point = endChild.transform.position;
            allMaps.Add(endChild);

            currentMap.childPrefab.Recycle(preEnd);
        }
    }
    [HideInInspector]
    public int trashCount = 0;
    /// <summary>
    /// Reaching the spawn means onTrash is true, so the !onTrash passed by the generator makes the
    /// decoration start inactive. A decoration is skipped when it is less than 6 - 0.4 *
    /// graphicQuality units above the previous one in y; for quality 2 that is 5.2.
    /// </summary>
    private void SpawnTrash(MapChild mapChild, int size, bool isActive)
    {
        if (!onTrash || size == 0) return;
        // The flip alternates only when trashCount changes, and it changes only when prefab index
        // 1 is picked.
        int flip = trashCount % 2 == 0 ? 1 : -1;
        if (allTrashes.Count > 0)
        {
            var preTrash = allTrashes[allTrashes.Count - 1];
            if (mapChild.transform.position.y - preTrash.transform.position.y < 6 - (int)UIManager.graphicQuality * 0.4)
            {
                return;
            }
        }
        int rand = Random.Range(0, currentMap.trashObjPrefabs.Length);
        var child = currentMap.trashObjPrefabs[rand].Spawn();

        var rot = mapChild.GetRotateByType();
        child.transform.SetParent(transform, false);
        // Size is capped at the graphics quality level, and the z position follows the light point
        // so the decoration sits at the light's depth.
        size = Mathf.Min(size, (int)UIManager.graphicQuality);
        child.SetSize(size);
        child.transform.SetRotation2D(rot);
        child.SetChildRotate(-(rot * flip));
        child.SetFlip(flip);
        child.SetChildPositionOffset((mapChild.transform.GetScaleY() - 1) * Vector3.up * 0.25f);
        var pos = mapChild.transform.position;
        pos.z = player.dynLightPoint.z;
        child.transform.SetPosition(pos);
        child.SetActive(isActive);
        if (rand == 1) trashCount++;
        mapChild.trash = child;
        allTrashes.Add(child);
    }
    #endregion
    #region public functions
    public void ToogleTrash(Toggle toggle)
    {
        onTrash = toggle.isOn;
    }
    public void ToggleLight(Toggle toggle)
    {
        onLight = toggle.isOn;
    }
    /// <summary>
    /// Stops any running updater. A new one starts only at the end of the next layout, if the
    /// toggle is on then.
    /// </summary>
    public void ToggleDoUpdateRoadCoroutine(Toggle toggle)
    {
        onCoroutine = toggle.isOn;
        StopCoroutine("DoUpdateRoad");
    }

    /// <summary>
    /// star counts from 1 and returns the star-th piece marked isStar. When there is no such piece
    /// it returns null with index 0.
    /// </summary>
    public MapChild GetMapAtStar(int star, out int index)
    {
        var count = 0;
        for (int i = 0; i < allMaps.Count; i++)
        {
            if (i >= 0 && allMaps[i].playerState.isStar)
            {
                count++;
                if (count == star)
                {
                    index = i;
                    return allMaps[i];
                }
            }
        }
        index = 0;
        return null;
    }

    /// <summary>
    /// A process of 0 or of 1 and above returns the first piece. Otherwise it returns the first
    /// non-jump action piece at or after process * midiDuration whose gap to the next piece is at
    /// least scaleCanBeReborn / (60 * speed) seconds (3 / 6 = 0.5 s at speed 0.1), or that already
    /// lies 10% of the song past process.
    /// </summary>
    public MapChild GetMapAtProcess(float process, out int index)
    {
        
        if (process >= 1 || process == 0)
        {
            index = 0;
            if (allMaps.Count > 0)
            {
                return allMaps[0];
            }
            return null;
        }
        var scalePerAction = scaleCanBeReborn / (60f * player.speed);
        var addPos = 0.05f;
        var minPos = process;
        var maxPos = process + addPos * 2;
        for (int i = 0; i < allMaps.Count; i++)
        {
            if (i >= 0)
            {
                // The last two pieces use a huge next time, so the gap test always passes for
                // them.
                var nextPointSec = i >= allMaps.Count - 2 ? 99999f : allMaps[i + 1].playerState.atTime;
                var state = allMaps[i].playerState;
                if (state.atTime >= minPos * midiDuration && state.mapType > MapType.NORMAL && !state.isJump)
                {
                    if ((nextPointSec - state.atTime >= scalePerAction || state.atTime >= maxPos * midiDuration))
                    {
                        index = i;
                        return allMaps[i];
                    }

                }
            }
        }
        {
            index = 0;
            if (allMaps.Count > 0)
            {
                return allMaps[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Returns the END piece once generation has finished, or null when there are no pieces.
    /// </summary>
    public MapChild GetEnd()
    {
        if(allMaps.Count > 0)
        {
            return allMaps[allMaps.Count - 1];
        }
        return null;
    }
    /// <summary>
    /// The index is clamped, so index 5 with three images recolours image 2.
    /// </summary>
    public void ChangeColorCheckpoint(int index, bool isReset = false)
    {
        checkPoints[Mathf.Clamp(index, 0, checkPoints.Count - 1)].color = isReset ? defaultCheckpointColor : doneCheckpointColor;
    }

    /// <summary>
    /// process is a percentage and each threshold is floored. The search goes from the highest
    /// threshold down, so with [36, 71, 100] a process of 75 gives 2 stars and 35.9 gives 0.
    /// </summary>
    public static int GetStarByProcess(float process)
    {
        for (int i = instance.realCheckpointProcess.Count-1; i >= 0; i--)
        {
            if(process >= Mathf.FloorToInt(instance.realCheckpointProcess[i]))
            {
                return i+1;
            }
        }
        return 0;
    }
    #endregion
}
