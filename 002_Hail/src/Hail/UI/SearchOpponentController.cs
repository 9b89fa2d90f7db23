/*
 * Runs the matchmaking wait window. Init shows the league and tier icons, picks tips, reads the
 * maximum wait from game-data constants, gathers either the tournament cards or the equipped
 * cards, and sends a match request. When the request-info callback fires, it may show an estimated
 * wait and starts a timer coroutine; if the timer runs out, an alert is shown and the search is
 * cancelled. The result callback stops all coroutines, then passes the response on or cancels on
 * error. Cancelling is guarded by a flag, and every close path ends in CleanUpAndClose, which
 * invokes the cancel callback, restores level music and closes the window.
 */
using BELNEZA.Client.Gamedata;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using BELNEZA.Client;
using System.Collections.Generic;
using Keystone.UI.Elements;
using Keystone.URAdapters;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.SAA;
using BELNEZA.Keystone.UI.BottomBar;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class SearchOpponentController : WindowController
    {
        [SerializeField]
        private Image _LeagueIcon;
        [SerializeField]
        private Image _TierIcon;
        [SerializeField]
        private TextMeshProUGUI _TipText;
        [SerializeField]
        private TextMeshProUGUI _WaitTime;
        [SerializeField]
        private TextMeshProUGUI _CancelText;

        /// <summary>
        /// Number of tips chosen per search; SetupTips sizes _tips to this.
        /// </summary>
        private int _tipsAmount = 3;
        private string[] _tips;
        private int _currentTip;

        private Action<HailMatchFoundResponse> _onMatchFound;
        private Action _onCancel;
        private bool _isTournament;
        private bool _cancelling;
        private int _cancelErrorCount;
        /// <summary>
        /// Only a starting value; Init always overwrites it from the game-data constants.
        /// </summary>
        private int _maxWaitSeconds = 30;

        public void Init(PvpLeagueData leagueData, SeasonTiersData tierData, Action<HailMatchFoundResponse> onMatchFound, Action onCancel, bool isTournament = false)
        {
            AudioManager.Instance.PlayMusic("AudioEvent_menu_findmatch.prefab");

            _onMatchFound = onMatchFound;
            _onCancel = onCancel;
            _isTournament = isTournament;

            if (_LeagueIcon != null)
            {
                _LeagueIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + leagueData.Id);
            }

            if (_TierIcon != null)
            {
                if (tierData != null)
                {
                    _TierIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + tierData.Id);
                    _TierIcon.gameObject.SetActive(true);
                }
                else
                {
                    _TierIcon.gameObject.SetActive(false);
                }
            }

            SetupTips();

            if (_WaitTime != null && _WaitTime.gameObject != null)
            {
                _WaitTime.gameObject.SetActive(false);
            }

            if (_CancelText != null)
            {
                _CancelText.text = LocalizationProvider.Localize("ID_BUTTON_CANCEL");
            }

            // Tournament and regular searches read different constants, with fallbacks of 50 and
            // 30 seconds.
            if (isTournament)
                _maxWaitSeconds = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("match_making_tournament_wait_seconds", 50);
            else
                _maxWaitSeconds = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("match_making_regular_wait_seconds", 30);

            var towerCards = new List<UserCard>();
            var abilityCards = new List<UserCard>();
            var cards = new List<UserCard>();
            // Stays empty for regular searches and is passed as the last argument of
            // SendMatchRequest.
            string tournamentId = string.Empty;

            // The tournament deck is used only when the manager and its tournament exist;
            // otherwise equipped cards are sent even if _isTournament is true.
            if (_isTournament && TournamentManager.Instance != null && TournamentManager.Instance.Tournament != null)
            {
                tournamentId = TournamentManager.Instance.Tournament.InstanceTournamentId;
                towerCards = TournamentManager.Instance.Tournament.GetTowerCards();
                abilityCards = TournamentManager.Instance.Tournament.GetSpecialCards();
                cards = TournamentManager.Instance.Tournament.GetRegularCards();
            }
            else
            {
                towerCards = CardManager.Instance.GetEquippedTowers();
                abilityCards = CardManager.Instance.GetEquippedAbilities();
                cards = CardManager.Instance.GetEquippedCards();
            }

            ClientManager.Instance.HailPVPService.SendMatchRequest((err, response) =>
            {
                // Stopping coroutines here cancels the max-wait timer, so the timeout alert cannot
                // fire after a result or error has arrived.
                StopAllCoroutines();

                if (err != null)
                {
                    // A failed request takes the normal cancel path, which also closes the window.
                    OnClickCancel();
                }
                else
                {
                    if (_onMatchFound != null)
                    {
                        _onMatchFound(response);
                    }
                }
            }, towerCards, abilityCards, cards, (requestInfo) =>
            {
                // The estimate is shown only for a positive wait_time and an existing label;
                // otherwise the label stays hidden as Init left it.
                if (requestInfo != null && requestInfo.wait_time > 0 && _WaitTime != null && _WaitTime.gameObject != null)
                {
                    _WaitTime.gameObject.SetActive(true);
                    TimeSpan t = TimeSpan.FromSeconds(requestInfo.wait_time);
                    string waitTimeText = TimeSpanExtension.GetFormattedTime(t, 2);
                    _WaitTime.text = string.Format(LocalizationProvider.Localize("ID_ESTIMATED_WAIT_TIME"), waitTimeText);
                }

                // The timeout is counted from this callback, not from Init, and it starts whether
                // or not an estimate was shown.
                StartCoroutine(MaxWaitTimerRoutine());
            }, tournamentId);
        }

        private IEnumerator MaxWaitTimerRoutine()
        {
            // Reached only if no result arrives within _maxWaitSeconds, because the result
            // callback stops this coroutine.
            yield return new WaitForSeconds(_maxWaitSeconds);

            Alert.Config alertConfig = new Alert.Config()
            {
                Title = LocalizationManager.Instance.Localize("ID_ERROR_FIND_MATCH_TITLE"),
                Message = LocalizationManager.Instance.Localize("ID_ERROR_FIND_MATCH_MESSAGE"),
                UILayer = UILayer.POPUP
            };
            Alert.Show(alertConfig);

            // After the alert, the search is cancelled through the same guarded path as the
            // button.
            OnClickCancel();
        }

        public void OnDestroy()
        {
            if (_LeagueIcon != null)
            {
                _LeagueIcon.sprite = null;
            }
        }

        private void SetupTips()
        {
            // The array always has _tipsAmount slots; if the fallback list has fewer entries, the
            // unfilled slots stay null.
            _tips = new string[_tipsAmount];

            // Candidate tips are localization entries whose ID starts with the prefix stored in
            // the tooltip_id_prefix constant.
            List<LocalizationData> tipList = GamedataProvider.Gamedata.Localization.Items.FindAll(loc => loc.ID.StartsWith(GamedataProvider.Gamedata.Constants.GetStringConstant("tooltip_id_prefix")));

            if (tipList.Count >= _tipsAmount)
            {
                for (int i = 0; i < _tips.Length; i++)
                {
                    // Removing each picked entry prevents duplicates; with 5 candidates the picks
                    // come from 5, then 4, then 3 entries.
                    int randomId = UnityEngine.Random.Range(0, tipList.Count);
                    _tips[i] = LocalizationProvider.Localize(tipList[randomId].ID);
                    tipList.RemoveAt(randomId);
                }
            }
            else
            {
                // Used only when fewer than _tipsAmount prefixed entries exist; the loop stops
                // early if this list runs out.
                List<LocalizationData> loadingTips = GamedataProvider.Gamedata.Localization.Items.FindAll(loc => loc.ID.StartsWith(GamedataProvider.Gamedata.Constants.GetNormalBattleLoadingTooltip()));

                for (int i = 0; i < _tips.Length && loadingTips.Count > 0; i++)
                {
                    int randomId = UnityEngine.Random.Range(0, loadingTips.Count);
                    _tips[i] = LocalizationProvider.Localize(loadingTips[randomId].ID);
                    loadingTips.RemoveAt(randomId);
                }
            }

            UpdateTip();
        }

        public void NextTip()
        {
            // Wraps forward; with 3 tips, index 2 goes to 0.
            if (_currentTip + 1 >= _tips.Length)
            {
                _currentTip = 0;
            }
            else
            {
                _currentTip++;
            }

            UpdateTip();
        }

        public void PreviousTip()
        {
            // Wraps backward; with 3 tips, index 0 goes to 2.
            if (_currentTip - 1 < 0)
            {
                _currentTip = _tips.Length - 1;
            }
            else
            {
                _currentTip--;
            }

            UpdateTip();
        }

        private void UpdateTip()
        {
            if (_TipText != null)
            {
                _TipText.text = _tips[_currentTip];
            }   
        }

        public void OnClickCancel()
        {
            // Ignores clicks while a cancel request is pending or a delayed close is scheduled.
            if (_cancelling)
                return;

            _cancelling = true;

            if (_CancelText != null)
            {
                _CancelText.text = LocalizationProvider.Localize("ID_BUTTON_CANCELLING");
            }

            ClientManager.Instance.HailPVPService.SendMatchRequestCancel((error) => {

                _cancelling = false;

                if (error != null)
                {
                    // The value read is used as a number of seconds to wait before closing anyway.
                    int delay = GamedataProvider.Gamedata.Constants.GetIntConstant("search_opponent_cancel_error_count", 2);
                    // Set back to true so further cancel clicks are ignored during the delayed
                    // close.
                    _cancelling = true;
                    StartCoroutine(WaitForSever(delay));
                }
                else
                {
                    CleanUpAndClose();
                }

            }, _isTournament);
        }

        private IEnumerator WaitForSever(int delay)
        {
            yield return new WaitForSeconds(delay);
            // Closes even though the server never confirmed the cancel.
            CleanUpAndClose();
        }

        private void CleanUpAndClose()
        {
            // Order matters: the owner is notified first, then music is restored, the window is
            // closed, and any remaining coroutines are stopped.
            if(_onCancel!=null)
            {
                _onCancel();
            }
            AudioManager.Instance.PlayCurrentLevelMusic();
            Close();
            StopAllCoroutines();
        }
    }
}
