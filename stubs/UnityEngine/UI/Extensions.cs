// Stand-in for the Unity UI Extensions package's UI_ScrollRectOcclusion (UnityEngine.UI.Extensions).
namespace UnityEngine.UI.Extensions
{
	/// <summary>Occlusion only spares drawing the items a ScrollRect scrolls out of view; with
	/// nothing drawn here it has nothing to spare.</summary>
	public class UI_ScrollRectOcclusion : MonoBehaviour
	{
		public void Init()
		{
		}
	}
}
