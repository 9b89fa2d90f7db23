/*
 * Fills a season header cell with the previous season's top players, the current season number and
 * a countdown to the season's end, and stores a click callback for its view button. The callback
 * comes from LeaderboardScrollViewController.OnClickPreviousLeaderboard through Init.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class LeaderboardSeasonHeaderCell : ScrollViewCell
    {
        [SerializeField]
        private TextMeshProUGUI _CurrentSeason;
        [SerializeField]
        private TimerWidgetController _Countdown;
        /// <summary>
        /// Fixed set of display slots; Init fills one slot per entry, up to the number of slots.
        /// </summary>
        [SerializeField]
        private List<NameValueViewController> _TopPlayerList;

        private Action _onClickView;

        public void Init(List<BELNEZA.Client.Service.UserLeaderboardInfo> top3Players, Action onClickView)
        {
            _onClickView = onClickView;

            // Loops over the slots, not the list: extra entries are ignored and slots past the
            // list's end keep their previous text. For i = 0, the name reads "1. " followed by the
            // entry's Id.
            for (int i = 0; i < _TopPlayerList.Count; i++)
            {
                if (i < top3Players.Count)
                {
                    _TopPlayerList[i].Init(
                        string.Format("{0}. {1}", i+1, top3Players[i].Id),
                        String.Format("<sprite=\"currency\" index=5>{0}", top3Players[i].Trophies)
                        );
                }
            }

            // set season number and time from server
            BELNEZA.Client.Service.PVPSeasonInfo info = BELNEZA.Client.ClientManager.Instance.GiftService.CurrentSeason;
            _CurrentSeason.Text(string.Format(LocalizationProvider.Localize("ID_GLOBAL_SEASON_NUMBER_FORMAT"), info.CurrentSeason));
            if (_Countdown != null)
            {
                // A countdown runs only while the end time is after the current UTC time; when it
                // runs out, every window on the popup layer is closed.
                if (info.EndTime > BELNEZA.Keystone.Services.ServiceLocator.Get<BELNEZA.Keystone.Services.ITimeProvider>().GetUTCTime())
                {
                    _Countdown.Init(info.EndTime, () =>
                    {
                        WindowsManager.CloseAllOnLayer(UILayer.POPUP);
                    }, "<sprite=\"currency\" index=14> {0}");
                }
                else
                {
                    // For a season that has ended, the timer's label shows the season-over text
                    // instead.
                    TMPro.TextMeshProUGUI countdownLabel = _Countdown.TimeLabel;
                    countdownLabel.Text(LocalizationProvider.Localize("ID_SEASON_OVER"));
                }
            }
        }

        public void OnClickInfo()
        {
            EventInfoPopupController popUpInfo = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo", UILayer.POPUP, false);
            popUpInfo.Init("seasons_info", LocalizationProvider.Localize("ID_SEASONS_INFO_TITLE"));
        }

        public void OnClickView()
        {
            // Forwards to the callback stored by the last Init; nothing happens before Init or
            // with a null callback.
            if (_onClickView != null)
            {
                _onClickView();
            }
        }
    }
}
