/*
 * Fills one player row and opens that player's profile popup when tapped. The entry's Id is used
 * as the player's nickname: it goes to the info widget, is compared with the current user's
 * nickname to highlight their own row, and is sent to the user service by OnClickUser.
 */
using Packages.UITween.Scripts;
using TMPro;
using UnityEngine;
using BELNEZA.Client.Service;
using UnityEngine.UI;
using BELNEZA.Client;

namespace Hail.UI {
	public class LeaderboardPlayerCell : LeaderboardCell {

		[SerializeField]
		private UserInfoController _PlayerInfoWidget;
		[SerializeField]
		private TextMeshProUGUI _LevelText;
		[SerializeField]
		private TextMeshProUGUI _PlayerPositionInGuild;
		[SerializeField]
		private TextMeshProUGUI _WaveText;
		[SerializeField]
		private TextMeshProUGUI _EventTimeText;

		private string _username;

		public void Init (UserLeaderboardInfo userInfo, bool hideProgress = false) {

			if(userInfo == null) {
				return;
			}

			// Set base info
			InitBase(userInfo.Position, userInfo.PositionChange);
			// As in the guild cell, this visibility decides whether the next InitBase call on a
			// reused cell updates the arrow.
			if (_ProgressIcon != null) {
				_ProgressIcon.gameObject.SetActive(!hideProgress);
			}

			UserInfoController.Config infoWidgetConfig = new UserInfoController.Config();
			infoWidgetConfig.Nickname = userInfo.Id;
			infoWidgetConfig.GuildIcon = userInfo.GuildIcon;
			infoWidgetConfig.GuildName = userInfo.GuildName;
			infoWidgetConfig.Trophies = (int)userInfo.Trophies;
			// _PlayerInfoWidget and _LevelText are written without null checks, so both must be
			// assigned on the prefab.
			_PlayerInfoWidget.Init(infoWidgetConfig);

			_LevelText.text = userInfo.Level.ToString();
			_username = userInfo.Id;
			if (_ColorLayer != null) {
				// The highlight needs both names to be non-empty and to match exactly, case
				// included. Otherwise the layer is hidden.
				if(string.IsNullOrEmpty(_username) == false && string.IsNullOrEmpty(ClientManager.Instance.User.Nickname) == false) {
					_ColorLayer.SetActive(_username.Equals(ClientManager.Instance.User.Nickname));
				} else {
					_ColorLayer.SetActive(false);
				}
			}
		}

		public void OnClickUser () {

			if(string.IsNullOrEmpty(_username)) {
				return;
			}

			// The loading view covers the request and closes in the callback. The popup gets the
			// nickname from the returned profile, not the row's id.
			WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
			ClientManager.Instance.UserService.GetUserProfile(_username, (err, userProfile) => {

				WindowsManager.HideLoading(LoadingViewType.SERVER);
				if(err == null) {
					PlayerInfoController infoController = WindowsManager.Open<PlayerInfoController>("Hail/2.0_MainHub/Guilds/6.7_PlayerInfo", UILayer.POPUP, false);
					if(infoController != null) {
						infoController.Init(userProfile.User.Nickname, false, true);
					}
				}
			});
		}
	}
}
