/*
 * Places a tooltip prefab on the canvas at a world-space target and closes it on the next tap,
 * drag or Escape. The show methods add the tooltip to a layer and convert the target to UI
 * coordinates. When YOffset is positive, they flip the pivot and arrow so the tooltip sits above
 * the target. They then clamp the tooltip inside the view and shift the arrow back toward the
 * target. CURRENT_TOOLTIP holds the tooltip that ShowTooltip and ShowStatsTooltip replace and that
 * Update and HideStatsTooltip remove.
 */
using AssetPackage;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	public class GlobalTooltipController : UIMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _Text = null;
		[SerializeField]
		private RectTransform _Arrow = null;

		public bool CloseOnTap = true;

		private RectTransform _rectTransform;
		public RectTransform RectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}
				return _rectTransform;
			}
		}

		/// <summary>
		/// Vertical offset added to the tooltip's target position; a positive
		/// value places the tooltip above the target.
		/// </summary>
		internal float YOffset;

		public static GlobalTooltipController CURRENT_TOOLTIP;

		public void Init(string text)
		{
			SetText(text);
		}

		protected void SetText(string text)
		{
			if (_Text != null)
			{
				_Text.text = text;
			}
		}

		protected void Update()
		{
			// A tooltip with CloseOnTap off has to be closed by code.
			if (!CloseOnTap)
			{
				return;
			}

			bool pressed = false;

			// Only the first touch is read: moving at least one unit on either axis, or lifting
			// the finger, hides. Every tooltip's Update hides CURRENT_TOOLTIP, which may not be
			// this tooltip.
			if (UnityEngine.Input.touchCount > 0)
			{
				if (UnityEngine.Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					if (Mathf.Abs(UnityEngine.Input.GetTouch(0).deltaPosition.x) >= 1 ||
						    Mathf.Abs(UnityEngine.Input.GetTouch(0).deltaPosition.y) >= 1)
					{
						pressed = true;
					}
				}

				if (UnityEngine.Input.GetTouch(0).phase == TouchPhase.Ended || pressed)
				{
					HideStatsTooltip();
				}
			}
			else
			if (UnityEngine.Input.GetMouseButtonUp(0) || UnityEngine.Input.GetKeyUp(KeyCode.Escape))
			{
				HideStatsTooltip();
			}
		}

		/// <summary>
		/// Leaves CURRENT_TOOLTIP unchanged, so later ShowTooltip calls do not replace this
		/// tooltip; close it with CloseTooltip.
		/// </summary>
		public static void ShowStaticTooltip(GlobalTooltipController tooltip, Vector3 targetPosition, UILayer uiLayer = UILayer.DIALOGUE)
		{
			InternalShowTooltip(tooltip, targetPosition, uiLayer);
		}

		public static void CloseTooltip(GlobalTooltipController tooltip)
		{
			WindowsManager.RemoveFromCanvas(tooltip.gameObject);
		}

		public static void ShowTooltip(GlobalTooltipController tooltip, Vector3 targetPosition, UILayer uiLayer = UILayer.DIALOGUE)
		{
			if (CURRENT_TOOLTIP != null)
			{
				HideStatsTooltip();
			}

			InternalShowTooltip(tooltip, targetPosition, uiLayer);
			CURRENT_TOOLTIP = tooltip;
		}

		public static void ShowStatsTooltip(GlobalTooltipController tooltip, Vector3 targetPosition, UILayer uiLayer = UILayer.DIALOGUE)
		{
			if (CURRENT_TOOLTIP != null)
			{
				HideStatsTooltip();
			}

			InternalShowTooltip(tooltip, targetPosition, uiLayer);
			CURRENT_TOOLTIP = tooltip;
		}

		private static void InternalShowTooltip(GlobalTooltipController tooltip, Vector3 targetPosition, UILayer uiLayer = UILayer.DIALOGUE)
		{
			if (tooltip == null)
			{
				return;
			}

			WindowsManager.AddToCanvas(tooltip.gameObject, uiLayer);
			Vector2 target = WindowsManager.ScreenPointToUIRect(WindowsManager.WorldToUIScreen(targetPosition));
			target.y += tooltip.YOffset;

			// The pivot moves to the bottom edge so the box grows upward from the target, and the
			// arrow's y is mirrored onto a bottom anchor.
			if (tooltip.YOffset > 0)
			{
				tooltip.RectTransform.pivot = new Vector2(.5f, 0f);
				if (tooltip._Arrow != null)
				{
					tooltip._Arrow.anchoredPosition = new Vector2(tooltip._Arrow.anchoredPosition.x, -tooltip._Arrow.anchoredPosition.y);
					tooltip._Arrow.anchorMin = new Vector2(.5f, 0f);
					tooltip._Arrow.anchorMax = new Vector2(.5f, 0f);
					tooltip._Arrow.localScale = Vector3.one;
				}
			}

			tooltip.RectTransform.anchoredPosition = ClampTargetPosition(target, tooltip.RectTransform);

			if (tooltip._Arrow != null)
			{
				// Clamping can slide the box sideways, so the arrow moves back by the same amount
				// to keep pointing at the target: a target x of 500 clamped to 440 moves the arrow
				// 60 to the right.
				float xOffset = target.x - tooltip.RectTransform.anchoredPosition.x;
				Vector2 localPos = tooltip._Arrow.anchoredPosition;
				localPos.x += xOffset;
				tooltip._Arrow.anchoredPosition = localPos;
			}
		}

		public static void HideStatsTooltip()
		{
			if (CURRENT_TOOLTIP != null)
			{
				WindowsManager.RemoveFromCanvas(CURRENT_TOOLTIP.gameObject);
				CURRENT_TOOLTIP = null;
			}
		}

		private static Vector2 ClampTargetPosition(Vector2 targetPosition, RectTransform rectTransform)
		{
			float halfDivider = .5f; // callout handle
			Vector2 newTarget = Vector2.zero;
			Vector2 calloutSize = rectTransform.sizeDelta;
			Vector2 windowSize = WindowsManager.Instance.ViewSize;

			// Each side is the view's half-extent minus half the tooltip size: a view 1080 wide
			// with a tooltip 200 wide allows x from -440 to 440.
			Vector4 windowSides = new Vector4(-(windowSize.x * halfDivider), windowSize.y * halfDivider, windowSize.x * halfDivider, -(windowSize.y * halfDivider));
			Vector4 windowSidesWithOffset = new Vector4(windowSides.x + calloutSize.x * halfDivider, windowSides.y - calloutSize.y * halfDivider, windowSides.z - calloutSize.x * halfDivider, windowSides.w + calloutSize.y * halfDivider);

			// clamp X & Y axes so nothing gets out of bounds
			newTarget = targetPosition;
			newTarget.x = Mathf.Clamp(newTarget.x, windowSidesWithOffset.x, windowSidesWithOffset.z);
			newTarget.y = Mathf.Clamp(newTarget.y, windowSidesWithOffset.w, windowSidesWithOffset.y);

			return newTarget;
		}
	}
}
