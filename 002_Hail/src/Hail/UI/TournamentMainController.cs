/*
 * Drives the main tournament tab. On wake it reads the current tournament from TournamentManager,
 * fills the deck display from its loadout and switches between the battle and completed object
 * groups. Button handlers open the opponent search, info and prize popups, claim the end reward,
 * or quit after a confirmation alert. Claim and quit finish by running the callback given to Init.
 * While enabled, the tab listens for two game events: menu fade-in replays the idle effect, and
 * the tournament timer ending re-runs the state toggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class TournamentMainController : UIMonoBehaviour
    {
        [SerializeField] private PlayerDeckDisplayController _DeckController;
        [SerializeField] private List<GameObject>           _BattleStateObjects;
        [SerializeField] private List<GameObject>           _CompletedStateObjects;
        [SerializeField] private UIFXController             _IdleFx;
        [SerializeField] private GameObject                 _MaxWinFx;

        /// <summary>
        /// Current tournament, set in Awake from the manager and replaced by the server result
        /// after a quit. It stays null when Awake finds no tournament. The claim, quit, info, prize
        /// and refresh paths all read it.
        /// </summary>
        private Tournament _tournament;
        /// <summary>
        /// Owner callback stored by Init. It runs after the reward reveal closes and after a
        /// successful quit, and is skipped when null.
        /// </summary>
        private Action     _onComplete;

        private void Awake()
        {
            // With no manager or no tournament, Awake returns before the deck and state are set,
            // so _tournament stays null.
            if (TournamentManager.Instance == null || TournamentManager.Instance.Tournament == null)
            {
                return;
            }
            
            _tournament = TournamentManager.Instance.Tournament;
            
            // The deck is set up only once here; after OnClickQuit the tab rebuilds the screen.
            SetUpDeck();
            SetUpState();
        }
        
        private void OnEnable()
        {
            // Each registration here is matched by an unregistration in OnDisable, so a disabled
            // tab neither replays the effect nor re-toggles its state.
            GameEventsManager.Instance.RegisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", this.PlayIdleFx);
            GameEventsManager.Instance.RegisterListener("ON_CURRENT_TOURNAMENT_TIMER_ENDED", Refresh);

            // The cast expects the current mode data to be a HailMenuMode.Config. When the hub is
            // on the Rankings screen, the idle effect is not played here and is left to the
            // fade-in event listener.
            var modeData = (HailMenuMode.Config)GameModeManager.Instance.CurrentModeData;
            if (modeData != null && modeData.HubScreen != MainHubController.HubScreens.Rankings)
            {
                PlayIdleFx();
            }
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", this.PlayIdleFx);
            GameEventsManager.Instance.UnregisterListener("ON_CURRENT_TOURNAMENT_TIMER_ENDED", Refresh);
        }
        
        /// <summary>
        /// Plays the idle effect only if one is assigned. It is called directly on enable and from
        /// the fade-in event.
        /// </summary>
        private void PlayIdleFx()
        {
            if (_IdleFx != null)
            {
                _IdleFx.PlayEC();
            }
        }

        /// <summary>
        /// Only stores the callback. Nothing reads it until a claim or quit completes.
        /// </summary>
        public void Init(Action onComplete)
        {
            _onComplete = onComplete;
        }

        /// <summary>
        /// Opens the opponent search popup. When a match response arrives, it is passed to the Hail
        /// menu mode's load call with Rankings as the hub screen argument. The cancel callback does
        /// nothing.
        /// </summary>
        public void OnClickBattle()
        {
            var searchController = WindowsManager.Open<SearchOpponentController>("Hail/10.0_Tournament/10.3_SearchForOpponents", UILayer.POPUP);
            
            searchController.Init(null, null,
                (response) =>
                {
                    var modeController = GameModeManager.Instance.GameModeObject.GetComponent<HailMenuMode>();
                    modeController.LoadIntoHailGameMode(response, MainHubController.HubScreens.Rankings);
                },
                () =>
                {
                }, true);
        }

        public void OnClickClaim()
        {
            // Claiming is allowed only once the run is completed; on an active run the click is
            // ignored.
            if (!_tournament.Completed)
            {
                return;
            }
            
            // The win count and localized name are captured before the request and later copied
            // into the reveal config.
            int    tournamentWins = _tournament.Wins;
            string tournamentName = LocalizationProvider.Localize(_tournament.GetData().NameLocId);
            
            WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
            TournamentManager.Instance.ClaimReward((err, response) =>
            {
                // The loading overlay is hidden before any check. A failed claim, or a response
                // without drops, just closes it: no reveal opens and _onComplete is not called.
                WindowsManager.HideLoading(LoadingViewType.SERVER);
                
                if (err != null || response == null || response.DropWrapper == null || response.DropWrapper.Drops == null)
                {
                    return;
                }

                // Each server drop becomes one treasure entry in server order, and the reveal is
                // told to sort them.
                List<TreasureRevealController.TreasureConfig> treasureConfigsList = new List<TreasureRevealController.TreasureConfig>();
                for (int i = 0; i < response.DropWrapper.Drops.Count; ++i)
                {
                    var treasureConfig = new TreasureRevealController.TreasureConfig(response.DropWrapper.Drops[i]);
                    treasureConfigsList.Add(treasureConfig);
                }

                var config = new TreasureRevealController.TreasureRevealConfig();
                config.Treasures       = treasureConfigsList;
                config.SortTreasures = true;
                config.ChestId = "tournament";
                config.TournamentWins = tournamentWins;
                config.TournamentName = tournamentName;
                // The owner callback runs only when the player finishes the reveal, not when the
                // server responds.
                config.OnComplete = () =>
                {
                    if (_onComplete != null)
                    {
                        _onComplete();
                    }
                };

                var controller = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP);
                controller.Init(config);
            });
        }
        
        public void OnClickInfo()
        {
            var controller = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo", UILayer.POPUP);
            controller.Init(_tournament.ActiveTournamentId, _tournament.GetData().NameLocId);
        }

        public void OnClickPrizes()
        {
            var controller = WindowsManager.Open<TournamentPrizesController>("Hail/10.0_Tournament/10.2.2_Prizes", UILayer.POPUP);
            controller.Init(_tournament.GetData());
        }

        /// <summary>
        /// Hides the max-win effect when the tab is left. SetUpState turns it back on for a
        /// completed run at or above max wins.
        /// </summary>
        public void OnTabWillBecomeInactive()
        {
            if (_MaxWinFx != null)
            {
                _MaxWinFx.SetActive(false);
            }
        }

        /// <summary>
        /// Re-runs only the state toggle and does not rebuild the deck. It is bound to the
        /// timer-ended event.
        /// </summary>
        public void Refresh()
        {
            SetUpState();
        }

        public void OnClickQuit()
        {
            // A completed run cannot be quit; only OnClickClaim acts on it.
            if (_tournament.Completed)
            {
                return;
            }
            
            // The quit request is sent only when the alert's confirm button fires this action.
            Action onConfirm = () =>
            {
                WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);

                TournamentManager.Instance.QuitTournament((err, tournament) =>
                {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);

                    // On error, the current tournament and the screen stay as they were, and
                    // _onComplete is not called.
                    if (err != null)
                    {
                        return;
                    }

                    // The server returns the replacement tournament, which drives the state toggle
                    // that follows; the tab then rebuilds from it (the list once no run is active).
                    _tournament = tournament;
                    SetUpState();
                    if (_onComplete != null)
                    {
                        _onComplete();
                    }
                });
            };
            
            Alert.Show(new Alert.Config()
            {
                Title         = LocalizationManager.Instance.Localize("ID_TOURNAMENT_RESET_TITLE"),
                Message       = LocalizationManager.Instance.Localize("ID_TOURNAMENT_RESET_TEXT"),
                UILayer       = UILayer.POPUP,
                ButtonInfo    = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_CONFIRM") },
                WindowActions = new List<Action>() { onConfirm }
            });
        }

        /// <summary>
        /// Fills the deck display from the tournament loadout without filtering.
        /// </summary>
        private void SetUpDeck()
        {
            _DeckController.InitUnfiltered(_tournament.Loadout);
        }

        /// <summary>
        /// Switches the two object groups as a pair: a completed run shows the completed set and
        /// hides the battle set, and an active run does the reverse. The max-win effect is updated
        /// only in the completed branch. For example, Wins 12 with MaxWins 12 turns it on and Wins
        /// 9 turns it off; in the battle branch it keeps its last state.
        /// </summary>
        private void SetUpState()
        {
            if (_tournament.Completed)
            {
                for (int i = 0; i < _BattleStateObjects.Count; ++i)
                {
                    _BattleStateObjects[i].SetActive(false);
                }

                for (int i = 0; i < _CompletedStateObjects.Count; ++i)
                {
                    _CompletedStateObjects[i].SetActive(true);
                }

                if (_MaxWinFx != null)
                {
                    _MaxWinFx.SetActive(_tournament.Wins >= _tournament.GetData().MaxWins);
                }
            }
            else
            {
                for (int i = 0; i < _BattleStateObjects.Count; ++i)
                {
                    _BattleStateObjects[i].SetActive(true);
                }

                for (int i = 0; i < _CompletedStateObjects.Count; ++i)
                {
                    _CompletedStateObjects[i].SetActive(false);
                }
            }
        }
        
    }
}
