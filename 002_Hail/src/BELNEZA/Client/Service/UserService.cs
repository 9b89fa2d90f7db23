using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

using UnityEngine;

using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;

using BELNEZA.Telemetry;


using GooglePlayGames;
using GooglePlayGames.BasicApi;

using UnityEngine.SocialPlatforms;

#if DEBUG && UNITY_STANDALONE
using GooglePlayGames.Native;
#endif

namespace BELNEZA.Client.Service
{
	public class UserService
	{
		public int DailyRewards;

		public UserService()
		{
		}

		public void Login(string user, string password, Action<ResponseError, User> callback)
		{
			User userData = new User(user, password);
			ClientManager.Instance.Client.At("/user/login")
			                              .Body(userData)
			                              .Background()
			                              .Post<OZResponseWrapper<UserLoginResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UserLoginCallback(res, callback);
			});
		}

		public void LoginWithGuestToken(string accessToken, Action<ResponseError, User> callback)
		{
			User userData = new User(accessToken);
			ClientManager.Instance.Client.At("/user/login/guest")
			                              .Header("belneza-guest-token", accessToken)
			                              .Body(userData)
			                              .Post<OZResponseWrapper<UserLoginResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UserLoginCallback(res, callback);
			});
		}

		public void LoginWithAccessToken(string accessToken, Action<ResponseError, User> callback)
		{
			User userData = new User(accessToken);
			ClientManager.Instance.Client.At("/user/login/token")
			                              .Background()
			                              .Body(userData)
			                              .Post<OZResponseWrapper<UserLoginResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UserLoginCallback(res, callback);
			});
		}

		public void CreateGuestAccount(Action<ResponseError, string> callback)
		{
			User userData = User.GuestUser();
			ClientManager.Instance.Client.At("/user/guest")
			                              .Body(userData)
			                              .Post<OZResponseWrapper<GuestTokenResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				callback(null, res.result.token);
			});
		}

		public void ConnectFacebookAccount(string token, Action<ResponseError> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData["token"] = token;
			ClientManager.Instance.Client.At("/user/connect/facebook")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<User>>((err, res) => {

				if (err != null)
				{
					callback(err);
					return;
				}

				callback(null);
			});
		}

		public void GiveConsent(Action<ResponseError> callback)
		{
			ClientManager.Instance.Client.At("/user/consent")
			                             .Post<OZResponseWrapper<User>>((err, res) =>
			{
				if (err != null)
				{
					callback(err);
					return;
				}

				if(callback != null)
				{
					callback(null);
				}
			});
		}

		public string SuggestNickname()
		{
			int length = ClientManager.Instance.User.Guest ? 5 : 10;
			string prefix = ClientManager.Instance.User.Guest ? "guest-" : "";
			return prefix + RandomKey(length);
		}

		public void SetNickname(string nickname, Action<ResponseError> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData["nickname"] = nickname;

			ClientManager.Instance.Client.At("/user/set-nickname")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<User>>((err, res) => 
			{
				if (err != null)
				{
					callback(err);
					return;
				}

				ClientManager.Instance.User.Nickname = res.result.Nickname;
				AnalyticsManager.Instance.ReportUserEvent(ClientManager.Instance.User.Nickname);

				callback(null);
			});
		}

		public void LoginWithFacebook(string accessToken, Action<ResponseError, User> callback)
		{
			User userData = User.FacebookLogin(accessToken);
			ClientManager.Instance.Client.At("/user/login/facebook")
			                              .Body(userData)
			                              .Post<OZResponseWrapper<UserLoginResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UserLoginCallback(res, callback);
			});
		}

		public void LoginWithGameCenter(GameCenterInfo gameCenterInfo, Action<ResponseError, User> callback)
		{
			User userData = User.GameCenterLogin(gameCenterInfo);
			ClientManager.Instance.Client.At("/user/login/gamecenter")
			                              .Body(userData)
			                              .Post<OZResponseWrapper<UserLoginResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				UserLoginCallback(res, callback);
			});
		}

		public void CheckLoginRewards(Action<ResponseError, CheckLoginRewardResponse> callback)
		{
			CardManager.Instance.StorePreviousCardIds();

			ClientManager.Instance.Client.At ("/user/checkDailyRewards")
									.Get<OZResponseWrapper<CheckLoginRewardResponse>>((err, res) => 
			{

				if (err != null) 
				{
					callback (err, null);
					return;
				}

				if(res.result != null && res.result.Drops != null)
				{
					List<IConsumable> drops = new List<IConsumable>();
					for(int i = 0; i < res.result.Drops.Count; i++)
					{
						drops.Add (res.result.Drops[i]);
					}
					BELNEZA.Client.Consumables.UpdateClientWithDrops(drops, "login_rewards");
				}

				callback (err, res.result);
			});
		}

		public void SearchUser(SearchUserQuery query, Action<ResponseError, SearchUserResponse> callback)
		{
			ClientManager.Instance.Client.At("/user/search")
			                             .Body(query)
			                             .Post<OZResponseWrapper<SearchUserResponse>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}
					
				callback(null, res.result);
			});
		}

		public void GetUserProfile(string nickname, Action<ResponseError, UserProfileResponse> callback)
		{
			Dictionary<string, string> requestData = new Dictionary<string, string>();
			requestData["nickname"] = nickname;
			ClientManager.Instance.Client.At("/user/loadout")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<UserProfileResponse>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}

				callback(null, res.result);
			});
		}

		public void GetUserStat(Action<ResponseError> callback)
		{
			ClientManager.Instance.Client.At("/user/stat")
			                             .Get<BaseResponseWrapper>((err, res) => 
			{
				if (err != null)
				{
					callback(err);
					return;
				}

				callback(null);
			});
		}

		void UpdateGoogleToken(Action<bool, string> callback)
		{
			#if DEBUG && UNITY_STANDALONE
			PlayGamesPlatform.Activate();
			#endif
			
			PlayGamesPlatform.Instance.GetServerAuthCode((code, token) => {
				
				// Post task back to main thread
				MainThreadManager.Instance.QueueEvent(() => {
				
					// Authentication failed.
					if (code != CommonStatusCodes.Success)
					{
						ClientErrorManager.HandleFatalError("ID_ERROR_COULD_NOT_SIGN_IN_GOOGLE_PLAY");
						callback (true, String.Empty);
						return;
					}

					callback(false, token);
				});
			});
		}

		public void LoginWithGooglePlay(Action<ResponseError, User> callback, int attempt = 0)
		{
			if (attempt > 3)
			{
				callback(ResponseError.TimedOut(false), null);
				return;
			}
			
			UpdateGoogleToken((_err, token) => {
				
				if (_err) 
				{
					LoginWithGooglePlay(callback, attempt+1);
					return;
				}
				
				User userData = User.GooglePlayLogin(token, Social.localUser.userName);
				
				ClientManager.Instance.Client.At("/user/login/play")
					.Body(userData)
					.MaxAttempts(1)
					.Timeout(20) // Play Games, unlike everything else, can respond really slowly
					.Background()
				.Post<OZResponseWrapper<User>>((err, res) => {
					if (err != null)
					{
						LoginWithGooglePlay(callback, attempt+1);
						return;
					}
					
					callback(err, res.result);
				});
			});
		}

		public void LinkGooglePlay(Action<ResponseError> callback)
		{
			UpdateGoogleToken((_err, token) => {
				
				if (_err) 
				{
					callback(ResponseError.Aborted());
					return;
				}
			
				Dictionary<string, string> requestData = new Dictionary<string, string>();
				requestData["_gpToken"] = token;
				
				ClientManager.Instance.Client.At("/user/link/google")
				                             .Body(requestData)
				                             .Post<OZResponseWrapper<User>>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}

					ClientManager.Instance.UpgradeUserAccount();

					callback(null);
				});
			});

		}

		public void LinkGameCenter(GameCenterInfo gcInfo, Action<ResponseError> callback)
		{
				Dictionary<string, object> requestData = new Dictionary<string, object>();
			    requestData["_gcInfo"] = gcInfo;
				
				ClientManager.Instance.Client.At("/user/link/gamecenter")
				                             .Body(requestData)
				                             .Post<OZResponseWrapper<User>>((err, res) =>
				{
					if (err != null)
					{
						callback(err);
						return;
					}

					ClientManager.Instance.UpgradeUserAccount();

					callback(null);
				});

		}

		public void Register(string user, string password, Action<ResponseError, User> callback)
		{
			User userData = new User(user, password);
			ClientManager.Instance.Client.At("/user/register")
			                              .Body(userData)
			                              .Post<OZResponseWrapper<User>>((err, res) => {

				if (err != null)
				{
					callback(err, null);
					return;
				}

				callback(err, res.user);
			});
		}

		public void LoginOrRegister(string user, string password, Action<ResponseError, User> callback)
		{
			Login(user, password, (err, _user) => {
				if (err != null)
				{
					Register(user, password, (_err, __user) => {
						if (err != null)
						{
							// Login now, and callback whatever we get
							Login(user, password, callback);
							return;
						}

						callback(_err, __user);
					});

					return;
				}

				callback(err, _user);
			});
		}

		public void GetServerProfile(DeviceConfig dc, Action<ResponseError, RenderProfile> callback)
		{
			ClientManager.Instance.Client.At("/user/getDeviceProfile")
			                              .Body(dc)
			                              .Get<OZResponseWrapper<RenderProfile>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}

				callback(err, res.result);
			});
		}

		public void SetUserAttribution(string attribution)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData["attribution"] = attribution;
			ClientManager.Instance.Client.At("/user/attribution")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<bool>>((err, res) => {});
		}

		public void SetupPushNotifications(Action<ResponseError> callback)
		{
			var token = ClientManager.Instance.DeviceToken();
			if (String.IsNullOrEmpty(token))
			{
				callback(ResponseError.Aborted());
				return;
			}
			
			Dictionary<string, string> requestData = new Dictionary<string, string>();
			requestData["push_token"] = token;
			ClientManager.Instance.Client.At("/user/set-push")
			                             .Background()
			                             .Body(requestData)
			                             .Post<BaseResponseWrapper>((err, res) => { callback(err); });
		}

		public string RandomKey(int length)
		{
			string res = String.Empty;
			var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();
			while (res.Length < length)
				res += chars[UnityEngine.Random.Range(0, chars.Length)];
			
			return res;
		}

		public void GetLinkAccountCode(Action<ResponseError, GetLinkAccountResponse> callback)
		{
			ClientManager.Instance.Client.At("/user/getLinkAccountCode")
				                            .Get<OZResponseWrapper<GetLinkAccountResponse>>((err, res) => {
				if (err != null)
				{
					callback(err, null);
					return;
				}
				
				callback(err, res.result);
			});
		}

		public void UseLinkAccountCode(string linkAccountCode, Action<ResponseError, bool> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData["access_code"] = linkAccountCode;
			
			ClientManager.Instance.Client.At("/user/consumeLinkAccountCode")
					.Body (requestData)
				                            .Post<OZResponseWrapper<bool>>((err, res) => {
			    if (err != null)
			    {
					callback(err, false);
					return;
				}

				callback(err, res.result);
			});
		}

		public void GetPvpInfo(Action<ResponseError> callback)
		{
			ClientManager.Instance.Client.At("/user/pvpInfo")
				.Post<OZResponseWrapper<GetPVPSeasonInfoResponse>>((err, res) => {
			    if (err != null)
			    {
					callback(err);
					return;
				}

				callback(null);
			});
		}

		void UserLoginCallback(OZResponseWrapper<UserLoginResponse> response, Action<ResponseError, User> callback)
		{
			if(response != null)
			{
				if(response.result != null && response.result.DailyRewards > -1)
				{
					DailyRewards = response.result.DailyRewards;
				}
				
				if(callback != null)
				{
					callback(null, response.user);
				}
			}
		}

	}

	[Serializable]
	public class GameCenterInfo
	{
		public string publicKeyUrl;
		public string timestamp;
		public string signature;
		public string salt;
		public string playerID;
		public string alias;
		public string bundleID;
	}

	[Serializable]
	public class GuestTokenResponse
	{
		public string token;
	}

	[Serializable]
	public class SearchUserQuery
	{
		[JsonProperty("nickname")]
		public string NickName;
		[JsonProperty("min_level")]
		public int MinLevel;
		[JsonProperty("already_in_guild")]
		public bool AlreadyInGuild;
	}

	[Serializable]
	public class SearchUserResponse
	{
		[JsonProperty("users")]
		public List<SearchedUser> Users;
	}

	[Serializable]
	public class SearchedUser
	{
		[JsonProperty("nickname")]
		public string Nickname;
		[JsonProperty("trophies")]
		public string Trophies;
		[JsonProperty("guild")]
		public string Guild;
		[JsonProperty("level")]
		public int Level;
		[JsonProperty("icon")]
		public string Icon;
		[JsonProperty("league")]
		public int League = 1;
	}

	public class UserProfileResponse
	{
		[JsonProperty("user")]
		public User User;

		[JsonProperty("stat")]
		public UserStat Stat;

		[JsonProperty("pvp")]
		public UserPVP UserPVP;

		[JsonProperty("cards")]
		public List<UserCard> Cards;

		[JsonProperty("deck")]
		public UserDeck Deck;

		[JsonProperty("favorite_card")]
		public string FavoriteCardId;

		[JsonProperty("rank")]
		public int CurrentSeasonRank;

		[JsonProperty("guild_invites")]
		public List<string> GuildInvites;

		public bool HasInviteFromUserGuild()
		{
			if(GuildInvites == null || ClientManager.Instance == null 
				|| ClientManager.Instance.UserStat == null)
			{
				return false;
			}

			return GuildInvites.Contains(ClientManager.Instance.UserStat.GuildId);
		}
	}

	public class UserPVP
	{
		[JsonProperty("h_trophies")]
		public int HighestTrophies;

		[JsonProperty("t_wins")]
		public int TotalWins;

		[JsonProperty("l_s_trophies")]
		public int LastSeasonTrophies;

		[JsonProperty("l_s_rank")]
		public int LastSeasonRank;

		[JsonProperty("b_s_trophies")]
		public int BestSeasonTrophies;

		[JsonProperty("b_s_rank")]
		public int BestSeasonRank;

		[JsonProperty("c_s_h_trophies")]
		public int CurrentSeasonHighestTrophies;
	}

	public class GetLinkAccountResponse
	{
		[JsonProperty("access_code")]
		public string accessCode;

		[JsonProperty("expires_in")]
		public int expiresIn;
	}

	public class GetPVPSeasonInfoResponse
	{
		[JsonProperty("pvp_info_result")]
		public PVPSeasonInfo SeasonInfo;
	}

	public class PVPSeasonInfo
	{
		[JsonProperty("currentSeason")]
		public int CurrentSeason;
		[JsonProperty("start_time")]
		public long StartTime;
		[JsonProperty("end_time")]
		public long EndTime;
		[JsonProperty("user_rank")]
		public int UserRank;
		[JsonProperty("guild_rank")]
		public int GuildRank;
	}

	public class UserLoginResponse
	{
		[JsonProperty("daily_rewards")]
		public int DailyRewards = -1;
	}

	[Serializable]
	public class CheckLoginRewardResponse
	{
		[JsonProperty("drops")]
		public List<ProductDrop> Drops;
	}
}
