/*
 * Shows IronSource rewarded videos and runs the caller's callback once IronSource reports the
 * reward; on Awake the component registers itself as GameUIManager.AdsRewarded.
 */
using System;
using UnityEngine;

/// <summary>
/// Rewarded videos through IronSource: Show runs onRewarded once the video has given its reward.
/// </summary>
public class AdsRewardedHelper : MonoBehaviour
{
    public string appKey = "";

    Action onRewarded;

    void Awake()
    {
        GameUIManager.AdsRewarded = this;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewarded;
    }

    void Start()
    {
        IronSource.Agent.init(appKey);
    }

    void OnDestroy()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewarded;
    }

    public void Show(Action rewarded, string placementName)
    {
        if (!IronSource.Agent.isRewardedVideoAvailable())
        {
            // With no video ready, the callback is not kept and no impression is counted.
            UIToast.ShowError(LocalizationHelper.Key("VideoNotAvailable"));
            return;
        }
        onRewarded = rewarded;
        GameUIManager.UserData.adsRewardedImpression++;
        IronSource.Agent.showRewardedVideo(placementName);
    }

    void OnRewarded(IronSourcePlacement placement)
    {
        // The callback is cleared before it runs, so a later reward event without a new Show
        // invokes nothing.
        var action = onRewarded;
        onRewarded = null;
        AnalyticsHelper.ShowAdRewarded_Success(placement.getPlacementName());
        action?.Invoke();
    }
}
