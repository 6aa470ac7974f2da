/*
 * Watches an AudioSource's spectrum and fires rhythm events when the current peak comes close to a
 * slowly decaying running maximum. UpdateAnalysis runs from Update or LateUpdate, picked by the
 * analysis setting, or from neither when it is None. Each hit starts a pause of maxInterval
 * seconds; otherwise the maximum sinks toward minValue every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class RhythmHelper : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource = null;

    private enum AnalysisIn { None, Update, LateUpdate }
    [SerializeField] private AnalysisIn analysis = AnalysisIn.LateUpdate;
    [Space(10)]
    [Tooltip("FFTWindow to use, it is a type of filter. Rectangular = Very Low filter, BlackmanHarris = Very High filter. Recommended = Blackman")]
    [SerializeField] private FFTWindow method = FFTWindow.Blackman;
    /// <summary>
    /// Unity's GetSpectrumData needs this to be a power of two from 64 to 8192.
    /// </summary>
    [SerializeField] private int channelValue = 2048;     //FFT channel or sample value
    [SerializeField] private int spectrumQuantity = 128;  //Sample/2 (2^7 -> 128)
    [Tooltip("Rhythm Particles Interval Time (Recommended: 0.05 Seconds).")]
    [SerializeField] [Range(0.01f, 1)] private float maxInterval = 0.05f;          //Particle intervals (Recommended: 0.05 seconds)
    [Tooltip("Rhythm Sensibility, highter values is equal to more particles. Recommended: 5")]
    [SerializeField] [Range(0, 20)] private float sensibility = 5f;     //Particle Sensibility (Recommended: 5)
    [SerializeField] [Range(1, 20)] private int musicDataScale = 5;     //It is only a data array index multiplier.
    [Tooltip("Rhythm Minimum Sensibility. This don't need to change, use Rhythm Sensibility instead. Recommended: 1.5")]
    [SerializeField] [Range(0.1f, 2)] private float minValue = 1.5f;     //Minimum particle sensibility, obtain music data level lower than this value no generate particles

    [Space(10)]
    [SerializeField] private float lastValue;
    [SerializeField] private float maxValue;
    private float remainingTime;
    private bool rhythmSurpassed;

    private int halfValue;
    private int spectrumLeft;
    private float[] spectrumLeftData;
    private int spectrumRight;
    private float[] spectrumRightData;

    private List<float> spectrumList = new List<float>();

    #region Events

    [System.Serializable]
    public class RhythmEvent : UnityEngine.Events.UnityEvent { }

    [SerializeField] RhythmEvent m_RhythmEvent = new RhythmEvent();
    private RhythmEvent OnRhythm
    {
        get { return m_RhythmEvent; }
        set { m_RhythmEvent = value; }
    }
    public static event System.Action<float> OnRhythmHandle;

    #endregion
    private static RhythmHelper instance;

    void Awake()
    {
        instance = this;
        // With defaults halfValue is 64, so the loop reads bins 0 to 63*5 = 315. (halfValue - 1) *
        // musicDataScale must stay below channelValue.
        halfValue = spectrumQuantity / 2;
        spectrumLeftData = new float[channelValue];
        spectrumRightData = new float[channelValue];
    }

    void Update()
    {
        if (analysis == AnalysisIn.Update) { UpdateAnalysis(); }
    }

    void LateUpdate()
    {
        if (analysis == AnalysisIn.LateUpdate) { UpdateAnalysis(); }
    }

    void UpdateAnalysis()
    {
        if (remainingTime <= 0)
        {
            if (audioSource != null && audioSource.clip != null && audioSource.volume > 0)
            {
                audioSource.GetSpectrumData(spectrumLeftData, 0, method);

                spectrumList.Clear();

                for (int i = 0; i < halfValue; i++)
                {
                    spectrumLeft = i * musicDataScale;
                    spectrumList.Add(spectrumLeftData[spectrumLeft]);
                }

                // Example: a loudest sampled bin of 0.4 with sensibility 5 gives lastValue 2.0.
                lastValue = Mathf.Max(spectrumList.ToArray()) * sensibility;
            }
            else  { lastValue = minValue; }

            // A silent or missing source sets lastValue to minValue, so the maximum never falls
            // below that floor.
            if (maxValue < lastValue) { maxValue = lastValue; }

            // With maxValue 2.0 a hit needs lastValue above 1.5. A reading that has just raised
            // maxValue always counts as a hit.
            if (lastValue > maxValue * 0.75f) { rhythmSurpassed = true; }

            // During the first second of playback no event fires, but the hit still starts the
            // pause below.
            if (rhythmSurpassed && this.audioSource != null && this.audioSource.time > 1)
            {

                if (OnRhythm != null) { OnRhythm.Invoke(); }
                // Static subscribers get the scaled peak.
                if (OnRhythmHandle != null) { OnRhythmHandle(lastValue); }
            }
        }

        if (rhythmSurpassed)
        {
            rhythmSurpassed = false;
            remainingTime = maxInterval;
        }
        else
        {
            // The decay is per frame, 0.0025 with defaults, not per second. It also keeps running
            // while a pause counts down.
            maxValue -= maxInterval * 0.05f;
            if (maxValue < minValue) { maxValue = minValue; }

            remainingTime -= Time.deltaTime;
        }
    }


}
