using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Telemetry;

namespace BELNEZA.Client
{
	public partial class Consumables
	{
		/// <summary>The item a product drop gives: by its key, else the item type of its type number.</summary>
		public static IConsumable FindByProduct(ProductDrop drop)
		{
			IConsumable item = FindItemByKey(drop.Key);
			if (item != null) {
				return item;
			}
			return GamedataManager.Instance.Gamedata.ItemTypes.Items.Find(i => i.ID == drop.Type);
		}

		/// <summary>A reward table's rows as drops of their items.</summary>
		public static List<IConsumable> GetRewardConsumables(List<GamedataKeyValueStringInteger> rewards)
		{
			List<IConsumable> list = new List<IConsumable>();
			if (rewards == null) {
				return list;
			}
			for (int i = 0; i < rewards.Count; i++) {
				IConsumable item = FindItemByKey(rewards[i].Key);
				list.Add(new ProductDrop {
					Key = rewards[i].Key,
					Quantity = rewards[i].GetValue(),
					Type = item != null ? (int)item.ConsumableType() : 0,
				});
			}
			return list;
		}

		/// <summary>
		/// The reply that brought the drops also carries the player's stat, inventory and cards after
		/// them, which the client has already taken; the drops are reported to analytics with
		/// where they came from.
		/// </summary>
		public static void UpdateClientWithDrops(List<IConsumable> drops, string source)
		{
			if (TelemetryManager.Instance == null || drops == null) {
				return;
			}
			for (int i = 0; i < drops.Count; i++) {
				TelemetryManager.Instance.Send(new AnalyticsEvent {
					eventType = "drop_" + source,
					e_user_id = ClientManager.Instance.User != null ? ClientManager.Instance.User.Id : null,
					e_object = drops[i].GetID() + ":" + drops[i].GetQuantity(),
				});
			}
		}
	}
}
