/*
 * Marks whether an achievement belongs to a single player or to a guild.
 */
namespace BELNEZA.Client.Gamedata
{
	public enum AchievementType
	{
		PERSONAL,
		GUILD
	}
}
