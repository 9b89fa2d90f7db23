/*
 * Button states with explicit values 0 to 3, NONE being the default.
 */
namespace BELNEZA.Keystone.UI
{
	public enum ButtonState
	{
		NONE		= 0,
		ACTIVE		= 1,
		DISABLED	= 2,
		SELECTED	= 3
	}
}
