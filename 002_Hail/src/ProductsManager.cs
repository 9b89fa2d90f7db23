/*
 * Purchases pass through the product service, and real-money products go through billing first. A
 * billing receipt is written to PlayerPrefs before the server call and is cleared once the server
 * accepts it or refuses it with a non-retriable error, so ValidateOldReceipts can resend any that
 * are left. The buy callback waits in _iapCallback meanwhile. Shop purchases also replace
 * PrismShop with the shop they return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using Hail.UI;

/// <summary>
/// The store's products as the server lists them, and every purchase: products paid with the
/// game's currencies go straight to the server; real-money ones need a receipt from billing first,
/// kept until the server has accepted it.
/// </summary>
public partial class ProductsManager : MonoBehaviour
{
	public enum ProductCategory
	{
		HIDDEN,
		TARGETED_OFFER,
		EVENT,
		GUILD_OFFER,
		STORE_CHEST,
		VAULT,
		ESSENCE,
		TICKETS,
		SUBSCRIPTION,
		FREE_CHEST,
	}

	/// <summary>
	/// The PlayerPrefs key of the JSON list of receipts the server has not yet settled.
	/// </summary>
	const string LOCAL_PURCHASES_KEY = "local_purchases";

	public static ProductsManager Instance { get; private set; }

	public List<Product> Products { get; private set; }

	/// <summary>
	/// Holds one callback only: the billing answer takes whichever callback was stored last and
	/// clears the field.
	/// </summary>
	Action<ResponseError, ProductDropWrapper> _iapCallback;

	void Awake()
	{
		Instance = this;
		Products = new List<Product>();
	}

	static ProductService Service
	{
		get { return ClientManager.Instance.ProductService; }
	}

	public void GetProductsAndPrismShop(Action<ResponseError, StoreResponse> callback)
	{
		Service.GetProductsAndPrismShop((err, store) => {
			// The list is taken only from a store with products and no error; the callback gets
			// the result either way.
			if (err == null && store != null && store.Products != null) {
				TakeStore(store);
			}
			if (callback != null) {
				callback(err, store);
			}
		});
	}

	public Product GetProductById(string id)
	{
		return Products.Find(p => p.ID == id);
	}

	public Product GetOriginalProductById(string id)
	{
		return GetProductById(id);
	}

	public List<Product> FilterByCategory(ProductCategory category)
	{
		// Compares with the enum's name ignoring case, so a product of category "store_chest"
		// matches STORE_CHEST.
		return Products.FindAll(p => string.Equals(p.Category, category.ToString(), StringComparison.OrdinalIgnoreCase));
	}

	public string FormatPrice(Product product)
	{
		// ProductInfo's price text wins when it is set; otherwise the price is formatted from the
		// currency type and the amount.
		if (product.ProductInfo != null) {
			return product.ProductInfo.price;
		}
		return StoreUtilities.FormatPrice(product.GenericProductCurrencyType, product.Price);
	}

	// ---- purchases ----

	public void BuyProduct(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		if (!product.IsIAP()) {
			CallBuyProduct(product, false, null, callback);
			return;
		}
		_iapCallback = callback;
		InAppPurchaseManager.Instance.Purchase(product.ID, (receipt) => {
			// The callback is taken out and cleared before anything else, so it runs at most once
			// for each billing answer.
			Action<ResponseError, ProductDropWrapper> cb = _iapCallback;
			_iapCallback = null;
			// An empty or null receipt saves nothing and gives the caller
			// ID_PURCHASE_NOT_COMPLETED.
			if (string.IsNullOrEmpty(receipt)) {
				if (cb != null) {
					cb(new ResponseError { message = "ID_PURCHASE_NOT_COMPLETED" }, null);
				}
				return;
			}
			// The receipt is stored before the server call, so if that call fails or the app
			// stops, ValidateOldReceipts can send it again.
			SaveLocalPurchase(new LocalPurchase(product.ID, receipt), true);
			CallBuyProduct(product, false, receipt, cb);
		});
	}

	public void CallBuyProduct(Product product, bool useTokens, string receipt, Action<ResponseError, ProductDropWrapper> callback)
	{
		Service.Buy(product.ID, useTokens, receipt, (err, drops) => {
			// Only a retriable error keeps the receipt pending; success or any other error removes
			// it, and calls without a receipt skip this step.
			if (!string.IsNullOrEmpty(receipt) && (err == null || !err.retriable)) {
				SaveLocalPurchase(new LocalPurchase(product.ID, receipt), false);
			}
			if (err == null) {
				if (drops != null && drops.Tokens != null) {
					product.Tokens = drops.Tokens;
				}
				GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL", product);
			}
			if (callback != null) {
				callback(err, drops);
			}
		});
	}

	/// <summary>Drops a purchase callback left waiting by billing from an earlier session.</summary>
	public void ResetIAPCallback()
	{
		_iapCallback = null;
	}

	/// <summary>Sends again the receipts of real-money purchases the server has not yet accepted.</summary>
	public void ValidateOldReceipts(Action callback)
	{
		// left counts the answers: with three receipts pending, the callback runs on the third
		// answer, and with none it runs at once.
		List<LocalPurchase> pending = LoadLocalPurchases().Purchases;
		int left = pending.Count;
		if (left == 0) {
			if (callback != null) {
				callback();
			}
			return;
		}
		for (int i = 0; i < pending.Count; i++) {
			LocalPurchase purchase = pending[i];
			// Each answer removes its own receipt, and SaveLocalPurchase reloads PlayerPrefs each
			// time, so removals made in any order all stick.
			Service.Buy(purchase.ProductId, false, purchase.Receipt, (err, drops) => {
				if (err == null || !err.retriable) {
					SaveLocalPurchase(purchase, false);
				}
				if (--left == 0 && callback != null) {
					callback();
				}
			});
		}
	}

	static LocalPurchaseData LoadLocalPurchases()
	{
		string json = PlayerPrefs.GetString(LOCAL_PURCHASES_KEY, string.Empty);
		return string.IsNullOrEmpty(json) ? new LocalPurchaseData() : JsonConvert.DeserializeObject<LocalPurchaseData>(json);
	}

	static void SaveLocalPurchase(LocalPurchase purchase, bool add)
	{
		LocalPurchaseData data = LoadLocalPurchases();
		// Removing the matching product and receipt first keeps a single copy when adding, and
		// makes add false a plain removal; the list is saved at once.
		data.Purchases.RemoveAll(p => p.ProductId == purchase.ProductId && p.Receipt == purchase.Receipt);
		if (add) {
			data.Purchases.Add(purchase);
		}
		PlayerPrefs.SetString(LOCAL_PURCHASES_KEY, JsonConvert.SerializeObject(data));
		PlayerPrefs.Save();
	}

	public void BuyPVPChestWithTimer(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		Service.BuyPVPChestWithTimer(product.ID, callback);
	}

	public void StartPVPChestTimer(string recipeId, string productId, Action<ResponseError> callback)
	{
		Service.StartPVPChestTimer(recipeId, productId, callback);
	}

	public void ClaimSubscription(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		Service.ClaimSubscription(product.ID, callback);
	}

	public void BuyPrismShopItem(PrismShopItem item, Action<ResponseError, PrismShop> callback)
	{
		Service.BuyPrismShopItem(item, KeepingPrismShop(callback));
	}

	public void BuyMultiplePrismShopItems(PrismShopItem item, Action<ResponseError, PrismShop> callback)
	{
		Service.BuyMultiplePrismShopItems(item, KeepingPrismShop(callback));
	}

	/// <summary>The shop a purchase answers with replaces the store's, which the card checkout is refreshed from.</summary>
	Action<ResponseError, PrismShop> KeepingPrismShop(Action<ResponseError, PrismShop> callback)
	{
		return (err, shop) => {
			if (err == null && shop != null) {
				PrismShop = shop;
			}
			// callback is called without a null check, so both shop purchases need one.
			callback(err, shop);
		};
	}

	public void PurchaseEssence(int quantity, Action<ResponseError> callback)
	{
		Service.PurchaseEssence(quantity, callback);
	}

	/// <summary>The free chest is upgraded by watching a rewarded video, which only the phones play.</summary>
	public void RequestFreeChestUpgrade(Action<ResponseError, ProductDropWrapper> callback)
	{
		if (!UI.FyberUtils.IsFyberEnabled()) {
			// When the video service is off, the caller gets ID_VIDEO_NOT_AVAILABLE at once;
			// callback is not null-checked on either path.
			callback(new ResponseError { message = "ID_VIDEO_NOT_AVAILABLE" }, null);
			return;
		}
		string productId = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("fyber_upgrade_product");
		Service.IsFyberRewardsReady(productId, (err) => callback(err, null));
	}
}
