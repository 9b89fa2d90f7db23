/*
 * Fills one guild row of the leaderboard and opens that guild's info popup when tapped. Init
 * passes the position and change to the shared base setup, writes name, trophies, member count and
 * level into whichever labels are assigned, loads the guild icon, and highlights the row of the
 * player's own guild. It also keeps the guild id that OpenGuildInfoPopup later sends to the guild
 * service.
 */
using Packages.UITween.Scripts;
using TMPro;
using UnityEngine;
using BELNEZA.Client.Service;
using UnityEngine.UI;
using BELNEZA.Client;

namespace Hail.UI {

	public class LeaderboardGuildCell : LeaderboardCell {

		[SerializeField]
		private Image _GuildIcon;
		[SerializeField]
		private TextController _GuildName;
		[SerializeField]
		private TextMeshProUGUI _MembersText;
		[SerializeField]
		private TextMeshProUGUI _GuildTrophies;
		[SerializeField]
		private TextMeshProUGUI _GuildLevel;

		private string _guildId;

		public void Init (GuildsLeaderboardInfo guildInfo, bool hideProgress = false) {

			if(guildInfo == null) {
				return;
			}

			// Set base info
			InitBase(guildInfo.Position, guildInfo.PositionChange);
			// This runs after InitBase, so the visibility set here decides whether the next
			// InitBase call on a reused cell updates the arrow.
			if (_ProgressIcon != null) {
				_ProgressIcon.gameObject.SetActive(!hideProgress);
			}

			if (_GuildName != null) {
				_GuildName.text = guildInfo.GuildName;;
			}

			if (_GuildTrophies != null) {
				_GuildTrophies.text = guildInfo.Trophies.ToString();
			}

			if (_MembersText != null) {
				// Shows membership as current over maximum, for example 18/30.
				_MembersText.text = guildInfo.TotalMembers + "/" + guildInfo.MaxMembers;
			}

			if (_GuildLevel != null) {
				_GuildLevel.text = guildInfo.Level.ToString();
			}

			// The icon name is used as a resource path under GuildIcons. A name that loads nothing
			// falls back to the guild_icon_none sprite.
			Sprite guildIcon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + guildInfo.GuildIcon, false, false, false);
			if (guildIcon == null) {
				guildIcon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none", false, false, false);
			}
			if (_GuildIcon != null) {
				_GuildIcon.sprite = guildIcon;
			}

			_guildId = guildInfo.Id;
			if (_ColorLayer != null) {
				// The row is highlighted when its id equals the current player's GuildId.
				_ColorLayer.SetActive(guildInfo.Id.Equals(ClientManager.Instance.UserStat.GuildId));
			}
		}

		public void OpenGuildInfoPopup () {
			if(string.IsNullOrEmpty(_guildId)) {
				return;
			}

			// A server loading view covers the request and is hidden in the callback whether or
			// not the request failed. On error no popup opens.
			WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
			ClientManager.Instance.GuildService.GetGuildInfo(_guildId, (err, guildInfo) => {

				WindowsManager.HideLoading(LoadingViewType.SERVER);

				if(err == null) {
					GuildInfoPopupController controller = WindowsManager.Open<GuildInfoPopupController>("Hail/2.0_MainHub/Guilds/6.6_GuildInfo", UILayer.POPUP, false);
					if(controller != null) {
						controller.Init(guildInfo.Guild);
					}
				}
			});
		}

	}
}
