/*
 * Drives the character selection list. Awake collects the player objects and trails of active
 * character views into static lists, and charaterIndex clamps against those lists. FillData merges
 * saved CharacterData from GameUIManager.UserData into the views and computes each view's star
 * threshold and index. It then adds missing entries to the saved list and refreshes the unlock
 * notice and info panel. A character unlocks either once enough stars are collected or once
 * rewarded-ad payments passed to OnPay reach its cost. Shared state lives in GameUIManager
 * (UserData, curCharView, totalStars) and in the static instance.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class CharacterListView : MonoBehaviour
{
    [SerializeField]
    private GameObject notice;

    [Header("Info unlock")]
    [SerializeField]
    private GameObject infoGroup;
    [SerializeField]
    private Text infoStatus;
    [SerializeField]
    private Text infoVideo;

    /// <summary>
    /// Multiplier applied to the growing star thresholds computed in FillData.
    /// </summary>
    [SerializeField]
    private float discount = 0.61f;

    public List<CharacterView> characterViewList;

    /// <summary>
    /// Filled only from active views that have a player; a trail is added only when that view also
    /// has one, so positions match playerList only while every such view has a trail.
    /// </summary>
    public static List<GameObject> playerList;
    public static List<PlayerTrail> trailList;

    public static Transform suggestTransform;


    public static CharacterListView instance;
    private void Awake()
    {
        instance = this;
        playerList = new List<GameObject>();
        trailList = new List<PlayerTrail>();
        for (int i = 0; i < characterViewList.Count; i++)
        {
            CharacterView currentChar = characterViewList[i];
            if (currentChar.gameObject.activeSelf)
            {
                if (currentChar.player != null)
                {
                    playerList.Add(currentChar.player);
                    if (currentChar.playerTrail)
                    {
                        trailList.Add(currentChar.playerTrail);
                    }
                }
            }
        }
    }

    public void FillData()
    {
        //Gán userdata trả lại cho char view
        if (GameUIManager.UserData != null)
        {
            // With no saved characters, a fresh list is started and the views keep their own data;
            // otherwise saved entries replace the view data, matched by id.
            if (GameUIManager.UserData.chars == null || !GameUIManager.UserData.chars.Any())
                GameUIManager.UserData.chars = new List<CharacterData>();
            else
            {
                foreach (var cha in characterViewList)
                {
                    var current = GameUIManager.UserData.chars.FirstOrDefault(x => x.id == cha.data.id);
                    if (current != null)
                        cha.data = current;
                }
            }
        }

        // Only active views advance the counters. With discount 0.61, the thresholds for
        // successive active views are floor(0×0.61)=0, floor(1×0.61)=0, floor(3×0.61)=1,
        // floor(6×0.61)=3, floor(10×0.61)=6. The indices run -1, 0, 1 and so on.
        int k = 0;
        int index = 0;
        foreach (var cha in characterViewList)
        {
            cha.data.unlockFree = Mathf.FloorToInt((index + k) * discount);
            cha.data.index = index - 1;
            cha.FillData();

            //Check lại danh sách nhân vật
            var check = GameUIManager.UserData.chars.Any(x => x.id == cha.data.id);
            // Any view whose id is not yet saved is appended to the saved list in view order.
            if (!check) GameUIManager.UserData.chars.Add(cha.data);

            if (cha.gameObject.activeSelf)
            {
                k += index;
                index += 1;
            }
        }

        

        CheckNewUnlock();//Check có nhân vật mới được mở khoá ?

        UpdateInfo();
    }

    /// <summary>
    /// LastOrDefault returns the last still-locked view whose threshold is reached. Views that
    /// FillData already unlocked by stars are excluded. A positive argument asks which character
    /// would unlock with that many extra stars; it shadows the discount field.
    /// </summary>
    public CharacterView CheckNewUnlock(int discount = 0)
    {
        CharacterView newUnlock = null;
        if (characterViewList != null)
        {
            //Lấy char mới unlocked
            newUnlock = characterViewList.LastOrDefault(x => !x.data.isUnlocked && GameUIManager.totalStars+discount >= x.data.unlockFree);
        }
        if (newUnlock != null)
        {
            ShowNotice(true);
        }
        else
        {
            ShowNotice(false);
        }

        return newUnlock;
    }

    public void SuggestChar()
    {
        // Index above 0 skips the first two active positions (indices -1 and 0). A suggestion is
        // made only when more than two such locked characters exist.
        var lockedChars = characterViewList.Where(x => x.data.index > 0 && !x.data.isUnlocked).ToList();
        if (lockedChars != null && lockedChars.Count > 2)
        {
            int pick = Random.Range(0, lockedChars.Count);
            lockedChars[pick].notice.text = "\uE8B2";
            lockedChars[pick].notice.gameObject.SetActive(true);
            suggestTransform = lockedChars[pick].notice.transform;
            var current = lockedChars[pick];
            if (current != null)
            {
                // The suggested character becomes the selection and curCharView, and the info
                // panel shows its unlock progress.
                current.characterToggle.isOn = true;
                current.OnSelect();
            }
        }
    }

    public void ShowNotice(bool show)
    {
        notice.gameObject.SetActive(show);
    }

    /// <summary>
    /// Uses the saved currentChar when it is non-negative. Otherwise it picks a random unlocked
    /// saved character and turns its list position into an index by subtracting one. With no
    /// unlocked characters, Range(0,0) gives 0 and the list lookup throws, so the catch falls back
    /// to 0.
    /// </summary>
    public static int charaterIndex
    {
        get
        {
            int index = 0;
            if (GameUIManager.UserData.currentChar >= 0)
            {
                index = GameUIManager.UserData.currentChar;
            }
            else
            {
                //Chọn đại 1 char đã mở khoá
                try
                {

                    var pick = UnityEngine.Random.Range(0, GameUIManager.UserData.chars.Where(x => x.index >= 0 && x.isUnlocked).Count());
                    var current = GameUIManager.UserData.chars.Where(x => x.index >= 0 && x.isUnlocked).ToList()[pick];
                    index = GameUIManager.UserData.chars.IndexOf(current) - 1;
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("CharaterIndex: " + ex.Message);
                    index = 0;
                }
            }
            index = Mathf.Clamp(index, 0, playerList.Count - 1);
            return index;
        }
    }

    /// <summary>
    /// Does nothing without a rewarded-ad object. "Click" is logged before the ad; the payment and
    /// "Finish" happen only in the completion callback.
    /// </summary>
    public void ShowAdsToUnlockCharacter(int value)
    {
        if (GameUIManager.AdsRewarded)
        {
            AnalyticsHelper.instance.ShowAd_ToUnlockChar("Click");
            GameUIManager.AdsRewarded.Show(() =>
            {
                OnPay(value);
                AnalyticsHelper.instance.ShowAd_ToUnlockChar("Finish");
            }, "OnUnlockChar");
        }
    }
    /// <summary>
    /// Adds to the current character's ad progress, using the first view if none is selected. E.g.
    /// costUnlock 3, unlockCost 2, value 1 reaches 3: the character unlocks, is redrawn and user
    /// data is saved. Below the cost, only the info panel is refreshed and nothing is saved here.
    /// </summary>
    public void OnPay(int value)
    {
        if (GameUIManager.curCharView == null)
        {
            GameUIManager.curCharView = characterViewList.FirstOrDefault();
        }
        if (GameUIManager.curCharView != null)
        {
            GameUIManager.curCharView.data.unlockCost += value;
            if (GameUIManager.curCharView.data.unlockCost >= GameUIManager.curCharView.data.costUnlock)
            {
                GameUIManager.curCharView.data.isUnlocked = true;
                GameUIManager.curCharView.FillData();
                GameUIManager.SaveUserData(true, false);
            }
            else
            {
                UpdateInfo();
            }
        }
    }

    /// <summary>
    /// Reads the fields through instance, so it works no matter which object it is called on. The
    /// panel is hidden first and shown again only for a locked current character.
    /// </summary>
    public void UpdateInfo()
    {
        if (GameUIManager.curCharView != null && instance != null)
        {
            instance.infoGroup.gameObject.SetActive(false);
            if (!GameUIManager.curCharView.data.isUnlocked)
            {
                instance.infoGroup.gameObject.SetActive(true);
                // This star count is summed from stage ranks rather than read from totalStars.
                int totalstars = GameUIManager.UserData.stages.Sum(x => x.rank);

                instance.infoStatus.text = $"{LocalizationHelper.Key("Collect")} {ColorHelper.AccentToString($"{totalstars}/{GameUIManager.curCharView.data.unlockFree}*", 255)} {LocalizationHelper.Key("or").ToLower()}";
                instance.infoVideo.text = $"<size=16>{LocalizationHelper.Key("WatchVideo").ToLower()}</size>\n{ ColorHelper.AccentToString($"{GameUIManager.curCharView.data.costUnlock - GameUIManager.curCharView.data.unlockCost}", 255)} {LocalizationHelper.Key("left").ToLower()}";
            }
        }

    }
}
