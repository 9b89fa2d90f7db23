namespace BELNEZA.Client.Service
{
	/// <summary>
	/// The first PVP service, which ClientManager still makes; HailPVPService does the PVP requests.
	/// </summary>
	public class PVPService
	{
	}
}
