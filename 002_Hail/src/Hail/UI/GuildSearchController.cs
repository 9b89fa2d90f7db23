/*
 * Lets the player search for guilds and lists the results in a scroll view. Awake sets up the
 * filter selectors from game constants, resets the location to any and runs a search at once, so
 * the list fills on opening. Each search gathers the name, location and advanced filters into one
 * query, closes the advanced panel and sends the query to the guild service. A successful reply
 * replaces _guilds and marks the scroll view dirty, and the view then reads cells back through the
 * delegate methods. The member selectors push each other so the minimum stays below the maximum.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;

namespace Hail.UI
{
    public class GuildSearchController : UIMonoBehaviour,
        SimpleScrollView.ISimpleScrollViewDelegate
    {
        #region Inspector Variables

        [SerializeField]
        private SimpleScrollView _GuildsScrollView;

        [SerializeField]
        private TextInputController _GuildNameInput;

        [SerializeField]
        private GameObject _AdvancedSearchGroup;

        [SerializeField]
        private TextMeshProUGUI _GuildLocation;

        [SerializeField]
        private ArrowNumberSelectorController _MinMembers;

        [SerializeField]
        private ArrowNumberSelectorController _MaxMembers;

        [SerializeField]
        private ArrowListSelectorController _JoinType;

        [SerializeField]
        private ArrowNumberSelectorController _MinPoints;

        [SerializeField]
        private ArrowListSelectorController _CanJoin;

        #endregion

        #region Member Variables

        /// <summary>
        /// Null until the first successful reply, and CellCount treats null as zero rows.
        /// </summary>
        private List<Guild> _guilds;
        /// <summary>
        /// Null means any location, and the value is set only through SelectLocation, both in Awake
        /// and from the location popup.
        /// </summary>
        private LocalizationData _locationSelected;

        #endregion

        void Awake()
        {
            // Setting up scroll view
            _GuildsScrollView.Delegate = this;

            // Setting up sorters
            int maxMembers = GamedataProvider.Gamedata.Constants.GetIntConstant("guild_max_members", 50);
            // With the default cap of 50, the minimum ranges over 0 to 49 and the maximum over 1
            // to 50, so the maximum always has room to sit one above the minimum.
            _MinMembers.Init(0, maxMembers - 1, -1, OnMinChanged);
            _MaxMembers.Init(1, maxMembers, maxMembers, OnMaxChanged);
            int minTrophies = GamedataProvider.Gamedata.Constants.GetIntConstant("guild_requirements_max_trophies", 5000);
            _MinPoints.Init(0, minTrophies, -1, null);
            // Index 0 is Yes, which OnClickSearchGuilds maps to CanJoin true; the other index maps
            // to false.
            _CanJoin.Init(new List<string>() { LocalizationProvider.Localize("ID_BUTTON_YES"), LocalizationProvider.Localize("ID_BUTTON_NO") }, string.Empty);
            _JoinType.Init(new List<string>() {
            LocalizationProvider.Localize("ID_GLOBAL_ANY"),
            LocalizationProvider.Localize("ID_GUILD_TYPE_OPEN"),
            LocalizationProvider.Localize("ID_GUILD_TYPE_ASK_TO_JOIN")
            }, string.Empty);
            this.SelectLocation(null);

            // Searching all guilds when opening
            OnClickSearchGuilds();
        }

        public void OnClickExpandAdvancedSearch()
        {
            _AdvancedSearchGroup.SetActive(true);
        }

        public void OnClickCloseAdvancedSearch()
        {
            _AdvancedSearchGroup.SetActive(false);
        }

        public void OnBrowseLocation()
        {
            GuildLocationSelectionController locationView = WindowsManager.Open<GuildLocationSelectionController>("Hail/2.0_MainHub/Guilds/6.3.1_SelectRegion", UILayer.POPUP, false);
            locationView.Init(this.SelectLocation, true);
        }

        public void OnClickSearchGuilds()
        {
            SearchGuildQuery query = new SearchGuildQuery();

            string name = _GuildNameInput.GetCurrentText();
            // An empty name and an unset location are both sent as the wildcard *.
            if (string.IsNullOrEmpty(name))
            {
                query.Name = "*";
            }
            else
            {
                query.Name = name;
            }
            
            if (_locationSelected == null)
            {
                query.Region = "*";
            }
            else
            {
                query.Region = _locationSelected.ID;
            }

            query.MinMembers = _MinMembers.GetCurrentAmount();
            query.MaxMembers = _MaxMembers.GetCurrentAmount();
            query.MinPoints = _MinPoints.GetCurrentAmount();

            if (_CanJoin.GetCurrentIndex() == 0)
            {
                query.CanJoin = true;
            }
            else
            {
                query.CanJoin = false;
            }

            // Index 1 (open) sends "0" and index 2 sends "1", while index 0 (any) leaves GuildType
            // at its default.
            int type = _JoinType.GetCurrentIndex();
            if (type != 0)
            {
                query.GuildType = (type - 1).ToString();
            }

            query.Level = 1;

            // Close advanced search
            this.OnClickCloseAdvancedSearch();

            // On error the previous list and view stay unchanged. On success the list is replaced
            // even when it is empty, the view is redrawn, and a callout reports when nothing was
            // found.
            ClientManager.Instance.GuildService.SearchGuild(query, (err, res) =>
            {
                if (err != null)
                {
                    return;
                }

                this._guilds = res.Guilds;
                this._GuildsScrollView.SetDirty();

                if (this._guilds == null || this._guilds.Count <= 0)
                {
                    GlobalCalloutsController.ShowCallout(
                        LocalizationProvider.Localize("ID_GUILD_NONE_FOUND"),
                        GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                        "Hail/0.0_Global/HudTextCallout",
                        null);
                }
            });
        }

        private void SelectLocation(LocalizationData location)
        {
            _locationSelected = location;

            if (location == null)
            {
                _GuildLocation.text = LocalizationProvider.Localize("ID_GLOBAL_ANY");
            }
            else
            {
                _GuildLocation.text = LocalizationProvider.Localize(location.Text);
            }
        }

        /// <summary>
        /// Keeps the minimum below the maximum after a change to the minimum; for example, raising
        /// the minimum to 30 while the maximum is 30 pushes the maximum to 31.
        /// </summary>
        private void OnMinChanged()
        {
            int minAmount = _MinMembers.GetCurrentAmount();
            int maxAmount = _MaxMembers.GetCurrentAmount();
            if (minAmount >= maxAmount)
            {
                _MaxMembers.SetSelection(minAmount + 1);
            }
        }

        /// <summary>
        /// Mirror of OnMinChanged; for example, lowering the maximum to 10 while the minimum is 10
        /// pulls the minimum down to 9.
        /// </summary>
        private void OnMaxChanged()
        {
            int minAmount = _MinMembers.GetCurrentAmount();
            int maxAmount = _MaxMembers.GetCurrentAmount();
            if (minAmount >= maxAmount)
            {
                _MinMembers.SetSelection(maxAmount - 1);
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Scroll view callbacks ////////////////////////////////////////////////////
        public int CellCount()
        {
            if (_guilds == null)
            {
                return 0;
            }

            return _guilds.Count;
        }
        
        public string GetCellPath(int index)
        {
            return "Hail/2.0_MainHub/Guilds/GuildCell";
        }
        
        public void SetCell(int index, ScrollViewCell cell)
        {
            // Cells without a GuildCellController are left untouched.
            GuildCellController guildCell = cell.GetComponent<GuildCellController>();
            if (guildCell != null)
            {
                guildCell.Init(_guilds[index]);
            }
        }
        
        public Vector2 GetCellSize(int index)
        {
            return Vector2.zero;
        }
    }
}
