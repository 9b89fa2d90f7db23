// Stand-in for the Unity engine's input module: a tap or typed text sent to a named object, as the
// event system would send it to what a touch hits.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
	public static class Pointer
	{
		/// <summary>A tap: enter, down, up, click and exit reach the object's handlers (the nearest up its
		/// parents for down and click) as a touch would, and Input reports it down in the next frame.
		/// Nothing happens on an inactive object or under a CanvasGroup that blocks no raycasts; tells
		/// whether a handler got the tap, made at the given screen position.</summary>
		public static bool Click(GameObject target, Vector2 position = default(Vector2))
		{
			if (target == null || !target.activeInHierarchy || !Reachable(target)) return false;
			Input.tapFrame = Time.frameCount + 1;
			PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = position };
			for (Transform t = target.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
			GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			pressed = pressed ?? clickHandler;
			ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
			if (clickHandler != null && clickHandler == pressed) ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
			for (Transform t = target.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
			return pressed != null;
		}

		/// <summary>The device's back key, pressed and let go: it is up in the next frame.</summary>
		public static void Back()
		{
			Input.backFrame = Time.frameCount + 1;
		}

		/// <summary>Typing into the object: an input field takes the text and ends editing; anything
		/// else is tapped, and a keyboard that the tap opened gets the text and is done.</summary>
		public static bool Type(GameObject target, string text)
		{
			if (target == null || !target.activeInHierarchy) return false;
			InputField field = target.GetComponent<InputField>();
			TMPro.TMP_InputField tmpField = target.GetComponent<TMPro.TMP_InputField>();
			if (field != null && field.IsActive() && field.IsInteractable())
			{
				field.ActivateInputField();
				field.text = text;
				field.EndEdit();
				return true;
			}
			if (tmpField != null && tmpField.IsActive() && tmpField.IsInteractable())
			{
				tmpField.text = text;
				tmpField.EndEdit();
				return true;
			}
			// A keyboard typed into before is done first, and the game sees it, as the player's done key closes it before the next tap.
			TouchScreenKeyboard typed = TouchScreenKeyboard.open;
			while (typed != null && typed.doneAfterFrame != int.MaxValue && !typed.done) PlayerLoop.Frame();
			TouchScreenKeyboard.open = null;
			Click(target);
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.open;
			if (keyboard == null) return false;
			keyboard.text = text;
			keyboard.doneAfterFrame = Time.frameCount + 1;
			return true;
		}

		private static bool Reachable(GameObject target)
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}
	}
}
