namespace BELNEZA.Events
{
	/// <summary>
	/// Names of the game events that are broadcast through GameEventsManager under a constant.
	/// </summary>
	public static class GameEventStrings
	{
		public const string ON_GAME_MODE_READY = "ON_GAME_MODE_READY";
		public const string ON_SPECTATOR_CHEER = "ON_SPECTATOR_CHEER";
	}
}
