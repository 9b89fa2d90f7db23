/*
 * Plays matches between guest clients of the game and the server of ServerFixture. ConnectedGuest
 * makes a guest, logs it in, puts its access token on every later request and connects the socket.
 * Join wraps that in a Player whose handlers keep the last matchFound and pvpAction pushes. The
 * tests post match requests over the socket, then Pump the engine until those fields fill. The
 * last test boots the whole program instead and plays cards by tapping the tray and then the
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Simulation;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>Matches between the game's Client and the stand-in server: matchmaking, relayed actions, results.</summary>
	[Collection("Engine")]
	public class BattleTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public BattleTests(ServerFixture server)
		{
			_server = server;
			// Each test starts from an empty headless scene, with a new MainThreadManager on a
			// ClientManager object.
			UnityEngine.Headless.Scene.Clear();
			new GameObject("ClientManager").AddComponent<MainThreadManager>();
		}

		/// <summary>A new guest logged in over the socket, with its pushes of matchFound and pvpAction kept.</summary>
		private class Player
		{
			public Client Client;
			public HailMatchFoundResponse Found;
			public HailMatchAction Received;
		}

		/// <summary>The game's Client of a new guest, logged in and connected over the socket; its two tokens come back too.</summary>
		internal static Client ConnectedGuest(string url, out string guestToken, out string token)
		{
			Client client = new Client(url);
			var guest = Call<OZResponseWrapper<GuestTokenResponse>>(cb => client.At("/user/guest").Body(new Dictionary<string, object>()).Post(cb));
			var login = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/guest").Header("belneza-guest-token", guest.res.result.token).Post(cb));
			// The access token comes from the login's token response header, not its body, and the
			// middleware sends it on every request after this one.
			string access = login.res.headers["token"];
			client.Middleware.BeforeRequest(req => req.Header("belneza-token", access));
			bool connected = false;
			client.Connect(null);
			// The handler is registered after Connect; the Pump below runs the engine until the
			// handler sets the flag, or fails the test.
			client.OnConnect((socket, packet, args) => connected = true);
			Assert.True(ServerFixture.Pump(() => connected), "socket did not connect");
			guestToken = guest.res.result.token;
			token = access;
			return client;
		}

		private Player Join()
		{
			Player p = new Player { Client = ConnectedGuest(_server.Url, out _, out _) };
			// Each push overwrites its field, so a Player keeps only the latest one, and the tests
			// wait for the field to become non-null.
			p.Client.On<HailMatchFoundResponse>("matchFound", (e, r) => p.Found = r);
			p.Client.On<HailMatchAction>("pvpAction", (e, r) => p.Received = r);
			return p;
		}

		private static OZResponseWrapper<T> Post<T>(Player p, string path, object body)
		{
			var r = Call<OZResponseWrapper<T>>(cb => p.Client.At(path).ForceSocket().Body(body).Post(cb));
			Assert.Null(r.err);
			return r.res;
		}

		[Fact]
		public void TwoWaitingPlayersAreMatched_AndEachActionReachesTheOther()
		{
			Player a = Join(), b = Join();
			Post<MatchRequestResponse>(a, "/match/request", new Dictionary<string, object>());
			Post<MatchRequestResponse>(b, "/match/request", new Dictionary<string, object>());
			Assert.True(ServerFixture.Pump(() => a.Found != null && b.Found != null), "no matchFound");

			Assert.Equal(a.Found.match_id, b.Found.match_id);
			Assert.False(a.Found.IsAsync);
			Assert.Equal(b.Found.pc.Nickname, a.Found.opponent.Nickname);
			Assert.Equal(8, a.Found.opponent.Cards.Count);

			// TypeName names the command's class in full; b must receive it under the ActionID
			// given in a's response.
			var echo = Post<HailMatchAction>(a, "/match/act", new HailMatchAction { match_id = a.Found.match_id, Command = new UseCardAISystemCommand { TypeName = "BELNEZA.Simulation.UseCardAISystemCommand", CardId = "card_knight", Level = 1, SpawnTick = 40, SpawnDelay = 30 } });
			Assert.True(ServerFixture.Pump(() => b.Received != null), "no pvpAction");
			Assert.Equal(echo.result.ActionID, b.Received.ActionID);
			// b gets the command under the slot that a's matchFound gave it.
			Assert.Equal(a.Found.pc.slot, b.Received.Command.Slot);
		}

		[Fact]
		public void WithNobodyWaiting_TheTutorialGetsAnOpponentTheClientPlays()
		{
			Player a = Join();
			var request = Post<MatchRequestResponse>(a, "/match/request/fte", new Dictionary<string, object>());
			Assert.True(ServerFixture.Pump(() => a.Found != null), "no matchFound");

			// With nobody else waiting, the tutorial match is async, and its pc carries the
			// request id that the request returned.
			Assert.True(a.Found.IsAsync);
			Assert.Equal(request.result.m_req_id, a.Found.pc.MatchRequestId);
			Assert.Equal("FTE", a.Found.GameMode);
		}

		[Fact]
		public void MatchResult_IsTakenOnlyWithItsHash_AndReconnectFindsTheRunningMatch()
		{
			Player a = Join();
			Post<MatchRequestResponse>(a, "/match/request/train", new Dictionary<string, object>());
			Assert.True(ServerFixture.Pump(() => a.Found != null), "no matchFound");
			string id = a.Found.match_id;
			Assert.Equal(id, Post<HailMatchFoundResponse>(a, "/match/reconnect", new Dictionary<string, object> { { "match_id", "" } }).result.match_id);

			var cards = new Dictionary<string, int> { { "card_knight", 2 } };
			var body = new Dictionary<string, object> { { "match_id", id }, { "result", 1 }, { "stars", 3 }, { "opp_stars", 0 }, { "cards", cards }, { "game_data", "{}" }, { "req_hash", "0" } };
			// A req_hash of "0" must be refused, so this goes through Call directly, since Post
			// would fail the test on err.
			var refused = Call<OZResponseWrapper<PVPMatchCompleteResponse>>(cb => a.Client.At("/match/complete").ForceSocket().Body(body).Post(cb));
			Assert.NotNull(refused.err);

			using (SHA256 sha = SHA256.Create())
				body["req_hash"] = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(id + 1 + 3 + JsonConvert.SerializeObject(cards)))).ToLowerInvariant();
			Assert.Equal(id, Post<PVPMatchCompleteResponse>(a, "/match/complete", body).result.match_id);
			// Once the result is taken, reconnect finds no running match and its result is null.
			Assert.Null(Post<HailMatchFoundResponse>(a, "/match/reconnect", new Dictionary<string, object> { { "match_id", "" } }).result);
		}

		[Fact]
		public void ANewPlayersFirstBattleStarts_AndEachCardPlayedFromTheTrayTakesTheField()
		{
			StartTests.Boot(_server.Url, StartTests.NewDevice());
			foreach (string name in new[] { "ConsentToggle", "ConsentButton" })
			{
				GameObject consent = null;
				Assert.True(ServerFixture.Pump(() => (consent = GameObject.Find(name)) != null, 30), name);
				UnityEngine.Headless.Pointer.Click(consent);
			}
			// Waits for the tray's first slot and a running match; on failure the message is the
			// program's scene dump.
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("LoadoutSlot(Clone)[0]") != null && AISystem.Instance != null && !AISystem.Instance.MatchOver, 60), HailHost.Program.Show());
			Func<int> mine = () => ActorManager.Instance.Actors.Keys.Count(a => AISystem.SlotToTeam(a.Registers.Slot) == 0);
			for (int play = 0; play < 2; play++)
			{
				int before = mine();
				// The slot is tapped, then the field: the card goes where the pointer is let go.
				Assert.True(ServerFixture.Pump(() => {
					UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("LoadoutSlot(Clone)[0]"));
					UnityEngine.Headless.Pointer.Click(HailHost.Program.Find("_InputArea"));
					// The Pump taps again on every round, so it stops as soon as this side has
					// more actors than before this play.
					return mine() > before;
				}, 30), "card " + play + " not played");
			}
		}
	}
}
