/*
 * Picks an icon sprite for a store product or drop. Names are resolved through the sprite manager
 * first and then loaded from Hail/CommonIcons. When a view's own image is missing, a fixed icon is
 * chosen by consumable type, or a chest icon is derived from the id. Names ending in ".png" never
 * change the image.
 */
using BELNEZA.Client.Model;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Consumables = BELNEZA.Client.Consumables;

namespace Hail.UI
{
    public class StoreProductIcon : StoreDecorator
    {
        [SerializeField]
        private Image _Image;

        public override void ConfigView(DecoratorConfig decoratorConfig)
        {
            string imageName = string.Empty;
            StoreProductView productView = decoratorConfig.ProductView;
            // A null view or an empty Image leaves the name empty, so the lookups below are tried
            // with an empty name.
            if (productView != null && !string.IsNullOrEmpty(productView.Image))
            {
                imageName = productView.Image;
            }
            Sprite sprite = HailSpriteManager.Instance.GetSprite(imageName);
            if (sprite == null)
            {
                sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + imageName);
            }
            if (sprite == null)
            {
                // Reached only when neither source had a sprite for the view's image; the fallback
                // name is then loaded from CommonIcons.
                switch (decoratorConfig.ProductView.ConsumableType)
                {
                    case Consumables.Types.Card:
                        imageName = "CardIcons/pf_icon_card_alchemist";
                        break;
                    case Consumables.Types.Chest:
                        imageName = "PVP/pf_icon_pvp_chest_bronze";
                        break;
                    case Consumables.Types.SoftCurrency:
                        imageName = "Currency/pf_icon_sc";
                        break;
                    case Consumables.Types.HardCurrency:
                        imageName = "Currency/pf_icon_hc";
                        break;
                    default:
                        // Unlisted types use a chest icon when the view id contains "chest", and
                        // the default card icon otherwise.
                        imageName = ((!decoratorConfig.ProductView.ViewId.Contains("chest")) ? "CardIcons/pf_icon_card_default" : GetChestImage(decoratorConfig.ProductView.ViewId));
                        break;
                }
                if (sprite == null)
                {
                    sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + imageName);
                }
            }
            // Names ending in ".png" return early, leaving whatever sprite the image already had.
            if (imageName.EndsWith(".png"))
            {
                return;
            }
            if (_Image != null)
            {
                _Image.sprite = sprite;
            }
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            string imageName = string.Empty;
            // imageName is always empty at this point, so the type switch always runs.
            if (string.IsNullOrEmpty(imageName))
            {
                switch (drop.ConsumableType())
                {
                    case Consumables.Types.Card:
                        imageName = "CardIcons/pf_icon_card_alchemist";
                        break;
                    case Consumables.Types.Chest:
                        imageName = "PVP/pf_icon_pvp_chest_bronze";
                        break;
                    case Consumables.Types.SoftCurrency:
                        imageName = "Currency/pf_icon_sc";
                        break;
                    case Consumables.Types.HardCurrency:
                        imageName = "Currency/pf_icon_hc";
                        break;
                    case Consumables.Types.Recipe:
                        // Recipe drops use the view's Image. The exception is when the drop id
                        // contains "chest" and the view has no Image; then the chest icon is
                        // derived from the drop id.
                        imageName = ((!drop.GetID().Contains("chest") || !string.IsNullOrEmpty(decoratorConfig.ProductView.Image)) ? decoratorConfig.ProductView.Image : GetChestImage(drop.GetID()));
                        break;
                    default:
                        // Other types prefer the view's Image. With none, a view id containing
                        // "chest" gives a chest icon, and anything else gives the default card
                        // icon.
                        imageName = ((!decoratorConfig.ProductView.ViewId.Contains("chest") || !string.IsNullOrEmpty(decoratorConfig.ProductView.Image)) ? ((!string.IsNullOrEmpty(decoratorConfig.ProductView.Image)) ? decoratorConfig.ProductView.Image : "CardIcons/pf_icon_card_default") : GetChestImage(decoratorConfig.ProductView.ViewId));
                        break;
                }
            }
            if (imageName.EndsWith(".png"))
            {
                return;
            }
            if (_Image != null)
            {
                // A sprite manager hit is used directly, and only a miss falls back to
                // CommonIcons; a null _Image skips both lookups.
                Sprite sprite = HailSpriteManager.Instance.GetSprite(imageName);
                if (sprite != null)
                {
                    _Image.sprite = sprite;
                }
                else
                {
                    _Image.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + imageName);
                }
            }
        }

        /// <summary>
        /// Strips the last underscore segment: "chest_gold_3" gives "chest_gold", which becomes
        /// "PVP/pf_icon_chest_gold". The id must contain an underscore, because Substring(0, -1)
        /// throws.
        /// </summary>
        private string GetChestImage(string chestId)
        {
            int underscoreIndex = chestId.LastIndexOf('_');
            string baseId = chestId.Substring(0, underscoreIndex);
            return "PVP/pf_icon_" + baseId;
        }
    }
}
