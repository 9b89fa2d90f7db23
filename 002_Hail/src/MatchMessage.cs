using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Match message. Sent by clients during the match.
/// </summary>
public class MatchMessage {
	/// <summary>
	/// All message types share this one shape. Fields the sender leaves out deserialize to their
	/// defaults, such as EmoteId null and Spectators 0.
	/// </summary>
	[JsonProperty("type")]
	public MatchMessageType Type;   // The type of message being sent
	[JsonProperty("match_id")]
	public string MatchId;          // The ID of the match that this message is being sent in
	[JsonProperty("slot")]
	public int Slot;                // The match slot of the player sending the message
	[JsonProperty("emote_id")]
	public string EmoteId;          // The emote being sent by the player
	[JsonProperty("spectators")]
	public int Spectators;          // How many players are there in spectator view.
}
