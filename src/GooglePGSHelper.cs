/*
 * Signs the player in to Google Play Games, keeps one saved-game snapshot in step with local
 * PlayerPrefs data, and mirrors the player level through a leaderboard score. Static entry points
 * reach a single component through the instance property. A load opens the snapshot, reads and
 * applies it, then reopens it and commits a fresh save, so each successful load ends in a save.
 * The flags isSaving, cloudSynchronisationRunning and synchronizeOneMoreTime are shared by these
 * asynchronous callbacks: isSaving must be set before OpenSavedGame, and a save requested mid-sync
 * is queued and replayed after the write.
 */
using System.Text;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections;

public class GooglePGSHelper : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that stays 0 until the first AutoSignInCour run; once set to 1, the one-time
    /// first-launch sign-in attempt is not repeated.
    /// </summary>
    private string versionConst = "LounchedBefore57";
    private string contentToSave;
    private string contentLoaded;
    /// <summary>
    /// Leaderboard used both to report and to read back the player level, scaled by 1000 into an
    /// integer score.
    /// </summary>
    private string levelHigscoreId = "LEADERBOARD_ID_PLACEHOLDER";
    private string[] loadedGameContent;
    private byte[] gameContentByte;
    /// <summary>
    /// Written as field [0] of every save string; ProcessCloudData does not read it back.
    /// </summary>
    private string saveCodeVersion = "0";

    /// <summary>
    /// True from the start of a sign-in attempt until OnSignedIn runs, which blocks a second
    /// concurrent Authenticate call.
    /// </summary>
    bool mAuthenticating = false;
	bool mSaving = false;
    /// <summary>
    /// Static request flags acted on by OnSignedIn; showLeaderboardAfterLogin is cleared after
    /// every attempt, success or not.
    /// </summary>
    static bool showLeaderboardAfterLogin;
    static bool saveAfterLogin = false;
    GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata tempGame = null;
    PGSButtonManager pgsButtonManager;
    UIManager uiManager;
    static GooglePGSHelper _instance;
	
	/// <summary>
	/// Sign-in is attempted only on Android; other platforms never start the auto sign-in
	/// coroutine.
	/// </summary>
	public static void Initialise()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			instance.AutoSignin();
		}
	}

    void OnEnable()
    {
        uiManager = ObjectFinder.GetUIManager();
    }

    public bool Authenticating
    {
        get
        {
            return mAuthenticating;
        }
    }

    public bool Authenticated
    {
        get
        {
            return Social.localUser.authenticated;
        }
    }

    public static void GPsignIn(bool signInByButton)
    {
        instance.GooglePGSsignIn(signInByButton);
    }

    public static void GPsignOut()
    {
        instance.GooglePGSsignOut();
    }

    /// <summary>
    /// Does nothing when the NetworkPort preference is positive or the player is not signed in. If
    /// a sync is already running, the save is only queued through synchronizeOneMoreTime and
    /// carried out later by OnSavedGameWritten.
    /// </summary>
    public static void CloudSave()
    {
        if (PlayerPrefs.GetInt("NetworkPort", 0) > 0)
            return;
        if (Social.Active.localUser.authenticated)
        {
            if (instance.cloudSynchronisationRunning)
            {
                instance.synchronizeOneMoreTime = true;
                return;
            }
            instance.isSaving = true;
            instance.OpenSavedGame();
        }
    }

    /// <summary>
    /// Does not check cloudSynchronisationRunning; the load still ends with a save through
    /// OnSavedGameDataRead.
    /// </summary>
    public static void CloudLoad()
    {
        if (PlayerPrefs.GetInt("NetworkPort", 0) > 0)
            return;
        if (Social.Active.localUser.authenticated)
        {
            instance.isSaving = false;
            instance.OpenSavedGame();
        }
    }

    /// <summary>
    /// Same guards as CloudSave, but starts with a load, so one call reads cloud data, applies it
    /// locally and then writes the merged state back.
    /// </summary>
    public static void CloudSynchronise()
    {
        if (PlayerPrefs.GetInt("NetworkPort", 0) > 0)
            return;
        if (Social.Active.localUser.authenticated)
        {
            if (instance.cloudSynchronisationRunning)
            {
                instance.synchronizeOneMoreTime = true;
                return;
            }
            instance.isSaving = false;
            instance.OpenSavedGame();
        }
    }

    /// <summary>
    /// Not cleared by OnSignedIn, so once set it applies to every later successful sign-in as well.
    /// </summary>
    public static bool SaveAfterLogin { get { return saveAfterLogin; } set { saveAfterLogin = value; } }

    public static bool ShowLeaderboardAfterLogin
    {
        get
        {
            return showLeaderboardAfterLogin;
        }

        set
        {
            showLeaderboardAfterLogin = value;
        }
    }


    void AutoSignin()
    {
        StartCoroutine(AutoSignInCour());
    }

    /// <summary>
    /// Waits a frame before acting. On the very first run the flag is recorded and sign-in is tried
    /// regardless of GPautologin; later runs sign in only if the previous attempt succeeded, since
    /// OnSignedIn stores GPautologin as 1 only on success.
    /// </summary>
    IEnumerator AutoSignInCour()
    {
        yield return null;
        if (PlayerPrefs.GetInt(versionConst, 0) == 0)
        {
            PlayerPrefs.SetInt(versionConst, 1);
            PlayerPrefs.Save();
            GPsignIn(false);//sign in first time
            yield break;
        }

        yield return null;

        if (PlayerPrefs.GetInt("GPautologin", 0) == 1)
        {
            ShowLeaderboardAfterLogin = false;
            GPsignIn(false);
        }
    }

    /// <summary>
    /// If already signed in or mid-attempt, only hides the login screen (when asked from the
    /// button) and the sign-in button, then returns without authenticating again.
    /// </summary>
    void GooglePGSsignIn(bool signInByButton)
    {
        uiManager = ObjectFinder.GetUIManager();
        if (Authenticated || mAuthenticating)
        {
            if(signInByButton)
            {
                uiManager.ShowLoginScreen(false);
            }
            uiManager.ShowSignInButton(false);
            return;
        }

        PlayGamesPlatform.DebugLogEnabled = false;

        // Saved games must be enabled here for the SavedGame client used later; Activate makes
        // Play Games the Social.Active platform, which the casts to PlayGamesPlatform elsewhere
        // depend on.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
        
        mAuthenticating = true;
        if (signInByButton)
        {
            uiManager.ShowLoginScreen(false);
        }
        SignIn(signInByButton);
    }

    private void SignIn(bool _signInByButton)
    {
        Social.localUser.Authenticate((bool success) =>
        {
            OnSignedIn(success, _signInByButton);
        });
    }

    /// <summary>
    /// On success, a pending saveAfterLogin request starts a load-then-save unless a sync is
    /// already running, and a pending leaderboard request is shown. GPautologin stores the outcome
    /// for the next launch, and the sign-in button stays visible only after a failure.
    /// </summary>
    private void OnSignedIn(bool _success, bool _signInByButton)
    {
        uiManager = ObjectFinder.GetUIManager();
        if (_success)
        {
            if (saveAfterLogin && !cloudSynchronisationRunning)
            {
                isSaving = false;
                OpenSavedGame();
            }

            if (showLeaderboardAfterLogin)
            {                
                uiManager.ShowLeaderboard();
            }
        }
        else
        {
            NotificationsManager.ShowNotification(NotificationsManager.NotificationType.GPError, string.Empty);
        }

        showLeaderboardAfterLogin = false;

        PlayerPrefs.SetInt("GPautologin", _success ? 1 : 0);
        PlayerPrefs.Save();

        uiManager.ShowSignInButton(!_success);
        if (_signInByButton)
        {
            uiManager.ShowLoginScreen(false);
        }
        mAuthenticating = false;
    }

    /// <summary>
    /// Loads achievements and, for the matching id that is not yet completed, reports 100 percent
    /// progress; the 5 currency reward is granted only inside the success callback, so a failed
    /// report grants nothing.
    /// </summary>
    void UnlockWelcomeAchievement()
    {    
        Social.LoadAchievements((IAchievement[] achievements) =>
        {
            if (achievements.Length > 0)
            {
                foreach (IAchievement achievement in achievements)
                {
                    if(achievement.id == "ACHIEVEMENT_ID_PLACEHOLDER" && !achievement.completed)
                    {
                        Social.ReportProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100.0f, (_success) =>
                        {
                            if (_success)
                            {
                                CurrencyExpManager.ChangeCurrencyCount(5);
                            }
                        });
                    }
                }
            }
        });
    }

    /// <summary>
    /// Marks the sync as running before the asynchronous open, so CloudSave calls made meanwhile
    /// queue instead of starting another. Version conflicts are settled by the library, keeping the
    /// snapshot with the longest playtime.
    /// </summary>
    private void OpenSavedGame(bool _fromButton = false)
    {
        cloudSynchronisationRunning = true;
        if (Social.localUser.authenticated)
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
                mAutoSaveName,
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime,
                OnSavedGameOpened);
        }
        else
        {
            if (_fromButton)
            {
                ObjectFinder.GetUIManager().ShowLoginScreen(true);
            }
            // Not signed in: both flags are reset so later requests are not left waiting on a sync
            // that never started.
            cloudSynchronisationRunning = false;
            synchronizeOneMoreTime = false;
        }
    }

    /// <summary>
    /// Routes the opened snapshot by isSaving; on failure both flags are reset so the helper is not
    /// stuck in the running state.
    /// </summary>
    public void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {            
        if (status == SavedGameRequestStatus.Success)
        {
            if (!isSaving)
            {
                LoadGameData(game);                    
            }
            else
            {
                SaveGameData(game);                    
            }
        }
        else
        {
            cloudSynchronisationRunning = false;
            synchronizeOneMoreTime = false;
        }
    }

    void LoadGameData(ISavedGameMetadata game)
    {
        ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, OnSavedGameDataRead);
    }

    /// <summary>
    /// After a successful read, applies the cloud data and the leaderboard level, then switches to
    /// saving and reopens the snapshot so the merged local state is written back.
    /// </summary>
    public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            ProcessCloudData(data);
            ReadLevelDataFromLeaderboard();

            isSaving = true;
            OpenSavedGame();
        }
        else
        {
            cloudSynchronisationRunning = false;
            synchronizeOneMoreTime = false;
        }
    }

    /// <summary>
    /// Fetches only the player's own entry (player-centred, one row). The score is divided by 1000
    /// to undo the scaling in CreateSaveGame, so 12345 becomes 12.345; with no player score nothing
    /// is applied.
    /// </summary>
    private void ReadLevelDataFromLeaderboard()
    {
        PlayGamesPlatform.Instance.LoadScores(
            levelHigscoreId,
            LeaderboardStart.PlayerCentered,
            1,
            LeaderboardCollection.Public,
            LeaderboardTimeSpan.AllTime,
            (LeaderboardScoreData data) =>
            {
                if (data.PlayerScore == null)
                    return;
                long score = data.PlayerScore.value;
                float scoreFloat = score / 1000f;
                CurrencyExpManager.ReadCloudData(scoreFloat.ToString());
            });
    }

    /// <summary>
    /// Each commit adds one minute to the stored playtime, for example 30 minutes becomes 31, and
    /// playtime is what the UseLongestPlaytime strategy compares when opening.
    /// </summary>
    void SaveGameData(ISavedGameMetadata game)
    {
        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
        builder = builder
            .WithUpdatedPlayedTime(System.TimeSpan.FromMinutes(game.TotalTimePlayed.TotalMinutes + 1))
            .WithUpdatedDescription("Saved game at " + System.DateTime.Now);
        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        byte[] saveData = CreateSaveGame();

        ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(
            game,
            updatedMetadata,
            saveData,
            OnSavedGameWritten);       
    }

    /// <summary>
    /// A failed write drops any queued repeat. The running flag is cleared before the check so the
    /// replayed OpenSavedGame can set it again; the replay is a save only, without a new load.
    /// </summary>
    public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            NotificationsManager.ShowNotification(NotificationsManager.NotificationType.DataSaved, string.Empty);
        }
        else
        {
            synchronizeOneMoreTime = false;
        }

        cloudSynchronisationRunning = false;
        if (synchronizeOneMoreTime)
        {
            synchronizeOneMoreTime = false;
            isSaving = true;
            OpenSavedGame();
        }
    }

    /// <summary>
    /// Opens the snapshot by the same name and deletes it in the DeleteSavedGame callback.
    /// </summary>
    private void DeleteGameData()
    {
        ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
                mAutoSaveName,
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime,
                DeleteSavedGame);
    }

    public void DeleteSavedGame(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.Delete(game);
        }
        else
        {
            cloudSynchronisationRunning = false;
            synchronizeOneMoreTime = false;
        }
    }

    /// <summary>
    /// Resetting GPautologin to 0 stops AutoSignInCour from signing in on the next launch.
    /// </summary>
    public void GooglePGSsignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
        PlayerPrefs.SetInt("GPautologin", 0);
        PlayerPrefs.Save();
        mAuthenticating = false;
        uiManager.ShowSignInButton(true);
    }

    /// <summary>
    /// Returns the cached component, else one found in the scene, else a new object carrying the
    /// component; only a newly created object is marked DontDestroyOnLoad.
    /// </summary>
    public static GooglePGSHelper instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = FindObjectOfType<GooglePGSHelper>();
            if (_instance != null)
            {
                return _instance;
            }

            GameObject go = new GameObject("GooglePGSHelper");
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            _instance = go.AddComponent<GooglePGSHelper>();
            go.GetComponent<GooglePGSHelper>().enabled = true;
            DontDestroyOnLoad(go);
            return _instance;
        }
    }

    StringBuilder buffer;
    bool isSaving = false;
    bool cloudSynchronisationRunning = false;
    bool synchronizeOneMoreTime = false;
    /// <summary>
    /// Name of the single snapshot used for every load, save and delete.
    /// </summary>
    static string mAutoSaveName = "autosaved";
    /// <summary>
    /// Also reports the level to the leaderboard as level times 1000 truncated to long (12.3456
    /// gives 12345), ignoring the result. Then builds an ASCII string of ten pipe-terminated
    /// fields: version, six item-unlock strings from PlayerPrefs, two fixed "0" fields and the
    /// CurrencyExpManager data at [9].
    /// </summary>
    private byte[] CreateSaveGame()
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(
                (long)(ExperienceVisualizer.GetLevelFloat() * 1000f),
                levelHigscoreId, (bool success) =>
              {
              });
        }

        buffer = new StringBuilder();
        buffer.Append(saveCodeVersion + "|"); //[0]
        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.wpPPKey) + "|"); //[1]
        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.drPPKey) + "|"); //[2]
        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.chPPkey) + "|"); //[3]

        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.vhPPKey) + "|"); //[4]
        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.abPPKey) + "|"); //[5]
        buffer.Append(PlayerPrefs.GetString(ItemUnlocksData.grPPKey) + "|"); //[6]

        buffer.Append("0" + "|"); //[7]
        buffer.Append("0" + "|"); //[8]

        buffer.Append(CurrencyExpManager.CreateCloudData() + "|"); //[9]

        contentToSave = buffer.ToString();
        gameContentByte = System.Text.Encoding.ASCII.GetBytes(contentToSave);
        return gameContentByte;
    }

    /// <summary>
    /// Empty data leaves local state untouched; otherwise the whole string goes to ItemUnlocksData
    /// and field [9] to CurrencyExpManager.
    /// </summary>
    private void ProcessCloudData(byte[] cloudData)
    {
        if (cloudData.Length == 0)
            return;

        contentLoaded = System.Text.Encoding.ASCII.GetString(cloudData);
        ItemUnlocksData.LoadData(true, contentLoaded);

        char charSeparator = '|';
        // Because every field ends with "|", a full save splits into 11 parts, the last one empty;
        // with fewer than 10 parts field [9] is missing and "0" is used instead.
        string[] contentLoadedParts = contentLoaded.Split(charSeparator);
        int contentPartsCount = contentLoadedParts.Length;

        string currLvl = null;

        if (contentPartsCount > 9)
        {
            currLvl = contentLoadedParts[9];
        }
        if (currLvl == null)
        {
            currLvl = "0";
        }
        CurrencyExpManager.ReadCloudData(currLvl);
    }
}
