public partial class RenderProfileManager
{
	public enum GFXQualitySetting
	{
		SERVER
	}

	/// <summary>Where the graphics quality comes from; the debug launcher leaves it to the server.</summary>
	public static GFXQualitySetting gfxQualitySetting;
}
