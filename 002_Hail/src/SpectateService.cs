/*
 * Lets the client watch another player's match: it asks the server to spectate by nickname, keeps
 * the resulting match id, and listens on the socket for match actions and match messages. Incoming
 * actions go straight to ActorManager when an AISystem instance exists and are queued in
 * MissedActions otherwise. GetMatchCommands, SendCheer, LeaveMatch and OnReconnect all use the
 * stored match id, so SpectateMatch must succeed first; CleanUp resets it.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Simulation;

public class SpectateService
{
	const string MATCH_ACTION_MESSAGE = "/spectate/match-action";

	private string _matchId;
	/// <summary>
	/// Holds actions received before AISystem exists; this class only appends to it and clears it,
	/// so draining it is left to its readers. Every call to ListenToSpectateMessages or
	/// StopListeningToSpectateMessages empties it.
	/// </summary>
	public List<HailMatchAction> MissedActions = new List<HailMatchAction>();

	public SpectateService(){}

	public void SpectateMatch(string targetNickname, System.Action<ResponseError, SpectateMatchResponse> callback)
	{
		// Handlers are registered before the request so that actions pushed right after the server
		// answers are caught.
		ListenToSpectateMessages();

		Dictionary<string, object> wrapper = new Dictionary<string, object>();
		wrapper["nickname"] = targetNickname;

		ClientManager.Instance.Client.At("/match/spectate")
			.ForceSocket()
			.Body(wrapper)
			.Get<OZResponseWrapper<SpectateMatchResponse>>(
				(ResponseError err, OZResponseWrapper<SpectateMatchResponse> res) => {
					if (err != null || res == null)
					{
						callback(err, null);
						return;
					}

					// save matchId for sending commands/cheers
					if (res.result != null && res.result.Match != null)
					{
						_matchId = res.result.Match.match_id;
						// Only a response with a Match sets the id and spectator list; otherwise
						// the callback still gets the result, but later calls see no match id.
						ClientManager.Instance.HailPVPService.Spectators = res.result.Spectators;
					}

					callback(null, res.result);
				}
			);
	}

	/// <summary>
	/// Removes the handlers first, then posts leave-spectate; errors are dropped and _matchId is
	/// kept until CleanUp.
	/// </summary>
	public void LeaveMatch()
	{
		StopListeningToSpectateMessages();

		Dictionary<string, object> wrapper = new Dictionary<string, object>();
		wrapper["match_id"] = _matchId;

		ClientManager.Instance.Client.At ("/match/leave-spectate")
			.ForceSocket()
			.Body(wrapper)
			.Post<BaseResponseWrapper>(
				(ResponseError err, BaseResponseWrapper res) => {
					if (err != null)
					{
					}
				}
			);
	}

	public void GetMatchCommands(System.Action<ResponseError, GetMatchCommandsResponse> callback)
	{
		// Fails synchronously through the callback when no match has been joined or after CleanUp.
		if (string.IsNullOrEmpty(_matchId))
		{
			callback(new ResponseError("ID_MATCH_ID_EMPTY"), null);
			return;
		}
		
		Dictionary<string, object> wrapper = new Dictionary<string, object>();
		wrapper["match_id"] = _matchId;
		
		ClientManager.Instance.Client.At("/match/get-match-commands")
			.Body(wrapper)
			.Post<OZResponseWrapper<GetMatchCommandsResponse>>(
				(ResponseError err, OZResponseWrapper<GetMatchCommandsResponse> res) => {
					if (err != null || res == null)
					{
						callback(err, null);
						return;
					}

					callback(null, res.result);
				}
			);
	}

	public void SendCheer(int slot)
	{
		if (string.IsNullOrEmpty(_matchId)) {
			return;
		}

		MatchMessage message = new MatchMessage();
		message.MatchId = _matchId;
		message.Slot = slot;

		ClientManager.Instance.Client.At("/match/cheer")
			.Body(message)
			.Post<BaseResponseWrapper>(
				(ResponseError err, BaseResponseWrapper res) => {
					if (err != null) {
						return;
					}
				}
			);		
	}

	public void ListenToSpectateMessages()
	{
		// Calling Stop first clears earlier handlers so repeated calls do not subscribe twice, but
		// it also empties MissedActions.
		StopListeningToSpectateMessages();

		ClientManager.Instance.Client.On<HailMatchAction>(MATCH_ACTION_MESSAGE, OnMatchAction);		
		ClientManager.Instance.Client.On<MatchMessage> ("/match/message", OnMatchMessage);
	}

	public void StopListeningToSpectateMessages()
	{
		ClientManager.Instance.Client.Off(MATCH_ACTION_MESSAGE);
		ClientManager.Instance.Client.Off ("/match/message");

		MissedActions.Clear();
	}

	public void CleanUp()
	{
		MissedActions.Clear();
		_matchId = string.Empty;
	}

	public void OnMatchAction(ResponseError error, HailMatchAction action)
	{
		if (error != null || action == null) {
			return;
		}

		if(AISystem.Instance == null) 
		{
			MissedActions.Add(action);
		} 
		else 
		{			
			ActorManager.Instance.ProcessPvpAction(action, null);
		}
	}

	public void OnReconnect()
	{
		// if we're in a match, rejoin it
		if (!string.IsNullOrEmpty(_matchId))
		{
			// Rejoins with the stored id, then re-registers the listeners, which also clears
			// MissedActions.
			ClientManager.Instance.HailPVPService.RejoinMatch(_matchId, true);
			ListenToSpectateMessages();
		}
	}

	void OnMatchMessage(ResponseError error, MatchMessage message) {
		ClientManager.Instance.HailPVPService.OnMatchMessage(error, message);
	}
}
