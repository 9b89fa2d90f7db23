/// <summary>Which variant of a hit effect plays: the team-one colours, or the plain default.</summary>
public enum Side
{
	TEAM1 = 0,
	PLAIN = 1
}
