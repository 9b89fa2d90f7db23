namespace BELNEZA
{
	/// <summary>
	/// An item that the editor-style GUIUtils lists can draw.
	/// </summary>
	public interface IRenderable
	{
	}
}
