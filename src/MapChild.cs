/*
 * Sets up one road tile from sprites shared by every tile. LoadSprites fills the static sprite
 * sets from a Resources folder; SetType then builds a lookup of the named child pieces, shows the
 * piece joining this tile to the previous one, rotates it, gives it a sprite through SetSprite and
 * destroys unused pieces. SetScale, ShowText and GetRotateByType read that lookup, so they follow
 * SetType, and SetSprite needs LoadSprites to have run first. Run shows or hides the tile together
 * with its linked corner, jump end and trash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class MapChild : MonoBehaviour
{
    public GameObject action;
    public GameObject star;

    public GameObject uprightTap;
    public GameObject upleftTap;
    public GameObject rightupTap;
    public GameObject leftupTap;
    public GameObject jumpTap;
    [HideInInspector] public GameObject corner;
    [HideInInspector] public GameObject jumpEnd;
    [HideInInspector] public TrashChild trash;
    public PlayerState playerState = new PlayerState();
    public GameObject[] allChildren;
    /// <summary>
    /// Static sprite sets filled by LoadSprites and read by every tile's SetSprite and by
    /// MapCorner.
    /// </summary>
    public static Sprite[] normalSprites;
    public static Sprite[] connerSprites;
    public static Sprite[] trashSprites;
    public static Sprite startSprites;
    public static Sprite jumpStartSprites;
    public static Sprite jumpEndSprites;

    public static Sprite actionSprites;

    public static Sprite[] smallSprites;
    public static Sprite smallStartSprites;
    public static Sprite smallEndSprites;
    /// <summary>
    /// Every sprite from the current folder, kept so the next LoadSprites can unload them.
    /// </summary>
    static Sprite[] allSprites;

    public static string currentSpriteName;
    /// <summary>
    /// Counts normal tiles across all instances, so consecutive normal tiles cycle through
    /// normalSprites.
    /// </summary>
    public static int NORMAL_ROAD_COUNT;

    /// <summary>
    /// Maps each child's name to the child; rebuilt by each SetType.
    /// </summary>
    Dictionary<string, GameObject> childrenDic;

    /// <summary>
    /// The piece actually shown, which can differ from playerState.mapType: an UP tile after a
    /// LEFTUP one shows the LEFTUP corner.
    /// </summary>
    MapType actualType;
    public static void LoadSprites(string name)
    {
        // Asking for the folder already loaded does nothing.
        if (currentSpriteName == name)
        {
            return;
        }

        // The previous sprites are unloaded before the new folder loads, so both sets are not held
        // together.
        if (allSprites != null)
        {
            foreach (var sp in allSprites)
            {
                Resources.UnloadAsset(sp);
            }
        }

        allSprites = null;
        Resources.UnloadUnusedAssets();

        currentSpriteName = name;
        allSprites = Resources.LoadAll<Sprite>(name);
        // Sprites are picked by substring of their names; normal and start sprites need the folder
        // name in lower case plus the suffix, so a folder Road needs road_normal or road_start in
        // the name. FirstOrDefault leaves a single sprite null when none matches.
        normalSprites = allSprites.Where(x => x.name.Contains(name.ToLower() + "_normal")).ToArray();
        connerSprites = allSprites.Where(x => x.name.Contains("conner")).ToArray();
        trashSprites = allSprites.Where(x => x.name.Contains("trash")).ToArray();

        startSprites = allSprites.FirstOrDefault(x => x.name.Contains(name.ToLower() + "_start"));
        actionSprites = allSprites.FirstOrDefault(x => x.name.Contains("action"));

        jumpStartSprites = allSprites.FirstOrDefault(x => x.name.Contains("jump_start"));
        jumpEndSprites = allSprites.FirstOrDefault(x => x.name.Contains("jump_end"));

        smallSprites = allSprites.Where(x => x.name.Contains("small_center")).ToArray();
        smallEndSprites = allSprites.FirstOrDefault(x => x.name.Contains("small_end"));
        smallStartSprites = allSprites.FirstOrDefault(x => x.name.Contains("small_start"));
    }

    /// <summary>
    /// Returns the tile to a blank state: pieces and tap labels hidden, no rotation, scale 1, no
    /// linked trash, corner or jump end. Tap labels use Unity's object truth test, so absent or
    /// destroyed ones are skipped.
    /// </summary>
    void Reset()
    {
        action.SetActive(false);

        star.SetActive(false);

        foreach (var child in allChildren)
        {
            child.SetActive(false);
        }

        transform.SetRotation2D(0);
        transform.SetScale(1);

        if (upleftTap)
        {
            upleftTap.SetActive(false);
        }

        if (uprightTap)
        {
            uprightTap.SetActive(false);
        }

        if (leftupTap)
        {
            leftupTap.SetActive(false);
        }

        if (rightupTap)
        {
            rightupTap.SetActive(false);
        }

        if (jumpTap)
        {
            jumpTap.SetActive(false);
        }


        trash = null;
        corner = null;
        jumpEnd = null;
    }

    void Awake()
    {
    }

    public void Run(bool active, bool animate = false)
    {
        
        gameObject.SetActive(active);
        if (corner != null)
        {
            corner.SetActive(active);
        }

        if (jumpEnd != null)
        {
            jumpEnd.SetActive(active);
        }

        if (trash != null)
        {
            // The trash follows only while MapRegenaration.instance.onTrash is set; otherwise it
            // keeps its state.
            if (MapRegenaration.instance.onTrash)
            {
                trash.SetActive(active);
            }
        }
    }

    public void SetType(PlayerState code, MapType preType)
    {
        // Dictionary.Add throws if two children share a name.
        childrenDic = new Dictionary<string, GameObject>();
        foreach (var go in allChildren)
        {
            childrenDic.Add(go.name, go);
        }

        Reset();
        // Fields are copied one by one into this tile's own playerState, and isStar starts false.
        playerState.mapType = code.mapType;
        playerState.isJump = code.isJump;
        playerState.atTime = code.atTime;
        playerState.isSmall = code.isSmall;
        playerState.isCamera = code.isCamera;
        playerState.isStar = false;

        // The action marker shows for every map type ordered at or after ACTION in the enum.
        action.SetActive(playerState.mapType >= MapType.ACTION);

        // The piece depends on this type and the previous one: NORMAL shows a straight piece
        // rotated 0, 45 or -45 degrees after a straight, LEFTUP or RIGHTUP tile; UP after LEFTUP
        // or RIGHTUP shows that corner; RIGHTUP or LEFTUP after the same type shows a straight
        // piece at -45 or 45, and after a straight tile the upright or upleft corner. A straight
        // piece is the jump piece whenever isJump is set, as isNewVersion returns true.
        if (playerState.mapType == MapType.START)
        {
            childrenDic["start"].SetActive(true);
            actualType = MapType.START;
        }
        else if (playerState.mapType == MapType.END)
        {
            childrenDic["end"].SetActive(true);
            actualType = MapType.END;
        }
        else if (playerState.mapType == MapType.NORMAL)
        {
            if (playerState.isJump && isNewVersion())
            {
                childrenDic["jump"].SetActive(true);
                actualType = MapType.JUMP;
            }
            else
            {
                childrenDic["normal"].SetActive(true);
                actualType = MapType.NORMAL;
            }

            if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                transform.SetRotation2D(0);
            }
            else if (preType == MapType.LEFTUP)
            {
                transform.SetRotation2D(22.5f * 2);
            }
            else if (preType == MapType.RIGHTUP)
            {
                transform.SetRotation2D(-22.5f * 2);
            }
        }
        else if (playerState.mapType == MapType.UP)
        {
            if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                if (playerState.isJump && isNewVersion())
                {
                    childrenDic["jump"].SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    childrenDic["normal"].SetActive(true);
                    actualType = MapType.NORMAL;
                }

                transform.SetRotation2D(0);
            }
            else if (preType == MapType.LEFTUP)
            {
                childrenDic["leftup"].SetActive(true);
                actualType = MapType.LEFTUP;
            }
            else if (preType == MapType.RIGHTUP)
            {
                childrenDic["rightup"].SetActive(true);
                actualType = MapType.RIGHTUP;
            }
        }
        else if (playerState.mapType == MapType.RIGHTUP)
        {
            if (preType == MapType.RIGHTUP)
            {
                if (playerState.isJump && isNewVersion())
                {
                    childrenDic["jump"].SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    childrenDic["normal"].SetActive(true);
                    actualType = MapType.NORMAL;
                }

                transform.SetRotation2D(-22.5f * 2);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                childrenDic["upright"].SetActive(true);
                actualType = MapType.RIGHT;
            }
        }
        else if (playerState.mapType == MapType.LEFTUP)
        {
            if (preType == MapType.LEFTUP)
            {
                if (playerState.isJump && isNewVersion())
                {
                    childrenDic["jump"].SetActive(true);
                    actualType = MapType.JUMP;
                }
                else
                {
                    childrenDic["normal"].SetActive(true);
                    actualType = MapType.NORMAL;
                }

                transform.SetRotation2D(22.5f * 2);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                childrenDic["upleft"].SetActive(true);
                actualType = MapType.LEFT;
            }
        }
 
        SetSprite();
        // NORMAL tiles keep their unused pieces because SetScale may still switch to the small one
        // and does this cleanup itself.
        if(actualType != MapType.NORMAL)
        {
            var destroyChildren = new List<GameObject>();
            foreach (var child in allChildren)
            {
                if (child.activeSelf == false)
                {
                    destroyChildren.Add(child);

                }
            }

            foreach (var child in destroyChildren)
            {
                Destroy(child);
            }
        }
        

    }

    /// <summary>
    /// Only the first tap label present, in the order upleft, upright, leftup, rightup, jump, gets
    /// the text, and it shows only when its matching piece is active. Any linked trash is recycled
    /// and unlinked afterwards.
    /// </summary>
    public void ShowText(string text)
    {
        if (upleftTap)
        {
            upleftTap.SetActive(childrenDic["upleft"].activeSelf);
            upleftTap.GetComponent<TextMesh>().text = text;
        }
        else if (uprightTap)
        {
            uprightTap.SetActive(childrenDic["upright"].activeSelf);
            uprightTap.GetComponent<TextMesh>().text = text;
        }
        else if (leftupTap)
        {
            leftupTap.SetActive(childrenDic["leftup"].activeSelf);
            leftupTap.GetComponent<TextMesh>().text = text;
        }
        else if (rightupTap)
        {
            rightupTap.SetActive(childrenDic["rightup"].activeSelf);
            rightupTap.GetComponent<TextMesh>().text = text;
        }
        else if (jumpTap)
        {
            jumpTap.SetActive(childrenDic["jump"].activeSelf);
            jumpTap.GetComponent<TextMesh>().text = text;
        }

        if (trash != null)
        {
            trash.Recycle();
            trash = null;
        }
    }

    public float GetRotateByType()
    {
        // SetType and SetScale destroy the children left inactive, so each is tested for life first.
        if (childrenDic["normal"] && childrenDic["normal"].activeSelf)
        {
            // A straight piece reports the tile's world angle in the -180 to 180 range of
            // GetRotation2D, such as -45 after RIGHTUP.
            return transform.GetRotation2D(Space.World);
        }
        else if ((childrenDic["leftup"] && childrenDic["leftup"].activeSelf) || (childrenDic["upleft"] && childrenDic["upleft"].activeSelf))
        {
            return 22.5f;
        }
        else
        {
            // Every other piece, including jump, small, start, end and the right-hand corners,
            // gives -22.5.
            return -22.5f;
        }
    }

    public bool isNewVersion()
    {
        return true;
    }

    /// <summary>
    /// Both the small and the normal piece must still exist, which holds after SetType leaves the
    /// type NORMAL; other types destroy them when inactive.
    /// </summary>
    public void SetScale(float x, float y)
    {
        if (x < 1)
        {
            childrenDic["small"].SetActive(true);
            childrenDic["normal"].SetActive(false);
            // Only the height changes; the size is written back after the sprite swap so the new
            // random sprite keeps the width.
            var bottomSize = childrenDic["small"].transform.GetChild(0).GetComponent<SpriteRenderer>().size;
            bottomSize.y = y;

            var slideX = childrenDic["small"].transform.GetChild(1).GetScaleX();
            // Ordering by a random key and taking the first picks one sprite at random, or null
            // when there are none.
            childrenDic["small"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = smallSprites.OrderBy(xx => UnityEngine.Random.value).FirstOrDefault();
            childrenDic["small"].transform.GetChild(0).GetComponent<SpriteRenderer>().size = bottomSize;

            childrenDic["small"].transform.GetChild(1).SetScale(slideX, y);
            actualType = MapType.SMALL;
        }
        else
        {
            childrenDic["small"].SetActive(false);
            childrenDic["normal"].SetActive(true);

            var normalSlideX = childrenDic["normal"].transform.GetChild(0).GetScaleX();
            childrenDic["normal"].transform.GetChild(0).SetScale(normalSlideX,y);

            var slide = childrenDic["normal"].transform.GetChild(1).GetComponent<SpriteRenderer>();
            // With two children one slide stretches to y; with a third the length splits into two
            // halves of y/2, the second at local y, both flipped together at random: y 4 gives two
            // slides of height 2, the second at local y 4.
            if (childrenDic["normal"].transform.childCount == 2)
            {
                slide.SetSizeY(y);
            }
            else
            {
                slide.SetSizeY(y*0.5f);
                
                
                var slide1 = childrenDic["normal"].transform.GetChild(2).GetComponent<SpriteRenderer>();
                slide1.SetSizeY(y * 0.5f);
                
                slide1.transform.SetLocalY(y);
                
                var sign = Random.Range(0,2) == 0 ? 1 : - 1;
                slide.transform.SetScaleX(sign);
                slide1.transform.SetScaleX(sign);
            }
        }
        
        // SMALL tiles skip this, so their inactive normal piece remains; NORMAL tiles drop the
        // small piece and the other inactive ones.
        if (actualType == MapType.NORMAL)
        {
            var destroyChildren = new List<GameObject>();
            foreach (var child in allChildren)
            {
                if (child.activeSelf == false)
                {
                    destroyChildren.Add(child);

                }
            }

            foreach (var child in destroyChildren)
            {
                Destroy(child);
            }
        }
        
    }

    public void SetSprite()
    {
        if (action.activeSelf)
        {
            action.GetComponent<SpriteRenderer>().sprite = actionSprites;
        }


        switch (actualType)
        {
            
            case MapType.NORMAL:
                // With 3 sprites and a count of 7 this tile gets index 1 and the next normal tile
                // index 2; both slides of a split piece share it.
                int normalIndex = NORMAL_ROAD_COUNT % normalSprites.Length;
                childrenDic["normal"].transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = normalSprites.ElementAt(normalIndex);
                if (childrenDic["normal"].transform.childCount >= 3)
                {
                    childrenDic["normal"].transform.GetChild(2).GetComponent<SpriteRenderer>().sprite = normalSprites.ElementAt(normalIndex);
                }

                NORMAL_ROAD_COUNT++;
                    break;
            case MapType.START:
                childrenDic["start"].transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = startSprites;
                break;
            case MapType.END:
                childrenDic["end"].transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = startSprites;
                break;
            case MapType.SMALL:
                childrenDic["small"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = smallSprites.OrderBy(x => UnityEngine.Random.value).FirstOrDefault();
                break;
            case MapType.JUMP:
                childrenDic["jump"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = jumpStartSprites;
                break;
            case MapType.LEFT:
                // Corner indexes 0 to 3 are capped at the last sprite, so a set with 2 corner
                // sprites gives 0 for LEFT and 1 for the other three.
                childrenDic["upleft"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = connerSprites[Mathf.Min(0, connerSprites.Length - 1)];
                break;
            case MapType.LEFTUP:
                childrenDic["leftup"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = connerSprites[Mathf.Min(1, connerSprites.Length - 1)];
                break;
            case MapType.RIGHT:
                childrenDic["upright"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = connerSprites[Mathf.Min(2, connerSprites.Length - 1)];
                break;
            case MapType.RIGHTUP:
                childrenDic["rightup"].transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = connerSprites[Mathf.Min(3, connerSprites.Length - 1)];
                break;
        }
    }
}
