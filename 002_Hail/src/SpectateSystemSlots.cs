/// <summary>The sides a spectator's cheer is for, by team: 0 is the blue (bottom) side.</summary>
public enum SpectateSystemSlots
{
	BlueTeam = 0,
	RedTeam = 1
}
