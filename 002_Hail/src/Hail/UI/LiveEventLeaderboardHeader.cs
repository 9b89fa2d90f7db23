/*
 * Fills a live-event leaderboard header from a Config. Init resolves the event's gamedata entry,
 * then sets the title, the icon and the previous-top caption, then the countdown and the
 * top-player rows. The countdown's expiry callback re-enters SetTimer, so the header can step from
 * the start countdown to the end countdown and then to the over text without a new Init. The
 * stored config and gamedata entry are shared with the click handlers, so Init must run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Hail.UI
{
	public class LiveEventLeaderboardHeader : UIMonoBehaviour
	{
		public class Config
		{
			public LiveOpsEvent Event;
			public List<LeaderboardInfo> Top3;

			public Action OnTimerExpired;
			public Action OnClickView;
		}

		[SerializeField]
		private TextMeshProUGUI _Header;

		[SerializeField]
		private TextMeshProUGUI _TimerHeader;

		[SerializeField]
		private TextMeshProUGUI _PreviousTop;

		[SerializeField]
		private TimerWidgetController _Countdown;

		[SerializeField]
		private Image _Image;

		[SerializeField]
		private List<NameValueViewController> _TopPlayerList;

		[SerializeField]
		private List<Image> _TopIcons;

		[SerializeField]
		private ButtonBaseController _ViewButton;

		private Config _config;

		private string _eventInfoId;
		private LiveOpsEventData _data;

		public void Init(Config config)
		{
			_config = config;
			// Looks up the static event data by the live event's gamedata id; its Id is kept for
			// the info popup.
			_data = GamedataProvider.Gamedata.LiveOpsEvents.GetDataById(config.Event.GamedataID);
			_eventInfoId = _data.Id;

			_Header.Text(string.Format(LocalizationProvider.Localize(_data.NameLocId)));
			if (_Image != null)
			{
				_Image.sprite = HailSpriteManager.Instance.GetSprite(_data.Icon);
			}
			if (_PreviousTop != null)
			{
				if (LiveOpsEventsManager.IsGuildEvent(_data))
				{
					_PreviousTop.text = LocalizationProvider.Localize("ID_14_PREVIOUS_TOP_GUILDS");
				}
				else
				{
					_PreviousTop.text = LocalizationProvider.Localize("ID_14_PREVIOUS_TOP_PLAYERS");
				}
			}

			SetTimer(_config.Event);
			SetTopPlayerList(_config.Top3);
		}

		/// <summary>
		/// Picks the phase by comparing the current UTC time with the event times using strict
		/// greater-than. With now at 900, a start of 1000 counts down to the start; a start of 800
		/// and an end of 1200 count down to the end. Once now equals or passes the end, the timer
		/// stops and the over text is shown.
		/// </summary>
		private void SetTimer(LiveOpsEvent liveEvent)
		{
			double now = ClientManager.Instance.GetUTCTime();

			if (liveEvent.StartTime > now)
			{
				if (_TimerHeader != null)
				{
					_TimerHeader.gameObject.SetActive(true);
					_TimerHeader.Text(LocalizationProvider.Localize("ID_GLOBAL_STARTS_IN"));
				}

				_Countdown.Init(liveEvent.StartTime, () => { OnTimerExpired(); }, "<sprite=\"currency\" index=14> {0}");
			}
			else if (liveEvent.EndTime > now)
			{
				if (_TimerHeader != null)
				{
					_TimerHeader.gameObject.SetActive(true);
					_TimerHeader.Text(LocalizationProvider.Localize("ID_GLOBAL_ENDS_IN"));
				}

				_Countdown.Init(liveEvent.EndTime, () => { OnTimerExpired(); }, "<sprite=\"currency\" index=14> {0}");
			}
			else
			{
				if (_TimerHeader != null)
				{
					_TimerHeader.gameObject.SetActive(false);
				}

				_Countdown.StopAllCoroutines();
				_Countdown.TimeLabel.text = LocalizationProvider.Localize("ID_14_LIVE_EVENT_OVER");
			}
		}

		private void SetTopPlayerList(List<LeaderboardInfo> top3Players)
		{
			// There is one row per configured view, numbered from 1. Rows without an entry get
			// placeholders, and entries beyond the row count are dropped: with five rows and two
			// entries, rows 1 and 2 show id and trophies and rows 3 to 5 show dashes.
			for (int i = 0; i < _TopPlayerList.Count; i++)
			{
				if (top3Players != null && i < top3Players.Count)
				{
					_TopPlayerList[i].Init((i + 1) + ". " + top3Players[i].Id, top3Players[i].Trophies.ToString());
				}
				else
				{
					_TopPlayerList[i].Init((i + 1) + ". ---- ", "-");
				}
			}

			for (int i = 0; i < _TopIcons.Count; ++i)
			{
				if (_TopIcons[i] != null)
				{
					_TopIcons[i].sprite = HailSpriteManager.Instance.GetSprite(_data.Icon);
				}
			}

			// Each Init sets the view button back to active.
			_ViewButton.SetState(ButtonState.ACTIVE, true);
		}

		private void OnTimerExpired()
		{
			SetTimer(_config.Event);
		}

		public void OnClickInfo()
		{
			var controller = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo", UILayer.POPUP, false);
			if (controller != null)
			{
				controller.Init(_eventInfoId, _Header.text);
			}
		}

		public void OnClickView()
		{
			if (_ViewButton != null)
			{
				// A disabled button shows the expired callout instead of running the callback;
				// with no button assigned, nothing happens.
				if (_ViewButton.state == ButtonState.DISABLED)
				{
					GlobalCalloutsController.ShowCallout(LocalizationManager.Instance.Localize("ID_PREVIOUS_LEADERBOARD_EXPIRED"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
				}
				else if (_config != null && _config.OnClickView != null)
				{
					_config.OnClickView();
				}
			}
		}

		public void ToggleViewButton(bool show)
		{
			_ViewButton.SafeSetActive(show);
		}
	}
}
