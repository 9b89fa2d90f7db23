namespace BELNEZA.Events
{
	/// <summary>
	/// Names of the game events sent through GameEventsManager; each is the string its senders use.
	/// </summary>
	public static class GameEvents
	{
		public const string ON_CURRENT_GUILD_UPDATED = "ON_CURRENT_GUILD_UPDATED";
		public const string ON_GUILD_CHECK_ICON = "ON_GUILD_CHECK_ICON";
		public const string ON_GUILD_LEVEL_UP = "ON_GUILD_LEVEL_UP";
		public const string ON_GUILD_MEMBER_MATCH_STATUS = "ON_GUILD_MEMBER_MATCH_STATUS";
		public const string ON_GUILD_PLAYER_GUILD_CHANGE = "ON_GUILD_PLAYER_GUILD_CHANGE";
		public const string ON_GUILD_TAB_BECAME_ACTIVE = "ON_GUILD_TAB_BECAME_ACTIVE";
		public const string ON_GUILD_XP_UPDATED_WHILE_AWAY = "ON_GUILD_XP_UPDATED_WHILE_AWAY";
	}
}
