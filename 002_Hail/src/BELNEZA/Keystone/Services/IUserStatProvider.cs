/*
 * Exposes the current and previous UserStat, a method that stores the current one, and a readiness
 * flag.
 */
using BELNEZA.Client.Model;

namespace BELNEZA.Keystone.Services
{
	public interface IUserStatProvider
	{
		// Attributes
		UserStat UserStat { get; }
		UserStat PreviousUserStat { get; }

		// Methods
		void StoreCurrentUserStat();

		// Properties
		bool Initialized { get; }
	}
}
