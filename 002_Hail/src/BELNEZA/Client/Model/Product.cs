/*
 * Defines the store product, its drop entries and the JSON wrappers for product lists and granted
 * drops. Product implements IGenericProduct through its first featured item and derives
 * subscription state from ClientManager's UTC time. Two values are computed lazily and cached: the
 * original product named in the payload, and the guild gift list built from GuildGifts and
 * GuildProductGiftId. ProductDrop doubles as an IConsumable whose display data is resolved through
 * Consumables.FindByProduct, and ProductTokens counts spendable tokens.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Client.Model
{
	public class Product : IGenericProduct
	{
		[JsonProperty( "_id" )]
		public string ID;
		[JsonProperty( "name" )]
		public string Name;
		[JsonProperty( "desc" )]
		public string Description;
		[JsonProperty( "currencyType" )]
		public int CurrencyType;
		[JsonProperty( "price" )]
		public float Price;
		[JsonProperty( "gacha" )]
		public bool Gacha;
		[JsonProperty( "one_time_only" )]
		public bool OneTimeOnly;
		[JsonProperty( "tot_drops" )]
		public int TotalDrops;
		[JsonProperty( "prism" )]
		public bool Prism;
		[JsonProperty( "prism_refresh" )]
		public int PrismRefresh;
		[JsonProperty( "club" )]
		public bool ClubCard;
		[JsonProperty( "club_card_days" )]
		public int ClubCardDays;
		[JsonProperty( "bundle_id" )]
		public string ProductBundleId;
		[JsonProperty( "items" )]
		public List<ProductDrop> FeaturedItems;
		[JsonProperty( "tokens" )]
		public ProductTokens Tokens;
		[JsonProperty( "token_refresh" )]
		public float TokenRefresh;
		[JsonProperty( "expires" )]
		public int ExpiresAt;
		[JsonProperty( "category" )]
		public string Category;
		[JsonProperty( "recipe_name" )]
		public string RecipeName;
		[JsonProperty( "sub_exp_at" )]
		public int SubscriptionExpiresAt;
		[JsonProperty( "sub_next_claim" )]
		public int SubscriptionNextClaimAt;
		[JsonProperty( "payload" )]
		public object Payload;
		[JsonProperty( "bought" )]
		public bool Bought;
		[JsonProperty( "guild_gifts" )]
		public string GuildGifts;
		[JsonProperty( "guild_product_gift_id" )]
		public string GuildProductGiftId;

		/// <summary>
		/// Cache for OriginalProduct. It stays null until a lookup yields a product that has
		/// ProductInfo, so a failed lookup is retried on the next read.
		/// </summary>
		[JsonIgnore]
		private Product _originalProduct;

		public InAppPurchaseManager.ProductInfo ProductInfo;

		[JsonIgnore]
		private List<ProductDrop> _guildGuifts;

		[JsonIgnore]
		public Product OriginalProduct
		{
			get
			{
				// Payload is turned back into text and reparsed as a JSON object to read
				// "original_prod". A resolved product without ProductInfo is discarded, so the
				// getter returns null.
				if( _originalProduct == null && Payload != null )
				{
					JObject payload = JObject.Parse( Payload.ToString() );
					string originalProductId = (string) payload[ "original_prod" ];
					_originalProduct = ProductsManager.Instance.GetOriginalProductById( originalProductId );
					if( _originalProduct != null && _originalProduct.ProductInfo == null )
					{
						_originalProduct = null;
					}
				}
				return _originalProduct;
			}
		}

		[JsonIgnore]
		public string GenericProductID
		{
			get { return ID; }
		}

		[JsonIgnore]
		public Type GenericProductType
		{
			get { return typeof( Product ); }
		}

		[JsonIgnore]
		public float GenericProductPrice
		{
			get { return Price; }
		}

		[JsonIgnore]
		public string ItemID
		{
			get
			{
				// Only the first featured item counts here and in the two getters below. They read
				// Count directly, so FeaturedItems must be non-null, whereas HasConsumable checks
				// for null.
				if( FeaturedItems.Count > 0 ) return FeaturedItems[ 0 ].GetID();

				// Without a featured item there is no ID
				return null;
			}
		}

		[JsonIgnore]
		public Consumables.Types GenericProductCurrencyType
		{
			get { return (Consumables.Types) CurrencyType; }
		}

		[JsonIgnore]
		public Consumables.Types GenericProductConsumableType
		{
			get
			{
				if( FeaturedItems.Count > 0 ) return FeaturedItems[ 0 ].ConsumableType();

				// Without a featured item the ability type is assumed
				return Consumables.Types.Ability;
			}
		}

		[JsonIgnore]
		public IConsumable GenericProductGetConsumble
		{
			get
			{
				if( FeaturedItems.Count > 0 ) return FeaturedItems[ 0 ];

				return null;
			}
		}

		[JsonIgnore]
		public bool HasConsumable
		{
			get { return FeaturedItems != null && FeaturedItems.Count > 0; }
		}

		public bool IsSubscriptionActive()
		{
			double now = ClientManager.Instance.GetUTCTime();
			// When sub_exp_at is absent it is 0, which reads as inactive for any positive current
			// time.
			return SubscriptionExpiresAt > now;
		}

		public int SubscriptionDaysRemaining()
		{
			double secondsRemaining = SubscriptionExpiresAt - ClientManager.Instance.GetUTCTime();
			// Treats both times as seconds and truncates toward zero. For example, 129600 s left
			// gives 1, and 100 s past expiry gives 0 rather than a negative value.
			return (int) ( secondsRemaining / 86400d );
		}

		public CatalogData GetCatalogData()
		{
			return ServiceLocator.Get<IGamedataProvider>().Gamedata.Catalog.FindByProductId( ID );
		}

		public string GetCurrencyIconPath()
		{
			// The path ends with the string form of whatever Consumables.GetType returns for the
			// raw CurrencyType.
			return "UI/CommonIcons/Currency/" + Consumables.GetType( CurrencyType ).ToString();
		}

		public bool IsIAP()
		{
			// True only for raw currency code 19.
			return CurrencyType == 19;
		}

		/// <summary>
		/// Builds and caches the gift list on the first call. When both sources are empty it
		/// returns null, and that null is not cached, so the check runs again on every call.
		/// </summary>
		public List<ProductDrop> GetGuildGifts()
		{
			if( _guildGuifts != null ) return _guildGuifts;

			if( string.IsNullOrEmpty( GuildGifts ) && string.IsNullOrEmpty( GuildProductGiftId ) ) return null;

			List<ProductDrop> gifts = new List<ProductDrop>();

			if( !string.IsNullOrEmpty( GuildGifts ) )
			{
				// GuildGifts is a comma-separated list of key:quantity entries. For example,
				// "a:3,b:1" yields a drop of key a with quantity 3 and a drop of key b with
				// quantity 1. An entry without a colon is skipped, text after a second colon is
				// ignored, and a non-numeric quantity makes int.Parse throw.
				string[] entries = GuildGifts.Split( ',' );
				for( int i = 0; i < entries.Length; i++ )
				{
					string[] parts = entries[ i ].Split( ':' );
					if( parts.Length < 2 ) continue;

					IConsumable consumable = Consumables.FindItemByKey( parts[ 0 ] );
					ProductDrop drop = new ProductDrop();
					drop.Key = parts[ 0 ];
					drop.Quantity = int.Parse( parts[ 1 ] );
					if( consumable != null ) drop.Type = (int) consumable.ConsumableType();
					gifts.Add( drop );
				}
			}

			if( !string.IsNullOrEmpty( GuildProductGiftId ) )
			{
				IConsumable consumable = Consumables.FindItemByKey( GuildProductGiftId );
				ProductDrop drop = new ProductDrop();
				drop.Key = GuildProductGiftId;
				drop.Quantity = 1;
				// Type 2 is used only when the id has no catalog consumable. This single gift
				// always has quantity 1 and follows any GuildGifts entries.
				drop.Type = 2;
				if( consumable != null ) drop.Type = (int) consumable.ConsumableType();
				gifts.Add( drop );
			}

			_guildGuifts = gifts;
			return gifts;
		}
	}

	public class ProductWrapper
	{
		[JsonProperty( "products" )]
		public List<Product> Products;
	}

	/// <summary>
	/// Type holds the raw enum value that ConsumableType casts. The display methods dereference the
	/// FindByProduct result without a check.
	/// </summary>
	public class ProductDrop : IConsumable
	{
		[JsonProperty( "type" )]
		public int Type;
		[JsonProperty( "key" )]
		public string Key;
		[JsonProperty( "value" )]
		public int Quantity;
		[JsonProperty( "bonus" )]
		public int Bonus;
		[JsonProperty( "overflow_qty" )]
		public int OverflowQty;
		[JsonProperty( "overflow_currency" )]
		public int OverflowCurrency;

		public string GetID()
		{
			return Key;
		}

		public Consumables.Types ConsumableType()
		{
			return (Consumables.Types) Type;
		}

		public string GetIcon()
		{
			return Consumables.FindByProduct( this ).GetIcon();
		}

		public int GetQuantity()
		{
			return Quantity;
		}

		public string GetLocalizedName()
		{
			return Consumables.FindByProduct( this ).GetLocalizedName();
		}

		public string GetLocalizedDescription()
		{
			return Consumables.FindByProduct( this ).GetLocalizedDescription();
		}

		public int GetSellValue()
		{
			return 0;
		}

		/// <summary>
		/// Cards give card_bundle, chests give chest_bundle, and soft or hard currency gives
		/// currency_bundle. A recipe gives chest_bundle if its key contains "chest"; any other
		/// recipe leaves the layout empty and returns just "_bundle". All other types choose chest
		/// or currency by the same substring test.
		/// </summary>
		public string GetLayout()
		{
			string layout = string.Empty;
			switch( ConsumableType() )
			{
				case Consumables.Types.Card:
					layout = "card";
					break;
				case Consumables.Types.Chest:
					layout = "chest";
					break;
				case Consumables.Types.SoftCurrency:
				case Consumables.Types.HardCurrency:
					layout = "currency";
					break;
				case Consumables.Types.Recipe:
					if( GetID().Contains( "chest" ) ) layout = "chest";
					break;
				default:
					layout = GetID().Contains( "chest" ) ? "chest" : "currency";
					break;
			}
			return layout + "_bundle";
		}
	}

	public class ProductDropWrapper
	{
		[JsonProperty( "drops" )]
		public List<ProductDrop> Drops;
		[JsonProperty( "tokens" )]
		public ProductTokens Tokens;
		[JsonProperty( "next_claim" )]
		public int SubscriptionNextClaimAt;
		/// <summary>
		/// Keeps its empty-string initializer when receipt_id is absent from the JSON.
		/// </summary>
		[JsonProperty( "receipt_id" )]
		public string receipt = string.Empty;
	}

	public class ProductTokens
	{
		[JsonProperty( "inventory" )]
		public int Inventory;
		[JsonProperty( "c" )]
		public int Count;
		[JsonProperty( "e_at" )]
		public long ExpiresAt;
		[JsonProperty( "max" )]
		public int MaxFreeTokens;
		[JsonProperty( "used_count" )]
		public int TotalUsedCount;

		public int Total
		{
			// For example, Inventory 2 and Count 3 give a Total of 5.
			get { return Inventory + Count; }
		}

		/// <summary>
		/// Inventory is spent before Count. Starting from Inventory 1 and Count 3, one call leaves
		/// 0 and 3 and the next leaves 0 and 2. When both are 0, nothing changes and nothing is
		/// reported.
		/// </summary>
		public void ForceRemoveToken()
		{
			if( Inventory > 0 )
			{
				Inventory--;
				return;
			}

			if( Count > 0 ) Count--;
		}
	}
}
