/*
 * At Start, moves the top edge of its RectTransform down by the screen's unsafe top area, scaled
 * to an 1800-unit height.
 */
using UnityEngine;

public class iPhoneXTopDown : MonoBehaviour
{
    [SerializeField] private float offset = 20f;

    [Header("Testing")]
    [SerializeField] private bool forceIphoneX = false;

    void GetScreenHeight(out int height)
    {
        height = Screen.height;
    }

    public bool ForceIphoneX
    {
        get
        {
            return Debug.isDebugBuild && forceIphoneX;
        }
    }

    void Start()
    {
        var screenHeight = -1;
        GetScreenHeight(out screenHeight);

        var fullHeight = (float)Screen.height;
        // Fraction of the height up to the safe area's top. For example, a safe area of height
        // 2200 at y 100 on a 2436 screen gives 2300/2436 ≈ 0.944, so the offset is about 100
        // units.
        var safePortion = (Screen.safeArea.height + Screen.safeArea.position.y) / fullHeight;
        var unsafePortion = 1f - safePortion;
        var pixelOffset = 1800f * unsafePortion;
        var rectTransform = GetComponent<RectTransform>();
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -pixelOffset);

        // In debug builds with the test flag set, the fixed offset field replaces the computed
        // one.
        if (ForceIphoneX)
        {
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -offset);
        }
    }
}
