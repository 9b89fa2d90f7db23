/*
 * Lays out a subscription cell through a bundle layout, configuring the decorators first and then
 * the bundle items from the view and product. With no layout assigned, nothing is drawn.
 */
using BELNEZA.Client.Model;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class StoreSubscriptionCellController : StoreBaseCellController, IDecoratable
    {
        [SerializeField]
        private StoreBundleCellLayout _CellLayout;

        protected override void SetLayout(string layoutId, StoreProduct productConfig, DecoratorConfig config)
        {
            if (_CellLayout != null)
            {
                _CellLayout.SetDecorators(config);
                _CellLayout.SetBundleItems(config.ProductView, productConfig);
            }
        }
    }
}
