/*
 * Rankings tab that hosts one tournament screen prefab inside _View, chosen from the tournament's
 * state. On activation it first checks whether the Rankings hub screen is locked and hides the
 * content if so; otherwise it fetches the tournament from TournamentManager or rebuilds the screen
 * from the cached one. SetUpTournament destroys the current screen, then loads the tournament list
 * when there is no active id, the card choice screen when draft options are pending, and the main
 * screen otherwise. Child screens receive a callback that rebuilds from
 * TournamentManager.Instance.Tournament, and joining from the list goes through OnJoinTournament
 * before the rebuild.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using Facebook.Unity;
using Hail.UI;
using TMPro;

namespace Hail.UI
{
    public class RankingsTabController : TabViewCell
    {
        [SerializeField]
        private GameObject _Content;

        [SerializeField]
        private GameObject _View;

        [SerializeField]
        private GameObject _LoadingGroup;
        [SerializeField]
        private GameObject _NoInfoGroup;
        [SerializeField]
        private TextMeshProUGUI _TicketsAmount;

        /// <summary>
        /// Screen instance loaded by SetUpTournament and parented under _View.
        /// </summary>
        private GameObject _tournamentScreen;

        public override void OnTabWillBecomeActive()
        {
            base.OnTabWillBecomeActive();

            if (MainHubTabLockedController.IsScreenLocked(MainHubController.HubScreens.Rankings))
            {
                ToggleContentVisible(false);

                return;
            }

            ToggleContentVisible(true);

            // Because _View is deactivated when the tab goes inactive, a return to the tab takes
            // this branch; with a screen already loaded, GetTournament only asks it to refresh.
            if (!_View.activeInHierarchy || _tournamentScreen == null)
            {
                _View.SetActive(true);
                GetTournament();
            }
            else
            {
                // View already visible with a screen: rebuilt from the cached tournament without a
                // request.
                SetUpTournament();
            }
        }

        public override void OnTabWillBecomeInactive()
        {
            base.OnTabWillBecomeInactive();

            // Lets the hosted main screen react before the view is hidden.
            if (_tournamentScreen != null)
            {
                TournamentMainController _TournamentScreen = _tournamentScreen.GetComponent<TournamentMainController>();
                if (_TournamentScreen != null)
                {
                    _TournamentScreen.OnTabWillBecomeInactive();
                }
            }

            _View.SetActive(false);
        }

        public override void OnTabDidBecomeInactive()
        {
            base.OnTabDidBecomeInactive();
            _View.SetActive(false);
        }

        private void ToggleContentVisible(bool visible)
        {
            if (_Content != null && _Content.activeSelf != visible)
            {
                _Content.SetActive(visible);
            }
        }

        public void PlayIntro(Action onComplete)
        {
            // Plays the results animation when the current screen has a TournamentInfoController
            // and hands onComplete to it; otherwise calls onComplete at once.
            if (_tournamentScreen != null)
            {
                TournamentInfoController _TournamentInfo = _tournamentScreen.GetComponent<TournamentInfoController>();
                if (_TournamentInfo != null)
                {
                    _TournamentInfo.PlayResultsAnimation(onComplete);
                    return;
                }
            }

            if (onComplete != null)
                onComplete();
        }

        #region Private Methods
        private void GetTournament()
        {
            // Only a first load, with no screen yet, sends a request; later calls refresh the
            // existing main screen.
            if (_tournamentScreen == null)
            {
                ToggleNoInfoGroup(false);
                ToggleLoadingGroup(true);

                TournamentManager.Instance.GetTournament((err, tournament) =>
                {
                    ToggleLoadingGroup(false);

                    // An error or a null tournament leaves no screen and shows the no-info group.
                    if (err != null || tournament == null)
                    {
                        ToggleNoInfoGroup(true);

                        return;
                    }

                    SetUpTournament(tournament);
                });
            }
            else
            {
                TournamentMainController _TournamentScreen = _tournamentScreen.GetComponent<TournamentMainController>();
                if (_TournamentScreen != null)
                {
                    _TournamentScreen.Refresh();
                }
            }
        }

        private void SetUpTournament(Tournament tournament)
        {
            if (_tournamentScreen != null)
            {
                // Discards the old screen before a new one is chosen; when no new prefab is loaded
                // below, the field is not reassigned.
                Destroy(_tournamentScreen);
            }

            // An empty active tournament id leads to the list of available tournaments, or to the
            // no-info group when none are available.
            if (string.IsNullOrEmpty(tournament.ActiveTournamentId))
            {
                List<TournamentConfig> tournamentList = TournamentManager.Instance.GetAvailableTournaments();
                if (tournamentList != null && tournamentList.Count > 0)
                {
                    _tournamentScreen = UIPrefabsManager.Load("Hail/10.0_Tournament/10.1_TournamentsList");

                    TournamentListController _TournamentListScreen = _tournamentScreen.GetComponent<TournamentListController>();
                    if (_TournamentListScreen != null)
                    {
                        _TournamentListScreen.Init(OnJoinTournament);
                    }
                }
                else
                {
                    ToggleNoInfoGroup(true);
                }
            }
            else
            {
                if (tournament.Completed)
                {
                    _tournamentScreen = UIPrefabsManager.Load("Hail/10.0_Tournament/10.2_TournamentsMain");

                    TournamentMainController _TournamentScreen = _tournamentScreen.GetComponent<TournamentMainController>();
                    if (_TournamentScreen != null)
                    {
                        _TournamentScreen.Init(SetUpTournament);
                    }
                }
                else
                {
                    // Pending draft card options take precedence over the main screen.
                    if (tournament.DraftCardOptions != null && tournament.DraftCardOptions.Count > 0)
                    {
                        _tournamentScreen = UIPrefabsManager.Load("Hail/10.0_Tournament/10.2_ChooseCard");

                        TournamentCardSelectController _TournamentScreen = _tournamentScreen.GetComponent<TournamentCardSelectController>();
                        if (_TournamentScreen != null)
                        {
                            _TournamentScreen.Init(SetUpTournament);
                        }
                    }
                    else
                    {
                        _tournamentScreen = UIPrefabsManager.Load("Hail/10.0_Tournament/10.2_TournamentsMain");

                        TournamentMainController _TournamentScreen = _tournamentScreen.GetComponent<TournamentMainController>();
                        if (_TournamentScreen != null)
                        {
                            _TournamentScreen.Init(SetUpTournament);
                        }
                    }
                }
            }

            if (_tournamentScreen != null)
            {
                // Passing false keeps the prefab's local layout rather than its world position
                // under the new parent.
                _tournamentScreen.transform.SetParent(_View.transform, false);
            }
        }

        private void ToggleLoadingGroup(bool on)
        {
            if (_LoadingGroup != null)
            {
                _LoadingGroup.SetActive(on);
            }
        }

        private void ToggleNoInfoGroup(bool on)
        {
            if (_NoInfoGroup != null)
            {
                _NoInfoGroup.SetActive(on);
            }

            // Read on every call, but the ticket text is written only when the group is shown; for
            // example, 3 tokens put the currency sprite followed by 3 into the localized format.
            int tokenCount = TournamentManager.GetDraftEntryTokensCount();
            if (on && _TicketsAmount != null)
            {
                _TicketsAmount.text = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_ENTRIES_OWNED_FORMAT"), "<sprite=\"currency\" index=4>" + (tokenCount));
            }
        }

        private void OnJoinTournament(TournamentJoinConfig config)
        {
            // The server loading view is hidden again in the callback on both success and failure.
            WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);

            TournamentManager.Instance.JoinTournament(config.TournamentId, config.UseFreeTokens, (err, tournament) =>
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                // On failure the current screen is left as it is.
                if (err != null || tournament == null)
                {
                    return;
                }

                SetUpTournament(tournament);
            });
        }

        /// <summary>
        /// Passed to child screens as their callback; rebuilds from the tournament
        /// TournamentManager holds at that moment.
        /// </summary>
        private void SetUpTournament()
        {
            SetUpTournament(TournamentManager.Instance.Tournament);
        }
        #endregion
    }
}
