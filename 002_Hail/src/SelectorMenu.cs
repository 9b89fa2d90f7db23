/*
 * A Unity IMGUI start menu: it restores debug options from PlayerPrefs, lets the user pick a
 * nickname, backend server, production colour, inactive flag, locale and a few rendering toggles,
 * then loads the Boot scene with static Setup flags set. Start reads the saved keys into static
 * Setup and ClientManager state and points ClientManager at the URI for the saved server. OnGUI
 * redraws every GUI event, writes most changes back to PlayerPrefs and resolves the URI again
 * through GetServerURI. Pressing HAIL copies the nickname into Setup, saves the selections and
 * calls StartHail, which sets the load flags before the scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using BELNEZA.Keystone;
using BELNEZA.Keystone.CabinetAPI;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.Utilities;
using BELNEZA.Client;
using BELNEZA.Server;
using BELNEZA.Simulation;

public class SelectorMenu : MonoBehaviour
{
	/// <summary>
	/// Fractions of screen size; the width fraction also scales font size from button height, e.g.
	/// on a 1080-pixel-high screen h = 64.8 and font size = (int)(64.8 * 0.3) = 19.
	/// </summary>
	private const float BUTTON_WIDTH_MOD 	= .3f;
	private const float BUTTON_HEIGHT_MOD 	= .06f;

    /// <summary>
    /// PlayerPrefs key names; a name must stay the same between runs for a saved choice to be found
    /// again.
    /// </summary>
    const string AI_JSON_SOURCE_PREF       = "ai_json_source_pref";
	const string GAMEDATA_PREF 			   = "gamedata_pref";
	const string COOLDOWN_PREF 			   = "cooldown_pref";
	const string ABILITIES_USE_COOLDOWN_PREF = "abilities_use_cooldown_pref";
	const string LOSE_SPECIAL_PREF		   = "lose_special_pref";
	const string LOSE_MANA_PREF 		   = "lose_mana_pref";
	const string RANDOM_CARDS_PREF 		   = "random_cards_pref";
	const string PLAYER_AI_PREF 		   = "player_ai_pref";
	const string GFX_SETTING			   = "gfx_setting";
	const string DEBUG_USER_PREFS		   = "debug_user";
	const string SELECTED_SERVER_PREF	   = "server_pref";
	const string ALL_INVINCIBLE_PREF	   = "all_invincible_pref";
	const string EVO_OVERRIDE_PREF 		   = "evo_override_pref";
	const string FTE_ENABLED_PREF 		   = "fte_enabled_pref";
	const string LOCAL_HOST_PREF 		   = "local_host_pref";
	const string DEBUG_TOKEN_EXPIRE_PREF 	= "debug_token_expire";
	const string RECONNECT_PREF				= "reconnect_pref";
	const string HOT_FIX_PROGRAM_PREF		= "hot_fix_program_pref";
	const string INACTIVE_ENV_PREF			= "inactive_env_pref";
	const string ENV_PREF 					= "env_pref";

	const string FORCE_FX_TRACKS_SETTING 	= "force_fx_tracks_setting";

	const bool DEFAULT_COOLDOWN_SELECTION			= false;

	/// <summary>
	/// Saved to PlayerPrefs as its int value, so the member order decides what a stored number maps
	/// back to; OnGUI also lays out the server buttons in this order.
	/// </summary>
	enum SelectedServer
	{
		DEV_1,
		DEV_2, 
		STAGING,
		LOCAL,
		PROD
	}

	/// <summary>
	/// Stays DEV_1, the zero value, when no server was saved.
	/// </summary>
	private 	SelectedServer 	  	currentServer;
    private     bool                _gameplaySettings;
	/// <summary>
	/// When true, OnGUI draws only the language list and a BACK button instead of the main menu.
	/// </summary>
	private		bool				_locSettings;
	private		bool				_devServerSettings;

	private		Vector2				_locScrollView = new Vector2();
	private		Vector2				_devServerScrollView = new Vector2();

	/// <summary>
	/// Nickname edited in OnGUI; copied to Setup.DebugUser only when HAIL is pressed.
	/// </summary>
	string 			_username = string.Empty;

	void Awake()
	{
	}

	/// <summary>
	/// Reads every saved setting before calling ClientManager.SetURI at the end, because the LOCAL
	/// address and the PROD URI depend on values restored here.
	/// </summary>
	public void Start()
	{
		Setup.fromSelector = true;
		BELNEZA.Debug.Initialize();

		Camera.main.backgroundColor = Color.black;

		if( PlayerPrefs.HasKey( DEBUG_USER_PREFS ) )
		{
			_username = PlayerPrefs.GetString( DEBUG_USER_PREFS );			
		}

		if( PlayerPrefs.HasKey( FTE_ENABLED_PREF ) )
		{
			Setup.FTEEnabled = 	PlayerPrefs.GetInt( FTE_ENABLED_PREF ) ==1 ;
		}

		if(PlayerPrefs.HasKey( LOCAL_HOST_PREF ) )
		{
			ClientManager.Servers.LOCAL = 	PlayerPrefs.GetString( LOCAL_HOST_PREF );
		}		

		RenderProfileManager.gfxQualitySetting = RenderProfileManager.GFXQualitySetting.SERVER;

        if(PlayerPrefs.HasKey(SELECTED_SERVER_PREF))
        {
            currentServer = (SelectedServer)PlayerPrefs.GetInt(SELECTED_SERVER_PREF);
        }

		// Only the key's presence counts, not its value; ToggleInactive deletes the key to turn
		// the flag off.
		if(PlayerPrefs.HasKey(INACTIVE_ENV_PREF))
		{
			Setup.inactiveEnvironment = true;
		}

		if(PlayerPrefs.HasKey(ENV_PREF))
		{
			Setup.isPointingToGreenEnv = PlayerPrefs.GetInt(ENV_PREF) == 1 ? true : false;
		}

		if(PlayerPrefs.HasKey(AI_JSON_SOURCE_PREF))
		{
			LocalAIProgramReader.ReadLocalJSON = PlayerPrefs.GetInt(AI_JSON_SOURCE_PREF) == 1 ? true : false;
		}
		
		// Runs last so the URI reflects the saved server, local address, environment colour and
		// inactive flag.
		ClientManager.SetURI(GetServerURI(currentServer));
	}

	/// <summary>
	/// PROD is resolved through two Setup flags; the empty string is returned only for an int that
	/// matches no member.
	/// </summary>
	private string GetServerURI(SelectedServer s)
	{
		switch(s)
		{
			case SelectedServer.DEV_1:
				return ClientManager.Servers.DEV_1;
			case SelectedServer.DEV_2:
				return ClientManager.Servers.DEV_2;
			case SelectedServer.STAGING:
				return ClientManager.Servers.STAGING;
			case SelectedServer.LOCAL:
				return ClientManager.Servers.LOCAL;
			case SelectedServer.PROD:
				return GetProductionServerURI();
		}

		return string.Empty;
	}

	/// <summary>
	/// Keeps the static flag and the key in step, but does not call PlayerPrefs.Save or
	/// ClientManager.SetURI; the URI is pushed only by a server button or HAIL.
	/// </summary>
	void ToggleInactive()
	{
		if(PlayerPrefs.HasKey(INACTIVE_ENV_PREF))
		{
			Setup.inactiveEnvironment = false;
			PlayerPrefs.DeleteKey(INACTIVE_ENV_PREF);
		}
		else
		{
			Setup.inactiveEnvironment = true;
			PlayerPrefs.SetInt(INACTIVE_ENV_PREF, 1);
		}
	}

	/// <summary>
	/// Two flags give four URIs, e.g. green with inactive set gives PRODUCTION_GREEN_INACTIVE, and
	/// blue with inactive clear gives PRODUCTION_BLUE.
	/// </summary>
	private string GetProductionServerURI()
	{
		if(Setup.isPointingToGreenEnv)
		{
			return Setup.inactiveEnvironment ? ClientManager.Servers.PRODUCTION_GREEN_INACTIVE :  ClientManager.Servers.PRODUCTION_GREEN;
		}
		else
		{
			return Setup.inactiveEnvironment ? ClientManager.Servers.PRODUCTION_BLUE_INACTIVE :  ClientManager.Servers.PRODUCTION_BLUE;
		}
	}

	void OnGUI()
	{         
        Utils.DebugFontUpdate();
		// Sizes are recomputed on each call so the layout follows the current resolution.
		float h = Screen.height * BUTTON_HEIGHT_MOD;
		float w = Screen.width * BUTTON_WIDTH_MOD;

		// Font sizes are changed on the shared skin and put back at the end of the method.
		int lastFontSize = GUI.skin.button.fontSize;
		GUI.skin.button.fontSize = (int)(h * BUTTON_WIDTH_MOD);
		GUI.skin.textField.fontSize = (int)(h * BUTTON_WIDTH_MOD);
		GUI.skin.label.fontSize = (int)(h * BUTTON_WIDTH_MOD);
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUILayout.BeginArea( new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.FlexibleSpace();
		
		GUI.color = Color.white;

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label( "Your Nick Name:", GUILayout.Height( h ), GUILayout.Width(Screen.width*BUTTON_WIDTH_MOD) );
		_username = GUILayout.TextField( _username , GUILayout.Height ( h ), GUILayout.Width(Screen.width*.65f));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label( "\n" );

		// The language screen replaces the whole menu, so this branch closes the area itself
		// before returning early.
		if( _locSettings )
		{
			_locScrollView = GUILayout.BeginScrollView( _locScrollView );
			for( int i = 0; i < LocalizationManager.language_abbr.Length; i++ )
			{
				if(LocalizationManager.language_abbr[i] == Setup.DebugLocale )
				{
					GUI.color = Color.green;
				}
				else
				{
					GUI.color = Color.white;
				}

				GUILayout.BeginHorizontal();
				if( GUILayout.Button( LocalizationManager.language_abbr[i], GUILayout.Height( h ) ) )
				{
					Setup.DebugLocale = LocalizationManager.language_abbr[i];
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndScrollView();

			GUI.color = Color.white;
			if( GUILayout.Button( "BACK" , GUILayout.Height( h ) ) )
			{
				_locSettings = false;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndArea();
			return;
		}

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Wipes every saved key; in-memory values such as currentServer keep their state until
		// Start runs again.
		if( GUILayout.Button( "DEL\nData"  , GUILayout.Height( h ), GUILayout.Width(w) ) )
		{
			DeleteData();
		}

		if(Setup.FTEEnabled)
		{
			GUI.color = Color.green;
		}
		else
		{
			GUI.color = Color.white;
		}

		if( GUILayout.Button( "FTE" , GUILayout.Height( h ), GUILayout.Width(w) ) )
		{
			Setup.FTEEnabled = !Setup.FTEEnabled;
			// Saved immediately rather than waiting for HAIL.
			PlayerPrefs.SetInt( FTE_ENABLED_PREF, Setup.FTEEnabled ? 1 : 0 );
			PlayerPrefs.Save();
		}		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		// Breaks the row after the third button: DEV_1, DEV_2 and STAGING on the first row; LOCAL,
		// PROD and the INACTIVE button on the second.
		int loopCount = 0;
		foreach(SelectedServer enumValue in System.Enum.GetValues(typeof(SelectedServer)))
		{
			GUI.color = enumValue == currentServer ? Color.green : Color.white;

			if(GUILayout.Button(enumValue.ToString(), GUILayout.Height(h), GUILayout.Width(w)))
			{
				currentServer = enumValue;
				// Choosing a server updates ClientManager and saves at once.
				ClientManager.SetURI(GetServerURI(currentServer));

				PlayerPrefs.SetInt(SELECTED_SERVER_PREF, (int)currentServer );
				PlayerPrefs.Save();
			}

			GUI.color = Color.white;

			// PROD gets two stacked half-height boxes, blue then green; X marks one only while
			// PROD is the current server.
			if(enumValue == SelectedServer.PROD)
			{
				GUILayout.BeginVertical();

				GUI.color = Color.blue;
				string text = string.Format("[{0}]", currentServer == SelectedServer.PROD && !Setup.isPointingToGreenEnv ? "X" : " ");

				if(GUILayout.Button( text, GUILayout.Height(h/2f)))
				{
					Setup.isPointingToGreenEnv = false;
					// Writes ENV_PREF without Save or SetURI; the URI label below shows the change
					// on the next redraw, and HAIL applies and saves it.
					PlayerPrefs.SetInt(ENV_PREF, 0);
				}

				GUI.color = Color.green;
				text = string.Format("[{0}]", currentServer == SelectedServer.PROD && Setup.isPointingToGreenEnv ? "X" : " ");

				if(GUILayout.Button( text, GUILayout.Height(h/2f)))
				{
					Setup.isPointingToGreenEnv = true;
					PlayerPrefs.SetInt(ENV_PREF, 1);
				}

				GUI.color = Color.white;

				GUILayout.EndVertical();
			}

			loopCount++;
			if(loopCount == 3)
			{
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();        		
			}
		}

		string inactiveText = string.Format("INACTIVE[{0}]", Setup.inactiveEnvironment  ? "X" : " ");

		if(GUILayout.Button(inactiveText, GUILayout.Height(h), GUILayout.Width(w)))
		{
			ToggleInactive();
		}

		GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

		GUILayout.Label(string.Empty);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
        GUI.color = Color.green;
		// HAIL order: set the user, apply the URI (picking up colour or inactive changes not yet
		// pushed), save, then load the scene last so all state is set first.
		if(GUILayout.Button("HAIL", GUILayout.Height(h*2), GUILayout.Width(w*2)))
		{
			Setup.DebugUser = _username;
			ClientManager.SetURI( GetServerURI(currentServer) );
			SaveCurrentSelections();
			StartHail();
		}
		GUI.color = Color.white;
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label(string.Empty);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		// These three toggles change static state for this run only and are not written to
		// PlayerPrefs.
		if(  GUILayout.Button( "AutoReconnect\n" + HailScreen.AutoConnect , GUILayout.Height(h), GUILayout.Width( Screen.width * BUTTON_WIDTH_MOD) ) )
		{
			HailScreen.AutoConnect = !HailScreen.AutoConnect;
		}

		if(GUILayout.Button("Force skinned\n mesh: "+HailKeyframeManager.forceSkinnedOnly, GUILayout.Height(h), GUILayout.Width(Screen.width*BUTTON_WIDTH_MOD)))
		{
			HailKeyframeManager.forceSkinnedOnly = !HailKeyframeManager.forceSkinnedOnly;
		}

		if(GUILayout.Button("Use Pooling: "+FXManager.usePooling, GUILayout.Height(h), GUILayout.Width(Screen.width*BUTTON_WIDTH_MOD)))
		{
			FXManager.usePooling = !FXManager.usePooling;
		}

        GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label(string.Empty);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		// Falls back to LocalizationManager.Locale when no debug locale is chosen.
		string locale = string.IsNullOrEmpty(Setup.DebugLocale) ? LocalizationManager.Locale : Setup.DebugLocale;
		if( GUILayout.Button( "LANGUAGE : " + locale, GUILayout.Height( h ), GUILayout.Width(Screen.width*.35f) ) )
		{
			_locSettings = true;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUI.color = Color.white;

		GUILayout.Label(string.Empty);

		GUILayout.BeginHorizontal();
		GUILayout.Label( "Local Address", GUILayout.Width( Screen.width * .25f ) , GUILayout.Height(h) );
		// The snapshot taken before the text field lets the address be saved only when it changes;
		// the X reset runs before the comparison, so a reset address is saved too.
		string lastLocalAddress = BELNEZA.Client.ClientManager.Servers.LOCAL;
		BELNEZA.Client.ClientManager.Servers.LOCAL = GUILayout.TextField( BELNEZA.Client.ClientManager.Servers.LOCAL , GUILayout.Width( Screen.width * .6f ) , GUILayout.Height(h) );
		if(GUILayout.Button( "X", GUILayout.Height(h), GUILayout.Width(Screen.width*.07f ) ) )
		{
			ClientManager.ResetLocalAddress();
		}

		if(lastLocalAddress != BELNEZA.Client.ClientManager.Servers.LOCAL)
		{
			PlayerPrefs.SetString(LOCAL_HOST_PREF, BELNEZA.Client.ClientManager.Servers.LOCAL );
			PlayerPrefs.Save();
		}

		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();

        GUILayout.Label(string.Format("CL {0}", BuildInfo.CL ), GUILayout.Height(h));

		GUILayout.Label("SELECTED SERVER URI", GUILayout.Height(h));
		// Recomputed on each redraw, so it can differ from the URI ClientManager holds until a
		// server button or HAIL pushes it.
		GUILayout.Label(GetServerURI(currentServer), GUILayout.Height(h));

		GUILayout.FlexibleSpace();
		GUILayout.EndArea();			

		// Alignment is set to MiddleLeft here rather than restored from a saved value.
		GUI.skin.button.fontSize = lastFontSize;
		GUI.skin.textField.fontSize = lastFontSize;
		GUI.skin.label.fontSize = lastFontSize;
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
	}
	/// <summary>
	/// Each launch helper sets Setup flags first and then calls this, so the flags are in place
	/// before Boot loads.
	/// </summary>
	private static void StartGame()
	{
		SceneManager.LoadScene( "Boot" );
	}

	private static void StartPrototype()
	{
		Setup.LoadPrototypeOnStart = true;
		StartGame();
	}

	/// <summary>
	/// Battle sim and demo also switch on OfflineMode; prototype and arena leave it unchanged.
	/// </summary>
	private static void StartBattleSim()
	{
		Setup.OfflineMode = true;
		Setup.LoadBattleSim = true;
		StartGame();
	}

	private static void StartArena()
	{
		Setup.LoadPrototypeArena = true;
		StartGame();
	}

	private static void StartDemo()
	{
		Setup.OfflineMode = true;
		Setup.LoadDemo = true;
		StartGame();
	}

	/// <summary>
	/// Clears all prefs, then registers a replay manager in demo mode with ServiceLocator before
	/// the scene loads.
	/// </summary>
	public void StartAutomation()
	{
		DeleteData();
		HailReplayManager rm = new HailReplayManager();
		ServiceLocator.Register<HailReplayManager>(rm);
		
		rm.InDemoMode = true;
		Setup.LoadAutomation = true;
		StartGame();
	}

	void SaveCurrentSelections()
	{
		PlayerPrefs.SetString( DEBUG_USER_PREFS, _username );		
		PlayerPrefs.SetInt( SELECTED_SERVER_PREF, (int)currentServer );	
		PlayerPrefs.SetInt( FTE_ENABLED_PREF, Setup.FTEEnabled ? 1 : 0 );
		// Saves Setup.ReconnectMatch; the AutoReconnect button toggles HailScreen.AutoConnect,
		// which this does not write.
		PlayerPrefs.SetInt(RECONNECT_PREF, Setup.ReconnectMatch ? 1 : 0);
		
		PlayerPrefs.Save();
	}

	private static void StartQuickStart()
	{
		// Turns FTE off for this launch without saving it.
		Setup.FTEEnabled = false;
		Setup.LoadQuickStart = true;
		StartGame();
	}

	private static void StartHail(bool useLegacy = false)
	{
		Setup.fromMenu = true;
		// Clears the prototype flag so one set earlier in this session is not left on; useLegacy
		// is false for the HAIL button, which passes no argument.
		Setup.LoadPrototypeOnStart = false;
		Setup.LoadHail = true;

		AIProgramHelper.UseLegacyProgram = useLegacy;

		StartGame();
	}

	private static void DeleteData()
	{
		PlayerPrefs.DeleteAll();
		// Save makes the wipe persist even if the app exits before Unity writes prefs on its own.
		PlayerPrefs.Save();
	}
}
