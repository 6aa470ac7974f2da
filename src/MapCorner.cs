/*
 * Fits a two-ended corner to a length: bottom and top take MapChild's small start and end sprites,
 * keep their earlier size, and the top moves to local y equal to size.
 */
using UnityEngine;

public class MapCorner : MonoBehaviour
{
    public Transform bottom;
    public Transform top;

    public void SetSize(float size)
    {
        var bottomSize = bottom.transform.GetChild(0).GetComponent<SpriteRenderer>().size;
        var topSize = top.transform.GetChild(0).GetComponent<SpriteRenderer>().size;
        bottom.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = MapChild.smallStartSprites;
        bottom.transform.GetChild(0).GetComponent<SpriteRenderer>().size = bottomSize;
        top.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = MapChild.smallEndSprites;
        top.transform.GetChild(0).GetComponent<SpriteRenderer>().size = topSize;
        bottom.SetLocalY(0);
        top.SetLocalY(size);
    }
}
