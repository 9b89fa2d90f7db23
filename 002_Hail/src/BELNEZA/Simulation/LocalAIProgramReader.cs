namespace BELNEZA.Simulation
{
	/// <summary>Whether the AI programs are read from a local JSON file, as the debug launcher chose.</summary>
	public static class LocalAIProgramReader
	{
		public static bool ReadLocalJSON;
	}
}
