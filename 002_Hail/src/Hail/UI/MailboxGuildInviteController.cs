/*
 * Fills a scroll-list cell for a guild invitation and sends the player's answer. Init fills the
 * date, subject, sender text and guild icon from the gift's payload. It then shows the new badge
 * from the stored MAIL notification and marks that notification as seen. Accept and decline both
 * go through ReplyToGuildInvite, which calls the owner's removal callback only after the server
 * succeeds. Info fetches the guild and opens its info popup.
 */
using System;
using TMPro;
using UI;
using UnityEngine;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Client.Service;

namespace Hail.UI
{
    public class MailboxGuildInviteController : ScrollViewCell
    {
        [SerializeField]
        private TextMeshProUGUI _SubjectLabel;
        
        [SerializeField]
        private TextMeshProUGUI _DateLabel;
        
        [SerializeField]
        private TextMeshProUGUI _FromLabel;
        
        [SerializeField]
        private Image           _Icon;

        [SerializeField]
        private GameObject      _NewBadge;

        private Gift _gift;

        private Action<BELNEZA.Client.Model.Gift> _onRemoveInvite;

        public void Init(Gift gift, Action<Gift> onRemoveInvite)
        {
            _gift                           = gift;
            _onRemoveInvite                 = onRemoveInvite;

            TMProExtension.Text(_DateLabel, _gift.FormattedTimestamp());
            TMProExtension.Text(_SubjectLabel, LocalizationProvider.Localize("ID_GUILD_INVITE_HEADER"));

            // With no payload, the sender label and icon keep whatever they showed before.
            if (_gift.Payload != null) {
                // The localized body is a format string that takes the sender as {0} and the guild
                // name as {1}.
                TMProExtension.Text(_FromLabel, string.Format(LocalizationProvider.Localize("ID_GUILD_INVITE_BODY"), _gift.From, _gift.Payload.GuildName));
                Sprite iconSprite = _Icon.sprite;
                // An empty or null GuildIcon falls back to the guild_icon_none sprite; otherwise
                // the icon name is appended to the GuildIcons folder path.
                if (string.IsNullOrEmpty(_gift.Payload.GuildIcon)) {
                    iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none");
                }
                else {
                    iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + _gift.Payload.GuildIcon);
                }
                _Icon.sprite = iconSprite;
            }

            // A null result means no notification is stored for this gift's UID, so the badge is
            // hidden.
            var isNew = NotificationsManager.Instance.GetNotificationForID(NotificationType.MAIL, _gift.UID);
            if(isNew != null) {
                bool notify = (bool)isNew;
                _NewBadge.SetActive(notify);
                if(notify) {
                    // Storing false after showing the badge means it appears once; the next Init
                    // for the same gift hides it.
                    NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, _gift.UID, false);
                }
            }
            else {
                _NewBadge.SetActive(false);
            }
        }
        
        public void OnClickDecline()
        {
            ReplyToGuildInvite(false);
        }

        public void OnClickAccept()
        {
            // A non-empty GuildId means the player already belongs to a guild. In that case only a
            // callout is shown and no request is sent.
            if(!string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_CANNOT_JOIN_ALREADY_IN_GUILD"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE));
            }
            else
            {
                ReplyToGuildInvite(true);
            }
        }
        
        public void OnClickInfo()
        {
            if(_gift.Payload != null) {
                WindowsManager.ShowLoading(LoadingViewType.SERVER);
                ClientManager.Instance.GuildService.GetGuildInfo(_gift.Payload.GuildId, (err, guildInfo) => {
                    WindowsManager.HideLoading(LoadingViewType.SERVER);
                    // On error the loading view is hidden and no popup opens.
                    if(err == null) {
                        var popup = WindowsManager.Open<GuildInfoPopupController>("Hail/2.0_MainHub/Guilds/6.6_GuildInfo");
                        if (popup != null) {
                            popup.Init(guildInfo.Guild);
                        }
                    }
                });
            }
        }
        
        private void ReplyToGuildInvite(bool accept)
        {
            WindowsManager.ShowLoading(LoadingViewType.SERVER);
            // On error the invite stays in the list; only a success removes it, and an accepted
            // invite also shows the callout.
            ClientManager.Instance.GiftService.ReplyToGuildInvite(accept, _gift, (err) =>
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);
                if (err != null)
                {
                    return;
                }
                
                if (accept)
                {
                    GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_JOIN_GUILD_COMPLETE"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE));
                }
                // Throws NullReferenceException if Init was given a null removal callback.
                _onRemoveInvite.Invoke(_gift);
            });
        }
    }
}
