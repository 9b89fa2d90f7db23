/*
 * Writes a product description into the text field, from the view's DescLoc or from the drop's
 * localized description. A null view leaves the text untouched.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class StoreDescriptionLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig decoratorConfig)
        {
            if (decoratorConfig.ProductView == null)
            {
                return;
            }
            _Text.text = decoratorConfig.ProductView.DescLoc;
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            _Text.text = drop.GetLocalizedDescription();
        }
    }
}
