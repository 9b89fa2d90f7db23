/*
 * Bundle checkout popup: after the base checkout view is set up, it places a large store cell for
 * the product inside _CellContainer.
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
using Hail.Datamodels;
using BELNEZA.Client.HTTP;
using BELNEZA.Keystone.Dynamics;
using BELNEZA.Log;

namespace Hail.UI
{
	public class StoreBundleCheckoutPopupController : StoreCheckoutPopupController
	{
        [SerializeField]
		private Transform _CellContainer;
        
        protected override void SetView(StoreProduct product, DecoratorConfig config)
        {
            base.SetView(product, config);
			StoreBaseCellController item = UIPrefabsManager.Load<StoreBaseCellController>("Hail/4.0_Store/StoreLargeCellWidget");
			// Parenting with worldPositionStays false keeps the prefab's local layout relative to
			// the container.
			item.transform.SetParent(_CellContainer,false);
            item.Init(product);
        }
	}
}
