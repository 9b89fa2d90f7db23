public partial class LocalizationManager
{
	/// <summary>The languages the debug launcher offers: those the game has text for.</summary>
	public static readonly string[] language_abbr = { "en" };
}
