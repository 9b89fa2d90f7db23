// Stand-in for the Unity engine's layout group padding and grid start corner: kept, laying nothing out.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;
	}
}

namespace UnityEngine.UI
{
	public abstract partial class LayoutGroup
	{
		public RectOffset padding = new RectOffset();
	}

	public partial class GridLayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }

		public Corner startCorner;
	}
}
