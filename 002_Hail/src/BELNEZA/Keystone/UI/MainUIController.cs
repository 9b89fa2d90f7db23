/*
 * Parents UI windows under one transform per UILayer, reports per-layer child counts, and can
 * switch whole layers or the critical canvas on and off. Each frame it turns an Escape key release
 * into a BACK_BUTTON_PRESSED broadcast, unless the WindowsManager exists and reports blocked input
 * or a fade.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.UI;

namespace BELNEZA.Keystone.UI
{
	public class MainUIController : MonoBehaviour
	{
		public Transform BattleLayer;
		public Transform ScreenLayer;
		public Transform OverlayLayer;
		public Transform PopupLayer;
		public Transform DialogueLayer;
		public Transform LoadingLayer;
		public Transform CriticalLayer;
		public Canvas CriticalCanvas;
		public GraphicRaycaster CriticalRaycaster;

		void Awake()
		{

		}

		void Update () 
		{
			if(Input.GetKeyUp (KeyCode.Escape))
			{
				if(IgnoreBackButton())
				{
					return;
				}

				BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage( "BACK_BUTTON_PRESSED" );
			}   
		}

		public void AddToLayer(GameObject window, UILayer layer)
		{
			// SetParent with false keeps the window's local position, rotation and scale instead
			// of preserving its world placement; a layer value outside the listed cases leaves the
			// window where it is.
			switch(layer)
			{
			case UILayer.BATTLE:
				window.transform.SetParent(BattleLayer, false);
				break;
			case UILayer.SCREEN:
				window.transform.SetParent(ScreenLayer, false);
				break;
			case UILayer.OVERLAY:
				window.transform.SetParent(OverlayLayer, false);
				break;
			case UILayer.POPUP:
				window.transform.SetParent(PopupLayer, false);
				break;
			case UILayer.DIALOGUE:
				window.transform.SetParent(DialogueLayer, false);
				break;
			case UILayer.LOADING:
				window.transform.SetParent(LoadingLayer, false);
				break;
			case UILayer.CRITICAL:
				window.transform.SetParent(CriticalLayer, false);
				break;
			}
		}

		public int GetWindowCount(UILayer layer)
		{
			switch(layer)
			{
			case UILayer.BATTLE:
				return BattleLayer.childCount;
			case UILayer.SCREEN:
				return ScreenLayer.childCount;
			case UILayer.OVERLAY:
				return OverlayLayer.childCount;
			case UILayer.POPUP:
				// Example: a popup layer whose only child is one dimmer reports 0.
				return PopupLayer.childCount - 1; // -1 for dimmers
			case UILayer.DIALOGUE:
				return DialogueLayer.childCount;
			case UILayer.LOADING:
				return LoadingLayer.childCount;
			case UILayer.CRITICAL:
				return CriticalLayer.childCount;
			}

			// Reached for layer values not listed above, such as NUM_UILayer.
			return 0;
		}

		public void ForceToggleLayers(bool toggle, UILayer ignoreLayer)
		{
			// BATTLE, LOADING and CRITICAL are never touched here; of the other four, only the
			// ignored one keeps its current active state.
			if(ignoreLayer != UILayer.SCREEN)
			{
				ScreenLayer.gameObject.SetActive(toggle);
			}

			if(ignoreLayer != UILayer.OVERLAY)
			{
				OverlayLayer.gameObject.SetActive(toggle);
			}

			if(ignoreLayer != UILayer.POPUP)
			{
				PopupLayer.gameObject.SetActive(toggle);
			}

			if(ignoreLayer != UILayer.DIALOGUE)
			{
				DialogueLayer.gameObject.SetActive(toggle);
			}
		}

		public void ToggleCriticalComponents(bool on)
		{
			// Both rendering and raycasting are switched together, so a hidden critical canvas
			// also stops catching input.
			CriticalCanvas.enabled = on;
			CriticalRaycaster.enabled = on;
		}

		bool IgnoreBackButton()
		{
			return (WindowsManager.Instance != null) && (WindowsManager.Instance.BlockingInput || WindowsManager.Instance.Fading());
		}
	}
}
