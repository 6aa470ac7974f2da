/*
 * Keeps one accent color and one accent gradient, and repaints registered UI Images and Texts with
 * them. Add paints a component at once and remembers it in a static list. UpdateColor repaints
 * every remembered entry; it runs from Start and whenever a setter stores a new value. The static
 * instance is set in Awake; before that, the getters return built-in fallbacks and the setters do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// One registered target. The constructor used sets either image or text, and the other stays null;
/// alpha (0–255) is used only when there is no gradient.
/// </summary>
public class ColorData
{
    public Image image;
    public Text text;
    public int alpha;
    public UIGradient gradient;

    public ColorData(Image image, int alpha, UIGradient gradient)
    {
        this.image = image;
        this.alpha = alpha;
        this.gradient = gradient;
    }

    public ColorData(Text text, int alpha, UIGradient gradient)
    {
        this.text = text;
        this.alpha = alpha;
        this.gradient = gradient;
    }
}

public class ColorHelper : MonoBehaviour
{
    public static ColorHelper instance;

    /// <summary>
    /// The AccentColor getter and setter treat a value equal to default(Color), with all components
    /// zero, as unset.
    /// </summary>
    [SerializeField] Color accentColor = new Color32(200, 10, 00, 255);
    public static Color AccentColor
    {
        get
        {
            if (instance != null)
            {
                if (instance.accentColor != default(Color))
                {
                    return instance.accentColor;
                }
            }

            return new Color32(200, 10, 00, 255);
        }
        set
        {
            // Nothing happens without an instance, or for an equal or default value; a real change
            // is stored and then repaints all entries.
            if (instance != null && instance.accentColor != value)
            {
                if (value != default(Color))
                {
                    instance.accentColor = value;

                    UpdateColor();
                }
            }
        }
    }

    [SerializeField] Gradient accentGradient = new Gradient()
    {
        colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(165, 0, 75, 255), 0f), new GradientColorKey(new Color32(200, 25, 25, 255), 1f) }
    };

    public static Gradient AccentGradient
    {
        get
        {
            if (instance != null && instance.accentGradient != null) { return instance.accentGradient; }

            return new Gradient()
            {
                colorKeys = new GradientColorKey[] { new GradientColorKey(new Color32(165, 0, 75, 255), 0f), new GradientColorKey(new Color32(200, 25, 25, 255), 1f) }
            };
        }
        set
        {
            if (instance != null && instance.accentGradient != value && value != null)
            {
                instance.accentGradient = value;

                UpdateColor();
            }
        }
    }

    /// <summary>
    /// Lists read by UpdateColor. Only Add writes to them, and it rejects a component that is
    /// already listed.
    /// </summary>
    public static List<ColorData> images = new List<ColorData>();
    public static List<ColorData> texts = new List<ColorData>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        UpdateColor();
    }

    /// <summary>
    /// A non-default color goes through the AccentColor setter, which repaints on its own. The
    /// default argument is rejected by that setter, so a plain call only repaints. Each gradient
    /// entry gets a white base and the accent gradient; other entries get the accent RGB with their
    /// own alpha, e.g. alpha 128 gives 128/255 ≈ 0.50.
    /// </summary>
    public static void UpdateColor(Color color = default(Color))
    {
        Debug.Log("UpdateColor - images: " + images.Count + "- texts: " + texts.Count);
        AccentColor = color;

        foreach (ColorData cd in images)
        {
            // Unity's bool conversion is false for a null or destroyed UIGradient, so such an
            // entry gets a flat color instead.
            if (cd.gradient)
            {
                cd.image.color = new Color(1f, 1f, 1f);
                cd.gradient.EffectGradient = AccentGradient;
            }
            else
            {
                cd.image.color = new Color(AccentColor.r, AccentColor.g, AccentColor.b, cd.alpha / 255f);
            }
        }

        foreach (ColorData cd in texts)
        {
            if (cd.gradient)
            {
                cd.text.color = new Color(1f, 1f, 1f);
                cd.gradient.EffectGradient = AccentGradient;
            }
            else
            {
                cd.text.color = new Color(AccentColor.r, AccentColor.g, AccentColor.b, cd.alpha / 255f);
            }
        }
    }

    public static void Add(Image image, int alpha = 255, UIGradient gradient = null)
    {
        if (image != null)
        {
            // Registering the same Image again is ignored, along with its new alpha and gradient.
            if (!images.Any(x => x.image == image))
            {
                if (gradient)
                {
                    image.color = new Color(1f, 1f, 1f);
                    gradient.EffectGradient = AccentGradient;
                }
                else
                {
                    image.color = new Color(AccentColor.r, AccentColor.g, AccentColor.b, alpha / 255f);
                }

                images.Add(new ColorData(image, alpha, gradient));
            }
        }
    }

    public static void Add(Text text, int alpha = 255, UIGradient gradient = null)
    {
        if (text != null)
        {
            if (!texts.Any(x => x.text == text))
            {
                if (gradient)
                {
                    text.color = new Color(1f, 1f, 1f);
                    gradient.EffectGradient = AccentGradient;
                }
                else
                {
                    text.color = new Color(AccentColor.r, AccentColor.g, AccentColor.b, alpha / 255f);
                }

                texts.Add(new ColorData(text, alpha, gradient));
            }
        }
    }

    public static string AccentToString(string str, int alpha = 255)
    {
        return "<color=#" + RGBConverter(AccentColor, alpha) + ">" + str + "</color>";
    }

    public static string ColorToString(string str, Color color)
    {
        // RGBConverter is called with alpha 255, so the color's own alpha never reaches the tag.
        return "<color=#" + RGBConverter(color) + ">" + str + "</color>";
    }

    /// <summary>
    /// ToHtmlStringRGBA returns eight hex digits, RRGGBBAA, with no leading '#', and callers add
    /// the '#'. The last byte comes from the alpha argument, e.g. 255 gives FF. Any exception is
    /// logged and the preset string is returned.
    /// </summary>
    public static string RGBConverter(Color color, int alpha = 255)
    {
        string str = "#BE0A00";
        try
        {
            str = ColorUtility.ToHtmlStringRGBA(new Color(color.r, color.g, color.b, alpha / 255f));
        }
        catch (Exception ex)
        {
            Debug.LogError("RGBConverter: " + ex.Message + "\n" + ex.StackTrace);
        }

        return str;
    }
}
