using BELNEZA.Client.Gamedata;

namespace BELNEZA.Keystone.Services
{
	/// <summary>
	/// Check Initialized before reading Gamedata. This is a different type from
	/// BELNEZA.Simulation.IGameDataProvider.
	/// </summary>
	public interface IGamedataProvider
	{
		// Attributes
		GamedataWrapper Gamedata { get; }
		
		// Properties
		bool Initialized { get; }
	}
}
