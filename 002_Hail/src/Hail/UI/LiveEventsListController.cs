/*
 * Shows live events in a scroll view, one cell per event. Init wraps each event in a config that
 * also holds its gamedata entry and two callbacks. Each callback forwards to the matching action
 * the caller supplied, so cells report selection and expiry without referencing the caller.
 * Refresh only marks the view dirty, and the scroll view then pulls the count and cell bindings
 * through the delegate methods.
 */
using Hail;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class LiveEventsListController : UIMonoBehaviour, IScrollViewDelegate
    {
        [SerializeField] private ScrollView _ScrollView;
        [SerializeField] private GameObject _Loading;
        [SerializeField] private GameObject _EmptyMessage;

        private Action<LiveOpsEvent> _onEventSelected;
        private Action<LiveOpsEvent> _onEventExpired;

        private List <LiveEventConfig> _currentEvents = new List<LiveEventConfig>();

        /// <summary>
        /// Registering the delegate here means the scroll view can query CellCount before Init
        /// runs; the initial empty list keeps that safe.
        /// </summary>
        private void Awake()
        {
            _ScrollView.Delegate = this;
        }

        public void Init(List<LiveOpsEvent> currentEvents, Action<LiveOpsEvent> onEventSelected, Action<LiveOpsEvent> onEventExpired)
        {
            _currentEvents = CreateEventConfigs(currentEvents);
            _onEventSelected = onEventSelected;
            _onEventExpired = onEventExpired;

            Refresh();
        }

        public void Refresh()
        {
            if (_ScrollView != null)
            {
                _ScrollView.SetDirty();
            }
        }

        /// <summary>
        /// The gamedata entry is looked up by each event's GamedataID once, when the configs are
        /// built, so cells do not query gamedata while binding.
        /// </summary>
        private List<LiveEventConfig> CreateEventConfigs(List<LiveOpsEvent> currentEvents)
        {
            List<LiveEventConfig> configs = new List<LiveEventConfig>();
            for (int i = 0; i < currentEvents.Count; ++i)
            {
                LiveEventConfig config = new LiveEventConfig();

                config.Event = currentEvents[i];
                config.EventData = GamedataProvider.Gamedata.LiveOpsEvents.GetDataById(currentEvents[i].GamedataID);
                config.onEventSelected = OnEventSelected;
                config.onEventExpired = OnEventExpired;

                configs.Add(config);
            }
            return configs;
        }

        public void ShowLoading(bool show)
        {
            _Loading.SafeSetActive(show);
        }

        public void ShowEmptyMessage(bool show)
        {
            _EmptyMessage.SafeSetActive(show);
        }

        /// <summary>
        /// Cells hold these wrappers rather than the caller's actions, so a null action from Init
        /// is skipped instead of invoked.
        /// </summary>
        private void OnEventSelected(LiveOpsEvent liveEvent)
        {
            if (_onEventSelected != null)
            {
                _onEventSelected(liveEvent);
            }
        }

        private void OnEventExpired(LiveOpsEvent liveEvent)
        {
            if (_onEventExpired != null)
            {
                _onEventExpired(liveEvent);
            }
        }

        #region IScrollViewDelegate

        public int CellCount()
        {
            return _currentEvents.Count;
        }

        public string GetCellPath(int index)
        {
            return "Hail/14.0_Events/EventCell";
        }

        /// <summary>
        /// Cells of another type are left unbound.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            LiveEventsListCell eventCell = cell as LiveEventsListCell;
            if (eventCell != null)
            {
                eventCell.Init(_currentEvents[index]);
            }
        }

        #endregion

        public class LiveEventConfig
        {
            public LiveOpsEvent Event;
            public LiveOpsEventData EventData;

            public Action<LiveOpsEvent> onEventSelected;
            public Action<LiveOpsEvent> onEventExpired;
        }
    }
}
