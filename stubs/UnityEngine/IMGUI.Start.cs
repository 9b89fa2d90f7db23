// Stand-in for the Unity engine's GUILayout sizing options (nothing is laid out headless).
namespace UnityEngine
{
	public static partial class GUILayout
	{
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
	}
}
