/*
 * Drives the leaderboard window. It holds the current mode, filter and leaderboard type, passes
 * them to the scroll view, and keeps the tab buttons, the tab group, the previous-season back
 * button and the scroll area's top inset in step with the mode. SetLeaderboardType and Init must
 * run before Start, which applies the state once. The click handlers then switch mode and apply it
 * again. Each handler returns early when its mode is already current, so a repeated click changes
 * nothing.
 */
using Packages.UITween.Scripts;
using TMPro;
using UnityEngine;
using BELNEZA.Client.Service;
using BELNEZA;
using BELNEZA.Client;
using UnityEngine.UI;
using Boomlagoon.JSON;
using BELNEZA.Keystone.UI;

namespace Hail.UI {
	public class LeaderboardController : WindowController {
		public enum LeaderboardFilter {
			GLOBAL = 0,
			LOCAL
		}
		/// <summary>
		/// The tab loops compare these integer values with button indexes, so the serialized
		/// _LeaderboardTabButtons order must follow this enum order.
		/// </summary>
		public enum LeaderboardMode {
			Users = 0,
			Guilds,
			Friends,
			UsersPreviousSeason
		}

		[SerializeField]
		private RectTransform _ScrollViewGroupRect;
		[SerializeField]
		private GameObject _TabButtonGroup;
		[SerializeField]
		private float _ScrollViewHeaderTopOffset = 165;
		[SerializeField]
		private float _ScrollViewNoHeaderTopOffset = 0f;
		[SerializeField]
		private LeaderboardScrollViewController _LeaderboardScrollview;
		[SerializeField]
		private ButtonBaseController[] _LeaderboardTabButtons;
		[SerializeField]
		private ButtonBaseController _PrevSeasonBackButton;
		
		private LeaderboardController.LeaderboardMode _currentLeaderboardMode;
		private LeaderboardController.LeaderboardFilter _currentLeaderboardFilter;
		private LeaderboardType _leaderboardType;

		public void SetLeaderboardType (LeaderboardType leaderboardType) {
			_leaderboardType = leaderboardType;
		}

		/// <summary>
		/// The defaults give the global users board. Start reads these fields, so values set after
		/// Start only show once a click handler applies a mode.
		/// </summary>
		public void Init (LeaderboardController.LeaderboardMode mode = LeaderboardController.LeaderboardMode.Users, LeaderboardController.LeaderboardFilter filter = LeaderboardController.LeaderboardFilter.GLOBAL) {
			_currentLeaderboardMode = mode;
			_currentLeaderboardFilter = filter;
		}

		protected override void Start () {
			base.Start ();

			// The scroll view gets the filter only as a global flag, so LOCAL means not global.
			_LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardController.LeaderboardFilter.GLOBAL, _leaderboardType);
			// The scroll view's previous-leaderboard action routes back here and switches to the
			// previous-season mode.
			_LeaderboardScrollview.OnClickPreviousLeaderboard = OnClickPreviousSeasonPlayers;
			SetPopupView();

			// Only the tab whose index equals the mode is marked selected; every other tab is set
			// active.
			for (int i = 0; i < _LeaderboardTabButtons.Length; i++) {
				if (i == (int)_currentLeaderboardMode) {
					_LeaderboardTabButtons[i].SetState(ButtonState.SELECTED, true);
				} else {
					_LeaderboardTabButtons[i].SetState (ButtonState.ACTIVE, true);
				}
			}
		}

		/// <summary>
		/// Switching to users also undoes the previous-season view: it shows the tab group again
		/// and hides the back button.
		/// </summary>
		public void OnClickPlayer () {
			if(_currentLeaderboardMode == LeaderboardController.LeaderboardMode.Users) {
				return;
			}
			_currentLeaderboardMode = LeaderboardController.LeaderboardMode.Users;
			SetPopupView();
			_LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardController.LeaderboardFilter.GLOBAL, _leaderboardType);
			if (_TabButtonGroup != null) {
				_TabButtonGroup.gameObject.SetActive(true);
			}
			if (_PrevSeasonBackButton != null) {
				_PrevSeasonBackButton.gameObject.SetActive(false);
			}

			for (int i = 0; i < _LeaderboardTabButtons.Length; i++) {
				if (i == (int)_currentLeaderboardMode) {
					_LeaderboardTabButtons[i].SetState(ButtonState.SELECTED, true);
				} else {
					_LeaderboardTabButtons[i].SetState (ButtonState.ACTIVE, true);
				}
			}
		}

		public void OnClickGuild () {
			if(_currentLeaderboardMode == LeaderboardController.LeaderboardMode.Guilds) {
				return;
			}
			_currentLeaderboardMode = LeaderboardController.LeaderboardMode.Guilds;
			// The inset is adjusted before the scroll view receives the new mode, in the same
			// order as OnClickPlayer.
			SetPopupView();
			_LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardController.LeaderboardFilter.GLOBAL, _leaderboardType);

			if (_TabButtonGroup != null) {
				_TabButtonGroup.gameObject.SetActive(true);
			}
			if (_PrevSeasonBackButton != null) {
				_PrevSeasonBackButton.gameObject.SetActive(false);
			}
			for (int i = 0; i < _LeaderboardTabButtons.Length; i++) {
				if (i == (int)_currentLeaderboardMode) {
					_LeaderboardTabButtons[i].SetState(ButtonState.SELECTED, true);
				} else {
					_LeaderboardTabButtons[i].SetState (ButtonState.ACTIVE, true);
				}
			}
		}

		/// <summary>
		/// Enters the previous-season view by hiding the tab group and showing the back button. The
		/// tab button states are left as they were.
		/// </summary>
		public void OnClickPreviousSeasonPlayers () {
			if(_currentLeaderboardMode == LeaderboardController.LeaderboardMode.UsersPreviousSeason) {
				return;
			}
			_currentLeaderboardMode = LeaderboardController.LeaderboardMode.UsersPreviousSeason;
			SetPopupView();
			_LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardController.LeaderboardFilter.GLOBAL, _leaderboardType);

			if (_TabButtonGroup != null) {
				_TabButtonGroup.gameObject.SetActive(false);
			}
			if (_PrevSeasonBackButton != null) {
				_PrevSeasonBackButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Only the users mode keeps room for a header, using _ScrollViewHeaderTopOffset (field
		/// default 165). Every other mode uses _ScrollViewNoHeaderTopOffset (field default 0).
		/// </summary>
		private void SetPopupView () {

			if (_ScrollViewGroupRect == null) {
				return;
			}
			
			Vector2 topOffset = _ScrollViewGroupRect.offsetMax;
			if (_currentLeaderboardMode == LeaderboardMode.Users) {
				topOffset.y = _ScrollViewHeaderTopOffset;
			} else {
				topOffset.y = _ScrollViewNoHeaderTopOffset;
			}

			// offsetMax.y is the top edge's offset from its anchor, so the value is negated to
			// move the top down. With 165, the top sits 165 units below the anchor. The x offset
			// is kept.
			_ScrollViewGroupRect.offsetMax = new Vector2(topOffset.x, -topOffset.y);
		}
	}
}
