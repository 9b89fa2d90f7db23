/*
 * Supplies a store catalog read from a "products" JSON text resource and registers itself as the
 * IStoreProvider in Awake, then runs GetStore once. GetStore reloads the list, reports success to
 * its caller with a null error, then calls every registered listener. The Products getter reloads
 * on demand whenever the list is null or empty. Listeners are kept in a list that rejects
 * duplicates.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Client;

namespace Hail.UI
{
    public class TestProducts : MonoBehaviour, IStoreProvider
    {
        #region Constants

        private const bool _storeResponse = false;

        #endregion

        #region Fields

        private PrismShop _prismShop = new PrismShop();

        public List<Product> ProductList = new List<Product>();

        private List<Action> _onGetStoreComplete = new List<Action>();

        #endregion

        #region IStoreProvider Implementation

        public void GetStore(Action<ResponseError> onComplete)
        {
            LoadProducts();

            if(onComplete != null)
            {
                onComplete(null);
            }

            // Iterates over a copy, so a callback that registers or unregisters listeners does not
            // change the list being enumerated, which would throw.
            foreach(Action callback in new List<Action>(_onGetStoreComplete))
            {
                if(callback != null)
                {
                    callback();
                }
            }
        }

        public List<Product> Products
        {
            get
            {
                // While the list stays empty, for example when the resource is absent, every read
                // of Products tries to load again.
                if(ProductList == null || ProductList.Count <= 0)
                {
                    LoadProducts();
                }

                return ProductList;
            }
        }

        public PrismShop PrismShop
        {
            get
            {
                return _prismShop;
            }
        }
        #endregion

        #region MonoBehaviours

        private void Awake()
        {
            ServiceLocator.Register<IStoreProvider>(this);
            GetStore(null);
        }

        #endregion

        #region Methods

        private void LoadProducts()
        {
            TextAsset storeData = Resources.Load("products") as TextAsset;

            // A missing resource returns early and leaves ProductList as it was, either the
            // earlier data or the empty starting list.
            if (storeData == null)
            {
                return;
            }

            StoreResponse response = JsonConvert.DeserializeObject<StoreResponse>(storeData.text);

            ProductList = response.Products;
        }

        public static void StoreProductResponse(StoreResponse storeResponse)
        {
        }

        /// <summary>
        /// Adding the same delegate twice has no effect, so each listener runs once per GetStore
        /// call.
        /// </summary>
        public void RegisterOnGetStoreComplete(Action onComplete)
        {
            if(_onGetStoreComplete.Contains(onComplete) == false)
            {
                _onGetStoreComplete.Add(onComplete);
            }
        }

        public void UnregisterOnGetStoreComplete(Action onComplete)
        {
            if(_onGetStoreComplete.Contains(onComplete))
            {
                _onGetStoreComplete.Remove(onComplete);
            }
        }

        #endregion
    }
}
