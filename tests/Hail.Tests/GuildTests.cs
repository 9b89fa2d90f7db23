using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using Hail.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>
	/// The server for the guild tests. The game data opens guilds at player level 3; rather than earn
	/// that experience first, its new accounts start at level 3.
	/// </summary>
	public class GuildServerFixture : ServerFixture
	{
		protected override void Configure(ProcessStartInfo start)
		{
			start.Arguments = "-e \"const s = require('./state'), c = s.createGuest; s.createGuest = (b) => { const a = c(b); a.stat.level = 3; return a; }; require('./server.js');\"";
		}
	}

	/// <summary>Guilds and guild chat: a veteran's started client, clicking the chat tab, with other players over HTTP.</summary>
	[Collection("Engine")]
	public class GuildTests : IClassFixture<GuildServerFixture>
	{
		private const string NoGuild = "MainHubTab_chat(Clone)/MainHubTab_NoGuilds(Clone)/";
		private const string InGuild = "MainHubTab_chat(Clone)/MainHubTab_Guilds(Clone)/";
		private const int OPEN = 0, ASK_TO_JOIN = 1;

		private readonly string _url;
		private readonly string _device;

		public GuildTests(GuildServerFixture server)
		{
			_url = server.Url;
			_device = StartTests.DeviceWithVeteran(_url, "Me" + System.Guid.NewGuid().ToString("N").Substring(0, 6));
			BootAtChatTab();
		}

		private void BootAtChatTab()
		{
			Restart();
			StartTests.CloseLoginPopups();
			StartTests.Click("BtnGlobalMenu(Clone)[2]");
			Assert.True(StartTests.Shows("tab: MainHubTab_chat"));
		}

		/// <summary>A fresh start of the program, to the hub: no guild held from the run before.</summary>
		private void Restart()
		{
			GuildTabController.CurrentGuild = null;
			StartTests.Boot(_url, _device);
			Assert.True(StartTests.Shows("tab: MainHubTab_battle", 60), "not at the hub");
		}

		private static UserStat Stat { get { return ClientManager.Instance.UserStat; } }

		private static void Click(string name)
		{
			Assert.True(Pump(() => HailHost.Program.Find(name) != null), name + " not in\n" + HailHost.Program.Show());
			StartTests.Click(name);
		}

		private static void Type(string name, string text)
		{
			Assert.True(Pump(() => HailHost.Program.Find(name) != null), name);
			StringWriter output = new StringWriter();
			HailHost.Program.Run("type " + name + " " + text, output);
			Assert.StartsWith("typed", output.ToString());
		}

		private JObject Post(string token, string path, object body = null)
		{
			return StartTests.Post(_url, path, token, body ?? new { });
		}

		private JObject Get(string token, string path)
		{
			using System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
			System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, _url + path);
			request.Headers.Add("belneza-token", token);
			return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
		}

		/// <summary>Another veteran, over HTTP: its access token.</summary>
		private string Other(string nickname)
		{
			return StartTests.Veteran(_url, nickname).access;
		}

		/// <summary>A guild that another player leads, paid with gold bought with gems: its id.</summary>
		private string OthersGuild(string token, string name, int type)
		{
			// The first read of its cards hands a new account its starting cards and currencies, as a login does.
			Get(token, "/user/cards");
			Post(token, "/products/essence", new { qty = 750 });
			return (string)Post(token, "/guild", new { name, g_type = type })["result"]["guild"]["_id"];
		}

		private JObject LastMessage(string token, int type)
		{
			JToken found = null;
			Assert.True(Pump(() => (found = Post(token, "/chat/connect")["result"]["last_msgs"].LastOrDefault(m => (int)m["type"] == type)) != null), "no message of type " + type);
			return (JObject)found;
		}

		/// <summary>Creates a guild through the no-guild view, paying the rest of its cost with gems.</summary>
		private void CreateGuild(string name)
		{
			Type(NoGuild + "Create/Name", name);
			Click(NoGuild + "Create/CreateButton");
			Click("4.3_Upsell/Convert/Button");
			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "Chat/Input") != null && ChatManager.Instance.Messages.Count > 0), "no guild chat");
		}

		private void JoinFromSearch(string guild)
		{
			Type(NoGuild + "Search/Name", guild);
			Click(NoGuild + "Search/SearchButton");
			string cell = NoGuild + "Search/List/Content/GuildCell(Clone)";
			Assert.True(Pump(() => HailHost.Program.Find(cell) != null && HailHost.Program.Find(cell).transform.Find("_GuildName").GetComponent<UnityEngine.UI.Text>().text == guild));
			Click(cell);
			Click("6.6_GuildInfo/Join");
		}

		[Fact]
		public void CreateAGuild_WithBadgeRegionAndType_TakesItsCost()
		{
			int soft = Stat.SoftCurrency, gems = Stat.TotalPremiumCurrency;

			Click(NoGuild + "Create/Badge");
			Click("GuildBadgeCell(Clone)[1]");
			Click(NoGuild + "Create/Location");
			Click("GuildLocationCell(Clone)");
			Click(NoGuild + "Create/Type/Right");
			CreateGuild("Founders");

			Guild guild = GuildTabController.CurrentGuild;
			Assert.Equal("Founders", guild.Name);
			Assert.Equal("pf_guild_icon_02", guild.Icon);
			Assert.Contains(GamedataManager.Instance.Gamedata.GuildLocations.Items, l => l.ID == guild.Region);
			Assert.Equal(GuildTypes.ASK_TO_JOIN, guild.GuildType);
			Assert.Equal(0, (int)Stat.SoftCurrency);
			Assert.Equal(gems - (1000 - soft) / 10, Stat.TotalPremiumCurrency);
			Assert.Equal(GuildUserStatus.LEADER, Stat.GuildUserStatus);
		}

		[Fact]
		public void SearchAnOpenGuild_SeeItsInfo_Join_ThenLeave()
		{
			string leader = Other("OpenLead");
			OthersGuild(leader, "Open Doors", OPEN);

			JoinFromSearch("Open Doors");

			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "GuildInfoGroup/Members/Content/PlayerCell(Clone)[1]") != null), "members not shown");
			Assert.Equal("Open Doors", GuildTabController.CurrentGuild.Name);
			Click(InGuild + "GuildInfoGroup/Leave");
			Click("Confirm");
			Assert.True(Pump(() => HailHost.Program.Find(NoGuild + "Create/Name") != null), "still in the guild");
			Assert.True(string.IsNullOrEmpty(Stat.GuildId));
		}

		[Fact]
		public void ChatMessages_ReachTheOtherMember_BothWays()
		{
			string other = Other("Chatter");
			OthersGuild(other, "Talkers", OPEN);
			JoinFromSearch("Talkers");

			Type(InGuild + "Chat/Input", "hello");
			Type(InGuild + "Chat/Input", "guild");
			// Typed back to back: the first is sent too.
			Assert.True(Pump(() => string.Join(" ", Post(other, "/chat/connect")["result"]["last_msgs"].Where(m => (int)m["type"] == 1).Select(m => (string)m["msg"])) == "hello guild"), "a message typed right after another is lost");
			Post(other, "/guild/message/send", new { msg = "welcome" });

			Assert.True(Pump(() => HailHost.Program.Show().Contains("welcome")), "the other's message not shown");
		}

		[Fact]
		public void ACardRequest_IsDonated_TheCopyArrives_AndTheToastShowsOnReturn()
		{
			string donor = Other("Donor");
			OthersGuild(donor, "Givers", OPEN);
			Assert.Null(Post(donor, "/products/buy", new { productId = "offer_starter" })["error"]);
			JoinFromSearch("Givers");
			int giants = CardManager.Instance.GetUserCardById("card_giant").Accumulated;

			Click(InGuild + "Chat/RequestCards");
			Assert.True(Pump(() => Object.FindObjectsOfType<LoadoutSlotController>().Any(s => s.Card != null && s.Card.ID == "card_giant" && s.name == "CharacterCardSlot(Clone)" && s.GetComponentInParent<GuildRequestCardController>() != null)));
			Pointer.Click(Object.FindObjectsOfType<LoadoutSlotController>().First(s => s.Card != null && s.Card.ID == "card_giant" && s.name == "CharacterCardSlot(Clone)" && s.GetComponentInParent<GuildRequestCardController>() != null).gameObject);
			Click("6.1.1_RequestCards/Cards/CharacterCardMenuNoCanvas(Clone)/Request");
			long ts = (long)LastMessage(donor, 2)["_t"];
			JObject donated = Post(donor, "/guild/donation/send", new { messageId = ts });

			Assert.Equal(1, (int)donated["result"]["message"]["_c"]);
			Assert.True(Pump(() => CardManager.Instance.GetUserCardById("card_giant").Accumulated == giants + 1), "the copy not received");
			Restart();
			// The toast follows the login's own popups, today's reward and the news, once they are closed.
			Assert.True(Pump(() => {
				GameObject close = HailHost.Program.Find("13.0_DailyLogin/Close") ?? HailHost.Program.Find("5.0_MOTD_v2/Close");
				if (close != null) Pointer.Click(close);
				return Object.FindObjectOfType<DonationsReceivedNotificationController>() != null;
			}, 30), "no donation toast");
			StartTests.Click("5.0.1_CardReceived/Close");
			StartTests.Click("BtnGlobalMenu(Clone)[2]");
			Assert.True(Pump(() => GuildTabController.GetGuildXp() > 0));
		}

		[Fact]
		public void AFriendlyBattleRequestedInChat_IsFoughtFromItsFight_ToTheResults_AndWatchedFromItsSpectate()
		{
			BELNEZA.Client.Client b = BattleTests.ConnectedGuest(_url, out _, out string bToken), c = BattleTests.ConnectedGuest(_url, out _, out string cToken);
			Post(bToken, "/user/set-nickname", new { nickname = "Duelist" });
			Post(cToken, "/user/set-nickname", new { nickname = "Second" });
			string guild = OthersGuild(bToken, "Duelists", OPEN);
			Post(cToken, "/guild/join", new { guild });
			JoinFromSearch("Duelists");
			// A request of one's own, cancelled: the wait ends and the request is closed.
			Click(InGuild + "Chat/FriendlyBattle");
			Click("6.1.2.1_FriendlyBattlePopup_v2/Fight");
			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)") != null), "the request not in chat");
			Click(InGuild + "Chat/FriendlyWaiting/Cancel");
			Assert.True(Pump(() => (int)LastMessage(bToken, 7)["_c"] == -1 && HailHost.Program.Find(InGuild + "Chat/FriendlyWaiting") == null), "the request not cancelled");
			HailMatchFoundResponse found = null;
			b.On<HailMatchFoundResponse>("matchFound", (e, r) => found = r);
			// The other member asks over its socket, where its match is found.
			System.Func<long> request = () => Call<OZResponseWrapper<ChatMessageResponseWrapper>>(cb => b.At("/guild/friendly/request").ForceSocket().Body(new Dictionary<string, object> { { "message", "duel" }, { "selected_deck", 0 }, { "level_id", "" } }).Post(cb)).res.result.Message.Timestamp;
			request();

			Click(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)/Request/Fight");
			Click("2.1.1_BattleConfirm/Confirm");
			Assert.True(Pump(() => found != null, 30), "no match for the requester");
			System.Action<BELNEZA.Client.Client> ready = p => Call<BaseResponseWrapper>(cb => p.At("/match/ready").ForceSocket().Body(new Dictionary<string, object> { { "match_id", found.match_id } }).Post(cb));
			ready(b);
			Assert.Contains("Duelist", BattleJobTests.PlayToTheResults());
			BattleJobTests.ContinueToTheHub("MainHubTab_chat");

			// Another member takes the next request; the match is watched from the message, and cheered.
			List<MatchMessage> cheers = new List<MatchMessage>();
			c.On<MatchMessage>("/match/message", (e, r) => cheers.Add(r));
			found = null;
			Post(cToken, "/guild/friendly/accept", new { message_id = request(), selected_deck = 0 });
			Assert.True(Pump(() => found != null), "no second match");
			ready(b);
			ready(c);
			Click(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)/Spectate/Spectate");
			Assert.True(Pump(() => HailGame.Instance != null && HailGame.Instance.GameType == HailGame.GameTypes.SPECTATE && HailHost.Program.Find("BtnCheerHome") != null, 30), HailHost.Program.Show());
			StartTests.Click("BtnCheerHome");
			Assert.True(Pump(() => cheers.Any(m => m.Type == MatchMessageType.CHEER)), "no cheer");
		}

		private static GuildUserStatus Status(string nickname)
		{
			var board = Call<GuildLeaderboardResponse>(cb => ClientManager.Instance.GuildService.GetGuildLeaderboard(Stat.GuildId, cb)).res;
			return board.Leaderboard.First(m => m.Id == nickname).GuildStatus;
		}

		/// <summary>The leader taps the member in the guild's member list, then a button of the member's info, and confirms.</summary>
		private static void OnMember(string nickname, string button)
		{
			PlayerCellController cell = null;
			Assert.True(Pump(() => (cell = Object.FindObjectsOfType<PlayerCellController>().FirstOrDefault(c => c.transform.Find("_PlayerName").GetComponent<UnityEngine.UI.Text>().text == nickname)) != null), nickname + " not listed");
			Assert.True(Pump(() => HailHost.Program.Find("6.7_PlayerInfo") == null), "the member's info stays open");
			Assert.True(Pump(() => Pointer.Click(cell.gameObject)), "the member can't be tapped\n" + HailHost.Program.Show());
			// Its buttons act on the member's profile, once it has come.
			Assert.True(Pump(() => HailHost.Program.Find("6.7_PlayerInfo/Guild") != null && HailHost.Program.Find("6.7_PlayerInfo/Guild").GetComponent<UnityEngine.UI.Text>().text == GuildTabController.CurrentGuild.Name), "no profile\n" + HailHost.Program.Show());
			Click("6.7_PlayerInfo/" + button);
			Click("Confirm");
		}

		[Fact]
		public void TheLeader_ChangesSettings_PromotesDemotesKicks_InvitesAndMailsTheMembers()
		{
			CreateGuild("Keepers");
			string member = Other("Keeper2"), outsider = Other("Outsider");
			Post(member, "/guild/join", new { guild = Stat.GuildId });

			Click(InGuild + "GuildInfoGroup/Settings");
			Type("6.6.1_GuildSettings/Description", "New rules");
			Click("6.6.1_GuildSettings/Type/Right");
			Click("6.6.1_GuildSettings/Update");
			Click(InGuild + "GuildInfoGroup/Message");
			Type("GuildInboxMessagePopup/Message", "Meet at eight");
			Click("GuildInboxMessagePopup/Confirm");
			OnMember("Keeper2", "Promote");
			GuildUserStatus promoted = Status("Keeper2");
			OnMember("Keeper2", "Demote");
			GuildUserStatus demoted = Status("Keeper2");
			Assert.Null(Call<object>(cb => ClientManager.Instance.GuildService.InviteUser("Outsider", e => cb(e, null))).err);
			OnMember("Keeper2", "Kick");
			Assert.True(Pump(() => HailHost.Program.Find("6.7_PlayerInfo") == null), "the member's info stays open");

			Guild guild = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.GetGuildInfo(Stat.GuildId, cb)).res.Guild;
			Assert.Equal("New rules", guild.Message);
			Assert.Equal(GuildTypes.ASK_TO_JOIN, guild.GuildType);
			Assert.Equal(GuildUserStatus.ELDER, promoted);
			Assert.Equal(GuildUserStatus.MEMBER, demoted);
			Assert.Equal(1, guild.TotalUsers);
			Assert.Contains(Get(member, "/gifts")["result"]["gifts"], g => (string)g["msg"] == "Meet at eight");
			Assert.Contains(Get(outsider, "/gifts")["result"]["gifts"], g => (string)g["type"] == "guild_invite" && (string)g["payload"]["guild_id"] == guild.ID);
		}

		[Fact]
		public void AReplaySharedInChat_TheWeeklyBoard_AndThePerks_AreShown()
		{
			CreateGuild("Watchers");
			MatchInfo match = new MatchInfo { MatchId = "m1", PlayerName = ClientManager.Instance.User.Nickname, OpponentName = "Rival" };

			Assert.Null(Call<object>(cb => ClientManager.Instance.GuildService.ShareReplay("watch this", match, e => cb(e, null))).err);

			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "Chat/Messages/Content/ChatShare(Clone)") != null), "no shared replay in chat");
			Assert.NotNull(HailHost.Program.Find(InGuild + "Weekly/List/Content/GuildQuestCell(Clone)"));
			Assert.Equal(GamedataManager.Instance.Gamedata.GuildPerks.Items.Count, HailHost.Program.Find(InGuild + "Perks/List/Content").GetComponentsInChildren<GuildPerkCellController>().Length);
			Assert.Contains("0/500", HailHost.Program.Show());
		}

		[Fact]
		public void Joining_AFullGuildIsRefused_AClosedGuildWaitsForTheLeadersYes()
		{
			string crowded = OthersGuild(Other("Crowd0"), "Crowded", OPEN);
			for (int i = 1; i < 50; i++) Post(Other("Crowd" + i), "/guild/join", new { guild = crowded });
			string gatekeeper = Other("Gatekeeper");
			string gated = OthersGuild(gatekeeper, "Gated", ASK_TO_JOIN);

			JoinFromSearch("Gated");
			Type("AskToJoinMessagePopup/Message", "let me in");
			Click("AskToJoinMessagePopup/Confirm");
			JObject ask = LastMessage(gatekeeper, 3);
			bool inBeforeAnswer = !string.IsNullOrEmpty(Stat.GuildId);
			Post(gatekeeper, "/guild/deny", new { messageId = (long)ask["_t"] });
			Guild afterNo = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.GetUserGuildInfo(cb)).res.Guild;
			var full = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.JoinGuild(crowded, "", cb));
			Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.JoinGuild(gated, "again", cb));
			Post(gatekeeper, "/guild/approve", new { messageId = (long)LastMessage(gatekeeper, 3)["_t"] });
			Guild afterYes = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.GetUserGuildInfo(cb)).res.Guild;

			Assert.Equal("ID_ERROR_GUILD_FULL", full.err.message);
			Assert.Equal("let me in", (string)ask["msg"]);
			Assert.False(inBeforeAnswer);
			Assert.Null(afterNo);
			Assert.Equal(gated, afterYes.ID);
		}

		[Fact]
		public void OnlyCoLeadersAndLeadersKick()
		{
			CreateGuild("Strict");
			string elder = Other("Elder"), member = Other("Plain");
			Post(elder, "/guild/join", new { guild = Stat.GuildId });
			Post(member, "/guild/join", new { guild = Stat.GuildId });
			Call<object>(cb => ClientManager.Instance.GuildService.PromoteUser("Elder", e => cb(e, null)));

			JObject byMember = Post(member, "/guild/kick", new { targetId = "Elder" });
			JObject byElder = Post(elder, "/guild/kick", new { targetId = "Plain" });
			var byLeader = Call<ChatMessage>(cb => ClientManager.Instance.GuildService.KickUser("Plain", cb));

			Assert.NotNull(byMember["error"]);
			Assert.NotNull(byElder["error"]);
			Assert.Null(byLeader.err);
		}

		[Fact]
		public void Donations_StopAtTheDailyLimit()
		{
			string guild = OthersGuild(Other("Host"), "Generous", OPEN);
			JoinFromSearch("Generous");

			// Copies to give: the free chest twice, and silver chests for the gems; each request of another member takes what the league allows.
			Product free = ProductsManager.Instance.GetProductById("free_chest");
			Call<ProductDropWrapper>(cb => ProductsManager.Instance.CallBuyProduct(free, true, null, cb));
			Call<ProductDropWrapper>(cb => ProductsManager.Instance.CallBuyProduct(free, true, null, cb));
			while (Call<ProductDropWrapper>(cb => ProductsManager.Instance.BuyProduct(ProductsManager.Instance.GetProductById("pvp_chest_silver_1"), cb)).err == null) { }
			int max = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetPlayerLeague().GuildMaxDailyDonationsAmount;
			int given = 0, asker = 0;
			ResponseError refused = null;
			foreach (string id in CardManager.Instance.GetCardCollection().Where(c => (int)c.Model.Rarity <= 1).Select(c => c.ID).ToList())
			{
				while (refused == null && CardManager.Instance.GetUserCardById(id).Accumulated > 0)
				{
					string token = Other("Asker" + asker++);
					Post(token, "/guild/join", new { guild });
					long ts = (long)Post(token, "/guild/donation/ask", new { itemId = id })["result"]["message"]["_t"];
					ResponseError err = null;
					while (err == null && CardManager.Instance.GetUserCardById(id).Accumulated > 0)
					{
						err = Call<ChatMessage>(cb => ClientManager.Instance.GuildService.SendDonation(ts, cb)).err;
						if (err == null) given++;
						else if (err.message == "ID_ERROR_DAILY_DONATIONS_MAX") refused = err;
						else Assert.Contains(err.message, new[] { "ID_ERROR_DONATION_MAX_PER_REQUEST", "ID_ERROR_DONATION_COMPLETE" });
					}
				}
			}

			Assert.True(refused != null, given + " donations, none refused");
			Assert.Equal(max, given);
			Assert.Equal(max, ClientManager.Instance.GuildService.DailyDonations);
		}
	}
}
