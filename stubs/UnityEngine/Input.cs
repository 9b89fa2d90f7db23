// Stand-in for the Unity engine's Input and TouchScreenKeyboard: no device here; a tap of
// Headless.Pointer.Click is the touch (and the mouse button) down in the next frame, and
// Headless.Pointer.Back the back key (Escape) up in the next frame; the keyboard opened by the game
// is filled by Headless.Pointer.Type.
namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	public static class Input
	{
		/// <summary>The frame in which the last tap is down, and the one in which the back key comes up.</summary>
		internal static int tapFrame = -1, backFrame = -1;

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount
		{
			get { return Time.frameCount == tapFrame ? 1 : 0; }
		}

		public static Touch GetTouch(int index)
		{
			if (index >= touchCount) throw new UnityException("Index out of bounds.");
			return new Touch { phase = TouchPhase.Began };
		}

		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Escape && Time.frameCount == backFrame; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == tapFrame; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public enum TouchScreenKeyboardType { Default = 0 }

	public class TouchScreenKeyboard
	{
		/// <summary>The keyboard last opened and not yet done.</summary>
		internal static TouchScreenKeyboard open;

		/// <summary>Set by Headless.Pointer.Type: done comes a frame after the text, as after typing.</summary>
		internal int doneAfterFrame = int.MaxValue;

		public string text { get; set; }
		public bool wasCanceled { get; internal set; }

		public bool done
		{
			get { return Time.frameCount > doneAfterFrame; }
		}

		public bool active
		{
			get { return open == this; }
			set { if (!value && open == this) open = null; }
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline)
		{
			return open = new TouchScreenKeyboard { text = text };
		}
	}
}
