/*
 * Embeds a copy of the global top bar in a popup and forwards currency, FX, input and update-lock
 * calls to it. Awake loads the top bar prefab, parents it here, gives it GoToStoreSection as its
 * store callback and applies the current update lock. Store navigation closes the enclosing window
 * and every open popup, then asks the overlay HUD to open the chosen section.
 */
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using TMPro;

namespace Hail.UI
{
	public class PopupTopBarContainer : MonoBehaviour 
	{
		private GlobalTopBarController _topBar;

		/// <summary>
		/// Kept in this field even while _topBar is absent, so Awake applies whatever lock state is
		/// set.
		/// </summary>
		private bool _updatesLocked;

		private void Awake()
		{
			if(_topBar == null)
			{
				GlobalTopBarController topBar = UIPrefabsManager.Load<GlobalTopBarController>("Hail/0.0_Global/GlobalTopBar");
				topBar.Init(GoToStoreSection);
				// worldPositionStays is false, so the bar keeps its prefab-local layout inside
				// this container.
				topBar.transform.SetParent(this.transform, false);
				topBar.LockStatUpdates(_updatesLocked);
				_topBar = topBar;
			}
		}

		public void GoToStoreSection(StoreController.Section section)
		{
			WindowController parent = this.GetComponentInParent<WindowController>();
			if(parent != null)
			{
				parent.Close();
			}
			// Closing the parent first, then any remaining popups, clears the popup layer before
			// the HUD switches to the store.
			if(WindowsManager.GetWindowCountForLayer(UILayer.POPUP) > 0)
			{
				WindowsManager.CloseAllOnLayer(UILayer.POPUP);
			}
			GlobalHudController m_hud = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY);
			m_hud.GoToStoreSection(section);
		}

		public void LockInput(bool lockInput)
		{
			if(_topBar != null)
			{
				// Turning off both interaction and raycast blocking makes the bar ignore input and
				// let clicks pass through.
				_topBar.CanvasGroup.interactable = !lockInput;
				_topBar.CanvasGroup.blocksRaycasts = !lockInput;
			}
		}

		public void ToggleStoreButtons(bool on)
		{
			if(_topBar != null)
			{
				_topBar.ToggleStoreButtons(on);
			}
		}

		public void UpdateSoftCurrency(bool animated = false, int difference = 0, System.Action onComplete = null)
		{
			if(_topBar != null)
			{
				GlobalTopBarController.UpdateSoftCurrency(_topBar, animated, difference, onComplete);
			}
		}

		public void UpdateHardCurrency(bool animated = false, int difference = 0, System.Action onComplete = null)
		{
			if(_topBar != null)
			{
				GlobalTopBarController.UpdateHardCurrency(_topBar, animated, difference, onComplete);
			}
		}

		public void PlayFlyFX(Vector3 origin, GlobalTopBarController.FXStatType type, System.Action onComplete = null)
		{
			if(_topBar != null)
			{
				_topBar.InternalPlayFlyFx(origin, type, onComplete);
			}
		}

		public void PlayCurrencyFlySequence(int value, Color calloutTextColor, Vector3 origin, GlobalTopBarController.FXStatType type, System.Action onComplete = null)
		{
			GlobalTopBarController.PlayCurrencyFlySequenceForTopBar(_topBar, value, calloutTextColor, origin, type, onComplete);
		}

		public void LockUpdates(bool locked, bool update = true)
		{
			_updatesLocked = locked;
			if(_topBar != null)
			{
				_topBar.LockStatUpdates(_updatesLocked);
				// Unlocking refreshes the bar values at once, unless update is false.
				if(!locked && update)
				{
					_topBar.UpdateBarValues();
				}
			}
		}
	}
}
