/*
 * Declares the int-keyed rainbow road reward rows, each giving a solo and a guild prism reward for
 * the span from Level to LevelTo.
 */
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
	public class RainbowRoadRewardsDataWrapper : BaseGameData<RainbowRoadRewardsData, int>
	{

	}

	public class RainbowRoadRewardsData
    {
		[JsonProperty("level")]
		public int Level;
		
		[JsonProperty("level_to")]
		public int LevelTo;

		[JsonProperty("solo_prism_reward")]
		public int SoloReward;

		[JsonProperty("guild_prism_reward")]
		public int GuildReward;
    }
}
