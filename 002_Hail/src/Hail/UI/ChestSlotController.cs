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
			if (config.State == SlotState.OPENING && config.Countdown <= ClientManager.Instance.GetUTCTime())
			{
				config.State = SlotState.READY;
			}
			_NameText.text = config.Product != null ? config.Product.Name : string.Empty;
			_StateText.text = config.State.ToString();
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
