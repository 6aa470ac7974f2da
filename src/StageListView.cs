/*
 * Builds the stage list from UserData's tracks sorted by index. The static listView keeps its
 * entries between calls, unless reload clears them. The method adds or destroys entries until
 * there is exactly one per track, and fills each entry from its track's stage. It then hands the
 * entries to UIListView, scrolls to the last played stage, and reports through onDone whether
 * every entry's FillData returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The stage list: one entry per track of UserData, in index order, with the tracks' stages.
/// </summary>
public class StageListView : MonoBehaviour
{
    public static StageListView instance;
    /// <summary>
    /// Static, so the entries outlive this component and are reused by the next FillData call.
    /// </summary>
    public static List<StageViewSnap> listView = new List<StageViewSnap>();

    public StageViewSnap stageViewPrefab;
    public UIListView uiListView;
    public Sprite[] statusStage;
    public Sprite[] rankStage;

    void Awake()
    {
        instance = this;
    }

    public void FillData(bool reload, Action<bool> onDone)
    {
        if (reload)
        {
            foreach (var view in listView)
            {
                if (view != null)
                {
                    Destroy(view.gameObject);
                }
            }
            listView.Clear();
        }

        var tracks = GameUIManager.UserData.tracks.OrderBy(x => x.index).ToList();
        bool done = true;
        for (int i = 0; i < tracks.Count; i++)
        {
            if (i >= listView.Count)
            {
                var view = Instantiate(stageViewPrefab, uiListView.content, false);
                listView.Add(view);
            }
            // Compound & always evaluates FillData, so every entry is filled even after one
            // returns false; done stays true only if all succeed.
            done &= listView[i].FillData(GameUIManager.GetStage(tracks[i]), tracks[i], i);
        }
        while (listView.Count > tracks.Count)
        {
            Destroy(listView[listView.Count - 1].gameObject);
            listView.RemoveAt(listView.Count - 1);
        }
        uiListView.SetViews(listView.Select(x => x.transform));
        // A lastPlayStage of 0 or less scrolls to entry 1; with a single entry, ScrollTo then
        // clamps this to 0.
        uiListView.ScrollTo(Mathf.Max(GameUIManager.UserData.lastPlayStage, 1));
        onDone?.Invoke(done);
    }
}
