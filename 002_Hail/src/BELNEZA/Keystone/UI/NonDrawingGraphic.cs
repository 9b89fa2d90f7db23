using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A graphic that draws nothing: an invisible area that still catches input when raycastTarget
	/// is on.
	/// </summary>
	public class NonDrawingGraphic : Graphic
	{
	}
}
