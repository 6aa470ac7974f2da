/*
 * Changes only the alpha of a UI Text, by copying its colour struct, editing it and writing it
 * back.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CanvasExtensions
{
    public static void SetAlpha(this Text text, float a)
    {
        Color c = text.color;
        c.a = a;
        text.color = c;
    }
}
