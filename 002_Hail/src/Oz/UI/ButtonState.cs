namespace Oz.UI
{
	/// <summary>
	/// This is not BELNEZA.Keystone.UI.ButtonState. Members with the same name have different
	/// numbers there.
	/// </summary>
	public enum ButtonState
	{
		NONE		= 0,
		IDLE		= 1,
		DISABLED	= 2,
		OFF			= 3,
		GLOW		= 4,
		SELECTED	= 5
	}
}
