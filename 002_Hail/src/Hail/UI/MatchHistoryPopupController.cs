/*
 * Lists the current user's recorded matches in a scroll view and lets them watch or share each
 * replay. Start requests replay data from HailReplayManager, and its callback sorts the matches,
 * wraps each one in a MatchCellInfo and hands the list to Init. Init toggles the empty message and
 * marks the ScrollView dirty, so it rebuilds cells through the IScrollViewDelegate methods below.
 * Cell buttons call back with an index into _cachedMatchesInfo. Watching and sharing both require
 * a matching gameplay data version, and sharing also needs guild membership and an elapsed
 * per-user cooldown kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using TMPro;

namespace Hail.UI
{
	public class MatchHistoryPopupController : WindowController, IScrollViewDelegate
	{
		#region Inspector Fields

		[SerializeField] private ScrollView _ScrollView;
		[SerializeField] private GameObject _EmptyMessage;

		#endregion

		/// <summary>
		/// Cell configs the scroll view reads. Init replaces the whole list, so CellCount and
		/// SetCell always see the latest data.
		/// </summary>
		private List<MatchHistoryCellController.MatchCellInfo> _matchInfoConfigs = new List<MatchHistoryCellController.MatchCellInfo>();
		/// <summary>
		/// Sorted server matches. A cell's Index is a position in this list, and the watch and
		/// share handlers use it to find the match.
		/// </summary>
		private List<MatchInfo> _cachedMatchesInfo;

		protected override void Awake()
		{
			base.Awake();

			if (_ScrollView != null)
			{
				// Registered in Awake so the delegate is in place before the scroll view first
				// asks for cells.
				_ScrollView.Delegate = this;
			}
		}

		protected override void Start()
		{
			base.Start();

			// Cleared so CellCount reports zero until the asynchronous load delivers data.
			_matchInfoConfigs.Clear();

			HailReplayManager.LoadReplayData( (GetUserReplaysResponse response) => 
			{
				_cachedMatchesInfo = response.Matches;

				List<MatchHistoryCellController.MatchCellInfo> infos = new List<MatchHistoryCellController.MatchCellInfo>();
				// The sort below is descending by Timestamp (y compared to x), so the largest
				// timestamp lands at index 0. When Matches is null, an empty list is still passed
				// to Init, which then shows the empty message.
				if (_cachedMatchesInfo != null)
				{
					// Sort the matches
					_cachedMatchesInfo.Sort((x, y) => y.Timestamp.CompareTo(x.Timestamp));

					// Built from the already sorted list, so Index i and _cachedMatchesInfo[i] are
					// the same match. Re-sorting one list without the other would make the buttons
					// act on the wrong match.
					for (int i = 0; i < _cachedMatchesInfo.Count; i++)
					{
						infos.Add(new MatchHistoryCellController.MatchCellInfo()
						{
							Index = i,
							matchInfo = _cachedMatchesInfo[i],
							replayAvailable = isReplayAvailable(_cachedMatchesInfo[i]),
							OnClickWatch = OnClickWatchMath,
							OnClickShare = OnClickShareMatch
						});
					}
				}
				
				Init(infos);
			});

			if (_ScrollView != null && _ScrollView.ScrollRect != null)
			{
				// Inertia stays off while the window intro plays and is turned back on in
				// OnWindowIntroComplete.
				_ScrollView.ScrollRect.inertia = false;
			}
		}

		protected override void OnWindowIntroComplete()
		{
			base.OnWindowIntroComplete();
			if (_ScrollView != null && _ScrollView.ScrollRect != null)
			{
				_ScrollView.ScrollRect.inertia = true;
			}
		}

		public void Init(List<MatchHistoryCellController.MatchCellInfo> matches)
		{
			_matchInfoConfigs = matches;

			if (_EmptyMessage != null)
			{
				// Precondition: matches must not be null, since Count is read here. Start always
				// passes a fresh list.
				_EmptyMessage.SetActive(_matchInfoConfigs.Count <= 0);
			}

			if (_ScrollView != null)
			{
				// Makes the ScrollView query CellCount and SetCell again for the new data.
				_ScrollView.SetDirty();
			}
		}

		private void OnClickWatchMath(int matchIndex)
		{
			ReplayOptions replayOptions = new ReplayOptions();
			replayOptions.MatchId = _cachedMatchesInfo[matchIndex].MatchId;
			replayOptions.TournamentId = _cachedMatchesInfo[matchIndex].TournamentId;

			// A replay recorded under another gameplay data version is refused with a callout
			// instead of being started.
			if (!isReplayAvailable(_cachedMatchesInfo[matchIndex]))
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_REPLAY_NOT_AVAILABLE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
				return;
			}

			HailReplayManager.StartReplay(replayOptions);
		}

		private void OnClickShareMatch(int matchIndex)
		{
			if (!isReplayAvailable(_cachedMatchesInfo[matchIndex]))
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_REPLAY_NOT_AVAILABLE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
				return;
			}

			// Replays are shared to the user's guild, so an empty GuildId stops here.
			if (string.IsNullOrEmpty(BELNEZA.Client.ClientManager.Instance.UserStat.GuildId))
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_GUILD_MUST_BE_IN_GUILD_TO_SHARE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
				return;
			}

			// Example: with the 120-second default, a share saved 50 seconds ago gives 70, which
			// is shown as a formatted time. Once 120 or more seconds have passed, the value is
			// zero or negative and sharing goes ahead.
			int cooldown = GetReplayCooldown();
			if (cooldown > 0)
			{
				System.TimeSpan time = System.TimeSpan.FromSeconds(cooldown);
				string formattedTime = time.GetFormattedTime(2);
				GlobalCalloutsController.ShowCallout(string.Format(LocalizationProvider.Localize("ID_GUILD_SHARE_REPLAY_COOLDOWN"), formattedTime), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
				return;
			}

			var inputPopup = WindowsManager.Open<InputMessagePopupController>("Hail/2.0_MainHub/Guilds/9.1_ShareMessage", UILayer.POPUP);
			inputPopup.Init(message =>
			{
				// The loading overlay is hidden in the ShareReplay callback on both success and
				// error.
				WindowsManager.ShowLoading(LoadingViewType.SERVER);
				BELNEZA.Client.ClientManager.Instance.GuildService.ShareReplay(message, _cachedMatchesInfo[matchIndex], (err) =>
				{
					// Hide Server Loading
					WindowsManager.HideLoading(LoadingViewType.SERVER);

					if (err != null)
					{
						GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_SHARE_NOT_AVAILABLE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
						return;
					}

					GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_GUILD_REPLAY_SHARED"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");

					// The cooldown starts only after a successful share. A failed request leaves
					// the previous timestamp in place.
					SaveReplayTime();
				});
			});
		}

		private bool isReplayAvailable(MatchInfo matchInfo)
		{
			// Compares the match's recorded version with the gamedata constant
			// gameplay_data_version.
			return matchInfo.GameplayDataVersion == BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.FindByPK("gameplay_data_version").Value;
		}

		private string GetReplayCooldownKey()
		{
			// Keyed by user Id, so separate accounts on one device keep separate cooldowns.
			return BELNEZA.Client.ClientManager.Instance.User.Id + "_REPLAY_COOLDOWN_KEY";
		}

		private void SaveReplayTime()
		{
			// Stores the current UTC time truncated to int. PlayerPrefs.Save writes it out so the
			// cooldown survives a restart.
			PlayerPrefs.SetInt(GetReplayCooldownKey(), (int)BELNEZA.Client.ClientManager.Instance.GetUTCTime());
			PlayerPrefs.Save();
		}

		private int GetReplayCooldown()
		{
			string replayCooldownKey = GetReplayCooldownKey();
			if (!PlayerPrefs.HasKey(replayCooldownKey))
			{
				// No stored time means no share has been recorded for this user, so there is no
				// wait.
				return 0;
			}

			int lastTime = PlayerPrefs.GetInt(replayCooldownKey);
			int delta =(int)(BELNEZA.Client.ClientManager.Instance.GetUTCTime() - lastTime);

			// 120 is passed as the default for when the constant is not found.
			int cooldown = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetIntConstant("guild_share_replay_cooldown_seconds", 120);
			// Returns the seconds remaining. The value is negative once the cooldown has elapsed,
			// and callers treat that like zero.
			return cooldown - delta;
		}

		#region IScrollViewDelegate implementation
		public int CellCount()
		{
			return _matchInfoConfigs.Count;
		}
		
		public string GetCellPath(int index)
		{
			// Every row uses the same cell prefab, whatever the index.
			return "Hail/0.0_Global/HistoryCell";
		}
		
		public void SetCell(int index, ScrollViewCell cell)
		{
			var topCell = (MatchHistoryCellController)cell;
			if (cell != null)
			{
				topCell.Init(_matchInfoConfigs[index]);
			}
		}
		#endregion
	}
}
