/*
 * Hosts a live event's leaderboard and rewards tabs through a TabView and a matching group of tab
 * buttons. Init resets both tabs' Initialized flags and loads the leaderboard at once, while the
 * rewards tab loads on its first selection through OnTabChange. The back button goes to
 * _backButtonListener. On the leaderboard tab that is the tab itself, so it can leave a
 * previous-round view first. On the rewards tab it is this controller, which hides the button and
 * calls the owner's callback.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Hail.UI {
	public class LiveEventViewController : MonoBehaviour, ITabViewDelegate, ITabViewListener, IButtonBaseToggleGroupDelegate, INavBackButtonListener {

		/// <summary>
		/// Values match the TabView indexes in the order GetTabs returns the tabs.
		/// </summary>
		public enum Tabs {
			Leaderboards,
			Rewards
		}

		[SerializeField]
		private TabView _TabView = null;

		[SerializeField]
		private ButtonBaseToggleGroup _TabButtons = null;

		[SerializeField]
		private LiveEventTabLeaderboard _LeaderboardTab = null;

		[SerializeField]
		private LiveEventTabRewards _RewardsTab = null;

		[SerializeField]
		private GameObject _BackButton = null;

		private LiveOpsEvent _liveEvent = null;

		private Action _originalOnBackButton = null;
		private Action _onBackButton = null;

		private bool _init = false;

		private INavBackButtonListener _backButtonListener = null;

		private void Awake() {
			_TabView.TabViewDelegate = this;
			_TabView.AddListener(this);
		}

		/// <summary>
		/// Re-enabling after Init reselects the default tab through the buttons, so the leaderboard
		/// shows again.
		/// </summary>
		private void OnEnable() {
			_BackButton.SafeSetActive(true);
			if(_init) {
				_TabButtons.ClickButton(GetDefaultTab());
			}
			_backButtonListener = _LeaderboardTab;
		}

		public void Init(LiveOpsEvent liveEvent, Action onBackButton) {
			_liveEvent = liveEvent;
			_onBackButton = onBackButton;
			_init = true;

			if(_RewardsTab != null) {
				_RewardsTab.Initialized = false;
			}

			if(_LeaderboardTab != null) {
				_LeaderboardTab.Initialized = false;
				// The leaderboard tab gets this controller's handler as its own fallback, so a
				// back press on the current round also hides the back button.
				_LeaderboardTab.Init(_liveEvent, OnBackButtonClickEvent);
				_backButtonListener = _LeaderboardTab;
			}
		}

		public void OnClickBack() {
			if(_backButtonListener != null) {
				_backButtonListener.OnBackButtonClickEvent();
			}
		}

		public void OnBackButtonClickEvent() {
			_BackButton.SafeSetActive(false);
			if(_onBackButton != null) {
				_onBackButton();
			}
		}

		public void OnLeaderboardTabSelected() {
			if(_LeaderboardTab != null) {
				if(!_LeaderboardTab.Initialized) {
					_LeaderboardTab.Init(_liveEvent, OnBackButtonClickEvent);
				}
				_backButtonListener = _LeaderboardTab;
			}
		}

		public void OnRewardsTabSelected() {
			_backButtonListener = this;
			if(_RewardsTab != null && !_RewardsTab.Initialized) {
				_RewardsTab.Init(_liveEvent);
			}
		}

		#region Button/Tab Delegate
		/// <summary>
		/// Rejects button indexes beyond the tabs the TabView holds.
		/// </summary>
		public bool ValidateSelection(int index, ButtonBaseController button) {
			return index < _TabView.TabCount;
		}

		public void OnButtonSelected(int index, ButtonBaseController button) {
			// Presses on the tab already shown are ignored, so the tab is not selected again.
			if(index == _TabView.CurrentTab) { return; }
			_TabView.SelectTab(index);
		}

		public List<TabViewCell> GetTabs() {
			return new List<TabViewCell> {
				_LeaderboardTab,
				_RewardsTab
			};
		}

		public int GetDefaultTab() {
			return 0;
		}

		public void OnTabsSetup() {
			_TabButtons.Init(this, GetDefaultTab());
		}

		public void OnTabChange(int previousTab, int currentTab) {
			switch((Tabs)currentTab) {
				case Tabs.Leaderboards:
					OnLeaderboardTabSelected();
					break;
				case Tabs.Rewards:
					OnRewardsTabSelected();
					break;
			}
		}
		#endregion

	}
}
