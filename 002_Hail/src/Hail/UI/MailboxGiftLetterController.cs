/*
 * Shows a mail letter that carries a gift and builds a row of reward cards for it under
 * RewardContainer. Init lets the base class store the gift and claim callback, copies the gift's
 * items into _giftItems, then SetupRewards clears the old cards and adds one card for the gift's
 * product (when the product and its store view are found) plus one card per item. ClaimGift plays
 * the claim effect and passes the gift to the claim callback along with a completion callback.
 * That completion callback disables the button and sets _itemsClaimed. _claimAction is then
 * cleared, so a letter can be claimed only once per Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UI;
using BELNEZA.Client.Gamedata;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Events;

namespace Hail.UI
{
    public class MailboxGiftLetterController : MailboxLetterController
    {
        public Transform                RewardContainer;

        public ButtonBaseController ClaimButton;

        private bool _itemsClaimed;

        /// <summary>
        /// Refilled on every Init, so it always holds just the current gift's items in their
        /// original order.
        /// </summary>
        public List<IConsumable> _giftItems = new List<IConsumable>();

        public override void Init(Gift gift, Action<Gift, Action> claimAction)
        {
            base.Init(gift, claimAction);
            _giftItems.Clear();
            for(int i=0;i<_gift.Items.Count;i++)
            {
                // The explicit cast throws InvalidCastException if an element of _gift.Items does
                // not implement IConsumable.
                _giftItems.Add((IConsumable)_gift.Items[i]);
            }
            SetupRewards();
            
            // Each Init sets the button back to ACTIVE, so a reused letter whose earlier claim
            // disabled the button becomes clickable again.
            if(ClaimButton != null)
            {
                ClaimButton.SetState(ButtonState.ACTIVE, true);
            }
        }

        private void SetupRewards()        {
            // Destroy takes effect at the end of the frame, so the old cards are still children
            // during this loop. Walking every index from childCount-1 down still covers each card
            // present at the time of the call.
            for(int i = RewardContainer.childCount-1; i >= 0; i--)            {
                Destroy(RewardContainer.GetChild(i).gameObject);
            }

            var product = ProductsManager.Instance.GetProductById(_gift.ProductId);
            if(product != null) {
                var storeProduct = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(product.ID);
                if(storeProduct != null) {
                    string path = "ItemCard";
                    // A case-sensitive substring test, so a ViewId such as "gold_chest_small"
                    // loads ChestCard and anything else loads ItemCard.
                    if(storeProduct.ViewId.Contains("chest")) {
                        path = "ChestCard";
                    }

                    var card = UIPrefabsManager.Load<UICardView>(string.Format("Hail/Cards/{0}", path));
                    card.transform.SetParent(RewardContainer, false);
                    UICardView.Config config = new UICardView.Config();
                    config.SpritePath = storeProduct.Image;
                    // A quantity of 1 or less shows no text, and a quantity of 5 shows "+5".
                    config.MainText = storeProduct.Quantity > 1 ? "+" + storeProduct.Quantity : string.Empty;
                    config.FramePath = "card_frame_item";
                    card.SetConfig(config);
                }
            }

            for(int i=0;i<_giftItems.Count;i++) {
                var item = _giftItems[i];
                // Only Types.Card gets a character card. Soft currency, hard currency and every
                // other type share the plain item card.
                switch (item.ConsumableType()) {

                    case Types.Card:
                        CreateCharacterCard(item);
                        break;

                    case Types.SoftCurrency:
                    case Types.HardCurrency:
                        CreateItemCard(item);
                        break;

                    default:
                        CreateItemCard(item);
                        break;
                }
            }
        }

        private void CreateItemCard(IConsumable item) {
            var go = UIPrefabsManager.Load<UICardView>("Hail/Cards/ItemCard");
            go.transform.SetParent(RewardContainer, false);
            UICardView.Config config = new UICardView.Config();
            config.SpritePath = item.GetIcon();
            config.MainText = "+" + item.GetQuantity();
            config.FramePath = "card_frame_item";
            go.SetConfig(config);
        }

        private void CreateCharacterCard(IConsumable item) {
            var card = GamedataProvider.Gamedata.Cards.GetCardModelByID(item.GetID());
            // An ID unknown to the gamedata adds no card for that item, and the other items are
            // unaffected.
            if(card == null)
                return;
            var go = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
            go.transform.SetParent(RewardContainer, false);
            UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();
            config.SpritePath  = card.Icon;
            config.Cost        = (int)card.Cost;
            config.Rarity      = (int)card.Rarity;
            config.State       = UICharacterCardView.State.ACTIVE;
            config.SmallText   = item.GetLocalizedName();
            config.MainText    = "+" + item.GetQuantity();
            config.MainTextColor = UIColorsHelper.GetRarityColor(card.RarityType).TextColor;
            config.LabelColor    = UIColorsHelper.GetRarityColor(card.RarityType).SecondaryColor;
            config.ShowLabel   = true;
            go.SetConfig(config);
        }

        public override void ClaimGift()
        {
            if(_claimAction != null)
            {
                if(ClaimParticle != null)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
                    ClaimParticle.PlayParticle(0);
                }
                // The completion callback runs only when the claim action calls it, so the button
                // stays active until the claim reports back.
                _claimAction(_gift, () =>
                {
                    if(ClaimButton != null)
                    {
                        ClaimButton.SetState(ButtonState.DISABLED, true);
                    }
                    _itemsClaimed = true;
                });
                // Cleared right after the call, so further taps while the claim is in flight do
                // nothing. Only a new Init restores the callback.
                _claimAction = null;
            }
        }
    }
}
