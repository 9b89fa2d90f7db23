/*
 * Displays one one-time tournament reward as a static widget: a wins label, the reward visual with
 * its quantity, and a claimed marker. Init looks up the store product view and picks one of three
 * layouts. Card products use the card view, soft or hard currency uses an image with a quantity,
 * and anything else shows the product's own image and name. Only the first content entry of a card
 * or currency product is shown. If the product has no view, only the wins label and claimed icon
 * are set.
 */
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using UnityEngine;
using UI;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class TournamentOneTimeWidgetController : UIMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI      _AtWins;
        [SerializeField] private TextMeshProUGUI      _Quantity;
        [SerializeField] private Image                _Image;
        [SerializeField] private UICharacterCardView  _CardView;
        [SerializeField] private GameObject           _ClaimedIcon;
        
        public void Init(Config config)
        {
            TMProExtension.Text(_AtWins, string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_CONFIRMATION_AT_WINS"), config.Wins));

            StoreProductView view = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(config.ProductId);
            
            if (view != null)
            {
                if (view.ConsumableType == Consumables.Types.Card)
                {
                    ShowCard(view.Contents[0].Key, view.Contents[0].GetValue());
                }
                else if (view.ConsumableType == Consumables.Types.SoftCurrency || view.ConsumableType == Consumables.Types.HardCurrency)
                {
                    ShowItem(view.Contents[0].Key, view.Contents[0].GetValue());
                }
                else
                {
                    ShowProduct(view);
                }
            }
            
            if (_ClaimedIcon != null)
            {
                _ClaimedIcon.SetActive(config.Claimed);
            }
        }

        /// <summary>
        /// Shows the card view in place of the image. Visibility switches before the model lookup,
        /// so an unknown card id leaves the card view visible with its previous config and the
        /// quantity text unchanged. Unreleased cards use the unreleased icon instead of their own.
        /// </summary>
        private void ShowCard(string cardId, int quantity)
        {
            _Image.SafeSetActive(false);
            _CardView.SafeSetActive(true);

            CardModel model = GamedataProvider.Gamedata.Cards.GetCardModelByID(cardId);
            if (model == null)
            {
                return;
            }

            string iconString = model.Icon;

            if (model.AvailableDateType == CardModel.AvailableType.Unreleased)
            {
                iconString = "icon_card_unreleased";
            }
            
            UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();
            config.SpritePath  = iconString;
            config.Cost        = (int)model.Cost;
            config.Rarity      = (int)model.Rarity;
            config.State       = UICharacterCardView.State.ACTIVE;
            config.ShowLabel   = false;
            _CardView.SetConfig(config);

            // For example, quantity 3 gives "3 " followed by the card's localized name.
            TMProExtension.Text(_Quantity, quantity + " " + model.GetLocalizedName());
        }

        /// <summary>
        /// Shows the image in place of the card view. The item is described as a ProductDrop so
        /// that its icon and localized name come from the drop.
        /// </summary>
        private void ShowItem(string itemId, int quantity)
        {
            _Image.SafeSetActive(true);
            _CardView.SafeSetActive(false);
            
            IConsumable item = Consumables.FindItemByKey(itemId);
            ProductDrop drop = new ProductDrop();
            drop.Key = itemId;
            drop.Quantity = quantity;

            // If the key matches no consumable, Type is left unset and the drop carries only its
            // key and quantity.
            if (item != null)
            {
                drop.Type = (int)(item.ConsumableType());
            }
            
            string iconPath = drop.GetIcon();
            
            // Currencies use a separate icon, formed by appending "_rewards" to the base icon
            // path.
            if (drop.ConsumableType() == Consumables.Types.SoftCurrency || drop.ConsumableType() == Consumables.Types.HardCurrency)
            {
                iconPath += "_rewards";
            }
            
            // The sprite lookup falls back in order: the sprite manager, then a direct load of the
            // path, then the same path under Hail/CommonIcons/. If all three fail, the image
            // sprite is set to null.
            Sprite s = HailSpriteManager.Instance.GetSprite(iconPath);

            if (s == null)
            {
                s = UIPrefabsManager.LoadSprite(iconPath);
            }
            
            if (s == null)
            {
                s = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + iconPath);
            }

            _Image.sprite = s;
            TMProExtension.Text(_Quantity, quantity + " " + drop.GetLocalizedName());
        }

        /// <summary>
        /// Product layout: the sprite comes from the view's image and the text is the localized
        /// product name. The visibility of the image and card view is not changed here.
        /// </summary>
        private void ShowProduct(StoreProductView view)
        {
            if (view == null)
            {
                return;
            }

            _Image.sprite = HailSpriteManager.Instance.GetSprite(view.Image);
            TMProExtension.Text(_Quantity, LocalizationProvider.Localize(view.NameLoc));
        }
        
        /// <summary>
        /// Settings for Init: the win count for the label, the store product id, and whether the
        /// claimed icon is shown.
        /// </summary>
        public class Config
        {
            public int    Wins;
            public string ProductId;
            public bool   Claimed;
        }
    }
}
