using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class GooglePlayGamesHelper : MonoBehaviour
{
    public string saveName = null;
    public Toggle authenticatedToggle = null;

    public static bool isInitialized = false;
    public static bool isBusy = false;

    public bool initializeAtStart = true;

    public static GooglePlayGamesHelper instance = null;

    //==========================================================================================
    private void Awake()
    {
        instance = this;
    }

    //==========================================================================================
    private void Start()
    {
        if (initializeAtStart)
        {
            Initialize();
        }
    }

    public void Initialize()
    {
        if (!isInitialized)
        {
            try
            {
#if UNITY_ANDROID
                PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
                PlayGamesPlatform.InitializeInstance(configuration);

                PlayGamesPlatform.DebugLogEnabled = true;
                // Activate the Play Games platform. This will make it the default
                // implementation of Social.Active
                PlayGamesPlatform.Activate();
                isInitialized = true;
#endif
            }
            catch (Exception e)
            {
                UILog.LogError("[GPGHelper]: Exception: " + e.Message);
            }
        }
    }

    //==========================================================================================
    public static bool IsAuthenticated()
    {
        if (Social.localUser == null)
            return false;

        return Social.localUser.authenticated;
    }

    public void AuthenticatedCheck()
    {
        if (Social.localUser.authenticated || PlayerPrefs.GetInt("authenticated", 0) == 1)
        {
            SignIn(null);
        }
    }

    public void SignIn()
    {
        if (authenticatedToggle != null)
        {
            if (Social.localUser.authenticated)
            {
                SignOut();
            }
            else
            {
                SignIn(null);
            }
        }
    }

    public void SignIn(Action<bool> actionOnDone)
    {
        try
        {
            Initialize();
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate(success =>
                {
                    if (success)
                    {
#if UNITY_ANDROID && !UNITY_EDITOR
                        try
                        {
                            ((PlayGamesPlatform) Social.Active).SetGravityForPopups(Gravity.TOP);
                        }
                        catch (Exception e)
                        {
                            UILog.LogError("[GPGHelper] Authenticate: " + e.Message);
                        }
#endif
                    }
                    if (authenticatedToggle != null)
                        authenticatedToggle.isOn = Social.localUser.authenticated;
                    PlayerPrefs.SetInt("authenticated", success ? 1 : 0);
                    PlayerPrefs.Save();
                    if (actionOnDone != null)
                    {
                        actionOnDone.Invoke(success);
                    }
                });
            }
            else
            {
                {
                    if (authenticatedToggle != null)
                        authenticatedToggle.isOn = Social.localUser.authenticated;
                    PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
                    PlayerPrefs.Save();
                    if (actionOnDone != null)
                    {
                        actionOnDone.Invoke(Social.localUser.authenticated);
                    }
                }
            }
        }
        catch (Exception e)
        {
            if (authenticatedToggle != null)
                authenticatedToggle.isOn = Social.localUser.authenticated;
            UILog.LogError("[GPGHelper] Authenticate: " + e.Message);

            PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
            PlayerPrefs.Save();
            if (actionOnDone != null)
            {
                actionOnDone.Invoke(Social.localUser.authenticated);
            }
        }
    }

    public void SignOut()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		PlayGamesPlatform.Instance.SignOut ();
#endif
        authenticatedToggle.isOn = Social.localUser.authenticated;
        PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void GetStats()
    {
        SignIn(isSigned =>
        {
#if (UNITY_ANDROID) && UNITY_EDITOR == false
				(Social.localUser as PlayGamesLocalUser).GetStats((status, stats) =>
				{
					if (status <= CommonStatusCodes.Success)
					{
						stats.HasDaysSinceLastPlayed();
					}
				});
#endif
        });
    }

    /// <param name="id">_GooglePlay_ID</param>

    public void LeaderboardAddScore(Action<bool> actionOnDone, string id, long score, bool requireSignIn = false)
    {
        try
        {
            if (Social.localUser.authenticated)
            {
                Social.ReportScore(score, id, success =>
                {
                    if (actionOnDone != null)
                    {
                        actionOnDone.Invoke(success);
                    }
                });
            }
            else if (requireSignIn)
            {
                SignIn(isSigned =>
                {
                    if (isSigned)
                    {// score for the leaderboard with the given ID
                        Social.ReportScore(score, id, success =>
                        {
                            if (actionOnDone != null)
                            {
                                actionOnDone.Invoke(success);
                            }
                        });
                    }
                    else if (actionOnDone != null)
                    {
                        actionOnDone.Invoke(false);
                    }
                });
            }
            else if (actionOnDone != null)
            {
                actionOnDone.Invoke(false);
            }
        }
        catch (Exception)
        {
            if (actionOnDone != null)
            {
                actionOnDone.Invoke(false);
            }
        }
    }

    /// <param name="id">_GooglePlay_ID</param>
    public void LeaderboardUIShow(string id)
    {
        SignIn(isSigned =>
        {
            if (isSigned)
            {
#if UNITY_ANDROID && UNITY_EDITOR == false
					try
					{
						PlayGamesPlatform.Instance.ShowLeaderboardUI(id, (onDone) =>
						{
						});
					}
					catch (Exception e)
					{
						UILog.LogError("[GPGHelper] LeaderboardUIShow: " + e);
					}
#endif
            }
        });
    }

    public void LeaderBoardShowData(string id)
    {
        ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
        lb.id = id;

        // load some stuff before showing a leaderboard
        lb.LoadScores(loaded =>
        {
            if (loaded)
            {
                LeaderBoardLoadUsersAndDisplay(lb);
            }
        });
    }

    private void LeaderBoardLoadUsersAndDisplay(ILeaderboard lb)
    {
        var userIds = new List<string>();
        foreach (IScore score in lb.scores)
        {
            userIds.Add(score.userID);
        }
        Social.LoadUsers(userIds.ToArray(), (users) =>
        {
            string result = "LeaderBoardLoadUsersAndDisplay : " + lb.title + " count = " + lb.scores.Length;
            foreach (IScore score in lb.scores)
            {
                var user = users.FirstOrDefault(x => x.id == score.userID);
                if (user != null)
                    result += "\n" + score.formattedValue + " by " + (user != null ? user.userName : "**Unk_" + score.userID + "**");
            }
        });
    }

    // step is used when achievement isn't complete
    public void AchievementIncrementing(Action<bool> actionOnDone, string id, int step, bool requireSignIn = false)
    {
        try
        {
            if (Social.localUser.authenticated)
            {
                var achievement = PlayGamesPlatform.Instance.GetAchievement(id);

                if (achievement != null && achievement.IsUnlocked == false)
                {
                    if (achievement.IsIncremental)
                    {
                        PlayGamesPlatform.Instance.IncrementAchievement(id, step, success =>
                        {
                            if (actionOnDone != null)
                            {
                                actionOnDone.Invoke(success);
                            }
                        });
                    }
                    else
                    {
                        PlayGamesPlatform.Instance.UnlockAchievement(id, success =>
                        {
                            if (actionOnDone != null)
                            {
                                actionOnDone.Invoke(success);
                            }
                        });
                    }
                }
            }
            else if (requireSignIn)
            {
                SignIn(isSigned =>
                {
                    if (isSigned)
                    {
                        AchievementIncrementing(actionOnDone, id, step);
                    }
                });
            }
        }
        catch (Exception e)
        {
            UILog.LogError("[GPGHelper] AchievementIncrementing: " + e.Message);
            if (actionOnDone != null)
            {
                actionOnDone.Invoke(false);
            }
        }
    }

    public void AchievementsShow()
    {
        SignIn(isSigned =>
        {
            if (isSigned)
            {
                Social.ShowAchievementsUI();
            }
        });
    }

    /// <summary>
    /// 1. 先登入
    /// 2. 存檔
    /// </summary>
    public void SaveGameData<T>(System.Action<int> actionOnDone, object data) where T : class
    {
        if (Social.localUser.authenticated)
        {
            SaveCloud<T>(actionOnDone, data);
        }
        else
        {
            SignIn(isSigned =>
            {
                if (isSigned)
                {
                    SaveCloud<T>(actionOnDone, data);
                }
                else
                {
                    actionOnDone((int)SavedGameRequestStatus.AuthenticationError);
                }
            });
        }
    }

    public void LoadGameData<T>(System.Action<int, T> actionOnDone) where T : class
    {
        UILog.Log("[GPGHelper] LoadGameData Authenticated: " + Social.localUser.authenticated, false);

        if (Social.localUser.authenticated)
        {
            LoadCloud<T>(actionOnDone);
        }
        else
        {
            SignIn(isSigned =>
            {
                if (isSigned)
                {
                    LoadCloud<T>(actionOnDone);
                }
                else
                {
                    actionOnDone((int)SavedGameRequestStatus.AuthenticationError, default(T));
                }
            });
        }

    }

    private void SaveCloud<T>(System.Action<int> actionOnDone, object data) where T : class
    {
        if (data != null)
        {
            try
            {
#if UNITY_ANDROID
                ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork,
                    true, ResolveConflict, (status, metadata) =>
                    {
                        OnSavedGameOpened<T>(actionOnDone, data, status, metadata);
                    });
#endif
            }
            catch (Exception e)
            {
                actionOnDone((int)SavedGameRequestStatus.InternalError);
                UILog.LogError("[GPGHelper] SaveCloud: " + e);
            }
        }
        else
        {
            actionOnDone((int)SavedGameRequestStatus.BadInputError);
            UILog.LogError("[GPGHelper] SaveCloud: data NULL");
        }
    }

    private void LoadCloud<T>(System.Action<int, T> actionOnDone) where T : class
    {
        try
        {
#if UNITY_ANDROID
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork,
                true, ResolveConflict, (status, metadata) =>
                {
                    OnLoadedGameOpened<T>(actionOnDone, status, metadata);
                });
#endif
        }
        catch (Exception e)
        {
            actionOnDone((int)SavedGameRequestStatus.InternalError, default(T));
            UILog.LogError("[GPGHelper] LoadCloud: " + e);
        }
    }

    private void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original,
        byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        // 1st check, if either is null, return the other one.
        if (originalData == null)
        {
            resolver.ChooseMetadata(unmerged);
            return;
        }
        if (unmergedData == null)
        {
            resolver.ChooseMetadata(original);
            return;
        }

        // both are there, can do a comparison now.
        string originalStr = System.Text.Encoding.UTF8.GetString(originalData);
        string unmergedStr = System.Text.Encoding.UTF8.GetString(unmergedData);

        if (original.LastModifiedTimestamp > unmerged.LastModifiedTimestamp)
        {// most recent based on cloud time
            resolver.ChooseMetadata(original);
        }
        else if (unmerged.LastModifiedTimestamp > original.LastModifiedTimestamp)
        {// most recent based on cloud time
            resolver.ChooseMetadata(unmerged);
        }
        else
        {
            resolver.ChooseMetadata(original);
        }
    }

    private void OnSavedGameOpened<T>(System.Action<int> actionOnDone, object data
        , SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        if (status == SavedGameRequestStatus.Success)
        {
            OnSaveGameDone<T>(actionOnDone, data, game);
        }
        else
        {
            actionOnDone((int)status);
        }
    }

    private void OnLoadedGameOpened<T>(System.Action<int, T> actionOnDone
        , SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        if (status == SavedGameRequestStatus.Success)
        {
            OnLoadGameDone<T>(actionOnDone, game);
        }
        else
        {
            actionOnDone((int)status, default(T));
        }
    }

    private void OnSaveGameDone<T>(System.Action<int> actionOnDone, object data, ISavedGameMetadata game) where T : class
    {
        if (data != null && game != null)
        {// convert json string to byte data
            byte[] savedData = System.Text.Encoding.UTF8.GetBytes(ToString<T>(data));
            if (savedData != null && savedData.Length > 0)
            {
#if UNITY_ANDROID
                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                SavedGameMetadataUpdate updatedMetadata = builder.Build();

                ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(
                  game, updatedMetadata, savedData, (status, metaData) =>
                  {
                      if (actionOnDone != null)
                      {
                          actionOnDone((int)status);
                      }
                  });
#endif
            }
            else if (actionOnDone != null)
            {
                actionOnDone(-1);
            }
        }
        else if (actionOnDone != null)
        {
            actionOnDone(-1);
        }
    }

    private void OnLoadGameDone<T>(System.Action<int, T> actionOnDone, ISavedGameMetadata game) where T : class
    {
        #if UNITY_ANDROID
        ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, (status, savedData) =>
        {
            if (status == SavedGameRequestStatus.Success && savedData.Length > 0)
            {
                string json = System.Text.Encoding.UTF8.GetString(savedData);
                var data = (T)ToObject<T>(json);
                actionOnDone((int)status, data);
            }
            else
            {
                actionOnDone((int)status, default(T));
            }
        });
        #endif
    }

    public void DeleteGameData(System.Action<int> actionOnDone)
    {
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(saveName, DataSource.ReadCacheOrNetwork,
                     ConflictResolutionStrategy.UseLongestPlaytime, (s, g) => DeleteSavedGame(actionOnDone, s, g));
    }

    private void DeleteSavedGame(System.Action<int> actionOnDone, SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            PlayGamesPlatform.Instance.SavedGame.Delete(game);
        }
        if (actionOnDone != null)
        {
            actionOnDone((int)status);
        }
    }

    private string ToString<T>(object data) where T : class
    {
        if (data != null)
        {
            try
            {
                return JsonUtility.ToJson((T)data);
            }
            catch (Exception e)
            {
                UILog.LogError("[GPGHelper] ToString: " + e.Message + "\n" + e.StackTrace);
                return null;
            }
        }
        else
        {
            return null;
        }
    }
    private object ToObject<T>(string data) where T : class
    {
        try
        {
            return JsonUtility.FromJson<T>(data);
        }
        catch (Exception e)
        {
            UILog.LogError("[GPGHelper] ToObject: " + e.Message + "\n" + e.StackTrace);
            return null;
        }
    }
}
