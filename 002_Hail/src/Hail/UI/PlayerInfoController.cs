/*
 * Shows a popup with another player's profile, fetched by id from the user service, and offers
 * guild actions on that player. Init stores the display options and sends the request. The
 * callback keeps the response in _profile, and RefreshView fills the header, the buttons and the
 * child stat sections, which receive the same profile. Which buttons appear depends on the
 * profile's guild, the viewer's own guild and status, and the flags passed to Init. Kick, promote
 * and demote ask for confirmation and close the popup on success, while invite checks its rules in
 * place and updates the profile locally.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class PlayerInfoController : WindowController
    {
        public const string GUILD_PREFAB_PATH = Constants.PLAYER_INFO_POPUP_PREFAB;

        #region Key View Objects

        [SerializeField] private Animation _ContentAnim;
        [SerializeField] private Text _PlayerName;
        [SerializeField] private TextMeshProUGUI _PlayerCode;
        [SerializeField] private Image _GuildIcon;
        [SerializeField] private Text _GuildName;
        [SerializeField] private TextMeshProUGUI _GuildRank;
        [SerializeField] private TextMeshProUGUI _Trophies;
        [SerializeField] private TextMeshProUGUI _LastLogin;
        [SerializeField] private Image _LeagueIcon;
        [SerializeField] private TextMeshProUGUI _LeagueRank;
        [SerializeField] private TextMeshProUGUI _LeagueName;
        [SerializeField] private TextMeshProUGUI _PlayerLevel;

        [SerializeField] private ScrollRect _ScrollRect;

        [SerializeField] private PlayerInfoSeasonSectionController _SeasonSection;
        [SerializeField] private PlayerInfoStatsSectionController _PlayerStatsSection;
        [SerializeField] private PlayerDeckDisplayController _PlayerDeckSection;
        [SerializeField] private StatsDisplayController _TowerStatsSection;
        [SerializeField] private ButtonBaseController _GuildButton;
        [SerializeField] private ButtonBaseController _KickButton;
        [SerializeField] private ButtonBaseController _DemoteButton;
        [SerializeField] private ButtonBaseController _PromoteButton;
        [SerializeField] private ButtonBaseController _InviteButton;

        #endregion

        /// <summary>
        /// Only the profile callback sets this. Every refresh method and click handler reads it,
        /// and the refresh methods return early while it is null.
        /// </summary>
        private UserProfileResponse _profile;
        /// <summary>
        /// When true, the last-login line is shown and RefreshButtons uses the kick/promote/demote
        /// branch instead of the guild button.
        /// </summary>
        private bool _showGuildManagementControls;
        private bool _showClanButton;

        public void Init(string playerId, bool showGuildManagementControls = false, bool showClanButton = true)
        {
            // The icon stays hidden until SetGuildInfo runs with the loaded profile.
            if (_GuildIcon != null)
            {
                _GuildIcon.gameObject.SetActive(false);
            }

            _showGuildManagementControls = showGuildManagementControls;
            _showClanButton = showClanButton;

            if (_ContentAnim != null)
            {
                // The content is posed at the first frame of the fade so it holds that look while
                // the request is pending, and the callback then plays the fade.
                _ContentAnim.SampleAtTime("CanvasFadeIn", 0f);
            }

            // Send profile request
            ClientManager.Instance.UserService.GetUserProfile(
                playerId,
                delegate(ResponseError err, UserProfileResponse res)
                {
                    // A failed request closes the popup instead of leaving it with empty fields.
                    if (err != null)
                    {
                        Close();
                        return;
                    }

                    _profile = res;
                    RefreshView();

                    if (_ContentAnim != null)
                    {
                        _ContentAnim.Play("CanvasFadeIn");
                    }
                });
        }

        /// <summary>
        /// Fills the header text first, then the buttons, then the stat sections.
        /// </summary>
        private void RefreshView()
        {
            if (_profile == null) { return; }

            RefreshUserInfo();
            RefreshButtons();
            RefreshStatArea();
        }

        private void RefreshUserInfo()
        {
            if (_profile == null) { return; }

            // Name and code
            var nickname = _profile.User.Nickname.Split('#');

            if (nickname.Length == 2)
            {
                _PlayerName.text = nickname[0];
                _PlayerCode.text = "#" + nickname[1];
            }


            // Clan
            SetGuildInfo(_profile.Stat.GuildName, _profile.Stat.GuildIcon);

            // The guild rank is blank for a player without a guild id.
            if (string.IsNullOrEmpty(_profile.Stat.GuildId))
            {
                _GuildRank.text = string.Empty;
            }
            else
            {
                _GuildRank.text = GuildsHelper.GetLocalizedGuildUserStatus(_profile.Stat.GuildUserStatus);
            }

            if (_PlayerLevel != null)
            {
                _PlayerLevel.text = _profile.Stat.Level.ToString();
            }

            _Trophies.text = _profile.Stat.Trophies.ToString();

            // leagueData is found by the stored league index and is used only for the fallback
            // icon, while newTier comes from the current trophy count.
            PvpLeagueData leagueData = GamedataProvider.Gamedata.PvpLeaguesData.GetLeagueByIndex((int) _profile.Stat.League);
            SeasonTiersData newTier =
                GamedataManager.Instance.Gamedata.SeasonTiersData.GetTierByTrophies((int) _profile.Stat.Trophies);

            if (_LeagueName != null)
            {
                // When no tier matches the trophies, the name falls back to a format string filled
                // with the league number.
                if (newTier == null)
                {
                    // League name does not exist anymore
                    _LeagueName.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEAGUE_FORMAT"),
                        _profile.Stat.League);
                }
                else
                {
                    _LeagueName.text = LocalizationProvider.Localize(newTier.LocId);
                }
            }

            if (_LeagueIcon != null)
            {
                // Tier icons come from the global atlas as "icon_<tier id>_small", and without a
                // tier a sprite is loaded by the league data id.
                if (newTier != null)
                {
                    _LeagueIcon.sprite =
                        HailSpriteManager.Instance.GetSprite("HailAtlas_Global",
                            "icon_" + newTier.Id + "_small");
                }
                else
                {
                    // tier does not exist anymore
                    _LeagueIcon.sprite =
                        UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + leagueData.Id);
                }
            }

            // Last login
            if (_LastLogin != null)
            {
                // Last login appears only when management controls were requested, and otherwise
                // the line is hidden.
                if (_profile != null && _showGuildManagementControls)
                {
                    _LastLogin.text =
                        string.Format(LocalizationProvider.Localize("ID_PLAYER_STATS_LAST_LOGIN_FORMAT"),
                            GetLastLoginText(_profile.User.LastLogin));
                    _LastLogin.gameObject.SetActive(true);
                }
                else
                {
                    _LastLogin.gameObject.SetActive(false);
                }
            }

            // Season info
            if (_SeasonSection != null)
            {
                _SeasonSection.Init(_profile);
            }

            if (_LeagueRank != null)
            {
                var isValidSeasonTierForTrophies = newTier != null;

                // A rank is shown only when it is positive and the trophies map to a tier, so a
                // rank of 0 hides it.
                if (_profile.CurrentSeasonRank > 0 && isValidSeasonTierForTrophies)
                {
                    _LeagueRank.gameObject.SetActive(true);
                    _LeagueRank.text = _profile.CurrentSeasonRank.ToString();
                }
                else
                {
                    _LeagueRank.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Turns a timestamp in the same seconds as GetUTCTime into a relative label, counting
        /// whole days by integer division by 86400. 30 hours gives 1 day and ID_DAY_AGO, 200000
        /// seconds gives 2 days and ID_DAYS_AGO, and 8 days gives ID_OVER_SEVEN_DAYS_AGO. A
        /// timestamp ahead of the clock gives a count of 0 or less and ID_TODAY.
        /// </summary>
        private string GetLastLoginText(int timestamp)
        {
            var secondsSinceLogin = (int) (ClientManager.Instance.GetUTCTime() - timestamp);
            int daysSinceLgin = secondsSinceLogin / (60 * 60 * 24);

            if (daysSinceLgin <= 0)
            {
                return LocalizationProvider.Localize("ID_TODAY");
            }
            // Exactly seven days is not over seven, so it falls through to the ID_DAYS_AGO format.
            if (daysSinceLgin > 7)
            {
                return LocalizationProvider.Localize("ID_OVER_SEVEN_DAYS_AGO");
            }

            if (daysSinceLgin < 2)
            {
                return string.Format(LocalizationManager.Instance.Localize("ID_DAY_AGO"), daysSinceLgin);
            }
            
            return string.Format(LocalizationManager.Instance.Localize("ID_DAYS_AGO"), daysSinceLgin);
        }

        /// <summary>
        /// Always shows the icon. An empty name uses the no-guild text and icon, and any other name
        /// uses the given text and icon.
        /// </summary>
        public void SetGuildInfo(string guildName, string guildIcon)
        {
            if (_GuildIcon != null)
            {
                _GuildIcon.gameObject.SetActive(true);
            }

            if (string.IsNullOrEmpty(guildName))
            {
                // set default: You are not part of a clan
                if (_GuildName != null)
                {
                    _GuildName.text = LocalizationProvider.Localize("ID_STAT_NO_GUILD");
                }
                if (_GuildIcon != null)
                {
                    _GuildIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none");
                }
            }
            else
            {
                if (_GuildName != null)
                {
                    _GuildName.text = guildName;
                }
                if (_GuildIcon != null)
                {
                    Sprite iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + guildIcon);
                    // An icon name with no matching sprite falls back to the default guild icon.
                    if (iconSprite == null)
                    {
                        iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_default");
                    }
                    _GuildIcon.sprite = iconSprite;
                }
            }
        }

        private void RefreshStatArea()
        {
            if (_profile == null) { return; }

            if (_PlayerStatsSection != null)
            {
                _PlayerStatsSection.Init(_profile);
            }
            if (_PlayerDeckSection != null)
            {
                _PlayerDeckSection.Init(_profile.Deck, 
                                        _profile.Cards, 
                                        (int)_profile.Stat.Level);
            }
            if (_TowerStatsSection != null)
            {
                // Tower stats come from the viewer's own equipped towers through CardManager, not
                // from the viewed profile, and only the first entry is shown, with all stats.
                var towers = CardManager.Instance.GetEquippedTowers();
                var userCard = towers[0];

                if (userCard != null && _TowerStatsSection != null)
                {
                    _TowerStatsSection.SetStats(userCard.Model, 
                        userCard.Level,
                        StatInfoUtility.StatsDisplayType.ALL, 
                        false,
                        false,
                        false,
                        "Hail/3.0_DeckManagement/CardInfoStatWidget",
                        true);
                }
            }
        }

        /// <summary>
        /// Sets the invite button first, then one of three sets. No guild buttons appear when the
        /// player has no guild or the clan button is turned off. A plain view shows the guild
        /// button, and management buttons appear when Init asked for them.
        /// </summary>
        private void RefreshButtons()
        {
            if (_profile == null) { return; }

            // Invite button
            SetInviteButton();

            // Player buttons
            if (string.IsNullOrEmpty(_profile.Stat.GuildId))
            {
                SetNoGuildButtons();
            }
            else if (!_showGuildManagementControls)
            {
                if (!_showClanButton)
                {
                    SetNoGuildButtons();
                }
                else
                {
                    // Clan button
                    SetDefaultButtons();
                }
            }
            else
            {
                // Kick, Promote, Demote
                SetInGuildTaButtons();
            }
        }

        /// <summary>
        /// The button is hidden when both players share a guild or the nicknames match. Otherwise
        /// it is shown with the DISABLED look but left interactable, so a click still reaches
        /// OnClickInvite, which explains why an invite is refused.
        /// </summary>
        private void SetInviteButton()
        {
            // Hide for guild members
            if (!string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId) 
                && !string.IsNullOrEmpty(_profile.Stat.GuildId)
                && ClientManager.Instance.UserStat.GuildId.Equals(_profile.Stat.GuildId))
            {
                _InviteButton.gameObject.SetActive(false);
                return;
            }

            // Hide for yourself
            if (!string.IsNullOrEmpty(_profile.User.Nickname) 
                && _profile.User.Nickname.Equals(ClientManager.Instance.User.Nickname))
            {
                _InviteButton.gameObject.SetActive(false);
                return;
            }

            _InviteButton.gameObject.SetActive(true);
            _InviteButton.SetState(ButtonState.DISABLED, true);
            _InviteButton.Interactable = true;

            // Only enable when player has no guild and there is no already open invite from own guild
            if (string.IsNullOrEmpty(_profile.Stat.GuildId)
                && !string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId)
                && !_profile.HasInviteFromUserGuild())
            {
                _InviteButton.SetState(ButtonState.ACTIVE, true);
            }
        }

        private void SetNoGuildButtons()
        {
            _GuildButton.gameObject.SetActive(false);
            _KickButton.gameObject.SetActive(false);
            _PromoteButton.gameObject.SetActive(false);
            _DemoteButton.gameObject.SetActive(false);
        }

        private void SetDefaultButtons()
        {
            _GuildButton.gameObject.SetActive(true);
            _KickButton.gameObject.SetActive(false);
            _PromoteButton.gameObject.SetActive(false);
            _DemoteButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the guild and invite buttons. Kick is shown only for a target in the viewer's
        /// guild whose status value is numerically higher than the viewer's, and promote and demote
        /// are then chosen from the target's own status.
        /// </summary>
        private void SetInGuildTaButtons()
        {
            _GuildButton.gameObject.SetActive(false);
            _InviteButton.gameObject.SetActive(false);

            // Handle kick, promote, and demote buttons
            if (_profile.Stat.GuildId.Equals(ClientManager.Instance.UserStat.GuildId)
                && ClientManager.Instance.UserStat._guildUserStatus < _profile.Stat._guildUserStatus)
            {
                _KickButton.gameObject.SetActive(true);

                // Promote is offered from MEMBER up to CO_LEADER, and demote only above MEMBER,
                // so these bounds depend on the enum order.
                if (_profile.Stat._guildUserStatus <= (int)GuildUserStatus.MEMBER
                    && _profile.Stat._guildUserStatus > (int)GuildUserStatus.LEADER)
                {
                    _PromoteButton.gameObject.SetActive(true);
                }

                if (_profile.Stat._guildUserStatus < (int)GuildUserStatus.MEMBER)
                {
                    _DemoteButton.gameObject.SetActive(true);
                }
            }
        }

        public void OnClickGuild()
        {
            OpenGuildInfoPopup();
        }

        public void OpenGuildInfoPopup()
        {
            // Nothing happens for a player without a guild.
            if (_profile == null ||
                string.IsNullOrEmpty(_profile.Stat.GuildId))
            {
                return;
            }

            WindowsManager.ShowLoading(LoadingViewType.SERVER);

            ClientManager.Instance.GuildService.GetGuildInfo(_profile.Stat.GuildId, delegate(ResponseError err, GuildInfoResponse guildInfo)
            {
                // Loading is hidden before the error check so it clears on failure too, and a
                // failed lookup opens nothing.
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                if (err == null)
                {
                    var controller = WindowsManager.Open<GuildInfoPopupController>("Hail/2.0_MainHub/Guilds/6.6_GuildInfo", UILayer.POPUP, false);
                    if (controller != null)
                    {
                        controller.Init(guildInfo.Guild);
                    }
                }
            });
        }

        /// <summary>
        /// Kick, demote and promote share one shape: a confirm alert whose only action sends the
        /// request by nickname and hides loading. On success the popup closes, and on error it
        /// stays open.
        /// </summary>
        public void OnClickKick()
        {
            Action onConfirm = delegate
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER);

                ClientManager.Instance.GuildService.KickUser(_profile.User.Nickname, delegate(ResponseError err, ChatMessage message)
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);

                    if (err != null)
                    {
                        return;
                    }

                    Close();
                });
            };

            Alert.Show(new Alert.Config()
            {
                Title = LocalizationProvider.Localize("ID_KICK_PLAYER_TITLE"),
                Message = LocalizationProvider.Localize("ID_KICK_PLAYER_DESC"),
                UILayer = UILayer.POPUP,
                ButtonInfo = new List<string> { LocalizationProvider.Localize("ID_BUTTON_CONFIRM") },
                WindowActions = new List<Action> { onConfirm }
            });
        }

        public void OnClickDemote()
        {
            Action onConfirm = delegate
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER);

                ClientManager.Instance.GuildService.DemoteUser(_profile.User.Nickname, delegate(ResponseError err)
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);

                    if (err != null)
                    {
                        return;
                    }

                    Close();
                });
            };

            Alert.Show(new Alert.Config()
            {
                Title = LocalizationProvider.Localize("ID_DEMOTE_PLAYER_TITLE"),
                Message = LocalizationProvider.Localize("ID_DEMOTE_PLAYER_DESC"),
                UILayer = UILayer.POPUP,
                ButtonInfo = new List<string> { LocalizationProvider.Localize("ID_BUTTON_CONFIRM") },
                WindowActions = new List<Action> { onConfirm }
            });
        }

        public void OnClickPromote()
        {
            Action onConfirm = delegate
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER);

                ClientManager.Instance.GuildService.PromoteUser(_profile.User.Nickname, delegate(ResponseError err)
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);

                    if (err != null)
                    {
                        return;
                    }

                    Close();
                });
            };

            Alert.Config data = new Alert.Config();
            data.Title = LocalizationProvider.Localize("ID_GUILD_PROMOTE_CONFIRM_TITLE");

            // Promoting a co-leader shows a different confirmation message.
            if (_profile.Stat.GuildUserStatus == GuildUserStatus.CO_LEADER)
            {
                data.Message = LocalizationProvider.Localize("ID_GUILD_PROMOTE_COLEADER_MESSAGE");
            }
            else
            {
                data.Message = LocalizationProvider.Localize("ID_GUILD_PROMOTE_MESSAGE");
            }
            data.UILayer = UILayer.POPUP;
            data.ButtonInfo = new List<string> { LocalizationProvider.Localize("ID_BUTTON_CONFIRM") };
            data.WindowActions = new List<Action> { onConfirm };

            Alert.Show(data);
        }

        public void OnClickInvite()
        {
            // Cannot invite a user if the following states are met:
            //	1) inviting player (sender) does not belong to a guild
            //	2) invited player (receiver) already belongs to a guild
            //	3) there is already a pending invite from the sender's guild
            if (string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CANNOT_INVITE_NOT_IN_GUILD"), 
                    GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                    "Hail/0.0_Global/HudTextCallout");
                return;
            }

            if (!string.IsNullOrEmpty(_profile.Stat.GuildId))
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_USER_ALREADY_IN_GUILD"), 
                    GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                    "Hail/0.0_Global/HudTextCallout");
                return;
            }

            if (_profile.HasInviteFromUserGuild())
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CANNOT_INVITE_ALREADY_INVITED"),   
                    GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                        "Hail/0.0_Global/HudTextCallout");
                return;
            }

            // The request is sent only after all three checks pass, and a server loading view
            // covers it.
            WindowsManager.ShowLoading(LoadingViewType.SERVER);

            ClientManager.Instance.GuildService.InviteUser(_profile.User.Nickname, delegate(ResponseError err)
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                if (err != null)
                {
                    return;
                }

                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_MESSAGE_SENT"),   
                    GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                        "Hail/0.0_Global/HudTextCallout");

                // Add pending INVITE to profile
                if (_profile.GuildInvites == null)
                {
                    _profile.GuildInvites = new List<string>();
                }
                // The viewer's guild id is added to the local invite list, which is created if
                // absent, so the profile holds the new invite before SetInviteButton recomputes
                // the button.
                _profile.GuildInvites.Add(ClientManager.Instance.UserStat.GuildId);

                // Update invite button
                SetInviteButton();
            });
        }
    }
}
