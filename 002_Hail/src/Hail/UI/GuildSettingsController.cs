/*
 * Edits an existing guild's settings and sends them to the guild service. Init copies the guild's
 * icon, description, type, trophy requirement and region into the controls. The badge and location
 * popups report back through SelectIcon and SelectLocation. OnClickUpdate builds a new Guild from
 * the controls and the current guild's ID, and on success it closes the window and broadcasts a
 * guild change event.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class GuildSettingsController : WindowController
    {
        #region Inspector Variables

        [SerializeField]
        private TextMeshProUGUI _GuildName;

        [SerializeField]
        private Image _BadgeIcon;

        [SerializeField]
        private TextInputController _GuildDescription;

        [SerializeField]
        private ArrowListSelectorController _GuildType;

        [SerializeField]
        private ArrowNumberSelectorController _RequiredTrophies;

        [SerializeField]
        private TextMeshProUGUI _GuildLocation;

        #endregion

        #region Member Variables

        /// <summary>
        /// Stays unset when the guild has no icon and none is picked, and OnClickUpdate sends it as
        /// it is.
        /// </summary>
        private string _iconSelected;
        private LocalizationData _locationSelected;
        /// <summary>
        /// Maps each type selector index to the stored guild type value, filled by GetGuildTypes in
        /// the order of the GuildTypes values.
        /// </summary>
        private Dictionary<int, int> _guildTypeDict = new Dictionary<int, int>();

        #endregion

        public void Init(Guild guild)
        {
            _GuildName.text = guild.Name;
            if (_BadgeIcon != null)
            {
                Sprite sprite = null;
                // A guild without an icon shows the guild_icon_none sprite, and a sprite that
                // fails to load leaves the current image in place.
                if (string.IsNullOrEmpty(guild.Icon))
                {
                    sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none", false, false, false);
                }
                else
                {
                    sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + guild.Icon, false, false, false);
                    _iconSelected = guild.Icon;
                }

                if (sprite != null)
                {
                    _BadgeIcon.sprite = sprite;
                }
            }
            _GuildDescription.SetCurrentText(guild.Message);

            List<string> typeList = GetGuildTypes();
            // The stored type number is parsed into its GuildTypes name, so the initial selection
            // is the same localized string that GetGuildTypes built for that value.
            _GuildType.Init(typeList, LocalizationManager.Instance.Localize("ID_GUILD_TYPE_" + Enum.Parse(typeof(GuildTypes), guild._guildType.ToString())));

            // Allows values from 0 to 250000, starting at the guild's current MinPoints.
            _RequiredTrophies.Init(0, 250000, -1, null);
            _RequiredTrophies.SetSelection(guild.MinPoints);

            _GuildLocation.text = guild.GetLocalizedRegion();
        }

        /// <summary>
        /// Builds the localized type names in enum order and records, for each list index, that
        /// value's GetHashCode result, which OnClickUpdate sends back as the guild type.
        /// </summary>
        private List<string> GetGuildTypes()
        {
            List<string> guildTypes = new List<string>();
            int key = 0;

            foreach (GuildTypes guildType in Enum.GetValues(typeof(GuildTypes)))
            {
                guildTypes.Add(LocalizationManager.Instance.Localize("ID_GUILD_TYPE_" + guildType));
                _guildTypeDict.Add(key, guildType.GetHashCode());
                key++;
            }

            return guildTypes;
        }

        public void OnClickUpdate()
        {
            if (ClientManager.Instance != null)
            {
                // The name is copied from the label as shown, and the region falls back to the
                // current guild's region when no location was chosen.
                Guild guild = new Guild();
                guild.ID = GuildTabController.CurrentGuild.ID;
                guild.Name = _GuildName.text;
                guild.Icon = _iconSelected;
                guild.Message = _GuildDescription.GetCurrentText();
                guild._guildType = _guildTypeDict[_GuildType.GetCurrentIndex()];
                guild.MinPoints = _RequiredTrophies.GetCurrentAmount();
                if (_locationSelected != null)
                {
                    guild.Region = _locationSelected.ID;
                }
                else
                {
                    guild.Region = GuildTabController.CurrentGuild.Region;
                }

                WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
                // An error only hides the loading view and leaves the window open; a successful
                // reply closes the window and then broadcasts ON_GUILD_PLAYER_GUILD_CHANGE.
                ClientManager.Instance.GuildService.UpdateGuild(guild, (err, result) =>
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);
                    if (err != null)
                    {
                        return;
                    }

                    Close();

                    // Notify update
                    GameEventsManager.Instance.BroadcastMessage("ON_GUILD_PLAYER_GUILD_CHANGE");
                });
            }
        }

        public void OnBrowseBadge()
        {
            GuildBadgeSelectionController badgeView = WindowsManager.Open<GuildBadgeSelectionController>("Hail/2.0_MainHub/Guilds/6.3.1_SelectBadge", UILayer.POPUP, false);
            badgeView.Init(this.SelectIcon);
        }

        public void OnBrowseLocation()
        {
            GuildLocationSelectionController locationView = WindowsManager.Open<GuildLocationSelectionController>("Hail/2.0_MainHub/Guilds/6.3.1_SelectRegion", UILayer.POPUP, false);
            locationView.Init(this.SelectLocation, false);
        }

        /// <summary>
        /// The id is kept even if its sprite fails to load, and the badge then keeps its previous
        /// image.
        /// </summary>
        private void SelectIcon(string iconId)
        {
            _iconSelected = iconId;
            Sprite sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + iconId, false, false, false);
            if (sprite != null)
            {
                _BadgeIcon.sprite = sprite;
            }
        }

        private void SelectLocation(LocalizationData location)
        {
            _locationSelected = location;
            _GuildLocation.text = LocalizationManager.Instance.Localize(location.Text);
        }
    }
}
