/*
 * Supplies UTC time as a double; the interface fixes no unit or epoch.
 */
namespace BELNEZA.Keystone.Services
{
	public interface ITimeProvider
	{
		// Methods
		double GetUTCTime();
	}
}
