/*
 * Wraps a RhythmTool and a RhythmEventProvider found on the same GameObject and exposes playback,
 * pitch and state through static members that all go through the instance set in Awake. Static
 * calls such as Play, Stop, Pause and SetPitch use that instance without a null check, so Awake
 * must have run first. Beat and onset events from the provider pass through OnBeat and OnSet,
 * which filter onsets, update particles and labels while the controls toggle is on, and then
 * forward to static subscribers. Music on/off and latency are saved in PlayerPrefs and restored in
 * Start. Clips load asynchronously from Resources, with progress reported through a callback.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MusicController : MonoBehaviour
{
    /// <summary>
    /// Onsets ranked below onSetMinRank are kept only when their strength lies within
    /// [onSetMinStrength, onSetMaxStrength]. Onsets at or above that rank always pass. With the
    /// defaults, rank 2 and strength 25 is dropped, while rank 3 and strength 25 passes.
    /// </summary>
    [Header("OnSet Config")]
    [SerializeField, Range(1f, 5f)]
    private float onSetMinRank = 3f;
    [SerializeField, Range(0f, 10f)]
    private float onSetMinStrength = 5f;
    [SerializeField, Range(5f, 20f)]
    private float onSetMaxStrength = 20f;

    /// <summary>
    /// Raised from OnBeat and OnSet after filtering, so subscribers never see onsets that the rank
    /// and strength rules reject.
    /// </summary>
    public static event Action<Beat> OnBeatHandle;
    public static event Action<OnsetType, Onset> OnSetHandle;

    /// <summary>
    /// Set in Awake. If several controllers exist, the last one to wake wins.
    /// </summary>
    private static MusicController instance { get; set; }
    /// <summary>
    /// Also writes the result into the static isRealPlaying field. Returns false when there is no
    /// instance or no RhythmTool.
    /// </summary>
    public static bool IsRealPlaying
    {
        get
        {
            if (instance != null && instance.rhythmTool != null)
            {
                isRealPlaying = instance.rhythmTool.audioSourceReal.isPlaying;
                return isRealPlaying;
            }
            return false;
        }
    }

    /// <summary>
    /// Reads through the static instance rather than this, as do the other instance properties
    /// below.
    /// </summary>
    public bool IsFakePlaying
    {
        get
        {
            if (instance != null && instance.rhythmTool != null)
            {
                isFakePlaying = instance.rhythmTool.audioSourceFake.isPlaying;
                return isFakePlaying;
            }
            return false;
        }
    }

    public float TimeFake
    {
        get
        {
            if (instance != null && instance.rhythmTool != null)
            {
                return instance.rhythmTool.audioSourceFake.time;
            }
            // Returns -1 when unavailable, while TimeReal returns 0 in the same case.
            return -1;
        }
    }

    public bool SongIsLoaded
    {
        get
        {
            if (instance != null && instance.rhythmTool != null)
            {
                return instance.rhythmTool.songLoaded;
            }
            return false;
        }
        set
        {
            if (instance != null && instance.rhythmTool != null)
            {
                instance.rhythmTool.songLoaded = value;
            }
        }
    }

    public static float TimeReal
    {
        get
        {
            if (instance != null && instance.rhythmTool != null)
            {
                return instance.rhythmTool.audioSourceReal.time;
            }
            return 0;
        }
    }

    /// <summary>
    /// Has no null check, so it throws if the instance or its RhythmTool is missing.
    /// </summary>
    public AudioSource AudioSourceReal { get {
            return instance.rhythmTool.audioSourceReal;
        } }
    public AudioSource AudioSourceFake
    {
        get
        {
            return instance.rhythmTool.audioSourceFake;
        }
    }

    /// <summary>
    /// Play passes latency + latencyExtend to the RhythmTool. That is 0.225 by default, or 0.175
    /// once CheckLatency loads the 0.075 fallback.
    /// </summary>
    public static float latency = .125f;
    public static float latencyExtend = .1f;

    private RhythmTool rhythmTool;
    private RhythmEventProvider rhythmEvent;

    private AudioClip audioClip;
    /// <summary>
    /// Stored by Init for a newly loaded clip and invoked from SongLoaded when the provider reports
    /// the load.
    /// </summary>
    private System.Action onSongLoaded;
    public System.Action onSongEnd;

    [SerializeField]
    private ParticleSystem particleOnSetLow, particleOnSetMid,
        particleOnSetHigh, particleOnBeat;

    [SerializeField]
    private Text bpm;

    [SerializeField]
    private Button playOrStop;

    [SerializeField]
    private Text playOrStopIcon;

    private static bool isRealPlaying;
    private bool isFakePlaying;


    [SerializeField]
    private Toggle controlsToggle;
    [SerializeField]
    private GameObject[] controls;
    [SerializeField]
    public Toggle musicToggle;

    [SerializeField]
    private UISlider latencySlider;

    void Awake()
    {
        instance = this;

        if (rhythmTool == null)
        {
            rhythmTool = GetComponent<RhythmTool>();
        }

        if (rhythmEvent == null)
        {
            rhythmEvent = GetComponent<RhythmEventProvider>();
        }

        // Throws if no RhythmEventProvider is on this GameObject, because GetComponent then leaves
        // rhythmEvent null.
        rhythmEvent.SongLoaded += SongLoaded;
        rhythmEvent.SongEnded += SongEnded;
        rhythmEvent.OnBeat += OnBeat;
        rhythmEvent.OnSet += OnSet;

        if (playOrStop)
        {
            // When idle, plays from time 0 without looping and with a 1 second fade. Otherwise it
            // stops with the default pitch flag and a 1.5 second fade.
            playOrStop.onClick.AddListener(() => {
                if (!IsFakePlaying)
                {
                    MusicController.Play(0, false, 1);
                }
                else
                {
                    MusicController.Stop(null);
                }
            });
        }
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so the icon reflects any play or stop issued earlier in the frame. It
        // shows one icon-font glyph while playing and another while stopped.
        if (controlsToggle && controlsToggle.isOn && playOrStopIcon)
        {
            if (IsFakePlaying)
            {
                playOrStopIcon.text = "\uE102";

            }
            else
            {
                playOrStopIcon.text = "\uE15B";

            }
        }
    }

    void OnSet(OnsetType type, Onset onset)
    {
        // Filtering comes before both the particles and the OnSetHandle forward, so a rejected
        // onset has no effect at all.
        if(onset.rank < onSetMinRank)
        {
            if(onset.strength > onSetMaxStrength ||
                onset.strength < onSetMinStrength)
            {
                return;
            }
        }

        if (controlsToggle && controlsToggle.isOn)
        {
            switch (type)
            {
                case OnsetType.Low:
                    if (particleOnSetLow != null)
                    {
                        particleOnSetLow.Emit(1);
                    }
                    break;
                case OnsetType.Mid:
                    if (particleOnSetMid != null)
                    {
                        particleOnSetMid.Emit(1);
                    }
                    break;
                case OnsetType.High:
                    if (particleOnSetHigh != null)
                    {
                        particleOnSetHigh.Emit(1);
                    }
                    break;
                // An onset of type All emits the beat particle, not an onset particle.
                case OnsetType.All:
                    if (particleOnBeat != null)
                    {
                        particleOnBeat.Emit(1);
                    }
                    break;
            }
        }

        if (OnSetHandle != null)
        {
            OnSetHandle(type, onset);
        }
    }

    void OnBeat(Beat beat)
    {
        if(OnBeatHandle != null)
        {
            OnBeatHandle(beat);
        }

        if (controlsToggle && controlsToggle.isOn && bpm)
        {
            // Only updated while the controls toggle is on, but the beat is forwarded to
            // subscribers regardless.
            bpm.text = "BMP: " + beat.bpm;
        }
    }

    public void SliderRankChanged(Slider slider)
    {
        onSetMinRank = slider.value;
    }

    public void SliderMinStrengthChanged(Slider slider)
    {
        onSetMinStrength = slider.value;
    }

    /// <summary>
    /// The three slider callbacks do not check the values against each other. If min strength
    /// exceeds max, every low-rank onset is dropped.
    /// </summary>
    public void SliderMaxStrengthChanged(Slider slider)
    {
        onSetMaxStrength = slider.value;
    }

    void Start()
    {
        // Restores the music toggle and latency before the controls' visibility is applied.
        CheckMusic();
        CheckLatency();
        CheckShowHideControls();
    }

    public static void Init(Action actionOnDone, AudioClip clip, bool autoPlay = true, bool loop = true)
    {
        // The wrapper runs after the clip is ready. It optionally starts looping playback from 0
        // with a 0.5 second fade, then calls the caller's callback.
        instance.Init(() => {
            if (autoPlay)
            {
                Play(0, loop, 0.5f);
            }
            if (actionOnDone != null)
            {
                actionOnDone();
            }
        }, clip);
    }

    void Init(Action actionOnDone, AudioClip clip, float fadeTime = .25f)
    {
        // Clips are compared by name. A new or differently named clip reinitialises RhythmTool and
        // defers the callback until SongLoaded. The same name skips reloading and calls back at
        // once.
        if (audioClip == null || audioClip.name != clip.name)
        {
            audioClip = clip;
            SongIsLoaded = false;
            onSongLoaded = actionOnDone;
            rhythmTool.Init(audioClip, fadeTime);
        }
        else if (audioClip != null && audioClip.name == clip.name)
        {
            if (actionOnDone != null)
            {
                actionOnDone();
            }
        }
        else
        {
            Stop(() => {
                if (actionOnDone != null)
                {
                    actionOnDone();
                }
            }, false, .25f);
        }
    }

    void SongLoaded()
    {
        if (onSongLoaded != null)
        {
            onSongLoaded();
        }
    }

    void SongEnded()
    {
        if (onSongEnd != null)
        {
            onSongEnd();
        }
    }

    public static void Play(float time = 0, bool loop = false, float fadeTime = .5f, float delayRealAudio = 0, TweenCallback actionOnLatency = null)
    {
        // Does nothing if RhythmTool is already playing. The fifth argument is 1 when there is no
        // music toggle or it is on, and 0 when it is off, so muted playback still starts.
        if (!instance.rhythmTool.isPlaying)
        {
            instance.rhythmTool.Play((onDone) => {
                if(actionOnLatency!= null)
                {
                    actionOnLatency();
                }
            }, loop, time, instance.musicToggle == null ? 1 : instance.musicToggle.isOn ? 1 : 0, fadeTime, delayRealAudio , latency + latencyExtend);
        }
    }

    public static void Stop(Action actionOnDone, bool pitch = true, float fadeTime = 1.5f)
    {
        instance.rhythmTool.Stop(actionOnDone, pitch, fadeTime);
    }

    public static void Pause(bool pause)
    {
        if (pause)
        {
            instance.rhythmTool.Pause();
        }
        else
        {
            instance.rhythmTool.UnPause();
        }
    }

    public static void SetPitch(float pitch, float timeAnim = 0, TweenCallback<float> onUpdate = null)
    {
        instance.rhythmTool.SetPitch(pitch, timeAnim, onUpdate);
    }

    public void CheckShowHideControls()
    {
        if (controls != null && controlsToggle)
        {
            foreach (var c in controls)
            {
                c.SetActive(controlsToggle.isOn);
            }
        }
    }

    public static bool musicIsOn
    {
        get
        {
            // Reports on when there is no instance or no toggle, matching the 1 passed to
            // RhythmTool in Play.
            return (!instance || !instance.musicToggle || instance.musicToggle.isOn);
        }
    }

    void CheckMusic()
    {
        if (musicToggle)
        {
            // A missing key counts as music on.
            musicToggle.isOn = PlayerPrefs.GetInt("musicToggle", 1) == 1;
        }
    }

    public void ToggleMusic()
    {
        if (musicToggle)
        {
            // Saves the new state before fading, so the preference persists even when RhythmTool
            // is not playing.
            PlayerPrefs.SetInt("musicToggle", musicToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();

            if (musicToggle.isOn)
            {
                rhythmTool.FadeIn(null, 1, .125f);
            }
            else
            {
                rhythmTool.FadeOut(null, .5f);
            }
        }
    }

    void CheckLatency()
    {
        if (latencySlider)
        {
            // Only loaded when a slider exists. Otherwise latency keeps its static default of
            // 0.125.
            latency = PlayerPrefs.GetFloat("latency", .075f);
            latencySlider.SetValueScaled(latency);
        }
    }

    public void SliderLatency()
    {
        // Uses latencySlider without a null check and saves the scaled value that is also applied
        // immediately.
        PlayerPrefs.SetFloat("latency", latencySlider.ScaleValue);
        PlayerPrefs.Save();

        latency = latencySlider.ScaleValue;
    }

    public void LoadAudioClip(Action<float, AudioClip> actionOnLoad, string fileName)
    {
        StartCoroutine(DoLoadAudioClip(actionOnLoad, fileName));
    }

    /// <summary>
    /// Reports progress with a null clip every frame while loading. On success it reports 1 with
    /// the clip; on a missing asset it logs and reports -1 with null, so callers can tell failure
    /// by the negative progress. actionOnLoad must not be null.
    /// </summary>
    public  IEnumerator DoLoadAudioClip(Action<float, AudioClip> actionOnLoad, string fileName)
    {
        ResourceRequest request = Resources.LoadAsync<AudioClip>(fileName);
        while (!request.isDone)
        {
            actionOnLoad(request.progress, null);
            yield return null;
        }

        if (request.isDone && request.asset != null)
        {
            actionOnLoad(1, request.asset as AudioClip);
            yield break;
        }

        UILog.LogError("DoLoadAudioClip: " + fileName + " NOT FOUND");

        actionOnLoad(-1, null);
    }
}
