/*
 * Window that loads the current live events when it opens and swaps between the event list and the
 * detail view for a single event. Start shows the loading indicator and requests the events. The
 * callback then hides the indicator and shows either the empty message or the populated list.
 * Selecting an event hides the list and opens the detail view, and going back restores and
 * refreshes the list.
 */
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;

using DebugUtils = BELNEZA.Client.DebugUtils;


namespace Hail.UI
{
    public class LiveEventsPopupController : WindowController
    {
        [UnityEngine.SerializeField] private LiveEventsListController _EventList;
        [UnityEngine.SerializeField] private LiveEventViewController _EventView;

        protected override void Start()
        {
            base.Start();

            if (_EventList != null)
            {
                _EventList.ShowLoading(true);
                _EventList.ShowEmptyMessage(false);
            }

            LiveOpsEventsManager.GetCurrentLiveOpsEvents(GetEventListCallback);
        }

        /// <summary>
        /// An error response and an empty or null result both end with the empty message shown; the
        /// list is initialized only when events are present.
        /// </summary>
        private void GetEventListCallback(ResponseError err, List<LiveOpsEvent> res)
        {
            if (err != null)
            {
                if (_EventList != null)
                {
                    _EventList.ShowLoading(false);
                    _EventList.ShowEmptyMessage(true);
                }
                return;
            }

            if (_EventList != null)
            {
                _EventList.ShowLoading(false);

                if (res == null || res.Count <= 0)
                {
                    _EventList.ShowEmptyMessage(true);
                }
                else
                {
                    _EventList.ShowEmptyMessage(false);
                    _EventList.Init(res, OnEventSelected, OnEventExpired);
                }
            }
        }

        /// <summary>
        /// The detail view receives OnBackFromEventView as its exit path, so it returns to this
        /// window without knowing about the list.
        /// </summary>
        private void OnEventSelected(LiveOpsEvent liveEvent)
        {
            if (_EventList != null)
            {
                _EventList.gameObject.SetActive(false);
            }
            if (_EventView != null)
            {
                _EventView.gameObject.SetActive(true);
                _EventView.Init(liveEvent, OnBackFromEventView);
            }
        }

        private void OnBackFromEventView()
        {
            if (_EventView != null)
            {
                _EventView.gameObject.SetActive(false);
            }
            if (_EventList != null)
            {
                _EventList.gameObject.SetActive(true);
                _EventList.Refresh();
            }
        }

        private void OnEventExpired(LiveOpsEvent liveEvent)
        {
        }
    }
}
