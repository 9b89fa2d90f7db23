/*
 * Runs the draft screen. It shows the current tournament's card options, sends the player's pick
 * to TournamentManager, and refreshes the deck display and the options. A pick sets two flags: one
 * is cleared by the server response, the other by the card's selected animation. Options are
 * rebuilt only when both are clear, whichever finishes last. Card controllers are pooled and
 * reused across rounds. onComplete fires once the tournament is completed or the loadout reaches
 * the total card count.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.Client.Consumables;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Hail.UI
{
    public class TournamentCardSelectController : UIMonoBehaviour
    {
        [SerializeField] private Transform _CardContainer;
        [SerializeField] private PlayerDeckDisplayController _DeckController;
        [SerializeField] private TextMeshProUGUI _CardsLeftText;

        private Action _onComplete;
        private List<TournamentCardController> _cardControllers = new List<TournamentCardController>();
        private bool _callingSelectCard = false;
        private bool _waitingForSelectCardAnim = false;

        /// <summary>
        /// Replaced in Init by the "draft_cards_total_count" constant, which also falls back to 10.
        /// </summary>
        private int _totalCards = 10;

        /// <summary>
        /// With no tournament or no draft options, Init returns before storing onComplete, so that
        /// callback never fires.
        /// </summary>
        public void Init(Action onComplete)
        {
            if (TournamentManager.Instance == null || TournamentManager.Instance.Tournament == null)
            {
                return;
            }

            Tournament tournament = TournamentManager.Instance.Tournament;
            if (tournament.DraftCardOptions == null || tournament.DraftCardOptions.Count <= 0)
            {
                return;
            }

            _totalCards = GamedataProvider.Gamedata.Constants.GetIntConstant("draft_cards_total_count", 10);

            _onComplete = onComplete;

            SetUpCardOptions(tournament);
            SetUpCurrentDeck(tournament);
        }

        /// <summary>
        /// The pool only grows. With 3 controllers and 2 options, the third is hidden. With 2
        /// controllers and 3 options, one more is loaded.
        /// </summary>
        private void SetUpCardOptions(Tournament tournament)
        {
            if (tournament.Completed)
            {
                if (_onComplete != null)
                {
                    _onComplete();
                }
                return;
            }

            // With a total of 10 and a loadout of 10 cards, this reports completion and builds no
            // options.
            if (tournament.Loadout != null && tournament.Loadout.Count >= _totalCards)
            {
                if (_onComplete != null)
                {
                    _onComplete();
                }
                return;
            }

            int count = _cardControllers.Count;
            for (int i = count; i < tournament.DraftCardOptions.Count; ++i)
            {
                TournamentCardController card = UIPrefabsManager.Load<TournamentCardController>("Hail/10.0_Tournament/DraftCardContainer");
                card.transform.SetParent(_CardContainer, false);
                _cardControllers.Add(card);
            }

            for (int i = 0; i < _cardControllers.Count; ++i)
            {
                if (i < tournament.DraftCardOptions.Count)
                {
                    _cardControllers[i].gameObject.SetActive(true);
                }
                else
                {
                    _cardControllers[i].gameObject.SetActive(false);
                    continue;
                }

                _cardControllers[i].Init(tournament.DraftCardOptions[i], OnCardSelected, OnCardSelectedAnimComplete);
            }
        }

        private void SetUpCurrentDeck(Tournament tournament)
        {
            // An empty loadout shows an empty draft deck. Otherwise the last loadout entry is
            // passed as the newest pick, together with the whole loadout.
            if (tournament.Loadout == null ||
                tournament.Loadout.Count <= 0)
            {
                _DeckController.InitForDraft(_totalCards);
            }
            else
            {
                _DeckController.InitDraftCard(tournament.Loadout[tournament.Loadout.Count - 1], tournament.Loadout, _totalCards);
            }
            if (_CardsLeftText != null)
            {
                int totalSelectedCards = 0;
                if (tournament.Loadout != null)
                {
                    totalSelectedCards = tournament.Loadout.Count;
                }

                // Clamped at zero, so a loadout of 12 against a total of 10 shows 0 instead of -2.
                int cardsLeft = _totalCards - totalSelectedCards;
                if (cardsLeft < 0)
                {
                    cardsLeft = 0;
                }

                _CardsLeftText.text = string.Format(LocalizationProvider.Localize("ID_DRAFT_CARDS_REMAINING"), cardsLeft);
            }
        }

        /// <summary>
        /// Two overlays are shown: the invisible one lasts until the animation completes, and the
        /// server one until the response arrives.
        /// </summary>
        private void OnCardSelected(string card)
        {
            if (_callingSelectCard)
            {
                return;
            }

            _waitingForSelectCardAnim = true;
            WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true);

            _callingSelectCard = true;
            WindowsManager.ShowLoading(LoadingViewType.SERVER, true);
            // The server flag is cleared and completion is attempted before the error check. On
            // error the options are still rebuilt once the animation has finished, but the deck is
            // not refreshed.
            TournamentManager.Instance.DraftCard(card, (ResponseError err, Tournament tournament) =>
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);
                _callingSelectCard = false;
                OnCardSelectionComplete();

                if (err != null)
                {
                    return;
                }

                SetUpCurrentDeck(tournament);
            });
        }

        private void OnCardSelectedAnimComplete()
        {
            _waitingForSelectCardAnim = false;
            WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
            OnCardSelectionComplete();
        }

        /// <summary>
        /// Only the second of the two events gets past this guard. If the animation ends first, it
        /// returns here, and the server response triggers the rebuild.
        /// </summary>
        private void OnCardSelectionComplete()
        {
            if (_callingSelectCard || _waitingForSelectCardAnim)
            {
                return;
            }

            // Reads the manager's current tournament, not the one passed to the response callback.
            SetUpCardOptions(TournamentManager.Instance.Tournament);
        }
    }
}
