using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using Hail.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>Rankings, arenas, tournaments and live events: the started client against the stand-in server.</summary>
	[Collection("Engine")]
	public class RankTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public RankTests(ServerFixture server)
		{
			_server = server;
			StartTests.Boot(server.Url, StartTests.NewDevice());
			Tap("ConsentToggle");
			Tap("ConsentButton");
			Assert.True(ServerFixture.Pump(() => ClientManager.Instance != null && ClientManager.Instance.HasClientDataDownloaded, 60), "not logged in");
			// A new player is taken into the first tutorial battle, which replaces the screens open before it.
			Assert.True(ServerFixture.Pump(() => GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.TitleScreenMode, 30), "no first battle");
			ServerFixture.Pump(() => false, 2);
		}

		private static void Tap(string name)
		{
			GameObject target = null;
			Assert.True(ServerFixture.Pump(() => (target = GameObject.Find(name)) != null, 30), name);
			Pointer.Click(target);
		}

		private static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TMP_Text>().text;
		}

		private static RequestBuilder At(Client client, string token, string path)
		{
			RequestBuilder request = client.At(path);
			return token == null ? request : request.Header("belneza-token", token);
		}

		/// <summary>Plays a match to its end through a client (with a token unless its middleware sends one): request, the opponent found, the result.</summary>
		private static void PlayMatch(Client client, string token, string path, int result, string tournament = null)
		{
			var body = new Dictionary<string, object> { { "cards", new List<UserCard>() }, { "tower", new List<UserCard>() }, { "specials", new List<UserCard>() }, { "lat", 0 } };
			if (tournament != null) body["tournament"] = tournament;
			Assert.Null(Call<OZResponseWrapper<MatchRequestResponse>>(cb => At(client, token, "/match/request" + path).Body(body).Post(cb)).err);
			HailMatchFoundResponse found = null;
			Assert.True(ServerFixture.Pump(() => (found = Call<OZResponseWrapper<HailMatchFoundResponse>>(cb => At(client, token, "/match/reconnect").Get(cb)).res.result) != null && found.TournamentConfigId == tournament, 20));
			string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(found.match_id + result + 0 + "{}"))).ToLowerInvariant();
			var done = new Dictionary<string, object> { { "match_id", found.match_id }, { "result", result }, { "stars", 0 }, { "opp_stars", 0 }, { "cards", new Dictionary<string, int>() }, { "req_hash", hash } };
			Assert.Null(Call<OZResponseWrapper<PVPMatchCompleteResponse>>(cb => At(client, token, "/match/complete" + path).Body(done).Post(cb)).err);
		}

		[Fact]
		public void TheLeaderboardsShowPlayersWithTheirOwnRankAndTheGuilds()
		{
			LeaderboardController board = WindowsManager.Open<LeaderboardController>("Hail/Leaderboards/9.1_Leaderboards");
			board.Init();
			Transform list = board.transform.Find("Board/List/Content");

			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<LeaderboardPlayerCell>().Length > 0));
			var mine = Call<UserSeasonLeaderboard>(cb => ClientManager.Instance.GuildService.GetGlobalUserLeaderboard(cb)).res.Current.User;
			Assert.Equal(ClientManager.Instance.User.Id, mine.RefId);
			Assert.Equal(mine.Position.ToString(), Text(board, "Board/_UserFixedSlot/_PositionText"));
			GameObject noInfo = board.transform.Find("Board/_NoLeaderboardInfoMsg").gameObject;
			Pointer.Click(board.transform.Find("Board/SeasonHeader/View").gameObject);
			Assert.True(ServerFixture.Pump(() => noInfo.activeSelf));
			Assert.True(board.transform.Find("Back").gameObject.activeSelf);
			Pointer.Click(board.transform.Find("Back").gameObject);
			Assert.True(ServerFixture.Pump(() => !noInfo.activeSelf));
			Pointer.Click(board.transform.Find("Tabs/Guilds").gameObject);
			Assert.True(ServerFixture.Pump(() => noInfo.activeSelf));
		}

		[Fact]
		public void PlayersRankByTheirTrophies()
		{
			Client other = new Client(_server.Url);
			string guest = Call<OZResponseWrapper<GuestTokenResponse>>(cb => other.At("/user/guest").Body(new Dictionary<string, object>()).Post(cb)).res.result.token;
			string token = Call<OZResponseWrapper<UserLoginResponse>>(cb => other.At("/user/login/guest").Header("belneza-guest-token", guest).Post(cb)).res.headers["token"];
			PlayMatch(other, token, "", 1);

			var board = Call<UserSeasonLeaderboard>(cb => ClientManager.Instance.GuildService.GetGlobalUserLeaderboard(cb)).res.Current;

			List<UserLeaderboardInfo> top = board.TopLeaderboardList;
			Assert.True(top[0].Trophies > board.User.Trophies);
			for (int i = 0; i < top.Count; i++)
			{
				Assert.Equal(i > 0 && top[i].Trophies == top[i - 1].Trophies ? top[i - 1].Position : i + 1, top[i].Position);
			}
			Assert.Equal(1 + top.Count(r => r.Trophies > board.User.Trophies), board.User.Position);
		}

		[Fact]
		public void TheArenaListShowsEachLeagueAndAnArenasInfo()
		{
			ArenaListPopupController arenas = WindowsManager.Open<ArenaListPopupController>("Hail/2.0_MainHub/2.3.1_SearchArenaList");
			Transform list = arenas.transform.Find("List/Content");

			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<ArenaListCellController>().Length == GamedataManager.Instance.Gamedata.PvpLeaguesData.Items.Count + GamedataManager.Instance.Gamedata.SeasonTiersData.Items.Count
				&& list.GetComponentsInChildren<ArenaUnlocksCellController>().Length > 0));
			Pointer.Click(list.GetComponentInChildren<ArenaListCellController>().transform.Find("Info").gameObject);
			Assert.True(ServerFixture.Pump(() => UnityEngine.Object.FindObjectOfType<ArenaInfoPopupController>() != null));
		}

		[Fact]
		public void APlayerJoinsDraftsPlaysClaimsAndQuitsATournament()
		{
			Tournament tournament = Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res;
			int gems = ClientManager.Instance.UserStat.TotalPremiumCurrency;

			tournament = Call<Tournament>(cb => TournamentManager.Instance.JoinTournament(tournament.AvailableTournaments[0].ID, false, cb)).res;
			Assert.Equal(gems - 10, ClientManager.Instance.UserStat.TotalPremiumCurrency);
			while (tournament.DraftCardOptions.Count > 0)
			{
				tournament = Call<Tournament>(cb => TournamentManager.Instance.DraftCard(tournament.DraftCardOptions[0], cb)).res;
			}
			Assert.Equal(10, tournament.GetRegularCards().Count);
			Assert.NotEmpty(tournament.GetTowerCards());
			PlayMatch(ClientManager.Instance.Client, null, "/tournament", 1, tournament.InstanceTournamentId);
			Assert.Equal(1, Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res.Wins);
			Assert.NotNull(Call<TournamentClaimRewardResponse>(cb => TournamentManager.Instance.ClaimReward(cb)).err);

			tournament = Call<Tournament>(cb => TournamentManager.Instance.QuitTournament(cb)).res;
			Assert.Null(tournament.ActiveTournamentId);
		}

		[Fact]
		public void ATournamentEndsAfterItsLossesAndPaysItsPrize()
		{
			Tournament tournament = Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res;
			tournament = Call<Tournament>(cb => TournamentManager.Instance.JoinTournament(tournament.AvailableTournaments[0].ID, false, cb)).res;
			int losses = tournament.GetData().MaxLosses;

			for (int i = 0; i < losses; i++)
			{
				Assert.False(Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res.Completed);
				PlayMatch(ClientManager.Instance.Client, null, "/tournament", 0, tournament.InstanceTournamentId);
			}

			Assert.True(Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res.Completed);
			var prize = Call<TournamentClaimRewardResponse>(cb => TournamentManager.Instance.ClaimReward(cb));
			Assert.Null(prize.err);
			Assert.NotEmpty(prize.res.DropWrapper.Drops);
			Assert.Null(TournamentManager.Instance.Tournament.ActiveTournamentId);
		}

		[Fact]
		public void ATournamentEntryIsRefusedWithTooLittleCurrency()
		{
			string id = Call<Tournament>(cb => TournamentManager.Instance.GetTournament(cb)).res.AvailableTournaments[0].ID;
			ResponseError refused = null;
			while (refused == null)
			{
				refused = Call<Tournament>(cb => TournamentManager.Instance.JoinTournament(id, false, cb)).err;
				if (refused == null) Call<Tournament>(cb => TournamentManager.Instance.QuitTournament(cb));
			}

			Assert.True(Call<UserStat>(cb => ClientManager.Instance.UserStatService.UpdateStats(cb)).res.TotalPremiumCurrency < 10);
			Assert.Equal("ID_ERROR_NOT_ENOUGH_HARD_CURRENCY", refused.message);
			Assert.Null(TournamentManager.Instance.Tournament.ActiveTournamentId);
		}

		[Fact]
		public void TheLiveEventsShowTheirLeaderboardAndRewards()
		{
			LiveEventsPopupController events = WindowsManager.Open<LiveEventsPopupController>("Hail/14.0_Events/14.0_EventsMain");
			Transform list = events.transform.Find("List/Scroll/Content");

			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<LiveEventsListCell>().Length == 1));
			Pointer.Click(list.GetComponentInChildren<LiveEventsListCell>().transform.Find("Button").gameObject);
			Transform board = events.transform.Find("View/Tabs/Leaderboard/Scroll/Content");
			Assert.True(ServerFixture.Pump(() => board.GetComponentsInChildren<LeaderboardPlayerCell>().Length > 0));
			Assert.Equal("1", Text(events, "View/Tabs/Leaderboard/_UserFixedSlot/_PositionText"));
			Pointer.Click(events.transform.Find("View/Buttons/Rewards").gameObject);
			Transform rewards = events.transform.Find("View/Tabs/Rewards/Scroll/Content");
			Assert.True(ServerFixture.Pump(() => rewards.GetComponentsInChildren<LiveEventRewardsCell>().Length > 0));

			events.GetComponentInChildren<LiveEventLeaderboardHeader>(true).OnClickInfo();
			EventInfoPopupController info = UnityEngine.Object.FindObjectOfType<EventInfoPopupController>();
			Assert.True(ServerFixture.Pump(() => info.GetComponentsInChildren<EventInfoCellController>().Length == 2));
		}
	}
}
