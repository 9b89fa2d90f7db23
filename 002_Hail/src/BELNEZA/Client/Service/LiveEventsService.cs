/*
 * Wraps three live-event server calls around the shared client from ClientManager.Instance. Each
 * call reads its payload out of an OZResponseWrapper and gives the caller's callback either the
 * error with a null result, or a null error with the unwrapped result. The two leaderboard calls
 * POST an event id and a previous flag, and the event list is fetched with a plain GET.
 */
using System.Collections.Generic;
using BELNEZA.Client.Model;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    public class LiveEventsService
    {
        public void GetLiveEvents(System.Action<ResponseError, LiveEventsResponse> callback)
        {
            ClientManager.Instance.Client.At("/live-events/get-events").Get<OZResponseWrapper<LiveEventsResponse>>((err, res) =>
            {
                if (err != null)
                {
                    // The early return means the callback runs once per request, with the error
                    // and no result.
                    callback(err, null);
                    return;
                }
                // Reached only when err is null, so the caller gets the wrapper's result field and
                // a null error.
                callback(null, res.result);
            });
        }

        public void GetEventLeaderboard(string eventId, bool previous, System.Action<ResponseError, UserSeasonLeaderboard> callback)
        {
            // The keys are sent as they stand in the POST body, with previous kept as a bool.
            var data = new Dictionary<string, object>();
            data["event_id"] = eventId;
            data["previous"] = previous;
            ClientManager.Instance.Client.At("/live-events/user-leaderboard").Body(data).Post<OZResponseWrapper<UserSeasonLeaderboard>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Same request and callback shape as GetEventLeaderboard, but it posts to the guild
        /// leaderboard path and reads a GuildsLeaderboardResponse instead.
        /// </summary>
        public void GetEventGuildLeaderboard(string eventId, bool previous, System.Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            var data = new Dictionary<string, object>();
            data["event_id"] = eventId;
            data["previous"] = previous;
            ClientManager.Instance.Client.At("/live-events/guild-leaderboard").Body(data).Post<OZResponseWrapper<GuildsLeaderboardResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }
    }

    /// <summary>
    /// Maps the JSON array under "live_events" onto the list of LiveOpsEvent objects.
    /// </summary>
    public class LiveEventsResponse
    {
        [JsonProperty("live_events")]
        public List<LiveOpsEvent> liveOpsEvents;
    }
}
