/*
 * Drives a guild chat cell for a friendly battle challenge, switching between a request, a
 * spectate and a results panel by the message's StatusCounter and by live match status. Init
 * stores the message through the base class and calls SetUpBattleState. SetUpBattleState also runs
 * again whenever either of two guild battle events fires while the cell is enabled. Accepting goes
 * through a deck confirm popup, then a server accept call, then a fade into Hail mode. Spectating
 * and watching a replay start their own flows from the same message, and CanAcceptBattle gates
 * accepting by status, sender and age.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Service;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using TMPro;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using BELNEZA.Events;
using BELNEZA.Handler;
using BELNEZA.Client.Gamedata;

namespace Hail.UI {
    public class GuildChatFriendlyBattleController : GuildChatCellBaseController {
        [SerializeField] private GameObject _RequestGroup;
        [SerializeField] private TextMeshProUGUI _Trophies;
        [SerializeField] private ButtonBaseController _AcceptButton;

        [SerializeField] private GameObject _SpectateGroup;
        [SerializeField] private Text _SpectatePlayer1Name;
        [SerializeField] private Text _SpectatePlayer2Name;
        [SerializeField] private ButtonBaseController _SpectateButton;

        [SerializeField] private GameObject _ResultsGroup;
        [SerializeField] private Text _ResultsPlayer1Name;
        [SerializeField] private Text _ResultsPlayer2Name;
        [SerializeField] private ButtonBaseController _WatchButton;
        [SerializeField] private ButtonBaseController _InfoButton;

        /// <summary>
        /// Seconds a request stays acceptable. 60 is only the starting value; Awake replaces it
        /// from the gamedata constants.
        /// </summary>
        int _friendlyTimeout = 60;

        

        void Awake () {
            _friendlyTimeout = GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout();
        }

        /// <summary>
        /// The listeners exist only while the cell is enabled, and OnDisable removes the same pair,
        /// so a disabled cell is not refreshed by these events.
        /// </summary>
        void OnEnable () {
            GameEventsManager.Instance.RegisterListener("ON_GUILD_FRIENDLY_BATTLE_MESSAGE", SetUpBattleState);
            GameEventsManager.Instance.RegisterListener("ON_GUILD_MEMBER_MATCH_STATUS", SetUpBattleState);
        }

        void OnDisable () {
            GameEventsManager.Instance.UnregisterListener("ON_GUILD_FRIENDLY_BATTLE_MESSAGE", SetUpBattleState);
            GameEventsManager.Instance.UnregisterListener("ON_GUILD_MEMBER_MATCH_STATUS", SetUpBattleState);
        }

        public override void Init (ChatMessage message) {
            base.Init (message);

            // A StatusCounter of -1 hides all three panels and returns before trophies or battle
            // state are set.
            if (message.StatusCounter == -1) {
                _RequestGroup.SetActive(false);
                _SpectateGroup.SetActive(false);
                _ResultsGroup.SetActive(false);
                return;
            }

            if (_Trophies != null) {
                _Trophies.text = _message.Payload.UserTrophies.ToString();
            }
            
         

            SetUpBattleState();
            
        }

        /// <summary>
        /// All panels are hidden first, so after each refresh at most one is visible. A
        /// StatusCounter other than 0, 1 or 2 leaves all of them hidden.
        /// </summary>
        void SetUpBattleState () {
            _RequestGroup.SetActive(false);
            _SpectateGroup.SetActive(false);
            _ResultsGroup.SetActive(false);

            // Status 0 shows the request panel. The accept button is active only while
            // CanAcceptBattle holds, so an expired request, or one sent by the local user, shows a
            // disabled button.
            if (_message.StatusCounter == 0) {
                _RequestGroup.SetActive(true);

                if (!CanAcceptBattle()) {
                    if (_AcceptButton != null) {
                        _AcceptButton.SetState(ButtonState.DISABLED, true);
                    }                    
                } else {
                    if (_AcceptButton != null) {
                        _AcceptButton.SetState(ButtonState.ACTIVE, true);
                    }                    
                }
            }
            else if (_message.StatusCounter == 1) {
       
                // Status 1 shows the spectate panel when either the sender or the payload's
                // TargetId is flagged true in ChatManager's MembersMatchStatus, and a missing key
                // counts as not in a match. Otherwise the request panel comes back with accept
                // disabled.
                bool isInMatch = false;
                if (ChatManager.Instance.MembersMatchStatus.ContainsKey(_message.From) && ChatManager.Instance.MembersMatchStatus[_message.From]) {
                    isInMatch = true;
                }
                else if (_message.Payload != null && !string.IsNullOrEmpty(_message.Payload.TargetId) && ChatManager.Instance.MembersMatchStatus.ContainsKey(_message.Payload.TargetId) && ChatManager.Instance.MembersMatchStatus[_message.Payload.TargetId]) {
                    isInMatch = true;
                }

                if (isInMatch) {
                    _SpectateGroup.SetActive(true);
                    _SpectatePlayer1Name.text = User.GetDisplayName(_message.From);
                    _SpectatePlayer2Name.text = User.GetDisplayName(_message.Payload.TargetId);
                }
                else {
                    _RequestGroup.SetActive(true);
                    if (_AcceptButton != null) {
                        _AcceptButton.SetState(ButtonState.DISABLED, true);
                    }
                }
            }
            else if (_message.StatusCounter == 2) {
                // Status 2 shows the results panel with the sender as player 1 and the target as
                // player 2.
                _ResultsGroup.SetActive(true);
                _ResultsPlayer1Name.text = User.GetDisplayName(_message.From);
                _ResultsPlayer2Name.text = User.GetDisplayName(_message.Payload.TargetId);
            }
        }

        public void OnClickFight () {
            // Checked again on click because the timeout may have run out since the panel was last
            // refreshed. A failed check only disables the button.
            if (!CanAcceptBattle()) {
                if (_AcceptButton != null) {
                    _AcceptButton.SetState(ButtonState.DISABLED, true);
                }
                
                return;
            }

            var confirm = WindowsManager.Open<BattleConfirmPopupController>("Hail/2.0_MainHub/2.1.1_BattleConfirm", UILayer.POPUP);
            // The popup opens in deck-select-only mode and calls OnConfirmDeck once a deck is
            // confirmed.
            confirm.OnlyDeckSelectInit(OnConfirmDeck);
        }

        public void OnClickSpectate () {
            WindowsManager.ShowLoading (LoadingViewType.SERVER);
            // Spectating targets the sender's match. On error the spectate button is disabled. On
            // success the response becomes Hail mode data tagged with the Chat hub screen and
            // friendly mode, and its StartTimestamp is copied to the PVP service before the fade
            // into the mode.
            ClientManager.Instance.SpectateService.SpectateMatch (_message.From, (err, res) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                if (err != null) {
                    if (_SpectateButton != null) {
                        _SpectateButton.SetState(ButtonState.DISABLED, true);
                    }
                    return;
                }

                var data = HailMode.BuildDataFromResponse (res);
                data.HubScreen = MainHubController.HubScreens.Chat;
                data.BattleMode = DataBattleMode.FRIENDLY;

                ClientManager.Instance.HailPVPService.StartTimestamp = res.StartTimestamp;

                LoadingScreenManager.Instance.FadeIn (12, () => {
                    GameModeManager.Instance.SetMode (GameModeManager.GameModeType.HailMode, data);
                }, false, "loading_scientist_spectate");
            });
        }

        public void OnClickWatch () {
            // Without match data no replay can be described, so the watch button is disabled
            // instead.
            if (_message == null || _message.Payload == null || _message.Payload.MatchData == null) {
                if (_WatchButton != null) {
                    _WatchButton.SetState(ButtonState.DISABLED, true);
                }

                return;
            }

            // The replay is identified by the match id, the local user's guild id, this message's
            // timestamp as MessageId and the match's player id.
            ReplayOptions options = new ReplayOptions () {
                MatchId = _message.Payload.MatchData.MatchId,
                GuildId = ClientManager.Instance.UserStat.GuildId,
                MessageId = _message.Timestamp,
                UserId = _message.Payload.MatchData.PlayerID
            };
            HailReplayManager.StartReplay (options, string.Empty);
        }

        public void OnClickResultsInfo () {
            // Same guard as OnClickWatch, since the results popup is built from the payload's
            // MatchData.
            if (_message == null || _message.Payload == null || _message.Payload.MatchData == null) {
                if (_InfoButton != null) {
                    _InfoButton.SetState(ButtonState.DISABLED, true);
                }

                return;
            }

            
            BattleResultsPopupController popup = WindowsManager.Open<BattleResultsPopupController> ("Hail/2.0_MainHub/Guilds/6.1.2.2_BattleResult", UILayer.POPUP);
            popup.Init (_message.Payload.MatchData);
        }

        public void OnClickShowOpponentProfile () {
            StartCoroutine(ShowOpponentProfileRoutine());
        }

        /// <summary>
        /// The profile tooltip gets the payload's TargetId as its nickname, that is, the player the
        /// sender challenged.
        /// </summary>
        IEnumerator ShowOpponentProfileRoutine () {
            // Wait a single frame. For some reason immediately calling getting the tooltip will not return the instance within the same frame;
            yield return null;

            GlobalTooltipController tooltip = GlobalTooltipController.CURRENT_TOOLTIP;
            if (tooltip == null) {
                yield break;
            }

            ProfileTooltipController profile = tooltip.GetComponent<ProfileTooltipController>();
            if (profile != null) {
                ProfileTooltipController.Config config = new ProfileTooltipController.Config();
                config.Nickname = _message.Payload.TargetId;
                profile.Init (config);
            }

        }

        void OnConfirmDeck () {
            WindowsManager.ShowLoading (LoadingViewType.SERVER);
            // Accepts with the selected deck's ID and uses the message timestamp to name the
            // challenge. On error the loading overlay is already hidden and the accept button is
            // disabled. On success the match response becomes friendly Hail mode data tagged with
            // the Chat hub screen.
            ClientManager.Instance.GuildService.FriendlyAccept (CardManager.Instance.SelectedDeck.ID, _message.Timestamp, (HailMatchFoundResponse response, ResponseError error) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                if (error != null) {
                    if (_AcceptButton != null) {
                        _AcceptButton.SetState(ButtonState.DISABLED, true);
                    }
                    
                    return;
                }

                var data = HailMode.BuildDataFromResponse (response);
                data.HubScreen = MainHubController.HubScreens.Chat;
                data.BattleMode = DataBattleMode.FRIENDLY;

                LoadingScreenManager.Instance.FadeIn (12, () => {
                    GameModeManager.Instance.SetMode (GameModeManager.GameModeType.HailMode, data);
                });
            });
        }

        /// <summary>
        /// The request counts as open only when StatusCounter is 0, the sender is not the local
        /// user's nickname, and no more than _friendlyTimeout seconds have passed. The timestamp is
        /// divided by 1000 before it is compared with GetUTCTime, so it is treated as milliseconds.
        /// For example, a timestamp of 5,000,000 and a current time of 5,045 give 45 seconds, which
        /// passes a 60-second timeout, while 5,061 would give 61 and fail.
        /// </summary>
        bool CanAcceptBattle () {
            // Check if request still open
            int seconds = (int)(ClientManager.Instance.GetUTCTime() - (_message.Timestamp / 1000));
            bool stillActive = (_message.StatusCounter == 0 && !_message.From.Equals(ClientManager.Instance.User.Nickname) && seconds <= _friendlyTimeout);
                                
            return stillActive;
        }
    }
}
