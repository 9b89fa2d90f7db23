// Stand-in for the Unity engine's immediate-mode GUI, what the debug launcher calls: areas, buttons,
// text fields and scroll views that draw nothing. A click (Headless.GUIEvents.Click) runs the GUI
// pass of the active scripts, and the button with that text answers true in it; Buttons runs it to
// list the buttons drawn.
using UnityEngine.Headless;

namespace UnityEngine
{
	public sealed partial class GUIStyle
	{
		public TextAnchor alignment;
	}

	public sealed partial class GUISkin
	{
		public GUIStyle button = new GUIStyle("button");
		public GUIStyle textField = new GUIStyle("textfield");
	}

	public static partial class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void FlexibleSpace() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUIEvents.drawn?.Add(text);
			if (GUIEvents.pendingClick != text) return false;
			GUIEvents.pendingClick = null;
			return true;
		}
	}
}

namespace UnityEngine.Headless
{
	public static class GUIEvents
	{
		internal static string pendingClick;
		internal static System.Collections.Generic.List<string> drawn;

		/// <summary>Clicks the GUI button with this text; tells whether a script's button took it.</summary>
		public static bool Click(string text)
		{
			pendingClick = text;
			Pass();
			bool taken = pendingClick == null;
			pendingClick = null;
			return taken;
		}

		/// <summary>The texts of the GUI buttons that the active scripts draw, in their order.</summary>
		public static System.Collections.Generic.List<string> Buttons()
		{
			drawn = new System.Collections.Generic.List<string>();
			Pass();
			System.Collections.Generic.List<string> buttons = drawn;
			drawn = null;
			return buttons;
		}

		static void Pass()
		{
			foreach (Component c in Scene.Components())
			{
				if (pendingClick == null && drawn == null) break;
				if (c is MonoBehaviour mb && mb.isActiveAndEnabled && Lifecycle.HasMessage(mb, "OnGUI")) Lifecycle.Call(mb, "OnGUI");
			}
		}
	}
}
