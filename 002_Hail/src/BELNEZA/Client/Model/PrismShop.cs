/*
 * Describes a prism shop offer set, which has an expiry, a refresh count, a refresh price and the
 * items for sale. Each PrismShopItem is a ProductDrop extended with price and purchase state. It
 * exposes itself through IGenericProduct, so store code can handle it the same way as a Product.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	public class PrismShop
	{
		[JsonProperty( "_pid" )]
		public string ID;
		[JsonProperty( "expires_at" )]
		public long ExpiresAt;
		[JsonProperty( "p_count" )]
		public int RefreshCount;
		[JsonProperty( "products" )]
		public List<PrismShopItem> Products;
		[JsonProperty( "price" )]
		public int RefreshPrice;
	}

	public class PrismShopItem : ProductDrop, IGenericProduct
	{
		/// <summary>
		/// This integer uid from "_uid" is separate from GetID, which returns the drop's Key;
		/// GenericProductID and ItemID both return that Key.
		/// </summary>
		[JsonProperty( "_uid" )]
		public int ID;
		[JsonProperty( "price" )]
		public int Price;
		[JsonProperty( "bought" )]
		public bool Bought;
		[JsonProperty( "max_qty" )]
		public int MaxQuantity;
		[JsonProperty( "price_multi" )]
		public int PriceMulti;
		[JsonProperty( "multi" )]
		public bool BuyMulti;

		[JsonIgnore]
		public string GenericProductID
		{
			get { return GetID(); }
		}

		[JsonIgnore]
		public Type GenericProductType
		{
			get { return typeof( PrismShopItem ); }
		}

		[JsonIgnore]
		public float GenericProductPrice
		{
			get { return Price; }
		}

		[JsonIgnore]
		public string ItemID
		{
			get { return GetID(); }
		}

		/// <summary>
		/// Currency is fixed to PrismCurrency for every item, while GenericProductConsumableType
		/// reports the drop's own Type and the item serves as its own consumable.
		/// </summary>
		[JsonIgnore]
		public Consumables.Types GenericProductCurrencyType
		{
			get { return Consumables.Types.PrismCurrency; }
		}

		[JsonIgnore]
		public Consumables.Types GenericProductConsumableType
		{
			get { return ConsumableType(); }
		}

		[JsonIgnore]
		public IConsumable GenericProductGetConsumble
		{
			get { return this; }
		}
	}
}
