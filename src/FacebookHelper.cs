/*
 * Wraps the Facebook SDK for initialization, login with an email lookup, link sharing, app invites
 * and logout, with init, login, share and invite reporting through bool callbacks. Awake publishes
 * the component as the static instance, and Start can initialize the SDK and log an app
 * activation. Each operation keeps its callback in one private slot, so a newer call replaces an
 * older pending one, and the SDK result handlers read that slot. Login goes through Init, then the
 * SDK login, then a Graph request for the email, and only that last step reports true. The fetched
 * token, user data and admin flag stay in shared fields.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FacebookHelper : MonoBehaviour
{
    /// <summary>
    /// When set, Start initializes the SDK and calls ActivateApp once initialization succeeds.
    /// </summary>
    public bool initAtStart;
    /// <summary>
    /// Set by ValidateAdmin after each successful email lookup, and it keeps its value after
    /// Logout.
    /// </summary>
    public bool isAdmin;
    private string lastResponse;
    /// <summary>
    /// Callback slots, one per operation. Each new call overwrites its slot, and the matching
    /// handler invokes whatever is stored when the SDK answers.
    /// </summary>
    private Action<bool> actionOnInitDone { get; set; }
    private Action<bool> actionOnLoginDone { get; set; }
    private Action<bool> actionOnShareDone { get; set; }
    private Action<bool> actionOnInviteDone { get; set; }

    /// <summary>
    /// Set in Awake to the last awakened component, and other code reaches the helper through it.
    /// </summary>
    public static FacebookHelper instance { get; set; }
    /// <summary>
    /// Static, so the last fetched token and user data are shared by every instance.
    /// </summary>
    public static AccessToken accessToken { get; set; }
    public static UserData userData { get; set; }

    #region Private Function
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (initAtStart)
        {
            Init(result =>
            {
                if (result)
                {
                    FB.ActivateApp();
                }
            });
        }
    }

    /// <summary>
    /// The callback is invoked only from OnInitComplete, which FB.Init triggers, so it runs only
    /// when this call starts initialization. If the SDK is already initialized, the callback is
    /// stored but not called.
    /// </summary>
    public void Init(Action<bool> onInitDone)
    {
        actionOnInitDone = onInitDone;
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(OnInitComplete, OnHideUnity);
        }
    }

    /// <summary>
    /// Reports true or false by checking FB.IsInitialized again rather than assuming the init call
    /// worked.
    /// </summary>
    private void OnInitComplete()
    {
        Debug.Log(string.Format("[FacebookSDK] IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized));

        if (actionOnInitDone != null)
        {
            if (FB.IsInitialized)
            {
                actionOnInitDone(true);
            }
            else
            {
                actionOnInitDone(false);
            }
        }
    }

    /// <summary>
    /// The SDK calls this when its own UI covers or uncovers the game. A timeScale of 0 stops
    /// time-scaled updates, and 1 restores normal speed.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            //  Pause the game - we will need to hide
            Time.timeScale = 0.0f;
        }
        else
        {
            //  Resume the game - we're getting focus again
            Time.timeScale = 1.0f;
        }
        Debug.Log("[FacebookSDK] is game shown: " + isGameShown);
    }
    #endregion

    #region Login
    /// <summary>
    /// There are three paths. Without initialization it initializes and calls itself again. When
    /// not logged in it asks for read permissions and continues in OnLoginDone. When already logged
    /// in it goes straight to GetUserInfo. The result arrives through actionOnLoginDone from
    /// OnLoginDone or OnGetUserInfoDone.
    /// </summary>
    public void Login(Action<bool> onLoginDone)
    {
        if (!FB.IsInitialized)
        {
            // If initialization reports false, the retry is skipped and onLoginDone is not called.
            Init(result =>
            {
                if (result)
                {
                    Login(onLoginDone);
                }
            });
            return;
        }

        // Stored only after initialization, so the recursive call after Init is the one that sets
        // it.
        actionOnLoginDone = onLoginDone;

        if (FB.IsInitialized && !FB.IsLoggedIn)
        {
            // The email permission is what lets the later me?fields=email request return an
            // address.
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, OnLoginDone);
            return;
        }


        GetUserInfo();
    }

    /// <summary>
    /// For a logged-in result with a token, it logs the permissions and user id and hands over to
    /// GetUserInfo without calling the callback. Every other case, including logged in with a null
    /// token, falls through to report false.
    /// </summary>
    private void OnLoginDone(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            accessToken = AccessToken.CurrentAccessToken;
            if (accessToken != null)
            {
                string permissions = "";
                // Builds a comma list with a trailing comma: public_profile and email give
                // "public_profile,email,".
                foreach (string pers in accessToken.Permissions)
                {
                    permissions += pers + ",";
                }

                Debug.Log("[Facebook] LoginCallback: " + permissions);
                Debug.Log("[Facebook] LoginCallback: " + accessToken.UserId);
                GetUserInfo();
                return;
            }
        }
        else
        {
            // Only the first matching reason is logged. A failed result with no error and no
            // cancel flag logs nothing before the false report.
            if (result == null)
            {
                UILog.LogError("[Facebook] LoginCallback: " + result);
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                UILog.LogError("[Facebook] LoginCallback: " + result.Error);
            }
            else if (result.Cancelled)
            {
                UILog.LogError("[Facebook] LoginCallback: " + "User cancelled login");
            }
        }

        if (actionOnLoginDone != null)
        {
            actionOnLoginDone(false);
        }
    }

    /// <summary>
    /// Requests only the email field, and the response lands in OnGetUserInfoDone, which finishes
    /// the login callback. An exception while issuing the request is logged here, and no callback
    /// runs.
    /// </summary>
    public void GetUserInfo()
    {
        try
        {
            FB.API("me?fields=email", HttpMethod.GET, OnGetUserInfoDone);
        }
        catch (Exception ex)
        {
            UILog.LogError("[Facebook] GetUserInfo: " + ex.Message);
        }
    }

    /// <summary>
    /// Reports true only when the response has no error and its raw JSON parses into UserData with
    /// a non-empty email. Any other outcome, including a parse exception, reaches the final false
    /// report.
    /// </summary>
    private void OnGetUserInfoDone(IGraphResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                // JsonUtility fills fields by name, so the response's email key maps onto
                // userData.email. The static userData is replaced even when the email turns out
                // empty.
                userData = JsonUtility.FromJson<UserData>(result.RawResult);
                if (userData != null && !string.IsNullOrEmpty(userData.email))
                {
                    Debug.Log("[Facebook] OnGetInfoDone: Done: " + userData.email);
                    // Admin status is recomputed before the callback runs, so the callback can
                    // already read isAdmin.
                    isAdmin = ValidateAdmin(userData);

                    if (actionOnLoginDone != null)
                    {
                        actionOnLoginDone(true);
                    }

                    return;
                }
                else
                {
                    UILog.LogError("[Facebook] OnGetInfoDone: Error: " + result.RawResult);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    UILog.LogError("[Facebook] OnGetInfoDone: Error: " + result.Error);
                }
                else
                {
                    UILog.LogError("[Facebook] OnGetInfoDone: Cancelled: " + result.Cancelled);
                }
            }
        }
        catch (Exception ex)
        {
            UILog.LogError("[Facebook] OnGetInfoDone: Exception: " + ex.Message);
        }

        if (actionOnLoginDone != null)
        {
            actionOnLoginDone(false);
        }
    }
    #endregion

    #region Share Link
    /// <summary>
    /// The callback is stored first. new Uri throws on a null or malformed url, and that exception
    /// reaches the caller without any callback. An empty urlImage sends no image.
    /// </summary>
    public void Share(Action<bool> onShareDone, string url, string title, string description, string urlImage)
    {
        actionOnShareDone = onShareDone;

        var shareUri = new Uri(url);
        FB.ShareLink(shareUri, title, description, string.IsNullOrEmpty(urlImage) ? null : new Uri(urlImage), OnShareDone);
    }

    /// <summary>
    /// Success needs no error and a parsed resultData whose cancelled flag is false. A raw result
    /// of {"cancelled":true} reports false. One with no cancelled key counts as success, because
    /// JsonUtility leaves a missing bool false.
    /// </summary>
    private void OnShareDone(IShareResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                UILog.Log("[Facebook] OnShareDone: Done: " + result.RawResult, false);
                // Invalid JSON makes JsonUtility throw, and the catch turns that into a false
                // report.
                resultData data = JsonUtility.FromJson<resultData>(result.RawResult);

                if (data != null && !data.cancelled)
                {
                    if (actionOnShareDone != null)
                    {
                        actionOnShareDone(true);
                    }
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    UILog.LogError("[Facebook] OnShareDone: Error: " + result.Error);
                }
                else
                {
                    UILog.LogError("[Facebook] OnShareDone: Cancelled: " + result.Cancelled);
                }
            }
        }
        catch (Exception ex)
        {
            UILog.LogError("[Facebook] OnShareDone: Exception: " + ex.Message);
        }

        if (actionOnShareDone != null)
        {
            actionOnShareDone(false);
        }
    }
    #endregion

    #region Invite
    /// <summary>
    /// Sends an app invite for a fixed app link with no preview image. The outcome goes to
    /// OnInviteDone and then to the stored callback.
    /// </summary>
    public void Invite(Action<bool> onInviteDone)
    {
        actionOnInviteDone = onInviteDone;

        Uri appLinkUrl = new Uri("https://fb.me/YOUR_APP_LINK_ID");
        Uri previewImageUrl = null;

        FB.Mobile.AppInvite(appLinkUrl, previewImageUrl, OnInviteDone);
    }

    /// <summary>
    /// Same decision as OnShareDone: a parsed, non-cancelled result reports true, and everything
    /// else reports false.
    /// </summary>
    private void OnInviteDone(IAppInviteResult result)
    {
        try
        {
            if (result != null && string.IsNullOrEmpty(result.Error))
            {
                UILog.Log("[Facebook] OnInviteDone: Done: " + result.RawResult, false);
                resultData data = JsonUtility.FromJson<resultData>(result.RawResult);

                if (data != null && !data.cancelled)
                {
                    if (actionOnInviteDone != null)
                    {
                        actionOnInviteDone(true);
                    }
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    UILog.LogError("[Facebook] OnInviteDone: Error: " + result.Error);
                }
                else
                {
                    UILog.LogError("[Facebook] OnInviteDone: Cancelled: " + result.Cancelled);
                }
            }
        }
        catch (Exception ex)
        {
            UILog.LogError("[Facebook] OnInviteDone: Exception: " + ex.Message);
        }

        if (actionOnInviteDone != null)
        {
            actionOnInviteDone(false);
        }
    }
    #endregion

    #region Logout
    /// <summary>
    /// The guard keeps the SDK from being called before init or with no one logged in. accessToken,
    /// userData and isAdmin keep their values afterwards.
    /// </summary>
    public void Logout()
    {
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            FB.LogOut();
        }
    }
    #endregion

    /// <summary>
    /// True only when the user data, the game config and its admin collection are all present and
    /// that collection's Contains accepts the user's email as given. Any missing piece gives false.
    /// </summary>
    public bool ValidateAdmin(UserData userData)
    {
        if (userData != null && GameUIManager.GameConfig != null && GameUIManager.GameConfig.admin != null)
        {
            if (GameUIManager.GameConfig.admin.Contains(userData.email))
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Target for JsonUtility when parsing share and invite results. Fields match response keys by
/// name, and only cancelled is read here.
/// </summary>
[System.Serializable]
public class resultData
{
    public bool posted;
    public bool didComplete;
    public bool cancelled;
    public string callback_id;
}
