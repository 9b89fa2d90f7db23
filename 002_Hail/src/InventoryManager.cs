using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using Hail.UI;

/// <summary>
/// The player's inventory as the server last sent it, and the four PvP chest slots: a chest won
/// in battle takes the first empty slot; the slots are kept on the device between sessions.
/// </summary>
public partial class InventoryManager : MonoBehaviour
{
	public const int PVP_CHEST_SLOTS = 4;
	const string CHEST_SLOTS_KEY = "pvp_chest_slots";

	/// <summary>The chest slots in order, and the ones holding a chest.</summary>
	public class PVPChestsConfig
	{
		public List<ChestSlotController.Config> ChestConfigs = new List<ChestSlotController.Config>();

		public List<ChestSlotController.Config> ActiveChests
		{
			get { return ChestConfigs.FindAll(c => c.State != ChestSlotController.SlotState.EMPTY); }
		}
	}

	class SlotRecord
	{
		public ChestSlotController.SlotState State;
		public string ProductId;
		public double Countdown;
		public bool NewChest;
	}

	public static InventoryManager Instance { get; private set; }

	public Inventory Inventory { get; private set; }

	PVPChestsConfig _chests;

	void Awake()
	{
		Instance = this;
	}

	public void GetInventory(Action<ResponseError, Inventory> callback)
	{
		ClientManager.Instance.UserInventoryService.GetInventory((err, inventory) => {
			if (err == null && inventory != null) {
				UpdateInventory(inventory);
			}
			if (callback != null) {
				callback(err, inventory);
			}
		});
	}

	public void UpdateInventory(Inventory inventory)
	{
		Inventory = inventory;
		GameEventsManager.Instance.BroadcastMessage("REFRESH_CHEST_SLOTS");
	}

	public int GetQuantity(string itemId)
	{
		return Inventory != null ? Inventory.GetItemQuantity(itemId) : 0;
	}

	public PVPChestsConfig GetPVPChestsConfig()
	{
		if (_chests == null) {
			_chests = new PVPChestsConfig();
			string json = PlayerPrefs.GetString(CHEST_SLOTS_KEY, string.Empty);
			List<SlotRecord> records = string.IsNullOrEmpty(json) ? new List<SlotRecord>() : JsonConvert.DeserializeObject<List<SlotRecord>>(json);
			for (int i = 0; i < PVP_CHEST_SLOTS; i++) {
				SlotRecord r = i < records.Count ? records[i] : new SlotRecord();
				Product product = string.IsNullOrEmpty(r.ProductId) || ProductsManager.Instance == null ? null : ProductsManager.Instance.GetProductById(r.ProductId);
				_chests.ChestConfigs.Add(new ChestSlotController.Config {
					State = product != null ? r.State : ChestSlotController.SlotState.EMPTY,
					Product = product,
					Countdown = r.Countdown,
					NewChest = product != null && r.NewChest,
				});
			}
		}
		return _chests;
	}

	/// <summary>Keeps a slot's changed state (the config must be one of GetPVPChestsConfig's).</summary>
	public void SetChestSlotInfo(ChestSlotController.Config config)
	{
		SaveChestSlots();
	}

	/// <summary>A chest won in battle takes the first empty slot; with none empty it is lost.</summary>
	public void NewChestReceived(string productId)
	{
		ChestSlotController.Config slot = GetPVPChestsConfig().ChestConfigs.Find(c => c.State == ChestSlotController.SlotState.EMPTY);
		Product product = ProductsManager.Instance.GetProductById(productId);
		if (slot == null || product == null) {
			return;
		}
		slot.State = ChestSlotController.SlotState.IDLE;
		slot.Product = product;
		slot.Countdown = 0;
		slot.NewChest = true;
		SaveChestSlots();
		GameEventsManager.Instance.BroadcastMessage("REFRESH_CHEST_SLOTS");
	}

	/// <summary>True when a chest is ready to open or its timer runs.</summary>
	public bool HasAvailableChest()
	{
		return GetPVPChestsConfig().ChestConfigs.Exists(c => c.State == ChestSlotController.SlotState.READY || c.State == ChestSlotController.SlotState.OPENING);
	}

	void SaveChestSlots()
	{
		List<SlotRecord> records = _chests.ChestConfigs.ConvertAll(c => new SlotRecord {
			State = c.Product != null ? c.State : ChestSlotController.SlotState.EMPTY,
			ProductId = c.Product != null ? c.Product.ID : null,
			Countdown = c.Countdown,
			NewChest = c.NewChest,
		});
		PlayerPrefs.SetString(CHEST_SLOTS_KEY, JsonConvert.SerializeObject(records));
		PlayerPrefs.Save();
	}
}
