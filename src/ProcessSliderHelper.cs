using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The run's progress bar with its star checkpoints; the handle is where collected stars fly to.
/// </summary>
public class ProcessSliderHelper : MonoBehaviour
{
    public Slider slider;
    public Transform sliderHandle;

    /// <summary>
    /// process runs from 0 to 100.
    /// </summary>
    public void SetValue(float process)
    {
        slider.value = Mathf.Clamp(process, 0, 100) / 100f;
    }
}
