/*
 * One selectable character in the list. Awake wires its toggle to OnSelect. OnSelect makes this
 * view current, stores the selection for unlocked characters and reports it to analytics. FillData
 * recomputes the unlock state from stars or ad progress, styles the image and notice, and sets the
 * toggle to match the saved currentChar. CharacterListView calls FillData and reads player and
 * playerTrail.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterView : MonoBehaviour
{
    public CharacterData data;

    public Toggle characterToggle;
    public Image mainImage;
    public Text description;
    public Text notice;

    public GameObject player;
    public PlayerTrail playerTrail;
    public Animator anim;

    private void Awake()
    {
        // Clears listeners added at runtime before registering, so repeated Awake calls don't
        // stack handlers; listeners set in the inspector are not removed by this call.
        characterToggle.onValueChanged.RemoveAllListeners();
        characterToggle.onValueChanged.AddListener(isOn => OnSelect());

        if (anim == null) anim = GetComponent<Animator>();
    }

    public void OnSelect()
    {
        // The listener also fires when the toggle turns off; that case is ignored.
        if (characterToggle.isOn)
        {
            GameUIManager.curCharView = this;
            var lockType = "Lock";
            if (data.isUnlocked)
            {
                // The index is stored and analytics are sent only when the selection changes;
                // reselecting the current character logs nothing.
                if (GameUIManager.UserData.currentChar != data.index)
                {
                    GameUIManager.UserData.currentChar = data.index;
                    UILog.Log($"Character Seclect: index: {GameUIManager.UserData.currentChar} id: {data.id}");

                    // Reported as "Ads" when ad progress has reached the cost, else "Star".
                    if (data.unlockCost >= data.costUnlock) lockType = "Ads";
                    else lockType = "Star";

                    AnalyticsHelper.CharacterSelect(data.id, lockType);
                }
            }
            else
            {
                // Selecting a locked character is reported every time but leaves currentChar
                // unchanged.
                AnalyticsHelper.CharacterSelect(data.id, lockType);
            }
            CharacterListView.instance.UpdateInfo();
            UIManager.SoundEfx("sfx_eyepop");
        }
    }


    public void FillData()
    {
        if (data.id != "random" && data.id != "comingsoon")
        {
            //Nếu chưa unlocked thì mới check cập nhật lại 
            if (!data.isUnlocked)
            {
                if (GameUIManager.totalStars >= data.unlockFree)
                {
                    data.isUnlocked = true;
                }
                else if (data.unlockCost >= data.costUnlock)
                {
                    data.isUnlocked = true;
                }
                else
                {
                    data.isUnlocked = false;
                }
            }

            if (!data.isUnlocked)
            {
                // Locked characters are drawn dark and partly transparent.
                mainImage.color = new Color32(50, 50, 50, 230);
                description.text = "";
                if (notice)
                {
                    notice.gameObject.SetActive(true);
                    notice.text = "\uE1F6";
                }
            }
            else
            {
                mainImage.color = new Color32(255, 255, 255, 255);
                description.text = "";
                if (notice)
                {
                    notice.gameObject.SetActive(false);
                    notice.text = "\uE785";
                }
            }
        }
        else if (data.id == "random")
        {
            // "random" is always unlocked and "comingsoon" always locked, whatever stars or ad
            // progress say.
            data.isUnlocked = true;
            description.text = LocalizationHelper.Key("base_Random").ToLower();
        }
        else if (data.id == "comingsoon")
        {
            data.isUnlocked = false;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();
        }
        else
        {
            data.isUnlocked = false;
            characterToggle.interactable = data.isUnlocked;
            description.text = "!?";
        }

        // The toggle and OnSelect follow the saved currentChar, so the saved choice becomes
        // curCharView again after a refresh.
        if (GameUIManager.UserData.currentChar == data.index)
        {
            characterToggle.isOn = true;
            OnSelect();
        }
        else
        {
            characterToggle.isOn = false;
        }
    }
}
