/*
 * Popup window that lists information blocks for one event in a scroll view. Init stores the event
 * id, optionally sets the header and rebuilds a list of cell configs from the gamedata entries for
 * that id. The scroll view then pulls its rows through the IScrollViewDelegate methods: CellCount
 * for the row count, GetCellPath for the prefab and SetCell to fill each row from the config at
 * the same index. The config list is the only state shared between building and display.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Gui;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class EventInfoPopupController : WindowController, IScrollViewDelegate
    {
        [SerializeField]
        private TextMeshProUGUI _HeaderText;
        [SerializeField]
        private ScrollView      _EventInfoScroll;
        // Event id to use for Info blocks
        private string          _eventId;
        // List of cells to display
        private List<EventInfoCellController.Config> _cellConfigs = new List<EventInfoCellController.Config>();

        protected override void Awake()
        {
            base.Awake();
            // Registering here, before any Init, lets the scroll view query this controller
            // whenever SetDirty is called.
            _EventInfoScroll.Delegate = this;
        }

        /////////////////////////////////////////

        public void Init(string eventId, string headerId = "")
        {
            _eventId = eventId;
            if (!string.IsNullOrEmpty(headerId) && _HeaderText != null)
            {
                _HeaderText.text = LocalizationProvider.Localize(headerId);
            }

            SetUpEventInfo();
        }

        /// <summary>
        /// Clearing first makes a repeated Init replace the rows instead of appending to them. With
        /// no EventInfo table or no entry for the id, the list stays empty and the scroll view
        /// shows zero cells.
        /// </summary>
        private void SetUpEventInfo()
        {
            // Build config from _eventId if gamedata has it
            _cellConfigs.Clear();
            if(GamedataProvider.Gamedata.EventInfo != null)
            {
                // Find info with matching id
                List<EventInfoData> data = GamedataProvider.Gamedata.EventInfo.GetEventInfo(_eventId);

                // We have match
                if( data != null )
                {
                    // Each gamedata entry becomes one row, in the order the gamedata returns them.
                    for(int i=0; i< data.Count; i++)
                    {
                        EventInfoCellController.Config cellConfig = new EventInfoCellController.Config();
                        cellConfig.TitleLocID = data[i].HeaderId;
                        cellConfig.EventLocID = data[i].Description;
                        cellConfig.ImgPath = data[i].ImagePath;

                        _cellConfigs.Add( cellConfig );
                    }
                }
            }

            // Runs in every case, including an empty list, so the scroll view re-reads CellCount
            // and SetCell.
            _EventInfoScroll.SetDirty();
        }

        /////////////////////
        /// IScrollViewDelegate

        public int CellCount()
        {
            return _cellConfigs.Count;
        }

        public string GetCellPath(int index)
        {
            // Every row uses the same prefab, whatever the index.
            return "Hail/10.0_Tournament/TournamentInfoCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            // The index maps directly into _cellConfigs; a cell without the component is left
            // untouched.
            EventInfoCellController eventInfo = cell.GetComponent<EventInfoCellController>();
            if (eventInfo != null)
            {
                eventInfo.Init(_cellConfigs[index]);
            }
        }
    }
}
