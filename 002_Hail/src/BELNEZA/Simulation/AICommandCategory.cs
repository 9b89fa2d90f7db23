/*
 * Seven AI command categories, numbered implicitly from COMMAND at 0.
 */
namespace BELNEZA.Simulation
{
	public enum AICommandCategory
	{
		COMMAND,
		PARAMETER,
		STAT,
		EVENT,
		BOOL,
		REGISTER,
		PROGRAM
	};
}
