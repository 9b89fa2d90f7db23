/*
 * Turns guild membership events in chat into readable, localized lines by rewriting the message
 * text according to its MessageType, then passes the message to the base cell's Init. Message
 * types not listed keep their text unchanged.
 */
using UnityEngine;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;

namespace Hail.UI {
    public class GuildChatNotificationController : GuildChatCellBaseController {

        public override void Init (ChatMessage message) {
            // The rewrite changes the ChatMessage object itself, so its Message field still holds
            // the localized text after this call returns.
            switch (message.MessageType) {
            // For a join, an inviter takes priority over an approver. With neither, or with no
            // payload at all, the plain joined text with only the sender's name is used.
            case GuildMessageTypes.JOINED_GUILD:
                if (message.Payload != null) {
                    if (!string.IsNullOrEmpty(message.Payload.Inviter)) {
                        message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_JOINED_FROM_INVITE"), User.GetDisplayName(message.From), User.GetDisplayName(message.Payload.Inviter));
                    }
                    else if (!string.IsNullOrEmpty(message.Payload.ApproverNickname)) {
                        message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_ACCEPTED"), User.GetDisplayName(message.From), User.GetDisplayName(message.Payload.ApproverNickname));
                    }
                    else {
                        message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_JOINED"), User.GetDisplayName(message.From));
                    }
                }
                else {
                    message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_JOINED"), User.GetDisplayName(message.From));
                }

                break;

            case GuildMessageTypes.LEFT_GUILD:
                message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_LEFT_GUILD"), User.GetDisplayName(message.From));
                break;

            case GuildMessageTypes.USER_KICKED:
                // Kick, promote and demote pass the affected member (the payload's TargetId) first
                // and the acting sender second as format arguments.
                message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_KICKED"), User.GetDisplayName(message.Payload.TargetId), User.GetDisplayName(message.From));
                break;

            case GuildMessageTypes.PROMOTED:
                message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_PROMOTED"), User.GetDisplayName(message.Payload.TargetId), User.GetDisplayName(message.From));
                break;

            case GuildMessageTypes.DEMOTED:
                message.Message = string.Format(LocalizationProvider.Localize("ID_GUILD_USER_DEMOTED"), User.GetDisplayName(message.Payload.TargetId), User.GetDisplayName(message.From));
                break;
            }

            // Called last, so the base receives the already rewritten text.
            base.Init (message);
        }
    }
}
