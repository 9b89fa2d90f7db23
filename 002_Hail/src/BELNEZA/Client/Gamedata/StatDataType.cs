/*
 * Six stat kinds, numbered implicitly from Initiative at 0 to Luck at 5.
 */
namespace BELNEZA.Client.Gamedata
{
	public enum StatDataType
	{
		Initiative,
		Health,
		Strength,
		Defense,
		Evasion,
		Luck
	}
}
