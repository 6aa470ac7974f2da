/*
 * Refreshes a list of map views, then compares the number of unlocked maps with the count saved in
 * PlayerPrefs and shows a notice when it has grown. Awake sets the static instance, which
 * MapView.FillData reads to find its own index, so Awake must run before any view fills. Seclect
 * stores the index of the toggled map in the user data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class MapListView : MonoBehaviour
{
    public GameObject notice;
    public List<MapView> mapViewList;

    public static MapListView instance;

    private int mapsUnlock = 1;

    private void Awake()
    {
        instance = this;
        mapsUnlock = PlayerPrefs.GetInt("mapsUnlock", 0);
    }

    public void FillData()
    {
        foreach (var mapView in mapViewList)
        {
            mapView.FillData();
        }
        // This runs after every view's FillData because that is where each view's data.isUnlocked
        // is set.
        CheckNewUnlock();
    }

    public void CheckNewUnlock()
    {
        // The first unlocked map is not counted. For example, 3 unlocked maps give 2, and a saved
        // value of 1 shows the notice.
        var count = mapViewList.Count(x => x.data.isUnlocked) - 1;
        ShowNotice(mapsUnlock < count);
        mapsUnlock = count;
        PlayerPrefs.SetInt("mapsUnlock", mapsUnlock);
        PlayerPrefs.Save();
    }

    public void Seclect()
    {
        var selected = mapViewList.FirstOrDefault(x => x.mapToggle.isOn);
        if (selected && selected.mapToggle.isOn && selected.mapToggle.interactable)
        {
            GameUIManager.UserData.currentMap = instance.mapViewList.IndexOf(selected);
            GameUIManager.curMapView = selected;
            if (selected.isActiveAndEnabled)
            {
                UIManager.SoundEfx("sfx_eyepop");
                AnalyticsHelper.MapClick(selected.data.id);
            }
        }
    }

    public void ShowNotice(bool show)
    {
        notice.gameObject.SetActive(show);
    }
}
