/*
 * Holds store, sharing and feedback settings from the inspector and offers rating, a feedback mail
 * and screenshot sharing through a static instance. Awake and Start fill defaults: the rating URL
 * from the Android app id, the game name and screenshot file name from the product name, and the
 * version label. Screenshot sharing runs in three stages. ShareScreenshot deletes any old file and
 * requests a capture, DelayedShare waits for the file to appear, and Share hands it to an Android
 * send intent. App pause events are forwarded to the IronSource agent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GameHelper : MonoBehaviour
{
    public int buildVersion = 1701010000;
    [Header("Android")]
    public string androidAppId = "";
    public string androidAppUrl = "";
    /// <summary>
    /// {0} is replaced with androidAppId when urlRate is built.
    /// </summary>
    string androidRatingURI = "http://play.google.com/store/apps/details?id={0}";

    [Header("iOS")]
    public string iOSAppId = "";
    public string iOSAppUrl = "";
    string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/id{0}?mt=8";

    [Header("Share Info")]
    public string shareScreenshot = "screenshot.png";
    public string shareDescription = "Are you better than me? DOWNLOAD NOW:\n";
    public string subjectDefault = "Hi Melderia!";
    public string email = "feedback@studio.example";
    public string emailCC = "";

    [Header("Hide GameObject On Platform")]
    public List<GameObject> androidHideList = new List<GameObject>();
    public List<GameObject> iOSHideList = new List<GameObject>();

    public static GameHelper instance;
    string gameName;

    public Text version;
    /// <summary>
    /// Built in both Awake and Start from androidRatingURI and androidAppId, and opened by Rate.
    /// </summary>
    string urlRate;

    #region Private Function
    void Awake()
    {
        instance = this;
        urlRate = string.Format(androidRatingURI, androidAppId);
    }

    void Start()
    {
        if (string.IsNullOrEmpty(gameName))
        {
            gameName = Application.productName;
        }

        if (string.IsNullOrEmpty(shareScreenshot))
        {
            shareScreenshot = Application.productName + ".png";
        }

        urlRate = string.Format(androidRatingURI, androidAppId);

        foreach (var item in androidHideList)
        {
            item.SetActive(false);
        }
        // version must be assigned, or this line throws. With the default build number the label
        // reads, for example, "1.0 (1701010000)".
        version.text = Application.version + " (" + buildVersion + ")";


    }

    void OnApplicationPause(bool pause)
    {
        IronSource.Agent.onApplicationPause(pause);
    }

    public void Rate()
    {
        try
        {
            // Any exception from opening the URL is logged as a warning instead of propagating.
            Application.OpenURL(urlRate);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("Unable to open URL: " + ex.Message);
        }
    }

    /// <summary>
    /// Each piece is escaped separately and appended in order: the optional log section, the fixed
    /// device details, then user type and content version when GameUIManager.UserData exists. The
    /// addresses themselves are not escaped, and a set emailCC goes in as a cc parameter before the
    /// subject.
    /// </summary>
    public void Feedback(string data = "")
    {
        string subject = this.escapeURL("Feedback from " + gameName);
        string body = "";
        if (!string.IsNullOrEmpty(data))
        {
            body += this.escapeURL("LOG GAME:\n" + data + "\n\n\n");
        }

        body += this.escapeURL("Please enter your message here\n\n\n\n\n!!! Please DO NOT modify this: \n" +
                           "Application version: " + Application.version + "\n" +
                           "Build version: " + buildVersion + "\n" +
                           "Device Model: " + SystemInfo.deviceModel + "\n" +
                           "System Memory: " + SystemInfo.systemMemorySize + "\n" +
                           "Graphics Memory: " + SystemInfo.graphicsMemorySize + "\n" +
                           "Graphics Name: " + SystemInfo.graphicsDeviceName + "\n" +
                           "Graphics Vendor: " + SystemInfo.graphicsDeviceVendor + "\n" +
                           "Graphics Version: " + SystemInfo.graphicsDeviceVersion);

        // When UserData is present, its gameConfig must be non-null too, or building this line
        // throws.
        if (GameUIManager.UserData != null)
        {
            body += this.escapeURL("\n" + "User type: " + GameUIManager.UserData.ABtesting
                + "\n" + "User Content: " + GameUIManager.UserData.gameConfig.contentVerion + "\n\n");
        }

        UILog.Log(body, false);

        if (!string.IsNullOrEmpty(emailCC))
        {
            Application.OpenURL("mailto:" + email + "?cc=" + emailCC + "&subject=" + subject + "&body=" + body);
        }
        else
        {
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
        }
    }

    string escapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    /// <summary>
    /// Uses the game name set in Start as the subject, which also makes Share open the chooser.
    /// </summary>
    public void ShareScreenshot()
    {
        ShareScreenshot(gameName);
    }

    public void ShareScreenshot(string subject, string text = "")
    {
        // CaptureScreenshot with a relative name writes under persistentDataPath on mobile, so
        // this is where the capture lands and what DelayedShare polls.
        string screenShotPath = Application.persistentDataPath + "/" + shareScreenshot;

        // Deleting the old file first keeps DelayedShare from finding and sending a previous
        // screenshot before the new one is written.
        if (System.IO.File.Exists(screenShotPath))
            System.IO.File.Delete(screenShotPath);

        ScreenCapture.CaptureScreenshot(shareScreenshot);

        if (string.IsNullOrEmpty(text))
        {
            text = shareDescription + androidAppUrl;
        }
        StartCoroutine(DelayedShare(subject, text, screenShotPath));
    }

    /// <summary>
    /// Checks for the file before each one-second wait. Elapsed time goes 0, 1, 2, 3, so it waits
    /// at most three seconds before the final check. The loading toast is hidden in both outcomes.
    /// </summary>
    IEnumerator DelayedShare(string subject, string text, string screenShotPath, string url = "")
    {
        UIToast.ShowLoading(LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait"), 5);

        float elapsedTime = 0.0f;
        while (!System.IO.File.Exists(screenShotPath) && elapsedTime < 3.0f)
        {
            elapsedTime += 1f;
            yield return new WaitForSeconds(1f);
        }
        if (System.IO.File.Exists(screenShotPath))
        {
            Share(subject, text, screenShotPath, url);
        }
        else
        {
            UILog.LogError("[CaptureScreenshot] TimeOut!!!");
        }

        UIToast.Hide(true);
    }

    /// <summary>
    /// Builds an ACTION_SEND intent with the image as a file URI stream and type image/png, adding
    /// subject and text as extras when they are non-empty. The chooser, titled "subject - text", is
    /// created and started only when subject is non-empty. Any exception from the Java bridge is
    /// logged with the subject and text.
    /// </summary>
    public void Share(string subject, string shareText, string imagePath, string url)
    {

        try
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);

            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            if (!string.IsNullOrEmpty(subject))
            {
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
            }

            if (!string.IsNullOrEmpty(shareText))
            {
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);
            }

            AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject chooserIntent = null;
            if (!string.IsNullOrEmpty(subject))
            {
                chooserIntent = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject + " - " + shareText);
                currentActivity.Call("startActivity", chooserIntent);
            }

        }
        catch (System.Exception ex)
        {
            UILog.LogError("[Share] Exception: " + subject + "\n" + shareText + "\n" + ex.Message);
        }


    }
    #endregion


}
