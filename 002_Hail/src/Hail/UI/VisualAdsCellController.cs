/*
 * Renders one visual ad cell from a VisualAdConfig: headers, background image, countdown and
 * buttons built from a prefab. Init applies the whole config, while OnEnable reapplies only the
 * timer, so the countdown is checked again whenever the cell is shown. A button with a link
 * follows it as a deep link; a button without one hands the config's news item to OnClickRead.
 * CreateButtonConfigs turns a text-to-link dictionary into button configs and is also used by the
 * news feed and the detail view.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	public class VisualAdsCellController : TabViewCell
	{
		[SerializeField] private GameObject _HeaderGroup;
		[SerializeField] private TMPro.TextMeshProUGUI _HeaderText;
		[SerializeField] private TMPro.TextMeshProUGUI _SubHeaderText;
		[SerializeField] protected TimerWidgetController _Timer;
		[SerializeField] private UIImage _BackgroungImage;
		[SerializeField] private Transform _ButtonsContainer;
		[SerializeField] private GameObject _Spinner;

		/// <summary>
		/// Kept for OnEnable and button clicks, which read it after Init returns.
		/// </summary>
		protected VisualAdConfig _config;

		/// <summary>
		/// ExpiresAt is compared with the time provider's UTC time, and 0 means no timer.
		/// </summary>
		public class VisualAdConfig
		{
			public string PrefabPath = "Generic";
			public string HeaderText;
			public string SubHeaderText;
			public string ImagePath;
			public List<ButtonConfig> Buttons = new List<ButtonConfig>();
			public long ExpiresAt;
			public Action<NewsData> OnClickRead;
			public NewsData News;
		}

		public class ButtonConfig
		{
			public string Text;
			public string Link;
		}

		void OnEnable()
		{
			if (_config != null) {
				SetTimer(_config);
			}
		}

		public virtual void Init(VisualAdConfig config)
		{
			_config = config;
			if (config != null) {
				SetHeaders(config.HeaderText, config.SubHeaderText);
				SetImage(config.ImagePath);
				SetTimer(config);
				CreateButtons(config.Buttons);
			}
		}

		/// <summary>
		/// When both texts are empty the header group is hidden and the text fields keep their
		/// previous values.
		/// </summary>
		private void SetHeaders(string headerText, string subHeaderText)
		{
			bool showHeaders = !string.IsNullOrEmpty(headerText) || !string.IsNullOrEmpty(subHeaderText);
			if (_HeaderGroup != null) {
				_HeaderGroup.SetActive(showHeaders);
			}

			if (showHeaders) {
				if (_HeaderText != null) {
					_HeaderText.text = headerText;
				}

				if (_SubHeaderText != null) {
					_SubHeaderText.text = subHeaderText;
				}
			}
		}

		/// <summary>
		/// Clearing the sprite first keeps a previous image from showing while the new one loads.
		/// </summary>
		private void SetImage(string imgPath)
		{
			if (_BackgroungImage != null) {
				_BackgroungImage.sprite = null;
				if (!string.IsNullOrEmpty(imgPath)) {
					SetLoadingImage();
					_BackgroungImage.asyncSprite = imgPath;
				} else {
					_BackgroungImage.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/News/pf_sprite_news_default");
				}
			}
		}

		private void SetLoadingImage()
		{
			if (_Spinner == null) {
				return;
			}

			_Spinner.SetActive(true);
			_BackgroungImage.RegisterOnAsyncSpriteLoaded(() => {
				_Spinner.SetActive(false);
			});
		}

		/// <summary>
		/// The timer is shown only when ExpiresAt is positive and later than the current UTC time.
		/// Example: ExpiresAt 100 with a current time of 150 hides it.
		/// </summary>
		protected virtual void SetTimer(VisualAdConfig config)
		{
			if (_Timer != null) {
				if (config.ExpiresAt > 0 && config.ExpiresAt > ServiceLocator.Get<ITimeProvider>().GetUTCTime()) {							
					_Timer.gameObject.SetActive(true);
					_Timer.Init(config.ExpiresAt, null, "<sprite=\"currency\" index=14> {0}");
				} else {
					_Timer.gameObject.SetActive(false);
				}
			}
		}

		private void CreateButtons(List<ButtonConfig> buttonConfigs)
		{
			// Buttons from a previous Init are removed before the new ones are appended.
			if (_ButtonsContainer != null) {
				for (int c = _ButtonsContainer.childCount - 1; c >= 0; c--) {
					Destroy(_ButtonsContainer.GetChild(c).gameObject);
				}
			}

			// A null list is not handled here; Init passes the config's list, which starts as an
			// empty list.
			for (int i = 0; i < buttonConfigs.Count; i++) {
				ButtonBaseController buttonController = UIPrefabsManager.Load<ButtonBaseController>("Hail/5.0_Messaging/VisualAdsButton");
				if (buttonController != null) {
					// Copying i gives each listener its own index, because the lambda would
					// otherwise capture the single loop variable.
					int index = i;
					buttonController.transform.SetParent(_ButtonsContainer, false);
					buttonController.onClick.AddListener(() => OnClickButton(index));
					buttonController.SetText(LocalizationProvider.Localize(buttonConfigs[i].Text));
				}
			}
		}

		/// <summary>
		/// Reads the link from _config at click time. An empty link falls back to opening the news
		/// item, and only when both the callback and the item are set.
		/// </summary>
		private void OnClickButton(int index)
		{
			if (string.IsNullOrEmpty(_config.Buttons[index].Link)) {
				if (_config.OnClickRead != null && _config.News != null) {
					_config.OnClickRead(_config.News);
				}
			} else {
				DeepLinksManager.GoTo(_config.Buttons[index].Link);
			}
		}

		/// <summary>
		/// Creates one config per entry, using the key as Text and the value as Link. A null
		/// dictionary yields an empty list.
		/// </summary>
		public static List<ButtonConfig> CreateButtonConfigs(Dictionary<string, string> data)
		{
			List<ButtonConfig> configs = new List<ButtonConfig>();
			if (data != null) {
				foreach(KeyValuePair<string, string> pair in data) {
					configs.Add(new ButtonConfig{ Text = pair.Key, Link = pair.Value});
				}
			}

			return configs;
		}
	}
}
