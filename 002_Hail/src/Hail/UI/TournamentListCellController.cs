/*
 * Draws one row of the tournament list: name, icons, top prize, entry fee and a countdown, and
 * opens the matching popup when the row is clicked. Init stores the row's gamedata and schedule
 * config together with the join callback. RefreshTimer then follows the schedule through three
 * phases: not started, running and ended. Each countdown calls RefreshTimer again when it expires,
 * so the row moves on to the next phase by itself.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using Hail.UI;
using BELNEZA.Keystone;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using UI;

namespace Hail.UI
{
    public class TournamentListCellController : UIMonoBehaviour
    {
        /// <summary>
        /// Pairs a tournament's gamedata row with its schedule config; the list builds one per
        /// available tournament.
        /// </summary>
        public class TournamentListCellConfig
        {
            public TournamentData Tournament;
            public TournamentConfig TournamentConfig;
        }

        [SerializeField] private ButtonBaseController _Button;

        [SerializeField] private TextMeshProUGUI _Name;
        [SerializeField] private Image _Icon;
        [SerializeField] private Image _BgIcon;

        [SerializeField] private TextMeshProUGUI _TopPrizeCurrency;
        [SerializeField] private TextMeshProUGUI _TopPrizeCards;

        [SerializeField] private TextMeshProUGUI _EntryFee;
        [SerializeField] private TimerWidgetController _Timer;

        private TournamentListCellConfig _tournamentConfig;
        private Action<TournamentJoinConfig> _onJoin;

        /// <summary>
        /// Reapplies time-dependent state when a row becomes active again. Before Init has run,
        /// both calls find no config and do nothing.
        /// </summary>
        private void OnEnable()
        {
            SetUpEntryFee();
            RefreshTimer();
        }

        /// <summary>
        /// A config without a Tournament row is ignored and leaves the previous state in place,
        /// including any earlier config.
        /// </summary>
        public void Init(TournamentListCellConfig config, Action<TournamentJoinConfig> onJoin)
        {
            if (config.Tournament == null)
            {
                return;
            }

            _tournamentConfig = config;
            _onJoin = onJoin;
            
            if (_Name != null)
            {
                _Name.text = LocalizationProvider.Localize(_tournamentConfig.Tournament.NameLocId);
            }

            if (_Icon != null)
            {
                _Icon.sprite = UIPrefabsManager.LoadSprite(String.Format("Hail/CommonIcons/Tournaments/{0}", _tournamentConfig.Tournament.Icon));
            }

            if (_BgIcon != null)
            {
                if (!string.IsNullOrEmpty(_tournamentConfig.Tournament.BackgroundIcon))
                {
                    _BgIcon.sprite = HailSpriteManager.Instance.GetSprite(_tournamentConfig.Tournament.BackgroundIcon);
                    _BgIcon.gameObject.SetActive(true);
                }
                else
                {
                    _BgIcon.gameObject.SetActive(false);
                }
            }

            RefreshTimer();
            SetUpEntryFee();
            SetUpTopPrize();
        }

        /// <summary>
        /// Before StartTime the countdown runs to the start, then to EndTime, and after that the
        /// button is disabled and the ended text is shown. Example: opened during the upcoming
        /// phase, the first expiry switches the row to the end countdown.
        /// </summary>
        private void RefreshTimer()
        {
            if (_tournamentConfig == null || _tournamentConfig.TournamentConfig == null)
            {
                return;
            }

            double secondsSinceEpoch = ClientManager.Instance.GetUTCTime();

            if (_Timer != null)
            {
                if (_tournamentConfig.TournamentConfig.StartTime > secondsSinceEpoch)
                {
                    SetButtonState(ButtonState.ACTIVE);
                    _Timer.Init(_tournamentConfig.TournamentConfig.StartTime, () =>
                    {
                        RefreshTimer();
                    },
                    LocalizationProvider.Localize("ID_TOURNAMENT_TIMER_STARTS_IN_FORMAT"));
                }
                else if (_tournamentConfig.TournamentConfig.EndTime > secondsSinceEpoch)
                {
                    SetButtonState(ButtonState.ACTIVE);
                    _Timer.Init(_tournamentConfig.TournamentConfig.EndTime, () =>
                    {
                        RefreshTimer();
                    },
                    LocalizationProvider.Localize("ID_TOURNAMENT_TIMER_ENDS_IN_FORMAT"));
                }
                else
                {
                    SetButtonState(ButtonState.DISABLED);
                    _Timer.TimeLabel.SetText(LocalizationProvider.Localize("ID_TOURNAMENT_MAIN_HAS_ENDED"));
                }
            }
        }

        private void SetButtonState(ButtonState state)
        {
            if (_Button != null)
            {
                _Button.SetState(state);
            }
        }

        /// <summary>
        /// Before the start, a tap opens an info preview. While the tournament runs, it opens a
        /// join confirmation that gets the onJoin callback. After the end, nothing happens.
        /// </summary>
        public void OnClickCell()
        {
            double secondsSinceEpoch = ClientManager.Instance.GetUTCTime();

            // show preview or confirmation
            if (_tournamentConfig.TournamentConfig.StartTime > secondsSinceEpoch)
            {
                EventInfoPopupController popup = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo");
                popup.Init(_tournamentConfig.TournamentConfig.GamedataID, _tournamentConfig.Tournament.NameLocId);
            }
            else if (_tournamentConfig.TournamentConfig.EndTime > secondsSinceEpoch)
            {
                string path = string.Empty;

                // One-time rewards take priority over a top reward card in choosing the
                // confirmation prefab; the plain prefab is used when neither exists.
                if (_tournamentConfig.Tournament.OneTimeRewardsAtWins != null && _tournamentConfig.Tournament.OneTimeRewardsAtWins.Count > 0)
                {
                    path = "Hail/10.0_Tournament/10.1.1_TournamentConfirmOneTimeReward";
                }
                else if (!string.IsNullOrEmpty(_tournamentConfig.Tournament.TopReward))
                {
                    path = "Hail/10.0_Tournament/10.1.1_TournamentConfirmCard";
                }
                else
                {
                    path = "Hail/10.0_Tournament/10.1.1_TournamentConfirm";
                }

                TournamentConfirmController popup = WindowsManager.Open<TournamentConfirmController>(path);
                popup.Init(_tournamentConfig.Tournament, _tournamentConfig.TournamentConfig, _onJoin);
            }
        }
        
        private void SetUpEntryFee()
        {
            if (_EntryFee != null && _tournamentConfig != null)
            {
                _EntryFee.text = TournamentManager.GetEntryFeeText(_tournamentConfig.Tournament);
            }
        }

        /// <summary>
        /// The top prize is the chest for reaching MaxWins; nothing is written when no chest data
        /// exists for it.
        /// </summary>
        private void SetUpTopPrize()
        {
            ChestData prizeData = TournamentManager.GetPrizeChestData(_tournamentConfig.Tournament, _tournamentConfig.Tournament.MaxWins);
            if (prizeData == null)
            {
                return;
            }

            _TopPrizeCurrency.text = "<sprite=\"currency\" index=" + 0 + ">" + prizeData.SoftCurrency;
            _TopPrizeCards.text = "<sprite=\"currency\" index=" + 15 + ">" + prizeData.TotalCards;
        }
    }
}
