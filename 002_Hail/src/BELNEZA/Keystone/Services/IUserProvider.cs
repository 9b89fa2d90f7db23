/*
 * Gives getter-only access to a User; there is no setter here.
 */
using BELNEZA.Client.Model;

namespace BELNEZA.Keystone.Services
{
	public interface IUserProvider
	{
		// Attributes
		User User { get; }
	}
}
