/*
 * Tests guilds end to end through the game's own client. Each test gets a new veteran device,
 * boots the program on it and opens the chat tab, then clicks and types through scene paths of
 * HailHost.Program. Other players are made and moved over HTTP with Post and Get under their
 * access tokens, or as socket clients from BattleTests.ConnectedGuest. Pump reruns a condition
 * while the engine runs until it holds, so each step waits for the UI or the server before the
 * next. Checks then cover both the client's state, through ClientManager and GuildTabController,
 * and what the server answers the other players.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Simulation;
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
			// The start arguments run a script that wraps createGuest of the state module so that
			// each new account's stat.level is 3, then loads server.js, so every account on this
			// server, this test's and the others', can use guilds.
			start.Arguments = "-e \"const s = require('./state'), c = s.createGuest; s.createGuest = (b) => { const a = c(b); a.stat.level = 3; return a; }; require('./server.js');\"";
		}
	}

	/// <summary>Guilds and guild chat: a veteran's started client, clicking the chat tab, with other players over HTTP.</summary>
	[Collection("Engine")]
	public class GuildTests : IClassFixture<GuildServerFixture>
	{
		/// <summary>
		/// Paths of the chat tab's two views: the one shown without a guild, with its Create and
		/// Search panels, and the one shown in a guild.
		/// </summary>
		private const string NoGuild = "MainHubTab_chat(Clone)/MainHubTab_NoGuilds(Clone)/";
		private const string InGuild = "MainHubTab_chat(Clone)/MainHubTab_Guilds(Clone)/";
		/// <summary>
		/// The g_type values posted when another player creates a guild.
		/// </summary>
		private const int OPEN = 0, ASK_TO_JOIN = 1;

		private readonly string _url;
		private readonly string _device;

		public GuildTests(GuildServerFixture server)
		{
			_url = server.Url;
			// Six hex characters of a new Guid keep this test's veteran nickname apart from those
			// of earlier tests on the same server.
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
			// CurrentGuild is static and outlives a boot, so it is cleared before booting;
			// otherwise the view could show a guild from the run before.
			GuildTabController.CurrentGuild = null;
			StartTests.Boot(_url, _device);
			Assert.True(StartTests.Shows("tab: MainHubTab_battle", 60), "not at the hub");
		}

		private static UserStat Stat { get { return ClientManager.Instance.UserStat; } }

		private static void Click(string name)
		{
			// Waits for the object to exist before tapping it; on failure the message lists the
			// whole scene.
			Assert.True(Pump(() => HailHost.Program.Find(name) != null), name + " not in\n" + HailHost.Program.Show());
			StartTests.Click(name);
		}

		private static void Type(string name, string text)
		{
			Assert.True(Pump(() => HailHost.Program.Find(name) != null), name);
			StringWriter output = new StringWriter();
			// Typing goes through the program's own type command, whose output must begin with
			// typed.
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
			// Sends synchronously with the player's token in the belneza-token header and parses
			// the whole reply, which callers index by result.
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
			// Buys the currency the guild costs, then creates the guild and reads its id from
			// result.guild._id.
			Post(token, "/products/essence", new { qty = 750 });
			return (string)Post(token, "/guild", new { name, g_type = type })["result"]["guild"]["_id"];
		}

		private JObject LastMessage(string token, int type)
		{
			JToken found = null;
			// Polls /chat/connect until its last messages hold one of the given type, and takes
			// the newest; the tests read type 2 for card requests, 3 for join asks and 7 for
			// friendly battles.
			Assert.True(Pump(() => (found = Post(token, "/chat/connect")["result"]["last_msgs"].LastOrDefault(m => (int)m["type"] == type)) != null), "no message of type " + type);
			return (JObject)found;
		}

		/// <summary>Creates a guild through the no-guild view, paying the rest of its cost with gems.</summary>
		private void CreateGuild(string name)
		{
			Type(NoGuild + "Create/Name", name);
			Click(NoGuild + "Create/CreateButton");
			// The upsell's Convert pays with gems the part of the cost that the gold does not
			// cover.
			Click("4.3_Upsell/Convert/Button");
			// The guild view is up once its chat input exists and the chat manager holds a
			// message.
			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "Chat/Input") != null && ChatManager.Instance.Messages.Count > 0), "no guild chat");
		}

		private void JoinFromSearch(string guild)
		{
			Type(NoGuild + "Search/Name", guild);
			Click(NoGuild + "Search/SearchButton");
			string cell = NoGuild + "Search/List/Content/GuildCell(Clone)";
			// Waits until the first result cell names this guild, not only until a cell exists.
			Assert.True(Pump(() => HailHost.Program.Find(cell) != null && HailHost.Program.Find(cell).transform.Find("_GuildName").GetComponent<UnityEngine.UI.Text>().text == guild));
			Click(cell);
			Click("6.6_GuildInfo/Join");
		}

		[Fact]
		public void CreateAGuild_WithBadgeRegionAndType_TakesItsCost()
		{
			int soft = Stat.SoftCurrency, gems = Stat.TotalPremiumCurrency;

			Click(NoGuild + "Create/Badge");
			// The second badge cell, whose icon is pf_guild_icon_02 as asserted below.
			Click("GuildBadgeCell(Clone)[1]");
			Click(NoGuild + "Create/Location");
			Click("GuildLocationCell(Clone)");
			// One step right on the type selector gives ASK_TO_JOIN, as asserted below.
			Click(NoGuild + "Create/Type/Right");
			CreateGuild("Founders");

			Guild guild = GuildTabController.CurrentGuild;
			Assert.Equal("Founders", guild.Name);
			Assert.Equal("pf_guild_icon_02", guild.Icon);
			Assert.Contains(GamedataManager.Instance.Gamedata.GuildLocations.Items, l => l.ID == guild.Region);
			Assert.Equal(GuildTypes.ASK_TO_JOIN, guild.GuildType);
			Assert.Equal(0, (int)Stat.SoftCurrency);
			// All the gold is spent, and the rest of 1000 is paid at ten gold a gem with integer
			// division: 400 gold leaves 600, costing 60 gems.
			Assert.Equal(gems - (1000 - soft) / 10, Stat.TotalPremiumCurrency);
			Assert.Equal(GuildUserStatus.LEADER, Stat.GuildUserStatus);
		}

		[Fact]
		public void SearchAnOpenGuild_SeeItsInfo_Join_ThenLeave()
		{
			string leader = Other("OpenLead");
			OthersGuild(leader, "Open Doors", OPEN);

			JoinFromSearch("Open Doors");

			// A second member cell shows once this player is listed beside the leader.
			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "GuildInfoGroup/Members/Content/PlayerCell(Clone)[1]") != null), "members not shown");
			Assert.Equal("Open Doors", GuildTabController.CurrentGuild.Name);
			Click(InGuild + "GuildInfoGroup/Leave");
			Click("Confirm");
			Assert.True(Pump(() => HailHost.Program.Find(NoGuild + "Create/Name") != null), "still in the guild");
			// Leaving brings back the create panel and clears the stat's guild id.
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
			// The donor buys the starter offer before the request; a null error means the buy went
			// through.
			Assert.Null(Post(donor, "/products/buy", new { productId = "offer_starter" })["error"]);
			JoinFromSearch("Givers");
			int giants = CardManager.Instance.GetUserCardById("card_giant").Accumulated;

			Click(InGuild + "Chat/RequestCards");
			// Waits for the giant's slot inside the request-cards view, told apart from the same
			// card's other slots by its name and its parent controller.
			Assert.True(Pump(() => Object.FindObjectsOfType<LoadoutSlotController>().Any(s => s.Card != null && s.Card.ID == "card_giant" && s.name == "CharacterCardSlot(Clone)" && s.GetComponentInParent<GuildRequestCardController>() != null)));
			Pointer.Click(Object.FindObjectsOfType<LoadoutSlotController>().First(s => s.Card != null && s.Card.ID == "card_giant" && s.name == "CharacterCardSlot(Clone)" && s.GetComponentInParent<GuildRequestCardController>() != null).gameObject);
			Click("6.1.1_RequestCards/Cards/CharacterCardMenuNoCanvas(Clone)/Request");
			// The request's _t timestamp serves as its message id for the donation.
			long ts = (long)LastMessage(donor, 2)["_t"];
			JObject donated = Post(donor, "/guild/donation/send", new { messageId = ts });

			// _c counts the copies given to the request so far.
			Assert.Equal(1, (int)donated["result"]["message"]["_c"]);
			Assert.True(Pump(() => CardManager.Instance.GetUserCardById("card_giant").Accumulated == giants + 1), "the copy not received");
			// The other way: three copies of a common card of the card shop, which the other member asks for. (The chat
			// shows another's request to one who joined less than its hours ago only from the history the next start reads.)
			PrismShopItem common = ProductsManager.Instance.PrismShop.Products[0];
			// Three buys of the first card-shop item give this player copies of that card for the
			// other member's request.
			for (int i = 0; i < 3; i++) Assert.Null(Call<PrismShop>(cb => ProductsManager.Instance.BuyPrismShopItem(common, cb)).err);
			// Both counts are taken before the ask, so each donation below can be checked as one
			// copy taken here and one given to the donor.
			int mine = CardManager.Instance.GetUserCardById(common.Key).Accumulated, theirs = Copies(donor, common.Key);
			Assert.Null(Post(donor, "/guild/donation/ask", new { itemId = common.Key })["error"]);
			// Restarted so that the chat reads its history, where the donor's new request shows.
			Restart();
			// The toast follows the login's own popups, today's reward and the news, once they are closed.
			Assert.True(Pump(() => {
				// Whichever of the daily reward or the news is open is closed on each round, until
				// the donation toast appears.
				GameObject close = HailHost.Program.Find("13.0_DailyLogin/Close") ?? HailHost.Program.Find("5.0_MOTD_v2/Close");
				if (close != null) Pointer.Click(close);
				return Object.FindObjectOfType<DonationsReceivedNotificationController>() != null;
			}, 30), "no donation toast");
			StartTests.Click("5.0.1_CardReceived/Close");
			StartTests.Click("BtnGlobalMenu(Clone)[2]");
			Assert.True(Pump(() => GuildTabController.GetGuildXp() > 0));

			// Each Donate gives one copy, taken once from the donor's count.
			for (int i = 1; i <= 2; i++)
			{
				GuildChatCardRequestController asked = null;
				// Finds the chat's request cell whose player text is Donor.
				Assert.True(Pump(() => (asked = Object.FindObjectsOfType<GuildChatCardRequestController>().FirstOrDefault(c => c.transform.Find("_Player").GetComponent<UnityEngine.UI.Text>().text == "Donor")) != null), "the request not in chat\n" + HailHost.Program.Show());
				// Click gives whether the tap landed, so the Pump retries until Donate can be
				// tapped.
				Assert.True(Pump(() => Pointer.Click(asked.transform.Find("Donate").gameObject)), "Donate can't be tapped");
				int given = i;
				// After the n-th donation the donor holds n more copies and this player n fewer:
				// each tap gives one copy, taken once.
				Assert.True(Pump(() => Copies(donor, common.Key) == theirs + given && CardManager.Instance.GetUserCardById(common.Key).Accumulated == mine - given),
					"after " + given + " donations: " + CardManager.Instance.GetUserCardById(common.Key).Accumulated + " of " + mine + " left, " + Copies(donor, common.Key) + " received");
			}
			// The server's own count for this player agrees: two copies fewer.
			Assert.Equal(mine - 2, (int)Call<OZResponseWrapper<JObject>>(cb => ClientManager.Instance.Client.At("/user/cards").Get(cb)).res.result["cards"].First(c => (string)c["id"] == common.Key)["acc"]);
		}

		/// <summary>The copies of a card that the server holds for a player.</summary>
		private int Copies(string token, string card)
		{
			// acc is the copy count of a card entry in /user/cards.
			return (int)Get(token, "/user/cards")["result"]["cards"].First(c => (string)c["id"] == card)["acc"];
		}

		[Fact]
		public void AFriendlyBattleRequestedInChat_IsFoughtFromItsFight_ToTheResults_AndWatchedFromItsSpectate()
		{
			// Two more players as socket clients, so they can request, accept, ready and cheer
			// over the socket as the game's client does.
			BELNEZA.Client.Client b = BattleTests.ConnectedGuest(_url, out _, out string bToken), c = BattleTests.ConnectedGuest(_url, out _, out string cToken);
			Post(bToken, "/user/set-nickname", new { nickname = "Third" });
			Post(cToken, "/user/set-nickname", new { nickname = "Second" });
			string guild = OthersGuild(bToken, "Duelists", OPEN);
			// c joins too, so b's guild holds b, c and then this player.
			Post(cToken, "/guild/join", new { guild });
			JoinFromSearch("Duelists");
			// A request of one's own, cancelled: the wait ends and the request is closed.
			Click(InGuild + "Chat/FriendlyBattle");
			Click("6.1.2.1_FriendlyBattlePopup_v2/Fight");
			Assert.True(Pump(() => HailHost.Program.Find(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)") != null), "the request not in chat");
			Click(InGuild + "Chat/FriendlyWaiting/Cancel");
			// An _c of -1 on the newest friendly-battle message marks it cancelled, and the
			// waiting panel is gone.
			Assert.True(Pump(() => (int)LastMessage(bToken, 7)["_c"] == -1 && HailHost.Program.Find(InGuild + "Chat/FriendlyWaiting") == null), "the request not cancelled");

			// Another member asks from their own client (level 3, as every account here), and plays a few cards of theirs.
			// Its selected deck (the first) holds the second's cards in reverse: the second is the one it picks to fight with.
			JArray chosen = null;
			// The callback sets up the duelist's account: it joins the guild and makes deck 0 hold
			// deck 1's cards reversed, so the deck used can be told by the order of its cards.
			string device = StartTests.DeviceWithVeteran(_url, "Duelist", t => {
				Post(t, "/guild/join", new { guild });
				JObject decks = (JObject)Get(t, "/user/decks")["result"];
				chosen = (JArray)decks["decks"][1]["cards"];
				decks["decks"][0]["cards"] = new JArray(chosen.Reverse());
				Post(t, "/user/update-decks", decks);
			});
			using SecondClient duelist = new SecondClient(_url, device);
			// The duelist's daily reward shows first, then perhaps the news, both closed before
			// its chat tab opens.
			Assert.Contains("13.0_DailyLogin", duelist.Shows("13.0_DailyLogin", 90));
			duelist.Click("13.0_DailyLogin/Close");
			if (duelist.Shows("5.0_MOTD_v2", 10).Contains("5.0_MOTD_v2")) duelist.Click("5.0_MOTD_v2/Close");
			duelist.Click("BtnGlobalMenu(Clone)[2]");
			duelist.Click("Chat/FriendlyBattle");
			// Deck2 is the deck picked in the popup, whose cards in order are chosen.
			duelist.Click("6.1.2.1_FriendlyBattlePopup_v2/Decks/Deck2");
			duelist.Click("6.1.2.1_FriendlyBattlePopup_v2/Fight");
			// This player takes the duelist's request from its chat cell and confirms.
			Click(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)/Request/Fight");
			Click("2.1.1_BattleConfirm/Confirm");
			Assert.Contains("1.0_Battle/BattleHud", duelist.Shows("1.0_Battle/BattleHud", 60));
			// Added before the battle, so it reads the HUD's crowns on each frame the HUD is open.
			CrownsWatch hud = new GameObject("CrownsWatch").AddComponent<CrownsWatch>();
			// A member watching cheers for this side: its fireworks go up on the players' field.
			string me = ClientManager.Instance.User.Nickname, myName = BELNEZA.Client.Model.User.GetDisplayName(me);
			Assert.True(Pump(() => ClientManager.Instance.HailPVPService.Ready, 20), "the match did not start");
			// c spectates by this player's nickname over the socket; the response names the match
			// and both sides.
			SpectateMatchResponse watched = Call<OZResponseWrapper<SpectateMatchResponse>>(cb => c.At("/match/spectate").ForceSocket().Body(new Dictionary<string, object> { { "nickname", me } }).Get(cb)).res.result;
			// The requester plays the deck it picked in the popup, not its selected one.
			Assert.Equal(chosen.Select(id => (string)id), watched.Match.opponent.Cards.Select(card => card.ID));
			// c cheers for this player's slot in the match.
			Call<BaseResponseWrapper>(cb => c.At("/match/cheer").ForceSocket().Body(new Dictionary<string, object> { { "match_id", watched.Match.match_id }, { "slot", HailGame.Instance.Player.Slot } }).Post(cb));
			Assert.True(Pump(() => Object.FindObjectsOfType<ParticleSystem>().Any(p => p.name.StartsWith("ec_cheer_blue") && p.isPlaying)), "no fireworks for the cheer");
			// Six rounds in which the duelist taps its first tray slot, then the field at 210,
			// 870, and waits 4.
			for (int i = 0; i < 6; i++) duelist.Type("click LoadoutSlot(Clone)[0]\nclick _InputArea 210 870\nwait 4");
			Assert.Contains("Duelist", BattleJobTests.PlayToTheResults());

			// Both ends saw the same match: the same crowns, counted on the HUD as the towers fell, and the same winner.
			int mine = HailGame.Instance.Player.Score, theirs = HailGame.Instance.Opponent.Score;
			Assert.True(mine + theirs > 0, "no tower fell");
			// The crowns last shown on the HUD equal the final scores.
			Assert.Equal(new[] { mine.ToString(), theirs.ToString() }, new[] { hud.Player, hud.Opponent });
			// The duelist's result screen names the winner by display name, or shows Draw on equal
			// scores.
			Assert.Contains(mine == theirs ? "Draw" : (mine > theirs ? myName : "Duelist") + " | Winner", duelist.Shows("PostBattleScreen", 60));
			// What the other's client sent, under the token of its login.
			string token = (string)JObject.Parse(File.ReadAllText(Path.Combine(device, "playerprefs.json")))["__access_token__"];
			JToken record = null;
			Assert.True(Pump(() => (record = Get(token, "/match/history")["result"]["matches"].FirstOrDefault()) != null), "the other's result not recorded");
			// Recorded from the duelist's side, so its stars are this player's opponent's, and the
			// other way round.
			Assert.Equal(new[] { theirs, mine }, new[] { (int)record["player_stars"], (int)record["opponent_stars"] });
			// Both ends recorded the same plays, in the same order.
			string[] plays = new[] { false, true }.Select(other => string.Join(",", Post(token, "/match/replay", new { match_id = (string)record["id"], opponent_team = other })["result"]["commands"].Where(c => c["action_id"] != null).Select(c => c["action_id"] + "@" + c["tick"]))).ToArray();
			Assert.NotEmpty(plays[0]);
			Assert.Equal(plays[0], plays[1]);

			// The request's cell shows the match's two players and its replay.
			BattleJobTests.ContinueToTheHub("MainHubTab_chat");
			string cell = InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)/Results/";
			Assert.True(Pump(() => HailHost.Program.Find(cell + "Watch") != null), "no result in chat\n" + HailHost.Program.Show());
			// Player1 is the requester, the duelist, and Player2 the one who took the request.
			Assert.Equal(new[] { "Duelist", myName }, new[] { "Player1", "Player2" }.Select(n => HailHost.Program.Find(cell + n).GetComponent<UnityEngine.UI.Text>().text));
			// Its result, as the requester played it.
			Click(cell + "Info");
			Assert.True(StartTests.Shows("6.1.2.2_BattleResult", 10), HailHost.Program.Show());
			// The outcome as the requester saw it, so its own crowns are theirs.
			string outcome = theirs > mine ? "VICTORY" : theirs < mine ? "DEFEAT" : "DRAW";
			// The popup's text is cut from the scene dump at its name, so the checks below see
			// only it.
			string shown = HailHost.Program.Show(), popup = shown.Substring(shown.IndexOf("6.1.2.2_BattleResult"));
			Assert.Contains("Duelist", popup);
			// Both players' guild, as it was in the match.
			Assert.Equal(2, popup.Split('\n')[1].Split(" | ").Count(t => t == "Duelists"));
			Assert.Contains(LocalizationManager.Instance.Localize("ID_GLOBAL_BATTLERESULTS_" + outcome), popup);
			Click("6.1.2.2_BattleResult/Close");

			// Another member takes the next request; the match is watched from the message, and cheered.
			HailMatchFoundResponse found = null;
			b.On<HailMatchFoundResponse>("matchFound", (e, r) => found = r);
			List<MatchMessage> cheers = new List<MatchMessage>();
			c.On<MatchMessage>("/match/message", (e, r) => cheers.Add(r));
			// b requests a friendly battle with deck 0, and c accepts it by the request's
			// timestamp.
			long request = Call<OZResponseWrapper<ChatMessageResponseWrapper>>(cb => b.At("/guild/friendly/request").ForceSocket().Body(new Dictionary<string, object> { { "message", "duel" }, { "selected_deck", 0 }, { "level_id", "" } }).Post(cb)).res.result.Message.Timestamp;
			Post(cToken, "/guild/friendly/accept", new { message_id = request, selected_deck = 0 });
			Assert.True(Pump(() => found != null), "no second match");
			System.Action<BELNEZA.Client.Client> ready = p => Call<BaseResponseWrapper>(cb => p.At("/match/ready").ForceSocket().Body(new Dictionary<string, object> { { "match_id", found.match_id } }).Post(cb));
			ready(b);
			ready(c);
			Click(InGuild + "Chat/Messages/Content/ChatFriendlyBattle(Clone)/Spectate/Spectate");
			// The spectate view is up once the game is in SPECTATE and the home side's cheer
			// button exists.
			Assert.True(Pump(() => HailGame.Instance != null && HailGame.Instance.GameType == HailGame.GameTypes.SPECTATE && HailHost.Program.Find("BtnCheerHome") != null, 30), HailHost.Program.Show());
			StartTests.Click("BtnCheerHome");
			// This player's cheer reaches c as a /match/message push of type CHEER.
			Assert.True(Pump(() => cheers.Any(m => m.Type == MatchMessageType.CHEER)), "no cheer");

			// Back in the chat, the first battle's Watch plays its replay.
			StartTests.Click("ViewControls/Close");
			StartTests.Click("Quit");
			Assert.True(StartTests.Shows("tab: MainHubTab_chat", 30), HailHost.Program.Show());
			Click(cell + "Watch");
			// Watch starts a REPLAY game with its simulation running.
			Assert.True(Pump(() => HailGame.Instance != null && HailGame.Instance.GameType == HailGame.GameTypes.REPLAY && AISystem.Instance != null, 30), HailHost.Program.Show());
		}

		/// <summary>The crowns the battle HUD shows, read each frame while it is open: the last it showed.</summary>
		private class CrownsWatch : MonoBehaviour
		{
			public string Player, Opponent;

			void LateUpdate()
			{
				// Outside a battle there is nothing to read, and the last texts read are kept.
				if (BattleHudManager.Instance == null || BattleHudManager.Instance.BattleHudController == null) return;
				foreach (PulseTextController text in BattleHudManager.Instance.BattleHudController.GetComponentsInChildren<PulseTextController>(true))
				{
					// Only the two score texts are kept, however deep in the HUD they sit,
					// inactive ones included.
					if (text.name == "_PlayerScoreText") Player = text.Text;
					else if (text.name == "_OpponentScoreText") Opponent = text.Text;
				}
			}
		}

		private static GuildUserStatus Status(string nickname)
		{
			var board = Call<GuildLeaderboardResponse>(cb => ClientManager.Instance.GuildService.GetGuildLeaderboard(Stat.GuildId, cb)).res;
			// Finds the member whose id has the given display name and gives its status.
			return board.Leaderboard.First(m => User.GetDisplayName(m.Id) == nickname).GuildStatus;
		}

		/// <summary>The leader taps the member in the guild's member list, then a button of the member's info, and confirms.</summary>
		private static void OnMember(string nickname, string button)
		{
			PlayerCellController cell = null;
			Assert.True(Pump(() => (cell = Object.FindObjectsOfType<PlayerCellController>().FirstOrDefault(c => c.transform.Find("_PlayerName").GetComponent<UnityEngine.UI.Text>().text == nickname)) != null), nickname + " not listed");
			// Waits until any earlier member info has closed, so the profile read next is this
			// member's.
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
			// The other player joins over HTTP with the id of this player's new guild.
			Post(member, "/guild/join", new { guild = Stat.GuildId });

			Click(InGuild + "GuildInfoGroup/Settings");
			Type("6.6.1_GuildSettings/Description", "New rules");
			Click("6.6.1_GuildSettings/Type/Right");
			Click("6.6.1_GuildSettings/Update");
			Click(InGuild + "GuildInfoGroup/Message");
			Type("GuildInboxMessagePopup/Message", "Meet at eight");
			Click("GuildInboxMessagePopup/Confirm");
			OnMember("Keeper2", "Promote");
			// Each status is read right after its change, since the next change overwrites it.
			GuildUserStatus promoted = Status("Keeper2");
			OnMember("Keeper2", "Demote");
			GuildUserStatus demoted = Status("Keeper2");
			// The outsider is invited by its nickname through the client's guild service.
			Assert.Null(Call<object>(cb => ClientManager.Instance.GuildService.InviteUser(StartTests.Nickname(_url, outsider), e => cb(e, null))).err);
			OnMember("Keeper2", "Kick");
			Assert.True(Pump(() => HailHost.Program.Find("6.7_PlayerInfo") == null), "the member's info stays open");

			Guild guild = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.GetGuildInfo(Stat.GuildId, cb)).res.Guild;
			Assert.Equal("New rules", guild.Message);
			Assert.Equal(GuildTypes.ASK_TO_JOIN, guild.GuildType);
			Assert.Equal(GuildUserStatus.ELDER, promoted);
			Assert.Equal(GuildUserStatus.MEMBER, demoted);
			// Only the leader is left after the kick.
			Assert.Equal(1, guild.TotalUsers);
			// The guild message arrives as a gift in the member's inbox, and the invite as a
			// guild_invite gift naming the guild.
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
			// The text 0/500 appears in the scene dump of the guild view.
			Assert.Contains("0/500", HailHost.Program.Show());
		}

		[Fact]
		public void Joining_AFullGuildIsRefused_AClosedGuildWaitsForTheLeadersYes()
		{
			string crowded = OthersGuild(Other("Crowd0"), "Crowded", OPEN);
			// Forty-nine more accounts join the leader's open guild, fifty members in all, which
			// the refusal below shows to be full.
			for (int i = 1; i < 50; i++) Post(Other("Crowd" + i), "/guild/join", new { guild = crowded });
			string gatekeeper = Other("Gatekeeper");
			string gated = OthersGuild(gatekeeper, "Gated", ASK_TO_JOIN);

			JoinFromSearch("Gated");
			Type("AskToJoinMessagePopup/Message", "let me in");
			Click("AskToJoinMessagePopup/Confirm");
			JObject ask = LastMessage(gatekeeper, 3);
			// Read before the answer: asking alone does not put this player in the guild.
			bool inBeforeAnswer = !string.IsNullOrEmpty(Stat.GuildId);
			Post(gatekeeper, "/guild/deny", new { messageId = (long)ask["_t"] });
			Guild afterNo = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.GetUserGuildInfo(cb)).res.Guild;
			var full = Call<GuildInfoResponse>(cb => ClientManager.Instance.GuildService.JoinGuild(crowded, "", cb));
			// Asks again through the service; the leader then approves the newest ask.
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
			string elderName = StartTests.Nickname(_url, elder), memberName = StartTests.Nickname(_url, member);
			// The leader promotes one member, who becomes an elder as in the leadership test, so
			// the kicks below come from an elder and from a plain member.
			Call<object>(cb => ClientManager.Instance.GuildService.PromoteUser(elderName, e => cb(e, null)));

			JObject byMember = Post(member, "/guild/kick", new { targetId = elderName });
			JObject byElder = Post(elder, "/guild/kick", new { targetId = memberName });
			// Only the leader's kick succeeds; the elder's is refused as the member's is.
			var byLeader = Call<ChatMessage>(cb => ClientManager.Instance.GuildService.KickUser(memberName, cb));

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
			// The league's daily donation limit, which the donations below must reach and not
			// pass.
			int max = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetPlayerLeague().GuildMaxDailyDonationsAmount;
			int given = 0, asker = 0;
			ResponseError refused = null;
			foreach (string id in CardManager.Instance.GetCardCollection().Where(c => (int)c.Model.Rarity <= 1).Select(c => c.ID).ToList())
			{
				while (refused == null && CardManager.Instance.GetUserCardById(id).Accumulated > 0)
				{
					// Each request comes from a new member who joins and asks for this card.
					string token = Other("Asker" + asker++);
					Post(token, "/guild/join", new { guild });
					long ts = (long)Post(token, "/guild/donation/ask", new { itemId = id })["result"]["message"]["_t"];
					ResponseError err = null;
					// Donates to one request until an error or until the copies run out; the
					// daily-max error stops everything, while a request's max or its completion
					// only moves on to a new request.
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
			// Exactly the league's limit went through, and the service counts the same.
			Assert.Equal(max, given);
			Assert.Equal(max, ClientManager.Instance.GuildService.DailyDonations);
		}
	}
}
