/*
 * Decides whether the view's map is selected and unlocked, and fills its description to match. The
 * toggle is turned on when this view's index in MapListView.instance equals the user's current
 * map. The map unlocks when the sum of all stage ranks reaches data.valueToUnlock. An empty id
 * always leaves the map locked, labelled as coming soon.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapView : MonoBehaviour
{
    public MapData data;
    public Toggle mapToggle;
    public Image mainImage;
    public Text description;
    public Animator amin;

    private void Awake()
    {
        if (amin == null)
        {
            amin = GetComponent<Animator>();
        }
    }

    public void FillData()
    {
        mapToggle.isOn = GameUIManager.UserData.currentMap == MapListView.instance.mapViewList.IndexOf(this);
        if (mapToggle.isOn)
        {
            GameUIManager.curMapView = this;
        }
        if (!string.IsNullOrEmpty(data.id))
        {
            // For example, ranks 3, 2 and 2 sum to 7, so with valueToUnlock 10 the map stays
            // locked and the text shows 7/10.
            var count = GameUIManager.UserData.stages.Sum(x => x.rank);
            if (count < data.valueToUnlock)
            {
                data.isUnlocked = false;
                description.text = LocalizationHelper.Key("Collect").ToLower() +
                $"\n<color=#FFCC00>{count}/{data.valueToUnlock}*</color>\n" + LocalizationHelper.Key("toUnlockIt").ToLower();
            }
            else
            {
                data.isUnlocked = true;
                description.text = "";
            }
        }
        else
        {
            data.isUnlocked = false;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();
        }
        // Locked maps cannot be toggled, and Seclect also ignores any map that is not
        // interactable.
        mapToggle.interactable = data.isUnlocked;

    }
}
