/*
 * Wraps the inventory endpoints: read the inventory, sell items, craft gems and use potions. Each
 * call builds a small request object, sends it through ClientManager.Instance.Client, and reports
 * either the error with a null payload or the server's result. For sell and craft that result is
 * the whole updated Inventory.
 */
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.CardData.EntryData;

namespace BELNEZA.Client.Service
{
	public class UserInventoryService {
		public UserInventoryService () {}

		public void GetInventory(System.Action<ResponseError, Inventory> callback)
		{
			ClientManager.Instance.Client.At("/inventory")
				.Get<OZResponseWrapper<Inventory>>(
					(ResponseError err, OZResponseWrapper<Inventory> res) => {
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
		/// quantity is sent unchanged as qty; no range check happens here, so zero or negative
		/// values reach the server as given.
		/// </summary>
		public void SellItem(string itemId, int quantity, System.Action<ResponseError,Inventory> callback)
		{
			var request = new SellItemRequest();
			request.item_id = itemId;
			request.qty = quantity;

			ClientManager.Instance.Client.At("/inventory/sell")
				.Body(request)
				.Post<OZResponseWrapper<Inventory>>(
					(ResponseError err, OZResponseWrapper<Inventory> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
						});
		}

		public void CraftGem(string gemId, int quantity, System.Action<ResponseError, Inventory> callback)
		{
			var request = new CraftGemRequest();
			request.gem_id = gemId;
			request.qty = quantity;

			ClientManager.Instance.Client.At("/inventory/gem/craft")
				.Body(request)
				.Post<OZResponseWrapper<Inventory>>(
					(ResponseError err, OZResponseWrapper<Inventory> res) =>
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
		/// Unlike sell and craft, the inventory comes back inside UsePotionResponse, so callers
		/// read result.Inventory.
		/// </summary>
		public void UsePotion(string potionId, string targetId, System.Action<ResponseError, UsePotionResponse> callback) 
		{
			var request = new UsePotionRequest();
			request.potion_id = potionId;
			request.target_id = targetId;

			ClientManager.Instance.Client.At("/inventory/potion/use")
				.Body(request)
				.Post<OZResponseWrapper<UsePotionResponse>>(
					(ResponseError err, OZResponseWrapper<UsePotionResponse> res) =>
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
	}

	/// <summary>
	/// These request classes carry no JsonProperty attributes; their field names are written in the
	/// same snake_case as the wire keys of the other messages.
	/// </summary>
	public class SellItemRequest
	{
		public string item_id;
		public int qty;
	}

	public class CraftGemRequest 
	{
		public string gem_id;
		public int qty;
	}

	public class UsePotionRequest 
	{
		public string potion_id;
		public string target_id;
	}

	public class UsePotionResponse 
	{
		[JsonProperty("inventory")]
		public Inventory Inventory;
	}
}
