/*
 * Wraps either a purchasable Product or a PrismShopItem in one store entry with id, price,
 * currency, drops and an availability state, so store cells can treat both alike. The source
 * object stays reachable through ProductObj and ProductType for code that needs the concrete type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using UnityEngine;
using Types = BELNEZA.Client.Consumables.Types;

namespace Hail.UI
{
	public class StoreProduct
	{
        // ======================================================================
        public string Id;
        // ======================================================================
        public float Price;
        // ======================================================================
        public Types PriceType;
        // ======================================================================
        public object ProductObj;
        // ======================================================================
        public Type ProductType;
        // ======================================================================
        public List<ProductDrop> Contents = new List<ProductDrop>();
        // ======================================================================
        public StoreController.Section SectionType;
        // ======================================================================
        public string OriginalPrice = string.Empty;
        // ======================================================================
        public Action<StoreProduct, Vector3> BuyAction;
        // ======================================================================
        public StoreProductAvailability Active;
        // ======================================================================
        public string ViewId = string.Empty;
        
	    public StoreProduct(Product product)
	    {
            Id = product.ID;
            Price = product.Price;
            PriceType = product.GenericProductCurrencyType;
            Contents = product.FeaturedItems;
            ProductObj = product;
            ProductType = product.GetType();
            Product originalProduct = product.OriginalProduct;
            // Holds the formatted price of the product's OriginalProduct, or stays empty when
            // there is none.
            OriginalPrice = (originalProduct != null ? ProductsManager.Instance.FormatPrice(originalProduct) : string.Empty);
            // A bought product is SoldOut; this constructor makes no max-stack check.
            Active = product.Bought ? StoreProductAvailability.SoldOut : StoreProductAvailability.Available;
            ViewId = Id;
	    }

        public StoreProduct(PrismShopItem product)
        {
            Id = product.GenericProductID;
            Price = product.GenericProductPrice;
            PriceType = Types.SoftCurrency;
            // Shop items carry no drop list, so the field's empty list is replaced with null.
            // Nested views for these items can then only come from a view's own contents.
            Contents = null;
            ProductObj = product;
            ProductType = product.GetType();
            ViewId = Id;

            // Determine Active state.
            bool MaxLevel = false;
            // The max-stack check only runs when the player owns a card with this id; otherwise
            // MaxLevel stays false.
            var userCard = CardManager.Instance.GetUserCardById(Id);
            if (userCard != null)
            {
                MaxLevel = ServiceLocator.Get<IGamedataProvider>().Gamedata.CardLevelRequirements
                    .IsMaxStack(userCard.Level, userCard.Accumulated, userCard.Model.RarityType);
            }
            
            // SoldOut wins over MaxStack: a MaxQuantity of 0 or below gives SoldOut even for a
            // maxed card. Otherwise a maxed card gives MaxStack, and anything else is Available.
            var state = StoreProductAvailability.Available;
            if (product.MaxQuantity <= 0)
            {
                state = StoreProductAvailability.SoldOut;
            }
            else if(MaxLevel)
            {
                state = StoreProductAvailability.MaxStack;
            }

            Active = state;
        }
	}
}
