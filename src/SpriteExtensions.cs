/*
 * Extension helpers that set colour, alpha or size on SpriteRenderer, Material and TextMesh. Each
 * copies the struct value, edits its fields and writes it back. The RGB setters keep the existing
 * alpha, and the alpha setters keep the existing RGB.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public static class SpriteExtensions
{
    public static Color GetColor(this SpriteRenderer sprite)
    {
        return sprite.color;
    }

    public static void SetColor(this SpriteRenderer sprite, Color color)
    {
        sprite.color = color;
    }

    public static void SetColor(this SpriteRenderer sprite, float r, float g, float b)
    {
        Color color = sprite.color;
        color.r = r;
        color.g = g;
        color.b = b;
        sprite.color = color;
    }

    /// <summary>
    /// Change the color for sprite
    /// </summary>
    /// <param name="r">Division by 255 for default</param> 
    /// <param name="g">Division by 255 for default</param> 
    /// <param name="b">Division by 255 for default</param> 
    public static void SetColor(this SpriteRenderer sprite, int r, int g, int b)
    {
        Color color = sprite.color;
        color.r = r / 255f;
        color.g = g / 255f;
        color.b = b / 255f;
        sprite.color = color;
    }

    public static void SetAlpha(this SpriteRenderer sprite, float a)
    {
        Color color = sprite.color;
        color.a = a;
        sprite.color = color;
    }

    public static void SetAlpha(this Material mat, float a)
    {
        Color color = mat.color;
        color.a = a;
        mat.color = color;
    }

    public static void SetColor(this TextMesh text, Color color)
    {
        text.color = color;
    }

    public static void SetAlpha(this TextMesh text, float a)
    {
        Color color = text.color;
        color.a = a;
        text.color = color;
    }

    /// <summary>
    /// Changes only the height; sprite.size affects drawing in the Sliced and Tiled draw modes.
    /// </summary>
    public static void SetSizeY(this SpriteRenderer sprite, float y)
    {
        Vector2 size = sprite.size;
        size.y = y;
        sprite.size = size;
    }
}
