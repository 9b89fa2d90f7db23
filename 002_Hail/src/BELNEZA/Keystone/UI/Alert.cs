using System;
using System.Collections.Generic;
using Hail.UI;
using TMPro;
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A message popup: a title, a message, one button per ButtonInfo entry and a close button.
	/// A button runs the WindowActions entry of its index, then closes the alert; OnClose runs
	/// whenever the alert closes.
	/// </summary>
	public class Alert : WindowController
	{
		public class Config
		{
			public string Title;
			public string Message;
			public UILayer UILayer = UILayer.POPUP;
			public List<string> ButtonInfo = new List<string>();
			public List<Action> WindowActions = new List<Action>();
			public Action OnClose;
			public string PrefabName = "Hail/0.0_Global/GlobalPopup";
			public bool ShowClose = true;
		}

		[SerializeField] private TextMeshProUGUI _Title;
		[SerializeField] private TextMeshProUGUI _Message;
		[SerializeField] private ButtonBaseController _Button;
		[SerializeField] private ButtonBaseController _CloseButton;

		private Config _config;

		/// <summary>False for an alert shown without its close button (a fatal error): only its buttons close it.</summary>
		public bool OffersClose
		{
			get { return _config == null || _config.ShowClose; }
		}

		public static void Show(Config config)
		{
			Alert alert = WindowsManager.Open<Alert>(config.PrefabName, config.UILayer);
			if (alert != null)
			{
				alert.Init(config);
			}
		}

		/// <summary>
		/// _Button is the template of the buttons: it stays hidden and each button is a copy of it,
		/// named after its text.
		/// </summary>
		private void Init(Config config)
		{
			_config = config;
			_Title.text = config.Title;
			_Message.text = config.Message;

			_Button.gameObject.SetActive(false);
			for (int i = 0; i < config.ButtonInfo.Count; i++)
			{
				int index = i;
				ButtonBaseController button = Instantiate(_Button, _Button.transform.parent);
				button.name = config.ButtonInfo[i];
				button.SetText(config.ButtonInfo[i]);
				button.onClick.AddListener(() => OnClickButton(index));
				button.gameObject.SetActive(true);
			}

			_CloseButton.gameObject.SetActive(config.ShowClose);
			_CloseButton.onClick.AddListener(Close);
		}

		private void OnClickButton(int index)
		{
			if (index < _config.WindowActions.Count && _config.WindowActions[index] != null)
			{
				_config.WindowActions[index]();
			}

			Close();
		}

		public override void Close()
		{
			base.Close();

			if (_config != null && _config.OnClose != null)
			{
				_config.OnClose();
			}
		}
	}
}
