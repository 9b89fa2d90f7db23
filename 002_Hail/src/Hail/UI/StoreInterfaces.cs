using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;

namespace Hail.UI
{
	/// <summary>
	/// The store's source of products and the prism card shop.
	/// </summary>
	public interface IStoreProvider
	{
		void GetStore(Action<ResponseError> onComplete);

		List<Product> Products { get; }

		PrismShop PrismShop { get; }

		/// <summary>
		/// The callback runs after each completed GetStore until it is unregistered.
		/// </summary>
		void RegisterOnGetStoreComplete(Action onComplete);

		void UnregisterOnGetStoreComplete(Action onComplete);
	}

	public interface IStoreProductViewsProvider
	{
		void AddViewForProduct(StoreProductView view);

		StoreProductView GetViewForStoreProduct(string id);
	}

	public interface IStoreDropHandler
	{
		void ShowDropsReceived(List<ProductDrop> drops);

		void ShowDropsReceived(List<ProductDrop> drops, string chestId, int guaranteedSoft, int guaranteedHard, Dictionary<string, int> guaranteedCards, Dictionary<string, int> guaranteedTickets);
	}

	public interface IStoreRefresher
	{
		bool RefreshStore { get; set; }
	}

	public interface IDecoratable
	{
	}

	/// <summary>
	/// Whether a store product can be bought now; Active is the buyable state under its other name.
	/// </summary>
	public enum StoreProductAvailability
	{
		Available,
		SoldOut,
		MaxStack,
		SubscriptionActive,
		Active = Available
	}

	public static class Active
	{
		public const StoreProductAvailability TRUE = StoreProductAvailability.Available;
	}
}
