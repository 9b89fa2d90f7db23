/*
 * Runs the client side of a PVP match over the shared network client. It requests, reconnects to
 * or cancels a match, listens for server push messages, relays card actions, and reports the final
 * result. Each request method first calls SetUpMatchBeforeRequest, which resets per-match state,
 * stores the found-match callback and registers push handlers through WaitForMatch. The matchFound
 * push then sets _matchID, which SendReady, SendAction, SendMatchComplete and the room calls all
 * read. Ready becomes true from the startGame push or from the fallback timer started in
 * SendReady. Cards played by the local team are counted per match and also totalled per user in
 * PlayerPrefs, and the top total is sent with the completion report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Guild.Shared;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Simulation;
using BELNEZA.Telemetry;
using UnityEngine;
using Facebook.Unity;
using Hail.UI;
using Newtonsoft.Json;

public class HailPVPService
{
	/// <summary>
	/// Room event for emotes, spectator counts and cheers. JoinMatchRoom registers it and
	/// StopListeningToMatchMessages removes it; StopListening leaves it in place.
	/// </summary>
	public const string MATCH_MESSAGE_EVENT = "/match/message";
	const string MATCH_FOUND_MESSAGE = "matchFound";
	const string PVP_ACTION_MESSAGE = "pvpAction";
	const string START_GAME = "startGame";
	const string REVENGE_MESSAGE = "revengeMessage";
	const string OPPONENT_DISCONNECTED = "oppDisconnected";
	const string OPPONENT_RECONNECTED = "oppReconnected";
	const string CHECK_CONNECTION_MESSAGE = "checkConnection";
	const string CONNECTION_VERIFIED_MESSAGE = "connectionVerified";
	const int CHECK_CONN_INTERVAL_MS = 10000;
	bool _waitingForConnectionVerify = false;
	/// <summary>
	/// Latch so the opponent-left callout shows once per match; ResetVariables clears it.
	/// </summary>
	bool _opponentDisconnectedMessageReceived;

	/// <summary>
	/// Set by OnStartGame or by the SendReady fallback timer, whichever comes first; ResetVariables
	/// sets it back to false.
	/// </summary>
	public bool Ready{ get; private set; }
	public int Spectators{ get; set; }
	/// <summary>
	/// Server start time of the match. It is taken from the reconnect reply, the ready reply or the
	/// startGame push, and ExecuteAction may overwrite it when per-action sync is on.
	/// </summary>
	public double StartTimestamp = 0;

	/// <summary>
	/// Slot the server assigned to this client, copied from response.pc.slot when a match is found
	/// or resumed.
	/// </summary>
	public int ClientSlot = 0;
	/// <summary>
	/// Incremented on every MatchHeartBeat call and zeroed by a successful reply or by a matchFound
	/// push, so it counts heartbeats in a row that got no answer.
	/// </summary>
	public int MissedHeartBeats = 0;
	public bool HasSlowConnection = false;

	// In ms, as returned by BELNEZA.Client.BaseResponseWrapper.ProcessingTimeMS
	public float HeartBeatResponseTime = 0f;
	public const float CriticalConnectionThreshold = 500f;
	/// <summary>
	/// MatchHeartBeat compares with a strict greater-than: a 450 ms reply marks the connection
	/// slow, and exactly 400 ms does not.
	/// </summary>
	public const float SlowConnectionThreshold = 400f;

	public HailMatchFoundResponse CurrentMatch = null;


	/// <summary>
	/// Handle for SendReady's fallback timer. OnStartGame and ResetVariables dispose it so it
	/// cannot set Ready after the game has started or the state was reset.
	/// </summary>
	IDisposable _readyTimeout;

	// was on a tournament when match was found
	string _tournament;
	/// <summary>
	/// Starts true, but ResetVariables and WaitForMatch both set it to false.
	/// SendTrainingMatchRequest therefore sets it only after its setup call.
	/// </summary>
	bool _isTraining = true;
	/// <summary>
	/// Set only when a direct-battle match is found; StopListening and ResetVariables clear it.
	/// </summary>
	bool _isRevenge = false;
	bool _pageClosed = false;

	public bool IsTraining { get { return _isTraining; } }
	public bool IsRevenge { get { return _isRevenge; } }

	/// <summary>
	/// Receiver for the accepted matchFound push and for request errors. It is replaced by each
	/// request setup and by WaitForMatch when that is given a callback.
	/// </summary>
	Action<ResponseError, HailMatchFoundResponse> _findMatchCallback;
	/// <summary>
	/// Null until OnMatchFound accepts a push or a reconnect succeeds. While it is set, further
	/// matchFound pushes are ignored. Most in-match calls stop early when it is empty.
	/// </summary>
	string _matchID;
	IDisposable _matchRequestTimer;
	/// <summary>
	/// Server reply to the last match request. OnMatchFound uses its m_req_id to filter pushes, and
	/// it is posted back as the body of a cancel.
	/// </summary>
	MatchRequestResponse _matchRequestInfo;

	/// <summary>
	/// Cards played by the local team in the current match, keyed by card id. OnStartGame and
	/// ResetVariables replace it with an empty dictionary.
	/// </summary>
	Dictionary<string, SafeInt> _cardsUsed = new Dictionary<string, SafeInt>();
	/// <summary>
	/// -1 means the value has not been read yet. This field and the two below are loaded from game
	/// constants on first use and then kept.
	/// </summary>
	private int _sendActionMaxAttempts = -1;
	private int _sendActionTimeoutSeconds = -1;
	private int _waitForReadySeconds = -1;

	/// <summary>
	/// Unlike _matchID, ResetVariables does not clear this, so the parameterless RunSim can still
	/// replay the last match.
	/// </summary>
	string _previousMatchId = null;

	/// <summary>
	/// Filled by SendMatchComplete; it is cleared only by ClearCompletedMatchesList.
	/// </summary>
	List<PVPMatchCompleteResponse> _matchCompleteList = new List<PVPMatchCompleteResponse>();

	public void AddCompleteMatchToList ( PVPMatchCompleteResponse match )
	{
		_matchCompleteList.Add ( match );
	}

	public void ClearCompletedMatchesList ()
	{
		_matchCompleteList.Clear ();
	}

	public List<PVPMatchCompleteResponse> GetCompletedMatchesList ()
	{
		// Returns the list object itself, so changes made by the caller affect the stored list.
		return _matchCompleteList;
	}

	public void SendMatchRequest (
		Action<ResponseError, HailMatchFoundResponse> callback,
		List<UserCard> towers,
		List<UserCard> abilities,
		List<UserCard> cards,
		Action<MatchRequestResponse> matchRequestInfoCallback = null,
		string tournamentId = "" )
	{
		// Setup comes first so the push handlers and callback are in place before the request goes
		// out. The match itself arrives later as a matchFound push, and the POST reply only
		// carries request info.
		SetUpMatchBeforeRequest ( callback );

		var body = new Dictionary<string, object> ();
		body.Add ( "cards", cards );
		body.Add ( "tower", towers );
		body.Add ( "specials", abilities );
		body.Add ( "lat", ClientManager.Instance.Client.GetAverageLatency () );
		body.Add( "sim_version", BuildInfo.SimVersion );

		string path = "/match/request";

		if ( !string.IsNullOrEmpty ( tournamentId ) )
		{
			// Players below league 1 get an alert, and the callback gets an empty error; no
			// request is sent.
			if ( ClientManager.Instance.UserStat.League < 1 )
			{
				Alert.Show ( new Alert.Config ()
				{
					Title = "Invalid League",
					Message = "You need to be in League 1 or higher to play in tournaments.",
					UILayer = UILayer.POPUP,
				} );
				_findMatchCallback.Invoke ( new ResponseError (), null );
				return;
			}

			body.Add ( "tournament", tournamentId );
			_tournament = tournamentId;
			path = "/match/request/tournament";
		}
		else
		{
			// Clearing this makes SendMatchComplete use the non-tournament route.
			_tournament = null;
		} 

		// The first-time route overrides the tournament route while total wins stay below the
		// number of configured FTE battles. For example, 2 wins with 3 FTE battles goes to
		// /match/request/fte.
		if ( Setup.FTEEnabled && GamedataManager.Instance != null && ClientManager.Instance.UserStat.TotalWins < GamedataManager.Instance.Gamedata.FTEBattles.Items.Count )
		{
			path = "/match/request/fte";
		}

		ClientManager.Instance.Client.At ( path )
			.ForceSocket ()
			.Body ( body )
			.Post<OZResponseWrapper<MatchRequestResponse>> ( ( err, res ) =>
			{
				// Only errors reach the find-match callback here. A success just records the
				// request info and optionally passes it to matchRequestInfoCallback.
				if ( err != null )
				{
					_findMatchCallback.Invoke ( err, null );
					return;
				}
				if ( res != null )
				{
					_matchRequestInfo = res.result;
					if ( matchRequestInfoCallback != null )
						matchRequestInfoCallback.Invoke ( res.result );
				}
			} );
	}

	public void SendMatchReconnect ( Action<ResponseError, HailMatchFoundResponse> callback )
	{
		// With reconnect turned off, the caller gets (null, null), the same result as having no
		// match to resume.
		if ( !Setup.ReconnectMatch )
		{
			if ( callback != null )
				callback.Invoke ( null, null );
			return;
		}
		
		SetUpMatchBeforeRequest ( callback );

		var body = new Dictionary<string, string> ();
		body[ "match_id" ] = "";	// Request, empty match_id on this event

		ClientManager.Instance.Client.At ( "/match/reconnect" )
			.Body ( body )
			.Get<OZResponseWrapper<HailMatchFoundResponse>>( ( err, res ) =>
			{
				// A transport error and having no resumable match are both reported as (null,
				// null), so the caller cannot tell them apart.
				if ( err != null || res.result == null )
				{
					if ( callback != null )
						callback.Invoke ( null, null );
					return;
				}

				// Restores the same state OnMatchFound would set, and also the tournament id, so
				// the completion report picks the right route.
				ClientManager.Instance.HailPVPService.StartTimestamp = res.result.StartTimestamp;
				_matchID = res.result.match_id;
				_previousMatchId = res.result.match_id;
				ClientSlot = res.result.pc.slot;
				CurrentMatch = res.result;
				_tournament = res.result.TournamentConfigId;

				if ( callback != null )
					callback.Invoke ( null, res.result );

				// Runs after the callback and, now that _matchID is set, rejoins the match,
				// re-registers handlers and rejoins the room.
				OnReconnect ();
			} );
	}

	public void SendTrainingMatchRequest ( Action<ResponseError, HailMatchFoundResponse> callback,
		List<UserCard> towers,
		List<UserCard> abilities,
		List<UserCard> cards )
	{
		// Unlike SendMatchRequest, the training request sends no sim_version, does not force the
		// socket, and gives no request-info callback.
		SetUpMatchBeforeRequest ( callback );

		var body = new Dictionary<string, object> ();
		body.Add ( "cards", cards );
		body.Add ( "tower", towers );
		body.Add ( "specials", abilities );
		body.Add ( "lat", ClientManager.Instance.Client.GetAverageLatency () );

		_isTraining = true;

		ClientManager.Instance.Client.At ( "/match/request/train" )
				   .Body ( body )
				   .Post<OZResponseWrapper<MatchRequestResponse>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   _findMatchCallback.Invoke ( err, null );
						   return;
					   }
					   if ( res != null )
						   _matchRequestInfo = res.result;
				   } );
	}

	public void SendMatchRequestCancel ( Action<ResponseError> callback, bool isTournament = false )
	{
		// With no request info (the request reply has not arrived or a cancel already went
		// through), only the handlers are removed and the cancel succeeds locally.
		if ( _matchRequestInfo == null )
		{
			StopListening ();
			callback.Invoke ( null );
			return;
		}

		var path = "/match/cancel";
		if ( isTournament )
		{
			path = "/match/cancel/tournament";
		}

		ClientManager.Instance.Client.At ( path )
			.Background ()
			.Body ( _matchRequestInfo )
			.Post<BaseResponseWrapper> ( ( err, res ) =>
			{
				// On error, the handlers and the request info are kept, so the cancel can be sent
				// again.
				if ( err != null )
				{
					callback.Invoke ( err );
					return;
				}

				StopListening ();

				callback.Invoke ( null );
				// Cleared after the callback, so the callback can still see the old request info.
				_matchRequestInfo = null;
			} );
	}


	public void OnReconnect ()
	{
		// Runs only when a match id is known. The room must be joined after ListenToMessages
		// because that call removes the room handler.
		if ( !string.IsNullOrEmpty ( _matchID ) )
		{
			RejoinMatch ( _matchID, false );
			ListenToMessages ();
			JoinMatchRoom ();
		}
	}

	public void RejoinMatch ( string matchId, bool isSpectate )
	{
		var body = new Dictionary<string, object> ();
		body.Add ( "match_id", matchId );
		body.Add ( "spectate", isSpectate );

		ClientManager.Instance.Client.At ( "/match/rejoin-match" )
				   .ForceSocket ()
				   .Body ( body )
				   .Post<BaseResponseWrapper> ( ( err, res ) =>
				   {
					   // The reply is ignored, including errors.
					   if ( err != null ) { }
				   } );
	}

	void SetUpMatchBeforeRequest ( Action<ResponseError, HailMatchFoundResponse> callback )
	{
		// Order matters. The reset wipes the old match id and callback, the new callback is
		// stored, and WaitForMatch is passed null so it keeps that callback. The 500-second
		// timeout has an empty callback, so it does nothing when it fires.
		ResetVariables ();
		_findMatchCallback = callback;
		WaitForMatch ( 500, () => { }, null );
	}

	void OnMatchFound ( ResponseError err, HailMatchFoundResponse response )
	{
		// Reset even when the push is ignored below.
		MissedHeartBeats = 0;

		// Only the first push per match is accepted; duplicates are dropped.
		if ( _matchID != null )
			return;

		// For matchmade requests, a push is dropped if its request id differs from ours. If either
		// id is missing, or the match is direct, the push is accepted.
		if ( _matchRequestInfo != null &&
			 _matchRequestInfo.directMatch == false &&
			 response.pc.MatchRequestId != null &&
			 !string.IsNullOrEmpty ( _matchRequestInfo.m_req_id ) &&
			 !response.pc.MatchRequestId.Equals ( _matchRequestInfo.m_req_id ) )
			return;

		_matchID = response.match_id;
		_previousMatchId = response.match_id;
		ClientSlot = response.pc.slot;
		CurrentMatch = response;

		if ( _findMatchCallback != null )
			_findMatchCallback.Invoke ( err, response );
	}

	public void WaitForMatch ( int timeoutSeconds, Action timeoutCallback, Action<ResponseError, HailMatchFoundResponse> matchFoundCallback = null )
	{
		// A passed callback replaces the stored one, and the match id is cleared so the next push
		// is accepted.
		if ( matchFoundCallback != null )
		{
			_findMatchCallback = matchFoundCallback;
			_matchID = null;
		}

		_isTraining = false;

		ListenToMessages ();
		
		// The timer result is queued onto the main thread before the check, and the timeout
		// callback fires only if no match was accepted by then. For example, 30 seconds becomes
		// 30000 ms.
		_matchRequestTimer = EasyTimer.SetTimeout ( () =>
		{
			MainThreadManager.Instance.QueueEvent(() => {
				if ( _matchID == null )
					timeoutCallback.Invoke ();
			});
		}, timeoutSeconds * 1000 );
	}

	void ListenToMessages ()
	{
		// Removing first stops a handler from being registered twice. This also drops the room
		// event, so callers must call JoinMatchRoom again, as OnReconnect does.
		StopListening ();
		StopListeningToMatchMessages ();

		ClientManager.Instance.Client.On<HailMatchFoundResponse> ( MATCH_FOUND_MESSAGE, OnMatchFound );
		ClientManager.Instance.Client.On<HailMatchAction> ( PVP_ACTION_MESSAGE, OnPVPAction );
		ClientManager.Instance.Client.On<StartGameMessage> ( START_GAME, OnStartGame );
		ClientManager.Instance.Client.On<OpponentDisconnectedMessage> ( OPPONENT_DISCONNECTED, OnOpponentDisconnected );
		ClientManager.Instance.Client.On<OpponentReconnectedMessage> ( OPPONENT_RECONNECTED, OnOpponentReconnected );
	}

	public void StopListening ()
	{
		// Also removes the connection-check events. The room event is left for
		// StopListeningToMatchMessages.
		ClientManager.Instance.Client.Off ( MATCH_FOUND_MESSAGE );
		ClientManager.Instance.Client.Off ( PVP_ACTION_MESSAGE );
		ClientManager.Instance.Client.Off ( START_GAME );
		ClientManager.Instance.Client.Off ( OPPONENT_DISCONNECTED );
		ClientManager.Instance.Client.Off ( CHECK_CONNECTION_MESSAGE );
		ClientManager.Instance.Client.Off ( CONNECTION_VERIFIED_MESSAGE );

		// Any stop, including cancel and match completion, ends the revenge flag.
		_isRevenge = false;
	}

	public void StopListeningToMatchMessages ()
	{
		ClientManager.Instance.Client.Off ( MATCH_MESSAGE_EVENT );
	}

	public void JoinMatchRoom ()
	{
		ClientManager.Instance.Client.On<MatchMessage> ( MATCH_MESSAGE_EVENT, OnMatchMessage );
	}

	public void StopWaitingForMatch ()
	{
		if ( _matchRequestTimer != null )
		{
			_matchRequestTimer.Dispose ();
			_matchRequestTimer = null;
		}

		StopListening ();
	}

	public void LeaveMatchRoom ()
	{
		// Room messages stop locally even when there is no match id to report to the server.
		StopListeningToMatchMessages ();

		if ( !string.IsNullOrEmpty ( _matchID ) )
		{
			var body = new Dictionary<string, object> ();
			body.Add ( "match_id", _matchID );

			ClientManager.Instance.Client.At ( "/match/leave-room" )
					   .ForceSocket ()
					   .Body ( body )
					   .Post<BaseResponseWrapper> ( ( err, res ) =>
					   {
						   if ( err != null ) { }
					   } );
		}
	}

	public void CleanUp ()
	{
		StopListening ();
		StopListeningToMatchMessages();
		ResetVariables ();
	}

	void ResetVariables ()
	{
		// Does not touch _previousMatchId, _tournament, ClientSlot, the completed-match list or
		// the stored find-match callback.
		_waitingForConnectionVerify = false;
		_opponentDisconnectedMessageReceived = false;
		_matchRequestInfo = null;
		_matchID = null;
		_cardsUsed = new Dictionary<string, SafeInt> ();
		_isRevenge = false;
		_isTraining = false;

		// Both timers are disposed so a late fire cannot act on the new match.
		if ( _readyTimeout != null )
		{
			_readyTimeout.Dispose ();
			_readyTimeout = null;
		}

		if ( _matchRequestTimer != null )
		{
			_matchRequestTimer.Dispose ();
			_matchRequestTimer = null;
		}

		Spectators = 0;
		Ready = false;
		StartTimestamp = 0;
		CurrentMatch = null;
	}

	public void OnMatchMessage ( ResponseError error, MatchMessage message )
	{
		if ( error != null )
			return;

		// Dispatch by message type. IsPlayer and cheers use the team index, where team 0 is the
		// local side.
		if ( message.Type == MatchMessageType.EMOTE )
		{
			// Emotes with an empty id are ignored.
			if ( !string.IsNullOrEmpty ( message.EmoteId ) )
			{
				EmoteInfo rv = new EmoteInfo ();
				rv.EmoteId = message.EmoteId;
				rv.IsPlayer = AISystem.SlotToTeam ( message.Slot ) == 0;
				GameEventsManager.Instance.BroadcastMessage("EMOTE_MESSAGE", rv);
			}
		}
		else if ( message.Type == MatchMessageType.SPECTATE_COUNT )
		{
			Spectators = message.Spectators;
			// The HUD is updated only when one exists; the count is stored either way.
			if ( BattleHudManager.Instance != null )
				BattleHudManager.Instance.UpdateSpectators ( Spectators );
		}
		else if ( message.Type == MatchMessageType.CHEER )
		{
			GameEventsManager.Instance.BroadcastMessage("ON_SPECTATOR_CHEER", AISystem.SlotToTeam ( message.Slot ));
		}	
	}

	public void SendReady ( List<BaseAISystemCommand> serializedCommands )
	{
		var body = new Dictionary<string, object> ();
		body [ "match_id" ] = _matchID;

		// Commands are added only when the list is non-empty, so an empty list sends just the
		// match id.
		if ( serializedCommands != null && serializedCommands.Count > 0 )
		{
			body [ "serialized_commands" ] = serializedCommands;
		}

		// Defaults to 10 seconds when the constant is missing, so the timer fires after 10000 ms.
		if ( _waitForReadySeconds < 0 )
			_waitForReadySeconds = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ( "pvp_wait_for_ready_seconds", 10 );

		// if we don't receive the start game message (due to connection issues)
		// we'll just start the game anyway.
		_readyTimeout = EasyTimer.SetTimeout ( () =>
		 {
			 Ready = true;
		 }, _waitForReadySeconds * 1000 );

		ClientManager.Instance.Client.At ( "/match/ready" )
				   .ForceSocket ()
				   .Body ( body )
				   .Post<OZResponseWrapper<StartGameMessage>> ( ( err, res ) =>
				   {
					   // The reply only records the start time and does not set Ready; that waits
					   // for the push or the timer.
					   if ( err != null ) {  return; }
					   if ( res != null && res.result != null )
					   {
						   StartTimestamp = res.result.StartTimestamp;
					   }

				   } );
	}

	public void SendAction ( int x, int y, int level, string cardId, int tick, int buffer, Action<bool> commandCallback)
	{
		// Without a running simulation, it returns without calling the callback. A missing match
		// id reports false instead.
		if ( AISystem.Instance == null )
			return;

		if ( string.IsNullOrEmpty ( _matchID ) )
		{
			if ( commandCallback != null )
				commandCallback.Invoke ( false );
			return;
		}

		// The command carries the slot of team 0, the local player.
		var clientSlot = AISystem.TeamToSlot ( 0 );

		// Generate action to be sent over the wire to all PVP participants
		var action = new HailMatchAction ();
		action.match_id = _matchID;
		action.Latency = ClientManager.Instance.Client.GetAverageLatency ();

		var cmd = new UseCardAISystemCommand ( clientSlot, level, cardId, tick, buffer, x, y, AISystem.Instance );
		// The full type name is set explicitly on the command.
		cmd.TypeName = "BELNEZA.Simulation.UseCardAISystemCommand";
		action.Command = cmd;
		
		// Default is one attempt with a 5-second timeout, sent in the background over the socket.
		if ( _sendActionMaxAttempts < 0 )
			_sendActionMaxAttempts = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ( "battle_send_action_max_attempts", 1 );

		if ( _sendActionTimeoutSeconds < 0 )
			_sendActionTimeoutSeconds = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ( "battle_send_action_timeout_seconds", 5 );

		ClientManager.Instance.Client.At ( "/match/act" )
				   .ForceSocket ()
				   .Background ()
				   .MaxAttempts ( _sendActionMaxAttempts )
				   .Timeout ( _sendActionTimeoutSeconds )
				   .Body ( action )
				   .Post<OZResponseWrapper<HailMatchAction>> ( ( err, res ) =>
				   {
					   // Server must validate and send back the action
					   bool valid = err == null && res != null && ActorManager.Instance.ValidatePvpAction ( action );
					   if ( !valid )
					   {
						   if ( commandCallback != null )
							   commandCallback.Invoke ( false );
						   return;
					   }

					   ExecuteAction ( res.result, commandCallback );
				   } );
	}

	public void UpdateUsedCards ( string cardId)
	{
		// Adds the card at 0 on first use so the increment below works.
		if ( !_cardsUsed.ContainsKey ( cardId ) )
			_cardsUsed.Add ( cardId, 0 );

		_cardsUsed [ cardId ] += 1;
		IncreaseFavoriteCardsPlayerPrefs ( cardId );
	}

	void IncreaseFavoriteCardsPlayerPrefs ( string card )
	{
		// Any failure while reading, counting or saving is swallowed, so play continues when prefs
		// or JSON fail.
		try
		{
			var userCardsUsed = GetFavoritePlayerCards ();

			if ( !userCardsUsed.ContainsKey ( card ) )
			{
				userCardsUsed.Add ( card, 0 );
			}
			userCardsUsed [ card ]++;

			PlayerPrefs.SetString ( PlayerPrefsFavoriteCardKey (), JsonConvert.SerializeObject ( userCardsUsed ) );

		}
		catch ( Exception )
		{
		}
	}

	string PlayerPrefsFavoriteCardKey ()
	{
		// The user id is part of the key, so each account on a device keeps its own totals.
		return string.Format ( "user_favorite_cards_{0}", ClientManager.Instance.User.Id );
	}

	Dictionary<string,int> GetFavoritePlayerCards ()
	{
		string playerPrefsKey = PlayerPrefsFavoriteCardKey ();
		Dictionary<string, int> playerCardsUsed = null;

		// A missing key or unreadable JSON both give an empty dictionary.
		if ( PlayerPrefs.HasKey ( playerPrefsKey ) )
		{
			try
			{
				playerCardsUsed = JsonConvert.DeserializeObject<Dictionary<string, int>> ( PlayerPrefs.GetString ( playerPrefsKey ) );
			}
			catch ( Exception )
			{
			}
		}
		if ( playerCardsUsed == null )
		{
			playerCardsUsed = new Dictionary<string, int> ();
		}

		return playerCardsUsed;
	}

	UserCard GetFavoriteCardAndCount ()
	{
		var cards = GetFavoritePlayerCards ();
		int count = 0;
		string favCard = null;
		// Keeps the card with the highest count. Because the comparison is strict, a tie keeps the
		// card seen first in dictionary order. With counts {a:3, b:5}, b wins with 5.
		foreach( var card in cards.Keys )
		{
			if (cards[card] > count)
			{
				favCard = card;
				count = cards[card];
			}
		}
		// Returns null when nothing was recorded, so fav_card is sent as null.
		if ( favCard == null || count == 0 )
			return null;

		return new UserCard () { ID = favCard, Accumulated = count };
	}

	public void SendCurrentTick ( int currentTick )
	{
		var body = new Dictionary<string, object> ();
		body [ "current_tick" ] = currentTick;
		body [ "match_id" ] = _matchID;

		// The tick is sent without forcing the socket, and the reply is ignored.
		ClientManager.Instance.Client.At ( "/match/send-tick" )
				   .Body ( body )
				   .Post<BaseResponseWrapper> ( ( err, res ) =>
				   {
					   if ( err != null ) {  }
				   } );
	}

	public void OnPVPAction( ResponseError err, HailMatchAction action )
	{
		// Server pushes, including the opponent's actions, run without a callback and only while a
		// match is active and the action validates.
		if( AISystem.Instance == null || string.IsNullOrEmpty(_matchID) || err != null || !ActorManager.Instance.ValidatePvpAction(action) )
			return;

		ExecuteAction ( action );
	}

	void ExecuteAction(HailMatchAction action, Action<bool> successCallback = null)
	{
		// Start-time sync runs before the null and match-id checks. It needs a non-null action and
		// the constant enabled, and it reports telemetry when the times differ.
		if ( action != null
		&& GamedataManager.Instance.Gamedata.Constants.GetBoolConstant ( "PVP_STARTTIME_SYNC_PER_ACT", false )
		&& ClientManager.Instance.HailPVPService.StartTimestamp != action.startTimestamp )
		{
			TelemetryManager.Instance.ReportStartTimeDesync ( action.match_id, ClientManager.Instance.HailPVPService.StartTimestamp, action.startTimestamp );
			// for now we'll just sync the start time on the client since we don't want the game to crash for the user
			ClientManager.Instance.HailPVPService.StartTimestamp = action.startTimestamp;
		}

		if ( action == null || string.IsNullOrEmpty ( _matchID ) )
		{
			if ( successCallback != null )
				successCallback.Invoke ( false );
			return;
		}

		// Actions for any other match are rejected with false.
		if ( !_matchID.Equals ( action.match_id ) )
		{
			if ( successCallback != null )
				successCallback.Invoke ( false );
			return;
		}

		// The callback goes to ProcessPvpAction, which reports the outcome when the action is
		// processed. Used cards are counted only for processed actions from team 0.
		var processed = ActorManager.Instance.ProcessPvpAction ( action, successCallback );
		if(processed)
		{
			var slot = action.Command.Slot;
			var isPlayer = AISystem.SlotToTeam (slot) == 0;

			if ( isPlayer )
			{
				UpdateUsedCards ( action.Command.CardId );
			}
		}

	}

	public void OnStartGame( ResponseError err, StartGameMessage action )
	{
		// Card counts restart when the game actually starts.
		_cardsUsed = new Dictionary<string, SafeInt> ();

		if ( _readyTimeout != null )
		{
			_readyTimeout.Dispose ();
			_readyTimeout = null;
		}

		// A null message, as sent by OnOpponentDisconnected, still makes the game ready but keeps
		// the current timestamp.
		if ( action != null )
			StartTimestamp = action.StartTimestamp;
		Ready = true;
	}

	public void SendMatchComplete ( SafeInt result, SafeInt stars, int opponentStars, string serializedGameData, string gameEndType, AISystem.State state, Action<ResponseError, PVPMatchCompleteResponse> callback )
	{
		// Handlers are removed first, so action and start pushes no longer reach this service
		// after the report.
		StopListening ();

		var cardUsed = new Dictionary<string, int> ();
		// SafeInt counts are copied into plain ints for serializing and hashing.
		foreach ( var card in _cardsUsed.Keys )
		{
			cardUsed.Add ( card, _cardsUsed [ card ] );
		}

		var body = new Dictionary<string, object> ();
		body [ "match_id" ] = _matchID;
		body [ "result" ] = (int)result;
		body [ "stars" ] = (int)stars;
		body [ "opp_stars" ] = opponentStars;
		body [ "cards" ] = cardUsed;
		// The hash input is the match id followed by result, stars and the card-count JSON, in
		// that order. Changing the order or the serialization changes the hash.
		body [ "req_hash" ] = ClientManager.Instance.Hash256 ( _matchID + result + stars + JsonConvert.SerializeObject(cardUsed) );
		// Reads the simulation's end tick, so the simulation must still exist when this is called.
		body [ "last_tick" ] = AISystem.Instance.CurrentState.MatchEndedTick;

		body [ "state" ] = state;
		body [ "game_end_type" ] = gameEndType;

		body[ "game_data" ] = serializedGameData;

		body ["fav_card"] = GetFavoriteCardAndCount();

		string path = "/match/complete";

		bool isTournament = false;
		// The route follows _tournament, which is set at request or reconnect. isTournament is
		// captured now because the reply clears _tournament.
		if ( !string.IsNullOrEmpty( _tournament ) )
		{
			path = "/match/complete/tournament";
			isTournament = true;
		}

		ClientManager.Instance.Client.At ( path )
				   .ForceSocket ()
				   .Body ( body )
				   .Post<OZResponseWrapper<PVPMatchCompleteResponse>> ( ( err, res ) =>
				   {
					   // Cleared on every reply, errors included, even when there is no callback.
					   _tournament = null;
					   if ( callback == null )
						   return;
					   if ( err != null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }
					   if ( res == null || res.result == null )
					   {
						   callback.Invoke ( null, null );
						   return;
					   }
					   res.result.IsTournament = isTournament;

					   if ( res.result.DropsRewarded )
					   {
						   if ( res.result.Drops != null )
						   {
							   for ( int i = 0; i < res.result.Drops.Count; i++ )
							   {
								   var itemId = res.result.Drops[i].GetID();

								   // Only drops whose id starts with pvp_chest_ are announced to
								   // the inventory.
								   if ( itemId.StartsWith ( "pvp_chest_" ) )
								   {
									   InventoryManager.Instance.NewChestReceived ( itemId );
								   }
							   }
						   }
					   }
					   // A value of -1 means daily rewards were not included. 0 and above are
					   // applied.
					   if ( res.result.DailyRewards > -1 )
					   {
						   ClientManager.Instance.UserService.DailyRewards = res.result.DailyRewards;
					   }

					   // Stored before the callback, so the list already holds this result when
					   // the callback runs.
					   AddCompleteMatchToList ( res.result );

					   callback.Invoke ( null, res.result );
				   } );
	}

	public void SendEmote(string emoteId)
	{
		// Does nothing outside a match, and the reply is ignored.
		if ( string.IsNullOrEmpty ( _matchID ) )
			return;

		var message = new MatchMessage ();
		message.MatchId = _matchID;
		message.EmoteId = emoteId;
		message.Slot = AISystem.TeamToSlot ( 0 );

		ClientManager.Instance.Client.At ( "/match/emote" )
				   .Body ( message )
				   .Post<BaseResponseWrapper> ( ( err, res ) =>
				   {
				   } );
	}


	void OnOpponentReconnected ( ResponseError err, OpponentReconnectedMessage message )
	{
	}

	void OnOpponentDisconnected ( ResponseError err, OpponentDisconnectedMessage message )
	{
		// The callout shows at most once per match. The forced start below applies only when the
		// push is for the current match.
		if ( _opponentDisconnectedMessageReceived )
			return;
		_opponentDisconnectedMessageReceived = true;
		GlobalCalloutsController.ShowCallout ( LocalizationManager.Instance.Localize ( "ID_BATTLE_HUD_OPPONENT_LEFT_MATCH" ), GlobalCalloutsController.GetPresetPosition ( GlobalCalloutsController.PresetPosition.TOP ), "Hail/1.0_Battle/BattleTextCalloutLong" );

		if ( message.match_id != _matchID )
			return;

		// Starts the game locally if start was still pending, so the remaining player does not
		// wait for the timer.
		if ( !Ready )
			OnStartGame ( null, null );
	}

	// ------ PVP Match Review ------

	public void GetMatchReplay ( ReplayOptions options, bool opponentTeam, Action<ResponseError, GetMatchReplayResponse> callback )
	{
		// Null options give (null, null) at once, with no request.
		if ( options == null )
		{
			callback.Invoke ( null, null );
			return;
		}

		var body = new Dictionary<string, object> ();
		body[ "match_id" ] = options.MatchId;
		body[ "opponent_team" ] = opponentTeam;
		body[ "debug" ] = options.IsDebug;

		// Guild fields are sent only when a guild id is set.
		if ( !string.IsNullOrEmpty ( options.GuildId ) )
		{
			body[ "guild_id" ] = options.GuildId;
			body[ "message_id" ] = options.MessageId;
			body[ "user_id" ] = options.UserId;
		}

		ClientManager.Instance.Client.At ( "/match/replay" )
				   .Body ( body )
				   .Post<OZResponseWrapper<GetMatchReplayResponse>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }
					   if ( res == null || res.result == null )
					   {
						   callback.Invoke ( null, null );
						   return;
					   }

					   callback.Invoke ( null, res.result );
				   } );
	}

	public void RunSim ( string matchId, Action<ResponseError, MatchSimResult> callback )
	{
		var body = new Dictionary<string, object> ();
		body[ "match_id" ] = matchId;
		// The sim runs on the server with a 60-second timeout, tagged with the client build
		// number.
		body[ "cl" ] = BuildInfo.CL;

		ClientManager.Instance.Client.At ( "/match/sim" )
				   .Body ( body )
				   .Timeout(60)
				   .Post<OZResponseWrapper<MatchSimResult>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }
					   if ( res == null || res.result == null )
					   {
						   callback.Invoke ( null, null );
						   return;
					   }

					   callback.Invoke ( null, res.result );
				   } );
	}

	public void GetMatchSimSnapshots ( string matchId, int startAt, int endAt, Action<ResponseError, MatchSimResult> callback )
	{
		var body = new Dictionary<string, object> ();
		body ["match_id"] = matchId;
		// Asks for snapshots for the tick range from startAt to endAt, using the same 60-second
		// timeout.
		body ["start_at_tick"] = startAt;
		body["end_at_tick"] = endAt;

		ClientManager.Instance.Client.At ( "/match/sim-snapshots" )
				.Body ( body )
				.Timeout ( 60 )
				.Post<OZResponseWrapper<MatchSimResult>> ( ( err, res ) =>
				{
					if ( err != null )
					{
						callback.Invoke ( err, null );
						return;
					}
					if ( res == null || res.result == null )
					{
						callback.Invoke ( null, null );
						return;
					}

					callback.Invoke ( null, res.result );
				} );
	}

	public void GetUserReplays ( Action<ResponseError, GetUserReplaysResponse> callback )
	{

		var body = new Dictionary<string, object> ();
        // Only history for the current simulation version is asked for.
        body["sim_version"] = BuildInfo.SimVersion;

		ClientManager.Instance.Client.At ( "/match/history" )
				   .Body ( body )
				   .Get<OZResponseWrapper<GetUserReplaysResponse>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }
					   if ( res == null || res.result == null )
					   {
						   callback.Invoke ( null, null );
						   return;
					   }

					   callback.Invoke ( null, res.result );
				   } );

	}

	public void GetLatestMatches ( Action<ResponseError, List<string>> callback)
	{
		ClientManager.Instance.Client.At ( "/match/latest-matches" )
				   .Get<OZResponseWrapper<List<string>>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }
					   // Only a null wrapper is checked, so res.result may still reach the
					   // callback as null.
					   if ( res == null )
					   {
						   callback.Invoke ( null, null );
						   return;
					   }

					   callback.Invoke ( null, res.result );
				   } );
	}

	public void RunSim ( string matchId = null )
	{
		// Replays the last match when no id is given. The result is kept only inside the local
		// simulation, and request errors are dropped silently.
		if ( matchId == null )
			matchId = _previousMatchId;

		int maxTicks = 10000;

		var options = new ReplayOptions ();
		options.MatchId = matchId;
		GetMatchReplay ( options, false, ( err, res ) =>
		{
			if ( err != null )
				return;

			var provider = new AISystemClientGameDataProvider ();
			var aiSystem = new AISystem ( provider, false, false, matchId, false );

			var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>> ( res.GameData );
			// Commands that fail to deserialize come back null and are skipped.
			var commands = ( ( Newtonsoft.Json.Linq.JArray ) data["SerializedCommands"] ).Select ( c => AISystem.GetDeserializedCommand ( c.ToString () ) ).Where ( c => c != null ).ToList ();
			var slot = Convert.ToInt32 ( data["ClientSlot"] );
			// The simulation runs from the recorded client's point of view.
			aiSystem.LocalPriority = slot;

			aiSystem.LoadSerializedCommands ( commands );

			// Ticks until the match ends, for at most 10000 ticks.
			for ( int i = 0; i < maxTicks; i++ )
			{
				aiSystem.Tick ();

				if ( aiSystem.MatchOver )
				{
					break;
				}
			}
		} );
	}

	public void GetMatchCommands ( Action<ResponseError, GetMatchCommandsResponse> callback )
	{
		if ( string.IsNullOrEmpty ( _matchID ) )
		{
			// With no active match, the callback gets the ID_MATCH_ID_EMPTY error and no request
			// is sent.
			callback.Invoke ( new ResponseError ( "ID_MATCH_ID_EMPTY" ), null);
			return;
		}

		var body = new Dictionary<string, object> ();
		body ["match_id"] = _matchID;

		ClientManager.Instance.Client.At ( "/match/get-match-commands" )
				   .Body ( body )
				   .Post<OZResponseWrapper<GetMatchCommandsResponse>> ( ( err, res ) =>
				   {
					   // A null wrapper with no error reaches the callback as (null, null).
					   if ( err != null || res == null )
					   {
						   callback.Invoke ( err, null );
						   return;
					   }

					   callback.Invoke ( null, res.result );
				   } );
	}

	public void SendRevengeMessage ( RevengeMessage revengeMessage, Action<ResponseError, BaseResponseWrapper> callback = null)
	{
		// An empty match id returns without calling the callback.
		if ( string.IsNullOrEmpty ( revengeMessage.matchId ) )
			return;

		ClientManager.Instance.Client.At ( "/match/revenge" )
				   .ForceSocket()
				   .Body ( revengeMessage )
				   .Post<BaseResponseWrapper> ( ( err, res ) =>
				   {
					   if ( callback != null )
						   callback.Invoke( err, res );
				   } );
	}

	public void SubscribeToRevengeMessages ( Action<RevengeMessage> OnMessage )
	{
		ClientManager.Instance.Client.On<RevengeMessage> ( REVENGE_MESSAGE, ( err, res ) =>
		{
			// Errors, null messages and messages with empty text are dropped.
			if ( err != null || res == null || string.IsNullOrEmpty ( res.message ) )
				return;

			OnMessage ( res );
		} );
	}

	public void UnsubscribeToRevengeMessages ()
	{
		ClientManager.Instance.Client.Off ( REVENGE_MESSAGE );
	}

	public void DirectBattleRequest ( int selectedDeck, Action<ResponseError,DirectMatchRequestResponse> matchCreatedCallback, Action<ResponseError,HailMatchFoundResponse> matchFoundCallback, Action<ResponseError> matchRequestErrorCallback )
	{
		// The server first creates a direct match. Waiting for the opponent starts only after that
		// reply.
		SetUpMatchBeforeRequest ( matchFoundCallback );

		var body = new Dictionary<string, object>();
		body.Add ( "selected_deck", selectedDeck );
		body.Add ( "lat", ClientManager.Instance.Client.GetAverageLatency () );
		body.Add ( "sim_version", BuildInfo.SimVersion );

		ClientManager.Instance.Client.At ( "/match/direct/request" )
				   .Body ( body )
				   .Post<OZResponseWrapper<DirectMatchRequestResponse>> ( ( err, res ) =>
				   {
					   if ( err != null )
					   {
						   matchRequestErrorCallback.Invoke ( err );
						   return;
					   }

					   // A 30-second wait with its own callback, which replaces the stored one and
					   // clears the match id. A match marks the session as revenge.
					   ClientManager.Instance.HailPVPService.WaitForMatch ( 30, () =>
					   {
						   ClientErrorManager.ShowErrorMessage ( "ID_DIRECT_MATCH_WAIT_TIME_EXPIRED" );

						   var responseError = new ResponseError();
						   matchFoundCallback.Invoke ( responseError, null );

					   }, ( responseError, matchResponse ) =>
					   {
						   if( responseError != null )
						   {
							   matchFoundCallback.Invoke ( responseError, null );
						   }
						   else
						   {
							   matchFoundCallback.Invoke ( null, matchResponse );
							   _isRevenge = true;
						   }
					   } );

					   // err is null at this point, because errors returned above.
					   matchCreatedCallback.Invoke ( err, res.result );
				   } );
	}

	public void AcceptDirectBattleRequest ( int selectedDeck, string matchCode, Action<ResponseError, HailMatchFoundResponse> matchFoundCallback, Action<ResponseError> matchAcceptErrorCallback)
	{
		SetUpMatchBeforeRequest ( matchFoundCallback );

		var body = new Dictionary<string, object>();
		body.Add ( "match_code", matchCode );
		body.Add ( "selected_deck", selectedDeck );
		body.Add ( "lat", ClientManager.Instance.Client.GetAverageLatency () );
		body.Add ( "sim_version", BuildInfo.SimVersion );

		// The wait and callback are installed before the accept is posted, so the pushed match
		// reaches this callback whenever it arrives.
		ClientManager.Instance.HailPVPService.WaitForMatch ( 30, () =>
		 {
			 ClientErrorManager.ShowErrorMessage ( "ID_DIRECT_MATCH_WAIT_TIME_EXPIRED" );

			 var responseError = new ResponseError();
			 matchAcceptErrorCallback.Invoke ( responseError );
		 }, ( responseError, matchResponse ) =>
		 {
			 matchFoundCallback.Invoke ( responseError, matchResponse );

			 if(responseError == null)
				_isRevenge = true; 
		 } );


		ClientManager.Instance.Client.At ( "/match/direct/accept" )
				   .Body ( body )
				   .Post<BaseResponseWrapper> ( ( err, res ) =>
				   {
					   // Only errors matter here, because the match arrives as a push.
					   if ( err != null )
					   {
						   matchAcceptErrorCallback.Invoke ( err );
						   return;
					   }

				   } );
	}


	public void MatchHeartBeat ()
	{
		// Counted before sending. A timeout or error leaves the count raised, so failures in a row
		// add up; for example, three failed beats give 3, and the next success sets it back to 0.
		MissedHeartBeats++;
		// One attempt with a 1-second timeout, flagged as non-fatal.
		ClientManager.Instance.Client.At ( "/match/heartbeat" )
		                             .MaxAttempts(1)
		                             .Timeout(1)
		                             .ForceNonFatalRequest()
		                             .Get<BaseResponseWrapper> ( ( err, res ) =>
         {
			 if ( err != null ) { return; }

			 // Slowness is judged by the server processing time in the reply, not by round trip.
			 HeartBeatResponseTime = res.ProcessingTimeMS;

             if ( HeartBeatResponseTime > SlowConnectionThreshold )
             {
				 HasSlowConnection = true;
             }
			 else
             {
				 HasSlowConnection = false;
             }

			 MissedHeartBeats = 0;
         } );
	}
	
	void SendCheckConnection ()
	{
	}

	public void DelaySendConnectionCheck ()
	{
	}

	void SendConnectionVerified ()
	{
	}

	void OnCheckConnection( ResponseError err, VerifyConnMessage response )
	{
	}

	void OnConnectionVerified( ResponseError err, VerifyConnMessage response )
	{
	}
}
