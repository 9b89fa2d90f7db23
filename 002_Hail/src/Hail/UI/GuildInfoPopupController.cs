/*
 * Shows one guild's details and its member leaderboard in a popup, and lets the player join,
 * leave, message members or open settings depending on their guild role. Init stores the guild and
 * requests the leaderboard; the response fills _members, which the scroll view reads back through
 * CellCount and SetCell. Server requests are throttled by _shouldCallServer: a fetch clears it, a
 * one-second timer coroutine sets it again every 60 seconds, and the ON_GUILD_SHOULD_CALL_SERVER
 * event sets it and refetches at once. A successful join or leave broadcasts
 * ON_GUILD_PLAYER_GUILD_CHANGE.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using UnityEngine.UI;
using BELNEZA.Keystone;
using UnityEngine;

namespace Hail.UI
{
	public class GuildInfoPopupController : WindowController, SimpleScrollView.ISimpleScrollViewDelegate
	{
		[SerializeField]
		private Animation _ContentAnim;

		[SerializeField]
		private SimpleScrollView _MembersScrollView;

		[SerializeField]
		private ButtonBaseController _JoinButton;

		[SerializeField]
		private ButtonBaseController _LeaveButton;

		[SerializeField]
		private ButtonBaseController _SettingsButton;

		[SerializeField]
		private ButtonBaseController _MessageButton;

		[SerializeField]
		private GuildInfoGroupController _GuildInfoGroup;

		/// <summary>
		/// Passed to every player cell in SetCell, so each member row gets the same management
		/// flag.
		/// </summary>
		[SerializeField]
		private bool _AllowGuildManagement;

		/// <summary>
		/// The guild shown by this popup; it stays null until Init, and OnEnable skips the refresh
		/// while it is null.
		/// </summary>
		private BELNEZA.Client.Model.Guild _guild;

		private List<BELNEZA.Client.Service.GuildLeaderboard> _members = new List<BELNEZA.Client.Service.GuildLeaderboard>();

		private BELNEZA.Client.Service.GuildLeaderboardResponse _leaderboardRes;

		/// <summary>
		/// Refetch period for TimerRoutine, which counts it in whole seconds.
		/// </summary>
		private float _callFrequencySeconds = 60f;

		/// <summary>
		/// A single cached yield instruction, reused on every timer tick.
		/// </summary>
		private WaitForSeconds _oneSecond = new WaitForSeconds(1f);

		/// <summary>
		/// Gate for RefreshGuildMembersInfo. It starts true so the first Init fetches, is cleared
		/// when a request goes out, and is set again by the timer or the guild event.
		/// </summary>
		private bool _shouldCallServer = true;

		protected override void Awake()
		{
			base.Awake();
			_MembersScrollView.Delegate = this;
			// The join button shows only when the current user has no guild id.
			if (_JoinButton != null)
			{
				if (ClientManager.Instance != null && string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
				{
					_JoinButton.gameObject.SetActive(true);
				}
				else
				{
					_JoinButton.gameObject.SetActive(false);
				}
			}
			// Settings and message are toggled together, and only when both are assigned; they
			// show just for a LEADER or CO_LEADER.
			if (_SettingsButton != null && _MessageButton != null)
			{
				if (ClientManager.Instance != null && (ClientManager.Instance.UserStat.GuildUserStatus == BELNEZA.Client.Model.GuildUserStatus.LEADER || ClientManager.Instance.UserStat.GuildUserStatus == BELNEZA.Client.Model.GuildUserStatus.CO_LEADER))
				{
					_SettingsButton.gameObject.SetActive(true);
					_MessageButton.gameObject.SetActive(true);
				}
				else
				{
					_SettingsButton.gameObject.SetActive(false);
					_MessageButton.gameObject.SetActive(false);
				}
			}
			// Registered here and removed in OnDestroy, so the listener also lives while the popup
			// is disabled. An event then sets the flag, but the refresh returns early because the
			// object is inactive, so the flag is still set at the next enable.
			BELNEZA.Events.GameEventsManager.Instance.RegisterListener("ON_GUILD_SHOULD_CALL_SERVER", OnGuildShouldCallServer);
		}

		private void OnDestroy()
		{
			BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("ON_GUILD_SHOULD_CALL_SERVER", OnGuildShouldCallServer);
		}

		/// <summary>
		/// On re-enable the member list is refetched only if the flag was set since the last
		/// request, and the timer is restarted.
		/// </summary>
		private void OnEnable()
		{
			if (_guild != null)
			{
				RefreshGuildMembersInfo();
			}
			StopCoroutine(TimerRoutine());
			StartCoroutine(TimerRoutine());
		}

		private void OnDisable()
		{
			StopCoroutine(TimerRoutine());
		}

		public void Init(BELNEZA.Client.Model.Guild guild)
		{
			_guild = guild;
			_GuildInfoGroup.Init(_guild);
			RefreshGuildMembersInfo();
			// Players with fewer trophies than the guild's MinPoints see the join button in the
			// DISABLED state. It stays interactable, so a click still reaches OnClickJoin, which
			// shows the requirements callout.
			if (_JoinButton != null && _guild != null && ClientManager.Instance.UserStat.Trophies < _guild.MinPoints)
			{
				_JoinButton.SetState(ButtonState.DISABLED, true);
				_JoinButton.Interactable = true;
			}
		}

		public void OnClickMessage()
		{
			// Only a LEADER or CO_LEADER may message; a missing guild, client or user stat also
			// ends the call here.
			if (_guild == null || ClientManager.Instance == null || ClientManager.Instance.UserStat == null || (ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.CO_LEADER && ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.LEADER))
			{
				return;
			}
			// Captured by the closure below and filled by the input popup before messageAction
			// runs.
			string guildMessage = string.Empty;
			Action messageAction = delegate
			{
				WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
				ClientManager.Instance.GuildService.MessageGuild(guildMessage, delegate(BELNEZA.Client.ResponseError err)
				{
					WindowsManager.HideLoading(LoadingViewType.SERVER);
					// On error the loading view is hidden but the popup stays open.
					if (err != null)
					{
						return;
					}
					GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_MESSAGE_SENT"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
					Close();
				});
			};
			InputMessagePopupController inputMessagePopupController = WindowsManager.Open<InputMessagePopupController>("Hail/2.0_MainHub/Guilds/GuildInboxMessagePopup", UILayer.POPUP, false);
			inputMessagePopupController.Init(delegate(string message)
			{
				guildMessage = message;
				messageAction();
			}, LocalizationProvider.Localize("ID_SEND_INBOX_MESSAGE_TO_MEMBERS"));
		}

		public void OnClickJoin()
		{
			// A player who already has a guild id cannot join another.
			if (ClientManager.Instance == null || !string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
			{
				return;
			}
			// Checks run in order: the trophy requirement first, then capacity. For example,
			// TotalUsers 30 with MaxUsers 30 counts as full.
			if (ClientManager.Instance.UserStat.Trophies < _guild.MinPoints)
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_GUILD_REQUIREMENTS_NOT_MET_MESSAGE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
				return;
			}
			if (_guild.TotalUsers >= _guild.MaxUsers)
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_GUILD_FULL"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
				return;
			}
			// Stays empty for OPEN guilds; for ASK_TO_JOIN it takes the text typed in the request
			// popup.
			string joinMessage = string.Empty;
			Action joinAction = delegate
			{
				WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
				ClientManager.Instance.GuildService.JoinGuild(_guild.ID, joinMessage, delegate(BELNEZA.Client.ResponseError err, BELNEZA.Client.Service.GuildInfoResponse res)
				{
					WindowsManager.HideLoading(LoadingViewType.SERVER);
					// A failed join still closes the popup after the error callout; only success
					// broadcasts the guild change.
					if (err != null)
					{
						GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_JOINING_GUILD"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout", null);
						Close();
					}
					else
					{
						Close();
						BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_GUILD_PLAYER_GUILD_CHANGE");
					}
				});
			};
			// OPEN guilds join immediately, and ASK_TO_JOIN first asks for a request message; any
			// other type does nothing.
			if (_guild.GuildType == BELNEZA.Client.Model.GuildTypes.OPEN)
			{
				joinAction();
				return;
			}
			if (_guild.GuildType == BELNEZA.Client.Model.GuildTypes.ASK_TO_JOIN)
			{
				InputMessagePopupController inputMessagePopupController = WindowsManager.Open<InputMessagePopupController>("Hail/2.0_MainHub/Guilds/AskToJoinMessagePopup", UILayer.POPUP, false);
				inputMessagePopupController.Init(delegate(string message)
				{
					joinMessage = message;
					joinAction();
				}, LocalizationProvider.Localize("ID_GUILD_JOIN_REQUEST_MESSAGE"));
			}
		}

		public void OnClickLeave()
		{
			if (_guild == null)
			{
				return;
			}
			Action action;
			string title = string.Empty;
			string message = string.Empty;
			string button = string.Empty;
			// A leader cannot leave while other members remain, so this branch only shows an alert
			// whose button does nothing.
			if (ClientManager.Instance.UserStat.GuildUserStatus == BELNEZA.Client.Model.GuildUserStatus.LEADER && _guild.TotalUsers > 1)
			{
				title = "ID_GUILD_DELETE_ERROR_USER_IS_LEADER";
				message = "ID_GUILD_DELETE_ERROR_USER_IS_LEADER_MESSAGE";
				button = "ID_BUTTON_OKAY";
				action = delegate
				{
				};
			}
			else
			{
				// Leaving a guild of one member deletes it, so the confirm texts switch to
				// deletion; both cases send the same LeaveGuild request.
				if (_guild.TotalUsers <= 1)
				{
					title = "ID_GUILD_DELETION_CONFIRM_TITLE";
					message = "ID_GUILD_DELETION_CONFIRM_MESSAGE";
				}
				else
				{
					title = "ID_GUILD_LEAVE_CONFIRM_TITLE";
					message = "ID_GUILD_LEAVE_CONFIRM_MESSAGE";
				}
				button = "ID_BUTTON_CONFIRM";
				action = delegate
				{
					WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
					ClientManager.Instance.GuildService.LeaveGuild(delegate(BELNEZA.Client.ResponseError err)
					{
						WindowsManager.HideLoading(LoadingViewType.SERVER);
						if (err != null)
						{
							return;
						}
						BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_GUILD_PLAYER_GUILD_CHANGE");
					});
				};
			}
			// The alert has a single button, matched by position to the action chosen above.
			Alert.Show(new Alert.Config
			{
				Title = LocalizationProvider.Localize(title),
				Message = LocalizationProvider.Localize(message),
				UILayer = UILayer.POPUP,
				ButtonInfo = new List<string>
				{
					LocalizationProvider.Localize(button)
				},
				WindowActions = new List<Action>
				{
					action
				}
			});
		}

		/// <summary>
		/// Sends at most one leaderboard request per setting of the flag, and none while the popup
		/// is inactive. The flag is cleared before the request, so repeated calls don't stack.
		/// </summary>
		private void RefreshGuildMembersInfo()
		{
			if (!_shouldCallServer || !gameObject.activeInHierarchy)
			{
				return;
			}
			_shouldCallServer = false;
			if (_ContentAnim != null)
			{
				// Holds the content on the first frame of the fade-in clip while loading; the clip
				// plays once the data arrives.
				_ContentAnim.SampleAtTime("CanvasFadeIn", 0f);
			}
			ClientManager.Instance.GuildService.GetGuildLeaderboard(_guild.ID, delegate(BELNEZA.Client.ResponseError err, BELNEZA.Client.Service.GuildLeaderboardResponse res)
			{
				if (err != null)
				{
					// Any error closes the popup rather than showing an empty list.
					Close();
					return;
				}
				_leaderboardRes = res;
				_members = res.Leaderboard;
				// Marks the scroll view for a rebuild, which pulls rows through CellCount and
				// SetCell.
				_MembersScrollView.SetDirty();
				if (_ContentAnim != null)
				{
					_ContentAnim.Play("CanvasFadeIn");
				}
			});
		}

		private void OnGuildShouldCallServer()
		{
			_shouldCallServer = true;
			RefreshGuildMembersInfo();
		}

		/// <summary>
		/// Counts whole seconds and sets the flag at each multiple of _callFrequencySeconds, e.g.
		/// after 60 and 120 seconds. It only sets the flag; the request itself waits for the next
		/// OnEnable or guild event.
		/// </summary>
		private System.Collections.IEnumerator TimerRoutine()
		{
			int secondsPassed = 0;
			while (true)
			{
				yield return _oneSecond;
				secondsPassed++;
				if ((float)secondsPassed % _callFrequencySeconds == 0f)
				{
					_shouldCallServer = true;
				}
			}
		}

		public void OnSettingsClick()
		{
			GuildSettingsController guildSettingsController = WindowsManager.Open<GuildSettingsController>("Hail/2.0_MainHub/Guilds/6.6.1_GuildSettings", UILayer.POPUP, false);
			// Opens settings for GuildTabController.CurrentGuild, not for the guild stored in
			// _guild.
			guildSettingsController.Init(GuildTabController.CurrentGuild);
		}

		public int CellCount()
		{
			return _members.Count;
		}

		public string GetCellPath(int index)
		{
			return "Hail/2.0_MainHub/Guilds/PlayerCell";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			PlayerCellController playerCellController = cell.GetComponent<PlayerCellController>();
			if (playerCellController != null)
			{
				// Weekly donations are looked up in the stored response by the member's RefId and
				// written onto the member entry each time its row is bound.
				string refId = _members[index].RefId;
				int weeklyDonationsForUserRef = _leaderboardRes.GetWeeklyDonationsForUserRef(refId);
				_members[index].WeeklyDonations = weeklyDonationsForUserRef;
				playerCellController.Init(_members[index], _AllowGuildManagement);
			}
		}

		public Vector2 GetCellSize(int index)
		{
			return Vector2.zero;
		}
	}
}
