// Stand-in for Unity UI Extensions' UI_ScrollRectOcclusion (UnityEngine.UI.Extensions).
namespace UnityEngine.UI.Extensions
{
	/// <summary>The plug-in hides the items scrolled out of view so they are not drawn; nothing is drawn
	/// here, so every item stays as it is.</summary>
	public class UI_ScrollRectOcclusion : MonoBehaviour
	{
		public void Init()
		{
		}
	}
}
