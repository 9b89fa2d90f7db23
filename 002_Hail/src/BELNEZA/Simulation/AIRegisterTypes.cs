/*
 * AI register ids numbered 1 to 16, so 0 names no register.
 */
namespace BELNEZA.Simulation
{
	public enum AIRegisterTypes
	{
		r1=1,
		r2,
		r3,
		rTarget,
		rHealth,
		rX,
		rY,
		rCounter,
		rSpeed,
		Interrupt,
		rMX,
		rMY,
		rSX,
		rSY,
		rID,
		rTempHeath
	}
}
