/*
 * Drives the leaderboard tab of a live event. Init asks LiveOpsEventsManager for the current user
 * or guild leaderboard, and the callback passes the result to one of four SetData overloads. Each
 * overload stores the list, toggles the empty message and the fixed user slot, picks a header and
 * calls Refresh. _leaderboardType is the shared state that CellCount, GetCellPath and SetCell
 * switch on when the ScrollView asks for rows, so it is set before each request goes out.
 * OnClickPrevious switches to the previous round, whose rows sit one place lower behind a header
 * cell. OnBackButtonClickEvent either returns to the current round or passes the press to the
 * owner's callback.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using UnityEngine;
using BELNEZA.Client.Service;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using BELNEZA.Client.Gamedata;
using BELNEZA.Logging;
using BELNEZA.Client.Model;
using System.Linq;
using BELNEZA.DarkTonic.MasterAudio;
using BELNEZA.Keystone.UI;

namespace Hail.UI {
	public class LiveEventTabLeaderboard : TabViewCell, IScrollViewDelegate, INavBackButtonListener {

		[SerializeField]
		private ScrollView _ScrollView = null;
		[SerializeField]
		private GameObject _Loading = null;
		[SerializeField]
		private GameObject _EmptyMessage = null;
		[SerializeField]
		private LiveEventLeaderboardHeader _LeaderboardHeader = null;

		[SerializeField]
		private LiveEventLeaderboardHeader _SmallLeaderboardHeader = null;

		[SerializeField]
		private LeaderboardPlayerCell _UserFixedSlot = null;

		#pragma warning disable 0414
		/// <summary>
		/// SetTopHeader moves this rect's top edge so the list starts below whichever header is
		/// showing. The three floats below are the top gaps for the small header, the large header
		/// and no header.
		/// </summary>
		[SerializeField]
		private RectTransform _ScrollViewGroupRect = null;
		[SerializeField]
		private float _ScrollViewHeaderTopSmallOffset = 50.0f;
		[SerializeField]
		private float _ScrollViewHeaderTopOffset = 165.0f;
		[SerializeField]
		private float _ScrollViewNoHeaderTopOffset = 0.0f;
		#pragma warning restore 0414

		private LiveOpsEvent _liveEvent = null;
		private LiveOpsEventData _liveEventData = null;

		/// <summary>
		/// _guildsLeaderboard serves both the current and the previous guild views, while the user
		/// rows keep the current and previous lists apart.
		/// </summary>
		private List<GuildsLeaderboardInfo> _guildsLeaderboard = new List<GuildsLeaderboardInfo>();
		private List<UserLeaderboardInfo> _userLeaderboards = new List<UserLeaderboardInfo>();
		private List<UserLeaderboardInfo> _previousUserLeaderboards = new List<UserLeaderboardInfo>();

		/// <summary>
		/// Selects which list and which cell prefabs the scroll view delegate methods use. Both
		/// Previous values add a header row at index 0.
		/// </summary>
		public enum LeaderboardType {
			Users,
			Guilds,
			PreviousUsers,
			PreviousGuilds
		}

		private LeaderboardType _leaderboardType = LeaderboardType.Users;

		private Action _onBackButton = null;

		/// <summary>
		/// Set by Init and cleared by the owning view controller, which calls Init again on the
		/// next tab selection while this is false.
		/// </summary>
		[HideInInspector]
		public bool Initialized = false;

		/// <summary>
		/// Registers this component as the ScrollView's data source, so CellCount, GetCellPath and
		/// SetCell below answer its row queries.
		/// </summary>
		private void Awake() {
			_ScrollView.Delegate = this;
		}

		public void Init(LiveOpsEvent liveEvent, Action onBackButton) {
			_liveEvent = liveEvent;
			// The gamedata entry decides guild or user mode and supplies the icon sprite used in
			// every row and in the fixed slot.
			_liveEventData = GamedataProvider.Gamedata.LiveOpsEvents.GetDataById(liveEvent.GamedataID);
			// The fixed slot and header stay hidden and the spinner shows until the server
			// callback fills them in.
			SetFixedSlotInfo(null, false);
			SetTopHeader(false, null);
			ShowLoading(true);
			_onBackButton = onBackButton;

			Initialized = true;
			if(LiveOpsEventsManager.IsGuildEvent(_liveEventData)) {
				_leaderboardType = LeaderboardType.Guilds;
				LiveOpsEventsManager.GetGuildLeaderboardForLiveOpsEvent(liveEvent.InstanceId, (err, res) => {
					ShowLoading(false);
					// Guild results carry no separate top-three list, so the header gets null and
					// falls back to the small variant.
					SetData(res.TopGuildsLeaderboardList, null);
				});
			}
			else {
				_leaderboardType = LeaderboardType.Users;
				LiveOpsEventsManager.GetUserLeaderboardForLiveOpsEvent(liveEvent.InstanceId, (err, res) => {
					ShowLoading(false);
					// The previous round's top list feeds the header's top three, the current
					// round's list fills the rows, and its User entry fills the fixed slot.
					SetData(res.Current.TopLeaderboardList, res.Previous.TopLeaderboardList, res.Current.User);
				});
			}
		}

		/// <summary>
		/// Shows the current user leaderboard. The player's own ranking goes to the fixed slot only
		/// when the list has rows. top3Players is cast to the base LeaderboardInfo type that the
		/// header config takes, and a null or empty top3Players gives the small header.
		/// </summary>
		private void SetData(List<UserLeaderboardInfo> userLeaderboards, List<UserLeaderboardInfo> top3Players, UserLeaderboardInfo userRanking) {

			_userLeaderboards = userLeaderboards;
			if(userLeaderboards == null || userLeaderboards.Count <= 0) {
				ShowEmptyMessage(true);
				SetFixedSlotInfo(null, false);
			}
			else {
				ShowEmptyMessage(false);
				SetFixedSlotInfo(userRanking, true);
			}

			List<LeaderboardInfo> top = (top3Players == null)? null : top3Players.Cast<LeaderboardInfo>().ToList();

			SetTopHeader(true, top);

			Refresh();
		}

		/// <summary>
		/// Shows the previous round of a user event with no header. The list is stored apart from
		/// the current one, and the fixed slot follows the same rule as in the current view.
		/// </summary>
		private void SetData(List<UserLeaderboardInfo> userLeaderboards, UserLeaderboardInfo userRanking) {

			SetTopHeader(false, null);
			_previousUserLeaderboards = userLeaderboards;
			if(userLeaderboards == null || userLeaderboards.Count <= 0) {
				ShowEmptyMessage(true);
				SetFixedSlotInfo(null, false);
			}
			else {
				ShowEmptyMessage(false);
				SetFixedSlotInfo(userRanking, true);
			}

			Refresh();
		}

		/// <summary>
		/// Shows the current guild leaderboard. Guild views never show the fixed player slot.
		/// </summary>
		private void SetData(List<GuildsLeaderboardInfo> guildLeaderboard, List<GuildsLeaderboardInfo> top3) {

			List<LeaderboardInfo> top = (top3 == null)? null : top3.Cast<LeaderboardInfo>().ToList();

			SetTopHeader(true, top);
			SetFixedSlotInfo(null, false);
			_guildsLeaderboard = guildLeaderboard;
			if(guildLeaderboard == null || guildLeaderboard.Count <= 0) {
				ShowEmptyMessage(true);
			}
			else {
				ShowEmptyMessage(false);
			}

			Refresh();
		}

		/// <summary>
		/// Shows the previous guild round with the header hidden. The list replaces
		/// _guildsLeaderboard, so going back reloads the current round from the server.
		/// </summary>
		private void SetData(List<GuildsLeaderboardInfo> guildLeaderboard) {

			SetTopHeader(false, null);
			SetFixedSlotInfo(null, false);

			_guildsLeaderboard = guildLeaderboard;
			if(guildLeaderboard == null || guildLeaderboard.Count <= 0) {
				ShowEmptyMessage(true);
			}
			else {
				ShowEmptyMessage(false);
			}

			Refresh();
		}

		/// <summary>
		/// Target of the header's view button, set as OnClickView in SetTopHeader. The Previous
		/// type is set before the request, so a back press made before the callback also returns to
		/// the current round.
		/// </summary>
		public void OnClickPrevious() {

			SetFixedSlotInfo(null, false);
			ShowLoading(true);
			if(LiveOpsEventsManager.IsGuildEvent(_liveEventData)) {
				_leaderboardType = LeaderboardType.PreviousGuilds;
				LiveOpsEventsManager.GetPreviousGuildLeaderboardForLiveOpsEvent(_liveEvent.InstanceId, (err, res) => { 
					ShowLoading(false);
					SetData(res.TopGuildsLeaderboardList);
				});
			}
			else {
				_leaderboardType = LeaderboardType.PreviousUsers;
				LiveOpsEventsManager.GetPreviousUserLeaderboardForLiveOpsEvent(_liveEvent.InstanceId, (err, res) => {
					ShowLoading(false);
					// The previous-round response is read through its Current member.
					SetData(res.Current.TopLeaderboardList, res.Current.User);
				});
			}
		}

		/// <summary>
		/// Reached through the owning view controller's back button. From a previous-round view it
		/// reloads the current round and stays on this tab; otherwise it hands the press to the
		/// callback given to Init.
		/// </summary>
		public void OnBackButtonClickEvent() {
			if(_leaderboardType == LeaderboardType.PreviousGuilds || _leaderboardType == LeaderboardType.PreviousUsers) {
				if(LiveOpsEventsManager.IsGuildEvent(_liveEventData)) {
					_leaderboardType = LeaderboardType.Guilds;
					LiveOpsEventsManager.GetGuildLeaderboardForLiveOpsEvent(_liveEvent.InstanceId, (err, res) => {
						ShowLoading(false);
						SetData(res.TopGuildsLeaderboardList, null);
					});


				}
				else {
					_leaderboardType = LeaderboardType.Users;
					LiveOpsEventsManager.GetUserLeaderboardForLiveOpsEvent(_liveEvent.InstanceId, (err, res) => {
						ShowLoading(false);
						SetData(res.Current.TopLeaderboardList, res.Previous.TopLeaderboardList, res.Current.User);
					});
				}
			}
			else if(_onBackButton != null) {
				_onBackButton();
			}
		}

		/// <summary>
		/// Shows the pinned row for the player's own ranking only when show is true and userInfo is
		/// non-null; any other combination hides it.
		/// </summary>
		private void SetFixedSlotInfo(UserLeaderboardInfo userInfo, bool show = true) {
			if(_UserFixedSlot != null) {
				if(show && userInfo != null) {
					_UserFixedSlot.gameObject.SetActive(true);
					_UserFixedSlot.Init(userInfo, true);
					_UserFixedSlot.SetIcon(HailSpriteManager.Instance.GetSprite(_liveEventData.Icon));
				}
				else {
					_UserFixedSlot.gameObject.SetActive(false);
				}
			}
		}

		private void SetTopHeader(bool show = true, List<LeaderboardInfo> top3 = null) {
			// The vector is written back negated, so a y of 165 puts the top of the scroll area
			// 165 units below its anchor.
			Vector2 newScrollViewOffset = _ScrollViewGroupRect.offsetMax;

			if(_LeaderboardHeader != null) {
				if(show) {

					LiveEventLeaderboardHeader.Config conf = new LiveEventLeaderboardHeader.Config();
					conf.Event = _liveEvent;
					conf.Top3 = top3;
					conf.OnTimerExpired = null;
					conf.OnClickView = OnClickPrevious;

					// Without a top three the small header is used, and its view button shows only
					// in the current guild view.
					if(top3 == null || top3.Count <= 0) {
						_LeaderboardHeader.gameObject.SetActive(false);
						_SmallLeaderboardHeader.gameObject.SetActive(true);
						_SmallLeaderboardHeader.Init(conf);
						newScrollViewOffset.y = _ScrollViewHeaderTopSmallOffset;

						if(_leaderboardType == LeaderboardType.Guilds) {
							_SmallLeaderboardHeader.ToggleViewButton(true);
						}
						else {
							_SmallLeaderboardHeader.ToggleViewButton(false);
						}


					}
					else {
						_LeaderboardHeader.gameObject.SetActive(true);
						_SmallLeaderboardHeader.gameObject.SetActive(false);
						_LeaderboardHeader.Init(conf);
						newScrollViewOffset.y = _ScrollViewHeaderTopOffset;
					}
				}
				else {
					_LeaderboardHeader.gameObject.SetActive(false);
					_SmallLeaderboardHeader.gameObject.SetActive(false);
					newScrollViewOffset.y = _ScrollViewNoHeaderTopOffset;
				}
			}

			if (_ScrollViewGroupRect != null) {
				_ScrollViewGroupRect.offsetMax = -newScrollViewOffset;
			}
		}

		/// <summary>
		/// Marks the scroll view for a rebuild from CellCount and SetCell and jumps to the first
		/// row, so every data change starts at the top.
		/// </summary>
		public void Refresh() {
			if(_ScrollView != null) {
				_ScrollView.SetDirty();
				_ScrollView.ScrollToIndex(0, true);
			}
		}

		public void ShowLoading(bool show) {
			_Loading.SafeSetActive(show);
		}

		public void ShowEmptyMessage(bool show) {
			_EmptyMessage.SafeSetActive(show);
		}


		#region ScrollView
		/// <summary>
		/// Previous views count one extra row for the header: a previous list of 10 entries gives
		/// 11 rows, and a null list still gives 1.
		/// </summary>
		public int CellCount() {
			switch(_leaderboardType) {
				case LeaderboardType.Users: return _userLeaderboards == null ? 0 : _userLeaderboards.Count;
				case LeaderboardType.Guilds: return _guildsLeaderboard == null ? 0 : _guildsLeaderboard.Count;
				case LeaderboardType.PreviousUsers: return _previousUserLeaderboards == null ? 1 : _previousUserLeaderboards.Count + 1;
				case LeaderboardType.PreviousGuilds: return _guildsLeaderboard == null ? 1 : _guildsLeaderboard.Count + 1;
				default: return 0;
			}
		}

		/// <summary>
		/// In the previous views index 0 maps to the header prefab and every later index to the
		/// player or guild cell.
		/// </summary>
		public string GetCellPath(int index) {
			switch(_leaderboardType) {
				case LeaderboardType.PreviousUsers: 
					if(index == 0) {
						return "Hail/14.0_Events/EventPreviousLeaderboardHeader";
					}
					else {
						return "Hail/14.0_Events/EventLeaderboardPlayerCell";
					}
				case LeaderboardType.PreviousGuilds: 
					if(index == 0) {
						return "Hail/14.0_Events/EventPreviousLeaderboardHeader";
					}
					else {
						return "Hail/14.0_Events/EventLeaderboardGuildCell";
					}
				case LeaderboardType.Guilds: return "Hail/14.0_Events/EventLeaderboardGuildCell";
				default: return "Hail/14.0_Events/EventLeaderboardPlayerCell";
			}
		}

		/// <summary>
		/// Fills a row from the list that matches _leaderboardType. In the previous views row 0
		/// receives the event data and row n shows list entry n - 1, so row 3 shows the entry at
		/// index 2.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell) {
			switch(_leaderboardType) {
				case LeaderboardType.Users: 
				{
					var playerCell = cell.GetComponent<LeaderboardPlayerCell>();
					playerCell.Init(_userLeaderboards[index], true);
					playerCell.SetIcon(HailSpriteManager.Instance.GetSprite(_liveEventData.Icon));
					break;
				}
				case LeaderboardType.Guilds: 
				{
					var guildCell = cell.GetComponent<LeaderboardGuildCell>();
					guildCell.Init(_guildsLeaderboard[index], true);
					guildCell.SetIcon(HailSpriteManager.Instance.GetSprite(_liveEventData.Icon));
					break;
				}
				case LeaderboardType.PreviousUsers: 
					if(index == 0) {
						// The header is cast directly and left as is if the cell is another type.
						var headerCell = cell as LiveEventPreviousLeaderboardHeader;
						if(headerCell != null) {
							headerCell.Init(_liveEventData);
						}
					}
					else {
						var playerCell = cell.GetComponent<LeaderboardPlayerCell>();
						playerCell.Init(_previousUserLeaderboards[index - 1], true);
						playerCell.SetIcon(HailSpriteManager.Instance.GetSprite(_liveEventData.Icon));
					}
					break;
				case LeaderboardType.PreviousGuilds: 
					if(index == 0) {
						var headerCell = cell as LiveEventPreviousLeaderboardHeader;
						if(headerCell != null) {
							headerCell.Init(_liveEventData);
						}
					}
					else {
						var guildCell = cell.GetComponent<LeaderboardGuildCell>();
						guildCell.Init(_guildsLeaderboard[index - 1], true);
						guildCell.SetIcon(HailSpriteManager.Instance.GetSprite(_liveEventData.Icon));
					}
					break;
			}
		}
		#endregion
	}
}
