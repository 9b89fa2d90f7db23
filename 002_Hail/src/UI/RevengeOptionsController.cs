/*
 * Runs the revenge offer shown after a PvP battle, exchanging revenge messages with the opponent
 * through the PvP service. Init records whether this player won and the match ID, subscribes to
 * incoming messages and sets up the buttons. OnRevengeMessage sends request, accept/decline and
 * start messages to handlers that mostly check CurrentState before acting. The loser requests.
 * After an accept, both sides pick a deck. The loser then opens a direct battle and sends its
 * match code in a start message, and the winner joins once two start messages have arrived and a
 * code is known. Continue, a decline, game start and destruction all unsubscribe.
 */
using System.Collections;

using Hail;

using Hail.UI;

using BELNEZA.Client;

using BELNEZA.Keystone.Services;

using BELNEZA.Keystone.UI;



using UnityEngine;

using UnityEngine.UI;



using TMPro;



namespace UI

{

    public class RevengeOptionsController : MonoBehaviour

    {

        // ########## STATES ##########

        private enum State

        {

            NONE,

            /// <summary>
            /// The loser has sent a request and waits up to ten seconds for the winner's reply.
            /// </summary>
            LOSER_WAITING_RESPONSE,

            /// <summary>
            /// The winner has received a request, and the accept/decline popup is open.
            /// </summary>
            WINNER_SUBMITTING_RESPONSE,

            /// <summary>
            /// The winner has replied. Its own deck selector opens only when an accept message is
            /// then received in this state.
            /// </summary>
            WINNER_RESPONSE_SUBMITTED,

            DECK_SELECTION,

            READY_TO_FIGHT,

            TERMINAL

        }



        // ########## SERIALIZED PROPERTIES ##########



        [SerializeField]

        private GameObject RevengeButton;

        [SerializeField]

        private GameObject ContinueButton;

        [SerializeField]

        private GameObject EmoteButton;



        [SerializeField]

        private TimerWidgetController timer;



        // ########## CONSTANTS ##########



        private const string REVENGE_MESSAGE_REQUEST = "REQUEST_REVENGE";

        /// <summary>
        /// These strings must match what the other client sends, since OnRevengeMessage switches on
        /// them exactly.
        /// </summary>
        private const string REVENGE_MESSAGE_RESPONSE_ACCEPT = "RESPONSE_REVENGE_ACCEPT";

        private const string REVENGE_MESSAGE_RESPONSE_DECLINE = "RESPONSE_REVENGE_DECLINE";

        private const string REVENGE_MESSAGE_START = "START_REVENGE";



        // ########## FIELDS ##########

        private ITimeProvider _timeProvider;



        private State CurrentState;

        private string _matchId;

        /// <summary>
        /// Stays empty until a start message carrying a code arrives. The winner needs it to join
        /// the battle.
        /// </summary>
        private string _matchCode = string.Empty;



        private bool _isInitialized;

        /// <summary>
        /// Counts start messages received. OnRevengeStart stops counting at two.
        /// </summary>
        private int _playersReady;

        private bool _isWinner;

        /// <summary>
        /// Kept so OnMatchError can close the deck-selection popup.
        /// </summary>
        private BattleConfirmPopupController _confirmPopup;



        // ########## INSTANCE PROPERTIES ##########



        private ITimeProvider TimeProvider

        {

            get

            {

                if (_timeProvider == null)

                {

                    _timeProvider = ServiceLocator.Get<ITimeProvider>();

                }



                return _timeProvider;

            }

        }



        public void Init(bool isWinner)

        {

            _isWinner = isWinner;

            // Without a current match ID, subscription and button setup are skipped and
            // _isInitialized stays false, so the accept and decline handlers ignore clicks.
            if (ClientManager.Instance.HailPVPService == null ||

               ClientManager.Instance.HailPVPService.CurrentMatch == null ||

               ClientManager.Instance.HailPVPService.CurrentMatch.match_id == null)

            {

                return;

            }

            _matchId = ClientManager.Instance.HailPVPService.CurrentMatch.match_id;



            SubscribeToRevengeMessages();

            ConfigureDefaultState();



            _isInitialized = true;

        }



        private void ConfigureDefaultState()

        {

            // Both buttons start disabled. The loser gets an active revenge button at once. For
            // either role, Continue becomes active after three seconds only if no revenge exchange
            // has started by then.
            RevengeButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);

            ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);



            if (!_isWinner)

            {

                RevengeButton.SetActive(true);

                RevengeButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);



                DelayedAction(() =>

                {

                    if (this.CurrentState == State.NONE)

                    {

                        ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    }

                }, 3);

            }

            else if (_isWinner)

            {

                DelayedAction(() =>

                {

                    if (this.CurrentState == State.NONE)

                    {

                        ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    }

                }, 3);

            }

        }



        public void OnContinueClick()

        {

            // TERMINAL makes the request, reply and response handlers ignore anything that
            // follows, and unsubscribing stops further messages.
            CurrentState = State.TERMINAL;

            UnsubscribeToRevengeMessages();

        }



        public void OnRevengeClick()

        {

            // Only the first click while in NONE sends a request, and later clicks are ignored.
            if (CurrentState != State.NONE)

            {

                return;

            }



            BattleHudManager.Instance.CloseEmoteLayer();



            CurrentState = State.LOSER_WAITING_RESPONSE;

            RevengeButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);

            ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);



            timer.gameObject.SetActive(true);



            // The winner has ten seconds to reply. On expiry, Continue is re-enabled and the flow
            // ends in TERMINAL.
            timer.Init(

                TimeProvider.GetUTCTime() + 10d,

                () =>

                {

                    ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    timer.TimeLabel.text = LocalizationManager.Instance.Localize("ID_REVENGE_NOT_ACCEPTED");

                    CurrentState = State.TERMINAL;

                },

                LocalizationManager.Instance.Localize("ID_GLOBAL_WAITINGFOROPPONENT_TIMER"));



            RevengeMessage revengeMessage = new RevengeMessage()

            {

                matchId = _matchId,

                message = REVENGE_MESSAGE_REQUEST

            };



            ClientManager.Instance.HailPVPService.SendRevengeMessage(revengeMessage, (err, res) =>

            {

                // When the send fails, only Continue is re-enabled. The state stays
                // LOSER_WAITING_RESPONSE and the timer keeps running.
                if (err != null)

                {

                    ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    return;

                }

            });

        }



        private void OnAcceptRevengeClick()

        {

            // Accepts only while the popup's request is pending, so at most one reply is sent.
            if (!_isInitialized || CurrentState != State.WINNER_SUBMITTING_RESPONSE)

            {

                return;

            }



            CurrentState = State.WINNER_RESPONSE_SUBMITTED;

            ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);



            RevengeMessage revengeMessage = new RevengeMessage()

            {

                matchId = _matchId,

                message = REVENGE_MESSAGE_RESPONSE_ACCEPT

            };

            ClientManager.Instance.HailPVPService.SendRevengeMessage(revengeMessage, null);

        }



        private void OnDeclineRevengeClick()

        {

            if (!_isInitialized || CurrentState != State.WINNER_SUBMITTING_RESPONSE)

            {

                return;

            }



            CurrentState = State.WINNER_RESPONSE_SUBMITTED;



            RevengeMessage revengeMessage = new RevengeMessage()

            {

                matchId = _matchId,

                message = REVENGE_MESSAGE_RESPONSE_DECLINE

            };

            ClientManager.Instance.HailPVPService.SendRevengeMessage(revengeMessage, null);

        }



        private void OnRevengeMessage(RevengeMessage revengeMessage)

        {

            // Message strings not listed here are ignored.
            switch (revengeMessage.message)

            {

                case REVENGE_MESSAGE_REQUEST:

                    OnRevengeRequest();

                    break;

                case REVENGE_MESSAGE_RESPONSE_ACCEPT:

                case REVENGE_MESSAGE_RESPONSE_DECLINE:

                    OnRevengeRequestResponse(revengeMessage.message);

                    break;

                case REVENGE_MESSAGE_START:

                    OnRevengeStart(revengeMessage);

                    break;

            }

        }



        private void SubscribeToRevengeMessages()

        {

            ClientManager.Instance.HailPVPService.SubscribeToRevengeMessages(OnRevengeMessage);

        }



        private void UnsubscribeToRevengeMessages()

        {

            if (ClientManager.Instance != null)

            {

                ClientManager.Instance.HailPVPService.UnsubscribeToRevengeMessages();

            }

        }



        private void OnRevengeRequest()

        {

            // Only the winner reacts to a request, and only while no exchange has started.
            if (!_isWinner || CurrentState != State.NONE)

            {

                return;

            }



            BattleHudManager.Instance.CloseEmoteLayer();

            CurrentState = State.WINNER_SUBMITTING_RESPONSE;

            DisplayRevengeRequestPopup();

        }



        private void OnRevengeRequestResponse(string message)

        {

            // A reply counts only while this side is waiting for one: the loser after requesting,
            // or the winner after replying.
            if (CurrentState != State.LOSER_WAITING_RESPONSE && CurrentState != State.WINNER_RESPONSE_SUBMITTED)

            {

                return;

            }



            if (!_isWinner)

            {

                // Stops the timer widget's coroutines before its label is replaced with the
                // result.
                timer.StopAllCoroutines();

                if (message == REVENGE_MESSAGE_RESPONSE_ACCEPT)

                {

                    timer.TimeLabel.text = LocalizationManager.Instance.Localize("ID_REVENGE_ACCEPTED");

                    DisplayDeckSelector();

                    if (EmoteButton != null)

                    {

                        EmoteButton.SetActive(false);

                    }

                }

                else

                {

                    timer.TimeLabel.text = LocalizationManager.Instance.Localize("ID_REVENGE_NOT_ACCEPTED");

                    ContinueButton.SetActive(true);

                    ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    UnsubscribeToRevengeMessages();

                    CurrentState = State.TERMINAL;

                }

            }

            else

            {

                if (message == REVENGE_MESSAGE_RESPONSE_ACCEPT)

                {

                    DisplayDeckSelector();

                }

                else

                {

                    ContinueButton.SetActive(true);

                    ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    UnsubscribeToRevengeMessages();

                    CurrentState = State.TERMINAL;

                }

            }

        }



        private void DisplayRevengeRequestPopup()

        {

            RevengeRequestPopupController revengePopup = WindowsManager.Open<RevengeRequestPopupController>(

                "Hail/1.0_Battle/ConfirmRevengePopup", UILayer.POPUP, false);

            revengePopup.Init(OnAcceptRevengeClick, OnDeclineRevengeClick);

        }



        private void DisplayDeckSelector()

        {

            // The deck-selection popup gets a ten-second deadline, with OnFight as its callback.
            CurrentState = State.DECK_SELECTION;



            _confirmPopup = WindowsManager.Open<BattleConfirmPopupController>(

                "Hail/2.0_MainHub/2.1.1_BattleConfirm",

                UILayer.POPUP,

                false);

            _confirmPopup.Init(TimeProvider.GetUTCTime() + 10d, OnFight);

        }



        private void DelayedAction(System.Action action, float delay)

        {

            StartCoroutine(DelayedActionCoroutine(action, delay));

        }



        private IEnumerator DelayedActionCoroutine(System.Action action, float delay)

        {

            // WaitForSeconds uses scaled game time. The coroutine ends early if this component is
            // destroyed or its GameObject deactivated.
            yield return new WaitForSeconds(delay);



            action.Invoke();

        }



        private void OnFight()

        {

            // Later calls are ignored once this side is ready, so at most one start message is
            // sent.
            if (CurrentState == State.READY_TO_FIGHT)

            {

                return;

            }



            timer.gameObject.SetActive(true);



            // A second ten-second wait, this time for the opponent. Its timeout re-enables
            // Continue but leaves the state at READY_TO_FIGHT.
            timer.Init(

                TimeProvider.GetUTCTime() + 10d,

                () =>

                {

                    ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.ACTIVE, true);

                    timer.TimeLabel.text = LocalizationManager.Instance.Localize("ID_REVENGE_NOT_ACCEPTED");

                },

                LocalizationManager.Instance.Localize("ID_GLOBAL_WAITINGFOROPPONENT_TIMER"));



            CurrentState = State.READY_TO_FIGHT;



            ContinueButton.GetComponent<ButtonBaseController>().SetState(ButtonState.DISABLED, true);



            RevengeMessage message = new RevengeMessage()

            {

                matchId = _matchId,

                message = REVENGE_MESSAGE_START

            };



            // The loser creates the direct battle and sends the returned match code in its start
            // message. The winner sends a start message without a code.
            if (!_isWinner)

            {

                ClientManager.Instance.HailPVPService.DirectBattleRequest(

                    CardManager.Instance.SelectedDeck.ID,

                    (err, res) =>

                    {

                        message.matchCode = res.matchCode;

                        ClientManager.Instance.HailPVPService.SendRevengeMessage(message, null);

                    },

                    OnMatchFound,

                    OnMatchError);

            }

            else

            {

                ClientManager.Instance.HailPVPService.SendRevengeMessage(message, null);

            }

        }



        private void OnRevengeStart(RevengeMessage revengeMessage)

        {

            // Start messages beyond the second are ignored.
            if (_playersReady >= 2)

            {

                return;

            }



            _playersReady++;



            // Any code received is kept, and messages without one do not clear it. For example,
            // one start with no code followed by one with code X leaves _playersReady at 2 and
            // _matchCode at X, so the winner joins with X.
            if (!string.IsNullOrEmpty(revengeMessage.matchCode))

            {

                _matchCode = revengeMessage.matchCode;

            }



            if (_isWinner && _playersReady == 2)

            {

                // If two start messages arrived but none carried a code, the winner takes no
                // further action.
                if (string.IsNullOrEmpty(_matchCode))

                {

                    return;

                }



                ClientManager.Instance.HailPVPService.AcceptDirectBattleRequest(

                    CardManager.Instance.SelectedDeck.ID,

                    _matchCode,

                    OnMatchFound,

                    OnMatchError);

            }

        }



        private void OnMatchFound(ResponseError err, HailMatchFoundResponse matchResponse)

        {

            // A failed match response starts nothing.
            if (err != null)

            {

                return;

            }

            StartGame(matchResponse);

        }



        private void OnMatchError(ResponseError err)

        {

            if (err != null)

            {

                // The only reaction to an error is closing the deck-selection popup.
                _confirmPopup.Close();

            }

        }



        private void StartGame(HailMatchFoundResponse matchResponse)

        {

            // Match data is built only when the transition reports ready, and HailMode is entered
            // after the loading-screen fade-in finishes.
            System.Action configureModeDataAction = () =>

            {

                HailMode.HailData data = HailMode.BuildDataFromResponse(matchResponse, false);

                data.HubScreen = MainHubController.HubScreens.Battle;



                LoadingScreenManager.Instance.FadeIn(

                    12,

                    () =>

                    {

                        GameModeManager.Instance.SetMode(

                            GameModeManager.GameModeType.HailMode,

                            data);

                    });

            };



            TransitionMode.Config config = new TransitionMode.Config()

            {

                OnReady = configureModeDataAction

            };

            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TransitionMode, config);

            // The unsubscribe and game clean-up run right after the transition is requested,
            // before its OnReady callback.
            UnsubscribeToRevengeMessages();

            HailGame.Instance.CleanUp(false);

        }



        private void OnDestroy()

        {

            // Keeps the PvP service subscription from outliving this component.
            UnsubscribeToRevengeMessages();

        }

    }

}
