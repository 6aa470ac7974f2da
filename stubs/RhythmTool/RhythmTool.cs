// Stand-in for the RhythmTool asset (RhythmTool component): loads a song, analysing it for
// onsets and beats (SongAnalysis), and plays it through two silent AudioSources: the "fake" one is
// the one heard, the "real" one the clock the game compares with. As the real one's time passes
// a beat or an onset, OnBeat or OnSet goes to the RhythmEventProviders on this object and its
// children, and SongEnded when it runs out. Fades, pitch slides and the latency wait follow the
// engine clock in Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class RhythmTool : MonoBehaviour
{
    // Frames analysed per engine frame while a song loads.
    const int FramesPerStep = 2000;

    public AudioSource audioSourceReal;
    public AudioSource audioSourceFake;
    public bool preAnalyze;

    AudioClip song;
    Coroutine loading;
    AnalysisData[] bands = NoOnsets();
    float frameLength = (float)SongAnalysis.Hop / 44100;
    int frameCount;

    bool songPlaying;
    bool paused;
    int nextFrame;
    float lastTime;

    Action<bool> latencyDone;
    float latencyLeft;

    bool fading;
    float fadeFrom;
    float fadeTo;
    float fadeTime;
    float fadeElapsed;
    Action fadeDone;
    bool fadeStops;
    bool fadePitch;
    float pitchBeforeStop;
    Action stopDone;

    bool sliding;
    float slideFrom;
    float slideTo;
    float slideTime;
    float slideElapsed;
    TweenCallback<float> slideUpdate;

    public event Action SongLoaded;

    /// <summary>Analysis progress, 0 to 100.</summary>
    public event Action<float> AnalyzeProcess;

    public bool songLoaded { get; set; }

    public bool isPlaying
    {
        get
        {
            EnsureSources();
            return audioSourceReal.isPlaying || audioSourceFake.isPlaying;
        }
    }

    public AnalysisData low => bands[(int)OnsetType.Low];
    public AnalysisData mid => bands[(int)OnsetType.Mid];
    public AnalysisData high => bands[(int)OnsetType.High];
    public ReadOnlyDictionary<int, Beat> beats { get; private set; } = NoBeats();

    /// <summary>Setting a clip stops playback and analyses it; SongLoaded follows on a later frame.</summary>
    public AudioClip audioClip
    {
        get => song;
        set
        {
            EnsureSources();
            StopNow();
            if (loading != null)
            {
                StopCoroutine(loading);
                loading = null;
            }
            song = value;
            songLoaded = false;
            audioSourceReal.clip = value;
            audioSourceFake.clip = value;
            if (value == null)
            {
                return;
            }
            if (isActiveAndEnabled)
            {
                loading = StartCoroutine(Load(value));
            }
            else
            {
                // No frames run for an inactive object: analyse at once.
                var work = Load(value);
                while (work.MoveNext())
                {
                }
            }
        }
    }

    /// <summary>Seconds per analysis frame.</summary>
    public float getFrameLength() => frameLength;

    /// <summary>Forgets the onsets and beats of the last analysis.</summary>
    public void FreeMemory()
    {
        bands = NoOnsets();
        beats = NoBeats();
        frameCount = 0;
    }

    static AnalysisData[] NoOnsets() => Enumerable.Range(0, 4).Select(_ => new AnalysisData(new Dictionary<int, Onset>())).ToArray();

    static ReadOnlyDictionary<int, Beat> NoBeats() => new ReadOnlyDictionary<int, Beat>(new Dictionary<int, Beat>());

    /// <summary>Fades out what plays over fadeTime, then loads the clip as audioClip does.</summary>
    public void Init(AudioClip clip, float fadeTime)
    {
        if (isPlaying)
        {
            Stop(() => audioClip = clip, false, fadeTime);
        }
        else
        {
            audioClip = clip;
        }
    }

    /// <summary>
    /// Plays the loaded clip from time: the heard source at once, fading in to volume over
    /// fadeTime, the clock source after delayRealAudio seconds. onLatencyDone(true) runs once
    /// latency seconds of playing have passed (not if stopped before).
    /// </summary>
    public void Play(Action<bool> onLatencyDone, bool loop, float time, float volume, float fadeTime, float delayRealAudio, float latency)
    {
        EnsureSources();
        StopNow();
        if (song == null)
        {
            Debug.LogWarning("RhythmTool: no song to play");
            return;
        }
        audioSourceFake.loop = loop;
        audioSourceReal.loop = loop;
        audioSourceFake.volume = fadeTime > 0f ? 0f : volume;
        audioSourceFake.Play();
        audioSourceFake.time = time;
        audioSourceReal.volume = 0f;
        audioSourceReal.PlayAfter(delayRealAudio);
        audioSourceReal.time = time;
        lastTime = audioSourceReal.time;
        nextFrame = Mathf.CeilToInt(lastTime / frameLength);
        songPlaying = true;
        latencyDone = onLatencyDone;
        latencyLeft = latency;
        if (fadeTime > 0f)
        {
            StartFade(volume, fadeTime, null, false, false);
        }
    }

    /// <summary>
    /// Fades the heard source out over fadeTime (with pitch, sliding the pitch down to half as
    /// well), then stops both sources and runs onDone; at once when nothing plays.
    /// </summary>
    public void Stop(Action onDone, bool pitch, float fadeTime)
    {
        EnsureSources();
        stopDone += onDone;
        latencyDone = null;
        if (!isPlaying || fadeTime <= 0f || !isActiveAndEnabled)
        {
            StopNow();
        }
        else if (!fadeStops)
        {
            sliding = false;
            pitchBeforeStop = audioSourceFake.pitch;
            StartFade(0f, fadeTime, null, true, pitch);
        }
    }

    public void Pause()
    {
        EnsureSources();
        if (songPlaying && !paused)
        {
            paused = true;
            audioSourceReal.Pause();
            audioSourceFake.Pause();
        }
    }

    public void UnPause()
    {
        EnsureSources();
        if (paused)
        {
            paused = false;
            audioSourceReal.UnPause();
            audioSourceFake.UnPause();
        }
    }

    /// <summary>Fades the heard source to volume over fadeTime; a running Stop goes on and onDone waits for it.</summary>
    public void FadeIn(Action onDone, float volume, float fadeTime)
    {
        EnsureSources();
        if (fadeStops)
        {
            stopDone += onDone;
            return;
        }
        StartFade(volume, fadeTime, onDone, false, false);
    }

    /// <summary>Fades the heard source to silence over fadeTime, still playing.</summary>
    public void FadeOut(Action onDone, float fadeTime)
    {
        FadeIn(onDone, 0f, fadeTime);
    }

    /// <summary>Slides both sources' pitch to pitch over time seconds, passing each step's pitch to onUpdate.</summary>
    public void SetPitch(float pitch, float time, TweenCallback<float> onUpdate)
    {
        EnsureSources();
        slideFrom = audioSourceFake.pitch;
        slideTo = pitch;
        slideTime = time;
        slideElapsed = 0f;
        slideUpdate = onUpdate;
        sliding = true;
        if (time <= 0f || !isActiveAndEnabled)
        {
            StepSlide(0f);
        }
    }

    void Awake()
    {
        EnsureSources();
    }

    void EnsureSources()
    {
        if (audioSourceReal == null)
        {
            audioSourceReal = NewSource("AudioSourceReal");
        }
        if (audioSourceFake == null)
        {
            audioSourceFake = NewSource("AudioSourceFake");
        }
    }

    AudioSource NewSource(string objectName)
    {
        var child = new GameObject(objectName);
        child.transform.SetParent(transform, false);
        return child.AddComponent<AudioSource>();
    }

    IEnumerator Load(AudioClip clip)
    {
        yield return null;
        var work = new SongAnalysis(clip);
        while (!work.Step(FramesPerStep))
        {
            AnalyzeProcess?.Invoke(work.progress * 100f);
            yield return null;
        }
        work.Finish();
        bands = work.bands;
        beats = work.beats;
        frameLength = work.frameLength;
        frameCount = work.frameCount;
        loading = null;
        songLoaded = true;
        AnalyzeProcess?.Invoke(100f);
        yield return null;
        SongLoaded?.Invoke();
        foreach (var provider in GetComponentsInChildren<RhythmEventProvider>())
        {
            provider.RaiseSongLoaded();
        }
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (fading)
        {
            StepFade(dt);
        }
        if (sliding)
        {
            StepSlide(dt);
        }
        if (!songPlaying || paused)
        {
            return;
        }
        if (!audioSourceReal.isPlaying)
        {
            Dispatch(frameCount - 1);
            if (songPlaying)
            {
                songPlaying = false;
                latencyDone = null;
                audioSourceFake.Stop();
                foreach (var provider in GetComponentsInChildren<RhythmEventProvider>())
                {
                    provider.RaiseSongEnded();
                }
            }
            return;
        }
        float now = audioSourceReal.time;
        if (now < lastTime && audioSourceReal.loop)
        {
            Dispatch(frameCount - 1);
            nextFrame = 0;
        }
        lastTime = now;
        Dispatch(Mathf.FloorToInt(now / frameLength));
        if (songPlaying && latencyDone != null)
        {
            latencyLeft -= dt;
            if (latencyLeft <= 0f)
            {
                var done = latencyDone;
                latencyDone = null;
                done(true);
            }
        }
    }

    /// <summary>Raises the beats and onsets of frames nextFrame to last.</summary>
    void Dispatch(int last)
    {
        var providers = GetComponentsInChildren<RhythmEventProvider>();
        for (; nextFrame <= last && songPlaying; nextFrame++)
        {
            if (beats.TryGetValue(nextFrame, out var beat))
            {
                foreach (var provider in providers)
                {
                    provider.RaiseBeat(beat);
                }
            }
            for (int band = 0; band < bands.Length; band++)
            {
                if (bands[band].onsets.TryGetValue(nextFrame, out var onset))
                {
                    foreach (var provider in providers)
                    {
                        provider.RaiseOnset((OnsetType)band, onset);
                    }
                }
            }
        }
    }

    void StartFade(float volume, float time, Action onDone, bool stops, bool pitchDown)
    {
        fading = true;
        fadeFrom = audioSourceFake.volume;
        fadeTo = volume;
        fadeTime = time;
        fadeElapsed = 0f;
        fadeDone = onDone;
        fadeStops = stops;
        fadePitch = pitchDown;
        if (time <= 0f || !isActiveAndEnabled)
        {
            StepFade(0f);
        }
    }

    void StepFade(float dt)
    {
        fadeElapsed += dt;
        float k = fadeTime > 0f ? Mathf.Clamp01(fadeElapsed / fadeTime) : 1f;
        audioSourceFake.volume = Mathf.Lerp(fadeFrom, fadeTo, k);
        if (fadePitch)
        {
            SetSourcesPitch(pitchBeforeStop * Mathf.Lerp(1f, 0.5f, k));
        }
        if (k < 1f)
        {
            return;
        }
        fading = false;
        if (fadeStops)
        {
            StopNow();
        }
        else
        {
            var done = fadeDone;
            fadeDone = null;
            done?.Invoke();
        }
    }

    void StepSlide(float dt)
    {
        slideElapsed += dt;
        float k = slideTime > 0f ? Mathf.Clamp01(slideElapsed / slideTime) : 1f;
        float pitch = Mathf.Lerp(slideFrom, slideTo, k);
        SetSourcesPitch(pitch);
        if (k >= 1f)
        {
            sliding = false;
        }
        slideUpdate?.Invoke(pitch);
    }

    void SetSourcesPitch(float pitch)
    {
        audioSourceReal.pitch = pitch;
        audioSourceFake.pitch = pitch;
    }

    /// <summary>Stops both sources and any fade now, then runs the callbacks of pending Stops.</summary>
    void StopNow()
    {
        if (fadeStops && fadePitch)
        {
            SetSourcesPitch(pitchBeforeStop);
        }
        fading = false;
        fadeStops = false;
        fadePitch = false;
        fadeDone = null;
        latencyDone = null;
        songPlaying = false;
        paused = false;
        audioSourceReal.Stop();
        audioSourceFake.Stop();
        var done = stopDone;
        stopDone = null;
        done?.Invoke();
    }
}
