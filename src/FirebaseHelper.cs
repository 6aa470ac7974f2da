/*
 * Wraps Firebase startup, analytics, remote config and push messaging behind static calls that all
 * read shared state held on one persistent MonoBehaviour instance. Startup runs in order: Start
 * polls CheckAndFixDependencies through a coroutine until the dependency status resolves or the
 * timeout passes, and only then can Initialize move Status to Initialized, enabling analytics,
 * hooking the messaging events and optionally setting remote config defaults. The event, screen
 * and user-property calls return without effect unless dependencies are Available and Status is
 * Initialized; LogSong needs only the former. Remote values are fetched under a polled timeout and
 * read back through typed getters that fall back to empty or zero. Incoming messages are passed to
 * subscribers and may grant an infinite-life gift or open a URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using Firebase.RemoteConfig;

public class FirebaseHelper : MonoBehaviour
{
    /// <summary>
    /// Result of the last dependency check; it starts as UnavailableOther, so nothing counts as
    /// ready until a check returns Available.
    /// </summary>
    [SerializeField] Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    /// <summary>
    /// Static facade over the instance field: reads fall back to UnavailableOther and writes are
    /// dropped while no instance exists, so a caller that runs before Awake sees Firebase as
    /// unavailable.
    /// </summary>
    public static Firebase.DependencyStatus DependencyStatus
    {
        get
        {
            if (FirebaseHelper.instance) return FirebaseHelper.instance.dependencyStatus;
            return Firebase.DependencyStatus.UnavailableOther;
        }
        set
        {
            if (FirebaseHelper.instance) FirebaseHelper.instance.dependencyStatus = value;
        }
    }

    /// <summary>
    /// Lifecycle state shared by the check, initialize and fetch steps; it moves to Checking, then
    /// Available or Faulted, then Initialing, then Initialized or UnkownError.
    /// </summary>
    FirebaseStatus status;
    /// <summary>
    /// Reads report Faulted when no instance exists; the setter is private, so only this class
    /// changes the state.
    /// </summary>
    public static FirebaseStatus Status
    {
        get
        {
            if (FirebaseHelper.instance) return FirebaseHelper.instance.status;
            return FirebaseStatus.Faulted;
        }
        private set
        {
            if (FirebaseHelper.instance) FirebaseHelper.instance.status = value;
        }
    }

    #region Instance
    /// <summary>
    /// Holds the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static FirebaseHelper instance { get; set; }
    void Awake()
    {
        try
        {
            // Keeps the object alive across scene loads, since the coroutines started on it stop
            // if it is destroyed.
            DontDestroyOnLoad(this);
            if (FirebaseHelper.instance == null)
            {
                FirebaseHelper.instance = this;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[FirebaseHelper] Exception: " + ex.Message);
        }
    }
    #endregion Instance

    void Start()
    {
        // Start only checks dependencies; Initialize must still be called, directly or through
        // CheckStatus(true), before analytics calls take effect.
        this.CheckStatus(false);
    }

    /// <summary>
    /// Runs DoCheckStatus on this instance; passing true initializes Firebase afterwards, with
    /// initRemote left false, so remote config defaults are not applied on this path.
    /// </summary>
    public void CheckStatus(bool onCheckDoneInit)
    {
        StartCoroutine(DoCheckStatus(onCheckDoneInit));
    }
    /// <summary>
    /// Skips the check when dependencies are already Available or a check is running; otherwise it
    /// starts one and polls until Status leaves Checking or timeOut seconds pass. Initialize runs
    /// afterwards even after a timeout, and then returns early because the dependency status is
    /// still not Available.
    /// </summary>
    public static IEnumerator DoCheckStatus(bool onCheckDoneInit, bool initRemote = false)
    {
        if (FirebaseHelper.DependencyStatus == Firebase.DependencyStatus.Available || Status == FirebaseStatus.Checking)
        {
            Debug.Log("[Firebase] DoCheckStatus: " + Status);
        }
        else
        {
            var process = true;
            float elapsedTime = 0f;
            // The callback copies the check result into Status, and that write is what ends the
            // polling loop below.
            CheckAndFixDependencies((dependenciesStatus) =>
            {
                Status = dependenciesStatus;
            });
            while (Status == FirebaseStatus.Checking && elapsedTime < timeOut && process)
            {
                Debug.LogWarning("[Firebase] DoCheckStatus: " + Status + " " + elapsedTime.ToString("0.0"));
                // Accumulates scaled frame time; with waitTime left null each pass waits one
                // frame.
                elapsedTime += Time.deltaTime;
                yield return waitTime;
            }
        }
        if (onCheckDoneInit) Initialize(null, initRemote);
    }

    public static void CheckAndFixDependencies(System.Action<FirebaseStatus> actionOnDone = null)
    {
        // A new check starts only when dependencies are not yet Available and no check is running;
        // otherwise the callback gets the current Status at once.
        if (FirebaseHelper.DependencyStatus != Firebase.DependencyStatus.Available && Status != FirebaseStatus.Checking)
        {
            try
            {
                // Set before the async call, so a second caller during the check takes the else
                // branch instead of starting another check.
                Status = FirebaseStatus.Checking;
                Debug.Log("[Firebase] CheckDependencies start: " + FirebaseHelper.DependencyStatus);
                // The continuation is queued through UnityMainThreadDispatcher, so the status
                // writes, the toast and the callback run on the main thread rather than the task's
                // thread.
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    if (task == null || task.IsFaulted || task.IsCanceled)
                    {
                        Debug.LogError("[Firebase] CheckDependencies: " + FirebaseHelper.DependencyStatus);
                        if (actionOnDone != null) actionOnDone(FirebaseStatus.Faulted);
                    }
                    else
                    {
                        // Stores the resolved status even when it is not Available, so later
                        // checks and Initialize read the actual reason.
                        FirebaseHelper.DependencyStatus = task.Result;
                        if (FirebaseHelper.DependencyStatus == Firebase.DependencyStatus.Available)
                        {
                            //dependencyStatus is available, you can safely use Firebase functionality.
                            Debug.Log("[Firebase] CheckDependencies: " + FirebaseHelper.DependencyStatus);
                            if (actionOnDone != null) actionOnDone(FirebaseStatus.Available);
                        }
                        else
                        {
                            Debug.LogError("[Firebase] CheckDependencies: " + FirebaseHelper.DependencyStatus);
                            UIToast.ShowWaring(string.Format("Could not resolve all Firebase dependencies: {0}", FirebaseHelper.DependencyStatus));
                            if (actionOnDone != null) actionOnDone(FirebaseStatus.Faulted);
                        }
                    }
                    TimeUtils.LogTime(false, "[Firebase] CheckDependencies: " + FirebaseHelper.DependencyStatus);
                }));
            }
            catch (FirebaseException ex)
            {
                // A failure while starting the check is reported as Faulted; Status stays Checking
                // unless the callback writes it.
                Debug.LogError("[Firebase] CheckDependencies: " + ex.Message);
                if (actionOnDone != null) actionOnDone(FirebaseStatus.Faulted);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("[Firebase] CheckDependencies: " + ex.Message);
                if (actionOnDone != null) actionOnDone(FirebaseStatus.Faulted);
            }
        }
        else
        {
            if (actionOnDone != null) actionOnDone(Status);
            Debug.Log("[Firebase] CheckDependencies again: " + FirebaseHelper.DependencyStatus);
        }
    }

    public static void Initialize(System.Action<FirebaseStatus> result = null, bool initRemote = false)
    {
        // Returns the current Status without doing anything when dependencies are not Available or
        // initialization has started or finished, so only the first call after a successful check
        // does the work.
        if (FirebaseHelper.DependencyStatus != Firebase.DependencyStatus.Available || FirebaseHelper.Status == FirebaseStatus.Initialized || FirebaseHelper.Status == FirebaseStatus.Initialing)
        {
            if (result != null) result(FirebaseHelper.Status);
            Debug.Log("[Firebase] Initialize again " + FirebaseHelper.Status);
            return;
        }
        else
        {
            try
            {
                // Initialing marks the work as started, so a re-entrant call returns early.
                Status = FirebaseStatus.Initialing;
                Debug.Log("[Firebase] Initialize " + FirebaseHelper.Status);
                // Initialize Analytics.
                try
                {
                    // Each service is set up in its own try block, so a failure in one is logged
                    // and the next one still runs.
                    FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
                    TimeUtils.LogTime(false, "[Firebase] Analytics Initialized");
                }
                catch (FirebaseException ex)
                {
                    UILog.LogError("[Firebase] Analytics Initialized " + ex.Message);
                }
                catch (System.Exception ex)
                {
                    UILog.LogError("[Firebase] Analytics Initialized " + ex.Message);
                }

                // Initialize Messaging.
                try
                {
                    // Subscribes the static handlers below, which receive registration tokens and
                    // incoming messages.
                    FirebaseMessaging.TokenReceived += OnTokenReceived;
                    FirebaseMessaging.MessageReceived += FirebaseHelper.OnMessageReceived;
                    TimeUtils.LogTime(false, "[Firebase] Messaging Initialized");
                }
                catch (FirebaseException ex)
                {
                    UILog.LogError("[Firebase] Messaging Initialized " + ex.Message);
                }
                catch (System.Exception ex)
                {
                    UILog.LogError("[Firebase] Messaging Initialized " + ex.Message);
                }

                // Initialize Remote Config.
                try
                {
                    // Defaults are applied only when the caller asks for them and
                    // defaultRemoteConfig was filled beforehand; otherwise this step is skipped
                    // without a log.
                    if (initRemote && defaultRemoteConfig != null && defaultRemoteConfig.Count > 0)
                    {
                        FirebaseRemoteConfig.SetDefaults(defaultRemoteConfig);
                        ConfigSettings setting = FirebaseRemoteConfig.Settings;
                        // Developer mode follows the debug flag.
                        setting.IsDeveloperMode = UILog.isDebugMode;
                        TimeUtils.LogTime(false, "[Firebase] RemoteConfig Initialized");
                    }
                }
                catch (FirebaseException ex)
                {
                    UILog.LogError("[Firebase] RemoteConfig Initialized " + ex.Message);
                }
                catch (System.Exception ex)
                {
                    UILog.LogError("[Firebase] RemoteConfig Initialized " + ex.Message);
                }
                // Status becomes Initialized even if a service above failed, because those
                // failures are caught locally.
                Status = FirebaseStatus.Initialized;
                Debug.Log("[Firebase] Status " + FirebaseHelper.Status);
                if (result != null) result(FirebaseHelper.Status);
            }
            catch (FirebaseException ex)
            {
                // Only an exception outside the per-service blocks lands here; UnkownError is not
                // treated as done, so a later Initialize call runs again.
                Status = FirebaseStatus.UnkownError;
                UILog.LogError("[Firebase] Initialize " + FirebaseHelper.Status + "\n" + ex.Message);
                if (result != null) result(FirebaseHelper.Status);
            }
            catch (System.Exception ex)
            {
                Status = FirebaseStatus.UnkownError;
                UILog.LogError("[Firebase] Initialize " + FirebaseHelper.Status + "\n" + ex.Message);
                if (result != null) result(FirebaseHelper.Status);
            }
        }
    }

    #region RemoteConfig
    /// <summary>
    /// Needs instance to exist because the coroutine runs on it; the callback is invoked once with
    /// the outcome.
    /// </summary>
    public static void FetchRemoteData(System.Action<FirebaseStatus> actionOnDone, TimeSpan cacheExpiration)
    {
        instance.StartCoroutine(DoFetchRemoteData(actionOnDone, cacheExpiration));
    }

    /// <summary>
    /// Fetches only after Initialize succeeded and otherwise reports the current Status straight
    /// away. The fetch continuation only sets local flags, and the coroutine polls them so the
    /// callback runs from the coroutine.
    /// </summary>
    public static IEnumerator DoFetchRemoteData(System.Action<FirebaseStatus> actionOnDone, TimeSpan cacheExpiration)
    {
        if (FirebaseHelper.DependencyStatus == Firebase.DependencyStatus.Available && Status == FirebaseStatus.Initialized)
        {
            bool fetching = true;
            float elapsedTime = 0f;
            FirebaseStatus fetchResult = FirebaseStatus.Faulted;
            if (UILog.isDebugMode)
            {
                // A zero expiration means no cached values count as fresh in debug mode.
                cacheExpiration = TimeSpan.Zero;
            }
            // This continuation is not queued through the dispatcher; it only writes fetchResult
            // and fetching, which the loop below reads.
            FirebaseRemoteConfig.FetchAsync(cacheExpiration).ContinueWith(fetchTask =>
            {
                if (fetchTask.IsCanceled)
                {
                    fetchResult = FirebaseStatus.Canceled;
                    fetching = false;
                }
                else if (fetchTask.IsFaulted)
                {
                    fetchResult = FirebaseStatus.UnkownError;
                    fetching = false;
                }
                else if (fetchTask.IsCompleted)
                {
                    var info = FirebaseRemoteConfig.Info;
                    // Maps the fetch info to a status: Success activates the values and gives
                    // Completed, a throttled failure gives TimeOut, an error gives UnkownError,
                    // any other failure reason keeps Faulted, and Pending gives Getting.
                    switch (info.LastFetchStatus)
                    {
                        case LastFetchStatus.Success:
                            FirebaseRemoteConfig.ActivateFetched();
                            if (fetching) fetchResult = FirebaseStatus.Completed;
                            break;
                        case LastFetchStatus.Failure:
                            switch (info.LastFetchFailureReason)
                            {
                                case FetchFailureReason.Error:
                                    fetchResult = FirebaseStatus.UnkownError;
                                    break;
                                case FetchFailureReason.Throttled:
                                    fetchResult = FirebaseStatus.TimeOut;
                                    break;
                            }
                            break;
                        case LastFetchStatus.Pending:
                            fetchResult = FirebaseStatus.Getting;
                            break;
                    }
                }
                // Cleared on every path, so the polling loop stops.
                fetching = false;
            });
            while (elapsedTime < timeOut && fetching)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;
                yield return waitTime;
            }
            // Still fetching after timeOut seconds means the callback gets TimeOut; a continuation
            // that arrives later only updates locals of the finished coroutine.
            if (fetching)
            {
                fetching = false;
                actionOnDone(FirebaseStatus.TimeOut);
                Debug.LogWarning("[Firebase] DoFetchRemoteData TimeOut " + elapsedTime.ToString("0.0"));
                yield break;
            }
            else
            {
                actionOnDone(fetchResult);
                TimeUtils.LogTime(false, "[Firebase] DoFetchRemoteData");
            }
        }
        else
        {
            actionOnDone(Status);
        }
    }

    /// <summary>
    /// Returns an empty string when the key is missing or no keys are loaded, so callers cannot
    /// tell an absent key from an empty value.
    /// </summary>
    public static string RemoteGetValueString(string name)
    {
        if (FirebaseRemoteConfig.Keys != null && FirebaseRemoteConfig.Keys.Contains(name))
        {
            return FirebaseRemoteConfig.GetValue(name).StringValue;
        }
        return "";
    }
    public static int RemoteGetValueInt(string name)
    {
        if (FirebaseRemoteConfig.Keys != null && FirebaseRemoteConfig.Keys.Contains(name))
        {
            // The long is narrowed in the default unchecked context, so values beyond int range
            // wrap; 2147483648 becomes -2147483648.
            return (int)FirebaseRemoteConfig.GetValue(name).LongValue;
        }
        return 0;
    }
    public static float RemoteGetValueFloat(string name)
    {
        if (FirebaseRemoteConfig.Keys != null && FirebaseRemoteConfig.Keys.Contains(name))
        {
            // Missing keys give 0; present values are narrowed from double to float precision.
            return (float)FirebaseRemoteConfig.GetValue(name).DoubleValue;
        }
        return 0;
    }
    #endregion RemoteConfig

    #region Database
    public static void DatabaseOnline()
    {
    }

    public static void DatabaseOffline()
    {
    }
    #endregion Database

    #region User
    /// <summary>
    /// Stores both versions as user properties, which takes effect only once Firebase is
    /// Initialized.
    /// </summary>
    public static void UserInstallVersion(int installVersion, int currentVersion)
    {
        SetUser("installVersion", installVersion);
        SetUser("currentVersion", currentVersion);
    }

    public static void UserSetVip(bool vip)
    {
        SetUser("isVip", vip);
    }

    /// <summary>
    /// Buckets the session count into one name: 3 gives session_3, 7 gives session_5, 12 gives
    /// session_10, 30 gives session_25 and 80 gives session_50. That name is logged as an event
    /// carrying the raw count and set as a user property holding it.
    /// </summary>
    public static void UserSession(int session)
    {
        string key = "session";
        if (session >= 50) key = "session_50";
        else if (session >= 25) key = "session_25";
        else if (session >= 10) key = "session_10";
        else if (session >= 5) key = "session_5";
        else key = "session_" + session;
        Dictionary<string, object> dictionary = new Dictionary<string, object>
        {
            { "session", session }
        };
        LogEvent(key, dictionary);
        SetUser(key, session);
    }

    public static void UserTotalTimePlay(long totalTimePlay)
    {
        SetUser("total_time", totalTimePlay);
    }

    public static void UserPlayTime(long playTime)
    {
        SetUser("play_time", playTime);
    }

    /// <summary>
    /// The ad, song, purchase, star and lives setters from here on each write one value under a
    /// fixed property name through SetUser.
    /// </summary>
    public static void UserBannerImpression(int impression)
    {
        SetUser("pro_bad_imp", impression);
    }

    public static void UserBannerClick(int click)
    {
        SetUser("pro_bad_click", click);
    }

    public static void UserIntersititialImpression(int impression)
    {
        SetUser("pro_fad_imp", impression);
    }

    public static void UserIntersititialClick(int click)
    {
        SetUser("pro_fad_click", click);
    }

    public static void UserRewardedVideoImpression(int impression)
    {
        SetUser("pro_rad_imp", impression);
    }

    public static void UserRewardedVideoClick(int click)
    {
        SetUser("pro_rad_click", click);
    }

    public static void UserSongStart(long total)
    {
        SetUser("pro_song_start", total);
    }

    public static void UserSongPass(int total)
    {
        SetUser("pro_song_pass", total);
    }

    public static void UserSongEnd(int total)
    {
        SetUser("pro_song_end", total);
    }

    public static void UserIAPSuccess(int total)
    {
        SetUser("iapltv", total);
    }

    public static void UserSongBuy(int total)
    {
        SetUser("song_buy", total);
    }

    /// <summary>
    /// The variant label is stored as given.
    /// </summary>
    public static void UserABTesting(string type)
    {
        SetUser("AB", type);
    }
    public static void UserStarsOwn(int stars)
    {
        SetUser("Sown", stars);
    }
    public static void UserStageStarZero(int stars)
    {
        SetUser("zero_star", stars);
    }
    public static void UserStageStarOne(int stars)
    {
        SetUser("one_star", stars);
    }
    public static void UserStageStarTwo(int stars)
    {
        SetUser("two_star", stars);
    }
    public static void UserStageStarThree(int stars)
    {
        SetUser("three_star", stars);
    }
    
    public static void UserStarCollect(int stars)
    {
        SetUser("Scol", stars);
    }
    public static void UserLives(int lives)
    {
        SetUser("lives", lives);
    }
    /// <summary>
    /// Every user-property call ends here: it is skipped without an instance, Available
    /// dependencies and Initialized status, and the value is sent as its ToString text, so true
    /// becomes True.
    /// </summary>
    private static void SetUser(string name, object property)
    {
        if (instance == null) return;
        if (FirebaseHelper.DependencyStatus != Firebase.DependencyStatus.Available || Status != FirebaseStatus.Initialized) return;
        try
        {
            FirebaseAnalytics.SetUserProperty(name, property.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogError("[Firebase] SetUser: " + ex.Message);
        }
    }
    #endregion User

    #region Event
    /// <summary>
    /// Drops the event when Firebase is not ready or the name is empty; names of 32 characters or
    /// more are cut to their first 32, so a 40-character name keeps 32.
    /// </summary>
    public static void LogEvent(string name, Dictionary<string, object> dictionary = null)
    {
        if (instance == null || FirebaseHelper.DependencyStatus != Firebase.DependencyStatus.Available || Status != FirebaseStatus.Initialized) return;
        if (string.IsNullOrEmpty(name)) return;
        if (name.Length >= 32) name = name.Substring(0, 32);
        try
        {
            if (dictionary != null)
            {
                // Converts each entry by runtime type: float stays float, long stays long, int is
                // widened to long, and anything else, such as a double or bool, is sent as text;
                // an entry session with value 7 becomes a long parameter 7.
                Parameter[] array = dictionary.Select(x =>
                    x.Value is float ? new Parameter(x.Key, (float)x.Value) :
                    x.Value is long ? new Parameter(x.Key, (long)x.Value) :
                    x.Value is int ? new Parameter(x.Key, (long)(int)x.Value) :
                    new Parameter(x.Key, x.Value.ToString())).ToArray();
                FirebaseAnalytics.LogEvent(name, array);
            }
            else
            {
                FirebaseAnalytics.LogEvent(name);
            }
        }
        catch (Exception ex)
        {
            // Library errors are logged, not rethrown, so analytics failures do not reach the
            // caller.
            Debug.LogError("[Firebase] LogEvent: " + ex.Message);
        }
    }

    /// <summary>
    /// Logs a song event with the current track and stage; it needs only Available dependencies,
    /// not Initialized status, and logs nothing when no track or stage is current.
    /// </summary>
    public static void LogSong(string event_name, int star, float process = -1, float perfect = -1, int score = -1, float play_time = -1, string obstacle = "")
    {
        if (instance == null || FirebaseHelper.DependencyStatus != Firebase.DependencyStatus.Available) return;
        if (string.IsNullOrEmpty(event_name))  return;
        if (event_name.Length >= 32) event_name = event_name.Substring(0, 32);
        if (GameUIManager.curTrack != null && GameUIManager.curStage != null)
        {
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("name", GameUIManager.curTrack.name));
            parameters.Add(new Parameter("id", GameUIManager.curTrack.id));
            // A stage unlock value of 1 reports default; any other value reports ads.
            parameters.Add(new Parameter("unlock", GameUIManager.curStage.unlock == 1 ? "default" : "ads"));
            parameters.Add(new Parameter("star", star));

            // Process, perfect and play time are all gated on play_time, and score on being above
            // zero, so the -1 defaults leave those parameters out.
            if (play_time > 0)
                parameters.Add(new Parameter("process", process));
            if (play_time > 0)
                parameters.Add(new Parameter("pefect", perfect));
            if (play_time > 0)
                parameters.Add(new Parameter("play_time", play_time));
            if (score > 0)
                parameters.Add(new Parameter("score", score));
            if (!string.IsNullOrEmpty(obstacle))
                parameters.Add(new Parameter("obstacle", obstacle));

            try
            {
                FirebaseAnalytics.LogEvent(event_name, parameters.ToArray());
            }
            catch (Exception ex)
            {
                Debug.LogError("[Firebase] LogEvent: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Skipped unless Firebase is ready; an empty screen or popup name also skips, and the None
    /// default keeps the popup argument non-empty.
    /// </summary>
    public static void LogScreen(string screenName, string screenPopup = "None")
    {
        if (instance != null && FirebaseHelper.DependencyStatus == Firebase.DependencyStatus.Available && Status == FirebaseStatus.Initialized)
        {
            if (string.IsNullOrEmpty(screenName) || string.IsNullOrEmpty(screenPopup)) return;
            FirebaseAnalytics.SetCurrentScreen(screenName, screenPopup);
        }
    }
    #endregion Event

    #region Token message by topic
    public static string firebaseToken = "";
    static string topic = "Gift";
    /// <summary>
    /// Keeps the latest token in firebaseToken and forwards it through
    /// AppsFlyer.updateServerUninstallToken.
    /// </summary>
    static void OnTokenReceived(object sender, TokenReceivedEventArgs e)
    {
        firebaseToken = e.Token;
        UILog.Log("[Firebase] OnTokenReceived:\n" + firebaseToken);
        AppsFlyer.updateServerUninstallToken(firebaseToken);
    }
    #endregion Token message by topic

    #region Message received
    public delegate void OnMessageReceivedDelegate(IDictionary<string, string> data);
    public static event OnMessageReceivedDelegate OnReceivedMessageData;
    /// <summary>
    /// Subscribers get the raw data first; the data is then logged and the infinityLife and openUrl
    /// keys are acted on.
    /// </summary>
    public static void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        if (e.Message != null && e.Message.Data != null)
        {
            if (OnReceivedMessageData != null) OnReceivedMessageData(e.Message.Data);
            var message = "";
            foreach (var item in e.Message.Data)
            {
                message += string.Format("[{0}]: {1}\n", item.Key, item.Value);
            }

            Debug.Log("[Firebase] OnMessageReceived: " + message);

            if (e.Message.Data.ContainsKey("infinityLife"))
            {
                // A gift key without a parseable integer counts as 1; a value of 3 gives 3.
                infinityLifeGift = 1;
                if (int.TryParse(e.Message.Data["infinityLife"], out int gift)) infinityLifeGift = gift;
                // The gift applies now, 3 becoming InfiniteLife(180, true), only when user data
                // and the life helper exist and the top menu is showing; otherwise the amount
                // stays stored in infinityLifeGift.
                if (GameUIManager.UserData != null && LifeCountdownHelper.instance != null && GameUIManager.instance.menuTop.state == UIAnimation.State.IsShow)
                {
                    LifeCountdownHelper.InfiniteLife(infinityLifeGift * 60, true);
                    infinityLifeGift = 0;
                }
            }
            if (e.Message.Data.ContainsKey("openUrl"))
            {
                string url = e.Message.Data["openUrl"];

                // Empty URLs are ignored.
                if (!string.IsNullOrEmpty(url))
                {
                    Application.OpenURL(url);
                }
            }
        }
    }
    #endregion Message received

    /// <summary>
    /// Seconds allowed for both the dependency check and the remote fetch to finish.
    /// </summary>
    [SerializeField] static float timeOut = 5.0f;
    /// <summary>
    /// Gift amount from a message that could not be applied immediately; reset to 0 once applied
    /// here.
    /// </summary>
    public static int infinityLifeGift = 0;
    /// <summary>
    /// Yielded by both polling loops; while null, each poll waits a single frame.
    /// </summary>
    public static WaitForSeconds waitTime = null;
    /// <summary>
    /// Defaults for remote config, applied by Initialize only when initRemote is true and this
    /// dictionary is non-empty.
    /// </summary>
    public static Dictionary<string, object> defaultRemoteConfig = new Dictionary<string, object>();
}
