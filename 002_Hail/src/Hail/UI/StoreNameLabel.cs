/*
 * Writes a product's localized name through the Text extension, from the view's NameLoc or the
 * drop's localized name. A null config, view or drop returns early and leaves the previous text.
 */
using BELNEZA.Client.Model;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class StoreNameLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig decoratorConfig)
        {
            if (decoratorConfig == null || decoratorConfig.ProductView == null)
            {
                return;
            }
            _Text.Text(decoratorConfig.ProductView.NameLoc);
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            if (drop == null)
            {
                return;
            }
            _Text.Text(drop.GetLocalizedName());
        }
    }
}
