/*
 * Data shapes for player-versus-player matchmaking, match play, results, spectating and replays,
 * filled from JSON by Newtonsoft.Json. JsonProperty attributes bind snake_case or camelCase keys
 * to fields whose C# names differ. Fields without the attribute bind to a key matching their own
 * name. Some classes nest others: HailMatchFoundResponse holds two HailPlayerInfo objects and sits
 * inside SpectateMatchResponse.
 */
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Simulation;
using static BELNEZA.Simulation.AISystem;
using System.Collections.Generic;

/// <summary>
/// A single card-use command in a match, sent with its action id, the last action id, a latency and
/// a start time.
/// </summary>
public class HailMatchAction
{
    public string match_id;

    [JsonProperty("action_id")]
    public string ActionID;

    [JsonProperty("last_action_id")]
    public string LastActionID;

    /// <summary>
    /// The JSON key "lat" is bound to Latency here.
    /// </summary>
    [JsonProperty("lat")]
    public float Latency;

    [JsonProperty("command")]
    public UseCardAISystemCommand Command;

    [JsonProperty("start_time")]
    public double startTimestamp;
}

/// <summary>
/// m_req_id, b_id and wait_time carry no attribute, so they bind to JSON keys of the same name.
/// </summary>
public class MatchRequestResponse
{
    public string m_req_id;
    public string b_id;
    public int wait_time;
    [JsonProperty("direct_match")]
    public bool directMatch;
}

public class DirectMatchRequestResponse
{
    [JsonProperty("match_code")]
    public string matchCode;
}

public class HailMatchFoundResponse
{

    [JsonProperty("match_id")]
    public string match_id;

    [JsonProperty("opponent")]
    public HailPlayerInfo opponent;

    /// <summary>
    /// The local player's data comes from "playerData", a camelCase key, while the opponent uses
    /// "opponent".
    /// </summary>
    [JsonProperty("playerData")]
    public HailPlayerInfo pc;

    [JsonProperty("seed")]
    public int seed;

    [JsonProperty("match_async")]
    public bool IsAsync;

    [JsonProperty("one_time_match")]
    public bool OneTimeMatch;

    [JsonProperty("level_id")]
    public string LevelId;

    [JsonProperty("game_mode")]
    public string GameMode;

    [JsonProperty("start_ts")]
    public double StartTimestamp;

    [JsonProperty("tournament")]
    public string TournamentConfigId;
}

/// <summary>
/// The three card lists start out empty, so a payload without one of those keys leaves an empty
/// list rather than null.
/// </summary>
[System.Serializable]
public class HailPlayerInfo
{
    [JsonProperty("nickname")]
    public string Nickname;
    [JsonProperty("trophies")]
    public int Trophies;
    [JsonProperty("towers")]
    public List<UserCard> Towers = new List<UserCard>();
    [JsonProperty("specials")]
    public List<UserCard> Abilities = new List<UserCard>();
    [JsonProperty("cards")]
    public List<UserCard> Cards = new List<UserCard>();
    [JsonProperty("guild_name")]
    public string GuildName;
    [JsonProperty("guild_icon")]
    public string GuildIcon;
    [JsonProperty("slot")]
    public int slot;
    /// <summary>
    /// Bound to "requestId" in camelCase, unlike the snake_case keys around it.
    /// </summary>
    [JsonProperty("requestId")]
    public string MatchRequestId;
}

public class StartGameMessage
{
    [JsonProperty(PropertyName = "match_id")]
    public string match_id;

    [JsonProperty("start_timestamp_ms")]
    public double StartTimestamp;
}

[System.Serializable]
public class PVPMatchCompleteResponse
{
    [JsonProperty(PropertyName = "match_id")]
    public string match_id;
    [JsonProperty("drops")]
    public List<GamedataKeyValueStringInteger> _drops;
    /// <summary>
    /// Starts at -1 and keeps that value when "daily_rewards" is absent, so a missing value can be
    /// told apart from zero.
    /// </summary>
    [JsonProperty(PropertyName = "daily_rewards")]
    public int DailyRewards = -1;
    [JsonProperty(PropertyName = "trophy_delta")]
    public int TrophyDelta;
    [JsonProperty("received")]
    public bool DropsRewarded;
    [JsonProperty("stars_received")]
    public int StarsReceived;
    /// <summary>
    /// Never read from or written to JSON, so only code that sets it after deserialization can make
    /// it true.
    /// </summary>
    [JsonIgnore]
    public bool IsTournament = false;

    /// <summary>
    /// Excluded from JSON. Each read builds the list from the raw _drops through
    /// Consumables.GetRewardConsumables, and gives null when no drops were deserialized.
    /// </summary>
    [JsonIgnore]
    public List<IConsumable> Drops
    {
        get
        {
            if (_drops == null)
            {
                return null;
            }
            return Consumables.GetRewardConsumables(_drops);
        }
    }
}

/// <summary>
/// Carries the tower-creation and card-use command lists together with the full match payload, a
/// slot, a start time and a spectator count.
/// </summary>
public class SpectateMatchResponse
{
    [JsonProperty("create_tower_commands")]
    public List<CreateTowerAISystemCommand> CreateTowerCommands;

    [JsonProperty("use_card_commands")]
    public List<UseCardAISystemCommand> UseCardCommands;

    [JsonProperty("match")]
    public HailMatchFoundResponse Match;

    [JsonProperty("slot")]
    public int Slot;

    [JsonProperty("start_ts")]
    public double StartTimestamp;

    [JsonProperty("spectators")]
    public int Spectators;

    [JsonProperty("game_mode")]
    public string GameMode;
}

/// <summary>
/// The same two command lists as SpectateMatchResponse, without the match details.
/// </summary>
public class GetMatchCommandsResponse
{
    [JsonProperty("create_tower_commands")]
    public List<CreateTowerAISystemCommand> CreateTowerCommands;

    [JsonProperty("use_card_commands")]
    public List<UseCardAISystemCommand> UseCardCommands;
}

public class MatchSimResult
{
    [JsonProperty("game_data_p1")]
    public string GameData;

    /// <summary>
    /// JSON object keys are strings, and Newtonsoft converts them to the int tick keys used here.
    /// </summary>
    [JsonProperty("hashes")]
    public Dictionary<int /*tick*/, string /*hash*/> Hashes;

    [JsonProperty("snapshots")]
    public Dictionary<int /*tick*/, AISystemSnapshotDescription> Snapshots;

    [JsonProperty("last_tick")]
    public int LastTick;
}

[System.Serializable]
public class GetMatchReplayResponse
{
    [JsonProperty("game_data")]
    public string GameData;
    /// <summary>
    /// Commands stay as untyped key-value dictionaries rather than typed command objects.
    /// </summary>
    [JsonProperty("commands")]
    public List<Dictionary<string, object>> commands;
}

[System.Serializable]
public class GetUserReplaysResponse
{
    [JsonProperty("matches")]
    public List<MatchInfo> Matches;
}

[System.Serializable]
public class GetLatestMatchesResponse
{
    [JsonProperty("latest_matches")]
    public List<string> matchIds;
}

/// <summary>
/// Carries only the match id, as do OpponentReconnectedMessage and VerifyConnMessage.
/// </summary>
public class OpponentDisconnectedMessage
{
    [JsonProperty(PropertyName = "match_id")]
    public string match_id;
}

public class OpponentReconnectedMessage
{
    [JsonProperty(PropertyName = "match_id")]
    public string match_id;
}

public class RevengeMessage
{
    [JsonProperty("match_id")]
    public string matchId;
    [JsonProperty("message")]
    public string message;
    /// <summary>
    /// Defaults to an empty string, so the field is not null when the key is absent.
    /// </summary>
    [JsonProperty("match_code")]
    public string matchCode = string.Empty;
}

public class VerifyConnMessage
{
    [JsonProperty(PropertyName = "match_id")]
    public string match_id;
}
