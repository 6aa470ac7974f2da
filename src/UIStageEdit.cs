/*
 * Edit panel for one track and its stage. Show clones both, fills the input fields and opens the
 * panel; Save, Delete and MIDI creation then act on the clones. Buttons, the level slider, and the
 * static picker and MIDI-progress events are wired once in Start and unhooked in OnDestroy.
 * ValidateTrack and ValidateToMidi copy field text back into the clones as each check passes, so
 * they gate Save and MIDI creation. Save either updates a matching list-view entry in place or
 * inserts a new track and stage into the user data, and MIDI creation loads the audio in a
 * coroutine and hands it to MidiHelper.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIStageEdit : MonoBehaviour
{
    /// <summary>
    /// Handler shape for EditCompleted: receives a stage and its track.
    /// </summary>
    public delegate void OnEditDelegate(Stage stage, Track track);

    static string TAG = "[UIStageEdit] ";

    enum PICKTYPE { MP3, MIDI }
    /// <summary>
    /// Each browse button sets this before opening the picker, so OnPickerCompleted knows which
    /// field the picked path belongs to.
    /// </summary>
    [SerializeField] PICKTYPE pickType;

    [Header("GameObject")]
    [Space(20)]
    [SerializeField] InputField mp3Url;
    [SerializeField] Button browseMp3UrlButton;
    [SerializeField] InputField midUrl;
    [SerializeField] Button browseMidUrlButton;
    [Space(20)]
    [SerializeField] InputField title;
    [SerializeField] InputField subTitle;
    [SerializeField] InputField index;
    [SerializeField] InputField id;
    [Space(20)]
    [SerializeField] Button deleteButton;
    [SerializeField] Button uploadToCloud;
    [SerializeField] Button saveButton;
    [Space(20)]
    [SerializeField] Text info;
    [Space(20)]
    [Header("Midi Creater")]
    [SerializeField] Slider minRankMidiOnSet;
    [SerializeField] Slider minStrengthMidiOnSet;
    [SerializeField] Slider maxStrengthMidiOnSet;
    [SerializeField] Button createMidiButton;

    [Space(20)]

    [SerializeField][Range(0, 20)] int minLevel = 0;
    [SerializeField][Range(0, 30)] int maxLevel = 25;
    [SerializeField] UISlider levelSlider;

    [Space(20)]
    [Header("Data")]
    [SerializeField] Stage stage;
    [SerializeField] Track track;

    /// <summary>
    /// Audio source shared with the static MIDI routines. It is set from a track's audio URL in
    /// ShowPrivate, from a picked MP3, and again in ValidateToMidi.
    /// </summary>
    public static FileUtils.SongData audioFile;

    /// <summary>
    /// Slider values are floored to whole numbers, e.g. 7.9 becomes 7. An unassigned slider yields
    /// the fixed fallback: 5, 5 and 20 for the three properties.
    /// </summary>
    int minRank
    {
        get
        {
            if (minRankMidiOnSet)
            {
                return Mathf.FloorToInt(minRankMidiOnSet.value);
            }
            return 5;
        }
    }
    int minStrength
    {
        get
        {
            if (minStrengthMidiOnSet)
            {
                return Mathf.FloorToInt(minStrengthMidiOnSet.value);
            }
            return 5;
        }
    }
    int maxStrength
    {
        get
        {
            if (maxStrengthMidiOnSet)
            {
                return Mathf.FloorToInt(maxStrengthMidiOnSet.value);
            }
            return 20;
        }
    }

    public event OnEditDelegate EditCompleted;

    [SerializeField] UIAnimation anim;
    
    /// <summary>
    /// Set in Awake and used by the static Show and CreatMidi. With no instance, Show does nothing
    /// and CreatMidi reports null at once.
    /// </summary>
    private static UIStageEdit instance;

    void Awake()
    {
        instance = this;

        if (anim == null)
        {
            anim = GetComponent<UIAnimation>();
        }
    }

    void Start()
    {
        InitUI();
    }

    public static void Show(Track _track, Stage _stage)
    {
        if (instance)
        {
            instance.ShowPrivate(_track, _stage);
        }
    }

    void ShowPrivate(Track _track, Stage _stage)
    {
        try
        {
            if (_track != null && _stage != null)
            {
                // Edits go to these clones; Save later copies their fields into a list entry or
                // inserts the clones themselves.
                stage = _stage.Clone();
                stage.unlock = 1;

                track = _track.Clone();
                // Index 9999 marks a new-track template. Name, artist and id are cleared, and the
                // index becomes the list-view count minus one, e.g. 10 entries give 9, shown as
                // 10. The level is taken from the last user track with a non-empty id.
                if (track.index == 9999)
                {
                    track.name = "";
                    track.artist = "";
                    track.id = "";
                    track.index = StageListView.listView.Count - 1;

                    var checkTrack = GameUIManager.UserData.tracks.LastOrDefault(x => !string.IsNullOrEmpty(x.id));
                    if (checkTrack != null)
                    {
                        track.level = checkTrack.level;
                    }
                }

                // The slider is synced only when it is active, matching InitUI, which wires it
                // only in that case.
                if (levelSlider && levelSlider.gameObject.activeSelf)
                {
                    levelSlider.slider.value = track.level;
                }

                title.text = track.name;
                subTitle.text = track.artist;
                // Index is shown 1-based; ValidateTrack subtracts 1 when reading it back.
                index.text = (track.index + 1).ToString();
                id.text = track.id;

                mp3Url.text = track.urlAudio;
                midUrl.text = track.urlMidi;
                if (!string.IsNullOrEmpty(track.urlAudio))
                {
                    audioFile = FileUtils.Convert(track.urlAudio);
                }
                SetStatusInfo("Update at " + track.updateTime);
            }
        }
        catch (Exception ex)
        {
            UILog.LogError("[UIStageEdit]: " + ex.Message + "\n" + ex.StackTrace);
        }

        // Runs even when filling the fields failed. With a null track or stage, the panel opens
        // still showing its previous values.
        anim.Show();
    }

    void InitUI()
    {
        // Listeners are added once, from Start; the slider writes straight into the current
        // clone's level.
        if (levelSlider && levelSlider.gameObject.activeSelf)
        {
            levelSlider.slider.minValue = minLevel;
            levelSlider.slider.maxValue = maxLevel;
            levelSlider.slider.onValueChanged.AddListener(s =>
            {
                track.level = Mathf.FloorToInt(s);
            });
        }

        if (saveButton)
        {
            saveButton.onClick.AddListener(() =>
            {
                // Validation has side effects: it copies field values into track and stage before
                // Save reads them.
                if (ValidateTrack)
                {
                    Save();
                }
            });
        }

        if (uploadToCloud)
        {
            uploadToCloud.onClick.AddListener(() =>
            {
                if (ValidateTrack)
                {
                    UpLoad();
                }
            });
        }

        if (deleteButton)
        {
            deleteButton.onClick.AddListener(() =>
            {
                Delete();
            });
        }

        if (createMidiButton)
        {
            createMidiButton.onClick.AddListener(() =>
            {
                if (ValidateToMidi)
                {
                    CreateMidiClick();
                }
            });
        }

        // Both browse buttons must be assigned, unlike the optional buttons above.
        browseMp3UrlButton.onClick.AddListener(() =>
        {
            pickType = PICKTYPE.MP3;
            PickerHelper.PickFile("Select MP3 file", "audio/*", true);
        });

        browseMidUrlButton.onClick.AddListener(() =>
        {
            pickType = PICKTYPE.MIDI;
            PickerHelper.PickFile("Select MIDI file", "*/*", true);
        });

        // These are static events, so the handlers are removed again in OnDestroy.
        PickerHelper.OnPickCompleted += OnPickerCompleted;
        PickerHelper.OnPickFailed += OnPickerFailed;

        MidiHelper.OnProcessChanged += OnProcessChanged;
    }

    void OnDestroy()
    {
        PickerHelper.OnPickCompleted -= OnPickerCompleted;
        PickerHelper.OnPickFailed -= OnPickerFailed;
        MidiHelper.OnProcessChanged -= OnProcessChanged;
    }

    void OnPickerFailed(string data)
    {
        SetStatusInfo(data);
    }

    void OnPickerCompleted(string data)
    {
        // An empty result is ignored without a status update. An MP3 pick fills path, title,
        // artist and id from what FileUtils.Convert returns; a MIDI pick fills only the MIDI path.
        if (!string.IsNullOrEmpty(data))
        {
            if (pickType == PICKTYPE.MP3)
            {
                audioFile = FileUtils.Convert(data);

                mp3Url.text = audioFile.filePath;

                title.text = audioFile.name;

                subTitle.text = audioFile.artist;

                id.text = audioFile.id;
            }
            else if (pickType == PICKTYPE.MIDI)
            {
                midUrl.text = data;
            }
            SetStatusInfo(data);
        }
    }

    void OnProcessChanged(float process = 0)
    {
        // Posted to the dispatcher so the label is changed on Unity's main thread, where UI
        // changes must happen.
        UnityMainThreadDispatcher.Instance().Enqueue(() => {
            SetStatusInfo("Creating midi file... " + process + "%");
        });
    }

    #region VALIDATE

    void SetStatusInfo(string data)
    {
        if (info)
        {
            info.text = data;
        }
    }

    /// <summary>
    /// Checks run in this order: index, MP3 source, MIDI source, title, id. The first empty field
    /// stops the check with a status message and a toast. Each field that passes is already written
    /// into track or stage, so a failure leaves earlier fields updated. A non-numeric index makes
    /// int.Parse throw. Example: index text 3 stores index 2 on both track and stage.
    /// </summary>
    bool ValidateTrack
    {
        get
        {
            if (string.IsNullOrEmpty(index.text))
            {
                SetStatusInfo("Please fill index...");
                UIToast.ShowNotice("Please fill index...");
                SetFocus(index);
                return false;
            }
            track.index = int.Parse(index.text) - 1;
            stage.index = track.index;

            if (string.IsNullOrEmpty(mp3Url.text))
            {
                SetStatusInfo("Please fill mp3 source...");
                UIToast.ShowNotice("Please fill mp3 source...");
                return false;
            }
            track.urlAudio = mp3Url.text;

            if (string.IsNullOrEmpty(midUrl.text))
            {
                SetStatusInfo("Please fill midi source...");
                UIToast.ShowNotice("Please fill midi source...");
                return false;
            }
            track.urlMidi = midUrl.text;

            if (string.IsNullOrEmpty(title.text))
            {
                SetStatusInfo("Please fill title...");
                UIToast.ShowNotice("Please fill title...");
                SetFocus(title);
                return false;
            }
            track.name = title.text;
            // Artist may be empty and is copied without a check.
            track.artist = subTitle.text;

            if (string.IsNullOrEmpty(id.text))
            {
                SetStatusInfo("Please fill id...");
                UIToast.ShowNotice("Please fill id...");
                SetFocus(id);
                return false;
            }
            track.id = id.text;
            stage.id = track.id;

            return true;
        }
    }

    bool ValidateToMidi
    {
        get
        {
            // With no audio source at all this returns false silently, with no message.
            if (audioFile == null && string.IsNullOrEmpty(track.urlAudio))
            {
                return false;
            }

            if (string.IsNullOrEmpty(mp3Url.text))
            {
                SetStatusInfo("Please fill mp3 source...");
                UIToast.ShowNotice("Please fill mp3 source...");
                return false;
            }
            track.urlAudio = mp3Url.text;
            // Re-reads the path from the field, so the loader uses what is typed now rather than
            // an earlier pick. The index and MIDI path are not checked, since the MIDI file is
            // what gets created.
            audioFile = FileUtils.Convert(track.urlAudio);

            if (string.IsNullOrEmpty(title.text))
            {
                SetStatusInfo("Please fill title...");
                UIToast.ShowNotice("Please fill title...");
                SetFocus(title);
                return false;
            }
            track.name = title.text;
            track.artist = subTitle.text;

            if (string.IsNullOrEmpty(id.text))
            {
                SetStatusInfo("Please fill id...");
                UIToast.ShowNotice("Please fill id...");
                SetFocus(id);
                return false;
            }
            track.id = id.text;
            stage.id = track.id;

            return true;
        }
    }

    void SetFocus(InputField input)
    {
        // Select focuses the field and ActivateInputField opens it for typing.
        input.Select();
        input.ActivateInputField();
    }

    #endregion

    void Save()
    {
        // The status time is set before, and regardless of, the outcome below.
        SetStatusInfo("Update at " + DateTime.Now.ToString("HH:mm dd/MM/yyyy"));
        
        try
        {
            // Matching uses track.id, which ValidateTrack just took from the id field, so changing
            // the id makes the track count as new.
            var checkStageView = StageListView.listView.FirstOrDefault(x => x.track.id == track.id);
            if (checkStageView != null)
            {
                // Fields are copied into the list entry's existing track object. Below, that
                // entry's own stage is pushed, not the edited stage clone.
                checkStageView.track.name = track.name;
                checkStageView.track.artist = track.artist;
                checkStageView.track.urlAudio = track.urlAudio;
                checkStageView.track.urlMidi = track.urlMidi;
                checkStageView.track.index = track.index;
                checkStageView.track.level = track.level;
                checkStageView.track.updateTime = System.DateTime.Now.ToString();
                checkStageView.FillData();

                GameUIManager.UpdateTrackData(checkStageView.track);
                GameUIManager.UpdateStageData(checkStageView.stage);
                GameUIManager.UpdateTrackList();
                GameUIManager.UpdateStageList();

                UIToast.ShowNotice(track.name + " is updated...!");
                anim.Hide();

                // The list is rebuilt, then scrolled to the track's index plus one once the
                // rebuild reports back.
                StageListView.instance.FillData(true, (s) => {
                    StageListView.instance.uiListView.ScrollTo(checkStageView.track.index + 1);
                });
            }
            else
            {
                // A new track is added only when its id appears in neither user tracks nor user
                // stages. Insert throws when track.index exceeds the track count, e.g. index 7
                // with 5 tracks, and that lands in the catch below. The stage is appended at the
                // end.
                if (!GameUIManager.UserData.tracks.Any(x => x.id == track.id))
                {
                    if (!GameUIManager.UserData.stages.Any(x => x.id == track.id))
                    {
                        GameUIManager.UserData.tracks.Insert(track.index, track);
                        GameUIManager.UserData.stages.Add(stage);

                        GameUIManager.UpdateTrackList();
                        GameUIManager.UpdateStageList();
                        UIToast.ShowNotice(track.name + " is added...!");
                        anim.Hide();

                        StageListView.instance.FillData(true, (s) => {
                            StageListView.instance.uiListView.ScrollTo(track.index + 1);
                        });
                    }
                    else
                    {
                        UIToast.ShowNotice(stage.id + " stage id is exit...!");
                    }
                }
                else
                {
                    UIToast.ShowNotice(track.id + " track id is exit...!");
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are shown in the status label and also logged.
            SetStatusInfo(TAG + "Save: " + ex.Message);
            UILog.LogError(TAG + "Save: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    void Delete()
    {
        if (track != null && stage != null)
        {
            // Lookup uses the clone's id, which matches the id field only after a validation has
            // run.
            var checkTrack = GameUIManager.UserData.tracks.FirstOrDefault(x => x.id == track.id);
            if (checkTrack != null)
            {
                // Nothing is removed until the user confirms in the popup.
                GameUIManager.instance.popupMesBox.Show("Delete", "Do you want delete " + track.name + " ???", null, false,
                delegate
                {
                    try
                    {
                        // An http audio URL means the files are in the download cache, named by
                        // the id plus .mp3 and .mid. Otherwise the stored URLs are local paths,
                        // and those files themselves are deleted.
                        if (checkTrack.urlAudio.Contains("http"))
                        {
                            if (WWWHelper.IsCached(checkTrack.id + ".mp3"))
                            {
                                System.IO.File.Delete(WWWHelper.CachePath(checkTrack.id + ".mp3"));
                            }

                            if (WWWHelper.IsCached(checkTrack.id + ".mid"))
                            {
                                System.IO.File.Delete(WWWHelper.CachePath(checkTrack.id + ".mid"));
                            }
                        }
                        else
                        {
                            if (System.IO.File.Exists(checkTrack.urlAudio))
                            {
                                System.IO.File.Delete(checkTrack.urlAudio);
                            }

                            if (System.IO.File.Exists(checkTrack.urlMidi))
                            {
                                System.IO.File.Delete(checkTrack.urlMidi);
                            }
                        }

                        GameUIManager.UserData.tracks.Remove(checkTrack);
                        // Every stage with this id is removed, but only the one matched track; the
                        // data is then saved and the list reloaded.
                        GameUIManager.UserData.stages.RemoveAll(x => x.id == checkTrack.id);
                        GameUIManager.SaveUserData(false, false);
                        GameUIManager.ReloadStageListView();

                        UIToast.ShowNotice(checkTrack.name + " is deleled...!");
                        anim.Hide();
                    }
                    catch (Exception ex)
                    {
                        UILog.LogError(TAG + "Delete: " + ex.Message + "\n" + ex.StackTrace);
                    }
                },
                null);
            }
            else
            {
                UIToast.ShowNotice("Stage null or not found...!");
            }
        }
        else
        {
            UIToast.ShowNotice("Stage null or not found...!");
        }
    }

    void UpLoad()
    {
        UIToast.ShowNotice("Coming soon...!");
    }

    //MIDI CREATER
    void CreateMidiClick()
    {
        // Output is named after the track id, e.g. song1 gives song1.mid, and uses the
        // slider-derived thresholds. The MIDI field gets the new path on success and is cleared on
        // failure.
        CreatMidi(midiPath => {
            if (!string.IsNullOrEmpty(midiPath))
            {
                midUrl.text = midiPath;
            }
            else
            {
                midUrl.text = "";
            }
        }, track.id + ".mid", minRank, minStrength, maxStrength);
    }

    #region MIDI LOADER
    /// <summary>
    /// Shows a loading toast, loads the audio on the instance's coroutine runner, then converts it
    /// to a MIDI file at persistentDataPath/fileName. onDone gets the path on success. It gets null
    /// when the audio fails to load, the conversion fails, or there is no instance.
    /// </summary>
    public static void CreatMidi(System.Action<string> onDone, string fileName, float minRankOnSet = 4, float minStrengthOnSet = 5, float maxStrengthOnSet = 20)
    {
        if (instance != null)
        {
            UIToast.ShowLoading("Creating...", 15f);
            instance.StartCoroutine(DoLoadAudio(audioClip =>
            {
                if (audioClip != null)
                {
                    string midiPath = Application.persistentDataPath + "/" + fileName;

                    instance.SetStatusInfo("Creating midi file...\n" + midiPath);
                    MidiHelper.AudioClipToMidiFile(created =>
                    {
                        if (created)
                        {
                            onDone?.Invoke(midiPath);

                            // Summary built from MidiHelper's static results; timeNotes slots 0, 1
                            // and 2 are shown under the low, mid and high labels.
                            string timeBeatInfo = fileName + " is created!" +
                                                    "\nbpm " + MidiHelper.bpm + " - firstBeat: " + MidiHelper.firstBeat.index +
                                                    " - totalBeats: " + MidiHelper.totalBeats + " - totalNotes: " + MidiHelper.noteDatas.Count() +
                                                    "\ntotalLow " + MidiHelper.timeNotes[0].Count + " - totalMid " + MidiHelper.timeNotes[1].Count + " - totalHigh " + MidiHelper.timeNotes[2].Count
                                                    ;

                            instance.SetStatusInfo(timeBeatInfo);
                        }
                        else
                        {
                            instance.SetStatusInfo("[AudioClipToMidiFile] ERROR!!!");
                            UIToast.ShowError("Creat midi failed...");
                            onDone?.Invoke(null);
                        }
                        // The loading toast is hidden after either conversion outcome.
                        UIToast.Hide(true);
                    }, audioClip, midiPath, minRankOnSet, minStrengthOnSet, maxStrengthOnSet, 0.5f);
                }
                else
                {
                    instance.SetStatusInfo("[LoadFile] ERROR!");
                    UIToast.ShowError("Creat midi failed...");
                    onDone?.Invoke(null);
                }
            }));
        }
        else
        {
            onDone?.Invoke(null);
        }
    }

    /// <summary>
    /// Picks the source from audioFile.filePath. An empty path loads a resource named by the id; a
    /// path containing http downloads it and caches it as id.mp3; anything else loads the local
    /// file with no cache name. Each branch reports through onLoaded, with null on failure, and
    /// names a loaded clip after the id.
    /// </summary>
    static IEnumerator DoLoadAudio(System.Action<AudioClip> onLoaded)
    {
        if (string.IsNullOrEmpty(audioFile.filePath))
        {
            yield return instance.StartCoroutine(WWWHelper.DoLoadResourceAsync<AudioClip>((status, clip) => {
                if (status == (int)LoadStatus.Success && clip != null)
                {
                    clip.name = audioFile.id;
                    onLoaded?.Invoke(clip);
                }
                else
                {
                    onLoaded?.Invoke(null);
                }
            }, audioFile.id));
        }
        else if (audioFile.filePath.Contains("http"))
        {
            string fileName = audioFile.id + ".mp3";
            // A remote file with no cached copy needs a connection; with neither, the load fails
            // at once.
            if (!WWWHelper.IsCached(fileName) && !WWWHelper.IsConnected)
            {
                UIToast.ShowError("Please connect to the internet...");
                onLoaded?.Invoke(null);
            }
            else
            {
                yield return instance.StartCoroutine(WWWHelper.DoLoadFile<AudioClip>((status, clip) => {
                    if (status == (int)LoadStatus.Success && clip != null)
                    {
                        clip.name = audioFile.id;
                        onLoaded?.Invoke(clip);
                    }
                    else
                    {
                        onLoaded?.Invoke(null);
                    }
                }, audioFile.filePath, fileName, 1000));
            }
        }
        else
        {
            yield return instance.StartCoroutine(WWWHelper.DoLoadFile<AudioClip>((status, clip) => {
                if (status == (int)LoadStatus.Success && clip != null)
                {
                    clip.name = audioFile.id;
                    onLoaded?.Invoke(clip);
                }
                else
                {
                    onLoaded?.Invoke(null);
                }
            }, audioFile.filePath, "", 1000));
        }
    }
    #endregion
}
