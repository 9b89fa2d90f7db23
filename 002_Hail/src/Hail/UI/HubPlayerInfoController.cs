/*
 * Keeps the hub's local player info view current and opens the player's profile popup on request.
 * The view is refreshed once on start and again whenever a guild, username or season-reset event
 * fires. Listeners added in Start are removed in OnDestroy, so the two lists must stay matched.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.IO;
using BELNEZA.Events;
using BELNEZA.Client.CommandMessages;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	[RequireComponent(typeof(UserInfoController))]
	public class HubPlayerInfoController : UIMonoBehaviour
	{
		[SerializeField]
		UserInfoController _UserInfoView;

		void Start()
		{
			GameEventsManager.Instance.RegisterListener("ON_CURRENT_GUILD_UPDATED", UpdateView);
			GameEventsManager.Instance.RegisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", UpdateView);
			GameEventsManager.Instance.RegisterListener("FTE_PVP_USERNAME_CONFIRMED", UpdateView);
            GameEventsManager.Instance.RegisterListener("ON_SEASON_RESET", UpdateView); 

			UpdateView();
		}

		/// <summary>
		/// Refreshes only when a user stat provider is registered; the view then reads the local
		/// user's data itself.
		/// </summary>
		void UpdateView()
		{
			IUserStatProvider statsService = ServiceLocator.Get<IUserStatProvider>();
			if (statsService != null)
			{
				_UserInfoView.SetInfoForLocalUser();
			}
		}

		/// <summary>
		/// Opens the profile popup and initialises it with the local user's nickname; nothing is
		/// initialised if the window fails to open.
		/// </summary>
		public void OpenUserProfilePopup()
		{
            PlayerInfoController playerInfo = WindowsManager.Open<PlayerInfoController>("Hail/2.0_MainHub/Guilds/6.7_PlayerInfo", UILayer.POPUP, false);
			if(playerInfo != null)
			{
				playerInfo.Init(ServiceLocator.Get<IUserProvider>().User.Nickname, false, true);
			}
		}

		void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener("ON_CURRENT_GUILD_UPDATED", UpdateView);
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", UpdateView);
			GameEventsManager.Instance.UnregisterListener("FTE_PVP_USERNAME_CONFIRMED", UpdateView);
            GameEventsManager.Instance.UnregisterListener("ON_SEASON_RESET", UpdateView); 
		}
	}
}
