/*
 * Guild entry policy: joining freely at 0, or asking first at 1.
 */
namespace BELNEZA.Client.Model
{
	public enum GuildTypes
	{
		OPEN        = 0,
		ASK_TO_JOIN = 1,
	}
}
