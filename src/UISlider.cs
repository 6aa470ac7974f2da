using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider whose stored value is its shown value times scale (the latency slider shows
/// milliseconds and keeps seconds).
/// </summary>
public class UISlider : MonoBehaviour
{
    public Slider slider;
    public float scale = 1f;

    public float ScaleValue => slider.value * scale;

    public void SetValueScaled(float value)
    {
        slider.value = value / scale;
    }
}
