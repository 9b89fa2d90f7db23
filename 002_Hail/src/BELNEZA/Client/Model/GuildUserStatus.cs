/*
 * Guild ranks run from leader at 1 to member at 4, so the default value 0 names no rank.
 */
namespace BELNEZA.Client.Model
{
	public enum GuildUserStatus
	{
		LEADER		= 1,
		CO_LEADER	= 2,
		ELDER		= 3,
		MEMBER		= 4
	}
}
