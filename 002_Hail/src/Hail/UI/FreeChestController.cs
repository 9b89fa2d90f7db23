/*
 * Drives the free chest button from the first product in the FREE_CHEST category. Refresh picks
 * between two views: a cooldown view whose timer calls Refresh again on expiry, and a ready view
 * that lights one chest icon per available token. A click buys the chest. Once the used count
 * reaches a gamedata limit, it first offers an upgrade popup whose accept path upgrades and then
 * buys with the upgrade chest id. A successful purchase opens the treasure reveal window and calls
 * Refresh.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Presenter;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using UI;
using UnityEngine;
using UnityEngine.UI;

using Newtonsoft.Json;

namespace Hail.UI
{
	public class FreeChestController : BELNEZA.Keystone.UI.UIMonoBehaviour
	{	
		private const string ANIM_COOLDOWN = "BtnFreeChestCooldown";
		private const string ANIM_CHESTS_READY_PREFIX = "BtnFreeChestOpen0";

		[SerializeField] private TimerWidgetController _TimerController;
		[SerializeField] private GameObject _OpenText;
		[SerializeField] private Animation _ChestsAnim;
		[SerializeField] private List<Image> _ChestImages;
		
		/// <summary>
		/// Chest id handed to the reveal window. It is set only after a successful upgrade and
		/// cleared at the start of each click.
		/// </summary>
		private string _chestId = string.Empty;
		private Product _freeChest;

		private OpenGlobalTooltipComponent _tooltipComponent;

		private void Start() {
			_tooltipComponent = GetComponent<OpenGlobalTooltipComponent>();
			Refresh();
		}
		
		public void Refresh() {
			if (ProductsManager.Instance == null) { return; }
			List<Product> freeChest = ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.FREE_CHEST);

			if (freeChest == null || (freeChest != null && freeChest.Count <= 0)) {
				// we should never go WITHOUT a free chest, if we do, then we won't refresh properly until we come back to main
				// so show cooldown
				if (_ChestsAnim != null) { _ChestsAnim.Play(ANIM_COOLDOWN); }
				return;
			}
			_freeChest = freeChest[0];
			bool countdown = false;

			// Without token data there is nothing to count, so show the cooldown state.
			if (_freeChest.Tokens == null) {
				if (_ChestsAnim != null) { _ChestsAnim.Play(ANIM_COOLDOWN); }
				return;
			}
			if (_freeChest.Tokens != null && _freeChest.Tokens.ExpiresAt > ClientManager.Instance.GetUTCTime()) {
				// on cooldown
				if (_TimerController != null) {
					_TimerController.gameObject.SetActive(true);
					// The timer calls Refresh on expiry, so the button switches to the ready view
					// without outside help.
					_TimerController.Init(_freeChest.Tokens.ExpiresAt, Refresh, string.Empty);
				}
				if (_OpenText != null) { _OpenText.gameObject.SetActive(false); }
				if (_ChestsAnim != null) { _ChestsAnim.Play(ANIM_COOLDOWN); }

				// In cooldown every icon shows the off sprite, and icons at or beyond
				// MaxFreeTokens are hidden.
				for (int i = 0; i < _ChestImages.Count; i++) {
					if (_ChestImages[i] == null) { continue; }
					_ChestImages[i].sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/PVP/pf_icon_free_chest_off");
					if (i < _freeChest.Tokens.MaxFreeTokens) {
						_ChestImages[i].gameObject.SetActive(true);
					}
					else {
						_ChestImages[i].gameObject.SetActive(false);
					}
				}
			}
			else {
				// CHEST IS READY

				// bug handling, if total is 0, let the player open a chest
				if (_freeChest.Tokens.Total <= 0) {
					_freeChest.Tokens.Count = 1;
				}
				
				if (_TimerController != null) { _TimerController.gameObject.SetActive(false); }
				if (_OpenText != null) { _OpenText.gameObject.SetActive(true); }
				if (_ChestsAnim != null) {
					// The clip name carries the token total: a Total of 2 plays
					// BtnFreeChestOpen02.
					_ChestsAnim.Play(ANIM_CHESTS_READY_PREFIX + _freeChest.Tokens.Total);
				}

				// With MaxFreeTokens 3 and Total 2, icons 0 and 1 show on and icon 2 shows off;
				// any further icons are hidden.
				for (int i = 0; i < _ChestImages.Count; i++) {
					if (_ChestImages[i] == null) { continue; }
					if (i < _freeChest.Tokens.Total) {
						_ChestImages[i].sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/PVP/pf_icon_free_chest_on");
					}
					else {
						_ChestImages[i].sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/PVP/pf_icon_free_chest_off");
					}
					if (i < _freeChest.Tokens.MaxFreeTokens) {
						_ChestImages[i].gameObject.SetActive(true);
					}
					else {
						_ChestImages[i].gameObject.SetActive(false);
					}
				}
				countdown = true;
			}

			// countdown is true only in the ready view, so the tooltip is active during cooldown
			// and off when a chest can be opened. The early returns leave the tooltip as it was.
			if (_tooltipComponent != null) {
				_tooltipComponent.ToggleActive(!countdown);
			}
		}

		public void OnClick() {
			// make sure our player has some chests available!
			if (_freeChest != null && _freeChest.Tokens != null && _freeChest.Tokens.Total <= 0) {
				return;
			}

			// Cleared so an id from an earlier upgrade does not carry into a plain purchase.
			_chestId = string.Empty;
			// The limit defaults to 3 when the constant is missing. At or above it, the upgrade
			// offer appears before buying.
			var upgradeMax = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("fyber_upgrade_total_used_count", 3);

			if (_freeChest != null && _freeChest.Tokens != null && _freeChest.Tokens.TotalUsedCount >= upgradeMax) {
				FreeChestUpgradePopupController upgradePopup = WindowsManager.Open<FreeChestUpgradePopupController>("Hail/2.0_MainHub/2.2.1.1_FreeChestUpgrade");
				// Accept upgrades first and buys with the upgrade chest id only if the upgrade
				// succeeds; the popup closes on both outcomes. Deny buys the plain chest.
				upgradePopup.Init(() => {
					CallUpgradeFreeChest((error) => {
						if (error != null) {
							upgradePopup.Close();
						}
						else {
							_chestId = GamedataProvider.Gamedata.Constants.GetStringConstant("fyber_upgrade_product");
							CallBuyProduct();
							upgradePopup.Close();
						}
					});
				}, CallBuyProduct);
			}
			else {
				CallBuyProduct();
			}
		}

		/// <summary>
		/// Wraps the upgrade request in a server loading view and passes on only the error. The
		/// returned drops are not used here.
		/// </summary>
		private void CallUpgradeFreeChest(System.Action<ResponseError> callback) {
			WindowsManager.ShowLoading(LoadingViewType.SERVER);
			ProductsManager.Instance.RequestFreeChestUpgrade((responseError, productDropWrapper) => {
				WindowsManager.HideLoading(LoadingViewType.SERVER);
				if (callback != null) {
					callback(responseError);
				}
			});
		}

		private void CallBuyProduct() {
			WindowsManager.ShowLoading(LoadingViewType.SERVER);
			// On error, the loading view is hidden and nothing else happens, so the button keeps
			// its current state.
			ProductsManager.Instance.BuyProduct(_freeChest, (ResponseError err, ProductDropWrapper res) => {
				WindowsManager.HideLoading(LoadingViewType.SERVER);
				if (err != null) {
					return;
				}

				List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();
				for(int i = 0; i < res.Drops.Count; i++) {
					TreasureRevealController.TreasureConfig config = new TreasureRevealController.TreasureConfig(res.Drops[i]);
					treasures.Add(config);
				}

				TreasureRevealController.TreasureRevealConfig revealConfig = new TreasureRevealController.TreasureRevealConfig();
				revealConfig.Treasures = treasures;
				revealConfig.SortTreasures = true;
				if (!string.IsNullOrEmpty(_chestId)) {
					revealConfig.ChestId = _chestId;
				}
				
				TreasureRevealController treasureRevealController = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening");
				treasureRevealController.Init (revealConfig);
				// Refreshing after the purchase moves the button to the new token state.
				Refresh();
			});
		}
	}
}
