/*
 * Guild message kinds numbered 1 to 10; NEW_MESSAGE_DIVIDER alone is -1, and no member is 0.
 */
namespace BELNEZA.Client.Service
{
	public enum GuildMessageTypes
	{
		NEW_MESSAGE_DIVIDER	= -1,
		TEXT				= 1,
		ASK_DONATION		= 2,
		ASK_TO_JOIN			= 3,
		JOINED_GUILD		= 4,
		LEFT_GUILD			= 5,
		USER_KICKED			= 6,
		FRIENDLY_BATTLE		= 7,
		PROMOTED			= 8,
		DEMOTED				= 9,
		SHARE_REPLAY		= 10
	}
}
