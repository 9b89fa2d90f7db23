/*
 * Turns an input string into localized text, and reports readiness through a flag.
 */
namespace BELNEZA.Keystone.Services
{
	public interface ILocalizationProvider
	{
		// Methods
		string Localize(string input);

		// Properties
		bool Initialized { get; }
	}
}
