/*
 * Keeps a local list of guild chat messages in step with the chat service. Connect fetches the
 * latest messages, drops requests that are finished or expired, and marks unseen ones as
 * notifications. It then subscribes to socket events, and incoming messages go through
 * UpdateMessage. UpdateMessage treats Timestamp as each message's key: it merges or appends the
 * message, applies effects for its type, and removes stale entries through
 * RemoveMessageAtTimestamp. Donation tracking shares _activeUserDonationRequest: SetPrefsDonations
 * saves its donor list, and CheckForDonationsWhileAway later compares against that list to
 * announce donations made meanwhile.
 */
using BestHTTP.SocketIO;
using Hail;
using Hail.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Socket event names subscribed in ListenToChatMessages and unsubscribed by name in
    /// StopListening, so both places must use these same constants.
    /// </summary>
    private const string NEW_MESSAGE_EVENT = "/chat/message-received";
    private const string GUILD_UPDATE_EVENT = "/guild/update";
    private const string GUILD_MEMBER_MATCH_STATUS = "/guild/member-match-status";

    /// <summary>
    /// Set in Awake, so Instance returns the component that woke last and is null before any Awake
    /// has run.
    /// </summary>
    private static ChatManager _instance;

    /// <summary>
    /// Holds the server's last messages followed by live messages appended in arrival order;
    /// Timestamp is used as the unique key for merging and removal.
    /// </summary>
    private List<ChatMessage>       _messages = new List<ChatMessage>();
    private ConnectResponse         _connectionResponse;
    private Socket                  _socket;
    private bool                    _isListening;
    private bool                    _connecting;
    private string                  _guildId;
    /// <summary>
    /// The current user's own ASK_DONATION message, as last seen by Connect or UpdateMessage; read
    /// by SetPrefsDonations and CheckForDonationsWhileAway.
    /// </summary>
    private ChatMessage             _activeUserDonationRequest;

    /// <summary>
    /// Maps a member nickname to its in-match flag, filled from GUILD_MEMBER_MATCH_STATUS events;
    /// entries are only added or overwritten here.
    /// </summary>
    public Dictionary<string, bool> MembersMatchStatus = new Dictionary<string, bool>();

    /// <summary>
    /// Appended to the user id to build per-user PlayerPrefs keys, e.g. id abc gives
    /// abc_CHAT_LAST_CONNECT_TIMESTAMP.
    /// </summary>
    private const string PREFS_KEY_SUFFIX = "_CHAT_LAST_CONNECT_TIMESTAMP";
    private const string DONATIONS_PREFS_KEY_SUFFIX = "_LAST_DONATIONS_CHECK";

    public static ChatManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public List<ChatMessage> Messages
    {
        get
        {
            return _messages;
        }
    }

    /// <summary>
    /// Seconds an open friendly-battle request stays valid, and seconds an accepted battle stays
    /// listed; Connect replaces both defaults from game data.
    /// </summary>
    private int _friendlyTimeout = 60;
    private int _friendlyLength = 240;

    public void Awake()
    {
        _instance = this;
    }

    public void Connect(Action onConnect)
    {
        // Entering chat while in guild mode clears pending guild notifications, even when the
        // connection below is skipped.
        if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.GuildMode)
            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.GUILDS);

        // Skips a new request while one is in flight or when already connected to the user's
        // current guild, but still runs the callback. OnApplicationPause(false), OnReconnect and
        // ResetChatConnection clear the fields checked here to force a refetch.
        if (_connecting || (_connectionResponse != null && _guildId == ClientManager.Instance.UserStat.GuildId))
        {
            if (onConnect != null)
                onConnect();

            return;
        }
            
        _guildId = ClientManager.Instance.UserStat.GuildId;

        // Without a guild there is nothing to join; onConnect is not called on this path.
        if (String.IsNullOrEmpty(_guildId))
            return;

        _connecting = true;

        // Friendly battle length is regular timer plus overtime, e.g. 180 + 60 gives 240 seconds;
        // if the mode is absent the previous value stays.
        _friendlyTimeout = GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout();
        var fb = GamedataManager.Instance.Gamedata.BattleModes.FindByPK(DataBattleMode.FRIENDLY);
        if (fb != null)
            _friendlyLength = fb.RegularTimer + fb.OvertimeLength;

        ClientManager.Instance.ChatService.Connect(delegate (ResponseError err, ConnectResponse res)
        {
            // Cleared before the error check, so a failed attempt does not block the next Connect.
            _connecting = false;

            // On error the callback still runs, and _connectionResponse stays null so the next
            // Connect retries.
            if (err != null)
            {
                if (onConnect != null)
                    onConnect();

                return;
            }
                
            _connectionResponse = res;

            if (res.LastMessages == null || res.LastMessages.Count == 0)
                _messages = new List<ChatMessage>();
            else
                _messages = res.LastMessages;

            // Deduplicated before the scan, so the indexes gathered below refer to the list as it
            // stands after this call.
            CheckDuplicateDonationRequests();

            // Indexes are collected first and removed afterwards in reverse order, so each removal
            // does not shift the positions still pending; removing 1 before 4 in ascending order
            // would delete the wrong item.
            List<int> indexesToRemove = new List<int>();

            for (int i = 0; i < _messages.Count; i++)
            {
                var message = _messages[i];

                if (!IsValidMessage(message))
                {
                    indexesToRemove.Add(i);
                    continue;
                }

                if (message.MessageType == GuildMessageTypes.ASK_DONATION)
                {
                    // The user's own request is recorded even when it is complete and dropped
                    // below, so the donation prefs methods can still see it.
                    if (message.From != null && message.From.Equals(ClientManager.Instance.User.Nickname))
                        _activeUserDonationRequest = message;

                    if (IsDonationComplete(message))
                    {
                        indexesToRemove.Add(i);
                        continue;
                    }
                }
                else if (message.MessageType == GuildMessageTypes.ASK_TO_JOIN)
                {
                    // A join request with StatusCounter 1 is treated as resolved and is not
                    // listed.
                    if (message.StatusCounter == 1)
                    {
                        indexesToRemove.Add(i);
                        continue;
                    }
                }
                else if (message.MessageType == GuildMessageTypes.FRIENDLY_BATTLE)
                {
                    if (!IsFriendlyBattleMessageValid(message))
                    {
                        indexesToRemove.Add(i);
                        continue;
                    }
                }
            }

            for (int i = indexesToRemove.Count - 1; i >= 0; i--)
            {
                _messages.RemoveAt(indexesToRemove[i]);
            }
                
            // Messages newer than the last connect become chat notifications; on the very first
            // connect nothing is stored. Timestamp is in milliseconds and the saved value in
            // seconds, so a Timestamp of 5000 is compared as 5.
            var key = ClientManager.Instance.User.Id + PREFS_KEY_SUFFIX;

            if (PlayerPrefs.HasKey(key))
            {
                var lastChecked = PlayerPrefs.GetFloat(key);

                for (int i = 0; i < _messages.Count; i++)
                {
                    if (_messages[i].Timestamp / 1000 > lastChecked)
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.CHAT, _messages[i].Timestamp.ToString());
                }
            }

            // Records this connect time for the next comparison above.
            PlayerPrefs.SetFloat(ClientManager.Instance.User.Id + PREFS_KEY_SUFFIX, (float)ClientManager.Instance.GetUTCTime());
            PlayerPrefs.Save();

            // With no callback, listeners learn of the connection through ON_CHAT_CONNECTED
            // instead.
            if (onConnect != null)
                onConnect();
            else
                GameEventsManager.Instance.BroadcastMessage("ON_CHAT_CONNECTED");

            // Subscribes only after the initial list is built, so live messages merge into it.
            ListenToChatMessages();
        });
    }

    private bool IsValidMessage(ChatMessage msg)
    {
        if (GamedataManager.Instance.Gamedata == null)
            return true;

        return true;
    }

    public void OnApplicationPause(bool result)
    {
        // Resuming (result false) drops the cached response, so the next Connect fetches messages
        // again instead of returning early.
        if (!result)
            _connectionResponse = null;
    }

    /// <summary>
    /// Merges one message into _messages and applies effects for its type. Socket messages pass
    /// increaseCounter true; the sender's own echo from SendChatMessage passes false. With it true,
    /// a donation to the user's own request grants one card locally.
    /// </summary>
    public void UpdateMessage(ChatMessage message, bool increaseCounter = false)
    {
        // Donation requests from others are ignored until the cooldown after joining has passed.
        // For join time J and the default 3 hours, they are dropped while J + 3 * SECONDS_IN_HOUR
        // is ahead of UTC now; a join time of 0 turns the check off.
        var guildHelpCooldown = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("GUILD_SEND_DONATION_MIN_COOLDOWN_HOURS", 3);
        if (message.From != null && !message.From.Equals(ClientManager.Instance.User.Nickname) && message.MessageType == GuildMessageTypes.ASK_DONATION &&
            ClientManager.Instance.UserStat.GuildJoinAtSeconds != 0 && ClientManager.Instance.UserStat.GuildJoinAtSeconds + guildHelpCooldown * Constants.TimeConstants.SECONDS_IN_HOUR > ClientManager.Instance.GetUTCTime())
            return;

        bool addToNotifications = true;

        for (int i = 0; i < _messages.Count; i++)
        {
            // Every entry sharing the timestamp is updated in place, since the loop does not stop
            // at the first match.
            if (_messages[i].Timestamp == message.Timestamp)
            {
                _messages[i].CopyMessage(message);
                addToNotifications = false;
            }
        }

        bool refreshBadgeNotification = false;

        if (addToNotifications)
        {
            // Only messages not already present are appended and stored as chat notifications.
            _messages.Add(message);
            refreshBadgeNotification = true;
            NotificationsManager.Instance.StoreNewNotification(NotificationType.CHAT, message.Timestamp.ToString());
        }

        switch (message.MessageType)
        {
            case GuildMessageTypes.ASK_DONATION:
                bool isMe = message.From != null && message.From.Equals(ClientManager.Instance.User.Nickname);

                if (isMe)
                    _activeUserDonationRequest = message;

                // StatusCounter counts donations received, so effects run only after at least one.
                if (message.StatusCounter > 0)
                {
                    if (increaseCounter && isMe)
                    {
                        // The donated card gets one more copy; the notice names the current donor,
                        // or the localized guild title when none is given.
                        var userCard = CardManager.Instance.GetUserCardById(message.Payload.ItemId);

                        if (userCard != null)
                        {
                            Dictionary<string, int> updatedCardList = new Dictionary<string, int>();
                            updatedCardList.Add(userCard.ID, 1);

                            CardManager.Instance.UpdateCardAmounts(updatedCardList);

                            var nickname = LocalizationManager.Instance.Localize("ID_GLOBAL_GUILDTITLE");

                            if(message.Payload != null && !String.IsNullOrEmpty(message.Payload.CurrentDonator))
                                nickname = message.Payload.CurrentDonator;

                            var notificiationInfo = new NotificationInfo { Icon = "icon_requestcards", Text = string.Format(LocalizationManager.Instance.Localize("ID_NOTIFICATION_CARD_DONATED_FORMAT"),
                                User.GetDisplayName(nickname), 1, userCard.Model.GetLocalizedName()), ModeToShow = GameModeManager.GameModeType.HailMenuMode};
                            GameEventsManager.Instance.BroadcastMessage("ON_SEND_GLOBAL_NOTIFICATION", notificiationInfo);
                        }
                    }

                    // ON_CARD_DONATED is broadcast with an empty id when the payload resolves no
                    // card.
                    string cardId = string.Empty;
                    UserCard card = null;
                    if (message != null && message.Payload != null)
                    {
                        card = message.Payload.GetDonationItemCard();
                        if (card != null)
                        {
                            cardId = card.ID;
                        }

                        GameEventsManager.Instance.BroadcastMessage("ON_CARD_DONATED", cardId);
                    }

                    // Complete once the counter reaches DonationMax, e.g. 8 of 8, at which point
                    // the request leaves the list.
                    if (IsDonationComplete(message))
                    {
                        RemoveMessageAtTimestamp(message.Timestamp);
                        refreshBadgeNotification = true;
                    }
                }
                break;
            case GuildMessageTypes.FRIENDLY_BATTLE:
                // Invalid battles are removed; valid ones from other members raise a global
                // notice.
                if (!IsFriendlyBattleMessageValid(message))
                {
                    RemoveMessageAtTimestamp(message.Timestamp);
                    refreshBadgeNotification = true;
                }
                else if(!message.From.Equals(ClientManager.Instance.User.Nickname))
                {
                    var notificiationInfo = new NotificationInfo { Icon = "icon_friendlybattle", Text = string.Format(LocalizationManager.Instance.Localize("ID_NOTIFICATION_USER_LOOKING_FOR_BATTLE_FORMAT"),
                        User.GetDisplayName(message.From)), ModeToShow = GameModeManager.GameModeType.HailMenuMode };
                    GameEventsManager.Instance.BroadcastMessage("ON_SEND_GLOBAL_NOTIFICATION", notificiationInfo);
                }

                GameEventsManager.Instance.BroadcastMessage("ON_GUILD_FRIENDLY_BATTLE_MESSAGE");
                break;
            case GuildMessageTypes.ASK_TO_JOIN:
                if (message.StatusCounter == 1)
                {
                    RemoveMessageAtTimestamp(message.Timestamp);
                    refreshBadgeNotification = true;
                }
                break;
            case GuildMessageTypes.USER_KICKED:
            case GuildMessageTypes.PROMOTED:
            case GuildMessageTypes.DEMOTED:
                // Reacts only in HailMenuMode: if the current user is the target, stats and guilds
                // reload, otherwise others are told to query the server.
                if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.HailMenuMode)
                {
                    if (message.Payload.TargetId.Equals(ClientManager.Instance.User.Nickname))
                        GuildTabController.GetStatsAndReloadGuilds();
                    else
                        GameEventsManager.Instance.BroadcastMessage("ON_GUILD_SHOULD_CALL_SERVER");
                }
                break;
            case GuildMessageTypes.JOINED_GUILD:
            case GuildMessageTypes.LEFT_GUILD:
                // Another member joining or leaving also adjusts the cached member count by one.
                if (!message.From.Equals(ClientManager.Instance.User.Nickname))
                {
                    GameEventsManager.Instance.BroadcastMessage("ON_GUILD_SHOULD_CALL_SERVER");

                    if (GuildTabController.CurrentGuild != null)
                    {
                        if (message.MessageType == GuildMessageTypes.JOINED_GUILD)
                            GuildTabController.CurrentGuild.TotalUsers += 1;
                        else
                            GuildTabController.CurrentGuild.TotalUsers -= 1;
                    }
                }
                break;
        }

        // When a member is kicked or leaves, their other donation requests are removed. Timestamps
        // are gathered first because RemoveMessageAtTimestamp changes the list being scanned.
        if (message.MessageType == GuildMessageTypes.USER_KICKED || message.MessageType == GuildMessageTypes.LEFT_GUILD)
        {
            var nickname = GetUserThatLeft(message);
            List<long> donationToRemove = new List<long>();

            for (int i = 0; i < _messages.Count; i++)
            {
                if (IsSourceOfMessage(_messages[i], nickname) && _messages[i].MessageType == GuildMessageTypes.ASK_DONATION && _messages[i].Timestamp != message.Timestamp)
                {
                    donationToRemove.Add(_messages[i].Timestamp);
                }
            }

            if (donationToRemove.Count > 0)
            {
                refreshBadgeNotification = true;

                for (int i = 0; i < donationToRemove.Count; i++)
                {
                    RemoveMessageAtTimestamp(donationToRemove[i]);
                }
            }
        }

        // Runs on every update, so each sender keeps a single donation request.
        CheckDuplicateDonationRequests();

        if (refreshBadgeNotification)
            GameEventsManager.Instance.BroadcastMessage("GUILD_MESSAGE_RECEIVED");
    }

    /// <summary>
    /// Kicked messages name the member in Payload.TargetId and leave messages in From; any other
    /// case yields an empty string.
    /// </summary>
    private string GetUserThatLeft(ChatMessage message)
    {
        if (message.MessageType == GuildMessageTypes.USER_KICKED && message.Payload != null && message.Payload.TargetId != null)
            return message.Payload.TargetId;

        if (message.MessageType == GuildMessageTypes.LEFT_GUILD && message.From != null)
            return message.From;

        return string.Empty;
    }

    private bool IsSourceOfMessage(ChatMessage message, string nickname)
    {
        return message.From != null && message.From.Equals(nickname);
    }

    private bool IsMessageTarget(ChatMessage message, string nickname)
    {
        return message.Payload != null && message.Payload.TargetId != null && message.Payload.TargetId.Equals(nickname);
    }

    /// <summary>
    /// StatusCounter 0 is an open request valid for _friendlyTimeout seconds after Timestamp (ms),
    /// -1 is invalid, and 1 is valid for _friendlyLength seconds after FriendlyAcceptTimestamp;
    /// other values pass. E.g. posted at 10000 ms, now 75 s: 75 - 10 = 65 &gt; 60, invalid.
    /// </summary>
    private bool IsFriendlyBattleMessageValid(ChatMessage message)
    {
        if (message.MessageType != GuildMessageTypes.FRIENDLY_BATTLE)
            return false;

        if (message.StatusCounter == 0)
        {
            int seconds = (int)(ClientManager.Instance.GetUTCTime() - (message.Timestamp / 1000));

            if (seconds > _friendlyTimeout)
                return false;
        }
        else if (message.StatusCounter == -1)
        {
            return false;
        }
        else if (message.StatusCounter == 1)
        {
            int seconds = (int)(ClientManager.Instance.GetUTCTime() - (message.Payload.FriendlyAcceptTimestamp / 1000));

            if(seconds > _friendlyLength)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Walks from the end of the list, so for each sender the request nearest the end is kept and
    /// earlier ones are removed; requests from A at positions 1 and 3 keep position 3.
    /// </summary>
    private void CheckDuplicateDonationRequests()
    {
        List<long> messagesToRemove = new List<long>();
        Dictionary<string, int> userRequests = new Dictionary<string, int>();

        for (int i = _messages.Count - 1; i >= 0; i--)
        {
            if (_messages[i].MessageType != GuildMessageTypes.ASK_DONATION)
                continue;

            if (userRequests.ContainsKey(_messages[i].From))
            {
                messagesToRemove.Add(_messages[i].Timestamp);
                continue;
            }

            userRequests.Add(_messages[i].From, 1);
        }

        for (int i = 0; i < messagesToRemove.Count; i++)
        {
            RemoveMessageAtTimestamp(messagesToRemove[i]);
        }
    }

    /// <summary>
    /// Removes only the first entry with the given timestamp.
    /// </summary>
    public void RemoveMessageAtTimestamp(long timestamp)
    {
        for (int i = 0; i < _messages.Count; i++)
        {
            if (_messages[i].Timestamp == timestamp)
            {
                _messages.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// A request without a payload never counts as complete.
    /// </summary>
    private bool IsDonationComplete(ChatMessage msg)
    {
        if (msg.MessageType == GuildMessageTypes.ASK_DONATION && msg.Payload != null && msg.StatusCounter >= msg.Payload.DonationMax)
            return true;

        return false;
    }

    /// <summary>
    /// Saves the donor ids of the user's own request as JSON; CheckForDonationsWhileAway treats ids
    /// in this list as already seen.
    /// </summary>
    public void SetPrefsDonations()
    {
        if (_activeUserDonationRequest == null || _activeUserDonationRequest.DonatedBy == null)
            return;

        var key = ClientManager.Instance.User.Id + DONATIONS_PREFS_KEY_SUFFIX;

        var ids = JsonConvert.SerializeObject(_activeUserDonationRequest.DonatedBy);

        PlayerPrefs.SetString(key, ids);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Shows a popup for donations to the user's request that are absent from the saved list,
    /// grouped by donor nickname, then saves the current list. Each saved id cancels one match, so
    /// saved [a] and current [a, a, b] give new [a, b]. onComplete runs directly when nothing is
    /// shown, otherwise the popup receives it.
    /// </summary>
    public void CheckForDonationsWhileAway(Action onComplete = null)
    {
        if (_activeUserDonationRequest == null || _activeUserDonationRequest.DonationNicknames == null)
        {
            if (onComplete != null)
                onComplete();

            return;
        }

        if (_activeUserDonationRequest.DonatedBy == null || _activeUserDonationRequest.DonatedBy.Count <= 0)
        {
            if (onComplete != null)
                onComplete();

            return;
        }

        if (_activeUserDonationRequest.Payload == null || _activeUserDonationRequest.Payload.ItemId == null)
        {
            if (onComplete != null)
                onComplete();

            return;
        }

        var key = ClientManager.Instance.User.Id + DONATIONS_PREFS_KEY_SUFFIX;

        List<string> idsChecked = new List<string>();

        if (PlayerPrefs.HasKey(key))
            idsChecked = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString(key));

        List<string> newDonations = new List<string>();

        for (int i = 0; i < _activeUserDonationRequest.DonatedBy.Count; i++)
        {
            if (idsChecked.Contains(_activeUserDonationRequest.DonatedBy[i]))
            {
                idsChecked.Remove(_activeUserDonationRequest.DonatedBy[i]);
            }
            else
            {
                newDonations.Add(_activeUserDonationRequest.DonatedBy[i]);
            }
        }

        Dictionary<string, int> userDonationsAmount = new Dictionary<string, int>();

        for (int i = 0; i < newDonations.Count; i++)
        {
            // Donor ids without a nickname entry are skipped and not counted.
            if (!_activeUserDonationRequest.DonationNicknames.ContainsKey(newDonations[i]))
                continue;

            var nick = _activeUserDonationRequest.DonationNicknames[newDonations[i]];

            if (userDonationsAmount.ContainsKey(nick))
            {
                userDonationsAmount[nick]++;
            }
            else
            {
                userDonationsAmount.Add(nick, 1);
            }
        }

        if (userDonationsAmount.Count > 0)
        {
            var donationNotif = WindowsManager.Open<DonationsReceivedNotificationController>("Hail/5.0_Messaging/5.0.1_CardReceived", UILayer.POPUP, false);
            donationNotif.Init(_activeUserDonationRequest.Payload.ItemId, userDonationsAmount, onComplete);
        }
        else if(onComplete != null)
        {
            onComplete();
        }

        // The current donor list is saved whether or not a popup opened, so the same donations are
        // not shown twice.
        var opIds = JsonConvert.SerializeObject(_activeUserDonationRequest.DonatedBy);
        PlayerPrefs.SetString(key, opIds);
        PlayerPrefs.Save();
    }

    public void OnReconnect()
    {
        // Clearing the guild id makes the next Connect fail its already-connected check and fetch
        // again.
        _guildId = null;
    }

    #region Chat socket communication

    private void ListenToChatMessages()
    {
        // Earlier handlers are removed first so repeated Connect calls do not register each event
        // twice.
        if (_isListening)
        {
            StopListening();
        }

        _isListening = true;

        ClientManager.Instance.Client.On<ChatMessage>(NEW_MESSAGE_EVENT, (_err, msg) =>
        {
            if (msg != null)
            {
                UpdateMessage(msg, true);
            }
        });

        ClientManager.Instance.Client.On<BELNEZA.Client.Model.Guild>(GUILD_UPDATE_EVENT, (err, updatedGuild) =>
        {
            if (updatedGuild == null)
                return;

            if (GuildTabController.CurrentGuild == null)
                return;

            // The level is compared before being overwritten, so the previous level can travel
            // with ON_GUILD_LEVEL_UP.
            bool wasLevelUp = false;
            int previousGuildLevel = GuildTabController.CurrentGuild.Level;

            if (updatedGuild.Level != GuildTabController.CurrentGuild.Level)
            {
                wasLevelUp = true;
            }

            GuildTabController.CurrentGuild.Xp = updatedGuild.Xp;
            GuildTabController.CurrentGuild.Level = updatedGuild.Level;

            GameEventsManager.Instance.BroadcastMessage("ON_GUILD_XP_UPDATE");

            if (wasLevelUp)
            {
                GameEventsManager.Instance.BroadcastMessage("ON_GUILD_LEVEL_UP", previousGuildLevel);
            }
        });

        ClientManager.Instance.Client.On<GuildMemberMatchStatus>(GUILD_MEMBER_MATCH_STATUS, (err, res) =>
        {
            if (err != null)
                return;

            if (MembersMatchStatus.ContainsKey(res.MemberNickname))
                MembersMatchStatus[res.MemberNickname] = res.InMatch;
            else
                MembersMatchStatus.Add(res.MemberNickname, res.InMatch);

            GameEventsManager.Instance.BroadcastMessage("ON_GUILD_MEMBER_MATCH_STATUS");
        });
    }

    public void Disconnect()
    {
        // Local state is reset first; the server's disconnect result is ignored.
        ResetChatConnection();

        if (ClientManager.Instance != null)
            ClientManager.Instance.ChatService.Disconnect(delegate (ResponseError err, BaseResponseWrapper res) { });
    }

    public void ResetChatConnection()
    {
        _guildId = null;
        _connectionResponse = null;

        StopListening();
    }

    public void ClearMessages()
    {
        _messages.Clear();
    }

    /// <summary>
    /// On success the analytics event records the message length, and the returned message is
    /// merged without increaseCounter; the callback receives the error or null either way.
    /// </summary>
    public void SendChatMessage(string message, Action<ResponseError> callback = null)
    {
        ClientManager.Instance.ChatService.SendMessage(message, delegate (ResponseError err, ChatMessage msg)
        {
            if (err == null)
            {
                AnalyticsManager.Instance.ReportChatEvent("guild", _guildId, message.Length);

                if (msg != null)
                {
                    UpdateMessage(msg);
                }
            }

            if (callback != null)
                callback(err);
        });
    }

    private void StopListening()
    {
        _isListening = false;

        if (ClientManager.Instance != null && ClientManager.Instance.Client != null)
        {
            ClientManager.Instance.Client.Off(NEW_MESSAGE_EVENT);
            ClientManager.Instance.Client.Off(GUILD_UPDATE_EVENT);
            ClientManager.Instance.Client.Off(GUILD_MEMBER_MATCH_STATUS);
        }
    }

    private void OnDestroy()
    {
        // Tearing down the component also ends the chat session and its subscriptions.
        Disconnect();
    }

    #endregion

}
