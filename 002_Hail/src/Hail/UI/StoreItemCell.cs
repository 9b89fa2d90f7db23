/*
 * Passes a product to each decorator in the _Decorators list, in list order, through the matching
 * ConfigView overload.
 */
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class StoreItemCell : UIMonoBehaviour
    {
        [SerializeField]
        private List<StoreDecorator> _Decorators;

        public void Init(ProductDrop drop, StoreProduct parentProduct)
        {
            DecoratorConfig decoratorConfig = new DecoratorConfig();
            // For a drop, the view is looked up by the drop's id, and the drop itself is passed
            // alongside the config.
            decoratorConfig.ProductView = StoreProductView.GetStoreProductViewForKey(drop.GetID());
            for (int i = 0; i < _Decorators.Count; i++)
            {
                _Decorators[i].ConfigView(decoratorConfig, drop);
            }
        }

        public void Init(StoreProductView parentProduct)
        {
            DecoratorConfig decoratorConfig = new DecoratorConfig();
            // Only ProductView is filled in; Available stays at the enum's default value.
            decoratorConfig.ProductView = parentProduct;
            for (int i = 0; i < _Decorators.Count; i++)
            {
                _Decorators[i].ConfigView(decoratorConfig);
            }
        }
    }
}
