// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle): it keeps the
// colour and styles set on it and draws nothing.
namespace UnityEngine
{
	public sealed class GUIStyleState
	{
		public Texture2D background;
	}

	public sealed partial class GUIStyle
	{
		public GUIStyle(string styleName)
		{
		}

		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public sealed partial class GUISkin
	{
		public GUIStyle label = new GUIStyle("label");
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();
	}

	public static partial class GUILayout
	{
		/// <summary>
		/// These calls do nothing, and Width and Height ignore their value. Unity's lay out and
		/// draw controls and work only inside OnGUI.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
