using UnityEngine;

/// <summary>
/// Decoration beside a road tile: a child holding up to graphicQuality pieces, drawn with the
/// map's trash sprites.
/// </summary>
public class TrashChild : MonoBehaviour
{
    public Transform child;
    public SpriteRenderer[] pieces;

    public void SetSize(int size)
    {
        for (int i = 0; i < pieces.Length; i++)
        {
            pieces[i].gameObject.SetActive(i < size);
            if (MapChild.trashSprites != null && MapChild.trashSprites.Length > 0)
            {
                pieces[i].sprite = MapChild.trashSprites[Random.Range(0, MapChild.trashSprites.Length)];
            }
        }
    }

    public void SetChildRotate(float rotate)
    {
        child.SetRotation2D(rotate, Space.Self);
    }

    public void SetFlip(int flip)
    {
        child.SetScaleX(flip);
    }

    public void SetChildPositionOffset(Vector3 offset)
    {
        child.localPosition = offset;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
