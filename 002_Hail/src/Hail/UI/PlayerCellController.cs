/*
 * Fills one guild member row from a GuildLeaderboard entry. It shows the name, rank, guild role,
 * donations, level, trophies, online state and in-match state, and highlights the local player's
 * own row. Init stores the entry and the management flag, then calls OnEnable itself. That way the
 * ON_GUILD_MEMBER_MATCH_STATUS listener is registered even when Unity enabled the cell before the
 * flag was set. Clicks open the player info popup or start spectating the member's match.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UI;
using BELNEZA.Keystone;
using BELNEZA.Events;

namespace Hail.UI
{
	public class PlayerCellController : UIMonoBehaviour
	{
		[SerializeField] private Text _PlayerName;
		[SerializeField] private GameObject _ColorLayer;
		[SerializeField] private TMPro.TextMeshProUGUI _Rank;
		[SerializeField] private TMPro.TextMeshProUGUI _PlayerGuildRank;

		[SerializeField] private TMPro.TextMeshProUGUI _DonatedCount;

		[SerializeField] private TMPro.TextMeshProUGUI _PlayerLevel;
		[SerializeField] private TMPro.TextMeshProUGUI _PlayerTrophies;

		[SerializeField] private GameObject _OnlineIcon;
		[SerializeField] private GameObject _InMatchIcon;

		private GuildLeaderboard _playerInfo;
		/// <summary>
		/// Controls both listener registration and what the player info popup receives.
		/// </summary>
		protected bool _allowGuildManagement;

		void OnEnable()
		{
			if(_allowGuildManagement)
			{
				GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_MEMBER_MATCH_STATUS, UpdateMatchStatus);
			}
		}

		void OnDisable()
		{
			if(_allowGuildManagement)
			{
				GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_MEMBER_MATCH_STATUS, UpdateMatchStatus);
			}
		}

		public void Init(GuildLeaderboard playerInfo, bool allowGuildManagement=false)
		{
			_playerInfo = playerInfo;
			_allowGuildManagement = allowGuildManagement;

			// OnEnable registers the listener only when the flag is true, so Init must set it
			// first.
			OnEnable();

			if (_PlayerName != null)
			{
				_PlayerName.text = User.GetDisplayName(_playerInfo.Id);
			}

			if (_OnlineIcon != null)
			{
				_OnlineIcon.SetActive(_playerInfo.IsOnline);
			}
			
			if(_Rank != null)
			{
				_Rank.text = _playerInfo.Position.ToString();
			}

			if(_PlayerGuildRank != null)
			{
				_PlayerGuildRank.text = GuildsHelper.GetLocalizedGuildUserStatus(_playerInfo.GuildStatus);
			}

			if(_DonatedCount != null)
			{
				_DonatedCount.text = _playerInfo.WeeklyDonations.ToString();
			}

			if(_PlayerLevel != null)
			{
				_PlayerLevel.text = _playerInfo.Level.ToString();
			}

			if(_PlayerTrophies != null)
			{
				_PlayerTrophies.text = _playerInfo.Trophies.ToString();
			}

			if(_ColorLayer != null)
			{
				// The local player's row is found by comparing the entry Id with the user's
				// Nickname.
				_ColorLayer.SetActive(_playerInfo.Id.Equals(ClientManager.Instance.User.Nickname));
			}

			UpdateMatchStatus();
		}

		public void OnClickPlayer()
		{
			PlayerInfoController playerInfoController = WindowsManager.Open<PlayerInfoController>(PlayerInfoController.GUILD_PREFAB_PATH, UILayer.POPUP, false);
			if(playerInfoController != null)
			{
				playerInfoController.Init(_playerInfo.Id, _allowGuildManagement);
			}
		}

		/// <summary>
		/// On error, the member is marked as not in a match in the chat status map, but only if a
		/// key exists, and the icon is hidden. On success, the current hub tab is written into the
		/// mode data and StartTimestamp is set. HailMode starts once the loading screen has faded
		/// in.
		/// </summary>
		public void OnClickSpectate()
		{
			WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false );

			ClientManager.Instance.SpectateService.SpectateMatch(_playerInfo.Id, delegate (ResponseError err, SpectateMatchResponse res) {
				WindowsManager.HideLoading(LoadingViewType.SERVER);

				if(err != null)
				{
					if(ChatManager.Instance.MembersMatchStatus.ContainsKey(_playerInfo.Id))
					{
						ChatManager.Instance.MembersMatchStatus[_playerInfo.Id] = false;
						_InMatchIcon.SetActive(false);
					}
					return;
				}

				HailMode.HailData hailData = HailMode.BuildDataFromResponse(res);
				MainHubController hubController = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
				if(hubController != null)
				{
					hailData.HubScreen = hubController.GetCurrentTabType();
				}

				ClientManager.Instance.HailPVPService.StartTimestamp = res.StartTimestamp;
				LoadingScreenManager.Instance.FadeIn(12, () => 
	   			                   	 {
					GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, hailData, null, true);
				}, false, "loading_scientist_spectate");
			});
		}

		/// <summary>
		/// The own row never shows the icon. A chat status of false hides it even if the entry says
		/// in match. A status of true shows it. With no chat status, the entry's IsInMatch flag
		/// decides.
		/// </summary>
		private void UpdateMatchStatus()
		{
			if(_InMatchIcon != null)
			{
				if(!_playerInfo.Id.Equals(ClientManager.Instance.User.Nickname))
				{
					bool playerInMatch = false;
					if(ChatManager.Instance.MembersMatchStatus.ContainsKey(_playerInfo.Id))
					{
						playerInMatch = ChatManager.Instance.MembersMatchStatus[_playerInfo.Id];

						if(!playerInMatch)
						{
							_InMatchIcon.SetActive(false);
							return;
						}
					}
					_InMatchIcon.SetActive(_playerInfo.IsInMatch || playerInMatch);
				}
				else
				{
					_InMatchIcon.SetActive(false);
				}
			}
		}
	}
}
