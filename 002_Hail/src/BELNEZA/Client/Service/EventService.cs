/*
 * Client calls for timed events: listing them, starting and completing an event match for a
 * character, and reading the current leaderboard. Each call targets a fixed route on the shared
 * client, and only request and complete send a body. The callback gets the server error alone or
 * the unwrapped result alone. EventInfo decides locally whether an event is open, by shifting its
 * start and end by a timezone offset given in hours.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    public class EventService
    {
        public EventService() { }

        public void ListEvents(Action<ResponseError, List<EventInfo>> callback)
        {
            ClientManager.Instance.Client.At("/events/list").Get<OZResponseWrapper<EventWrapper>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // The list is taken from the "events" field of the wrapped result with no null
                    // check on the result itself.
                    callback(null, res.result.events);
                }
            );
        }

        public void RequestMatch(string characterId, Action<ResponseError, MatchStartResponse> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["chr_id"] = characterId;
            ClientManager.Instance.Client.At("/events/match/request").Body(body).Post<OZResponseWrapper<MatchStartResponse>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                }
            );
        }

        /// <summary>
        /// Sends the battle result as a plain int under "battle_result" along with the character
        /// id; the reply type has no fields, so on success the callback mostly signals completion.
        /// </summary>
        public void CompleteMatch(string characterId, int battleResult, Action<ResponseError, MatchCompleteResponse> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["battle_result"] = battleResult;
            body["chr_id"] = characterId;
            ClientManager.Instance.Client.At("/events/match/complete").Body(body).Post<OZResponseWrapper<MatchCompleteResponse>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                }
            );
        }

        public void GetLeaderboard(Action<ResponseError, LeaderboardWrapper> callback)
        {
            ClientManager.Instance.Client.At("/events/leaderboard/current").Get<OZResponseWrapper<LeaderboardWrapper>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                }
            );
        }
    }

    public class MatchStartResponse
    {
        [JsonProperty("battle_id")]
        public string BattleId;

        [JsonProperty("opponent")]
        public Opponent Opponent;
    }

    public class Opponent
    {
        [JsonProperty("_id")]
        public String Id;

        [JsonProperty("name")]
        public String Name;

        [JsonProperty("rank")]
        public int Rank;

        [JsonProperty("level")]
        public int Level;

        [JsonProperty("pts")]
        public int Points;
    }
    
    public class MatchCompleteResponse
    {

    }

    public class LeaderboardWrapper
    {
        [JsonProperty("position")]
        public int Position;
            
        [JsonProperty("leaderboards")]
        public List<Leaderboard> Leaderboards;
    }

    public class Leaderboard
    {
        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("username")]
        public string UserFriendlyName;

        [JsonProperty("position")]
        public int Position;
    }

    public class EventWrapper
    {
        public List<EventInfo> events;
    }

    public class EventInfo
    {
        [JsonProperty("_id")]
        public string Id;

        [JsonProperty("start")]
        public long Start;

        [JsonProperty("end")]
        public long End;

        /// <summary>
        /// Start and End are taken as local times in seconds; shifting them by the offset in hours
        /// gives UTC bounds, and both bounds are exclusive.
        /// </summary>
        public bool isAvailable(double now, int timezoneOffset)
        {
            // Example: Start 36000 with offset 2 gives 36000 - 7200 = 28800; a negative offset
            // moves the bound later instead.
            long utcStart = Start - (timezoneOffset * 60 * 60);
            long utcEnd = End - (timezoneOffset * 60 * 60);
            return (now > utcStart && now < utcEnd);
        }
    }
}
