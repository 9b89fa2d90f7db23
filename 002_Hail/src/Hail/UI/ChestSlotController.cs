using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// One PVP chest slot: shows the chest's state and hands taps to the chest group.
	/// </summary>
	public class ChestSlotController : MonoBehaviour
	{
		public enum SlotState
		{
			EMPTY,
			IDLE,
			LOCKED,
			OPENING,
			READY
		}

		public class Config
		{
			public SlotState State;
			public Product Product;
			/// <summary>UTC seconds when the chest's timer ends; 0 when none runs.</summary>
			public double Countdown;
			public bool NewChest;
		}

		[SerializeField] private TextMeshProUGUI _StateText;
		[SerializeField] private TextMeshProUGUI _NameText;

		private Action<Config, Action> _onOpen;

		public Config SlotConfig { get; private set; }

		public void Init(Config config, Action<Config, Action> onOpen)
		{
			SlotConfig = config;
			_onOpen = onOpen;
			if (config.State == SlotState.OPENING && config.Countdown <= 0)
			{
				config.Countdown = TimerEnd(config.Product);
			}
			if (config.State == SlotState.OPENING && config.Countdown <= ClientManager.Instance.GetUTCTime())
			{
				config.State = SlotState.READY;
			}
			_NameText.text = config.Product != null ? LocalizationManager.Instance.Localize(config.Product.Name) : string.Empty;
			_StateText.text = config.State.ToString();
		}

		/// <summary>
		/// When the chest's unlock timer (an inventory token for its product) ends, in UTC seconds; 0 without one.
		/// </summary>
		private static double TimerEnd(Product product)
		{
			Inventory inventory = InventoryManager.Instance.Inventory;
			if (product == null || inventory == null || inventory.Tokens == null) return 0;
			InventoryToken token = inventory.Tokens.Find(t => t.ReferenceId == product.ID);
			return token != null ? token.ExpiresAt : 0;
		}

		private void Update()
		{
			if (SlotConfig != null && SlotConfig.State == SlotState.OPENING && SlotConfig.Countdown <= ClientManager.Instance.GetUTCTime())
			{
				Init(SlotConfig, _onOpen);
			}
		}

		public void OnClick()
		{
			if (SlotConfig == null || SlotConfig.State == SlotState.EMPTY || _onOpen == null) return;
			_onOpen(SlotConfig, null);
		}
	}
}
