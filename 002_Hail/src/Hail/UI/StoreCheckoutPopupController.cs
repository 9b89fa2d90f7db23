/*
 * Shows a confirmation popup for a single store product. Init looks up the product's view data,
 * fills the texts and price button through the overridable SetView, then passes the same config to
 * every serialized decorator. The buy handler locks the top bar, disables the button and hands
 * control to the callback given to Init. A separate handler opens a locale-specific probability
 * page next to the game data address.
 */
namespace Hail.UI {
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using TMPro;
	using BELNEZA.Keystone.UI;
	using global::UI;

	//-----------------------------------------------------
	
	public class StoreCheckoutPopupController : WindowController {

		[SerializeField] protected PopupTopBarContainer _TopBarContainer;
		[SerializeField] protected TextMeshProUGUI _TitleText;
		[SerializeField] protected TextMeshProUGUI _DescriptionText;
		[SerializeField] protected ButtonBaseController _Button;
		[SerializeField] private List<StoreDecorator> _Decorators;

		protected Action _buyCallback;
		
		//-------------------------------------------------
		
		public void Init(StoreProduct product, Action buyCallback) {
			_buyCallback = buyCallback;
			
			DecoratorConfig decoratorConfig = new DecoratorConfig();
			decoratorConfig.ProductView = StoreProductView.GetStoreProductViewForKey(product.ViewId);
			
			SetView(product, decoratorConfig);
			SetDecorators(decoratorConfig);

			if (_TopBarContainer != null)
			{
				_TopBarContainer.LockUpdates(true);
			}
		}
		
		//--------------------------------------------------
		
		protected virtual void SetView(StoreProduct product, DecoratorConfig config) {
			// When no view exists for the ViewId, the null-conditional yields null, and
			// string.Format fills that slot with an empty string.
			_TitleText.Text(string.Format(LocalizationProvider.Localize("ID_STORE_CHECKOUT_TITLE_FORMAT"), config.ProductView?.NameLoc));
			_DescriptionText.Text(string.Format(LocalizationProvider.Localize("ID_STORE_CHECKOUT_DESC_FORMAT"), config.ProductView?.DescLoc));
			
			_Button.SetText(StoreUtilities.FormatPrice(product));
			_Button.SetTextMaterial(StoreUtilities.GetPriceMaterialStyle(product));
		}
		
		//--------------------------------------------------
		
		private void SetDecorators(DecoratorConfig config) {
			int decorators = _Decorators.Count;
			for (int i = 0; i < decorators; i++) {
				_Decorators[i].ConfigView(config);
			}
		}
		
		//--------------------------------------------------
		
		public void OnClickShowProbabilities() {
			string url = BELNEZA.Client.GamedataManager.Instance.gdUrl;
			string locale = LocalizationManager.Locale;
			// The game data URL is cut after its last '/'. For example, a base of a/b/data with
			// locale en yields a/b/probability_loc_en.html.
			string path = url.Substring(0, url.LastIndexOf('/')) + "/probability_loc_" + locale + ".html";
			Application.OpenURL(path);
		}
		
		//--------------------------------------------------
		
		public virtual void OnClickBuy() {
			if (_TopBarContainer != null)
			{
				_TopBarContainer.LockUpdates(true);
			}
			// Disabling the button before the callback stops a second tap from starting another
			// purchase from this popup.
			_Button.Interactable = false;
			if (_buyCallback != null) {
				_buyCallback();
			}
		}		
	}
}
