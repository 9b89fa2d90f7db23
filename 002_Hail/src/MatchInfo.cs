using UnityEngine;
using BELNEZA.Client.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Match struct to hold information about completed matches
/// </summary>
public class MatchInfo {
    /// <summary>
    /// These JSON keys are the wire format. A C# field can be renamed freely, but changing a key
    /// string stops existing match records from being read.
    /// </summary>
    [JsonProperty("id")]
    public string MatchId;          // Unique match ID
    [JsonProperty("player_id")]
    public string PlayerID;
    /// <summary>
    /// When a key is missing from the JSON, its field keeps its default value, so scores and trophy
    /// counts read as 0 and strings as null.
    /// </summary>
    [JsonProperty("player_stars")]
    public int PlayerScore;         // How many stars did the player get?
    [JsonProperty("opponent_stars")]
    public int OpponentScore;       // How many stars did the opponent get?
    [JsonProperty("player_name")]
    public string PlayerName;       // Player's name
    [JsonProperty("opponent_name")]
    public string OpponentName;     // Opponent's name
    /// <summary>
    /// A missing card list key leaves the list null rather than empty, so check for null before
    /// iterating.
    /// </summary>
    [JsonProperty("player_cards")]
    public List<UserCard> PlayerCards;          // Player's deck
    [JsonProperty("player_towers")]
    public List<UserCard> PlayerTowers;          // Player's towers
    [JsonProperty("player_abilities")]
    public List<UserCard> PlayerAbilities;          // Player's abilities
    [JsonProperty("opponent_cards")]
    public List<UserCard> OpponentCards;          // Opponent's deck
    [JsonProperty("opponent_towers")]
    public List<UserCard> OpponentTowers;         // Opponent's towers
    [JsonProperty("opponent_abilities")]
    public List<UserCard> OpponentAbilities;         // Opponent's abilities
    [JsonProperty("player_guild_name")]
    public string PlayerGuildName;  // Player's guild name
    [JsonProperty("opponent_guild_name")]
    public string OpponentGuildName;    // Opponent's guild name
    [JsonProperty("player_guild_icon")]
    public string PlayerGuildIcon;  // Player's guild icon
    [JsonProperty("opponent_guild_icon")]
    public string OpponentGuildIcon;    // Opponent's guild icon
    [JsonProperty("player_trophies")]
    public int PlayerTrophies;      // Player's trophy count
    [JsonProperty("opponent_trophies")]
    public int OpponentTrophies;    // Opponent's trophy count
    [JsonProperty("trophies_awarded")]
    public int TrophyDelta;         // How many trophies won / lost (±)
    [JsonProperty("ts")]
    public long Timestamp;          // Time at which the match completed
    [JsonProperty("gamedata_version")]
    public string GameDataVersion;      // What version of the gamedata was this match played with?
    [JsonProperty("tournament_gd_id")]
    public string TournamentId;     // The GD ID of the event that this match was played in.
    [JsonProperty("game_mode")]
    public string GameMode;         // ID of the game mode of this match
    /// <summary>
    /// This is a different key from gamedata_version above, and the two values are kept separately.
    /// </summary>
    [JsonProperty("gameplay_data_version")]
    public string GameplayDataVersion;  // What version of the GameplayData was this match played with?
}
