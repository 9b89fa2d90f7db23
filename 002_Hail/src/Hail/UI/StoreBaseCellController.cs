/*
 * Fills a store cell from a StoreProduct. Init picks a state from IAP availability and product
 * availability, styles the button, configures the decorators, derives background and layout ids,
 * loads the prefabs for them, then sets the price and bonus label. The last ViewConfig is kept so
 * later Init calls replace only the prefabs whose id changed. While enabled the cell listens for
 * PRODUCT_REACHED_MAX_STACK and re-runs Init as MaxStack when the id is its own. OnClick buys in
 * Idle and shows a not-available callout otherwise.
 */
namespace Hail.UI
{
	using System;
	using System.Collections.Generic;
	using BELNEZA.Client;
	using static BELNEZA.Client.Consumables;
	using BELNEZA.Client.Utility;
    using BELNEZA.Events;
	using BELNEZA.Keystone.UI;
    using UnityEngine;

	public class StoreBaseCellController : UIMonoBehaviour, IDecoratable
    {
		public class ViewConfig
		{
			public string			bgId = string.Empty;
			public string			layoutId = string.Empty;
		};

		/// <summary>
		/// Inactive and Locked give the same disabled button and the same "inactive" background;
		/// only Idle allows buying.
		/// </summary>
		public enum State
		{
			Idle = 0,
			Inactive,
			Locked
		}
        [SerializeField] private Transform _BackgroundContainer;
		[SerializeField] protected Transform _LayoutContainer;
		[SerializeField] protected StorePriceController _PriceController;
		[SerializeField] protected StoreBonusLabelController _StoreBonusLabel;
		[SerializeField] private List<StoreDecorator> _Decorators;
		[SerializeField] protected ButtonBaseController _Button;

		private StoreProduct _storeProduct;
        private State _currentState;
		protected StoreProductView _productViewData;
		/// <summary>
		/// Null until the first Init completes; SetBackground and SetLayout read null as "nothing
		/// loaded yet" and otherwise compare ids with it.
		/// </summary>
		private ViewConfig _lastViewConfig;

		private void OnEnable()
		{
            GameEventsManager.Instance.RegisterListener("PRODUCT_REACHED_MAX_STACK", OnDeactivateProductWithId);
        }

		private void OnDisable()
		{
            GameEventsManager.Instance.UnregisterListener("PRODUCT_REACHED_MAX_STACK", OnDeactivateProductWithId);
        }

        /// <summary>
        /// Refreshes data after buying a product that is max stack
        /// </summary>
        private void OnDeactivateProductWithId(object idObj)
        {
			var id = (string)idObj;
			// Every cell gets the event, so only the cell whose product id matches refreshes.
			if (!string.IsNullOrEmpty(id) && id.Equals(_storeProduct.Id))
			{
				// Marking the product MaxStack makes the Init below choose Inactive, which
				// disables the button and switches the background to "inactive".
				_storeProduct.Active = StoreProductAvailability.MaxStack;
				Init(_storeProduct);
			}
		}

		public void Init(StoreProduct product)
		{
			_storeProduct = product;
            _productViewData = StoreProductView.GetStoreProductViewForKey(product.Id);

            var state = State.Idle;
            // An in-app-purchase product turns inactive when purchases are not available, even if
            // the product itself is Active.
            if (product.PriceType == Types.InAppPurchase && !InAppPurchaseManager.InAppPurchaseAvailable())
            {
                state = State.Inactive;
            }
            else if (product.Active != StoreProductAvailability.Active)
            {
                state = State.Inactive;
            }
            // SetState must run before GetBackgroundId, which reads _currentState to choose
            // between the view's background and "inactive".
            SetState(state);

            DecoratorConfig decoratorConfig = new DecoratorConfig();
            decoratorConfig.ProductView = _productViewData;
            decoratorConfig.Available = _storeProduct.Active;

            ViewConfig conf = new ViewConfig();
            conf.layoutId = GetLayoutId(product);
            conf.bgId = GetBackgroundId(product);

            SetDecorators(decoratorConfig);
            SetBackground(conf.bgId);
            SetLayout(conf.layoutId, product, decoratorConfig);
            SetPrice(product);
            SetBonusLabel(product);

			// Stored last so SetBackground and SetLayout above compared the new ids against the
			// previous Init.
			_lastViewConfig = conf;
		}

		private void SetState(State state)
		{
            switch (state)
            {
                case State.Idle:
                    if (_Button != null)
                    {
                        _Button.SetState(ButtonState.ACTIVE, true);
                    }
                    break;
                case State.Inactive:
                case State.Locked:
                    if (_Button != null)
                    {
                        _Button.SetState(ButtonState.DISABLED, true);
                    }
                    break;
            }

            if (_Button != null)
            {
                // The button stays interactable even when drawn disabled, so OnClick still runs
                // and can show the not-available callout.
                _Button.Interactable = true;
            }

			_currentState = state;
		}

		private void SetPrice(StoreProduct productConfig)
		{
			_PriceController.SetProduct(productConfig);
		}

		private void SetBonusLabel(StoreProduct productConfig)
		{
			if(_StoreBonusLabel != null)
			{
				if(_productViewData != null && _productViewData.BonusLabel != null && _productViewData.BonusLabel.Length > 0)
				{
					_StoreBonusLabel.gameObject.SetActive(true);
					_StoreBonusLabel.Set(_productViewData.BonusLabel);
				}
				else
				{
					_StoreBonusLabel.gameObject.SetActive(false);
				}
			}
		}

		private string GetBackgroundId(StoreProduct product)
		{
			// Examples: no view data gives "default"; Idle with a CellBackground gives that value;
			// Idle without one gives "default"; any other state gives "inactive".
			var ret = "default";

			if(_productViewData == null)
			{
				return ret;
			}

			if(_currentState == State.Idle)
			{
				if(_productViewData != null && !string.IsNullOrEmpty(_productViewData.CellBackground))
				{
					ret = _productViewData.CellBackground;
				}
				else
				{
					ret = "default";
				}
			}
			else
			{
				ret = "inactive";
			}

			return ret;
		}

		private void SetBackground(string bgId)
		{
			// On the first Init the prefab is added without clearing; later a new one is loaded
			// only when the id changed, so an equal id keeps the existing child.
			if(_lastViewConfig == null)
			{
				var background = UIPrefabsManager.Load("Hail/4.0_Store/CellBackgrounds/pf_store_cell_background_" + bgId);
				background.transform.SetParent(_BackgroundContainer, false);
			}
			else if(_lastViewConfig != null && !_lastViewConfig.bgId.Equals(bgId))
			{
				// Remove current children
				if (_BackgroundContainer != null && _BackgroundContainer.childCount > 0)
                {
                    // Only the first child is removed, so the container is expected to hold a
                    // single background.
                    Destroy(_BackgroundContainer.GetChild(0).gameObject);
                }

				var background = UIPrefabsManager.Load("Hail/4.0_Store/CellBackgrounds/pf_store_cell_background_" + bgId);
				background.transform.SetParent(_BackgroundContainer, false);
			}
		}

        private string GetLayoutId(StoreProduct productConfig)
		{
            if (_productViewData == null)
            {
                // Without view data the layout falls back to "currency", and the bundle check
                // below is skipped.
                return "currency";
            }

			var mainCType = _productViewData.ConsumableType;
			var ret = string.Empty;

			switch(mainCType)
			{
				case Types.Card: 
                    // A card product in the Cards section uses "card"; shown in any other section
                    // it uses "card_bundle".
                    ret = (productConfig.SectionType == StoreController.Section.Cards) ? "card" : "card_bundle";
					break;
				case Types.Chest: 
					ret = "chest";
					break;
				case Types.SoftCurrency: 
				case Types.HardCurrency:
					ret = "currency";
					break;
				default:
                    // For other types the section decides: the Chests section gives "chest",
                    // anything else "currency".
                    ret = (productConfig.SectionType == StoreController.Section.Chests) ? "chest" : "currency";
					break;
			}

            // More than one content entry on the product or on its view overrides the choice above
            // with "bundle".
            if ((productConfig.Contents != null && productConfig.Contents.Count > 1) ||
                (_productViewData.Contents != null && _productViewData.Contents.Count > 1))
            {
                ret = "bundle";
            }

			return ret;
		}

		/// <summary>
		/// Sets the layout items within the cell (bundle, card, chest, etc),
		/// Also sets the stats from the given StoreProduct
		/// </summary>
		protected virtual void SetLayout(string layoutId, StoreProduct productConfig, DecoratorConfig config)
		{
			StoreBaseCellLayout layout;
			
			if(_lastViewConfig == null)
			{
				var path = "Hail/4.0_Store/CellLayouts/pf_store_cell_layout_" + layoutId;
				layout = UIPrefabsManager.Load<StoreBaseCellLayout>(path);
				layout.transform.SetParent(_LayoutContainer, false);
			}
			else if(_lastViewConfig != null && !_lastViewConfig.layoutId.Equals(layoutId))
			{
				// Remove current children
				if (_LayoutContainer != null && _LayoutContainer.childCount > 0)
                {
                    Destroy(_LayoutContainer.GetChild(0).gameObject);
                }

				var path = "Hail/4.0_Store/CellLayouts/pf_store_cell_layout_" + layoutId;
				layout = UIPrefabsManager.Load<StoreBaseCellLayout>(path);
				layout.transform.SetParent(_LayoutContainer, false);
			}
			else
			{
				// Same id as last time: the existing layout is reused, read as the single child of
				// the container.
				layout = _LayoutContainer.GetChild(0).GetComponent<StoreBaseCellLayout>();
			}

			layout.SetDecorators(config);

            // Only the bundle layout gets nested items; other layouts only receive the decorator
            // config.
            var bundleLayout = layout as StoreBundleCellLayout;
            if (bundleLayout != null)
            {
                bundleLayout.SetBundleItems(config.ProductView, productConfig);
            }
		}

		public void OnClick()
		{
            if (_currentState == State.Idle)
            {
                if(_storeProduct != null && _storeProduct.BuyAction != null)
                {
                    _storeProduct.BuyAction(_storeProduct, transform.position);
                }
            }
            else
            {
                // The cell's world position is turned into a screen point and then a UI rect so
                // the callout appears over this cell.
                var uiRect = WindowsManager.ScreenPointToUIRect(WindowsManager.WorldToUIScreen(transform.position));
                GlobalCalloutsController.ShowCallout(
                    LocalizationProvider.Localize("ID_PURCHASE_NOT_AVAILABLE"),
                    uiRect,
                    "Hail/0.0_Global/HudTextCallout"
                );
            }
		}

		public void SetDecorators(DecoratorConfig config)
		{
			for (int i = 0; i < Decorators.Count; i++)
			{
				// Null entries in the serialized list are skipped.
				if (Decorators[i] != null)
				{
					Decorators[i].ConfigView(config);
				}
			}
		}

        public List<StoreDecorator> Decorators
        {
            get { return _Decorators; }
        }
	}
}
