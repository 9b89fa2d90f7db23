/*
 * JSON model for the positions object of a leaderboard reply, with one integer for the user and
 * one for the guild.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
	public class RainbowRoadLeaderboardPositions
	{
		[JsonProperty("positions")]
		public RainbowRoadScores Positions;
	}

	public class RainbowRoadScores
	{
		[JsonProperty("user")]
		public int User;
		[JsonProperty("guild")]
		public int Guild;
	}
}
