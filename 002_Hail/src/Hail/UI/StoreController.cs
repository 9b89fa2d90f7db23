/*
 * Builds and runs the in-game store. It pulls product lists from the store provider, sorts them
 * into sections with header info and product views, and routes buy taps to checkout popups and
 * purchase calls. GetStore either fetches fresh data or reuses the cached data, then
 * InternalUpdateStore rebuilds every section and tells the tab view to redraw. Section expiry
 * timers and finished purchases set RefreshStore, which a one-second coroutine turns into a forced
 * fetch. The closest expiry time is kept in PlayerPrefs per user, so a later open can tell whether
 * the cached data is stale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hail;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using UnityEngine;
using Newtonsoft.Json;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;

namespace Hail.UI
{
	/// <summary>
	/// Registered in the ServiceLocator under all three of its interfaces, so other UI code reaches
	/// views, drop display and refresh through this one instance.
	/// </summary>
	public class StoreController : IStoreProductViewsProvider, IStoreDropHandler, IStoreRefresher
	{
		/// <summary>
		/// Keys for the product and header dictionaries. None collects products whose category
		/// failed to parse or has no store section; it gets a list like the others, so indexing by
		/// any value is safe after a rebuild.
		/// </summary>
		public enum Section
		{
			None = -1,
			Cards = 0,
			Offer = 1,
			Event = 2,
			Guild = 3,
			Chests = 4,
			HardCurrency = 5,
			SoftCurrency = 6,
			Tournament = 7,
			Subscriptions = 8,
		}

		/// <summary>
		/// Matches payload JSON shaped as an object with a "display" member that holds the section
		/// header fields.
		/// </summary>
		public class SectionInfoWrapper
		{
			[JsonProperty("display")]
			public SectionInfo SectionInfo;
		}

		public class SectionInfo
		{
			[JsonProperty("title")]
			public string Title = string.Empty;
			[JsonProperty("msg")]
			public string Message = string.Empty;
			[JsonProperty("img")]
			public string HeaderImage = string.Empty;
			[JsonProperty("info_txt")]
			public string Info = string.Empty;
			[JsonProperty("pf")]
			public string Prefab = string.Empty;

			/// <summary>
			/// These ignored fields are never read from JSON; StoreDisplayInfoForDisplay fills them
			/// after parsing.
			/// </summary>
			[JsonIgnore]
			public double ExpireTimestamp;
			[JsonIgnore]
			public Action OnTimerExpire;
			[JsonIgnore]
			public Section Section;
		}


		public IUserStatProvider UserStatProvider;
		public IStoreProvider StoreProvider;
		private StoreTabController _storeView;

		/// <summary>
		/// Holds one header per section: the first product in a section whose payload yields
		/// display info wins.
		/// </summary>
		private Dictionary<Section, SectionInfo> _displayInfoBySection = new Dictionary<Section, SectionInfo>();
		private Dictionary<Section, List<StoreProduct>> _productsBySection = new Dictionary<Section, List<StoreProduct>>();
		/// <summary>
		/// Static, so every StoreController shares it, and each rebuild clears it for all of them.
		/// </summary>
		private static Dictionary<string, StoreProductView> _viewById = new Dictionary<string, StoreProductView>();

		private const string PREFS_STORE_CLOSEST_EXPIRE_TIME_KEY = "store_closest_expire_time";
		/// <summary>
		/// Cached closest expiry in seconds. StoreClosestExpireTime only lowers it, and
		/// ShouldUpdateStore reloads it from PlayerPrefs.
		/// </summary>
		private double _closestExpireTime = 0.0f;

		/// <summary>
		/// Screen position of the tapped widget, saved at every buy or claim, used later as the
		/// origin for drop FX.
		/// </summary>
		private Vector3 _lastPurchasedWidgetPos;

		public StoreController(StoreTabController storeView)
		{
			_storeView = storeView;
			ServiceLocator.Register<IStoreProductViewsProvider>(this);
			ServiceLocator.Register<IStoreDropHandler>(this);
			ServiceLocator.Register<IStoreRefresher>(this);
			UserStatProvider = ServiceLocator.Get<IUserStatProvider>();
			StoreProvider = ServiceLocator.Get<IStoreProvider>();

			// The poller runs on the view's MonoBehaviour, so Unity stops it when that object is
			// destroyed or deactivated.
			_storeView.StartCoroutine(CheckStoreUpdate());
		}

		/// <summary>
		/// Flag read by CheckStoreUpdate. Setting it to true causes a forced fetch within about one
		/// second.
		/// </summary>
		public bool RefreshStore
		{
			get;
			set;
		}

		/// <summary>
		/// Only undoes the ServiceLocator registrations; the polling coroutine stays tied to the
		/// view's lifetime.
		/// </summary>
		public void CleanReferences()
		{
			ServiceLocator.Unregister<IStoreProductViewsProvider>(this);
			ServiceLocator.Unregister<IStoreDropHandler>(this);
			ServiceLocator.Unregister<IStoreRefresher>(this);
		}

		/// <summary>
		/// Get new Store from server
		/// </summary>
		public void GetStore(bool forceUpdate = false)
		{
			// A fetch error leaves the sections as they were and skips the view update. The cached
			// path rebuilds right away from whatever StoreProvider already holds.
			if (ShouldUpdateStore() || forceUpdate)
			{
				StoreProvider.GetStore((err) =>
				{
					if (err == null)
					{
						InternalUpdateStore();
					}
				});
			}
			else
			{
				InternalUpdateStore();
			}
		}

		private void OnStoreTimerExpired()
		{
			// Bound as OnTimerExpire on timed sections, so an expiring section header leads to a
			// forced refetch on the next poll.
			RefreshStore = true;
		}

		private IEnumerator CheckStoreUpdate()
		{
			while (true)
			{ // forever
				if (RefreshStore)
				{
					// The flag is cleared before fetching, so a purchase or timer that sets it
					// again during the fetch queues one more refresh.
					RefreshStore = false;
					GetStore(true);
				}
				yield return new WaitForSeconds(1.0f);
			}
		}

		private bool ShouldUpdateStore()
		{

			// A null product list means nothing has been fetched yet, so a fetch is needed.
			if (StoreProvider.Products == null)
			{
				return true;
			}

			/* check expire time of store is updated or not */
			_closestExpireTime = GetClosestExpireTime();
			double utcTime = ClientManager.Instance.GetUTCTime();
			if (_closestExpireTime < utcTime)
			{
				return true;
			}

			/* check it is under same league or not */
			int leagueNow = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.League;
			UserStat prevUserStat = ServiceLocator.Get<IUserStatProvider>().PreviousUserStat;
			// With no previous stat the old league is taken to be the current one, so a missing
			// history never forces a fetch by itself.
			int leagueOld = (prevUserStat == null) ? leagueNow : (int)prevUserStat.League;
			if (leagueOld != leagueNow)
			{
				return true;
			}

			return false;
		}

		private void InternalUpdateStore()
		{
			// Clears and refills every section dictionary first, then the view reads them through
			// GetProductsForSection and GetDisplayInfoSection.
			UpdateProductDictionary(StoreProvider.Products, StoreProvider.PrismShop);
			OnProductsUpdated();
		}

		#region Store Expire Time

		private double GetClosestExpireTime()
		{
			/* get current time in seconds */
			System.TimeSpan span;
			// The default "no expiry known" value is DateTime.MaxValue in seconds since the Unix
			// epoch, far in the future, so ShouldUpdateStore does not see it as expired.
			System.DateTime utcStarttimeMax = System.DateTime.MaxValue;
			System.DateTime _startTime = new System.DateTime(1970, 1, 1, 0, 0, 0);//Timezone: Utc Time
			span = utcStarttimeMax.ToUniversalTime() - _startTime;

			/* get closest expire time from prefs */
			double expireTime = (double)span.TotalSeconds;
			// With no logged-in user the far-future default is returned without reading
			// PlayerPrefs.
			string userId = GetUserId();
			if (!String.IsNullOrEmpty(userId))
			{
				string keyExpireTime = userId + PREFS_STORE_CLOSEST_EXPIRE_TIME_KEY;
				if (PlayerPrefs.HasKey(keyExpireTime))
				{
					// The value is stored as a float, so it comes back as a single-precision
					// number widened to double.
					expireTime = (double)PlayerPrefs.GetFloat(keyExpireTime);
				}

				// A stored zero or negative value counts as no expiry and falls back to the
				// far-future default.
				if (expireTime <= 0)
				{
					expireTime = span.TotalSeconds;
				}
			}

			return expireTime;
		}

		private string GetUserId()
		{
			IUserProvider userProvider = ServiceLocator.Get<IUserProvider>();
			if (userProvider != null && userProvider.User != null)
			{
				return userProvider.User.Id;
			}

			return string.Empty;
		}

		private void StoreClosestExpireTime(double expireTime)
		{
			// Only saves a time at or before the cached closest one. For example, with 5000
			// cached, 4000 is saved and 6000 is dropped. While the cache is still 0, every
			// positive time is dropped.
			if (expireTime <= 0 || _closestExpireTime < expireTime)
				return;

			string userId = string.Empty;
			IUserProvider userProvider = ServiceLocator.Get<IUserProvider>();
			if (userProvider != null && userProvider.User != null)
			{
				userId = userProvider.User.Id;
			}
			// The key is the user id followed by the constant. With no user it is the bare
			// constant, whereas GetClosestExpireTime does not read PlayerPrefs at all without a
			// user id.
			string keyExpireTime = userId + PREFS_STORE_CLOSEST_EXPIRE_TIME_KEY;
			PlayerPrefs.SetFloat(keyExpireTime, (float)expireTime);
			PlayerPrefs.Save();

			_closestExpireTime = expireTime;
		}
		#endregion

		private void UpdateProductDictionary(List<Product> productList, PrismShop prismShop)
		{
			// Full rebuild: nothing from the previous store state is kept, including the shared
			// view map.
			_displayInfoBySection.Clear();
			_productsBySection.Clear();
			_viewById.Clear();

			// Every section gets an empty list up front, so the indexing below and in
			// GetActiveSubscription never misses a key.
			_productsBySection.Add(Section.Cards, new List<StoreProduct>());
			_productsBySection.Add(Section.Offer, new List<StoreProduct>());
			_productsBySection.Add(Section.Event, new List<StoreProduct>());
			_productsBySection.Add(Section.Guild, new List<StoreProduct>());
			_productsBySection.Add(Section.Chests, new List<StoreProduct>());
			_productsBySection.Add(Section.HardCurrency, new List<StoreProduct>());
			_productsBySection.Add(Section.SoftCurrency, new List<StoreProduct>());
			_productsBySection.Add(Section.Tournament, new List<StoreProduct>());
			_productsBySection.Add(Section.Subscriptions, new List<StoreProduct>());
			_productsBySection.Add(Section.None, new List<StoreProduct>());


			for (int i = 0; i < productList.Count; i++)
			{
				StoreProduct prod = CreateStoreProductFromProduct(productList[i]);
				StoreProductView view = new StoreProductView(productList[i]);
				prod.ViewId = view.ViewId;

				// The view is registered before the league filter, so chests from other leagues
				// can still be looked up by id even though they are not listed.
				AddViewForProduct(view);

				// A store chest is listed only when its view's league equals the player's current
				// league.
				if (prod.SectionType == Section.Chests && view.League != UserStatProvider.UserStat.League)
				{
					// Don't show other chests
					continue;
				}

				_productsBySection[prod.SectionType].Add(prod);
				// Only the first product in a section that has usable display JSON supplies that
				// section's header.
				StoreDisplayInfoForDisplay(prod.SectionType, productList[i]);
			}

			StoreProduct activeSub = GetActiveSubscription();
			if (activeSub != null)
			{
				// With an active subscription, its buy tap becomes a claim, and every product in
				// the Subscriptions section is marked SubscriptionActive. That includes the active
				// one when it sits in that section rather than in None.
				activeSub.BuyAction = ClaimSubscription;
				DeactivateProducts(_productsBySection[Section.Subscriptions] );
			}

			// add definition for all the card shop items, which are hanlded by a separate service
			if (prismShop != null && prismShop.Products != null)
			{
				// The card shop header is added only if no regular product already gave the Cards
				// section one.
				StoreDisplayInfoForDisplay(Section.Cards, prismShop);
				for (int i = 0; i < prismShop.Products.Count; i++)
				{
					StoreProduct prod = new StoreProduct(prismShop.Products[i]);
					StoreProductView view = new StoreProductView(prismShop.Products[i]);
					prod.ViewId = view.ViewId;

					AddViewForProduct(view);

					// Card shop items always go to Cards with BuyCardShopItem, whatever the source
					// item holds.
					prod.BuyAction = BuyCardShopItem;
					prod.SectionType = Section.Cards;
					_productsBySection[prod.SectionType].Add(prod);
				}
			}
		}

		private StoreProduct CreateStoreProductFromProduct(Product p)
		{
			StoreProduct prod = new StoreProduct(p);
			// BuyStoreProduct is the default action. Only STORE_CHEST swaps it for BuyChest below.
			prod.BuyAction = BuyStoreProduct;

			ProductsManager.ProductCategory cat = ProductsManager.ProductCategory.HIDDEN;
			try
			{
				// The parse ignores case, so "event" and "EVENT" both map to EVENT. A category
				// that does not parse stays HIDDEN, which, like any category not listed below,
				// lands in Section.None.
				cat = (ProductsManager.ProductCategory)Enum.Parse(typeof(ProductsManager.ProductCategory), p.Category, true);
			}
			catch { }
			Section s = Section.None;

			switch (cat)
			{
				case ProductsManager.ProductCategory.TARGETED_OFFER:
					{
						s = Section.Offer;
						break;
					}
				case ProductsManager.ProductCategory.EVENT:
					{
						s = Section.Event;
						break;
					}
				case ProductsManager.ProductCategory.GUILD_OFFER:
					{
						s = Section.Guild;
						break;
					}
				case ProductsManager.ProductCategory.STORE_CHEST:
					{
						s = Section.Chests;
						prod.BuyAction = BuyChest;
						break;
					}
				case ProductsManager.ProductCategory.VAULT:
					{
						s = Section.HardCurrency;
						break;
					}
				case ProductsManager.ProductCategory.ESSENCE:
					{
						s = Section.SoftCurrency;
						break;
					}
				case ProductsManager.ProductCategory.TICKETS:
					{
						s = Section.Tournament;
						break;
					}
				case ProductsManager.ProductCategory.SUBSCRIPTION:
					{
						s = Section.Subscriptions;
						break;
					}
			}

			prod.SectionType = s;
			return prod;
		}

		private void StoreDisplayInfoForDisplay(Section section, Product p)
		{
			if (!_displayInfoBySection.ContainsKey(section))
			{
				// The payload is turned back into a JSON string and parsed into the wrapper. A
				// null or empty payload adds nothing, so a later product in the same section can
				// still supply the header.
				string payload = (p.Payload == null) ? string.Empty : p.Payload.ToString();
				if (!string.IsNullOrEmpty(payload))
				{
					SectionInfoWrapper wrapper = JsonConvert.DeserializeObject<SectionInfoWrapper>(payload);
					if (wrapper.SectionInfo != null)
					{
						// Set Timer if this product should expire
						double expireTime = p.ExpiresAt;
						// Only a positive ExpiresAt arms the section timer and may lower the
						// stored closest expiry.
						if (expireTime > 0)
						{
							wrapper.SectionInfo.ExpireTimestamp = expireTime;
							wrapper.SectionInfo.OnTimerExpire = OnStoreTimerExpired;
							StoreClosestExpireTime(expireTime);
						}
						wrapper.SectionInfo.Section = section;
						_displayInfoBySection.Add(section, wrapper.SectionInfo);
					}
				}
			}
		}

		private void StoreDisplayInfoForDisplay(Section section, PrismShop p)
		{
			if (!_displayInfoBySection.ContainsKey(section))
			{
				// The card shop has no display JSON, so its header is an empty SectionInfo that
				// carries only the section and any expiry timer.
				SectionInfo info = new SectionInfo();
				// Set Timer if this product should expire
				if (p.ExpiresAt > 0)
				{
					info.ExpireTimestamp = p.ExpiresAt;
					info.OnTimerExpire = OnStoreTimerExpired;
					StoreClosestExpireTime(p.ExpiresAt);
				}
				info.Section = section;
				_displayInfoBySection.Add(section, info);
			}
		}

		private void DeactivateProducts(List<StoreProduct> products)
		{
			for (int i = 0; i < products.Count; i++)
			{
				// The flag is set on every product in the list.
				products[i].Active = StoreProductAvailability.SubscriptionActive;
			}
		}

		private void OnProductsUpdated()
		{
			_storeView.UpdateView();
		}

		public void BuyCardShopItem(StoreProduct storeProduct, Vector3 widgetPos)
		{
			_lastPurchasedWidgetPos = widgetPos;
			PrismShopItem item = storeProduct.ProductObj as PrismShopItem;

			// Returns without opening a popup when the product is not a card shop item or has a
			// maximum quantity of zero or less.
			if (item == null || item.MaxQuantity <= 0) 
			{
				return;
			}

			// The id is captured so the flows can find the rebuilt product after
			// InternalUpdateStore replaces the StoreProduct objects.
			string id = storeProduct.Id;

			var popup = WindowsManager.Open<StoreCardCheckoutPopupController>("Hail/4.0_Store/4.2.2_CardCheckout", UILayer.POPUP, false);
			// The first callback buys one card and the second buys in bulk. Both reuse the same
			// popup instance.
			popup.Init(storeProduct, () =>
				{
					PurchaseCardFlow(id, item, popup);
				}, () => 
				{
					PurchaseMultiCardFlow(id, item, popup);
				});
		}

		private void PurchaseCardFlow(string id, PrismShopItem item, StoreCardCheckoutPopupController popup)
		{
			StoreUtilities.OnPurchasePrism(item, true, (success) =>
				{
					// Rebuilds on success and on failure alike, so the sections match
					// StoreProvider's data after the purchase call.
					InternalUpdateStore();

					if(!success)
					{
						popup.Close();
						return;
					}

					popup.ShowSuccessCallout();

					StoreProduct storeProduct = null;
					var section = _productsBySection[Section.Cards];
					// Looks the id up in the freshly rebuilt Cards list, because the StoreProduct
					// instances from before the rebuild are no longer in the section.
					for(int i=0; i<section.Count; i++)
					{
						if(section[i].Id.Equals(id))
						{
							storeProduct = section[i];
							break;
						}
					}

					if(storeProduct != null)
					{
						PrismShopItem updatedItem = storeProduct.ProductObj as PrismShopItem;
						// The callbacks are rebound to the updated item, so a repeated buy from
						// the same popup uses the latest data.
						popup.Refresh(storeProduct, () =>
							{
								PurchaseCardFlow(id, updatedItem, popup);
							}, () =>
							{
								PurchaseMultiCardFlow(id, updatedItem, popup);
							});
						popup.PlayBuyOne();
					}
					else
					{
						// Closes the popup when the item no longer appears in the Cards section.
						popup.Close();
					}
				});
		}
			
		private void PurchaseMultiCardFlow(string id, PrismShopItem item, StoreCardCheckoutPopupController popup)
		{            
			StoreUtilities.OnPurchaseMultiplePrism(item, true, (success) =>
				{
					InternalUpdateStore();

					if(!success)
					{
						popup.Close();
						return;
					}

					// On success the popup stays open and only plays the buy-all animation; its
					// completion callback does nothing.
					popup.PlayBuyAll(() =>
						{
						});
				});
		}

		private void BuyChest(StoreProduct storeProduct, Vector3 widgetPos)
		{
			_lastPurchasedWidgetPos = widgetPos;
			var popup = WindowsManager.Open<StoreChestCheckoutPopupController>("Hail/4.0_Store/4.2.3_ChestCheckout", UILayer.POPUP, false);
			popup.Init(storeProduct,() => 
				{
					Product product = storeProduct.ProductObj as Product;
					if (product != null)
					{
						// An in-app purchase goes ahead even when UserCanBuy is false. Any other
						// currency the player cannot afford leads to the hard-currency upsell.
						if (StoreUtilities.UserCanBuy(storeProduct) || storeProduct.PriceType == Types.InAppPurchase)
						{
							BuyProduct(product, storeProduct,() =>
								{ 
									popup.Close();
								});
						}
						else
						{
							popup.Close();
							UpsellPopupController upsell = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP, false);
							// The upsell gets the product price truncated to an int.
							upsell.Init(UpsellPopupController.UpsellState.BuyHardCurrency, true, (int)product.Price,() =>
								{ 
								});
						}

					}
				});
		}

		private bool IsBundle(StoreProduct product)
		{
			StoreProductView view = GetViewForStoreProduct(product.ViewId);

			if(view != null)
			{
				// An Offer section product counts as a bundle even with no contents. Otherwise a
				// bundle needs a registered view with at least one content entry, and a product
				// with no registered view is never a bundle.
				return (product.SectionType == Section.Offer || (view.Contents != null && view.Contents.Count > 0));
			}

			return false;
		}

		public void BuyStoreProduct(StoreProduct storeProduct, Vector3 widgetPos)
		{
			_lastPurchasedWidgetPos = widgetPos;
			Product product = storeProduct.ProductObj as Product;
			if (product != null)
			{
				// In-app purchases skip the checkout popup and go straight to BuyProduct without a
				// close callback.
				if (storeProduct.PriceType == Types.InAppPurchase)
				{
					BuyProduct(product, storeProduct);
				}
				else
				{
					string popupPath = "Hail/4.0_Store/4.2.1_CurrencyCheckout";

					// Guild is checked first, so a guild product with contents gets the guild
					// popup rather than the bundle popup.
					if(storeProduct.SectionType == Section.Guild)
					{
						popupPath = "Hail/4.0_Store/4.2.4.1_GuildGiftCheckout";
					}
					else if(IsBundle(storeProduct))
					{
						popupPath = "Hail/4.0_Store/4.2.4_BundleCheckout";
					}

					var popup = WindowsManager.Open<StoreCheckoutPopupController>(popupPath, UILayer.POPUP, false);
					popup.Init(storeProduct,() => 
					{
						// Affordability is checked again when the player confirms, not when the
						// popup opens.
						if (StoreUtilities.UserCanBuy(storeProduct))
						{
							BuyProduct(product, storeProduct,() =>
							{
								popup.Close();
							});
						}
						else if (storeProduct.PriceType == Types.HardCurrency)
						{
							popup.Close();
							UpsellPopupController upsell = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP, false);
							upsell.Init(UpsellPopupController.UpsellState.BuyHardCurrency, true, (int)product.Price,() =>
							{
							});
						}
						else if (storeProduct.PriceType == Types.SoftCurrency)
						{
							popup.Close();
							UpsellPopupController upsell = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP, false);
							// The soft-currency upsell offers another currency. If the player can
							// afford it afterwards, BuyStoreProduct runs again and opens a fresh
							// checkout popup.
							upsell.Init(UpsellPopupController.UpsellState.UseOtherCurrency, true, (int)product.Price,() =>
							{
                                    if (StoreUtilities.UserCanBuy(storeProduct))
                                    {
                                        BuyStoreProduct(storeProduct, widgetPos);
                                    }
							});
						}
					});
				}
			}
		}

		private void ClaimSubscription(StoreProduct storeProduct, Vector3 widgetPos)
		{
			if (storeProduct == null)
				return;
			
			_lastPurchasedWidgetPos = widgetPos;
			// A direct cast, unlike the "as" casts in the buy paths.
			Product pro = (Product)storeProduct.ProductObj;
			// Top-bar updates stay locked until the drop display ends, or until the error branch
			// below unlocks them.
			GlobalTopBarController.LockUpdates(true);
			ProductsManager.Instance.ClaimSubscription(pro,(err, res) =>
			{
				if (err == null && res != null)
				{
					ShowDropsReceived(res.Drops);
				}
				else
				{
					GlobalTopBarController.LockUpdates(false);
				}
					// The store is rebuilt whatever the claim result was.
					InternalUpdateStore();
			});
		}

		private void BuyProduct(Product product, StoreProduct storeProduct, Action callback = null)
		{
			// The product's own ID is used as the view key, so the view map must hold a view
			// registered under that ID.
			StoreProductView view = GetViewForStoreProduct(product.ID);
			string chestID = string.Empty;
			// A view id containing "chest" makes the product itself the chest. Otherwise the loop
			// does not stop at the first match, so the last content key containing "chest" wins.
			if(view.ViewId.Contains("chest"))
			{
				chestID = view.ViewId;
			}
			else if(view.Contents != null)
			{
				for(int i=0; i<view.Contents.Count; i++)
				{
					string key = view.Contents[i].Key;
					if(!string.IsNullOrEmpty(key) && key.Contains("chest"))
					{
						chestID = key;
					}
				}
			}

			int guaranteedSoft = 0;
			int guaranteedHard = 0;
			Dictionary<string, int> guaranteedCards = null;
			Dictionary<string, int> ticketDrops = null;

			// Guaranteed contents are gathered only for chest purchases; all other purchases show
			// their drops without a split.
			if(!string.IsNullOrEmpty(chestID))
			{
				guaranteedSoft = GetGuaranteedSoftCurrInBundle(storeProduct, view);
				guaranteedHard = GetGuaranteedHardCurrInBundle(storeProduct, view);
				guaranteedCards = GetGuaranteedCardsInBundle(storeProduct, view);
				ticketDrops = GetGuaranteedTicketsInBundle(storeProduct, view);
			}

			GlobalTopBarController.LockUpdates(true);
			WindowsManager.ShowLoading(LoadingViewType.IAP, true, false);
			// The loading overlay opened just above is hidden first in both branches of the
			// result.
			ProductsManager.Instance.BuyProduct(product, (err, drops) =>
			{
				WindowsManager.HideLoading(LoadingViewType.IAP);

				if (err != null)
				{
					StoreUtilities.ShowPurchaseError(err.message);
					if (callback != null)
					{
						callback.Invoke();
					}
				}
				else
				{
					if (storeProduct.PriceType == Types.HardCurrency)
					{
						// Deducts the price from the top-bar display right away. For example, a
						// price of 150 hard currency calls UpdateHardCurrency with -150.
						GlobalTopBarController.UpdateHardCurrency(false, -(int)storeProduct.Price, null);
					}
					else if (storeProduct.PriceType == Types.SoftCurrency)
					{
						GlobalTopBarController.UpdateSoftCurrency(false, -(int)storeProduct.Price, null);
					}

					if(!string.IsNullOrEmpty(chestID))
					{
						ShowDropsReceived(drops.Drops, chestID, guaranteedSoft, guaranteedHard, guaranteedCards, ticketDrops);
					}
					else
					{
						ShowDropsReceived(drops.Drops);
					}

					WindowsManager.ShowLoading(LoadingViewType.UI, true, false);

					// Declared before it is assigned so the lambda can refer to itself and
					// unregister after its first run.
					Action onComplete = null;
					onComplete = () => {
						WindowsManager.HideLoading(LoadingViewType.UI);

						if(callback != null)
						{
							callback.Invoke();
						}

						StoreProvider.UnregisterOnGetStoreComplete(onComplete);
					};
					// Registered before RefreshStore is set, so the fetch that the poller starts
					// is sure to find the handler. The UI loading overlay stays up until that
					// fetch completes.
					StoreProvider.RegisterOnGetStoreComplete(onComplete);

					RefreshStore = true;
				}
			});
		}

		/// <summary>
		/// Returns null for a section without a header, including every section before the first
		/// rebuild.
		/// </summary>
		public SectionInfo GetDisplayInfoSection(Section section)
		{
			SectionInfo info;
			if (_displayInfoBySection.ContainsKey(section))
			{
				info = _displayInfoBySection[section];
				return info;
			}

			return null;
		}

		/// <summary>
		/// Returns null before the first rebuild. Afterwards every section has a list, possibly
		/// empty.
		/// </summary>
		public List<StoreProduct> GetProductsForSection(Section section)
		{
			List<StoreProduct> products;
			if (_productsBySection.ContainsKey(section))
			{
				products = _productsBySection[section];
				return products;
			}

			return null;
		}

		public void AddViewForProduct(StoreProductView view)
		{
			// Views with an empty id are never stored, so they cannot be looked up.
			if (string.IsNullOrEmpty(view.ViewId))
			{
				return;
			}

			// The first view registered under an id is kept, and later duplicates are ignored.
			if (!_viewById.ContainsKey(view.ViewId))
			{
				_viewById.Add(view.ViewId, view);
			}
		}

		public StoreProductView GetViewForStoreProduct(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			if (_viewById != null && _viewById.ContainsKey(id))
			{
				return _viewById[id];
			}

			return null;
		}

		private bool IsTournamentTicket(string id)
		{
			// A plain substring test: any id containing "tournament_token" counts as a ticket.
			return !string.IsNullOrEmpty(id) && id.Contains("tournament_token");
		}

		private string GetTournamentTokenId(string id)
		{
			// The format string comes from the gamedata constant "tournament_token_format".
			string tourFormat = ServiceLocator.Get<IGamedataProvider>().Gamedata.Constants.GetStringConstant("tournament_token_format");
			if (id.Contains(tourFormat))
			{
				// An id that contains the format is split on underscores, and the part at index 2
				// is appended to the format. For example, parts p0_p1_p2_p3 give the format
				// followed by p2. Ids without the format, or with fewer than three parts, come
				// back unchanged.
				string[] arr = id.Split('_');
				if (arr.Length > 2)
				{
					return tourFormat + arr[2];
				}
			}

			return id;
		}

		#region StoreDropHandler
		/// <summary>
		/// Skips the chest reveal and plays FX for every drop at the last tapped widget.
		/// ShowFXForDrops also unlocks the top bar.
		/// </summary>
		public void ShowDropsReceived(List<ProductDrop> drops)
		{
			List<StoreTabController.StoreDropFXConfig> configs = CreateFxConfigsForDrops(drops);
			ShowFXForDrops(configs, _lastPurchasedWidgetPos);
		}

		public void ShowDropsReceived(List<ProductDrop> drops, string chestId, int guaranteedSoft, int guaranteedHard, Dictionary<string, int> guaranteedCards, Dictionary<string, int> guaranteedTickets)
		{
			Action onRevealComplete = null;
			// Drops are split only when the chest bundle guarantees something, and the guaranteed
			// ones are then played as FX after the reveal.
			if (guaranteedSoft > 0 || guaranteedHard > 0 || (guaranteedCards != null && guaranteedCards.Count > 0) || 
			    (guaranteedTickets != null && guaranteedTickets.Count > 0))
			{
				// This removes the guaranteed drops from the list passed in, so the reveal built
				// below shows only the remaining drops.
				List<ProductDrop> guaranteedDrops = SplitGuaranteedFromChestDrops(drops, guaranteedSoft, guaranteedHard, guaranteedCards, guaranteedTickets);
				List<StoreTabController.StoreDropFXConfig> fxList = CreateFxConfigsForDrops(guaranteedDrops);
				onRevealComplete = () =>
				{
					ShowFXForDrops(fxList, _lastPurchasedWidgetPos);
				};
			}

			if (onRevealComplete == null)
			{
				// With nothing guaranteed, the reveal ends by unlocking and refreshing the top bar
				// instead of playing FX.
				onRevealComplete = () =>
				{
					GlobalTopBarController.LockUpdates(false);
					GlobalTopBarController.UpdateValues();
				};
			}

			List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();
			for (int i = 0; i < drops.Count; i++)
			{
				TreasureRevealController.TreasureConfig treasureConfig = new TreasureRevealController.TreasureConfig(drops[i]);
				treasures.Add(treasureConfig);
			}

			var revealConfig = new TreasureRevealController.TreasureRevealConfig();
			revealConfig.Treasures = treasures;
			revealConfig.SortTreasures = true;
			revealConfig.ChestId = chestId;
			revealConfig.OnComplete = () =>
			{
				if (onRevealComplete != null)
				{
					onRevealComplete();
				}
			};

			// The reveal screen sorts the treasures and shows the chest id. Its OnComplete runs
			// whichever finishing action was chosen above.
			var chestOpenScreen = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP, false);
			chestOpenScreen.Init(revealConfig);
		}

		private List<ProductDrop> SplitGuaranteedFromChestDrops(List<ProductDrop> drops, int guaranteedSoft, int guaranteedHard, Dictionary<string, int> guaranteedCards, Dictionary<string, int> guaranteedTickets)
		{
			List<ProductDrop> splitDrops = new List<ProductDrop>();
			bool guaranteedSoftAdded = false;
			bool guaranteedHardAdded = false;
			// Works on copies, so each guaranteed card or ticket entry matches one drop without
			// changing the caller's dictionaries.
			Dictionary<string, int> tempGuaranteedCards = new Dictionary<string, int>(guaranteedCards);
			Dictionary<string, int> tempGuaranteedTickets = new Dictionary<string, int>(guaranteedTickets);
			// Walks backwards so RemoveAt never shifts a drop that has not been visited yet.
			for(int i=drops.Count-1; i>=0; i--)
			{
				ProductDrop drop = drops[i];
				if(!guaranteedSoftAdded && drop.ConsumableType() == Types.SoftCurrency)
				{
					// Currency matches on exact quantity, and only the first match found from the
					// end is moved. For example, with 100 soft guaranteed and soft drops of 100
					// and 250, only the 100 drop is moved.
					if (drop.GetQuantity() == guaranteedSoft)
					{
						splitDrops.Add(drop);
						drops.RemoveAt(i);
						guaranteedSoftAdded = true;
					}
				}
				else if(!guaranteedHardAdded && drop.ConsumableType() == Types.HardCurrency)
				{
					if (drop.GetQuantity() == guaranteedHard)
					{
						splitDrops.Add(drop);
						drops.RemoveAt(i);
						guaranteedHardAdded = true;
					}
				}
				else if(drop.ConsumableType() == Types.Card)
				{
					string cardId = drop.GetID();
					if(!string.IsNullOrEmpty(cardId) && tempGuaranteedCards != null &&
						tempGuaranteedCards.ContainsKey(cardId) && tempGuaranteedCards[cardId] == drop.Quantity)
					{
						splitDrops.Add(drop);
						drops.RemoveAt(i);
						tempGuaranteedCards.Remove(cardId);
					}
				}
				else if (drops[i].ConsumableType() == Types.Recipe)
				{
					string cardId = drops[i].GetID();
					if (IsTournamentTicket(cardId))
					{
						// The ticket id is normalized the same way GetGuaranteedTicketsInBundle
						// built its keys, so the two sides compare equal.
						string tokID = GetTournamentTokenId(cardId);
						if (guaranteedTickets != null && tempGuaranteedTickets.ContainsKey(tokID) && tempGuaranteedTickets[tokID] == drop.Quantity)
						{
							splitDrops.Add(drop);
							drops.RemoveAt(i);
							tempGuaranteedTickets.Remove(tokID);
						}
					}
				}
			}

			return splitDrops;
		}

		private List<StoreTabController.StoreDropFXConfig> CreateFxConfigsForDrops(List<ProductDrop> drops)
		{
			List<StoreTabController.StoreDropFXConfig> configs = new List<StoreTabController.StoreDropFXConfig>();
			for (int i = 0; i < drops.Count; i++)
			{
				Types type = drops[i].ConsumableType();
				int quantity = drops[i].GetQuantity();
				switch (type)
				{
					case (Types.HardCurrency):
						{
							// Currency drops map to a top-bar FX type, cards carry their id, and
							// everything else gets a "+ quantity name" callout.
							configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, FxType = GlobalTopBarController.FXStatType.HardCurrency });
							break;
						}

					case (Types.SoftCurrency):
						{
							configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, FxType = GlobalTopBarController.FXStatType.SoftCurrency });
							break;
						}

					case (Types.Card):
						{
							configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, cardId = drops[i].GetID() });
							break;
						}
					case (Types.Recipe):
						{
							string drop = drops[i].GetID();
							if (IsTournamentTicket(drop))
							{
								// Tournament tickets get an inline sprite tag before the usual
								// callout text.
								configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, calloutText = "<sprite=\"currency\" index=4> + " + quantity + " " + drops[i].GetLocalizedName() });
							}
							else
							{
								configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, calloutText = "+ " + quantity + " " + drops[i].GetLocalizedName() });
							}

							break;
						}

					default:
						{
							configs.Add(new StoreTabController.StoreDropFXConfig() { Amount = quantity, calloutText = "+ " + quantity + " " + drops[i].GetLocalizedName() });
							break;
						}
				}
			}

			return configs;
		}

		private Dictionary<string, int> GetGuaranteedCardsInBundle(StoreProduct prod, StoreProductView view)
		{
			Dictionary<string, int> cards = new Dictionary<string, int>();

			// Each nested entry is resolved through the shared view map, so every nested view id
			// must already be registered.
			List<StoreProductView.NestedView> views = view.GetNestedViews(prod);

			if(views == null)
			{
				return cards;
			}

			for(int i=0; i<views.Count; i++)
			{
				string viewID = views[i].ViewId;
				StoreProductView contentView = GetViewForStoreProduct(viewID);
				if(contentView.ConsumableType == Types.Card)
				{
					// Dictionary.Add throws if a card view id appears twice in the nested list.
					cards.Add(viewID, views [i].Quantity);
				}
			}

			return cards;
		}

		private Dictionary<string, int> GetGuaranteedTicketsInBundle(StoreProduct prod, StoreProductView view)
		{
			Dictionary<string, int> ticketDrops = new Dictionary<string, int>();

			List<StoreProductView.NestedView> views = view.GetNestedViews(prod);

			if (views == null)
			{
				return ticketDrops;
			}

			for (int i = 0; i < views.Count; i++)
			{
				string viewID = views[i].ViewId;
				StoreProductView contentView = GetViewForStoreProduct(viewID);
				if (contentView.ConsumableType == Types.Recipe && IsTournamentTicket(viewID))
				{
					string key = GetTournamentTokenId(viewID);
					// Keys are normalized token ids, so SplitGuaranteedFromChestDrops can match
					// them against drop ids.
					ticketDrops.Add(key, views[i].Quantity);
				}
			} 

			return ticketDrops;
		}

		private int GetGuaranteedSoftCurrInBundle(StoreProduct prod, StoreProductView view)
		{
			int guaranteed = 0;

			List<StoreProductView.NestedView> views = view.GetNestedViews(prod);

			if(views == null)
			{
				return guaranteed;
			}

			for(int i=0; i<views.Count; i++)
			{
				string viewID = views[i].ViewId;
				StoreProductView contentView = GetViewForStoreProduct(viewID);
				if(contentView.ConsumableType == Types.SoftCurrency)
				{
					// Soft currency is summed across every nested entry. For example, nested
					// entries of 50 and 25 give 75.
					guaranteed += views [i].Quantity;
				}
			}

			return guaranteed;
		}

		private int GetGuaranteedHardCurrInBundle(StoreProduct prod, StoreProductView view)
		{
			int guaranteed = 0;

			List<StoreProductView.NestedView> views = view.GetNestedViews(prod);

			if(views == null)
			{
				return guaranteed;
			}

			for(int i=0; i<views.Count; i++)
			{
				string viewID = views[i].ViewId;
				StoreProductView contentView = GetViewForStoreProduct(viewID);
				if(contentView.ConsumableType == Types.HardCurrency)
				{
					// Hard currency is summed the same way as soft, and with no nested views the
					// result is 0.
					guaranteed += views [i].Quantity;
				}
			}

			return guaranteed;
		}

		private void ShowFXForDrops(List<StoreTabController.StoreDropFXConfig> configs, Vector3 pos)
		{
			// Unlocks the top bar before the FX plays, so the animated values can land.
			GlobalTopBarController.LockUpdates(false);
			_storeView.ShowFXForDrops(configs, pos);
		}
			
		#endregion
			
		#region Subscription
		public StoreProduct GetActiveSubscription()
		{
			// Subscriptions are searched first, then None, and the first product reporting an
			// active subscription is returned. Needs a rebuild to have filled the sections, since
			// both lookups use the indexer.
			List<StoreProduct> subProds = new List<StoreProduct>();
			List<StoreProduct> prods = _productsBySection[Section.Subscriptions];
			for (int i = 0; i < prods.Count; i++)
			{
				subProds.Add(prods[i]);
			}

			prods = _productsBySection[Section.None];
			for (int i = 0; i < prods.Count; i++)
			{
				subProds.Add(prods[i]);
			}

			for (int i = 0; i < subProds.Count; i++)
			{
				Product product = (Product)subProds[i].ProductObj;
				if (product != null && product.IsSubscriptionActive())
				{
					return subProds[i];
				}
			}

			return null;
		}

		public int GetSubscriptionDaysRemaining()
		{
			// Returns 0 when there is no active subscription.
			int timeInSeconds = 0;
			StoreProduct subProd = GetActiveSubscription();
			if (subProd != null)
			{
				Product product = (Product)subProd.ProductObj;
				if (product != null)
				{
					return product.SubscriptionDaysRemaining();
				}
			}

			return timeInSeconds;
		}

		public int GetActiveSubscriptionExpireTime()
		{
			StoreProduct subProd = GetActiveSubscription();
			if (subProd != null)
			{
				Product product = (Product)subProd.ProductObj;
				if (product != null)
				{
					return product.SubscriptionExpiresAt;
				}
			}

			// -1 means no active subscription, which keeps it apart from any real timestamp.
			return -1;
		}

		public int GetActiveSubscriptionNextClaimTime()
		{
			StoreProduct subProd = GetActiveSubscription();
			if (subProd != null)
			{
				Product product = (Product)subProd.ProductObj;
				if (product != null)
				{
					return product.SubscriptionNextClaimAt;
				}
			}

			// -1 means no active subscription, as in GetActiveSubscriptionExpireTime.
			return -1;
		}
		#endregion
	}
}
