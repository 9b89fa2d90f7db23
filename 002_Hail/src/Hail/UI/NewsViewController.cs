/*
 * Fills a single news item's detail page. It shows the title, a header image with a spinner during
 * async loading, a category label, the season and the post date. It also shows an optional
 * countdown, the message body, link buttons from the payload, and previous/next buttons that are
 * enabled only when their callbacks are supplied. Taps on previous/next are simply forwarded to
 * the caller's callbacks. The scroll position returns to the top on each Init and on the
 * intro-complete event, and OnDisable turns the scroll rect off.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI;
using System.Collections.Generic;
using DeviceAnalytics;
using Hail;

namespace Hail.UI
{
	public class NewsViewController : UIMonoBehaviour
	{
		[SerializeField] private ScrollRect _Scroll;
		[SerializeField] private TextMeshProUGUI _Title;
		[SerializeField] private TextMeshProUGUI _SeasonText;
		[SerializeField] private UIImage _HeaderImage;
		[SerializeField] private TextMeshProUGUI _MessageTypeText;
		[SerializeField] private TextMeshProUGUI _DateText;
		[SerializeField] private TextMeshProUGUI _HeaderText;
		[SerializeField] private TimerWidgetController _Timer;
		[SerializeField] private TextMeshProUGUI _MessageText;
		[SerializeField] private ButtonBaseController[] _Buttons;
		[SerializeField] private ButtonBaseController _PreviousButton;
		[SerializeField] private ButtonBaseController _NextButton;
		[SerializeField] private GameObject _Spinner;

		private NewsData _data;
		private Action _onClickPrevious;
		private Action _onClickNext;

		/// <summary>
		/// Each call replaces the stored item and callbacks. data is read without a null check, so
		/// it must be non-null.
		/// </summary>
		public void Init(NewsData data, Action onClickPrevious, Action onClickNext)
		{
			_data = data;
			_onClickPrevious = onClickPrevious;
			_onClickNext = onClickNext;

			if (_Title != null) {
				_Title.text = LocalizationProvider.Localize(data.Title);
			}

			if (_HeaderImage != null) {
				if (!string.IsNullOrEmpty(data.Image)) {
					SetLoadingImage();
					_HeaderImage.asyncSprite = data.Image;
				} else {
					_HeaderImage.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/News/pf_sprite_news_default");
				}
			}

			if (_HeaderText != null) {
				_HeaderText.text = LocalizationProvider.Localize(data.Title);
			}

			if (_MessageTypeText != null) {
				// The localization key is built by appending the category to a fixed prefix.
				_MessageTypeText.text = LocalizationProvider.Localize("ID_NEWS_TYPE_" + data.Category);
			}

			if (_SeasonText != null) {
				if (data.Payload != null && data.Payload.Season > 0) {
					_SeasonText.text = data.Payload.Season.ToString();
				} else {
					_SeasonText.text = string.Empty;
				}
			}

			// Timestamps are seconds since the Unix epoch. An item older than 7 full days shows
			// its local month name and day. Newer items show relative text, which is given the
			// timestamp in milliseconds (times 1000). Example: a post from 8 days ago shows the
			// month and day; one from 3 days ago shows relative text.
			if (_DateText != null) {
				DateTime UTCStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

				DateTime localTime = UTCStart.AddSeconds(ClientManager.Instance.GetUTCTime());
				DateTime localPostTime = UTCStart.AddSeconds(_data.Timestamp);
				if (localTime.Subtract(localPostTime).Days > 7) {
					System.Globalization.CultureInfo culture = ClientManager.Instance.GetCultureInfo();
					if (culture != null) {
						_DateText.text = ClientManager.Instance.GetLocalTimeByUTCTimestamp(_data.Timestamp).ToString("MMMM d", culture);
					} else {
						_DateText.text = ClientManager.Instance.GetLocalTimeByUTCTimestamp(_data.Timestamp).ToString("MMMM d");
					}
				} else {
					_DateText.text = ChatMessage.GetTimeStampInDeltaTextFormat(_data.Timestamp * 1000);
				}
			}

			// Stops any countdown left running from a previous item before the widget is reused.
			if (_Timer != null) {
				_Timer.StopAllCoroutines();
				if (data.Payload != null && data.Payload.Timer > 0) {
					_Timer.gameObject.SetActive(true);
					_Timer.Init(data.Payload.Timer, null, "Ends in <sprite=\"currency\" index=14> {0}");
				} else {
					_Timer.gameObject.SetActive(false);
				}
			}

			if (_MessageText != null) {
				_MessageText.text = LocalizationProvider.Localize(data.Message);
			}

			// Payload buttons map button text to a link. Without them, every button slot is
			// hidden.
			if (data.Payload != null && data.Payload.Buttons != null) {
				List<VisualAdsCellController.ButtonConfig> btnConfigs = VisualAdsCellController.CreateButtonConfigs(data.Payload.Buttons);
				ToggleButtons(btnConfigs);
			} else {
				ToggleButtons(null);
			}

			if (_PreviousButton != null) {
				if (_onClickPrevious == null) {
					_PreviousButton.SetState(ButtonState.DISABLED);
				} else {
					_PreviousButton.SetState(ButtonState.ACTIVE);
				}
			}

			if (_NextButton != null) {
				if (_onClickNext == null) {
					_NextButton.SetState(ButtonState.DISABLED);
				} else {
					_NextButton.SetState(ButtonState.ACTIVE);
				}
			}

			ResetScroll();
		}

		/// <summary>
		/// Without a spinner no load callback is registered at all.
		/// </summary>
		private void SetLoadingImage()
		{
			if (_Spinner == null) {
				return;
			}

			_Spinner.SetActive(true);
			_HeaderImage.RegisterOnAsyncSpriteLoaded(() => {
				_Spinner.SetActive(false);
			});
		}

		/// <summary>
		/// Slot i shows config i only when that config has a non-empty link; all other slots are
		/// hidden. Old listeners are removed first, so a reused slot does not collect handlers from
		/// earlier items. The button order follows the dictionary's enumeration order.
		/// </summary>
		private void ToggleButtons(List<VisualAdsCellController.ButtonConfig> btnConfigs)
		{
			for (int i = 0; i < _Buttons.Length; i++) {
				if (_Buttons[i] != null) {
					if (btnConfigs != null && i < btnConfigs.Count) {
						// Copying the link into a per-iteration local gives each listener its own
						// value.
						string link = btnConfigs[i].Link;
						if (i < btnConfigs.Count && !string.IsNullOrEmpty(link)) {
							_Buttons[i].gameObject.SetActive(true);
							_Buttons[i].onClick.RemoveAllListeners();
							_Buttons[i].onClick.AddListener(() =>
							{
								DeepLinksManager.GoTo(link);
							});
							_Buttons[i].SetText(LocalizationProvider.Localize(btnConfigs[i].Text));
						} else {
							_Buttons[i].gameObject.SetActive(false);
						}
					} else {
						_Buttons[i].gameObject.SetActive(false);
					}
				}
			}
		}

		void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_MESSAGING_POPUP_INTRO_COMPLETE", ResetScroll);
		}

		/// <summary>
		/// Scrolling stays off until ResetScroll runs again.
		/// </summary>
		void OnDisable()
		{
			_Scroll.enabled = false;
			GameEventsManager.Instance.UnregisterListener("ON_MESSAGING_POPUP_INTRO_COMPLETE", ResetScroll);
		}
		 
		/// <summary>
		/// A normalizedPosition of (1, 1) puts a vertical scroll at its top.
		/// </summary>
		private void ResetScroll()
		{
			_Scroll.enabled = true;
			if (_Scroll != null) {
				_Scroll.normalizedPosition = UnityEngine.Vector2.one;
			}
		}

		/// <summary>
		/// A null callback means there is no previous item, so the tap does nothing.
		/// </summary>
		public void OnClickPrevious()
		{
			if (_onClickPrevious != null) {
				_onClickPrevious();
			}
		}

		/// <summary>
		/// A null callback means there is no next item, so the tap does nothing.
		/// </summary>
		public void OnClickNext()
		{
			if (_onClickNext != null) {
				_onClickNext();
			}
		}
	}
}
