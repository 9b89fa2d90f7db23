/*
 * Adds the daily login rewards table, read from daily_login_rewards, to the game data.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public partial class GamedataWrapper
	{
		[JsonProperty("daily_login_rewards")]
		public DailyLoginRewardsDataWrapper DailyLoginRewards;
	}
}
