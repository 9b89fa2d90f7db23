/*
 * Handles a guild chat cell for a join request, letting a leader or co-leader approve or deny it
 * through the guild service. Init sets both buttons from the message status and the local user's
 * role. Each click checks the role again before calling the server with the message timestamp as
 * the request's key.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Events;

namespace Hail.UI {
    public class GuildChatJoinRequestController : GuildChatCellBaseController {
        [SerializeField] private ButtonBaseController _RejectButton;
        [SerializeField] private ButtonBaseController _AcceptButton;

        /// <summary>
        /// Both buttons are active only while StatusCounter is 0 and the local user is LEADER or
        /// CO_LEADER; in every other case both are disabled.
        /// </summary>
        public override void Init (ChatMessage message) {
            base.Init (message);

            if (_message.StatusCounter == 0 && (ClientManager.Instance.UserStat.GuildUserStatus == BELNEZA.Client.Model.GuildUserStatus.LEADER || ClientManager.Instance.UserStat.GuildUserStatus == BELNEZA.Client.Model.GuildUserStatus.CO_LEADER)) {
                _AcceptButton.SetState(ButtonState.ACTIVE, true);
                _RejectButton.SetState(ButtonState.ACTIVE, true);
            }
            else {
                _AcceptButton.SetState(ButtonState.DISABLED, true);
                _RejectButton.SetState(ButtonState.DISABLED, true);
            }
        }

        public void OnClickReject () {
            // The role check is repeated here, so a click from a user without rights does nothing
            // even if the button was left active.
            if (ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.LEADER && ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.CO_LEADER) {
                return;
            }

            // The button is disabled before the request so it cannot be pressed again while the
            // call is pending.
            _RejectButton.SetState(ButtonState.DISABLED, true);

            WindowsManager.ShowLoading (LoadingViewType.SERVER);


            // The completion broadcasts GUILD_MESSAGE_RECEIVED whether or not err is set, so
            // listeners refresh after either outcome.
            ClientManager.Instance.GuildService.DenyUser (_message.Timestamp, (err, msg) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                GameEventsManager.Instance.BroadcastMessage("GUILD_MESSAGE_RECEIVED");
            });
        }

        public void OnClickAccept () {
            if (ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.LEADER && ClientManager.Instance.UserStat.GuildUserStatus != BELNEZA.Client.Model.GuildUserStatus.CO_LEADER) {
                return;
            }

            _AcceptButton.SetState(ButtonState.DISABLED, true);

            WindowsManager.ShowLoading (LoadingViewType.SERVER);
            ClientManager.Instance.GuildService.ApproveUser (_message.Timestamp, (err, msg) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);

                // Every error is reported with the already-in-guild alert, whatever its cause. A
                // success does nothing further here.
                if (err != null) {
                    Alert.Config config = new Alert.Config () {
                        Title = LocalizationManager.Instance.Localize ("ID_20_GUILDS_ALREADY_IN_GUILD_HEADER"),
                        Message = LocalizationManager.Instance.Localize ("ID_ERROR_USER_ALREADY_IN_GUILD"),
                        UILayer = UILayer.POPUP
                    };

                    Alert.Show (config);
                    return;
                }
            });
        }

        public void OnClickInfo () {
            var view = WindowsManager.Open<PlayerInfoController> ("Hail/2.0_MainHub/Guilds/6.7_PlayerInfo", UILayer.POPUP);
            if (view != null) {
                // Opens the profile of the player who sent the join request.
                view.Init (_message.From, false, true);
            }
        }
    }
}
