/*
 * Adds the league, season tier, player experience, achievement and family tables to the game data.
 * Newtonsoft fills each one from its JSON array during deserialization.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public partial class GamedataWrapper
	{
		[JsonProperty("pvp_leagues")]
		public PvpLeaguesDataWrapper PvpLeaguesData;
		[JsonProperty("season_tiers")]
		public SeasonTiersDataWrapper SeasonTiersData;
		[JsonProperty("player_experience")]
		public PlayerExperienceDataWrapper PlayerExperience;
		[JsonProperty("achievements")]
		public AchievementsWrapper Achievements;
		[JsonProperty("families")]
		public FamilyWrapper Families;
	}
}
