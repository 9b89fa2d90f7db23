/*
 * Caret position choices, with None at 0, then Left and Right.
 */
namespace TMPro
{
	public enum CaretPosition
	{
		None,
		Left,
		Right
	}
}
