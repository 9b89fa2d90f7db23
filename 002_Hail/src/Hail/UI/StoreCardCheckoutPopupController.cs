/*
 * Card checkout popup built on StoreCheckoutPopupController that adds a buy-multiple button, a
 * cards-left count and the card stack animation. SetView reads the stock and bulk price from the
 * product's PrismShopItem, then either shows the sold-out state or sets both buttons' prices. Buy
 * clicks skip playing animations, lock the top bar and buttons, and call the callbacks given to
 * Init or Refresh. The Play methods then run the matching animation, and PlayBuyAll ends in the
 * sold-out state.
 */
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Client.Services;
using BELNEZA.Keystone.Analytics;
using BELNEZA.Keystone.Analytics.Types;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Keystone.Services;
using BELNEZA.Keystone;
using System;
using Hail.Datamodels;
using System.Linq;
using BELNEZA.Client.HTTP;
using BELNEZA.Keystone.Dynamics;
using BELNEZA.Log;

namespace Hail.UI
{
	public class StoreCardCheckoutPopupController : StoreCheckoutPopupController
	{
        [SerializeField]
        private ButtonBaseController _MultiButton;
        [SerializeField]
        private TextMeshProUGUI _MultiQuantityText;
        [SerializeField]
        private TextMeshProUGUI _CardsLeftAmount;
        [SerializeField]
        private StoreCardCheckoutAnimationController _CardAnimationGroup;
        [SerializeField]
        private GameObject _SoldOutObject;
        [SerializeField]
        private StoreCharacterCard _StoreCard;
        
        private string _cardID;
        private Action _buyMultipleCallback;

        /// <summary>
        /// Looked up through the ServiceLocator on every access rather than cached.
        /// </summary>
        private IUserStatProvider UserStatProvider { get { return ServiceLocator.Get<IUserStatProvider>(); } }

        /// <summary>
        /// Runs the two-argument Init with the single-buy callback, then keeps the multi-buy
        /// callback and card id for later clicks.
        /// </summary>
        public void Init(StoreProduct product, Action buyCallback, Action buyMultiCallback)
        {
            Init(product, buyCallback);
            _buyMultipleCallback = buyMultiCallback;
            _cardID = product.Id;
            
            DecoratorConfig config = new DecoratorConfig();
            config.ProductView = StoreProductView.GetStoreProductViewForKey(product.ViewId);
            _StoreCard.ConfigView(config);
        }

        /// <summary>
        /// Like Init, but only refreshes the existing card bar instead of building a new view
        /// config.
        /// </summary>
        public void Refresh(StoreProduct product, Action buyCallback, Action buyMultiCallback)
        {
            Init(product, buyCallback);
            _buyMultipleCallback = buyMultiCallback;
            _cardID = product.Id;
            _StoreCard.RefreshBar();
        }

        public void PlayBuyOne()
        {
            // Raises the count by one first because PlayBuy1Sequence lowers it again. For example,
            // 3 becomes 4 and then 3 again, so the buy animation replays without changing the
            // count.
            _CardAnimationGroup.Setup(_CardAnimationGroup.CurrentCount + 1);
            _CardAnimationGroup.PlayBuy1Sequence();
        }

        public void PlayBuyAll(Action callback)
        {
            if(_TopBarContainer != null)
            {
                // Top-bar updates are unlocked before the animation, while the buttons stay locked
                // throughout it.
                _TopBarContainer.LockUpdates(false, true);
            }
            LockButtons(true);
            _CardAnimationGroup.PlayBuyAllSequence(
                () =>
                {
                    SetSoldOutState();
                    if(callback != null)
                    {
                        callback();
                    }
                }
            );
        }
        
        protected override void SetView(StoreProduct product, DecoratorConfig config)
        {
            base.SetView(product, config);
            
            // Reads ProductObj as a PrismShopItem: MaxQuantity is the remaining stock and
            // PriceMulti is the soft-currency price for the bulk purchase.
            PrismShopItem shopItem = product.ProductObj as PrismShopItem;

            int quantity = shopItem.MaxQuantity;
            int multiPrice = shopItem.PriceMulti;

            _CardAnimationGroup.Setup(shopItem.MaxQuantity);
            if(shopItem.MaxQuantity <= 0)
            {
                SetSoldOutState();
            }
            else
            {
                LockButtons(false);
                _Button.SetText(StoreUtilities.FormatPrice(product));
                _Button.SetTextMaterial(StoreUtilities.GetPriceMaterialStyle(product));

                if(_MultiButton != null)
                {
                    _MultiButton.SetText(StoreUtilities.FormatPrice(BELNEZA.Client.Consumables.Types.SoftCurrency, multiPrice));
                    
                    // Example: with 500 soft currency and a multi price of 800, the multi button
                    // is styled invalid; 800 or more shows it idle.
                    if(UserStatProvider.UserStat.SoftCurrency < multiPrice)
                    {
                        _MultiButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.INVALID);
                    }
                    else
                    {
                        _MultiButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.IDLE);
                    }
                }
                
                _MultiQuantityText.Text(string.Format(LocalizationProvider.Localize("ID_4_2_CHECKOUT_BUY_X_CARDS"), quantity));
            }
                
            // Runs in both branches, so the cards-left text ends up showing the quantity.
            _CardsLeftAmount.Text(quantity.ToString());
        }
        
        private void SetSoldOutState()
        {
            if(_Button != null)
            {
                _Button.SetState(ButtonState.DISABLED, true);
                _Button.gameObject.SetActive(false);
            }
            
            if(_MultiButton != null)
            {
                _MultiButton.SetState(ButtonState.DISABLED, true);
                _MultiButton.gameObject.SetActive(false);
            }
            
            if(_SoldOutObject != null)
            {
                _SoldOutObject.SetActive(true);
            }

            _CardsLeftAmount.Text("0");
        }

        /// <summary>
        /// Shows the callout only when the card id resolves to a card model.
        /// </summary>
        public void ShowSuccessCallout()
        {
            CardModel cardModel = GamedataProvider.Gamedata.Cards.GetCardModelByID(_cardID);
            if(cardModel != null)
            {
                GlobalCalloutsController.ShowCallout(string.Format(LocalizationProvider.Localize("ID_STORE_CALLOUT_CARD_PURCHASED"), cardModel.GetLocalizedName()), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.TOP));
            }
        }
        
        /// <summary>
        /// Buttons locked by a buy click stay locked until this is called with false, which SetView
        /// does when stock remains.
        /// </summary>
        public void LockButtons(bool locked)
        {
            if(_Button != null)
            {
                _Button.Interactable = !locked;
            }

            if(_MultiButton != null)
            {
                _MultiButton.Interactable = !locked;
            }
        }
        
        public override void OnClickBuy()
        {
            Skip();
            if(_TopBarContainer != null)
            {
                _TopBarContainer.LockUpdates(true, true);
            }
            LockButtons(true);
            if(_buyCallback != null)
            {
                _buyCallback();
            }
        }

        public void OnClickBuyMultiple()
        {
            Skip();
            if(_TopBarContainer != null)
            {
                _TopBarContainer.LockUpdates(true, true);
            }
            LockButtons(true);
            if(_buyMultipleCallback != null)
            {
                _buyMultipleCallback();
            }
        }

        private void Skip()
        {
            // Finishes any playing skippable animation under the popup before a new purchase
            // starts.
            ISkippable[] skippables = GetComponentsInChildren<ISkippable>();
            for(int i = 0; i < skippables.Length; i++)
            {
                if(skippables[i].IsPlaying())
                {
                    skippables[i].Skip();
                }
            }
        }

        public void OnClickCard()
        {
            CardInfoPopupController cardInfoPopupController = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo", UILayer.POPUP, false);
            if(cardInfoPopupController != null)
            {
                UserCard uc = CardManager.Instance.GetUserCardById(_cardID);
                // A card the user does not own is shown at level 1.
                int cardLevel = uc == null ? 1 : uc.Level;
                CardModel card = GamedataProvider.Gamedata.Cards.GetCardModelByID(_cardID);
                
                cardInfoPopupController.Init(card, cardLevel);
            }
        }
	}
}
