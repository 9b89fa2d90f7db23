/*
 * Caches the event list from the event service and forwards match and leaderboard requests to it.
 * ListEvents must have succeeded before GetCurrentEvent, which reads the cached list. On error,
 * ListEvents never runs its callback and keeps any earlier list.
 */
using BELNEZA.Client.Service;
using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Client;

public class EventManager : MonoBehaviour {

    private static EventManager _instance;

    private List<EventInfo> _events;

    public static EventManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public List<EventInfo> Events
    {
        get
        {
            return _events;
        }
    }

    public void Awake()
    {
        _instance = this;
    }

    public void ListEvents(Action<List<EventInfo>> callback)
    {
        ClientManager.Instance.EventService.ListEvents(delegate (ResponseError err, List<EventInfo> events)
        {
            if (err != null)
                return;

            _events = events;

            callback(events);
        });
    }

    /// <summary>
    /// Returns the first event in list order that is available at the current UTC time in the
    /// user's time zone, or null when none is.
    /// </summary>
    public EventInfo GetCurrentEvent()
    {
        var currentTime = ClientManager.Instance.GetUTCTime();
        var userTimezone = ClientManager.Instance.User.TimeZone;

        for(int i = 0; i < _events.Count; i++)
        {
            if(_events[i].isAvailable(currentTime, userTimezone))
            {
                return _events[i];
            }
        }

        return null;
    }

    /// <summary>
    /// This and the two wrappers below pass either the error with a null result or a null error
    /// with the result.
    /// </summary>
    public void RequestMatch(string characterId, Action<ResponseError, MatchStartResponse> callback)
    {
        ClientManager.Instance.EventService.RequestMatch(characterId, delegate (ResponseError err, MatchStartResponse res)
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }

            callback(null, res);
        });
    }

    public void CompleteMatch(string characterId, int battleResult, Action<ResponseError, MatchCompleteResponse> callback)
    {
        ClientManager.Instance.EventService.CompleteMatch(characterId, battleResult, delegate (ResponseError err, MatchCompleteResponse res)
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }

            callback(null, res);
        });
    }
    
    public void GetLeaderboard(Action<ResponseError, LeaderboardWrapper>callback)
    {
        ClientManager.Instance.EventService.GetLeaderboard(delegate(ResponseError err, LeaderboardWrapper res)
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }

            callback(null, res);
        });
    }
}
