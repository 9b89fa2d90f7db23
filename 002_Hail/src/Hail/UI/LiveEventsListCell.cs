/*
 * Draws one live event in the events list: its name, the player's rank or "--", its icon, up to
 * _MaxTopRewards top-reward widgets and a countdown. SetState compares the event's start and end
 * times with the client's UTC time to choose Preview, Active or Complete, and RefreshView sets the
 * button state and timer text from that. When the timer runs out, the cell recomputes its state
 * and reports a finished event through the config's onEventExpired callback. Clicks go through
 * onEventSelected, except in Preview, which shows a not-started callout.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Externals.Logger;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.UI.BarGraph;
using UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Hail.UI {
	public class LiveEventsListCell : ScrollViewCell {

		public enum State {
			Active,
			Preview,
			Complete
		}

		[SerializeField]
		private TextMeshProUGUI _NameText = null;
		[SerializeField]
		private TimerWidgetController _Timer = null;
		[SerializeField]
		private Image _Icon = null;
		[SerializeField]
		private TextMeshProUGUI _RankText = null;
		[SerializeField]
		private ButtonBaseController _Button = null;
		[SerializeField]
		private Transform _TopRewardsContainer = null;

		[SerializeField]
		private int _MaxTopRewards = 2;

		private LiveEventsListController.LiveEventConfig _config = null;

		private State _currentState = State.Active;

		private List<LiveEventRewardsDropWidget> _rewardWidgets = new List<LiveEventRewardsDropWidget>();
			

		/// <summary>
		/// Both shortcuts read _config, so they need Init to have run first.
		/// </summary>
		private LiveOpsEvent liveEvent { get { return _config.Event; } }
		private LiveOpsEventData liveEventData { get { return _config.EventData; } }

		public void Init(LiveEventsListController.LiveEventConfig eventConfig) {

			_config = eventConfig;
			SetView();
			SetTopRewards();
			Refresh();
		}

		private void SetView() {
			_NameText.Text(LocalizationProvider.Localize(liveEventData.NameLocId));
			_RankText.Text(liveEvent.UserRank > 0 ? liveEvent.UserRank.ToString() : "--");
			if(_Icon != null)  {
				_Icon.sprite = HailSpriteManager.Instance.GetSprite(liveEventData.Icon);
			}

		}

		private void Refresh() {
			SetState();
			RefreshView();
		}

		private void SetTopRewards() {

			// Widgets are created only on the first Init, and later Inits of a reused cell refill
			// the same widgets.
			if( _rewardWidgets == null || _rewardWidgets.Count <= 0) {
				for(int i = 0; i < _MaxTopRewards; i++) {
					var dropWidget = UIPrefabsManager.Load<LiveEventRewardsDropWidget>("Hail/14.0_Events/EventTopRewardWidget", false, false, false);
					dropWidget.transform.SetParent(_TopRewardsContainer, false);
					_rewardWidgets.Add(dropWidget);
				}
			}

			var provider = ServiceLocator.Get<IStoreProductViewsProvider>();
			var rewardsConfig = new List<LiveEventRewardsDropWidget.ViewConfig>();
			for(int i = 0; i < liveEventData.TopRewardList.Count; i++) {
				// Each top reward is first tried as a store product and falls back to an item
				// config when that returns null.
				var config = LiveEventRewardsDropWidget.GetDropConfigForProduct(provider, liveEventData.TopRewardList[i]);
				if(config == null) {
					config = LiveEventRewardsDropWidget.GetDropConfigForItem(liveEventData.TopRewardList[i]);
				}
				rewardsConfig.Add(config);
			}

			// Spare widgets are hidden, and rewards beyond the widget count are not shown: with
			// the default of 2 widgets and three rewards, only the first two appear.
			for(int i = 0; i < _rewardWidgets.Count; i++) {
				if(i < rewardsConfig.Count) {
					_rewardWidgets[i].SafeSetActive(true);
					_rewardWidgets[i].Init(rewardsConfig[i]);
				}
				else {
					_rewardWidgets[i].SafeSetActive(false);
				}
			}

		}

		private void SetState() {

			// A cell with no config or no event counts as Complete.
			if(_config == null || liveEvent == null) {
				_currentState = State.Complete;
				return;
			}

			var currentTime = ClientManager.Instance.GetUTCTime();
			// A time equal to StartTime counts as Active, and one equal to EndTime counts as
			// Complete.
			if(liveEvent.StartTime > currentTime) {
				_currentState = State.Preview;
			}
			else if(liveEvent.EndTime > currentTime) {
				_currentState = State.Active;
			}
			else {
				_currentState = State.Complete;
			}
		}

		private void RefreshView() {

			switch(_currentState) {
				case State.Preview:
					SetButtonState(ButtonState.DISABLED);
					_Timer.Init(liveEvent.StartTime, () => {
						OnTimerExpired();
					}, LocalizationProvider.Localize("ID_TOURNAMENT_TIMER_STARTS_IN_FORMAT"));

					break;
				case State.Active:
					SetButtonState(ButtonState.ACTIVE);
					_Timer.Init(liveEvent.EndTime, () => {
						OnTimerExpired();
					}, LocalizationProvider.Localize("ID_TOURNAMENT_TIMER_ENDS_IN_FORMAT"));
					break;
				case State.Complete:
					// Complete shows the event-over text instead of starting a timer.
					SetButtonState(ButtonState.SELECTED);
					_Timer.TimeLabel.SetText(LocalizationProvider.Localize("ID_14_LIVE_EVENT_OVER"));
					break;
			}
		}

		private void OnTimerExpired() {
			Refresh();

			if(_currentState == State.Complete && _config != null && _config.onEventExpired != null) {
				_config.onEventExpired(liveEvent);
			}
		}

		/// <summary>
		/// The button stays interactable in every state, so a Preview cell can still be clicked to
		/// show its callout.
		/// </summary>
		private void SetButtonState(ButtonState state) {
			if(_Button != null) {
				_Button.SetState(state, true);
				_Button.Interactable = true;
			}
		}

		public void OnClick() {
			if(_currentState == State.Preview) {
				GlobalCalloutsController.ShowCallout(LocalizationManager.Instance.Localize("ID_14_EVENT_NOT_STARTED"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
			}
			else if(_config != null && _config.onEventSelected != null) {
				_config.onEventSelected(liveEvent);
			}
		}
	}
}
