// Stand-in for the Unity engine's Image fill origin (which edge a filled image grows from).
namespace UnityEngine.UI
{
	public partial class Image
	{
		public int fillOrigin;
	}
}
