/// <summary>
/// What a MatchMessage carries: an emote, the spectator count, or a spectator's cheer.
/// </summary>
public enum MatchMessageType
{
	EMOTE,
	SPECTATE_COUNT,
	CHEER
}
