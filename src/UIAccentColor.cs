/*
 * Registers the Text and/or Image on this GameObject with ColorHelper at the serialized alpha; a
 * UIGradient is passed only for images.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIAccentColor : MonoBehaviour
{
    [SerializeField][Range(0, 255)] int alpha = 200;

    Text text;
    Image image;
    
    UIGradient gradient;

    void Awake()
    {
        text = GetComponent<Text>();
        image = GetComponent<Image>();

        if (image)
        {
            gradient = GetComponent<UIGradient>();
        }
    }

    void Start()
    {
        // Add ignores a null component, so only components that exist are registered.
        ColorHelper.Add(text, alpha);
        ColorHelper.Add(image, alpha, gradient);
    }
}
