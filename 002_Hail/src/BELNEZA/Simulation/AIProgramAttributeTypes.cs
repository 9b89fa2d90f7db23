/*
 * Three AI program attribute kinds, numbered from ACTION at 0 through SEQUENCE at 2.
 */
namespace BELNEZA.Simulation
{
	public enum AIProgramAttributeTypes
	{
		ACTION,
		CONDITION,
		SEQUENCE
	};
}
