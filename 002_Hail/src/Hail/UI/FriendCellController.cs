/*
 * Fills one row of a friends leaderboard from a UserLeaderboardInfo and, when the row is clicked,
 * opens that friend's player info popup. Init must run before OnClickPlayer, because the click
 * reads the friend that Init stored.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;

namespace Hail.UI {
    public class FriendCellController : UIMonoBehaviour {
        [SerializeField] private TextMeshProUGUI _Rank;
        [SerializeField] private Image _PlayerIcon;
        [SerializeField] private GameObject _OnlineIcon;

        [SerializeField] private Text _PlayerName;
        [SerializeField] private Image _GuildIcon;
        [SerializeField] private Text _GuildName;
        [SerializeField] private TextMeshProUGUI _PlayerLevel;
        [SerializeField] private TextMeshProUGUI _PlayerTrophies;

        /// <summary>
        /// Set by Init and read by OnClickPlayer to know whose profile to open.
        /// </summary>
        private UserLeaderboardInfo _friend;

        /// <summary>
        /// Each serialized field is null-checked, so any of them can be left unassigned and that
        /// part is just skipped. _GuildIcon is not set by this method.
        /// </summary>
        public void Init (UserLeaderboardInfo friend) {
            _friend = friend;

            if (_Rank != null) {
                _Rank.text = _friend.Position.ToString();
            }

            if (_OnlineIcon != null) {
                _OnlineIcon.SetActive(friend.IsOnline);
            }

            if (_PlayerIcon != null) {
                // Builds a square profile-picture address from the friend's FacebookId and hands
                // it to the download manager, which writes the fetched texture into _PlayerIcon.
                string url = "http://graph.facebook.com/" + friend.FacebookId + "/picture?type=square";
                DownloadManager.Instance.DownloadTextureToImage(url, _PlayerIcon, true);
            }

            if (_PlayerName != null) {
                // The name comes from User.GetDisplayName on the friend's Id, not from a name
                // field on the info object.
                _PlayerName.text = User.GetDisplayName(_friend.Id);
            }

            if (_GuildName != null) {
                _GuildName.text = friend.GuildName;
            }

            if (_PlayerLevel != null) {
                _PlayerLevel.text = _friend.Level.ToString();
            }

            if (_PlayerTrophies != null) {
                _PlayerTrophies.text = _friend.Trophies.ToString();
            }
        }

        public void OnClickPlayer () {
            var view = WindowsManager.Open<PlayerInfoController> ("Hail/2.0_MainHub/Guilds/6.7_PlayerInfo", UILayer.POPUP);
            if (view != null) {
                view.Init (_friend.Id, false, true);
            }
        }
    }
}
