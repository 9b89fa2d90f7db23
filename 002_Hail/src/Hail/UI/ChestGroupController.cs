/*
 * Drives the hub's row of four PVP chest slots: it builds the slot views, fills them from the
 * inventory's chest configs and turns a slot tap into the server call that fits the slot's state.
 * A tap goes through OnOpenChest to a buy, a timed buy or a timer start. Each response goes
 * through OnProductResponse, which reloads the inventory and refreshes the slots, and a successful
 * buy also opens the treasure reveal and writes the emptied slot back. A newly arrived chest is
 * first shown as empty and only gets its real state when PlayChestReceivedAnimation is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using BELNEZA.Keystone.UI;
using DG.Tweening;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.FTE;
using BELNEZA.Events;

namespace Hail.UI
{
	public class ChestGroupController : MonoBehaviour 
	{
        public const string CHEST_CONFIGS_SUFFIX = "_CHEST_CONFIGS_PREFS_KEY";

		/// <summary>
		/// Holds the real state of a slot whose chest has just arrived, while the slot itself is
		/// shown as EMPTY until PlayChestReceivedAnimation restores that state.
		/// </summary>
		public class NewChestConfig
		{
			public ChestSlotController.SlotState State;

            public ChestSlotController Slot;
        }

		[SerializeField] private Transform _ChestGroup;

        private const int SLOT_COUNT = 4;

        private HailMenuMode.Config _config;

        private List<ChestSlotController> _chestSlots = new List<ChestSlotController>();
		/// <summary>
		/// Cleared at the start of every setup and rebuilt from the configs that are still flagged
		/// NewChest.
		/// </summary>
		private List<NewChestConfig> _newChests = new List<NewChestConfig>();

        private bool _hasChestInProgress = false;
		private bool _usedDrops;

        /// <summary>
        /// Premium cost to open a chest, scaled by the time left on its timer, with Countdown read
        /// as an absolute UTC end time and TokenRefresh in hours. For example, with a 3-hour
        /// refresh, Price 24 and 5400 s left, the cost is ceil(24 × 5400 / 10800) = 12. An end time
        /// already past gives a negative remainder, which is clamped to 0. A Countdown of zero or
        /// less returns the full price, and a missing product costs 0.
        /// </summary>
        public static int GetScalingEmeraldCost(ChestSlotController.Config chest)
        {
            if (chest.Product == null) return 0;
            // Cast to int to clamp decimal accuracy - if left as a float, the price can exceed the product price (eg. 25 vs 24.998)
            if (chest.Countdown > 0)
            {
                int seconds = (int)(chest.Product.TokenRefresh * Constants.TimeConstants.SECONDS_IN_HOUR);
                TimeSpan ts = TimeSpan.FromSeconds(chest.Countdown - ClientManager.Instance.GetUTCTime());
                float remain = (float)ts.TotalSeconds;
                int cost = Mathf.CeilToInt(chest.Product.Price * remain / seconds);
                cost = Mathf.Clamp(cost, 0, (int)chest.Product.Price);
                return cost;
            }
            return (int)chest.Product.Price;
        }

        /// <summary>
        /// Registered while enabled and removed in OnDisable, so a disabled group ignores
        /// REFRESH_CHEST_SLOTS.
        /// </summary>
        void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("REFRESH_CHEST_SLOTS", Refresh);
        }

		void OnDisable()
		{
            GameEventsManager.Instance.UnregisterListener("REFRESH_CHEST_SLOTS", Refresh);
		}

        public void Init(HailMenuMode.Config config)
        {
            _config = config;

            Refresh();
        }

        public void Refresh()
        {
            SetUpChestSlots();
        }

        /// <summary>
        /// Destroys the group's children and loads four fresh slot prefabs in order, so list index
        /// i matches child i.
        /// </summary>
        private void CreateSlots()
        {
            if (_ChestGroup != null)
            {
                for (int i = _ChestGroup.childCount - 1; i >= 0; i--)
                {
                    Destroy(_ChestGroup.GetChild(i).gameObject);
                }
                _chestSlots.Clear();

                for (int i = 0; i < SLOT_COUNT; i++)
                {
                    ChestSlotController chest = UIPrefabsManager.Load<ChestSlotController>("Hail/2.0_MainHub/ChestSlot");
                    chest.transform.SetParent(_ChestGroup, false);
                    _chestSlots.Add(chest);

                    FtueComponent fteCmp = chest.GetComponent<FtueComponent>();
                    if (fteCmp != null)
                    {
                        // Each slot's FTUE id is combined with its index, so the four copies of
                        // one prefab get different ids.
                        fteCmp.SetId(fteCmp.Id + i);
                    }
                }
            }
        }

		private void SetUpChestSlots()
		{		
			_newChests.Clear();

			// Slots are created only the first time; later refreshes reinitialise the existing
			// views.
			if (_chestSlots == null || _chestSlots.Count <= 0)
			{
                CreateSlots();
			}			

			InventoryManager.PVPChestsConfig chestsConfig = InventoryManager.Instance.GetPVPChestsConfig();

            // Without chest data, the slots keep what they last showed.
            if (chestsConfig == null)
            {
                return;
            }		

            List<ChestSlotController.Config> chestConfigs = chestsConfig.ChestConfigs;

            bool slotsLocked = true;

            for (int i = 0; i < _chestSlots.Count; i++)
            {
                // With fewer configs than slots the method returns here, so the remaining slots
                // keep their old contents and the FTUE check below is skipped.
                if (i >= chestConfigs.Count)
                {
                    return;
                }

                ChestSlotController.Config conf = chestConfigs[i];

                // slotsLocked stays true only if no examined slot is EMPTY.
                if (conf.State == ChestSlotController.SlotState.EMPTY)
                {
                    slotsLocked = false;
                }

				// A new chest's real state is saved and its slot is initialised as EMPTY, so it
				// stays hidden until PlayChestReceivedAnimation shows it.
				if (conf.NewChest)
				{
					_newChests.Add(new NewChestConfig() { State = conf.State, Slot = _chestSlots[i] });
					conf.State = ChestSlotController.SlotState.EMPTY;
				}

                _chestSlots[i].Init(conf, OnOpenChest);
			}

			if (slotsLocked)
			{
				List<string> completedFteIds = SettingsManager.Instance.GetCompletedFteIds();
				// The notification sequence, named by a gamedata constant, starts only while
				// fte_hub_05 is not among the completed FTUE ids.
				if (!completedFteIds.Contains("fte_hub_05"))
				{
					string ftePopups = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("fte_push_notifications_sequence");
					FtueManager.CheckAndStartSequence(ftePopups, false);
				}
			}
		}

		/// <summary>
		/// Return true if chest upack animation has been shown
		/// </summary>
		public bool PlayChestReceivedAnimation()
		{
			// Each pending slot gets its saved state back and is reinitialised. Its NewChest flag
			// is then cleared and saved through SetChestSlotInfo, so it is not treated as new
			// again.
			if (_newChests != null && _newChests.Count > 0)
			{
				for (int i = 0; i < _newChests.Count; i++)
				{
					ChestSlotController.Config conf = _newChests[i].Slot.SlotConfig;
					conf.State = _newChests[i].State;
					_newChests[i].Slot.Init(conf, OnOpenChest);
					conf.NewChest = false;
					InventoryManager.Instance.SetChestSlotInfo(conf);
				}

				_newChests.Clear();
				return true;
			}
			return false;
		}

        /// <summary>
        /// Set on every tap and read by the response callbacks when they run, so it refers to the
        /// most recently tapped slot.
        /// </summary>
        private ChestSlotController.Config _currentChestConfig;

        /// <summary>
        /// A READY slot buys with tokens, OPENING or LOCKED pays the scaled cost from
        /// GetScalingEmeraldCost, IDLE starts the chest timer, and any other state just calls
        /// onComplete.
        /// </summary>
        private void OnOpenChest(ChestSlotController.Config config, System.Action onComplete){
            _currentChestConfig = config;

            switch (config.State)
			{
				case ChestSlotController.SlotState.READY:
					CallBuyProduct(config.Product, true, onComplete);
					break;
				case ChestSlotController.SlotState.OPENING:
				case ChestSlotController.SlotState.LOCKED:
					BuyChestProduct(config, GetScalingEmeraldCost(config), onComplete);
					break;
				case ChestSlotController.SlotState.IDLE:
					StartChestTimer(config.Product, onComplete);
					break;
                default:
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    break;
			}
        }

        /// <summary>
        /// With enough premium currency, a chest whose Countdown is above zero uses the timed
        /// purchase and any other uses a plain purchase without tokens. Otherwise the upsell popup
        /// opens with the price and calls onComplete when it finishes.
        /// </summary>
        private void BuyChestProduct(ChestSlotController.Config chestConfig, int price, System.Action onComplete){
            // Show upsell if needed
            if (ClientManager.Instance.UserStat.TotalPremiumCurrency >= price)
            {
				if (chestConfig.Countdown > 0)
				{
					BuyChestWithTimer(chestConfig.Product, onComplete);
				}
				else
				{
                    CallBuyProduct(chestConfig.Product, false, onComplete);
				}
            }
            else
            {
                UpsellPopupController upsellController = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP);
                upsellController.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, price, delegate () {
                    if (onComplete != null)
                    {
                        onComplete();
                    }                    
                });
            }
        }

		private void CallBuyProduct(Product product, bool useTokens, System.Action onComplete)
        {
             WindowsManager.ShowLoading(LoadingViewType.SERVER);
             CardManager.Instance.StorePreviousCardIds();
             ProductsManager.Instance.CallBuyProduct(product, useTokens, null, delegate (ResponseError err, ProductDropWrapper drop) 
             {
                 // OnProductResponse runs first and starts an inventory reload. The drop reveal
                 // and the write of the slot as EMPTY with no product happen only when there is no
                 // error.
                 OnProductResponse(err, onComplete);
                 
                 if (err == null)
                 {
                     OnDropsReceived(product.ID, drop);
                     _currentChestConfig.State = ChestSlotController.SlotState.EMPTY;
                     _currentChestConfig.Product = null;
                     InventoryManager.Instance.SetChestSlotInfo(_currentChestConfig);
                 }
             });
        }

        /// <summary>
        /// Same flow as CallBuyProduct, but through the timed chest purchase.
        /// </summary>
        private void BuyChestWithTimer(Product product, System.Action onComplete)
        {
            WindowsManager.ShowLoading(LoadingViewType.SERVER);
            CardManager.Instance.StorePreviousCardIds();
			ProductsManager.Instance.BuyPVPChestWithTimer(product, delegate (ResponseError err, ProductDropWrapper dr)
			{
				OnProductResponse(err, onComplete);

				if (err == null)
				{
					OnDropsReceived(product.ID, dr);
					_currentChestConfig.State = ChestSlotController.SlotState.EMPTY;
					_currentChestConfig.Product = null;
					InventoryManager.Instance.SetChestSlotInfo(_currentChestConfig);
				}
			});
		}

		private void StartChestTimer(Product product, System.Action onComplete)
        {
			WindowsManager.ShowLoading(LoadingViewType.SERVER);
			ProductsManager.Instance.StartPVPChestTimer(product.RecipeName, product.ID, delegate (ResponseError err) 
            {
                OnProductResponse(err, onComplete);
                // Like the buy paths, this marks the slot OPENING only when the request succeeded.
                if (err == null)
                {
                    _currentChestConfig.State = ChestSlotController.SlotState.OPENING;
                    InventoryManager.Instance.SetChestSlotInfo(_currentChestConfig);
                }
			});
		}

		/// <summary>
		/// Hides the server loading view first. On error it returns here, so onComplete is not
		/// called for a failed request. On success it reloads the inventory, then refreshes the
		/// slots and calls onComplete once that response arrives, whatever its error value.
		/// </summary>
		private void OnProductResponse(ResponseError error, System.Action onComplete)
		{
			WindowsManager.HideLoading(LoadingViewType.SERVER);

			if (error != null)
			{
				return;
			}

            WindowsManager.ShowLoading(LoadingViewType.SERVER);

            InventoryManager.Instance.GetInventory(delegate (ResponseError err, Inventory inventory) {

                WindowsManager.HideLoading(LoadingViewType.SERVER);

                Refresh();

                if (onComplete != null)
                {
                    onComplete();
                }
				
			});
		}

        /// <summary>
        /// Broadcasts that drops arrived, turns each drop into a treasure entry and opens the
        /// chest-opening popup with sorting on. When the reveal finishes, it broadcasts
        /// hub_chest_reveal_complete.
        /// </summary>
        private void OnDropsReceived(string chestId, ProductDropWrapper response)
        {
            GameEventsManager.Instance.BroadcastMessage("hub_chest_drops_received");

            List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();

            for (int i = 0; i < response.Drops.Count; i++)
            {
                TreasureRevealController.TreasureConfig cardTreasure = new TreasureRevealController.TreasureConfig(response.Drops[i]);
                treasures.Add(cardTreasure);
            }

            TreasureRevealController.TreasureRevealConfig treasureConfig = new TreasureRevealController.TreasureRevealConfig ();
            treasureConfig.Treasures = treasures;
            treasureConfig.SortTreasures = true;
            treasureConfig.ChestId = chestId;

            treasureConfig.OnComplete = delegate()
			{
				GameEventsManager.Instance.BroadcastMessage("hub_chest_reveal_complete");
			};

            TreasureRevealController contents = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP);
            contents.Init(treasureConfig);
        }
	}
}
