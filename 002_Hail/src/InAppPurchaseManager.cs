using System;
using UnityEngine;

/// <summary>
/// Billing stand-in: billing initializes with the key the server hands out, but there is no store
/// behind it, so no product is ever paid for and no store prices are known.
/// </summary>
public partial class InAppPurchaseManager : MonoBehaviour
{
	public class ProductInfo
	{
		public string price;
		public string currency;
	}

	static InAppPurchaseManager _instance;

	public static InAppPurchaseManager Instance
	{
		get
		{
			if (_instance == null) {
				_instance = new GameObject("InAppPurchaseManager").AddComponent<InAppPurchaseManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	public bool _isBillingInitialized = false;

	string _publicKey;

	void Awake()
	{
		_instance = this;
	}

	/// <summary>Billing starts with the store's public key; without one it still reports ready.</summary>
	public static void Initialize(string androidKey)
	{
		Instance._publicKey = androidKey;
		Instance._isBillingInitialized = true;
	}

	public static bool InAppPurchaseAvailable()
	{
		return _instance != null && _instance._isBillingInitialized && !string.IsNullOrEmpty(_instance._publicKey);
	}

	/// <summary>
	/// Asks billing for a product: the callback gets the purchase's receipt, or null when it was not
	/// paid, which here is always.
	/// </summary>
	public void Purchase(string productId, Action<string> callback)
	{
		callback(null);
	}
}
