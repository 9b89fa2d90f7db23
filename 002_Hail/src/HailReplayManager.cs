/*
 * Fetches match replays from the PvP service and turns them into HailData for the battle mode.
 * FormatReplayData deserializes the stored game data, then rebuilds typed simulation commands from
 * the raw command dictionaries. StartReplay chains these steps: it requests the replay, formats
 * it, applies the level, tournament and hub screen overrides, and switches game mode behind a
 * loading fade. The instance part drives a demo loop over the latest match IDs, refetching the
 * list once the last cached ID is reached.
 */
using System.Collections.Generic;

using Hail;
using Hail.UI;

using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Pvp;
using BELNEZA.Simulation;
using BELNEZA.Simulation.AI;
using BELNEZA.Simulation.Ref.Analysis;

using UnityEngine;

using Newtonsoft.Json;

public class HailReplayManager {
    public bool					InDemoMode = false;

    /// <summary>
    /// Position of the replay last started within _cachedMatches.
    /// </summary>
    private int				index = 0;
	private List<string>	_cachedMatches = new List<string>();

    public void StartDemo() {
        this.LoadIntoNextMatch();
    }

    private void LoadIntoNextMatch() {
        bool shouldGetMatches = this.ShouldGetMatches();

        if (shouldGetMatches)
            GetRecentMatchesAndLoad();
        else
			StartReplay(new ReplayOptions{ MatchId = ReturnNextMatch() });
    }

    private void GetRecentMatchesAndLoad() {
        ClientManager.Instance.HailPVPService.GetLatestMatches( (ResponseError err, List<string> res) => {
            if (res != null && res.Count > 0) {
                this.index = 0;
                this._cachedMatches = res;
				StartReplay(new ReplayOptions{ MatchId = _cachedMatches[index] });
            }
        });
    }

    /// <summary>
    /// Advances before reading, so the first call after a fetch returns the second ID. The first ID
    /// is the one started by GetRecentMatchesAndLoad.
    /// </summary>
    private string ReturnNextMatch() {
		index += 1;
		string matchId = _cachedMatches[index];
        return matchId;
    }

    /// <summary>
    /// True when nothing is cached or the last ID has been used. With 3 cached IDs and index 2, a
    /// fresh list is fetched.
    /// </summary>
    private bool ShouldGetMatches() {
        return this._cachedMatches.Count == 0 || this._cachedMatches.Count > 0 && this.index == this._cachedMatches.Count - 1;
    }

	public static void LoadReplay(ReplayOptions options, bool opponentTeam, System.Action<GetMatchReplayResponse> OnLoadReplay) {
		WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
		// The loading view is hidden on every response. On error the callback is not invoked.
		ClientManager.Instance.HailPVPService.GetMatchReplay(options, opponentTeam, (ResponseError err, GetMatchReplayResponse res) => {
			WindowsManager.HideLoading(LoadingViewType.SERVER);
			if (err != null)
				return;

			OnLoadReplay(res);
		});
	}

	public static HailMode.HailData FormatReplayData(GetMatchReplayResponse response) {
		// Returns null when the response has no game data, and StartReplay then does nothing.
		if (string.IsNullOrEmpty(response.GameData))
			return null;
		
		HailMode.HailData data = CreateHailDataFromString(response.GameData);

		data.ReplayCommands = response.commands;

		// The raw dictionaries stay in ReplayCommands, while typed commands replace
		// SerializedCommands only when the list is non-empty.
		CreateCommandsFromList(ref data, response.commands);

		return data;
	}

	public static void CreateCommandsFromList(ref HailMode.HailData data, List<Dictionary<string, object>> commands) {
		if (commands != null && commands.Count > 0) {
			data.SerializedCommands = new List<BaseAISystemCommand>();
			for (int i = 0; i < commands.Count; i++) {
				Dictionary<string, object> commandDict = commands[i];

				// Entries are dispatched on the full type name. Any other type name is skipped
				// without error.
				if ((string)commandDict["type_name"] == "BELNEZA.Simulation.CreateTowerAISystemCommand") {

					// Values are converted to text and parsed, so a number arrives the same way
					// whatever boxed numeric type the JSON reader produced.
					int index = int.Parse(commandDict["index"].ToString());
					int slot = int.Parse(commandDict["slot"].ToString());
					int tick = int.Parse(commandDict["tick"].ToString());
					string card_id = (string)commandDict["card_id"];
					int level = int.Parse(commandDict["tower_level"].ToString());
					int objectiveIndex = int.Parse(commandDict["objective_index"].ToString());

					CreateTowerAISystemCommand createTowerAISystemCommand = new CreateTowerAISystemCommand {
						Index = index,
						Slot = slot,
						Tick = tick,
						CardId = card_id,
						Level = level,
						ObjectiveIndex = objectiveIndex
					};

					data.SerializedCommands.Add(createTowerAISystemCommand);
				
				}

				else if ((string)commandDict["type_name"] == "BELNEZA.Simulation.UseCardAISystemCommand") {
					int index = int.Parse(commandDict["index"].ToString());
					int slot = int.Parse(commandDict["slot"].ToString());
					int tick = int.Parse(commandDict["tick"].ToString());
					string card_id = (string)commandDict["card_id"];
					int card_level = int.Parse(commandDict["card_level"].ToString());
					int spawn_tick = int.Parse(commandDict["spawn_tick"].ToString());
					int spawn_delay = int.Parse(commandDict["spawn_delay"].ToString());
					int pos_x = int.Parse(commandDict["pos_x"].ToString());
					int pos_y = int.Parse(commandDict["pos_y"].ToString());

					// Cost comes from the card's gamedata when GamedataManager exists, and is 0
					// otherwise.
					int cost = 0;
                    if (GamedataManager.Instance != null)
					{
						cost = (int) GamedataManager.Instance.Gamedata.Cards.FindByPK(card_id).Cost;
					}

					UseCardAISystemCommand useCardAISystemCommand = new UseCardAISystemCommand {
						Index = index,
						Slot = slot,
						Tick = tick,
						CardId = card_id,
						Level = card_level,
						SpawnTick = spawn_tick,
						SpawnDelay = spawn_delay,
						PositionX = pos_x,
						PositionY = pos_y,
						Cost = cost
					};

					data.SerializedCommands.Add(useCardAISystemCommand);
				}

				else if ((string)commandDict["type_name"] == "BELNEZA.Simulation.PlayEmoteAISystemCommand") {
					int index = int.Parse(commandDict["index"].ToString());
					int slot = int.Parse(commandDict["slot"].ToString());
					int tick = int.Parse(commandDict["tick"].ToString());
					EmoteInfo emote = JsonConvert.DeserializeObject<EmoteInfo>(commandDict["EmoteObj"].ToString());

					PlayEmoteAISystemCommand playEmoteAISystemCommand = new PlayEmoteAISystemCommand {
						Index = index,
						Slot = slot,
						Tick = tick,
						EmoteObj = emote
					};

					data.SerializedCommands.Add(playEmoteAISystemCommand);
				}
			}
		}
	}

	public static HailMode.HailData CreateHailDataFromString(string serializedData) {
		HailMode.HailData data = new HailMode.HailData();
		// Only the deserialized object is kept. GameType is then always overridden to REPLAY and
		// the client slot is forced, whatever the JSON held.
		data = JsonConvert.DeserializeObject<HailMode.HailData>(serializedData);
		data.GameType = HailGame.GameTypes.REPLAY;

		data.ForceClientSlot = true;
		return data;
	}

	public static void LoadReplayData(System.Action<GetUserReplaysResponse> OnLoadReplay) {
		ClientManager.Instance.HailPVPService.GetUserReplays((ResponseError err, GetUserReplaysResponse res) => {
			if (err != null)
				return;

			OnLoadReplay(res);
		});
	}

	/// <summary>
	/// Returns without a request when options or MatchId is missing. An empty levelId keeps the
	/// replay's own level.
	/// </summary>
	public static void StartReplay(ReplayOptions options, string levelId = "", bool opponentTeam = false) {
		if (options == null || string.IsNullOrEmpty(options.MatchId))
			return;

		System.Action<GetMatchReplayResponse> OnLoadReplay = (GetMatchReplayResponse response) => {
			HailMode.HailData data = FormatReplayData(response);

			if (data == null)
				return;

			if (!string.IsNullOrEmpty(levelId))
				data.LevelID = levelId;

			if (!string.IsNullOrEmpty(options.TournamentId))
				data.TournamentGameDataId = options.TournamentId;

			MainHubController hub = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
			if (hub != null)
				data.HubScreen = hub.GetCurrentTabType();

			// The mode switch happens in the fade-in callback, after the loading screen covers the
			// view.
			LoadingScreenManager.Instance.FadeIn(12, () => {
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, data, null, true);
			}, false, "loading_scientist_spectate");
		};

		LoadReplay(options, opponentTeam, OnLoadReplay);
	}

}

public class ReplayOptions {
	public string MatchId;
	public string GuildId;
	public long MessageId;
	public string UserId;
	public bool IsDebug;
	public string TournamentId;
}
