using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Simulation;
using BELNEZA.Client.Model;
using Hail.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>Matches between two players and around them: history and replays, spectating, emotes and cheers, revenge.</summary>
	[Collection("Engine")]
	public class BattleSocialTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public BattleSocialTests(ServerFixture server)
		{
			_server = server;
			UnityEngine.Headless.Scene.Clear();
			new GameObject("ClientManager").AddComponent<MainThreadManager>();
		}

		/// <summary>The other player: a guest logged in through the game's Client over the socket, its pushes kept.</summary>
		private class Rival
		{
			public Client Client;
			public string Nickname, GuestToken, Token, Device;
			public HailMatchFoundResponse Found;
			public List<HailMatchAction> Actions = new List<HailMatchAction>();
			public List<MatchMessage> Messages = new List<MatchMessage>();
			public List<RevengeMessage> Revenge = new List<RevengeMessage>();
		}

		private Rival JoinRival(string nickname, int tutorialWins = 0)
		{
			Rival p = new Rival { Nickname = nickname };
			p.Client = BattleTests.ConnectedGuest(_server.Url, out p.GuestToken, out p.Token);
			p.Client.On<HailMatchFoundResponse>("matchFound", (e, r) => p.Found = r);
			p.Client.On<HailMatchAction>("pvpAction", (e, r) => p.Actions.Add(r));
			p.Client.On<MatchMessage>("/match/message", (e, r) => p.Messages.Add(r));
			p.Client.On<RevengeMessage>("revengeMessage", (e, r) => p.Revenge.Add(r));
			p.Nickname = Post<User>(p, "/user/set-nickname", new Dictionary<string, object> { { "nickname", nickname } }).result.Nickname;
			Post<BaseResponseWrapper>(p, "/fte/batchUpdateFte", new Dictionary<string, object> { { "fte_list", new[] { "fte_battle_01", "fte_hub", "fte_hub_05" } } });
			for (int i = 0; i < tutorialWins; i++)
			{
				p.Found = null;
				Post<MatchRequestResponse>(p, "/match/request/fte", new Dictionary<string, object>());
				Assert.True(Pump(() => p.Found != null), "no tutorial match");
				Complete(p, 1, 3, 0);
			}
			return p;
		}

		private static OZResponseWrapper<T> Post<T>(Rival p, string path, object body)
		{
			var r = Call<OZResponseWrapper<T>>(cb => p.Client.At(path).ForceSocket().Body(body).Post(cb));
			Assert.Null(r.err);
			return r.res;
		}

		/// <summary>Sends the result of the rival's current match, with its hash.</summary>
		private static void Complete(Rival p, int result, int stars, int oppStars)
		{
			var cards = new Dictionary<string, int>();
			string hash;
			using (SHA256 sha = SHA256.Create())
				hash = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(p.Found.match_id + result + stars + JsonConvert.SerializeObject(cards)))).ToLowerInvariant();
			Post<PVPMatchCompleteResponse>(p, "/match/complete", new Dictionary<string, object> { { "match_id", p.Found.match_id }, { "result", result }, { "stars", stars }, { "opp_stars", oppStars }, { "cards", cards }, { "game_data", "{}" }, { "req_hash", hash } });
		}

		/// <summary>Starts the client, as the host does, for a player past the two tutorial battles.</summary>
		private Rival BootVeteran(string nickname)
		{
			Rival me = JoinRival(nickname, 2);
			me.Client.Disconnect();
			me.Device = StartTests.NewDevice(new JObject { ["Consent"] = 1, ["__guest_acount_token__"] = me.GuestToken, ["__access_token__"] = me.Token }.ToString());
			Restart(me);
			return me;
		}

		private void Restart(Rival me)
		{
			StartTests.Boot(_server.Url, me.Device);
			Assert.True(StartTests.Shows("tab: MainHubTab_battle", 60), HailHost.Program.Show());
			StartTests.CloseLoginPopups();
		}

		/// <summary>Alice's client sends its result as the end of a match does, with its game data (the replay).</summary>
		private static void ReportResult(int result, int stars, int oppStars)
		{
			bool sent = false;
			ClientManager.Instance.HailPVPService.SendMatchComplete(result, stars, oppStars, HailGame.Instance.SerializedGameData(), HailGame.Instance.GameEndType, AISystem.Instance.CurrentState, (err, res) => sent = err == null);
			Assert.True(Pump(() => sent), "result not taken");
		}

		/// <summary>Alice (the started client) asks for a match as the search screen does and goes into it when it is found.</summary>
		private static void SearchAndEnter()
		{
			HailMatchFoundResponse found = null;
			ClientManager.Instance.HailPVPService.SendMatchRequest((err, res) => found = res, CardManager.Instance.GetEquippedTowers(), CardManager.Instance.GetEquippedAbilities(), CardManager.Instance.GetEquippedCards());
			Assert.True(Pump(() => found != null), "no match found");
			GameModeManager.Instance.GameModeObject.GetComponent<HailMenuMode>().LoadIntoHailGameMode(found, MainHubController.HubScreens.Battle);
		}

		private static int OnField(int team)
		{
			return ActorManager.Instance == null ? 0 : ActorManager.Instance.Actors.Keys.Count(a => AISystem.SlotToTeam(a.Registers.Slot) == team);
		}

		/// <summary>Bob plays his deck's first troop card, a second from now in Alice's clock, in his own half.</summary>
		private static HailMatchAction Play(Rival p)
		{
			string id = p.Found.pc.Cards.First(c => c.Model.Cost <= 3).ID;
			var command = new UseCardAISystemCommand { TypeName = "BELNEZA.Simulation.UseCardAISystemCommand", CardId = id, Level = 1, SpawnTick = AISystem.Instance.TotalTicks + 30, SpawnDelay = 30, PositionX = 9000, PositionY = 6000 };
			return Post<HailMatchAction>(p, "/match/act", new HailMatchAction { match_id = p.Found.match_id, Command = command }).result;
		}

		/// <summary>Alice taps her tray's first card, then the field; the card reaches Bob.</summary>
		private static void PlayFromTray(Rival bob)
		{
			Assert.True(Pump(() => {
				UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("LoadoutSlot(Clone)[0]"));
				UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("_InputArea"));
				return bob.Actions.Count > 0;
			}, 10), "Alice's card did not reach Bob");
		}

		/// <summary>Bob waits for a match, Alice searches; both are in it and ready.</summary>
		private Rival StartMatch(Rival bob)
		{
			Post<MatchRequestResponse>(bob, "/match/request", new Dictionary<string, object>());
			SearchAndEnter();
			Assert.True(Pump(() => bob.Found != null), "Bob got no match");
			Post<StartGameMessage>(bob, "/match/ready", new Dictionary<string, object> { { "match_id", bob.Found.match_id } });
			Assert.True(Pump(() => HailHost.Program.Find("LoadoutSlot(Clone)[0]") != null && ClientManager.Instance.HailPVPService.Ready, 20), HailHost.Program.Show());
			Assert.Equal(bob.Found.match_id, ClientManager.Instance.HailPVPService.CurrentMatch.match_id);
			return bob;
		}

		[Fact]
		public void TwoPlayersAreMatched_AndEachSeesTheCardsTheOtherPlays()
		{
			BootVeteran("Alice");
			Rival bob = StartMatch(JoinRival("Bob"));
			Assert.Equal(bob.Nickname, HailGame.Instance.GameData.Opponent.Nickname);

			int theirs = OnField(1);
			Play(bob);
			Assert.True(Pump(() => OnField(1) > theirs, 10), "Bob's card not on Alice's field");

			PlayFromTray(bob);
			Assert.Contains(bob.Actions[0].Command.CardId, bob.Found.opponent.Cards.Select(c => c.ID));
		}

		[Fact]
		public void HistoryListsThePlayedMatch_AndItsReplayReachesTheSameEnd()
		{
			Rival alice = BootVeteran("Hana");
			Rival bob = StartMatch(JoinRival("Hugo"));
			Play(bob);
			PlayFromTray(bob);
			Assert.True(Pump(() => OnField(1) > 3, 10), "Bob's card not on the field");
			Pump(() => false, 2);
			TickWatch end = new TickWatch { Tick = AISystem.Instance.TotalTicks };
			string live = FieldState();
			ReportResult(0, 0, 1);
			Complete(bob, 1, 1, 0);

			Restart(alice);
			StartTests.Click("BtnHistory");
			MatchHistoryCellController cell = null;
			Assert.True(Pump(() => (cell = UnityEngine.Object.FindObjectsOfType<MatchHistoryCellController>().FirstOrDefault(c => c.transform.Find("Opponent/Nickname").GetComponent<TMP_Text>().text == "Hugo")) != null, 10), HailHost.Program.Show());
			UnityEngine.Headless.Pointer.Click(cell.transform.Find("Watch").gameObject);
			Assert.True(Pump(() => HailGame.Instance != null && HailGame.Instance.GameType == HailGame.GameTypes.REPLAY && AISystem.Instance != null, 30), HailHost.Program.Show());
			AIEventManager.Instance.RegisterForAllEvents(end);
			Assert.True(Pump(() => end.State != null, 30), "the replay did not reach tick " + end.Tick);
			Assert.Equal(live, end.State);
		}

		/// <summary>Every unit of the simulation: what it is, whose, its health and place.</summary>
		private static string FieldState()
		{
			return string.Join(" ", AISystem.Instance.Agents.Values.Select(a => a.Registers.DataID + ":" + a.Registers.Slot + ":" + a.Registers.Health + ":" + a.Registers.PosX + "," + a.Registers.PosY).OrderBy(a => a, StringComparer.Ordinal));
		}

		/// <summary>Takes the field's state at the end of one tick.</summary>
		private class TickWatch : IAIEventListener
		{
			public int Tick;
			public string State;

			public void OnAIEvent(AIEvent e)
			{
				if (e.EventType == AIEvent.AIEventTypes.TICK && AISystem.Instance.TotalTicks + 1 == Tick) State = FieldState();
			}
		}

		internal static string Text(string path)
		{
			GameObject go = HailHost.Program.Find(path);
			return go == null ? null : go.GetComponent<TMP_Text>().text;
		}

		[Fact]
		public void APlayerWatchesAGuildMatesLiveMatch_SeesItsCards_Cheers_AndLeaves()
		{
			BootVeteran("Sam");
			Rival bob = JoinRival("Sue"), carol = JoinRival("Sid");
			Post<MatchRequestResponse>(bob, "/match/request", new Dictionary<string, object>());
			Post<MatchRequestResponse>(carol, "/match/request", new Dictionary<string, object>());
			Assert.True(Pump(() => bob.Found != null && carol.Found != null), "no match");
			foreach (Rival p in new[] { bob, carol }) Post<StartGameMessage>(p, "/match/ready", new Dictionary<string, object> { { "match_id", p.Found.match_id } });

			// The guild's member list: Bob's row, tapped to watch.
			PlayerCellController row = new GameObject("PlayerCell").AddComponent<PlayerCellController>();
			row.Init(new GuildLeaderboard { Id = bob.Nickname, _matchStatus = 1 });
			row.OnClickSpectate();
			Assert.True(Pump(() => HailGame.Instance != null && HailGame.Instance.GameType == HailGame.GameTypes.SPECTATE && HailGame.Instance.GameState == HailGame.GameStates.RUNNING && HailHost.Program.Find("BtnCheerHome") != null, 20), HailHost.Program.Show());
			Assert.Equal(1, ClientManager.Instance.HailPVPService.Spectators);

			int bobs = OnField(0);
			Play(bob);
			Assert.True(Pump(() => OnField(0) > bobs, 10), "Bob's card not seen by the spectator");
			// The trays show the cards played so far; the slots still hidden show no cost.
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<TMP_Text>(), t => t.text == "-1");

			StartTests.Click("BtnCheerHome");
			Assert.True(Pump(() => carol.Messages.Any(m => m.Type == MatchMessageType.CHEER)), "no cheer");
			Assert.Equal(bob.Found.pc.slot, carol.Messages.First(m => m.Type == MatchMessageType.CHEER).Slot);

			Post<BaseResponseWrapper>(bob, "/match/emote", new MatchMessage { MatchId = bob.Found.match_id, EmoteId = "emote_wow" });
			Assert.True(Pump(() => Text("EmotesLayer_Spectate(Clone)/Player/Text") == LocalizationManager.Instance.Localize("ID_EMOTE_WOW")), HailHost.Program.Show());

			// Leaving: the players are told that nobody watches any more.
			StartTests.Click("ViewControls/Close");
			StartTests.Click("Quit");
			Assert.True(Pump(() => carol.Messages.Count(m => m.Type == MatchMessageType.SPECTATE_COUNT) == 2, 20), HailHost.Program.Show());
			Assert.Equal(0, carol.Messages.Last(m => m.Type == MatchMessageType.SPECTATE_COUNT).Spectators);
			Assert.True(StartTests.Shows("tab: MainHubTab_battle", 30), HailHost.Program.Show());
		}

		[Fact]
		public void EmotesOfEitherPlayer_ShowOnBothSides()
		{
			BootVeteran("Amy");
			Rival bob = StartMatch(JoinRival("Ben"));
			Assert.True(Pump(() => UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("BtnEmote")) && HailHost.Program.Find("BtnEmoteIcon(Clone)[1]") != null), HailHost.Program.Show());
			// The panel takes a tap once it has slid in.
			Assert.True(Pump(() => UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("BtnEmoteIcon(Clone)[1]"))), HailHost.Program.Show());
			Assert.True(Pump(() => bob.Messages.Any(m => m.Type == MatchMessageType.EMOTE)), "Bob saw no emote");
			Assert.Equal("emote_wow", bob.Messages.First(m => m.Type == MatchMessageType.EMOTE).EmoteId);
			Assert.True(Pump(() => Text("EmotesLayer(Clone)/Player/Text") == LocalizationManager.Instance.Localize("ID_EMOTE_WOW")), HailHost.Program.Show());

			Post<BaseResponseWrapper>(bob, "/match/emote", new MatchMessage { MatchId = bob.Found.match_id, EmoteId = "emote_thanks" });
			Assert.True(Pump(() => Text("EmotesLayer(Clone)/Opponent/Text") == LocalizationManager.Instance.Localize("ID_EMOTE_THANKS")), HailHost.Program.Show());
		}

		/// <summary>A match between the started client and a rival that ends with the results screen, as the end of a match shows it.</summary>
		private Rival EndedMatch(string nickname, string rival, bool won)
		{
			BootVeteran(nickname);
			Rival other = StartMatch(JoinRival(rival));
			ReportResult(won ? 1 : 0, won ? 1 : 0, won ? 0 : 1);
			Complete(other, won ? 0 : 1, won ? 0 : 1, won ? 1 : 0);
			PostBattleScreenController screen = WindowsManager.Open<PostBattleScreenController>("Hail/1.0_Battle/PostBattleScreen", UILayer.POPUP, false);
			screen.Init(new PostBattleScreenController.BattleResults { GameResult = won ? HailGame.GameResults.PLAYER_WIN : HailGame.GameResults.OPPONENT_WIN, asyncMatch = false, OpponentName = rival }, HailGame.GameTypes.PVP, null);
			return other;
		}

		[Fact]
		public void AfterALoss_TheLoserAsksForARematch_AndItStartsByCodeOnceAccepted()
		{
			Rival rex = EndedMatch("Rita", "Rex", false);
			StartTests.Click("Revenge");
			Assert.True(Pump(() => rex.Revenge.Any(m => m.message == "REQUEST_REVENGE")), "Rex got no request");
			Post<BaseResponseWrapper>(rex, "/match/revenge", new RevengeMessage { matchId = rex.Found.match_id, message = "RESPONSE_REVENGE_ACCEPT" });
			// Accepted: the loser picks a deck and confirms; it makes the match and sends its code with its start.
			Assert.True(StartTests.Shows("2.1.1_BattleConfirm", 10), HailHost.Program.Show());
			StartTests.Click("Confirm");
			Assert.True(Pump(() => rex.Revenge.Any(m => m.message == "START_REVENGE" && !string.IsNullOrEmpty(m.matchCode))), "no start with a match code");
			string code = rex.Revenge.First(m => m.message == "START_REVENGE" && !string.IsNullOrEmpty(m.matchCode)).matchCode;

			// The winner sends its own start and joins with the code; both are in the same new match.
			string first = rex.Found.match_id;
			Post<BaseResponseWrapper>(rex, "/match/revenge", new RevengeMessage { matchId = first, message = "START_REVENGE" });
			Post<string>(rex, "/match/direct/accept", new Dictionary<string, object> { { "match_code", code }, { "selected_deck", 0 } });
			Assert.True(Pump(() => rex.Found.match_id != first && HailGame.Instance != null && HailGame.Instance.GameData != null && HailGame.Instance.GameData.MatchId == rex.Found.match_id, 30), HailHost.Program.Show());
			Assert.Equal(rex.Nickname, HailGame.Instance.GameData.Opponent.Nickname);
			Assert.True(ClientManager.Instance.HailPVPService.IsRevenge);

			// Rex's client unloads its old battle too (leaving the room of the match id it holds by then), loads the new one and is ready.
			Post<BaseResponseWrapper>(rex, "/match/leave-room", new Dictionary<string, object> { { "match_id", rex.Found.match_id } });
			Post<StartGameMessage>(rex, "/match/ready", new Dictionary<string, object> { { "match_id", rex.Found.match_id } });
			Assert.True(Pump(() => HailHost.Program.Find("LoadoutSlot(Clone)[0]") != null && ClientManager.Instance.HailPVPService.Ready, 20), HailHost.Program.Show());
			int theirs = OnField(1);
			Play(rex);
			Assert.True(Pump(() => OnField(1) > theirs, 10), "Rex's card not on Rita's field");
			PlayFromTray(rex);
		}

		[Fact]
		public void TheWinnerAcceptsARematch_AndJoinsTheLosersNewMatchByItsCode()
		{
			Rival wes = EndedMatch("Will", "Wes", true);
			Post<BaseResponseWrapper>(wes, "/match/revenge", new RevengeMessage { matchId = wes.Found.match_id, message = "REQUEST_REVENGE" });
			Assert.True(StartTests.Shows("ConfirmRevengePopup", 10), HailHost.Program.Show());
			StartTests.Click("BtnAccept");
			Assert.True(Pump(() => wes.Revenge.Any(m => m.message == "RESPONSE_REVENGE_ACCEPT")), "Wes got no answer");
			Assert.True(StartTests.Shows("2.1.1_BattleConfirm", 10), HailHost.Program.Show());

			// The winner confirms its deck and sends a start without a code; the loser makes the match and sends its code.
			StartTests.Click("Confirm");
			Assert.True(Pump(() => wes.Revenge.Any(m => m.message == "START_REVENGE")), "Wes got no start");
			string first = wes.Found.match_id;
			string code = Post<DirectMatchRequestResponse>(wes, "/match/direct/request", new Dictionary<string, object> { { "selected_deck", 0 } }).result.matchCode;
			Post<BaseResponseWrapper>(wes, "/match/revenge", new RevengeMessage { matchId = first, message = "START_REVENGE", matchCode = code });
			// With both starts in, the winner joins with the code: both are in the same new match.
			Assert.True(Pump(() => wes.Found.match_id != first && HailGame.Instance != null && HailGame.Instance.GameData != null && HailGame.Instance.GameData.MatchId == wes.Found.match_id, 30), HailHost.Program.Show());
			Assert.Equal(wes.Nickname, HailGame.Instance.GameData.Opponent.Nickname);
		}
	}
}
