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
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>Rankings, arenas, tournaments and live events: the started client against the stand-in server.</summary>
	[Collection("Engine")]
	public class RankTests : IClassFixture<GuildServerFixture>
	{
		private readonly ServerFixture _server;

		public RankTests(GuildServerFixture server)
		{
			_server = server;
		}

		/// <summary>Boots a veteran into the hub, at the level (that of the guild tests' server) that opens the rankings tab, once setUp has run for its account (a client and its token).</summary>
		private void Boot(Action<Client, string> setUp = null)
		{
			// A client runs its callbacks through the scene's MainThreadManager, which the boot makes anew.
			if (MainThreadManager.Instance == null) new GameObject("MainThreadManager").AddComponent<MainThreadManager>();
			BattleJobTests.BootInTheHub(_server.Url, "Me" + Guid.NewGuid().ToString("N").Substring(0, 6), access => setUp?.Invoke(new Client(_server.Url), access));
		}

		/// <summary>Waits until the name or path can be clicked, then clicks it from the host.</summary>
		private static void Tap(string name)
		{
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find(name) != null, 30), HailHost.Program.Show());
			StartTests.Click(name);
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
		private static PVPMatchCompleteResponse PlayMatch(Client client, string token, string path, int result, string tournament = null)
		{
			var body = new Dictionary<string, object> { { "cards", new List<UserCard>() }, { "tower", new List<UserCard>() }, { "specials", new List<UserCard>() }, { "lat", 0 } };
			if (tournament != null) body["tournament"] = tournament;
			Assert.Null(Call<OZResponseWrapper<MatchRequestResponse>>(cb => At(client, token, "/match/request" + path).Body(body).Post(cb)).err);
			HailMatchFoundResponse found = null;
			Assert.True(ServerFixture.Pump(() => (found = Call<OZResponseWrapper<HailMatchFoundResponse>>(cb => At(client, token, "/match/reconnect").Get(cb)).res.result) != null && found.TournamentConfigId == tournament, 20));
			string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(found.match_id + result + 0 + "{}"))).ToLowerInvariant();
			var done = new Dictionary<string, object> { { "match_id", found.match_id }, { "result", result }, { "stars", 0 }, { "opp_stars", 0 }, { "cards", new Dictionary<string, int>() }, { "req_hash", hash } };
			var complete = Call<OZResponseWrapper<PVPMatchCompleteResponse>>(cb => At(client, token, "/match/complete" + path).Body(done).Post(cb));
			Assert.Null(complete.err);
			return complete.res.result;
		}

		/// <summary>Through a client: the two first-time battles, then joins the listed tournament and drafts its deck; its id.</summary>
		private static string JoinARun(Client client, string access)
		{
			PlayMatch(client, access, "", 1);
			PlayMatch(client, access, "", 1);
			Func<string, Dictionary<string, object>, Tournament> get = (path, body) => Call<OZResponseWrapper<Tournament>>(cb => At(client, access, path).Body(body).Get(cb)).res.result;
			Tournament tournament = get("/tournament/get", null);
			string id = tournament.AvailableTournaments[0].ID;
			tournament = get("/tournament/join", new Dictionary<string, object> { { "tournament_id", id }, { "free_token", false } });
			while (tournament.DraftCardOptions.Count > 0) tournament = get("/tournament/draft-card", new Dictionary<string, object> { { "card_id", tournament.DraftCardOptions[0] } });
			return id;
		}

		[Fact]
		public void FromTheBattleTab_TheLeaderboardsShowOwnRank_AnotherPlayersProfile_ThePreviousSeasonAndTheGuilds()
		{
			Boot();
			string rival = StartTests.Veteran(_server.Url, "Rival" + Guid.NewGuid().ToString("N").Substring(0, 6)).access;
			PlayMatch(new Client(_server.Url), rival, "", 1);

			Tap("Leaderboards");
			LeaderboardController board = UnityEngine.Object.FindObjectOfType<LeaderboardController>();
			Transform list = board.transform.Find("Board/List/Content");
			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<LeaderboardPlayerCell>().Length > 1));
			// No "Loading" nor "No rankings yet" under the filled list.
			GameObject noInfo = board.transform.Find("Board/NoInfo").gameObject;
			Assert.False(noInfo.transform.Find("Text").gameObject.activeInHierarchy);
			UserLeaderboardResponse season = Call<UserSeasonLeaderboard>(cb => ClientManager.Instance.GuildService.GetGlobalUserLeaderboard(cb)).res.Current;
			UserLeaderboardInfo mine = season.User, top = season.TopLeaderboardList[0];
			Assert.Equal(ClientManager.Instance.User.Id, mine.RefId);
			Assert.Equal(mine.Position.ToString(), Text(board, "Board/_UserFixedSlot/_PositionText"));
			// The first, another player with a win: its profile with its stats and deck.
			Assert.NotEqual(mine.RefId, top.RefId);
			int at = Array.FindIndex(list.GetComponentsInChildren<LeaderboardPlayerCell>(), c => c.GetComponentsInChildren<TMP_Text>().Any(t => t.text == User.GetDisplayName(top.Id)));
			Tap("LeaderboardPlayerCell(Clone)[" + at + "]");
			Assert.True(StartTests.Shows("6.7_PlayerInfo"), HailHost.Program.Show());
			PlayerInfoController profile = UnityEngine.Object.FindObjectOfType<PlayerInfoController>();
			Assert.True(ServerFixture.Pump(() => Text(profile, "Trophies") == top.Trophies.ToString()), Text(profile, "Trophies"));
			// Its name and its code, which make its nickname.
			string name = profile.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text;
			Assert.NotEmpty(name);
			Assert.Matches("^#[0-9a-f]{8}$", Text(profile, "Code"));
			Assert.Equal(top.Id, name + Text(profile, "Code"));
			Assert.True(ServerFixture.Pump(() => profile.GetComponentInChildren<PlayerDeckDisplayController>().transform.Find("Cards").childCount > 0));
			Tap("6.7_PlayerInfo/Close");

			Tap("SeasonHeader/View");
			Assert.True(ServerFixture.Pump(() => noInfo.activeSelf));
			Tap("9.1_Leaderboards/Back");
			Assert.True(ServerFixture.Pump(() => !noInfo.activeSelf));
			Tap("Tabs/Guilds");
			Assert.True(ServerFixture.Pump(() => noInfo.activeSelf));
		}

		[Fact]
		public void PlayersRankByTheirTrophies()
		{
			Boot();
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
		public void FromTheBattleTab_TheLeagueOpensTheArenaListWithEachLeagueAndAnArenasInfo()
		{
			Boot();
			Tap("League");
			Assert.True(StartTests.Shows("2.3.1_SearchArenaList"), HailHost.Program.Show());
			ArenaListPopupController arenas = UnityEngine.Object.FindObjectOfType<ArenaListPopupController>();
			Transform list = arenas.transform.Find("List/Content");

			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<ArenaListCellController>().Length == GamedataManager.Instance.Gamedata.PvpLeaguesData.Items.Count + GamedataManager.Instance.Gamedata.SeasonTiersData.Items.Count
				&& list.GetComponentsInChildren<ArenaUnlocksCellController>().Length > 0));
			// The top row is the highest season tier, shown with the last league: its chests (pvp_chest_silver_2 and
			// pvp_chest_gold_2) by their cards, and the tier's season_chest_2.
			Tap("Info[0]");
			ArenaInfoPopupController info = null;
			Assert.True(ServerFixture.Pump(() => (info = UnityEngine.Object.FindObjectOfType<ArenaInfoPopupController>()) != null));
			Assert.Equal(new[] { "6", "16" }, info.transform.Find("Chests").GetComponentsInChildren<ChestInfoButtonController>().Select(c => Text(c, "Amount")));
			Assert.Equal("30", Text(info, "TierReward/Amount"));
			Assert.Equal("Season Chest", Text(info, "TierReward/Name"));
			Tap("2.3.2_ArenaInfo/Close");
			Assert.True(ServerFixture.Pump(() => UnityEngine.Object.FindObjectOfType<ArenaInfoPopupController>() == null), HailHost.Program.Show());
		}

		/// <summary>From the rankings tab: joins the listed tournament and drafts its deck until its Battle shows.</summary>
		private static void JoinAndDraft()
		{
			Tap("TournamentCell_Timer(Clone)/Button");
			Tap("Join");
			Assert.True(ServerFixture.Pump(() => {
				HailHost.Program.Run("click DraftCardContainer(Clone)/Card", new System.IO.StringWriter());
				return ServerFixture.Pump(() => HailHost.Program.Find("TournamentsMain(Clone)/Battle") != null, 2);
			}, 60), HailHost.Program.Show());
		}

		[Fact]
		public void FromTheRankingsTab_ATournamentQuitGoesBackToTheList_AndAJoinedOnesBattleStarts()
		{
			// Past the two first-time battles, whose match requests would take the place of a tournament's.
			Boot((client, access) => { PlayMatch(client, access, "", 1); PlayMatch(client, access, "", 1); });
			StartTests.Click("BtnGlobalMenu(Clone)[3]");
			JoinAndDraft();
			Assert.Equal(10, TournamentManager.Instance.Tournament.GetRegularCards().Count);
			// Its prizes: a row for each number of wins, a chest that guarantees no rarity too.
			Tap("TournamentsMain(Clone)/Prizes");
			Assert.True(StartTests.Shows("0 wins | 20 | 2") && StartTests.Shows("6 wins | 260 | 14 | Rare | 1 | Epic | 1"), HailHost.Program.Show());
			Tap("10.2.2_Prizes/Close");
			Tap("TournamentsMain(Clone)/Quit");
			Tap("GlobalPopup/Buttons/Confirm");
			Assert.True(ServerFixture.Pump(() => UnityEngine.Object.FindObjectOfType<TournamentListController>() != null), HailHost.Program.Show());
			Assert.Null(TournamentManager.Instance.Tournament.ActiveTournamentId);

			JoinAndDraft();
			Tap("TournamentsMain(Clone)/Battle");
			Assert.True(StartTests.Shows("[BATTLE] Hail/1.0_Battle/BattleHud", 60), HailHost.Program.Show());
			Assert.Equal(TournamentManager.Instance.Tournament.InstanceTournamentId, ClientManager.Instance.HailPVPService.CurrentMatch.TournamentConfigId);
		}

		[Fact]
		public void ATournamentRunEndsByItsLastLoss_AndItsPrizeIsClaimedFromTheRunScreen()
		{
			int losses = 0;
			Boot((client, access) => {
				string id = JoinARun(client, access);
				for (; losses < 2; losses++) PlayMatch(client, access, "/tournament", 0, id);
			});
			Assert.Equal(GamedataManager.Instance.Gamedata.TournamentData.Items[0].MaxLosses - 1, losses);

			// The last loss in a battle: the player plays no card and the opponent wins it.
			StartTests.Click("BtnGlobalMenu(Clone)[3]");
			Tap("TournamentsMain(Clone)/Battle");
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("PostBattleScreen") != null, 300), HailHost.Program.Show());
			BattleJobTests.ContinueToTheHub("MainHubTab_rankings");
			// The run screen comes with the tournament; its start draws the last loss and hides Claim until the result has played.
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("TournamentsMain(Clone)") != null, 30), HailHost.Program.Show());
			ServerFixture.Pump(() => false, 1);

			int gold = ClientManager.Instance.UserStat.SoftCurrency;
			Tap("TournamentsMain(Clone)/Claim");
			Assert.True(ServerFixture.Pump(() => {
				HailHost.Program.Run("click 2.2.2_ChestOpening/Tap", new System.IO.StringWriter());
				return UnityEngine.Object.FindObjectOfType<TournamentListController>() != null;
			}, 60), HailHost.Program.Show());
			Assert.True(ClientManager.Instance.UserStat.SoftCurrency > gold);
			Assert.Null(TournamentManager.Instance.Tournament.ActiveTournamentId);
		}

		[Fact]
		public void AfterATournamentWin_TheRunScreensWinsLabelReachesTheLiveCountOnceTheResultHasPlayed()
		{
			PVPMatchCompleteResponse won = null;
			Boot((client, access) => won = PlayMatch(client, access, "/tournament", 1, JoinARun(client, access)));
			// The menu as a won tournament battle leaves it: its match response and result, back on the rankings tab.
			won.IsTournament = true;
			HailMenuMode.Config config = new HailMenuMode.Config { MatchResponse = won, GameResults = HailGame.GameResults.PLAYER_WIN, HubScreen = MainHubController.HubScreens.Rankings };
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMenuMode, config, null, true);
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("TournamentsMain(Clone)/Wins")?.GetComponent<TMP_Text>().text == "1", 30), HailHost.Program.Show());
			Assert.Equal(1, TournamentManager.Instance.Tournament.Wins);
		}

		[Fact]
		public void ATournamentEntryIsRefusedWithTooLittleCurrency()
		{
			Boot();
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
		public void FromTheBattleTab_TheLiveEventsShowTheirLeaderboardAndRewards()
		{
			Boot();
			// Another player wins a match while the event runs, which scores its point.
			string name = "Scorer" + Guid.NewGuid().ToString("N").Substring(0, 6);
			PlayMatch(new Client(_server.Url), StartTests.Veteran(_server.Url, name).access, "", 1);
			Tap("LiveEvents");
			Assert.True(StartTests.Shows("14.0_EventsMain"), HailHost.Program.Show());
			LiveEventsPopupController events = UnityEngine.Object.FindObjectOfType<LiveEventsPopupController>();
			Transform list = events.transform.Find("List/Scroll/Content");

			Assert.True(ServerFixture.Pump(() => list.GetComponentsInChildren<LiveEventsListCell>().Length == 1));
			Assert.Equal(new[] { "100" }, list.GetComponentInChildren<LiveEventRewardsDropWidget>().GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t != ""));
			Tap("EventCell(Clone)/Button");
			Transform board = events.transform.Find("View/Tabs/Leaderboard/Scroll/Content");
			LeaderboardPlayerCell scorer = null;
			Assert.True(ServerFixture.Pump(() => (scorer = board.GetComponentsInChildren<LeaderboardPlayerCell>().FirstOrDefault(c => Text(c, "_PlayerInfoWidget/_Nickname") == name)) != null), HailHost.Program.Show());
			Assert.Equal("1", Text(scorer, "_PlayerInfoWidget/_Trophies"));
			// The player, with no point yet, comes after it.
			Assert.True(int.Parse(Text(events, "View/Tabs/Leaderboard/_UserFixedSlot/_PositionText")) > 1);
			Tap("Buttons/Rewards");
			Transform rewards = events.transform.Find("View/Tabs/Rewards/Scroll/Content");
			Assert.True(ServerFixture.Pump(() => rewards.GetComponentsInChildren<LiveEventRewardsCell>().Length == 3));
			// Each place shows its own rewards: its chest by name, then its gems or gold.
			Assert.Equal(new[] { "1 | Gold Chest | 100", "11 - 100 | 500", "2 - 10 | Silver Chest | 50" },
				rewards.GetComponentsInChildren<LiveEventRewardsCell>().Select(c => string.Join(" | ", c.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t != ""))).OrderBy(t => t, StringComparer.Ordinal));
			Assert.DoesNotContain("{0}", HailHost.Program.Show());

			events.GetComponentInChildren<LiveEventLeaderboardHeader>(true).OnClickInfo();
			EventInfoPopupController info = UnityEngine.Object.FindObjectOfType<EventInfoPopupController>();
			Assert.True(ServerFixture.Pump(() => info.GetComponentsInChildren<EventInfoCellController>().Length == 2));
		}
	}
}
