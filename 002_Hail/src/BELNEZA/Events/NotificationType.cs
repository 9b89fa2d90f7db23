/*
 * Areas that can carry a notification, with NONE as the implicit 0 default.
 */
namespace BELNEZA.Events
{
	public enum NotificationType
	{
		NONE,
		QUESTS,
		DAILY_QUESTS,
		STORY_QUESTS,
		GEM_CRAFTING,
		GACHA,
		PRISM_SHOP,
		MAIL,
		STORE,
		GUILDS,
		GUILD_QUEST,
		CHAT,
		NEWS,
		UPGRADABLE_CARDS,
		NEW_TOWERS,
		NEW_ABILITIES,
		NEW_CARDS,
		DAILY_LOGIN
	}
}
