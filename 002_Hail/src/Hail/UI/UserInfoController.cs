/*
 * Displays a player's nickname, guild and trophy count from a Config. Init shows any given player,
 * while SetInfoForLocalUser builds a Config from the local user and user stat providers. While the
 * component is enabled, every ACCOUNT_UPDATED event calls SetInfoForLocalUser, which replaces
 * whatever Init showed.
 */
using UnityEngine;
using TMPro;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
    public class UserInfoController : MonoBehaviour
    {
        /// <summary>
        /// Plain data for one player; fields left unset stay null or 0.
        /// </summary>
        public class Config
        {
            public string Nickname;
            public string GuildName;
            public string GuildIcon;
            public int Trophies;
        }

        [SerializeField] private TextMeshProUGUI _Nickname;
        [SerializeField] private TextMeshProUGUI _Trophies;
        [SerializeField] private GameObject _TrophyIcon;
        [SerializeField] private GuildInfoWidgetController _GuildInfo;

        private void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("ACCOUNT_UPDATED", new System.Action(SetInfoForLocalUser));
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ACCOUNT_UPDATED", new System.Action(SetInfoForLocalUser));
        }

        public void Init(Config config)
        {
            SetInfo(config);
        }

        public void SetInfoForLocalUser()
        {
            IUserProvider userProvider = ServiceLocator.Get<IUserProvider>();
            IUserStatProvider userStatProvider = ServiceLocator.Get<IUserStatProvider>();

            // Each provider is checked on its own, so a missing user leaves the nickname null
            // while the guild and trophies are still filled, and the reverse also holds.
            Config config = new Config();

            if(userProvider != null && userProvider.User != null)
            {
                config.Nickname = ServiceLocator.Get<IUserProvider>().User.Nickname;
            }

            if(userStatProvider != null && userStatProvider.UserStat != null)
            {
                config.GuildName = ServiceLocator.Get<IUserStatProvider>().UserStat.GuildName;
                config.GuildIcon = ServiceLocator.Get<IUserStatProvider>().UserStat.GuildIcon;
                config.Trophies = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Trophies;
            }

            SetInfo(config);
        }

        /// <summary>
        /// Shows or hides the trophy icon and count together; either one may be unassigned.
        /// </summary>
        public void ToggleTrophies(bool enable)
        {
            if(_TrophyIcon != null)
            {
                _TrophyIcon.SetActive(enable);
            }

            if(_Trophies != null)
            {
                _Trophies.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// A null config changes nothing, and each unassigned label is skipped.
        /// </summary>
        private void SetInfo(Config config)
        {
            if(config == null)
            {
                return;
            }

            if(_Nickname != null)
            {
                _Nickname.text = BELNEZA.Client.Model.User.GetDisplayName(config.Nickname);
            }
            if(_GuildInfo != null)
            {
                _GuildInfo.Set(config.GuildName, config.GuildIcon);
            }
            if(_Trophies != null)
            {
                _Trophies.text = config.Trophies.ToString();
            }

        }
    }
}
