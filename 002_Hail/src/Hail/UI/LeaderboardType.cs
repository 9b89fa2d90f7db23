namespace Hail.UI {
	/// <summary>
	/// Which ranking a leaderboard shows: the trophy season or the rainbow road; its name is part of
	/// the position-change cache key.
	/// </summary>
	public enum LeaderboardType {
		TROPHIES = 0,
		RAINBOW_ROAD
	}
}
