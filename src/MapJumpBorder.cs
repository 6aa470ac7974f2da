/*
 * Gives the child the shared jump-end sprite and positions it by size.
 */
using UnityEngine;
public class MapJumpBorder : MonoBehaviour
{

    public Transform child;

    public void SetSize(float size)
    {
       child.GetComponent<SpriteRenderer>().sprite = MapChild.jumpEndSprites;
       child.SetLocalY(size);
    }

}
