using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using Hail.UI;

/// <summary>
/// The store's provider: products, the prism card shop and the stamp events from /store.
/// </summary>
public partial class ProductsManager : IStoreProvider
{
	readonly List<Action> _onGetStoreComplete = new List<Action>();
	readonly StampEventsManager _stampEvents = new StampEventsManager();

	public PrismShop PrismShop { get; private set; }

	void OnEnable()
	{
		ServiceLocator.Register<IStoreProvider>(this);
		ServiceLocator.Register(_stampEvents);
	}

	public void GetStore(Action<ResponseError> onComplete)
	{
		ClientManager.Instance.ProductService.GetProductsAndPrismShop((err, store) => {
			if (err == null && store != null) {
				TakeStore(store);
			}
			if (onComplete != null) {
				onComplete(err);
			}
			foreach (Action callback in _onGetStoreComplete.ToArray()) {
				callback();
			}
		});
	}

	/// <summary>The products, the prism shop and the stamp events of a /store answer (the login's or a refresh's).</summary>
	void TakeStore(StoreResponse store)
	{
		Products = store.Products ?? new List<Product>();
		PrismShop = store.PrismShop;
		_stampEvents.UpdateEvents(store.UserStampEvents);
	}

	public void RegisterOnGetStoreComplete(Action onComplete)
	{
		if (!_onGetStoreComplete.Contains(onComplete)) {
			_onGetStoreComplete.Add(onComplete);
		}
	}

	public void UnregisterOnGetStoreComplete(Action onComplete)
	{
		_onGetStoreComplete.Remove(onComplete);
	}
}
