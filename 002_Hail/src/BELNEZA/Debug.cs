namespace BELNEZA
{
	/// <summary>
	/// The game's debug switch, turned on by the debug launcher: logging on, and errors to the
	/// engine's console.
	/// </summary>
	public static class Debug
	{
		public static void Initialize()
		{
			LogManager.LogsEnabled = true;
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
