/*
 * Two quest cadences, with daily at 0 and weekly at 1.
 */
namespace BELNEZA.Client.Model
{
	public enum QuestType
	{
		DAILY,
		WEEKLY
	}
}
