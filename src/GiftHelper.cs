/*
 * Drives the popup for a timed free-lives reward. A show button opens it, a claim button grants
 * the reward once the unlock time has passed, and a coroutine refreshes the countdown text every
 * second. The reward sits in a static, lazily built GiftData backed by PlayerPrefs, and setting it
 * to null makes the next read rebuild it. The static entry points go through the instance set in
 * Awake, and state blocks button input while a tween runs.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GiftHelper : MonoBehaviour
{
    [SerializeField] Button showButton;
    [SerializeField] Text showButtonStatus;
    [Header("GiftGroup")]
    [SerializeField] Button hideButton;
    [SerializeField] Button closeButton;
    [SerializeField] Image fadeImage;
    [SerializeField] Button clampButton;
    [SerializeField] Text clampButtonStatus;
    [SerializeField] GameObject giftGroup;
    [SerializeField] GameObject giftGameObject;
    [SerializeField] Transform giftIconTransform;
    [SerializeField] ParticleLockAt particleInfinityLive;

    static private GiftData _giftData = null;
    static public GiftData GiftData
    {
        get
        {
            // On first read or after a reset this rebuilds the gift from PlayerPrefs. A missing or
            // unparsable time parses as 0, so the constructor picks the next 20:00 unlock, and
            // writing the result back keeps that time fixed across sessions.
            if (_giftData == null)
            {
                long.TryParse(PlayerPrefs.GetString("giftDataTimeClamp", "0"), out long timeClamp);
                int timeValue = PlayerPrefs.GetInt("giftDataValue", 15);
                _giftData = new GiftData(NotiId.HappyTime, NotiRewardType.LiveInfinite, timeValue, timeClamp);

                PlayerPrefs.SetString("giftDataTimeClamp", _giftData.timeClamp.ToString());
                PlayerPrefs.SetInt("giftDataValue", _giftData.value);
                PlayerPrefs.Save();
            }
            return _giftData;
        }
        set
        {
            _giftData = value;
        }
    }

    static System.Action actionOnClamp { get; set; }
    static System.Action actionOnAnimationDone { get; set; }
    /// <summary>
    /// True when a caller passed its own gift to ShowGift; the hide button is then ignored, so only
    /// claiming or the close button can dismiss the popup.
    /// </summary>
    static public bool clampToClose { get; set; }

    static public UIAnimation.State state { get; set; }
    static public UIAnimation anim { get; set; }
    static GiftHelper instance { get; set; }
    private void Awake()
    {
        instance = this;
        anim = GetComponent<UIAnimation>();
        showButton.onClick.RemoveAllListeners();
        // Opening from the show button makes the claim reset the saved gift as it starts, so the
        // next gift gets a fresh unlock time.
        showButton.onClick.AddListener(delegate ()
        {
            if (state != UIAnimation.State.IsAnimation)
                ShowGift(null, onClamp: delegate ()
                {
                    ResetGiftData(true);
                });
        });
        hideButton.onClick.RemoveAllListeners();
        hideButton.onClick.AddListener(delegate ()
        {
            if (!clampToClose && state != UIAnimation.State.IsAnimation)
                HideGift();
        });
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(delegate () {
            if (state != UIAnimation.State.IsAnimation)
                HideGift();
        }
);
        clampButton.onClick.RemoveAllListeners();
        clampButton.onClick.AddListener(delegate ()
        {
            // UpdateText refreshes canCamp every second; before unlock, pressing only plays a lock
            // sound and logs the attempt.
            if (GiftData.canCamp)
            {
                Clamp();
            }
            else
            {
                UIManager.SoundEfx("sfx_lock");
                AnalyticsHelper.Clamp("NotTime", GiftData.value, GiftData.dateTimeClamp);
            }
        });
        // Zero-duration tweens hide the popup at once, so it starts fully transparent and scaled
        // to nothing.
        fadeImage.DOFade(0, 0);
        giftGameObject.transform.DOScale(0, 0);
        giftGroup.SetActive(false);
        state = UIAnimation.State.IsHide;
    }

    public void CheckToShow()
    {
        if (MapRegenaration.instance != null && MapRegenaration.instance.player != null && !MapRegenaration.instance.player.isStart)
        {
            anim.Show();
        }
    }

    static public void ShowGift(GiftData gift = null, float timeAnimation = .25f, System.Action onDone = null, System.Action onClamp = null, System.Action onAnimationDone = null)
    {
        if (instance != null)
        {
            // Stays IsAnimation until the scale tween finishes, which stops the buttons from
            // firing mid-tween.
            state = UIAnimation.State.IsAnimation;
            if (gift != null)
            {
                GiftData = gift;
                clampToClose = true;
            }
            else
            {
                clampToClose = false;
            }
            instance.giftGroup.SetActive(true);
            // DOKill(false) stops a running hide tween without completing it, so fade and scale
            // continue from their current values.
            instance.fadeImage.transform.DOKill(false);
            instance.fadeImage.DOFade(.8f, timeAnimation);
            instance.giftGameObject.transform.DOKill(false);
            instance.giftGameObject.transform.DOScale(1, timeAnimation).OnComplete(delegate ()
            {
                state = UIAnimation.State.IsShow;
                onDone?.Invoke();
            });
            instance.UpdateText();
            // These replace any callbacks left from a previous show.
            actionOnClamp = onClamp;
            actionOnAnimationDone = onAnimationDone;
        }
    }

    static public void HideGift(float timeAnimation = .25f, System.Action onHide = null)
    {
        // The group is deactivated only when the shrink tween completes, so the popup stays
        // visible while it animates out.
        state = UIAnimation.State.IsAnimation;
        instance.fadeImage.transform.DOKill(false);
        instance.fadeImage.DOFade(0, timeAnimation);
        instance.giftGameObject.transform.DOKill(false);
        instance.giftGameObject.transform.DOScale(0, timeAnimation).OnComplete(delegate ()
        {
            state = UIAnimation.State.IsHide;
            instance.giftGroup.SetActive(false);
            onHide?.Invoke();
        });
    }

    static public void SetNotifiGift()
    {
        // Passes the time left until unlock in milliseconds, truncated to int.
        NotifiHelper.SetDailyBonus((int)(GiftData.dateTimeClamp - DateTime.Now).TotalMilliseconds, GiftData.title, "Reflex yourself with music games!", GiftData.value);
    }

    public void OnBeat()
    {
        OnBeat(1.05f);
    }
    public static void OnBeat(float scale)
    {
        if (instance != null && instance.gameObject.activeSelf && instance.giftGroup.activeSelf && instance.giftIconTransform != null)
        {
            // Pulses the icon: up to scale over 0.1s, then back to 1 over 0.25s once the first
            // part ends. Killing older tweens first keeps rapid beats from stacking.
            instance.giftIconTransform.DOKill(false);
            instance.giftIconTransform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            instance.giftIconTransform.DOScale(1, 0.25f).SetEase(Ease.OutCubic).SetDelay(0.1f);
        }
    }

    static public void Clamp(int scale = 1)
    {
        // Captured before the callback runs, because the show button's onClamp resets GiftData and
        // the reward must use the gift actually claimed.
        var tempGift = GiftData;
        actionOnClamp?.Invoke();
        actionOnClamp = null;
        instance.clampButton.interactable = false;
        // DOKill(true) completes any open or close tween, so the shake starts from the final
        // scale.
        instance.giftGameObject.transform.DOKill(true);
        instance.giftGameObject.transform.DOShakeScale(.5f, .25f, 10, 90, true).OnComplete(delegate ()
        {
            UIManager.SoundEfx("sfx_prize_reveal");
            float togetLifeToOverwriteTime = 0.3f;
            instance.clampButton.interactable = true;
            if (GiftData.type == NotiRewardType.LiveInfinite)
            {
                // With value 15 and scale 2, 30 is passed both to the particle burst and to
                // InfiniteLife. The animation-done callback fires once from the burst and is then
                // cleared.
                instance.particleInfinityLive.Emit(tempGift.value * scale, togetLifeToOverwriteTime, null, () =>
                  {
                      actionOnAnimationDone?.Invoke(); 
                      actionOnAnimationDone = null; 
                  });
                LifeCountdownHelper.InfiniteLife(tempGift.value * scale, true);
            }
            HideGift(0.1f);
            AnalyticsHelper.Clamp(tempGift.title.ToString(), tempGift.value, tempGift.dateTimeClamp);
        });
    }

    static public void ResetGiftData(bool resetTimeClamp)
    {
        if (resetTimeClamp)
        {
            // A stored time of 0 and a value of 0 make the next GiftData read build a gift with
            // the next 20:00 unlock and a value of 15.
            PlayerPrefs.SetString("giftDataTimeClamp", "0");
            PlayerPrefs.SetInt("giftDataValue", 0);
            PlayerPrefs.Save();
        }

        GiftData = null;
    }

    private void OnEnable()
    {
        // Restarted on each enable and stopped in OnDisable, so the text updates only while the
        // object is active.
        StartCoroutine(CountdownUpdate());
        showButton.gameObject.SetActive(true);
        showButtonStatus.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    System.Collections.IEnumerator CountdownUpdate()
    {
        while (true)
        {
            UpdateText();
            yield return new WaitForSeconds(1f);
        }
    }

    string status = "!?";
    void UpdateText()
    {
        if (gameObject.activeSelf)
        {
            if (GiftData.id == NotiId.HappyTime)
            {
                GiftData.title = LocalizationHelper.Key("base_HappyTime");
            }
            else if (GiftData.id.Equals("InfinityLive"))
            {
                GiftData.title = LocalizationHelper.Key("base_InfinityLive");
            }


            // Still locked: shows a countdown that includes hours only when the hour part is
            // nonzero, so 1h 5m 3s shows 01:05:03 and 4m 7s shows 04:07. TimeSpan.Hours leaves out
            // whole days.
            if (GiftData.timeClamp > DateTime.Now.Ticks)
            {
                var time = GiftData.dateTimeClamp - DateTime.Now;
                GiftData.canCamp = false;
                status = "<size=16>" + GiftData.title.ToUpper() + "</size>";
                if (time.Hours > 0)
                {
                    status += "\n" + time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00"); ;
                }
                else
                {
                    status += "\n" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00"); ;
                }
                showButtonStatus.text = status;
                if (instance.giftGameObject.activeSelf)
                {
                    clampButtonStatus.text = "<size=26>" + GiftData.title.ToUpper() + "</size>\n" + time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                }
            }
            else if (GiftData.timeClamp > default(DateTime).Ticks && GiftData.timeClamp < DateTime.Now.Ticks)
            {
                // The unlock time is set and has passed, so the gift becomes claimable.
                GiftData.canCamp = true;
                status = "<size=16>" + GiftData.title.ToUpper() + "</size>";
                status += "\n" + LocalizationHelper.Key("GetFreeLives");
                showButtonStatus.text = status;
                if (instance.giftGameObject.activeSelf)
                    clampButtonStatus.text = "<size=26>" + GiftData.title.ToUpper() + "</size>\n" + LocalizationHelper.Key("GetFreeLives");
            }
            else
            {
                // A zero time, or one exactly equal to now, clears the gift so that the next
                // second's read rebuilds it from PlayerPrefs.
                GiftData = null;
            }
        }
    }
}
