/*
 * Holds static settings for the graphic quality and the screen names, and plays sound effects.
 * SoundEfx loads a clip from Resources under sfx/ by name and plays it on the single sfxSource. A
 * clip that is still playing is cut off. Nothing plays before Awake sets instance, or when no clip
 * has that name.
 */
using UnityEngine;

public enum GraphicQuality
{
    Low = 1,
    Medium = 2,
    High = 3
}

/// <summary>
/// Screen names for analytics, the graphic quality and the sound effects (Resources/sfx).
/// </summary>
public class UIManager : MonoBehaviour
{
    public static GraphicQuality graphicQuality = GraphicQuality.High;
    public static string screenMainName = "Main";
    public static string screenPopupName = "None";

    public AudioSource sfxSource;

    static UIManager instance;

    void Awake()
    {
        instance = this;
    }

    public static void SoundEfx(string name)
    {
        if (instance == null)
        {
            return;
        }
        var clip = Resources.Load<AudioClip>("sfx/" + name);
        if (clip != null)
        {
            instance.sfxSource.clip = clip;
            instance.sfxSource.Play();
        }
    }
}
