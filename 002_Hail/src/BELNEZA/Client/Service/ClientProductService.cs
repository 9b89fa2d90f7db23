/*
 * Declares JSON-mapped message shapes for match start, reconnect and sync traffic, plus a
 * ProductService that talks to the store, product, prism-shop and stamp-event endpoints. Each
 * ProductService method builds a request on ClientManager.Instance.Client with At, optionally
 * attaches a body and an analytics target, sends it with Get or Post, and unwraps the
 * OZResponseWrapper result. Callbacks that carry a payload receive either the error with a null
 * payload or a null error with the payload, so callers test the error first. The service holds no
 * state of its own, and ClaimStampEvent is the one call that also pushes received drops into
 * client state before answering.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Service
{
	/// <summary>
	/// Status property data as sent by the server; the JsonProperty names, not the C# field names,
	/// are what must match the payload keys.
	/// </summary>
	public class ActivePropertyData
	{
		[JsonProperty(PropertyName = "srcUid")]
		public int SourceUID;
		[JsonProperty(PropertyName = "trgUid")]
		public int TargetUID;

		[JsonProperty(PropertyName = "property_id")]
		public string PropertyID;

		[JsonProperty(PropertyName = "total_applied")]
		public int TotalApplied;

		[JsonProperty(PropertyName = "game_turn_added")]
		public int GameTurnAdded;

		[JsonProperty(PropertyName = "expiry")]
		public int Expiry;

		/// <summary>
		/// Defaults to an empty string so a payload without affinity_icon_id still leaves a
		/// non-null value, since Newtonsoft only assigns members whose keys are present.
		/// </summary>
		[JsonProperty(PropertyName = "affinity_icon_id")]
		public string AffinityIconID = string.Empty;

		[JsonProperty(PropertyName = "affinity_icon_active")]
		public bool AffinityIconActiveProperty;
	}

	/// <summary>
	/// Snapshot used to restore a match on reconnect: seed and turn position plus venue, players,
	/// abilities and active properties.
	/// </summary>
	public class MatchReconnectMessage
	{
		[JsonProperty(PropertyName = "_id")]
		public string MatchId;

		[JsonProperty(PropertyName = "seed")]
		public int Seed;

		[JsonProperty(PropertyName = "last_turn_count")]
		public int LastTurnCount;

		[JsonProperty(PropertyName = "last_turn_index")]
		public int LastTurnIndex;

		[JsonProperty(PropertyName = "async")]
		public bool AsyncMatch;

		[JsonProperty(PropertyName = "venue")]
		public string Venue;

		/// <summary>
		/// Unlike the lists below, this array has no initializer, so it stays null when
		/// actor_turn_counts is absent; StartGameMessage maps the same key to a pre-created
		/// List&lt;int&gt; instead.
		/// </summary>
		[JsonProperty(PropertyName = "actor_turn_counts")]
		public int[] ActorTurnCounts;

		/// <summary>
		/// Lists are created up front so an absent key yields an empty list rather than null for
		/// code that iterates them.
		/// </summary>
		[JsonProperty(PropertyName = "players")]
		public List<PlayerInfo> Players = new List<PlayerInfo>();

		[JsonProperty(PropertyName = "equipped_abilities")]
		public List<EquippedAbilityData> EquippedAbilities = new List<EquippedAbilityData>();

		[JsonProperty(PropertyName = "empowered_abilities")]
		public List<EmpoweredAbilityData> EmpoweredAbilities = new List<EmpoweredAbilityData>();

		[JsonProperty(PropertyName = "active_properties")]
		public List<ActivePropertyData> ActiveProperties = new List<ActivePropertyData>();
	}

	/// <summary>
	/// These match messages carry only match_id (TargetMessage adds an int target), and their
	/// lowercase field names mirror their JSON keys.
	/// </summary>
	public class ResyncMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	public class DesyncMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	/// <summary>
	/// Start-of-match payload; compared with MatchReconnectMessage it has no players, venue or
	/// async flag.
	/// </summary>
	public class StartGameMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
		[JsonProperty(PropertyName = "seed")]
		public int seed;

		[JsonProperty(PropertyName = "last_turn_count")]
		public int LastTurnCount;

		[JsonProperty(PropertyName = "last_turn_index")]
		public int LastTurnIndex;

		[JsonProperty(PropertyName = "equipped_abilities")]
		public List<EquippedAbilityData> EquippedAbilities = new List<EquippedAbilityData>();

		[JsonProperty(PropertyName = "empowered_abilities")]
		public List<EmpoweredAbilityData> EmpoweredAbilities = new List<EmpoweredAbilityData>();

		[JsonProperty(PropertyName = "active_properties")]
		public List<ActivePropertyData> ActiveProperties = new List<ActivePropertyData>();

		[JsonProperty(PropertyName = "actor_turn_counts")]
		public List<int> ActorTurnCounts = new List<int>();
	}

	public class TargetMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;

		[JsonProperty(PropertyName = "target")]
		public int target;
	}

	public class OppReconnectMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	public class OppDisconnectMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	public class CheckConnectionMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	public class ConnectionVerifiedMessage
	{
		[JsonProperty(PropertyName = "match_id")]
		public string match_id;
	}

	/// <summary>
	/// Has no fields, so instances are interchangeable; every call goes through
	/// ClientManager.Instance.Client.
	/// </summary>
	public class ProductService
	{
		public ProductService () {}

		/// <summary>
		/// The server wraps the list in a ProductWrapper, so the callback receives
		/// res.result.Products rather than the wrapper itself.
		/// </summary>
		public void List(System.Action<ResponseError, List<BELNEZA.Client.Model.Product>> callback)
		{
			ClientManager.Instance.Client.At("/products")
				.Get<OZResponseWrapper<ProductWrapper>>(
					(ResponseError err, OZResponseWrapper<ProductWrapper> res) => {
						// On error the payload is passed as null and res is not read.
						if (err != null) {
							callback(err, null);
							return;
						}					
						callback(err, res.result.Products);
					}
				);
		}

		/// <summary>
		/// Loads the whole store in one GET: products, prism shop and stamp events arrive together
		/// in a StoreResponse.
		/// </summary>
		public void GetProductsAndPrismShop(System.Action<ResponseError, StoreResponse> callback)
		{
			ClientManager.Instance.Client.At("/store")
				.Get<OZResponseWrapper<StoreResponse>>(
					(ResponseError err, OZResponseWrapper<StoreResponse> res) => {
						if (err != null) {
							callback(err, null);
							return;
						}
						callback(err, res.result);
					}
					);
		}

		/// <summary>
		/// receipt and useFreeTokens travel as receipt and free_token, and the product id doubles
		/// as the analytics target for this request.
		/// </summary>
		public void Buy(string productId, bool useFreeTokens, string receipt, System.Action<ResponseError, ProductDropWrapper> callback)
		{
			var request = new BuyProductRequest();
			request.productId = productId;
			request.receipt = receipt;
			request.free_token = useFreeTokens;	

			ClientManager.Instance.Client.At("/products/buy")
				.Body(request)
				.AnalyticsTarget (productId)
				.Post<OZResponseWrapper<ProductDropWrapper>> (
					(ResponseError err, OZResponseWrapper<ProductDropWrapper> res) => {
						if (err != null) {
							callback(err, null);
							return;
						}					
						callback(err, res.result);
					}
				);
		}

		/// <summary>
		/// Reuses BuyProductRequest with only productId set, so receipt stays null and free_token
		/// false.
		/// </summary>
		public void BuyPVPChestWithTimer(string productId, System.Action<ResponseError, ProductDropWrapper> callback)
		{
			var request = new BuyProductRequest();
			request.productId = productId;

			ClientManager.Instance.Client.At("/products/chest/timer/buy")
				.Body(request)
				.AnalyticsTarget(productId)
				.Post<OZResponseWrapper<ProductDropWrapper>>(
					(ResponseError err, OZResponseWrapper<ProductDropWrapper> res) =>
					{
						if (err != null)
						{
							callback(err, null);
							return;
						}
						callback(err, res.result);
					}
				);
		}

		/// <summary>
		/// Posts with no body; the answer is the ProductDropWrapper for the claimed chest.
		/// </summary>
		public void ClaimStarChest(System.Action<ResponseError, ProductDropWrapper> callback)
		{
			ClientManager.Instance.Client.At("/products/star-chest/claim")
				.Post<OZResponseWrapper<ProductDropWrapper>>(
					(ResponseError err, OZResponseWrapper<ProductDropWrapper> res) =>
					{
						if (err != null)
						{
							callback(err, null);
							return;
						}
						callback(err, res.result);
					}
				);
		}

		/// <summary>
		/// The body is a one-key dictionary, so the wire key here is product_id, while Buy's
		/// request object uses productId.
		/// </summary>
		public void ClaimSubscription(string productId, System.Action<ResponseError, ProductDropWrapper> callback)
		{
			Dictionary<string, string> parms = new Dictionary<string, string>();

			parms["product_id"] = productId;

			ClientManager.Instance.Client.At("/products/subscription/claim")
				.Body(parms)
				.Post<OZResponseWrapper<ProductDropWrapper>>(
					(ResponseError err, OZResponseWrapper<ProductDropWrapper> res) =>
					{
						if (err != null)
						{
							callback(err, null);
							return;
						}
						callback(err, res.result);
					}
				);
		}

		/// <summary>
		/// The callback gets an explicit null error, which equals err at that point, so this
		/// behaves like the other methods.
		/// </summary>
		public void GetPrismShop(System.Action<ResponseError, PrismShop> callback)
		{
			ClientManager.Instance.Client.At("/products/prism/get")
				.Get<OZResponseWrapper<PrismShop>>(
					(ResponseError err, OZResponseWrapper<PrismShop> res) => {
						if (err != null) {
							callback(err, null);
							return;
						}
						callback(null, res.result);
					}
				);
		}

		/// <summary>
		/// Refresh is sent as a GET like the plain read; only the path differs, and the full
		/// refreshed PrismShop comes back.
		/// </summary>
		public void PayToRefreshPrismShop(System.Action<ResponseError, PrismShop> callback)
		{
			ClientManager.Instance.Client.At("/products/prism/refresh")
				.Get<OZResponseWrapper<PrismShop>>(
					(ResponseError err, OZResponseWrapper<PrismShop> res) => {
						if (err != null) {
							callback(err, null);
							return;
						}
						callback(null, res.result);
					});
		}

		/// <summary>
		/// The PrismShopItem itself is the body, so its serialized members, including BuyMulti,
		/// reach the server; GetID() labels the analytics target.
		/// </summary>
		public void BuyPrismShopItem(PrismShopItem item, System.Action<ResponseError, PrismShop> callback)
		{
			ClientManager.Instance.Client.At("/products/prism/item/buy")
				.Body(item)
				.AnalyticsTarget (item.GetID())
				.Post<OZResponseWrapper<PrismShop>>(
					(ResponseError err, OZResponseWrapper<PrismShop> res) =>
					{
						if (err != null)
						{
							callback(err, null);
							return;
						}
						callback(null, res.result);
					}
					);
		}

		/// <summary>
		/// Has no payload: readiness is signalled only by whether err is null, and the callback
		/// runs on success and failure alike. Background() is applied to this request only.
		/// </summary>
		public void IsFyberRewardsReady(string productId, System.Action<ResponseError> callback)
		{
			Dictionary<string, string> parms = new Dictionary<string, string>();
			parms["productId"] = productId;

			ClientManager.Instance.Client.At("/products/video-ad/ready")
				.AnalyticsTarget (productId)
				.Background()
				.Body(parms)
				.Post<BaseResponseWrapper>(
					(ResponseError err, BaseResponseWrapper res) => {
						callback(err);
					}
				);
		}

		/// <summary>
		/// Sets BuyMulti on the caller's own item before delegating, so the flag is still true on
		/// that object afterwards; reset it before reusing the item for a single purchase.
		/// </summary>
		public void BuyMultiplePrismShopItems(PrismShopItem item, System.Action<ResponseError, PrismShop> callback)
		{
			item.BuyMulti = true;
			BuyPrismShopItem(item, callback);
		}

		/// <summary>
		/// The quantity is sent as qty under the fixed analytics target essence; success is
		/// reported as a null error with no data.
		/// </summary>
		public void PurchaseEssence(int essenceQuantity,System.Action<ResponseError> callback)
		{
			Dictionary<string,object> request = new Dictionary<string, object>();
			request["qty"] = essenceQuantity;

			ClientManager.Instance.Client.At("/products/essence")
				.Body(request)
				.AnalyticsTarget("essence")
				.Post<BaseResponseWrapper>(
					(ResponseError err, BaseResponseWrapper res) =>
					{
						if (err != null)
						{
							callback(err);
							return;
						}
						callback(null);
					}
					);
		}

		/// <summary>
		/// Posts recipe_id and product_id together; the callback gets only an error or null.
		/// </summary>
		public void StartPVPChestTimer(string recipeId, string productId, System.Action<ResponseError> callback)
		{
			Dictionary<string, object> request = new Dictionary<string, object>();
			request["recipe_id"] = recipeId;
			request["product_id"] = productId;

			ClientManager.Instance.Client.At("/products/timer/start")
				.Body(request)
				.Post<BaseResponseWrapper>(
					(ResponseError err, BaseResponseWrapper res) =>
					{
						if (err != null)
						{
							callback(err);
							return;
						}
						callback(null);
					}
				);
		}

		/// <summary>
		/// Claims a stamp event, then feeds its drops into client state before the callback fires,
		/// so the caller already sees the updated consumables.
		/// </summary>
		public void ClaimStampEvent(string type, string eventId, System.Action<ResponseError, ClaimStampEventResponse> callback)
		{
			Dictionary<string, object> parms = new Dictionary<string, object>();
			parms["type"] = type;
			parms["eventId"] = eventId;

			ClientManager.Instance.Client.At("/stamp-event/claim")
				.Body(parms)
				.Post<OZResponseWrapper<ClaimStampEventResponse>>(
					(ResponseError err, OZResponseWrapper<ClaimStampEventResponse> res) =>
					{
						if (err != null)
						{
							callback(err, null);
							return;
						}

						// Copies each ProductDrop into a List<IConsumable>, because generic lists
						// are invariant and a List<ProductDrop> is not a List<IConsumable>.
						List<IConsumable> drops = new List<IConsumable>();

						foreach(ProductDrop drop in res.result.Drops) 
						{
							drops.Add(drop);
						}

						// With no drops the list is empty and the update still runs before the
						// callback.
						Consumables.UpdateClientWithDrops(drops, "placeholder");

						callback(null, res.result);
					}
					);
		}
	}

	/// <summary>
	/// Request body shared by Buy and BuyPVPChestWithTimer.
	/// </summary>
	public class BuyProductRequest
	{
		public string productId;
		public string receipt;
		public bool free_token;
	}

	public class BuyPrismProductRequest
	{
		public int _uid;
	}

	/// <summary>
	/// Payload of /store as unwrapped by GetProductsAndPrismShop.
	/// </summary>
	public class StoreResponse
	{
		[JsonProperty("products")]
		public List<Product> Products;

		[JsonProperty("prism_shop")]
		public PrismShop PrismShop;

		[JsonProperty("stamp_events")]
		public List<UserStampEvent> UserStampEvents;
	}

	/// <summary>
	/// Result of a stamp-event claim: the updated stamp events and the drops that ClaimStampEvent
	/// applies to the client.
	/// </summary>
	public class ClaimStampEventResponse
	{
		[JsonProperty("stamp_events")]
		public List<UserStampEvent> StampEvents;

		[JsonProperty("drops")]
		public List<ProductDrop> Drops;
	}
}
