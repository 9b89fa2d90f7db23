using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// One PVP chest slot: shows the chest's state in words (and the time left while it opens) and hands
	/// taps to the chest group.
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
		[SerializeField] private global::UI.TimerWidgetController _Timer;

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
			_StateText.text = LocalizationManager.Instance.Localize("ID_CHEST_SLOT_" + config.State);
			// While it opens, the time left (Update turns it READY when the time is up).
			_Timer.gameObject.SetActive(config.State == SlotState.OPENING);
			if (config.State == SlotState.OPENING)
			{
				_Timer.Init(config.Countdown, null);
			}
		}

		/// <summary>A timer stops with its object: it starts again when the slot shows again.</summary>
		private void OnEnable()
		{
			if (SlotConfig != null)
			{
				Init(SlotConfig, _onOpen);
			}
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
