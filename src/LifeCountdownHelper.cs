/*
 * Keeps the life count and refill timer in GameUIManager.UserData current and shows them in
 * lifeText. Check credits time passed since UserData.updateTime as whole lives plus the rest of a
 * running countdown. StartUpdate runs Check and then a coroutine that ticks once a second, and
 * StopUpdate stamps updateTime so the next Check measures from that moment. While
 * infinityLifeCountDown is positive or the user is VIP, lives are not spent and the display shows
 * 999+.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LifeCountdownHelper : MonoBehaviour
{
    /// <summary>
    /// Cached from GameConfig by Check, and by AddLife for maxLives; secondsToMaxLife and
    /// ReduceLife read them, so they need an earlier Check.
    /// </summary>
    private static int maxLives;
    private static int secondsPerLife;
    public static readonly string lifeFormat = "{0}/{1}";
    public Text lifeText;
    public static LifeCountdownHelper instance;
    string timeStr = "";
    string hh = "";
    string mm = "";
    string ss = "";

    /// <summary>
    /// Counts missing lives times a full period: max 5, current 3 and 1800 seconds per life give
    /// 3600. The part of the current countdown already run is not subtracted, and the result is 0
    /// at or above max or without user data.
    /// </summary>
    public static int secondsToMaxLife
    {
        get
        {
            if (GameUIManager.UserData != null && maxLives > GameUIManager.UserData.currentLife)
            {
                return (maxLives - GameUIManager.UserData.currentLife) * secondsPerLife;
            }

            return 0;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void StartUpdate()
    {
        if (GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            // Stopping first leaves a single CountdownUpdate loop; Check then credits the time
            // passed while stopped before the ticks resume.
            this.StopAllCoroutines();
            Check();
            this.StartCoroutine(CountdownUpdate());
        }
    }

    public void StopUpdate()
    {
        if (GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            // The next Check measures elapsed time from this stamp.
            GameUIManager.UserData.updateTime = System.DateTime.Now.ToString();
        }

        this.StopAllCoroutines();
    }

    /// <summary>
    /// With isFirstOpen the infinite-life timer is not shortened and updateTime is stamped to now;
    /// otherwise updateTime is left as it was for StopUpdate to move.
    /// </summary>
    public void Check(bool isFirstOpen = false)
    {
        if (GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            maxLives = GameUIManager.GameConfig.lifeMax;
            secondsPerLife = GameUIManager.GameConfig.lifeBySeconds;
            var last = DateTime.Parse(GameUIManager.UserData.updateTime);
            var timeDiff = (int)(DateTime.Now - last).TotalSeconds;
            // A clock set back gives a negative difference, which counts as no time passed.
            if (timeDiff < 0)
            {
                timeDiff = 0;
            }

            // Whole periods give whole lives and the remainder comes off the running countdown:
            // with 1800 seconds per life, a countdown of 600 and 4000 seconds away, 2 lives are
            // gained and the countdown becomes 600 - 400 = 200.
            var livesRegained = timeDiff / secondsPerLife;
            var countDown = GameUIManager.UserData.currentLifeCountDown - (timeDiff % secondsPerLife);
            if (GameUIManager.UserData.currentLifeCountDown > 0 && countDown <= 0)
            {
                // The countdown ended while away: its life comes, and the next countdown goes on.
                livesRegained++;
                // A countdown of 300 with 400 seconds away gives -100, which becomes 1700 after
                // the extra life.
                countDown += secondsPerLife;
            }
            // A count already above maxLives, which AddLife can leave, is not changed; otherwise
            // the sum is capped at maxLives.
            if (GameUIManager.UserData.currentLife <= maxLives)
            {
                GameUIManager.UserData.currentLife = Mathf.Clamp(GameUIManager.UserData.currentLife + livesRegained, 0, maxLives);
            }

            GameUIManager.UserData.currentLifeCountDown = GameUIManager.UserData.currentLife >= maxLives ? 0 : Mathf.Clamp(countDown, 0, secondsPerLife);

            // With no lives and no countdown, a full period restarts so a refill is on its way.
            if (GameUIManager.UserData.currentLife == 0 && GameUIManager.UserData.currentLifeCountDown == 0)
            {
                GameUIManager.UserData.currentLifeCountDown = secondsPerLife;
            }

            if (!isFirstOpen)
            {
                if (GameUIManager.UserData.infinityLifeCountDown > timeDiff)
                {
                    GameUIManager.UserData.infinityLifeCountDown -= timeDiff;
                }
                else
                {
                    GameUIManager.UserData.infinityLifeCountDown = 0;
                }
            }
            else
            {
                GameUIManager.UserData.updateTime = System.DateTime.Now.ToString();
            }

            UpdateLifeText();
        }
    }

    /// <summary>
    /// Errors are logged rather than thrown, so a failure here does not end the CountdownUpdate
    /// loop that calls it.
    /// </summary>
    public void UpdateLifeText()
    {
        try
        {
            if (GameUIManager.instance != null && GameUIManager.UserData != null)
            {
                timeStr = "";
                if (GameUIManager.UserData.infinityLifeCountDown > 0)
                {
                    // 3725 seconds left shows 01:02:05; hours are not wrapped.
                    hh = (GameUIManager.UserData.infinityLifeCountDown / 3600).ToString("00");
                    mm = ((GameUIManager.UserData.infinityLifeCountDown / 60) % 60).ToString("00");
                    ss = ((GameUIManager.UserData.infinityLifeCountDown) % 60).ToString("00");
                    if (GameUIManager.UserData.vip)
                    {
                        lifeText.text = "999+\n" + "<size=16>" + "VIP" + "</size>";
                    }else
                    {
                        lifeText.text = "999+\n" + "<size=16>" + hh + ":" + mm + ":" + ss + "</size>";
                    }
                }
                else
                {
                    if (GameUIManager.UserData.currentLifeCountDown != 0)
                    {
                        // The refill countdown shows as minutes and seconds, 125 giving 02:05,
                        // under current/max; it is left out when the countdown is 0.
                        string currentLifeCountDownM = (GameUIManager.UserData.currentLifeCountDown / 60).ToString("00");
                        string currentLifeCountDownS = (GameUIManager.UserData.currentLifeCountDown % 60).ToString("00");
                        timeStr = "\n" + "<size=16>" + $"{currentLifeCountDownM}:{currentLifeCountDownS}" + "</size>"; 
                    }

                    lifeText.text = string.Format(lifeFormat, GameUIManager.UserData.currentLife, GameUIManager.GameConfig.lifeMax) + timeStr;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("LifeCountdownHelper/UpdateLifeText: " + e.Message + " at " + e.StackTrace);
        }
    }

    /// <summary>
    /// Adds the minutes to any infinite time already left, 30 giving 1800 more seconds, sets the
    /// life count to 15 and clears the countdown. StopUpdate stamps updateTime first, so the Check
    /// inside StartUpdate sees almost no elapsed time.
    /// </summary>
    public static void InfiniteLife(int minutes,bool emitParticle = true)
    {
        if (instance != null && GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            instance.StopUpdate();
            GameUIManager.UserData.currentLife = 15;
            GameUIManager.UserData.currentLifeCountDown = 0;
            GameUIManager.UserData.infinityLifeCountDown += (long)TimeSpan.FromMinutes(minutes).TotalSeconds;
            instance.StartUpdate();
        }
    }

    /// <summary>
    /// A single life is capped at maxLives, while a larger grant can leave the count above it: 4 of
    /// 5 plus 3 gives 7. Reaching maxLives clears the countdown.
    /// </summary>
    public static void AddLife(int life)
    {
        maxLives = GameUIManager.GameConfig.lifeMax;
        GameUIManager.UserData.currentLife += life;
        if (GameUIManager.UserData.currentLife >= maxLives)
        {
            if (life == 1)
            {
                GameUIManager.UserData.currentLife = maxLives;
            }

            GameUIManager.UserData.currentLifeCountDown = 0;
        }

        instance.UpdateLifeText();
    }

    /// <summary>
    /// Nothing is spent while infinite time remains or at zero lives; losing a life with no
    /// countdown running starts a full period.
    /// </summary>
    public static void ReduceLife()
    {
        if (GameUIManager.UserData.infinityLifeCountDown <= 0 && GameUIManager.UserData.currentLife > 0)
        {
            GameUIManager.UserData.currentLife--;
            if (GameUIManager.UserData.currentLifeCountDown == 0 && GameUIManager.UserData.currentLife < GameUIManager.GameConfig.lifeMax)
            {
                GameUIManager.UserData.currentLifeCountDown = secondsPerLife;
            }
        }

        instance.UpdateLifeText();
    }

    IEnumerator CountdownUpdate()
    {
        while (true)
        {
            if (GameUIManager.instance != null)
            {
                if (GameUIManager.UserData != null)
                {
                    if (GameUIManager.UserData.infinityLifeCountDown > 0 || GameUIManager.UserData.vip)
                    {
                        GameUIManager.UserData.infinityLifeCountDown--;
                        UpdateLifeText();
                        yield return new WaitForSeconds(1f);
                    }
                    else
                    {
                        // Reaching 0 calls AddLife(1); if lives are still short, the branch below
                        // starts the next period on the following pass.
                        if (GameUIManager.UserData.currentLifeCountDown > 0)
                        {
                            GameUIManager.UserData.currentLifeCountDown--;
                            if (GameUIManager.UserData.currentLifeCountDown == 0)
                            {
                                AddLife(1);
                            }
                            else
                            {
                                UpdateLifeText();
                            }

                            yield return new WaitForSeconds(1f);
                        }
                        else
                        {
                            // Yielding one frame here lets the next pass start ticking the new
                            // period.
                            GameUIManager.UserData.currentLifeCountDown = 0;
                            if (GameUIManager.UserData.currentLife < maxLives)
                            {
                                GameUIManager.UserData.currentLifeCountDown = secondsPerLife;
                            }
                            yield return null;
                        }
                    }
                }
            }
        }
    }
}
