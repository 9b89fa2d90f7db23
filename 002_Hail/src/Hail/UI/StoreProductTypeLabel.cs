/*
 * Both configure overloads are empty, so the shown code never writes this decorator's text field.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class StoreProductTypeLabel : StoreDecorator
    {
        [SerializeField]
        private TextMeshProUGUI _Text;

        public override void ConfigView(DecoratorConfig config)
        {
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
        }
    }
}
