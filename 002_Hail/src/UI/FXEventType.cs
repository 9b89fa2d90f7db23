/*
 * Button down and up event kinds for effects, and one flying type, NONE.
 */
namespace UI
{
	public enum FXEventType
	{
		BUTTON_DOWN,
		BUTTON_UP
	}

	public enum FXFlyingType
	{
		NONE
	}
}
