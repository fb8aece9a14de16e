using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Manages and logs you into Google play
/// </summary>
public class SocialManager : MonoBehaviour
{

    /// <summary>
    /// Triggered when we logged in properly into Google play
    /// </summary>
    public event OnSocialLogin onSocialLogin;

    /// <summary>
    /// Triggered when the login failed
    /// </summary>
    public event OnSocialLogin onSocialLoginFailed;

    /// <summary>
    /// Get the singleton instance
    /// </summary>
    public static SocialManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Get if we are logging in
    /// </summary>
	public bool IsLoggingIn { get; private set; }

    //id of every Google play-related achievement. Changing these will require changing them in Google Play Services too.
    //on the other hand, it will require a new build of the game.
    private const string _achievementUnlockOneUnit = "ACHIEVEMENT_ID_UNLOCK_ONE_UNIT";
    private const string _achievementUnlock10Units = "ACHIEVEMENT_ID_UNLOCK_10_UNITS";
    private const string _achievementUnlockAllUnits = "ACHIEVEMENT_ID_UNLOCK_ALL_UNITS";
    private const string _achievementUpgradeAUnit = "ACHIEVEMENT_ID_UPGRADE_A_UNIT";

    [SerializeField]
    private GameDatabase _database;
    private int _totalUnits;
    private static SocialManager m_instance;

    /// <summary>
    /// Only the first instance is kept. Later copies destroy their own object, so Instance never
    /// changes.
    /// </summary>
    void Awake()
    {
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        m_instance = this;
    }

    void Start()
    {
        Login();
        _totalUnits = _database.Units.Length;

        // Kept across scene loads so the sign-in state and event subscribers survive menu changes.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Authenticates the user with Google Play Services.
    /// </summary>
    public void Login()
    {

        // Prevents a second authentication from starting while one is pending; the callback clears
        // the flag.
        if (IsLoggingIn)
        {
            return;
        }

        IsLoggingIn = true;

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .AddOauthScope("profile")
            .Build();

        // The platform must be initialised with the configuration before Activate makes it the
        // active Social implementation.
        PlayGamesPlatform.InitializeInstance(config);
        // Activate the Google Play Games platform
        PlayGamesPlatform.DebugLogEnabled = false;
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.Instance.Authenticate(Authentication, false);
    }

    void Authentication(bool success, string message)
    {
        // Cleared on both outcomes so Login can be retried after a failure.
        IsLoggingIn = false;

        if (success)
        {
            print("Succefully authenticated");

            // Events are checked for null because invoking an event with no subscribers throws.
            if (onSocialLogin != null)
            {
                onSocialLogin();
            }


        }
        else
        {
            print("Could not authenticate: " + message);

            if (onSocialLoginFailed != null)
            {
                onSocialLoginFailed();
            }


        }
    }

    /// <summary>
    /// Opens Achievement UI
    /// </summary>
    public void ShowAchievements()
    {
        //if the user is not authenticated, attempt to log in.
        if (!Social.localUser.authenticated)
        {

            // When not signed in, this only starts a login; the achievement list opens on a later
            // call.
            Login();
            return;
        }
        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// Checks the unit achievements and unlocks them if needed
    /// </summary>
	public void UnlockUnit()
    {
        ReportAchievement(100f, _achievementUnlockOneUnit);

        // Units unlocked at start don't count: 7 owned with 2 starting units gives 5, which is 50%
        // toward ten.
        int totalUnlocked = SaveManager.Instance.GetData(SaveManager.DataSet.Units) - _database.UnlockedAtStart;
        ReportAchievement(totalUnlocked / 10f * 100f, _achievementUnlock10Units);

        // Counts all owned units against the database total: 7 of 20 gives 35%.
        ReportAchievement((float)SaveManager.Instance.GetData(SaveManager.DataSet.Units) / (float)_totalUnits * 100f, _achievementUnlockAllUnits);
    }

    /// <summary>
    /// Checks the upgrade achievements and unlocks them if needed
    /// </summary>
	public void UpgradeUnit()
    {
        ReportAchievement(100f, _achievementUpgradeAUnit);
    }

    /// <summary>
    /// Report an achv. progress in the server
    /// </summary>
    /// <param name="progress">Progress. Range from 0 to 100</param>
    /// <param name="name">Achievement Id</param>
    public void ReportAchievement(float progress, string name)
    {
        // Progress runs from 0 to 100. The result is ignored, so a failed report goes unnoticed.
        Social.ReportProgress(name, progress, (bool success) =>
        {
            //there is no need to do anything with the success.
        });
    }

    /// <summary>
    /// Logged in delegate
    /// </summary>
    public delegate void OnSocialLogin();
}
