using BELNEZA.Client;

/// <summary>
/// The app's version, sent to the server with every request, and the server used when the
/// servers list cannot be fetched.
/// </summary>
public static class AppVersion
{
	public const string APP_VERSION = "1.0.0";

	public static string DEFAULT_PROD_SERVER
	{
		get { return ClientManager.Servers.LOCAL; }
	}
}
