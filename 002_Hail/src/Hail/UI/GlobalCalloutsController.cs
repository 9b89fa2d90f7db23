using BELNEZA.Client;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Static helpers for text callouts; at most one non-multiple callout is kept as
	/// CurrentCallout.
	/// </summary>
	public class GlobalCalloutsController
	{
		/// <summary>
		/// PresetPosition that are used in callouts functions
		/// </summary>
		public enum PresetPosition
		{
			TOP,
			MIDDLE,
			BOTTOM
		}

		public static BaseCalloutController CurrentCallout = null;

		/// <summary>
		/// Shows a callout in the center of the screen
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		/// <returns></returns>
		public static void ShowCallout(string calloutText, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			// If the prefab fails to load, onComplete still runs so callers waiting on it are not
			// stuck.
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.Text = calloutText;
				callout.PlayAndClose(onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Shows a callout with a fixed position on the canvas
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="spawnPosition">local position in canvas where the callout should be spawned</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(string calloutText, Vector2 spawnPosition, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.Text = calloutText;
				// spawnPosition is in canvas-local units and is clamped so the whole callout stays
				// on screen.
				callout.RectTransform.anchoredPosition = ClampCalloutTargetPosition(spawnPosition, callout.RectTransform);
				callout.PlayAndClose(onComplete);
			}
			else if(onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Shows a callout at a world position transforming it to UI position
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="worldPos">position in the world where the callout should be spawned</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(string calloutText, Vector3 worldPos, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.Text = calloutText;
				// Sets world position directly instead of anchoredPosition, so no clamping is
				// applied here.
				callout.transform.position = worldPos;
				callout.PlayAndClose(onComplete);
			}
			else if(onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Shows an overlay callout in the screen with a specific color
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="color">Color to use for the callout text</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(string calloutText, Color color, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.Text = calloutText;
				callout.TextColor = color;
				callout.PlayAndClose(onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Shows a callout at a world position transforming it to UI position and changing the text color
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="color">Color to use for the callout text</param>
		/// <param name="worldPos">position in the world where the callout should be spawned</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(string calloutText, Color color, Vector3 worldPos, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.Text = calloutText;
				callout.TextColor = color;
				callout.transform.position = worldPos;
				callout.PlayAndClose(onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Shows a callout with a fixed position on the canvas and changing the text color
		/// </summary>
		/// <param name="calloutText">Text to display</param>
		/// <param name="spawnPosition">local position in canvas where the callout should be spawned</param>
		/// <param name="color">Color to use for the callout text</param>
		/// <param name="prefabPath"></param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(string calloutText, Color color, Vector2 spawnPosition, string prefabPath = "Hail/0.0_Global/HudTextCallout", System.Action onComplete = null)
		{
			BaseCalloutController callout = OpenCallout(prefabPath);
			if (callout != null)
			{
				callout.TextColor = color;
				callout.Text = calloutText;
				callout.RectTransform.anchoredPosition = ClampCalloutTargetPosition(spawnPosition, callout.RectTransform);
				callout.PlayAndClose(onComplete);
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Opens the callout and sets it as current callout makingthe previous current callout force close
		/// </summary>
		/// <param name="prefabPath">Path to the callout prefab</param>
		/// <typeparam name="T">Type of Callout Controller</typeparam>
		/// <returns>The callout instance</returns>
		public static T OpenCallout<T>(string prefabPath) where T : BaseCalloutController
		{
			return OpenCallout(prefabPath) as T;
		}

		/// <summary>
		/// Shows a specific callout
		/// </summary>
		/// <param name="callout">Callout instance</param>
		/// <param name="onComplete"></param>
		public static void ShowCallout(BaseCalloutController callout, System.Action onComplete = null)
		{
			if (callout != null)
			{
				// Another callout is force-completed only when neither it nor the new one allows
				// multiples.
				if (CurrentCallout != null && CurrentCallout != callout && !CurrentCallout._AllowMultiple && !callout._AllowMultiple)
				{
					CurrentCallout.ForceComplete();
				}
				CurrentCallout = callout;

				callout.PlayAndClose(onComplete);
			}
			else if(onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Internal open function
		/// </summary>
		/// <param name="prefabPath"></param>
		/// <returns>The BaseCalloutController if it exists</returns>
		private static BaseCalloutController OpenCallout(string prefabPath)
		{
			// Each call instantiates a new prefab; CurrentCallout only tracks the latest one.
			var prefab = UIPrefabsManager.Load(prefabPath, false, true);
			if (prefab != null)
			{
				WindowsManager.AddToCanvas(prefab, UILayer.DIALOGUE);
				var callout = prefab.GetComponent<BaseCalloutController>();

				// Dont force close the current callout if it allows multiple callouts
				if (CurrentCallout != null && !CurrentCallout._AllowMultiple)
				{
					CurrentCallout.ForceComplete();
				}
				CurrentCallout = callout;

				return callout;
			}
			return null;
		}

		/// <summary>
		/// Calculates a new position for the callout's too big to fit inside the window
		/// </summary>
		/// <param name="targetPosition">same start position param of StartCallout</param>
		/// <param name="calloutTransform">callout data</param>
		/// <returns>clamped position to fit the callout inside the screen</returns>
		private static Vector2 ClampCalloutTargetPosition(Vector2 targetPosition, RectTransform calloutTransform)
		{
			float halfDivider = .5f; // callout handle
			Vector2 newTarget = Vector2.zero;
			Vector2 calloutSize = calloutTransform.sizeDelta;
			Vector2 windowSize = WindowsManager.Instance.ViewSize;

			Vector4 windowSides = new Vector4(-(windowSize.x * halfDivider), windowSize.y * halfDivider, windowSize.x * halfDivider, -(windowSize.y * halfDivider));
			Vector4 windowSidesWithOffset = new Vector4(windowSides.x + calloutSize.x * halfDivider, windowSides.y - calloutSize.y * halfDivider, windowSides.z - calloutSize.x * halfDivider, windowSides.w + calloutSize.y * halfDivider);

			// clamp X & Y axes so nothing gets out of bounds
			newTarget = targetPosition;
			newTarget.x = Mathf.Clamp(newTarget.x, windowSidesWithOffset.x, windowSidesWithOffset.z);
			newTarget.y = Mathf.Clamp(newTarget.y, windowSidesWithOffset.w, windowSidesWithOffset.y);

			return newTarget;
		}

		/// <summary>
		/// TOP and BOTTOM sit a quarter of the view height from the centre; MIDDLE and any other
		/// value return the centre.
		/// </summary>
		public static Vector2 GetPresetPosition(PresetPosition pos)
		{
			switch (pos)
			{
				case PresetPosition.TOP: return new Vector2(0, WindowsManager.Instance.ViewSize.y * .25f);
				case PresetPosition.BOTTOM: return new Vector2(0, -(WindowsManager.Instance.ViewSize.y * .25f));
			}

			return Vector2.zero;
		}
	}
}
