/*
 * Prepares and runs a battle as a game mode. HailData carries what a match needs: its type, level,
 * both players, seed, commands and slot rules. It is built from a matchmaking response or a
 * spectate response here, or from replay JSON by HailReplayManager. OnLoad consumes it: it waits
 * for the loading overlay, mutes sound, loads the level scene, instantiates the HailGame prefab
 * and awaits its Init coroutine before restoring volume. OnReady then starts the intro and joins
 * the match room, and OnUnload leaves that room and clears the PvP and spectate services.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

using Hail.UI;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Pvp;
using BELNEZA.Developmental;
using BELNEZA.Client.Model;
using BELNEZA.Simulation;
using BELNEZA.Simulation.AI;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;

public class HailMode : GameMode {
	/// <summary>
	/// Match setup handed to the mode as Data. Version and GamedataVersion default to the running
	/// build and gamedata when constructed. When built by JsonConvert, any values present in the
	/// JSON replace these defaults.
	/// </summary>
	public class HailData {
		public class DebugConfig {
			public bool	takeSnapshots;
			public int	snapshotInterval;
			public bool	printInConsole;
		}
		public HailGame.GameTypes						GameType;
		public DataBattleMode							BattleMode;
		public string									LevelID = string.Empty;
		public List<BaseAISystemCommand>				SerializedCommands = null;
		public DebugConfig								debugConfig = null;
		public string									MatchId = string.Empty;
		public int										Version = BuildInfo.CL;
		public string									GamedataVersion = GamedataManager.Instance.Version;
		public bool										SandboxMode = false;
		/// <summary>
		/// The reconnect and spectate builders set this to true together with ClientSlot. The
		/// replay loader also sets it, but keeps the ClientSlot read from its JSON; otherwise
		/// ClientSlot stays -1.
		/// </summary>
		public bool										ForceClientSlot = false;
		public int										ClientSlot = -1;
		public bool										ForceReconnect = false;
		public HailPlayerInfo							Player;
		public HailPlayerInfo							Opponent;
		public int										Seed;
		public List<string>								AILog = new List<string>();
		public MainHubController.HubScreens				HubScreen = MainHubController.HubScreens.Battle;
		public bool										IsAsync;
		public bool										OneTimeMatch;
		public AISystem.AISystemSnapshot				Snapshot;

		public List<Dictionary<string, object>>			ReplayCommands;
		public string									TournamentGameDataId = string.Empty;

		public HailData() {
			Player = new HailPlayerInfo();

			Opponent = new HailPlayerInfo();
		}

		/// <summary>
		/// Shares Player, Opponent, Snapshot and both command lists with the source by reference.
		/// Only AILog gets its own list. debugConfig, SandboxMode, ForceReconnect and
		/// TournamentGameDataId are not copied and stay at their defaults.
		/// </summary>
		public HailData Clone() {
			HailData res = new HailData();
			res.GameType = 			GameType;
			res.BattleMode = 		BattleMode;
			res.LevelID = 			LevelID;
			res.SerializedCommands = SerializedCommands;
			res.MatchId = 			MatchId;
			res.Version = 			Version;
			res.GamedataVersion =	GamedataVersion;
			res.ForceClientSlot = 	ForceClientSlot;
			res.ClientSlot = 		ClientSlot;
			res.HubScreen =			HubScreen;
			res.Player =			Player;
			res.Opponent =			Opponent;
			res.Seed =				Seed;
			res.IsAsync =			IsAsync;
			res.OneTimeMatch =		OneTimeMatch;
			res.Snapshot =			Snapshot;
			res.ReplayCommands =	ReplayCommands;
			res.AILog = new List<string>(AILog);
			return res;
		}


	}





	/// <summary>
	/// Filled in OnLoad by casting the base Data; it is null if Data is not a HailData.
	/// </summary>
	private HailData _data;

	public override System.Collections.IEnumerator OnLoad () {
		FXManager.Instance.PurgeActiveFX();

		// The overlay must finish closing before loading progress is reported, so the coroutine
		// polls the flag once per frame.
		bool overlayDone = false;
		LoadingScreenManager.Instance.KillOverlay(delegate() {
			overlayDone = true;
		});
		while (!overlayDone) {
			yield return null;
		}

		LoadingScreenManager.Instance.Progress();

		_data = Data as HailData;

		// On the lowest quality profile the frame rate is capped at 30 for the whole session,
		// since nothing in this mode restores it.
		if (RenderProfileManager.Instance.ActiveProfile.system_quality == "Fastest") {
			Application.targetFrameRate = 30;
		}
		
		// SFX, UI and SFX_IMPORTANT are muted during loading. Only the SFX level is saved, and all
		// three channels are later restored to that one value.
		float origVol = AudioManager.Instance.GetVolume(AudioManager.AudioType.SFX);
		AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, 0f);
		AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, 0f);
		AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX_IMPORTANT, 0f);

		bool isDone = false;
		string scene = LevelInfoList.Instance.GetLevelAsset(_data.LevelID);
		// Both decks are registered before the scene loads. HailPlayer.PreloadCharacter later adds
		// loaded prefabs to the same manager.
		UnitObjectRefManager.Instance.Initialize(_data.Player.Cards, _data.Opponent.Cards);

		AssetManager.Instance.LoadScene(scene, () => {
			isDone = true;
		});
		
		while (!isDone) {
			yield return null;
		}
		
		LoadingScreenManager.Instance.Progress();

		// The battle tutorial sequence is checked only when no tutorial is already running.
		if (!FtueManager.InTutorial) {
			FtueManager.CheckAndStartSequence("fte_battle", true);
		}

		
		// The next steps reach the game through HailGame.Instance, so the prefab has to be
		// instantiated after the scene is loaded and before Init is awaited.
		GameObject hailGamePrefab = Resources.Load("HailGame") as GameObject;
		GameObject hailGameObj = Instantiate(hailGamePrefab) as GameObject;
		hailGameObj.transform.position = Vector3.zero;
		
		LoadingScreenManager.Instance.Progress();

		yield return StartCoroutine(HailGame.Instance.Init(_data));

		LoadingScreenManager.Instance.Progress();

		AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, origVol);
		AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, origVol);
		AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX_IMPORTANT, origVol);
		// The post-effects result starts each battle as a draw.
		UIPostEffectsController.matchResult = HailGame.GameResults.DRAW;
	}
	
	public override System.Collections.IEnumerator OnUnload () {
		// Waits one frame before tearing down the PvP and spectate service state.
		yield return null;
		
		if (BELNEZA.Client.ClientManager.Instance != null) {
			ClientManager.Instance.HailPVPService.LeaveMatchRoom();
			// When IsRevenge is set, the PvP service is left without CleanUp after leaving the
			// room.
			if (!ClientManager.Instance.HailPVPService.IsRevenge)
				ClientManager.Instance.HailPVPService.CleanUp();

			ClientManager.Instance.SpectateService.CleanUp();
		}
	}
	
	public override void OnReady () {
		Screen.sleepTimeout = SleepTimeout.NeverSleep; // set the screen so it doesn't dim
		StartCoroutine(HailGame.Instance.StartIntro());
		if (BELNEZA.Client.ClientManager.Instance != null) {
			ClientManager.Instance.HailPVPService.JoinMatchRoom();
		}
	}
	
	public override System.Collections.IEnumerator FadeOut () {
		bool fading = true;
		// All five UI layers are closed inside the fade callback, once the screen is covered. The
		// coroutine ends only after that callback clears the flag.
		WindowsManager.FadeOut(() => {
			WindowsManager.CloseAllOnLayer(UILayer.DIALOGUE);
			WindowsManager.CloseAllOnLayer(UILayer.POPUP);
			WindowsManager.CloseAllOnLayer(UILayer.OVERLAY);
			WindowsManager.CloseAllOnLayer(UILayer.SCREEN);
			WindowsManager.CloseAllOnLayer(UILayer.BATTLE);
			fading = false;
		});

		while (fading) {
			yield return null;
		}
	}

	public override System.Collections.IEnumerator FadeIn () {
		// Both fades start with no callback, and the coroutine returns after one frame without
		// waiting for them.
		LoadingScreenManager.Instance.FadeOut(null);
		WindowsManager.FadeIn(null);
		yield return null;
	}

	/// <summary>
	/// Builds PvP data from a matchmaking result. Async matches are switched to PVE, and a
	/// reconnect pins the client to the slot the server reports for the player.
	/// </summary>
	public static HailData BuildDataFromResponse(HailMatchFoundResponse matchResponse, bool isReconnect = false) {
		HailData hailData = new HailData();
		hailData.GameType = HailGame.GameTypes.PVP;
		hailData.Player = matchResponse.pc;
		hailData.Opponent = matchResponse.opponent;

		PvpLeagueData league = BELNEZA.Keystone.Services.ServiceLocator.Get<IGamedataProvider>().Gamedata.PvpLeaguesData.GetPlayerLeague();
		// Level precedence: the response's LevelId, then the player league's LevelId, then a
		// random league level.
		if (!String.IsNullOrEmpty(matchResponse.LevelId)) {
			hailData.LevelID = matchResponse.LevelId;
		} else if (String.IsNullOrEmpty(league.LevelId)) {
			hailData.LevelID = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetRandomLevelID();
		} else {
			hailData.LevelID = league.LevelId;
		}
		if (matchResponse.IsAsync)
		{
			hailData.GameType = HailGame.GameTypes.PVE;
		}

		hailData.MatchId = matchResponse.match_id;
		hailData.IsAsync = matchResponse.IsAsync;
		hailData.OneTimeMatch = matchResponse.OneTimeMatch;
		if (isReconnect) {
			hailData.ForceClientSlot = true;
			hailData.ClientSlot = matchResponse.pc.slot;
		}

		// League 0 takes its battle mode from the tutorial battle table, keyed by wins plus one. A
		// player with 2 wins gets the entry with key 3. If no entry exists, BattleMode keeps its
		// default.
		if (league.Number == 0)
		{
			int totalWins = (int)ClientManager.Instance.UserStat.TotalWins;
			FTEBattleData fteBattle = GamedataManager.Instance.Gamedata.FTEBattles.FindByPK(totalWins + 1);
			if (fteBattle != null)
				hailData.BattleMode = fteBattle.GameMode;
		}
		else if (!string.IsNullOrEmpty(matchResponse.GameMode))
		{
			// The mode name is matched case-insensitively. An unrecognised name is swallowed and
			// BattleMode keeps its default.
			try {
				DataBattleMode mode = (DataBattleMode)Enum.Parse(typeof(DataBattleMode), matchResponse.GameMode, true);
				hailData.BattleMode = mode;
			}
			catch (Exception) { }
		}

		return hailData;
	}

	/// <summary>
	/// Builds spectator data. The client slot is always forced to the slot given by the response.
	/// </summary>
	public static HailData BuildDataFromResponse(SpectateMatchResponse res) {
		HailData hailData = new HailData();
		hailData.GameType = HailGame.GameTypes.SPECTATE;

		// Commands are copied only when both lists are present. Tower creations come first,
		// followed by card uses, each in server order.
		if (res.CreateTowerCommands != null && res.UseCardCommands != null) {
			List<BaseAISystemCommand> serializedCommands = new List<BaseAISystemCommand>();
			
			for (int i = 0; i < res.CreateTowerCommands.Count; i++)
				serializedCommands.Add(res.CreateTowerCommands[i]);
			
			for (int i = 0; i < res.UseCardCommands.Count; i++)
				serializedCommands.Add(res.UseCardCommands[i]);
			
			hailData.SerializedCommands = serializedCommands;
		}

		hailData.MatchId = res.Match.match_id;
		hailData.Player = res.Match.pc;
		hailData.Opponent = res.Match.opponent;

		string levelID = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetLeagueByTrophies(res.Match.pc.Trophies).LevelId;
		// Level precedence: the match's LevelId, then the level of the league matching the
		// player's trophies, then a random league level.
		if (!String.IsNullOrEmpty(res.Match.LevelId)) {
			levelID = res.Match.LevelId;
		} else {
			levelID = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetLeagueByTrophies(res.Match.pc.Trophies).LevelId;
			if (String.IsNullOrEmpty(levelID)) {
				levelID = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetRandomLevelID();
			}
		}
		hailData.LevelID = levelID;

		hailData.ForceClientSlot = true;
		hailData.ClientSlot = res.Slot;

		if (!String.IsNullOrEmpty(res.GameMode))
		{
			try {
				DataBattleMode mode = (DataBattleMode)Enum.Parse(typeof(DataBattleMode), res.GameMode, true);
				hailData.BattleMode = mode;
			}
			catch (Exception) { }
		}

		return hailData;
	}
}
