/*
 * Thin static wrappers over the client's live-events service. They fetch the current live-ops
 * events and the current or previous leaderboards of an event, for users or for guilds. Each call
 * is asynchronous, and the caller's callback runs only when the service reports no error, so its
 * error argument is then null. IsGuildEvent classifies an event's data by its user type.
 */
using System;
using System.Collections.Generic;
using Hail.Frontend.Services;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace Hail
{
    public class LiveOpsEventsManager
    {
        public LiveOpsEventsManager()
        {
        }

        public static void GetCurrentLiveOpsEvents(Action<ResponseError, List<LiveOpsEvent>> callback )
        {
            // On error the method returns without calling back, so the caller hears nothing; on
            // success only the event list is passed on, not the whole response.
            ClientManager.Instance.LiveEventsService.GetLiveEvents((err, res) => {
                if (err != null) {
                    return;
                }
                callback(err, res.liveOpsEvents);
            });

        }

        public static void GetUserLeaderboardForLiveOpsEvent(string eventId, Action<ResponseError, UserSeasonLeaderboard> callback)
        {
            // The false argument asks for the running leaderboard; the "Previous" variant below
            // passes true.
            ClientManager.Instance.LiveEventsService.GetEventLeaderboard(eventId, false, (err, res) => {
                if (err != null)
                {
                    return;
                }
                callback(err, res);
            });
        }

        public static void GetPreviousUserLeaderboardForLiveOpsEvent(string eventId, Action<ResponseError, UserSeasonLeaderboard> callback)
        {
            ClientManager.Instance.LiveEventsService.GetEventLeaderboard(eventId, true, (err, res) => {
                if (err != null)
                {
                    return;
                }
                callback(err, res);
            });
        }

        public static void GetGuildLeaderboardForLiveOpsEvent(string eventId, Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            // The guild boards use the same current-or-previous flag, false here and true in the
            // variant below.
            ClientManager.Instance.LiveEventsService.GetEventGuildLeaderboard(eventId, false, (err, res) => {
                if (err != null)
                {
                    return;
                }
                callback(err, res);
            });
        }

        public static void GetPreviousGuildLeaderboardForLiveOpsEvent(string eventId, Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            ClientManager.Instance.LiveEventsService.GetEventGuildLeaderboard(eventId, true, (err, res) => {
                if (err != null)
                {
                    return;
                }
                callback(err, res);
            });
        }

        public static bool IsGuildEvent(LiveOpsEventData data)
        {
            // The comparison is exact and case-sensitive, so only "GUILD" counts as a guild event.
            if (data.UserType.Equals("GUILD")) {
                return true;
            }
            return false;
        }
    }
}
