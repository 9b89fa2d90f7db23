/*
 * Battle modes with fixed numbers; no member takes 5 to 10, so the testing modes run from 11 to
 * 19.
 */
namespace BELNEZA.Client.Gamedata
{
	public enum DataBattleMode
	{
		REGULAR		= 0,
		FRIENDLY	= 1,
		TOURNAMENT	= 2,
		FTE			= 3,
		DRAFT		= 4,
		TESTING_1	= 11,
		TESTING_2	= 12,
		TESTING_3	= 13,
		TESTING_4	= 14,
		TESTING_5	= 15,
		TESTING_6	= 16,
		TESTING_7	= 17,
		TESTING_8	= 18,
		TESTING_9	= 19
	}
}
