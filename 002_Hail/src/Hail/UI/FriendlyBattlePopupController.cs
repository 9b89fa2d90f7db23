/*
 * Drives a popup where the player sets up a friendly battle: a message, a stage picked from PvP
 * leagues up to the player's own, and a deck picked through a toggle group. Awake fills in a
 * localized default message and builds the stage selectors. Init must then be called to store the
 * confirm callback and to start the toggle group on the currently selected deck. Toggle picks come
 * back through the delegate methods, which call ShowDeck to refresh the preview, record
 * _selectedDeck and set the deck name. OnClickFight packs the choices into a Config, passes it to
 * the callback if one was set, and closes the window.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Api;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class FriendlyBattlePopupController : WindowController, BELNEZA.Keystone.UI.IButtonBaseToggleGroupDelegate
    {
		[SerializeField] private BELNEZA.Keystone.UI.TextInputController _BattleMessage;
        [SerializeField] private ArrowListSelectorController _StageNameSelector;
        [SerializeField] private ArrowListSelectorController _StageNumberSelector;

        [SerializeField] private PulseTextController _DeckNameText;
        [SerializeField] private BELNEZA.Keystone.UI.ButtonBaseToggleGroup _DeckToggleGroup;

        [SerializeField] private PlayerDeckDisplayController _PlayerDeckDisplay;

        private Action<Config> _onConfirm;
        private List<CanvasGroup> _cardsCanvasGroups = new List<CanvasGroup>();

        /// <summary>
        /// -1 means no deck has been shown yet. OnButtonSelected uses this to skip the animation
        /// for the first deck, and a Fight click before any pick sends -1.
        /// </summary>
        private int _selectedDeck = -1;

        /// <summary>
        /// Filled in the same order as the stage name selector's entries, so a selector index maps
        /// straight to a level ID.
        /// </summary>
        private List<string> _levelIds = new List<string>();

        #region Unity
        private void Awake()
        {
			_BattleMessage.SetCurrentText(LocalizationProvider.Localize("ID_FRIENDLY_BATTLE_DEFAULT_MESSAGE"));
            SetUpStageSelector();
        }
        #endregion

        public void Init(Action<Config> onConfirm)
        {
            _onConfirm = onConfirm;
            _DeckToggleGroup.Init(this, CardManager.Instance.SelectedDeck.ID);
        }

        public void OnClickFight()
        {
            if (_onConfirm != null)
            {
                string levelId = string.Empty;

                int selectedIndex = _StageNameSelector.GetCurrentIndex();
                // An index past the list falls back to a random PvP level. For example, if no
                // league qualified, the list is empty and index 0 takes the fallback.
                if (selectedIndex < _levelIds.Count)
                {
                    levelId = _levelIds[selectedIndex];
                }
                else
                {
                    levelId = BELNEZA.Client.GamedataManager.Instance.Gamedata.PvpLeaguesData.GetRandomLevelID();
                }

                Config config = new Config();
				config.Message = _BattleMessage.GetCurrentText();
                // The deck sent is _selectedDeck, the deck chosen with the preview
                // toggles.
                config.SelectedDeck = _selectedDeck;
                config.LevelId = levelId;
                _onConfirm(config);
            }

            // Runs whether or not a callback was set, so the popup always closes on Fight.
            Close();
        }

        public void OnClickInfo()
        {
        }

        private void SetUpStageSelector()
        {
            // get the current player's league number
            int playerLeagueNum = (int)ClientManager.Instance.UserStat.League;

            // the stage selector should only allow you to pick PVP stages from leagues that the player is in or has played in the past
            List<BELNEZA.Client.Gamedata.PvpLeagueData> gamedataPvpLeagues = GamedataManager.Instance.Gamedata.PvpLeaguesData.Items;
            List<string> leagueNames = new List<string>();
            List<string> leagueNumbers = new List<string>();

            string startingName = "";
            string startingNum = "";

            for (int i = 0; i < gamedataPvpLeagues.Count; i++)
            {
                var league = gamedataPvpLeagues[i];
                // Leagues above the player's league are skipped. For example, with the player in
                // league 3 and leagues 1 to 5 in the data, entries 1, 2 and 3 are added and the
                // selector starts on 3.
                if (league.Number > playerLeagueNum)
                {
                    continue;
                }

                string name = LocalizationProvider.Localize(league.LocId);
                string number = string.Format(LocalizationProvider.Localize("ID_GLOBAL_LEAGUE_FORMAT"), league.Number);

                leagueNames.Add(name);
                leagueNumbers.Add(number);

                _levelIds.Add(league.LevelId);

                // If no league number equals the player's league, the starting strings stay empty.
                if (league.Number == playerLeagueNum)
                {
                    startingName = name;
                    startingNum = number;
                }
            }

            _StageNameSelector.Init(leagueNames, startingName);
            // The number selector gets a list parallel to the name list, but OnClickFight reads
            // only the name selector's index.
            _StageNumberSelector.Init(leagueNumbers, startingNum);
        }

        private void ShowDeck(int deckID, bool animate = true)
        {
            _selectedDeck = deckID;

            if (_PlayerDeckDisplay != null)
            {
                _PlayerDeckDisplay.Init(CardManager.Instance.GetEquippedCardsForDeck(_selectedDeck), CardManager.Instance.GetEquippedTowersForDeck(_selectedDeck),
                                        CardManager.Instance.GetEquippedAbilitiesForDeck(_selectedDeck), string.Empty);

                // Canvas groups are added only on the first ShowDeck call. Later calls reuse them,
                // so no extra components are stacked on the cards.
                if (_cardsCanvasGroups.Count <= 0)
                {
                    if (_PlayerDeckDisplay != null)
                    {
                        for (int i = 0; i < _PlayerDeckDisplay.Cards.Count; ++i)
                        {
                            _cardsCanvasGroups.Add(_PlayerDeckDisplay.Cards[i].gameObject.AddComponent<CanvasGroup>());
                        }

                        // The list is reordered so each half runs backwards. With 8 cards,
                        // halfCount is 4 and the order becomes 3,2,1,0,7,6,5,4. With 7 cards,
                        // halfCount is 4 and the last 3 are reversed on their own.
                        int halfCount = Mathf.CeilToInt(_cardsCanvasGroups.Count * 0.5f);

                        _cardsCanvasGroups.Reverse(0, halfCount);
                        _cardsCanvasGroups.Reverse(halfCount, _cardsCanvasGroups.Count - halfCount);
                    }
                }

                if (animate)
                {
                    PlayChangeDeckAnim();
                }
            }

            // Runs even when there is no deck display, so the name still updates.
            SetDeckName(CardManager.Instance.GetDeckById(_selectedDeck).Name, animate);
        }

        private void PlayChangeDeckAnim()
        {
            for (int i = 0; i < _cardsCanvasGroups.Count; ++i)
            {
                CanvasGroup canvasGroup = _cardsCanvasGroups[i];
                if (canvasGroup != null)
                {
                    // Stops any fade still running on this card, so a quick second deck change
                    // starts again from alpha 0.
                    LeanTween.cancel(canvasGroup.gameObject);

                    canvasGroup.alpha = 0.0f;

                    int firstRowEnd = (int)(_cardsCanvasGroups.Count * 0.5f);
                    // The first row fades in from 0s in 0.1s steps, and the second row starts 0.1s
                    // later. With 8 groups, firstRowEnd is 4, so the delays are 0, 0.1, 0.2, 0.3,
                    // then 0.1, 0.2, 0.3, 0.4.
                    float delay = i < firstRowEnd ? i * 0.1f : (i - firstRowEnd) * 0.1f + 0.1f;
                    LeanTween.alphaCanvas(canvasGroup, 1.0f, 0.1f).setDelay(delay);
                }
            }
        }

        private void SetDeckName(string name, bool animate = true)
        {
            if (_DeckNameText != null)
            {
                if (string.IsNullOrEmpty(name))
                {
                    // An unnamed deck gets the localized default name with a 1-based number, so
                    // deck 0 shows as 1.
                    name = string.Format(LocalizationProvider.Localize("ID_GLOBAL_DEFAULT_DECK_NAME"), _selectedDeck + 1);
                }
                _DeckNameText.SetText(name, animate);
            }
        }

        #region IButtonBaseToggleGroupDelegate
        public bool ValidateSelection(int index, BELNEZA.Keystone.UI.ButtonBaseController button)
        {
            // Rejects picking the deck that is already shown.
            return index != _selectedDeck;
        }

        public void OnButtonSelected(int index, BELNEZA.Keystone.UI.ButtonBaseController button)
        {
            if (index == _selectedDeck)
                return;

            // Animates only when a deck was shown before, so the first preview appears without a
            // fade.
            ShowDeck(index, _selectedDeck != -1);
        }
        #endregion

        #region Structs
        /// <summary>
        /// The data handed to the confirm callback from Init.
        /// </summary>
        public class Config
        {
            public string Message;
            public string LevelId;
            public int SelectedDeck;
        }
        #endregion
    }
}
