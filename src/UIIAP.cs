/*
 * Purchase panel reachable through a static instance. Awake registers itself there and subscribes
 * to the codeless IAP listener's purchase-failed event, which OnDestroy removes. Buy records an
 * analytics click and starts a store purchase. A failure records a fail event and shows a toast
 * with the reason. WatchVideo grants lives after a rewarded ad.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class UIIAP : MonoBehaviour {

    [SerializeField]
    UIAnimation anim;

    [SerializeField]
    Text message;

    public static UIIAP instance;

    void Awake() {
        // The last UIIAP to run Awake becomes instance, which Show and Hide use.
        instance = this;

        anim = GetComponent<UIAnimation>();
        CodelessIAPStoreListener.Instance.OnPurchaseFailed += OnPurchaseFailed;
    }

    void OnDestroy()
    {
        CodelessIAPStoreListener.Instance.OnPurchaseFailed -= OnPurchaseFailed;
    }

    /// <summary>
    /// A rewarded video gives lifeEachWatchAds lives.
    /// </summary>
    public void WatchVideo()
    {
        GameUIManager.AdsRewarded.Show(() =>
        {
            LifeCountdownHelper.AddLife(GameUIManager.GameConfig.lifeEachWatchAds);
            GameUIManager.SaveUserData(false, false);
            anim.Hide();
        }, "Lives");
    }

    public void Buy(string productId)
    {
        AnalyticsHelper.IAP(productId, AnalyticsHelper.IAPAction.Click);
        CodelessIAPStoreListener.Instance.InitiatePurchase(productId);
    }

    void OnPurchaseFailed(Product product, string reason)
    {
        // product may be null, and in that case an empty id is sent.
        AnalyticsHelper.IAP(product != null ? product.definition.id : "", AnalyticsHelper.IAPAction.Fail);
        UIToast.ShowError(LocalizationHelper.Key("Oops") + "\n" + reason);
    }

    public void Close()
    {
        anim.Hide();
    }


    public void Show()
    {
        // Shows the panel held by instance, which need not be this object.
        if(instance) instance.anim.Show();
    }

    public void Show(string text)
    {
        message.text = text;
        Show();
    }

    public static void Hide(Action action)
    {
        // When no instance exists, nothing is hidden and action is never called.
        if (instance)
        {
            instance.anim.Hide(() => { action(); });
        }
    }
}
