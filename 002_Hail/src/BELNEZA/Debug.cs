namespace BELNEZA
{
	/// <summary>
	/// The game's debug switch, turned on by the debug launcher (logging on), and its log, which goes
	/// to the engine's console. Code in the BELNEZA namespaces reaches it as Debug.
	/// </summary>
	public static class Debug
	{
		public static void Initialize()
		{
			LogManager.LogsEnabled = true;
		}

		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
