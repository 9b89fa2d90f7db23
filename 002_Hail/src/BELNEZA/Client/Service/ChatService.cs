/*
 * Wraps the chat and guild-message endpoints on the shared ClientManager client, and defines the
 * JSON shapes those endpoints return. Each ChatService method posts a request and passes the
 * server's error or the unwrapped result to the caller's callback, and never both. ChatMessage
 * carries the donation helpers used by the guild chat. They match the current user's short hash
 * against the message's donor list, then check that count against the per-rarity limit of the
 * user's PvP league. They also turn a millisecond timestamp into localized "time ago" text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
    public class ChatService
    {
        public ChatService() { }

        /// <summary>
        /// Goes through the client's ForceSocket and Background options, then hands the caller the
        /// unwrapped ConnectResponse (a token plus the most recent messages) from the
        /// OZResponseWrapper.
        /// </summary>
        public void Connect(Action<ResponseError, ConnectResponse> callback)
        {
            ClientManager.Instance.Client.At("/chat/connect").ForceSocket().Background().Post<OZResponseWrapper<ConnectResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                
                // On success the wrapper's result is passed on without a null check, so an empty
                // body reaches the callback as a null ConnectResponse with a null error.
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Unlike Connect and SendMessage, this call sets no ForceSocket option and returns the
        /// whole BaseResponseWrapper rather than an inner result.
        /// </summary>
        public void Disconnect(Action<ResponseError, BaseResponseWrapper> callback)
        {
            ClientManager.Instance.Client.At("/chat/disconnect").Post<BaseResponseWrapper>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }

                callback(null, res);
            });
        }

        /// <summary>
        /// The text goes in the body under "msg" and is posted to the guild message endpoint; the
        /// callback gets the server's echoed ChatMessage.
        /// </summary>
        public void SendMessage(string message, Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["msg"] = message;
            ClientManager.Instance.Client.At("/guild/message/send").ForceSocket().Body(body).Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>
            {
                // A missing response or result is folded into the error path, so the callback can
                // receive (null, null) when the server sent no error but also no message.
                if ((err != null) || (res == null) || (res.result == null))
                {
                    callback(err, null);
                    return;
                }
                
                callback(null, res.result.Message);
            });
        }
    }

    /// <summary>
    /// Holds the reply to /chat/connect: a token and the backlog of recent messages under
    /// "last_msgs".
    /// </summary>
    public class ConnectResponse
    {
        [JsonProperty("token")]
        public string Token;

        [JsonProperty("last_msgs")]
        public List<ChatMessage> LastMessages;
    }

    public class ChatMessage
    {
        [JsonProperty("from")]
        public string From;

        [JsonProperty("msg")]
        public string Message;

        [JsonProperty("_t")]
        public long Timestamp;

        [JsonProperty("room")]
        public string Room;

        /// <summary>
        /// Stored as the raw int from "type" and exposed as the enum through MessageType;
        /// _guildStatus below works the same way with GuildStatus.
        /// </summary>
        [JsonProperty("type")]
        public int _messageType;

        [JsonProperty("status")]
        public int _guildStatus;

        [JsonProperty("_c")]
        public int StatusCounter;

        [JsonProperty("payload")]
        public ChatMessagePayload Payload;

        /// <summary>
        /// Holds one entry per donation, so the same short hash can appear several times;
        /// GetTotalDonations counts those repeats.
        /// </summary>
        [JsonProperty("_d_by")]
        public List<string> DonatedBy;

        [JsonProperty("_d_nick")]
        public Dictionary<string, string> DonationNicknames;

        /// <summary>
        /// Round-trips the source message through JSON and populates this instance, so every
        /// serialized field is overwritten, including fields the source has as null.
        /// </summary>
        public void CopyMessage(ChatMessage message)
        {
            string objectToJson = JsonConvert.SerializeObject(message);
            // Replace makes Json.NET build new lists, dictionaries and payload objects instead of
            // merging into the ones this message already holds, so DonatedBy ends up equal to the
            // source's list rather than appended to.
            JsonSerializerSettings overwriteOldDataSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            JsonConvert.PopulateObject(objectToJson, this, overwriteOldDataSettings);
        }

        public GuildUserStatus GuildStatus
        {
            get
            {
                return (GuildUserStatus)_guildStatus;
            }
        }

        public GuildMessageTypes MessageType
        {
            get
            {
                return (GuildMessageTypes)_messageType;
            }
        }

        /// <summary>
        /// Despite the name, this counts only the current user's donations: each DonatedBy entry
        /// equal to the user's ShortHash adds one. For example, ["a1","b2","a1"] with hash "a1"
        /// gives 2. A null or empty list, or a null hash, gives 0.
        /// </summary>
        public int GetTotalDonations()
        {
            int sum = 0;
            if (DonatedBy != null)
            {
                if (DonatedBy.Count > 0)
                {
                    string userHash = ClientManager.Instance.User.ShortHash;
                    if (userHash != null)
                    {
                        for (int i = 0; i < DonatedBy.Count; i++)
                        {
                            if (userHash.Equals(DonatedBy[i]))
                            {
                                sum++;
                            }
                        }
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Every lookup that fails along the way (no payload, no item id, card not in gamedata, no
        /// league) returns true, which reports the limit as reached. The limit is read from the
        /// league's GuildDonateAmounts, indexed by the card's rarity.
        /// </summary>
        public bool HasReachedMaxDonations()
        {
            try
            {
                //check if reached max donations to the card
                if (this.Payload == null)
                {
                    return true;
                }

                if (this.Payload.ItemId == null)
                {
                    return true;
                }

                CardModel c = GamedataManager.Instance.Gamedata.Cards.FindByPK(this.Payload.ItemId);
                if (c == null)
                {
                    return true;
                }

                BELNEZA.Client.Gamedata.PvpLeagueData league = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetLeagueByIndex((int)ClientManager.Instance.UserStat.League);
                if (league == null)
                {
                    return true;
                }
                
                // Rarity is cast to int and used as a direct array index; an index past the
                // array's end throws and lands in the catch below.
                int maxItemsClaim = league.GuildDonateAmounts[(int)c.Rarity];
                return (GetTotalDonations() >= maxItemsClaim);
            }
            catch (SystemException)
            {
                // A SystemException, such as an out-of-range index or a null reference, reports
                // the limit as not reached, which is the opposite of the null checks above.
                return false;
            }
        }

        /// <summary>
        /// Treats the timestamp as milliseconds and GetUTCTime as seconds, then steps through
        /// seconds, minutes, hours, days, 30-day months and 12-month years, using the first unit
        /// whose count stays under its limit. For 7500 s the minutes come to 125, which is not
        /// under 60, so the hours come to 2 and the text is "ID_HOURS_AGO" with 2.
        /// </summary>
        public static string GetTimeStampInDeltaTextFormat(long timestamp)
        {
            // Zero or negative deltas, meaning a timestamp at or after the local clock, fall
            // through to "ID_NOW" below.
            int sinceTimestamp = (int)(ClientManager.Instance.GetUTCTime() - (timestamp / 1000));
            if (sinceTimestamp <= 0)
            {
                return LocalizationManager.Instance.Localize("ID_NOW");
            }

            if (sinceTimestamp < 60)
            {
                // Counts below 2 choose the singular key; in this branch that can only be 1,
                // because 0 was already handled as "now".
                if (sinceTimestamp < 2)
                {
                    return string.Format(LocalizationManager.Instance.Localize("ID_SECOND_AGO"), sinceTimestamp);
                }
                return string.Format(LocalizationManager.Instance.Localize("ID_SECONDS_AGO"), sinceTimestamp);
            }

            int sinceMinutes = sinceTimestamp / 60;
            if (sinceMinutes < 60)
            {
                if (sinceMinutes < 2)
                {
                    return string.Format(LocalizationManager.Instance.Localize("ID_MINUTE_AGO"), (sinceMinutes));
                }
                return string.Format(LocalizationManager.Instance.Localize("ID_MINUTES_AGO"), (sinceMinutes));
            }

            int sinceHours = sinceMinutes / 60;
            if (sinceHours < 24)
            {
                if (sinceHours < 2)
                {
                    return string.Format(LocalizationManager.Instance.Localize("ID_HOUR_AGO"), sinceHours);
                }
                return string.Format(LocalizationManager.Instance.Localize("ID_HOURS_AGO"), sinceHours);
            }

            int sinceDays = sinceHours / 24;
            if (sinceDays < 30)
            {
                if (sinceDays < 2)
                {
                    return string.Format(LocalizationManager.Instance.Localize("ID_DAY_AGO"), sinceDays);
                }
                return string.Format(LocalizationManager.Instance.Localize("ID_DAYS_AGO"), sinceDays);
            }

            // A month is a fixed 30 days, so a year here is 360 days; 400 days gives 13 months,
            // which becomes 1 year and "ID_YEAR_AGO".
            int sinceMonths = sinceDays / 30;
            if (sinceMonths < 12)
            {
                if (sinceMonths < 2)
                {
                    return string.Format(LocalizationManager.Instance.Localize("ID_MONTH_AGO"), sinceMonths);
                }
                return string.Format(LocalizationManager.Instance.Localize("ID_MONTHS_AGO"), sinceMonths);
            }

            int sinceYears = sinceMonths / 12;
            if (sinceYears < 2)
            {
                return string.Format(LocalizationManager.Instance.Localize("ID_YEAR_AGO"), sinceYears);
            }
            return string.Format(LocalizationManager.Instance.Localize("ID_YEARS_AGO"), sinceYears);
        }

        public string GetTimestampText()
        {
            return GetTimeStampInDeltaTextFormat(this.Timestamp);
        }
    }

    public class ChatMessagePayload
    {
        [JsonProperty("u_don")]
        public int UserDonations;

        [JsonProperty("u_lvl")]
        public int UserLevel;

        [JsonProperty("u_tro")]
        public int UserTrophies;

        [JsonProperty("d_max")]
        public int DonationMax;

        [JsonProperty("i_id")]
        public string ItemId;

        [JsonProperty("total_i")]
        public int TotalItemCount;

        [JsonProperty("target_id")]
        public string TargetId;

        [JsonProperty("xp")]
        public int XP;

        [JsonProperty("level")]
        public int Level;

        [JsonProperty("match_data")]
        public MatchInfo MatchData;

        [JsonProperty("replay_views")]
        public int ReplayViews;

        [JsonProperty("approver_nickname")]
        public string ApproverNickname;

        [JsonProperty("level_id")]
        public string LevelId;

        [JsonProperty("friendly_accept_ts")]
        public long FriendlyAcceptTimestamp;

        [JsonProperty("inviter")]
        public string Inviter;

        [JsonProperty("current_donator")]
        public string CurrentDonator;
                
        /// <summary>
        /// Looks the card up among the user's own cards through CardManager; an empty or null item
        /// id returns null without a lookup.
        /// </summary>
        public UserCard GetDonationItemCard()
        {
            if (string.IsNullOrEmpty(this.ItemId))
            {
                return null;
            }

            return CardManager.Instance.GetUserCardById(this.ItemId);
        }

        public void CopyPayload(ChatMessagePayload payload)
        {

        }
    }

    public class GuildMemberMatchStatus
    {
        [JsonProperty("nickname")]
        public string MemberNickname;

        [JsonProperty("status")]
        public int _status;
        
        /// <summary>
        /// Any positive "status" value counts as in a match; zero and negative values do not.
        /// </summary>
        public bool InMatch
        {
            get
            {
                return _status > 0;
            }
        }
    }
}
