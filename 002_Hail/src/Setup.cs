/*
 * Boots the game on a persistent object. It clears the asset cache when the stored build number
 * differs from the current one, plays the splash movie, then runs a chain of coroutines. After the
 * splash, BeginSetup registers managers, loads the shader and UI bundles, checks free disk space
 * and starts attribution tracking. It then goes through the consent dialog to login.
 * OnClientDataDownloaded then launches CheckSubsystems, which downloads and loads the remaining
 * bundles while feeding progress counters on TitleScreenController, applies saved volumes and
 * opens the main screen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Metrics;
using BELNEZA.Keystone.UI;
using BELNEZA.FTE;
using Hail;
using Hail.UI;
using FacebookAccount;
using HailScreens;
using SimpleJSON;
using com.adjust.sdk;
using Debug = UnityEngine.Debug;


#region Classes

public class Setup : MonoBehaviour
{

	/// <summary>
	/// Static flags act as process-wide switches; for example, LoadPrototypeOnStart is read by
	/// StartGame and OfflineMode by BeginSetup, CheckSubsystems and ShouldCallServer.
	/// </summary>
	public static bool LoadPrototypeOnStart = true;
	public static bool LoadPrototypeArena = false;
	public static bool LoadQuickStart = false;
	public static bool LoadHail = false;
    public static bool LoadAutomation = false;
	public static bool LoadBattleSim = false;
    public static bool LoadDemo = false;
    public static bool OfflineMode = false;
    public static bool fromMenu = false;
	public static bool ReconnectMatch = true;
    public static bool mainGame = false;
    public static bool ForceHTTP = false;
    public static bool ForceSocketIO = false;
    public static bool FacebookLogin = false;
    public static bool GameCenterLogin = false;
    public static bool GodMode = false;
    public static bool FTEEnabled = false;
    public static bool ShowAllQuests = false;
    public static bool ServerDebugSlowAndErrorsEnabled = false;
    public static bool AttributionReady = false;
    public static bool hasIntroMoviePlayed = false;
	public static bool inactiveEnvironment = false;

    //telemetry toggle
	public static bool enableTelemetry = true;

    public static bool isPointingToGreenEnv = false;

    public static string DebugLocale = string.Empty;
    public static string DebugUser = string.Empty;

    public static bool fromSelector = false;

    public static bool menuFlow = false;

    public static bool iOSCheckAuthenticationOnFirstTime = true;

    /// <summary>
    /// Set only when Awake detects a build change; BeginSetup enables it after a short wait.
    /// </summary>
    private CanvasGroup cacheCanvasGroup;
    private Camera cacheCamera;

    void Awake()
	{
        Setup.fromMenu = false;
        // build number, check if we need to clean cache or not
        int installed = PlayerPrefs.GetInt("installed", -1); // magic number so that this works the first time
		// A stored build number that differs from BuildInfo.CL means a new install or update, so
		// cached bundles are cleared. BeginSetup stores the new number, which stops this from
		// running on later launches of the same build.
		if(installed != BuildInfo.CL)
		{
            // grab the cache camera and delete cache
            cacheCamera = GameObject.Find("CacheUICamera").GetComponent<Camera>();
            Caching.CleanCache();
		}
	}

	void Start()
	{
        JsonConfig.Initialize();
        OZ.GameplayUtility.Initialize();
        FTEEnabled = true;

        Fabric.Crashlytics.Crashlytics.SetKeyValue("Build Number", BuildInfo.Number.ToString());
        fromMenu = true;
        // This is for global shader properties
        Shader.DisableKeyword("EDITOR");
        Shader.EnableKeyword("RUNTIME");

        // Kept across scene loads, because the managers registered below live on this object.
        DontDestroyOnLoad(gameObject);

        //prevent screen from going dark
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        //limit frame rate
        Application.targetFrameRate = 60;
        gameObject.AddComponent<MoviePlayer>();
        gameObject.AddComponent<TimeHelper>();
        Utils.RegisterComponent<Core>(gameObject);

        PlatformHelper.Initialize();

        // Routes logged exceptions to crash reporting through HandleLog.
        Application.logMessageReceived += HandleLog;

        LocalizationManager.Instance.Initialize();

        var localizationComponents = FindObjectsOfType<Localization>();
        // Refreshes localized components already in the scene now that the localization manager is
        // initialized.
        for (int i = 0; i < localizationComponents.Length; ++i)
        {
            localizationComponents[i].Refresh();
        }

        // The splash callback starts the rest of the boot through LetsGo.
        PlaySplash();
    }
	
    /*
	 * Short circuit to the game we want to play
	 */
	public void LetsGo()
	{
        // The boot UI is removed before setup so it does not overlap the title screen.
        GameObject bootUI = GameObject.Find("BootUI");
        if(bootUI != null)
        {
            GameObject.Destroy(bootUI);
        }
        PlayerPrefs.Save();
		StartCoroutine(BeginSetup());
	}

    public void OnDestroy()
    {
        Setup.fromMenu = false;
        Shader.DisableKeyword("RUNTIME");
        Shader.EnableKeyword("EDITOR");
    }


    /*
	 * Helper for the short circuits
	 */
    public static bool ShouldCallServer()
	{
        // True only when none of the offline, quick-start, automation or Hail short-circuit flags
        // is set.
        return !OfflineMode && !LoadQuickStart && !LoadAutomation && !LoadHail;
	}

	/*
	 * PlaySplash
	 * Called to play the initial splash movie 
	 */
	private void PlaySplash()
	{
		// LetsGo runs whether the movie finished or was skipped.
		MoviePlayer.Instance.PlayMovie( "BELNEZA.mp4", (bool skipped) => { LetsGo(); } );
	}
	

    /*
     * BeginSetup
     * Start all the async processes to get the game ready before you can play
     */
	private IEnumerator BeginSetup()
	{
		// Force it again in case some screen changed it
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Load Render profiles first since it can change resolution
		Utils.RegisterComponent<RenderProfileManager>(gameObject);
        Utils.RegisterComponent<ResolutionManager>(gameObject);

        //setup login manager
        if (!OfflineMode)
        {
            // Login is needed only online, so the login manager is not registered in offline mode.
            Utils.RegisterComponent<LoginManager>(gameObject);
        }

        // Wait to show the cache camera a little bit
        if (cacheCamera != null)  
        {
            yield return new WaitForSeconds(0.5f);
            cacheCamera.enabled = true;
        }

        // Load shaders after the cache camera is on so no hiccups on the main camera
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("shaders_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("ui_bundle"));

        // Stored only after the bundle loads, so a launch that stops earlier still sees the old
        // number next time and cleans the cache again.
        PlayerPrefs.SetInt("installed", BuildInfo.CL);

        //start some managers
        Utils.RegisterComponent<GameModeManager>(gameObject);
        Utils.RegisterComponent<LoadingScreenManager>(gameObject);
        Utils.RegisterComponent<HailAudioManager>(gameObject);

        TitleScreenController.autoLogin = false;
        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TitleScreenMode);

        // Polls each frame until the title screen mode has created its object.
        while (!GameModeManager.Instance.GameModeObject)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);

        ulong diskspace = PlatformHelper.Instance.GetFreeDiskspace();
        // Integer division in megabytes, e.g. 5,242,880 free bytes gives 5, which is under the 10
        // required and shows the popup.
        ulong finalSpace = diskspace / 1048576; // 1048576 bytes in one megabyte.
        ulong diskspaceRequired = 10;
        if (finalSpace < diskspaceRequired)
        {
            string message = String.Format(LocalizationManager.Instance.Localize("ID_OUTOFDISKSPACE_BODY"), diskspaceRequired, finalSpace);
            PlatformHelper.Instance.ShowMessagePopup(LocalizationManager.Instance.Localize("ID_OUTOFDISKSPACE_TITLE"), message);
            // Ends the boot here: no further managers are registered and login never starts.
            yield break;
        }

        StartAdjust();

        Helpshift.HelpshiftSdk helpshift = Helpshift.HelpshiftSdk.getInstance();
        helpshift.install();

        // Now we can init!
        KeyManager.Initialize();
        Utils.RegisterComponent<HailSpriteManager>(gameObject);
        Utils.RegisterComponent<FtueManager>(gameObject);
        Utils.RegisterComponent<AchievementsManager>(gameObject);
        Utils.RegisterComponent<AnalyticsManager>(gameObject);
        Utils.RegisterComponent<ProductsManager>(gameObject);
        Utils.RegisterComponent<StatsManager>(gameObject);
        Utils.RegisterComponent<SettingsManager>(gameObject);
        Utils.RegisterComponent<InventoryManager>(gameObject);
        Utils.RegisterComponent<TournamentManager>(gameObject);
        Utils.RegisterComponent<ProfileManager>(gameObject);
        Utils.RegisterComponent<EventManager>(gameObject);
        Utils.RegisterComponent<ChatManager>(gameObject);
        Utils.RegisterComponent<LevelInfoList>(gameObject);
        Utils.RegisterComponent<ReplayManager>(gameObject);
        Utils.RegisterComponent<CardManager>(gameObject);
        Utils.RegisterComponent<QuestManager>(gameObject);
        Utils.RegisterComponent<GlobalNotifierManager>(gameObject);
        Utils.RegisterComponent<BackButtonEventManager>(gameObject);
        Utils.RegisterComponent<UnitObjectRefManager>(gameObject);

        // Check if need to display consent dialog or game can just start
        CheckOfflineConsent();

		yield return null;
    }


    private void CheckOfflineConsent()
    {
        // The default 0 means consent was never given, so the dialog opens. OnAcceptConsent stores
        // 1, which skips the dialog on later launches.
        int needsConsent = PlayerPrefs.GetInt("Consent", 0);
        if (needsConsent == 0)
        {
            GameObject windowObj = WindowsManager.Open("Hail/Windows/ConsentPopupDialogue");

            if (windowObj != null)
            {
                ConsentController controller = windowObj.GetComponent<ConsentController>();
                controller.SetUp(OnAcceptConsent);
            }
        }
        else
        {
            // Start game since user accepted consent before
            StartGame();
        }
    }


    private void OnAcceptConsent()
    {
        PlayerPrefs.SetInt("Consent", 1);//1 = user accepted consent
        // Also marks the current session as consented for the client layer.
        ClientManager.offlineConsentSessionValid = true;
        StartGame();
    }


    private void StartGame()
    {
        // With the prototype flag set, the title screen logs in automatically.
        if(LoadPrototypeOnStart)
        {
            TitleScreenController.autoLogin = true;
        }

        AuthenticateAndroid.checkSignInDeclined = true;
        // Marks when login began.
        startLogin = Time.realtimeSinceStartup;
		LoginManager.Instance.Login();
    }

    private float startLogin;
    private void DownloadStart(string id)
    {
        // Each new file restarts the per-file bar from zero.
        TitleScreenController.currentfiledownload_progress = 0f;
    }

    private void DownloadEnd(string id)
    {
        // Counts completed files against totalDownloadCount.
        TitleScreenController.currentdownloadCount++;
    }

    private void DownloadProgress(string id, float progress)
    {
        // Latest real progress reported by the downloader; Update animates toward it.
        visualProgress = progress;
    }

    

	private int currentTotal = 0;     // How far through the preloads are we
	private float visualProgress = 0.0f;
	/// <summary>
	/// True only while the preload download is running in CheckSubsystems.
	/// </summary>
	private bool downloadInProgress = false;
	public void Update()
	{

		if(downloadInProgress)
		{
			// Grows the bar at 1.5 per second but never past the reported progress. For example,
			// with visualProgress 0.6 and 0.1 s frames it gains 0.15 per frame and holds at 0.6
			// after four frames.
			TitleScreenController.currentfiledownload_progress += Time.deltaTime * 1.5f;
			TitleScreenController.currentfiledownload_progress = Mathf.Clamp(TitleScreenController.currentfiledownload_progress, 0, visualProgress);
		}
	}

    /*
     * CheckSubsystems
     * Verifies that everything we requested is ready, then we start the game
     */
    private IEnumerator CheckSubsystems()
	{
		float start = Time.realtimeSinceStartup;
		Fabric.Crashlytics.Crashlytics.SetKeyValue("Build Server", ClientManager.GetURI());
		// Download events are hooked only when a download resource manager exists. Otherwise the
		// preload runs without driving the title screen progress bar.
		if(AssetManager.Instance.DownloadResourceManager)
		{
			TitleScreenController.EnableDownloadMode(true);
			downloadInProgress = true;
			TitleScreenController.totalDownloadCount = AssetManager.Instance.PreloadList.Count;
			AssetManager.Instance.DownloadResourceManager.OnDownloadStart += DownloadStart;
			AssetManager.Instance.DownloadResourceManager.OnDownloadUpdate += DownloadProgress;
			AssetManager.Instance.DownloadResourceManager.OnDownloadEnd += DownloadEnd;
		}
		// Each bundle step below waits for the previous one to finish; currentLoadCount advances
		// after each group to move the title screen loading bar.
		yield return StartCoroutine(AssetManager.Instance.DownloadPreloadAssetBundles());
		TitleScreenController.totalLoadCount = 10;
		TitleScreenController.EnableDownloadMode(false);


		downloadInProgress = false;

		yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("audio_bundle"));
		yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("audiostream_bundle"));
		TitleScreenController.currentLoadCount++;

		yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("fx_bundle"));
		HailMenuMode.Preload();
		yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("characters_bundle"));

		TitleScreenController.currentLoadCount++;

		yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("characterskeyframe_bundle"));
		TitleScreenController.currentLoadCount++;

		Utils.RegisterComponent<AudioManager>(gameObject);
		Utils.RegisterComponent<SuperCamManager>(gameObject);
        AudioManager.Instance.LoadAudioBank("UI");
	

        TitleScreenController.currentLoadCount++;

        if(!OfflineMode)
        {
            // Offline mode skips waiting for server subsystems.
            yield return StartCoroutine(ClientManager.Instance.AreAllSubsystemsReady());
        }

        // It has an active profile
        bool foundProfiles = true;

        //Render Profile
        RenderProfileManager.Instance.GetActiveProfile(delegate()
        {
            foundProfiles = true;
        });

        while (foundProfiles == false && !ClientManager.Instance.IsClientReady)
        {
            yield return null;
        }

      
        // Ambience FX shares the ambience volume, and UI and important SFX share the SFX volume.
        AudioManager.Instance.SetVolume(AudioManager.AudioType.MUSIC, SettingsManager.Instance.Settings.Options.musicVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.AMBIENCE, SettingsManager.Instance.Settings.Options.ambienceVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.AMBIENCEFX, SettingsManager.Instance.Settings.Options.ambienceVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, SettingsManager.Instance.Settings.Options.sfxVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, SettingsManager.Instance.Settings.Options.sfxVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX_IMPORTANT, SettingsManager.Instance.Settings.Options.sfxVol);

        TitleScreenController.currentLoadCount++;

        //Force wait an extra 4 seconds if we are in low spec
        bool readyToGo = false;

        // Low-spec devices show a notice and get four extra seconds before the main screen opens.
        if (RenderProfileManager.Instance.lowPerformance)
        {
            TitleScreenController tc = GameObject.FindObjectOfType<TitleScreenController>();
            if (tc != null)
            {
                tc.ShowLowPerformance();
            }

            yield return new WaitForSeconds(4f);
        }

        HailScreen.Open();

		yield return null;
    }
	
    // Attribution

    private void StartAdjust() {

        AdjustEnvironment environment = AdjustEnvironment.Sandbox;
        environment = AdjustEnvironment.Production;

        string appToken = string.Empty;

        //asdd tokens
        appToken = "YOUR_ADJUST_APP_TOKEN";

        AdjustConfig adjustConfig = new AdjustConfig(appToken, environment);
        bool bIsDevOnly = true;

        if (environment == AdjustEnvironment.Production)
        {
            bIsDevOnly = false;
        }

        bIsDevOnly = false;
        if (bIsDevOnly)
        {
            adjustConfig.setLogLevel(AdjustLogLevel.Debug);
        }
        else
        {
            adjustConfig.setLogLevel(AdjustLogLevel.Assert);
        }

        // Holds back the attribution SDK's start by five seconds.
        adjustConfig.setDelayStart(5);

        // Attribution updates set AttributionReady through attributionChangedDelegate.
        adjustConfig.setAttributionChangedDelegate(this.attributionChangedDelegate, "Adjust");

        Adjust.start(adjustConfig);

        // Track launch

        AdjustEvent adjustEvent = new AdjustEvent("YOUR_ADJUST_LAUNCH_EVENT_TOKEN");
        Adjust.trackEvent(adjustEvent);

        Debug.LogError("Launch event");
    }

    public void attributionChangedDelegate(AdjustAttribution attribution)
    {
        AttributionReady = true;
    }

    // Event Listeners

    void OnClientDataDownloaded()
    {
        // Returns without starting CheckSubsystems when there is no client or user yet.
        if(ClientManager.Instance == null || ClientManager.Instance.User == null || this.gameObject == null)
        {
            return;
        }

        // The user id is set for crash reports and analytics before the user event is sent with
        // the same id.
        Fabric.Crashlytics.Crashlytics.SetUserIdentifier(ClientManager.Instance.User.Id);
        AnalyticsManager.Instance.SetupUserId();

        string eventToken = "YOUR_ADJUST_USER_EVENT_TOKEN";

        AdjustEvent adjustEvent = new AdjustEvent(eventToken);
        adjustEvent.addCallbackParameter("belneza_user_id", ClientManager.Instance.User.Id);

        Adjust.trackEvent(adjustEvent);
        // The second loading phase starts only after the client data has arrived.
        StartCoroutine(CheckSubsystems());
    }

    // Custom HandleLog function; receives logged messages while enabled
    static void HandleLog(string message, string stackTraceString, LogType type)
    {
        // Only exceptions are forwarded, and any failure while reporting is swallowed so the log
        // callback itself does not throw.
        try
        {
            if (type == LogType.Exception)
            {
                string[] messageValues = getMessageParts(message);
                Fabric.Crashlytics.Crashlytics.RecordCustomException(messageValues[0], messageValues[1], stackTraceString);
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Splits at the first colon into a type and a message, both trimmed. For example,
    /// "NullReferenceException: Object reference" gives "NullReferenceException" and "Object
    /// reference". Without a colon, it returns "Exception" with the untrimmed message.
    /// </summary>
    static string[] getMessageParts(string message)
    {
        char[] delimiterChars = { ':' };
        string[] values = message.Split(delimiterChars, 2);

        for (int i = 0; i < values.Length; i++)
        {
            values[i] = values[i].Trim();
        }

        if (values.Length == 2)
        {
            return values;
        }

        return new string[] { "Exception", message };
    }

}

    #endregion
