/*
 * Wraps the guild and leaderboard server endpoints in callback methods. Each request is built on
 * ClientManager.Instance.Client with At, an optional Body, then Post or Get, and the
 * OZResponseWrapper result is unwrapped for the caller. Most callbacks take the error first; the
 * friendly-battle callbacks take the match response first. A few successful replies also update
 * local state: the cached daily donation count, the user's guild icon, chat messages held by
 * ChatManager, and the cached leaderboard of the user's own guild. FriendlyRequest stores a
 * message timestamp that FriendlyCancel later sends back. The classes after GuildService are JSON
 * shapes for these replies, mapped through Newtonsoft JsonProperty names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TalroNor.Tiltago.Core;
using System.Linq;
using TalroNor.BELNEZA.CardAssets.Model;
using BELNEZA.Events;
using com.adjust.sdk;

namespace BELNEZA.Client.Service
{
	public class GuildService
	{
		/// <summary>
		/// Timestamp of the chat message returned by the last successful FriendlyRequest.
		/// FriendlyCancel sends it as message_id. It stays 0 until a request reply carries a
		/// message, and nothing here resets it after a cancel.
		/// </summary>
		private long _friendlyRequestMessageID;
		/// <summary>
		/// Starts at 0 and is only overwritten by replies whose DailyDonations differs from the
		/// int.MinValue sentinel, so a reply without the field keeps the previous count.
		/// </summary>
		private int _dailyDonations;
	    /// <summary>
	    /// Leaderboard of the user's own guild, filled by GetGuildLeaderboard when the queried id
	    /// matches UserStat.GuildId, and set to null there when the user has no guild.
	    /// </summary>
	    public GuildLeaderboardResponse UserGuildLeaderboard;
		public GuildService ()
		{
		}

		public int DailyDonations{
			get{ return _dailyDonations; }
		}

		/// <summary>
		/// Posts the guild model to /guild. On error the callback gets (err, null); otherwise it
		/// gets the unwrapped GuildInfoResponse.
		/// </summary>
		public void CreateGuild(Model.Guild guild, Action<ResponseError, GuildInfoResponse> callback)
		{
			ClientManager.Instance.Client
                .At("/guild")
				.Body(guild)
                .Post<OZResponseWrapper<GuildInfoResponse>>((err, res) => 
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
		/// Posts the edited guild. On success the returned icon is copied into UserStat.GuildIcon
		/// before the callback runs, so code inside the callback already sees the new icon.
		/// </summary>
		public void UpdateGuild(Model.Guild guild, Action<ResponseError, Model.Guild> callback)
		{
			ClientManager.Instance.Client
                .At("/guild/update")
				.Body(guild)
                .Post<OZResponseWrapper<Model.Guild>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
                    ClientManager.Instance.UserStat.GuildIcon = res.result.Icon;
                    callback(null, res.result);
                });
		}

		/// <summary>
		/// The body sends the guild id under "guild" and the player's text under "msg".
		/// </summary>
		public void JoinGuild(string guildId, string message, Action<ResponseError, GuildInfoResponse> callback)
		{
			var body = new Dictionary<string,object>();
			body["guild"] = guildId;
			body["msg"] = message;
			ClientManager.Instance.Client
                .At("/guild/join")
				.Body(body)
                .Post<OZResponseWrapper<GuildInfoResponse>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
                    // The Adjust analytics event is tracked only after the server accepts the
                    // join, never on error.
                    var fbEvent = "hj8i9t";
                    var adjustEvent = new AdjustEvent(fbEvent);
                    Adjust.trackEvent(adjustEvent);
                    callback(null, res.result);
                });
		}

		/// <summary>
		/// Chat is disconnected before the leave request goes out. On success the local chat
		/// messages are cleared; on failure chat is reconnected so the user keeps chat in the guild
		/// they are still in. Either way the error, or null, is passed on.
		/// </summary>
		public void LeaveGuild(Action<ResponseError> callback)
		{
		    string guildId = ClientManager.Instance.UserStat.GuildId;
			ChatManager.Instance.Disconnect();
			ClientManager.Instance.Client
                .At("/guild/leave")
                .Post<BaseResponseWrapper>((err, res) => 
                {
                    if(err == null)
                    {
                        ChatManager.Instance.ClearMessages();
                    }
					else
					{
						// Reconnect with a null argument, run only when leaving failed.
						ChatManager.Instance.Connect(null);
					}
					callback(err);
                });
		}

		/// <summary>
		/// Fetches any guild by id. Even though this is a GET, the id travels in a body dictionary
		/// under "guild".
		/// </summary>
		public void GetGuildInfo(string guildId, Action<ResponseError, GuildInfoResponse> callback)
		{
			var body = new Dictionary<string,object>();
			body["guild"] = guildId;
			ClientManager.Instance.Client
                .At("/guild/info")
				.Body(body)
                .Get<OZResponseWrapper<GuildInfoResponse>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
                    callback(null, res.result);
                });
		}

		/// <summary>
		/// Fetches the current user's own guild without an id and refreshes local state from the
		/// reply before calling back.
		/// </summary>
		public void GetUserGuildInfo(Action<ResponseError, GuildInfoResponse> callback)
		{
			ClientManager.Instance.Client
                .At("/guild/user-info")
                .Get<OZResponseWrapper<GuildInfoResponse>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
					if(res != null && res.result!=null) {
						// Example: if the JSON has no daily_donations, the field keeps its
						// int.MinValue initializer and the cache stays as it was; if the server
						// sends 3, the cache becomes 3.
						if (res.result.DailyDonations != int.MinValue)
							_dailyDonations = res.result.DailyDonations;
						// The icon is written only when it differs from the stored one.
						if(res.result.Guild != null && ClientManager.Instance.UserStat.GuildIcon != res.result.Guild.Icon)
						{
							ClientManager.Instance.UserStat.GuildIcon = res.result.Guild.Icon;
						}
						// Broadcast for every non-null result, whether or not the icon changed.
						GameEventsManager.Instance.BroadcastMessage("ON_GUILD_CHECK_ICON");
					}
                    callback(null, res.result);
                });
		}

		/// <summary>
		/// Fetches a guild's member leaderboard and may cache it as the user's own guild
		/// leaderboard.
		/// </summary>
		public void GetGuildLeaderboard(string guildId, Action<ResponseError, GuildLeaderboardResponse> callback)
		{
			var body = new Dictionary<string,object>();
			body["guild"] = guildId;
			ClientManager.Instance.Client
                .At("/guild/leaderboard")
				.Body(body)
                .Get<OZResponseWrapper<GuildLeaderboardResponse>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
                    // The callback runs before the cache is updated, so callback code that reads
                    // UserGuildLeaderboard still sees the previous value.
                    callback(null, res.result);
	                // Example: user without a guild, cache becomes null; user in "g1" querying
	                // "g1", cache becomes this result; querying any other guild, cache unchanged.
	                if (string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
	                {
	                    UserGuildLeaderboard = null;
	                }
                    else if (guildId.Equals(ClientManager.Instance.UserStat.GuildId))
		            {
		                UserGuildLeaderboard = res.result;
		            }

                });
		}

		/// <summary>
		/// The query is serialized using SearchGuildQuery's JsonProperty names as the request body.
		/// </summary>
		public void SearchGuild(SearchGuildQuery query, Action<ResponseError, GuildSearchResponse> callback)
		{
			ClientManager.Instance.Client
                .At("/guild/search")
				.Body(query)
                .Post<OZResponseWrapper<GuildSearchResponse>>((err, res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }
                    callback(null, res.result);
                });
		}

		//Leaderboards

		public void GetGlobalUserLeaderboard(Action<ResponseError, UserSeasonLeaderboard> callback) {
			// Current and previous season user boards. A reply with a missing wrapper or result
			// gives (null, null), so callers must handle a null result with no error.
			ClientManager.Instance.Client
				.At("/leaderboards/global/user")
				.Get<OZResponseWrapper<UserSeasonLeaderboard>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Same null handling as the current-season call: a missing result gives (null, null).
		/// </summary>
		public void GetGlobalPreviousSeasonUserLeaderboard(Action<ResponseError, UserLeaderboardResponse> callback) {
			ClientManager.Instance.Client
				.At("/leaderboards/global/previous/user")
				.Get<OZResponseWrapper<UserLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Friends board returned as a plain list. It is the only request in this class built with
		/// Background().
		/// </summary>
		public void GetFriendsLeaderboard(Action<ResponseError, List<UserLeaderboardInfo>> callback) {
			ClientManager.Instance.Client
				.At("/leaderboards/facebook")
				.Background()
				.Get<OZResponseWrapper<List<UserLeaderboardInfo>>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}
		/// <summary>
		/// Local user board with the user's own entry and the top list, unwrapped without extra
		/// checks.
		/// </summary>
		public void GetLocalUserLeaderboard(Action<ResponseError, UserLeaderboardResponse> callback) {
			ClientManager.Instance.Client
				.At("/leaderboards/local/user")
				.Get<OZResponseWrapper<UserLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Global guild ranking.
		/// </summary>
		public void GetGlobalGuildLeaderboard(Action<ResponseError, GuildsLeaderboardResponse> callback) {
			ClientManager.Instance.Client
				.At("/leaderboards/global/guild")
				.Get<OZResponseWrapper<GuildsLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Global user ranking for the rainbow road board, same unwrapping as the other user
		/// boards.
		/// </summary>
		public void GetGlobalUserRainbowRoadLeaderboard(Action<ResponseError, UserLeaderboardResponse> callback)
		{
			ClientManager.Instance.Client
				.At("/leaderboards/global/user/rainbow")
				.Get<OZResponseWrapper<UserLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Global guild ranking for the rainbow road board.
		/// </summary>
		public void GetGlobalGuildRainbowRoadLeaderboard(Action<ResponseError, GuildsLeaderboardResponse> callback)
		{
			ClientManager.Instance.Client
				.At("/leaderboards/global/guild/rainbow")
				.Get<OZResponseWrapper<GuildsLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}

		/// <summary>
		/// Fetches the caller's positions on the rainbow road boards.
		/// </summary>
		public void GetRainbowRoadLeaderboardPositions(Action<ResponseError, RainbowRoadLeaderboardPositions> callback)
		{

			ClientManager.Instance.Client
				.At("/leaderboards/rainbow/position")
				.Get<OZResponseWrapper<RainbowRoadLeaderboardPositions>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}


		/// <summary>
		/// Local guild ranking, same shape as the global guild board.
		/// </summary>
		public void GetLocalGuildLeaderboard(Action<ResponseError, GuildsLeaderboardResponse> callback)
		{
			ClientManager.Instance.Client
				.At("/leaderboards/local/guild")
				.Get<OZResponseWrapper<GuildsLeaderboardResponse>>((err, res) => {
					if (err != null) {
						callback(err, null);
						return;
					}
					callback(null, res.result);
				});
		}

        /// <summary>
        /// Quest board for one guild. The body uses the keys "guildId" and "questId", unlike the
        /// "guild" key of the other guild requests.
        /// </summary>
        public void GetGuildQuestLeaderboard(string guildId, string questId, Action<ResponseError, GuildLeaderboardResponse> callback)
        {
            var body = new Dictionary<string, object>();
            body.Add("guildId", guildId);
            body.Add("questId", questId);
            ClientManager.Instance.Client
                .At("/leaderboards/quest")
                .Body(body)
                .Get<OZResponseWrapper<GuildLeaderboardResponse>>((err, res) => {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }
                    callback(null, res.result);
                });
        }

		/// <summary>
		/// Approves a join request by chat message id. The returned message replaces the local copy
		/// in ChatManager, with false as the second argument.
		/// </summary>
		public void ApproveUser(long messageId, Action<ResponseError, ChatMessage> callback)
		{
			var body = new Dictionary<string, long>();
			body["messageId"] = messageId;
			ClientManager.Instance.Client
				.At("/guild/approve")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>
				{
					if (err != null)
					{
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					
					ChatManager.Instance.UpdateMessage(res.result.Message,false);
					// A StatusCounter of -1 in the returned message shows the already-in-guild
					// error, but the callback still receives the message.
					if(res.result.Message.StatusCounter == -1)
					{
						ClientErrorManager.ShowErrorMessage("ID_ERROR_USER_ALREADY_IN_GUILD");
					}
					callback(null, res.result.Message);
				});
		}

		/// <summary>
		/// Denies a join request. The reply body is ignored: success removes the local chat message
		/// and calls back with (null, null).
		/// </summary>
		public void DenyUser(long messageId, Action<ResponseError, ChatMessage> callback)
		{
			var body = new Dictionary<string, long>();
			body["messageId"] = messageId;
			ClientManager.Instance.Client
				.At("/guild/deny")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>
				{
					if (err != null)
					{
						callback(err, null);
						return;
					}
					// The message id is passed as a timestamp, matching FriendlyRequest, which
					// stores a message Timestamp as its message id.
					ChatManager.Instance.RemoveMessageAtTimestamp(messageId);
					callback(null, null);
				});
		}

		/// <summary>
		/// Removes a member by target id and returns the resulting chat message.
		/// </summary>
		public void KickUser(string targetId, Action<ResponseError, ChatMessage> callback)
		{
			var body = new Dictionary<string, string>();
			body["targetId"] = targetId;
			ClientManager.Instance.Client
				.At("/guild/kick")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>
				{
					if (err != null)
					{
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					callback(null, res.result.Message);
					// The broadcast runs after the callback, so its listeners react after the
					// caller has handled the result.
					GameEventsManager.Instance.BroadcastMessage("ON_GUILD_SHOULD_CALL_SERVER");
				});
		}



		/// <summary>
		/// Posts a replay to the guild: the text goes under "message" and the serialized MatchInfo
		/// under "match_data". Only the error or null is reported.
		/// </summary>
		public void ShareReplay(string message, MatchInfo matchInfo, Action<ResponseError> callback)
		{
		    var body = new Dictionary<string, object>();
			body.Add("message", message);
            body.Add("match_data", matchInfo);
			ClientManager.Instance.Client
				.At("/guild/share-replay")
                .Body(body)
				.Post<BaseResponseWrapper>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}
					callback(null);
				});
		}

		/// <summary>
		/// Asks the guild to donate an item. The returned request message is merged into
		/// ChatManager before the callback.
		/// </summary>
		public void AskDonation(string itemId, Action<ResponseError, ChatMessage> callback)
		{
			var body = new Dictionary<string, string>();
			body["itemId"] = itemId;
			ClientManager.Instance.Client
				.At("/guild/donation/ask")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>
				{
					if (err != null)
					{
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					ChatManager.Instance.UpdateMessage(res.result.Message,false);
					callback(null, res.result.Message);
				});
		}

		/// <summary>
		/// Sends a donation for a request message. On success the local card count and the daily
		/// donation cache are updated from the reply.
		/// </summary>
		public void SendDonation(long messageId, Action<ResponseError, ChatMessage> callback)
		{
			var body = new Dictionary<string, long>();
			body["messageId"] = messageId;
			ClientManager.Instance.Client
				.At("/guild/donation/send")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) => {
				if (err != null) {
						callback(err, null);
						return;
					}
					if(res == null || res.result == null) {
						callback(null, null);
						return;
					}
					if(res.result.Message != null && res.result.Message.Payload != null)
					{
						// Decrements the accumulated amount of the donated item, keyed by the
						// payload ItemId, only when both message and payload are present.
						CardManager.Instance.DecrementAccumulated(res.result.Message.Payload.ItemId);
					}
					if(res.result.DailyDonations!=int.MinValue)
						_dailyDonations = res.result.DailyDonations;
					callback(null, res.result.Message);
				});

		}

		/// <summary>
		/// The request body carries message, deck, level and average latency. After the server
		/// accepts, waiting for a match starts with the friendly-battle timeout from game data. On
		/// timeout, waiting stops, the expired message shows and only timeoutCallback runs. A match
		/// error stops waiting and gives (null, error). A found match gives (match, null).
		/// </summary>
		public void FriendlyRequest(string message, int selectedDeck, string levelId, Action timeoutCallback, Action<HailMatchFoundResponse, ResponseError> callback)
		{
			var body = new Dictionary<string,object>();
			body.Add("message", message);
			body.Add("selected_deck", selectedDeck);
			body.Add("level_id", levelId);
			// Average latency is measured at call time and sent with the request.
			body.Add("lat", ClientManager.Instance.Client.GetAverageLatency());
			
			ClientManager.Instance.Client.At("/guild/friendly/request")
				.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>{				
					if (err != null)
					{
						// Note the argument order here: the match comes first and the error
						// second.
						callback(null, err);
						return;
					}	
			
					if(res.result != null && res.result.Message != null)
					{
						// Kept so that FriendlyCancel can name the pending request.
						_friendlyRequestMessageID = res.result.Message.Timestamp;
					}
					
					// Waiting starts only inside the success branch, so a failed request never
					// waits.
					ClientManager.Instance.HailPVPService.WaitForMatch(GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout(), 
						()=>{
							ClientManager.Instance.HailPVPService.StopWaitingForMatch();
							
							ClientErrorManager.ShowErrorMessage("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
							
							// timeoutCallback may be null; on timeout the main callback is never
							// called.
							if(timeoutCallback != null)
								timeoutCallback();
							
						},(ResponseError responseError, HailMatchFoundResponse matchResponse)=>{
							
							if(responseError != null)
							{
								ClientManager.Instance.HailPVPService.StopWaitingForMatch();
								callback(null, responseError);
								return;
							}
							// Marks the message from the request reply with status 1 and the
							// opponent's nickname.
							if(res.result != null && res.result.Message != null)
							{
								res.result.Message.StatusCounter = 1;
								res.result.Message.Payload.TargetId = matchResponse.opponent.Nickname;
							}
							callback(matchResponse, null);
						});
				});
		}

		/// <summary>
		/// Local waiting stops before the cancel request is sent, so it is already stopped even if
		/// the request fails. The stored request timestamp is sent as message_id, and it is 0 if no
		/// request ever set it.
		/// </summary>
		public void FriendlyCancel(Action<ResponseError> callback)
		{
			var body = new Dictionary<string, long> ();
			body["message_id"] = _friendlyRequestMessageID;

			ClientManager.Instance.HailPVPService.StopWaitingForMatch();

			ClientManager.Instance.Client.At("/guild/friendly/cancel")
			.Body(body)
				.Post<OZResponseWrapper<ChatMessageResponseWrapper>>((err, res) =>{				

				if (err != null)
				{
					callback(err);
					return;
				}	
				
				callback(null);
			});
		}

		/// <summary>
		/// Waiting for the match is registered before the accept request is sent, and the match
		/// result arrives only through that wait. A successful POST does nothing; a failed POST
		/// stops waiting and reports (null, err).
		/// </summary>
		public void FriendlyAccept(int selectedDeck, long messageId, Action<HailMatchFoundResponse, ResponseError> callback)
		{
			var body = new Dictionary<string,object>();
			body.Add("message_id", messageId);
			body.Add("selected_deck", selectedDeck);
			body.Add("lat", ClientManager.Instance.Client.GetAverageLatency());
			
			ClientManager.Instance.HailPVPService.WaitForMatch(GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout(), 
				()=>{
					ClientManager.Instance.HailPVPService.StopWaitingForMatch();
					
					ClientErrorManager.ShowErrorMessage("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
					// On timeout an empty ResponseError reaches the main callback, unlike
					// FriendlyRequest, which uses a separate timeout callback.
					var responseError = new ResponseError();
					callback(null, responseError);
					
				},(ResponseError responseError, HailMatchFoundResponse matchResponse)=>{
					
					// A match error stops waiting, but both values are still forwarded unchanged.
					if(responseError != null)
					{
						ClientManager.Instance.HailPVPService.StopWaitingForMatch();
					}

					callback(matchResponse, responseError);
				});		
			
			ClientManager.Instance.Client.At("/guild/friendly/accept")
				.Body(body)
				.Post<BaseResponseWrapper>((err, res) =>{				
					
					if (err != null)
					{
						ClientManager.Instance.HailPVPService.StopWaitingForMatch();
						callback(null, err);
						return;
					}	
				});
		}


		/// <summary>
		/// Promotes a member by user id; only the error or null is reported.
		/// </summary>
		public void PromoteUser(string userId, Action<ResponseError> callback)
		{
			var body = new Dictionary<string, string>();
			body["userId"] = userId;
			ClientManager.Instance.Client
				.At("/guild/promote")
				.Body(body)
				.Post<BaseResponseWrapper>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}
					callback(null);
				});
		}

		/// <summary>
		/// Demotes a member by user id; only the error or null is reported.
		/// </summary>
		public void DemoteUser(string userId, Action<ResponseError> callback)
		{
			var body = new Dictionary<string, string>();
			body["userId"] = userId;
			ClientManager.Instance.Client
				.At("/guild/demote")
				.Body(body)
				.Post<BaseResponseWrapper>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}
					callback(null);
				});
		}

		/// <summary>
		/// Posts a text under "message" to /guild/send-inbox-mail; only the error or null is
		/// reported.
		/// </summary>
		public void MessageGuild(string message, Action<ResponseError> callback)
		{
			var body = new Dictionary<string, string>();
			body["message"] = message;
			ClientManager.Instance.Client
				.At("/guild/send-inbox-mail")
				.Body(body)
				.Post<BaseResponseWrapper>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}
					callback(null);
				});
		}

		/// <summary>
		/// Invites a player by nickname rather than by id.
		/// </summary>
		public void InviteUser(string nickname, Action<ResponseError> callback)
		{
			var body = new Dictionary<string, string>();
			body["nickname"] = nickname;
			ClientManager.Instance.Client
				.At("/guild/invite-user")
				.Body(body)
				.Post<BaseResponseWrapper>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}
					callback(null);
				});
		}

	}

	/// <summary>
	/// Reply of GetGlobalUserLeaderboard, holding both the current and the previous season.
	/// </summary>
	public class UserSeasonLeaderboard {
		[JsonProperty("current")]
		public UserLeaderboardResponse Current;
		[JsonProperty("previous")]
		public UserLeaderboardResponse Previous;
	}

	/// <summary>
	/// The user's own entry together with the top entries.
	/// </summary>
	public class UserLeaderboardResponse {
		[JsonProperty("user")]
		public UserLeaderboardInfo User;
		[JsonProperty("top")]
		public List<UserLeaderboardInfo> TopLeaderboardList;
	}

	public class GuildsLeaderboardResponse {
		[JsonProperty("leaderboard")]
		public List<GuildsLeaderboardInfo> TopGuildsLeaderboardList;
	}

	/// <summary>
	/// Search filter sent as the body of SearchGuild. CanJoin defaults to true; the numeric filters
	/// default to 0 when not set.
	/// </summary>
	public class SearchGuildQuery {
		[JsonProperty("name")]
		public string Name;
		[JsonProperty("region")]
		public string Region;
		[JsonProperty("min_members")]
		public int MinMembers;
		[JsonProperty("max_members")]
		public int MaxMembers;
		[JsonProperty("min_points")]
		public int MinPoints;
		[JsonProperty("level")]
		public int Level;
		[JsonProperty("g_type")]
		public string GuildType;
		[JsonProperty("can_join")]
		public bool CanJoin = true;
	}

	public class GuildSearchResponse {
		[JsonProperty("guilds")]
		public List<Model.Guild> Guilds;
	}

	/// <summary>
	/// Guild details with global rank and online count. DailyDonations uses the int.MinValue
	/// sentinel that GuildService checks before caching.
	/// </summary>
	public class GuildInfoResponse {
		[JsonProperty("guild")]
		public Model.Guild Guild;
		[JsonProperty("pos")]
		public int GlobalPosition;
		[JsonProperty("online")]
		public int OnlineCount;
		[JsonProperty("daily_donations")]
		public int DailyDonations = int.MinValue; //Flag: int.MinValue means the server sent no value
	}

	/// <summary>
	/// Member leaderboard plus typed weekly lists. Weekly donation scores are looked up through a
	/// lazily built dictionary.
	/// </summary>
	public class GuildLeaderboardResponse {
		[JsonProperty("leaderboard")]
		public List<GuildLeaderboard> Leaderboard;
        [JsonProperty("weekly")]
        public List<WeeklyLeaderboard> WeeklyLeaderboard;

        /// <summary>
        /// Filled on the first lookup and excluded from JSON so it is never serialized.
        /// </summary>
        [JsonIgnore]
        Dictionary<string, int> _weeklyDonationsDict = new Dictionary<string, int>();

        /// <summary>
        /// Returns the weekly donation score for a ref id, or 0. Example: with a "w_don" list
        /// holding {ref "a", score 5}, "a" returns 5 and "b" returns 0. If no "w_don" entries exist
        /// the dictionary stays empty and is rebuilt on each call. Any exception, such as a null
        /// list, also returns 0.
        /// </summary>
        public int GetWeeklyDonationsForUserRef(string refId)
	    {
	        try
	        {
	            if (_weeklyDonationsDict.Count <= 0)
	            {
	                for (int i = 0; i < WeeklyLeaderboard.Count; i++)
	                {
	                    if(WeeklyLeaderboard[i].Type == "w_don")
	                    {
	                        for (int j = 0; j < WeeklyLeaderboard[i].Items.Count; j++)
	                        {
	                            _weeklyDonationsDict.Add(WeeklyLeaderboard[i].Items[j].RefId,WeeklyLeaderboard[i].Items[j].Score);
	                        }
	                    }
	                }
	            }
	            if (_weeklyDonationsDict.ContainsKey(refId))
	            {
	                return _weeklyDonationsDict[refId];
	            }

                return 0;
	        }
	        catch
	        {
                return 0;
	        }

	    }
	}

    /// <summary>
    /// One weekly list. Type selects its kind, and "w_don" is the one read for donations.
    /// </summary>
    public class WeeklyLeaderboard
    {
        [JsonProperty("l_type")]
        public string Type;
        [JsonProperty("items")]
        public List<WeeklyLeaderboardItem> Items;
    }

    /// <summary>
    /// One ref id with its score in a weekly list.
    /// </summary>
    public class WeeklyLeaderboardItem
    {
        [JsonProperty("ref_id")]
        public string RefId;
        [JsonProperty("score")]
        public int Score;
    }

    /// <summary>
    /// Shared fields of a leaderboard entry. The online and match fields are raw numbers exposed as
    /// flags.
    /// </summary>
    public abstract class LeaderboardInfo {
		[JsonProperty("id")]
		public string Id;
		[JsonProperty("rank")]
		public int Position;
		[JsonProperty("trophies")]
		public long Trophies;
		[JsonProperty("level")]
		public int Level;
		[JsonProperty("ref_id")]
		public string RefId;
		public int PositionChange;
		[JsonProperty("online_status")]
		public int _onlineStatus;
		[JsonProperty("match_status")]
		public int _matchStatus;
		/// <summary>
		/// Example: an _onlineStatus of 0 or a negative value means offline, and any positive value
		/// means online; IsInMatch uses the same rule on _matchStatus.
		/// </summary>
		public bool IsOnline { get {return _onlineStatus>0;} }
		public bool IsInMatch { get {return _matchStatus>0;} }
	}

	
}
