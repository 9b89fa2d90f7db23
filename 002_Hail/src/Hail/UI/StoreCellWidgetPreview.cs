/*
 * On Start, takes the StoreBaseCellController on the same GameObject and fills it with a
 * StoreProduct. The product is the serialized inspector one unless UseMockProduct is false, in
 * which case it is looked up by ProductId in the registered IStoreProvider's list. Refresh repeats
 * the same lookup and Init.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using UnityEngine;

namespace Hail.UI
{
    public class StoreCellWidgetPreview : MonoBehaviour
    {
        #region Fields

        public string ProductId = string.Empty;
        [Serializable]
        public class TestProduct : Product { }
        public TestProduct Product;

        private StoreBaseCellController _storeCell;

        public bool UseMockProduct = false;

        #endregion

        #region MonoBehaviours

        private void Start()
        {
            _storeCell = this.GetComponent<StoreBaseCellController>();
            InitCell();
        }

        #endregion

        #region Methods

        private void InitCell()
        {
            // Starts from the inspector product, so when no provider product has a matching ID,
            // the serialized product is what the cell shows.
            BELNEZA.Client.Model.Product product = this.Product;

            if ( UseMockProduct == false )
            {
                List<BELNEZA.Client.Model.Product> products = BELNEZA.Keystone.Services.ServiceLocator.Get<IStoreProvider>().Products;
                for (int i = 0; i < products.Count; i++)
                {
                    // The first match wins; any later entries with the same ID are ignored.
                    if (products[i].ID.Equals(ProductId))
                    {
                        product = products[i];
                        break;
                    }
                }
            }

            _storeCell.Init(new StoreProduct(product));
        }

        public void Refresh()
        {
            InitCell();
        }

        #endregion
    }
}
