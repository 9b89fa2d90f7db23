/*
 * Shows a chest's league number in a localized format. For a view, the number comes from the
 * view's League field, then from a numeric suffix of its id, then from the user's own league, in
 * that order. For a drop, it comes from the id's numeric suffix, or else the product's localized
 * name is shown.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class StoreArenaLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig decoratorConfig)
        {
            if (decoratorConfig.ProductView != null && decoratorConfig.ProductView.League >= 0)
            {
                _Text.text = string.Format(LocalizationProvider.Localize("ID_CHEST_NAME_FORMAT"), decoratorConfig.ProductView.League);
            }
            else
            {
                // A null view yields an empty id. Its empty suffix fails to parse, so the code
                // falls through to the user-stat branch.
                string viewId = decoratorConfig.ProductView?.ViewId ?? string.Empty;
                // With no underscore, LastIndexOf gives -1, so the whole id is parsed; "arena_7"
                // gives suffix "7" and league 7.
                int underscoreIndex = viewId.LastIndexOf('_');
                string suffix = viewId.Substring(underscoreIndex + 1);
                int league = -1;
                if (int.TryParse(suffix, out league))
                {
                    _Text.text = string.Format(LocalizationProvider.Localize("ID_CHEST_NAME_FORMAT"), league);
                }
                else if (BELNEZA.Keystone.Services.ServiceLocator.Get<BELNEZA.Keystone.Services.IUserStatProvider>() != null && BELNEZA.Keystone.Services.ServiceLocator.Get<BELNEZA.Keystone.Services.IUserStatProvider>().UserStat != null)
                {
                    // If neither the id nor the user stats give a league, the text is left as it
                    // was.
                    _Text.text = string.Format(LocalizationProvider.Localize("ID_CHEST_NAME_FORMAT"), BELNEZA.Keystone.Services.ServiceLocator.Get<BELNEZA.Keystone.Services.IUserStatProvider>().UserStat.League);
                }
            }
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            string iD = drop.GetID();
            int underscoreIndex = iD.LastIndexOf('_');
            string suffix = iD.Substring(underscoreIndex + 1);
            int league;
            if (int.TryParse(suffix, out league))
            {
                _Text.text = string.Format(LocalizationProvider.Localize("ID_CHEST_NAME_FORMAT"), suffix);
                return;
            }
            // A non-numeric suffix falls back to the product with the drop's Key, and the text is
            // cleared when no such product exists.
            Product productById = ProductsManager.Instance.GetProductById(drop.Key);
            if (productById != null)
            {
                _Text.text = LocalizationProvider.Localize(productById.Name);
            }
            else
            {
                _Text.text = string.Empty;
            }
        }
    }
}
