using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The stage loading view: a fill that grows while the map is built.
/// </summary>
public class UILoadGame : MonoBehaviour
{
    public Image fill;
    public Text status;

    static UILoadGame instance;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A negative value only moves the fill on by a step: the length of the work is unknown.
    /// </summary>
    public static void Process(float value, float max, string text)
    {
        if (instance == null)
        {
            return;
        }
        instance.fill.fillAmount = value < 0 ? Mathf.Min(instance.fill.fillAmount + 0.02f, 0.99f) : value / max;
        instance.status.text = text;
    }

    public static void ResetView()
    {
        if (instance == null)
        {
            return;
        }
        instance.fill.fillAmount = 0;
        instance.status.text = "";
    }
}
