/*
 * Sends requests through Client's builder, client.At(path) with headers, body and options then Get
 * or Post, against a server process and a local HttpListener. The tests cover guest signup and
 * login, logging in again with a token, error envelopes, retry and parsing rules for transport
 * failures, and requests carried over the socket. Call waits for the builder's callback and hands
 * back err and res. The constructor clears the headless scene and adds a MainThreadManager, so
 * each test starts with only that object present.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using UnityEngine;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>Requests through Client and RequestBuilder, against the stand-in server.</summary>
	[Collection("Engine")]
	public class NetworkClientTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public NetworkClientTests(ServerFixture server)
		{
			_server = server;
			UnityEngine.Headless.Scene.Clear();
			new GameObject("ClientManager").AddComponent<MainThreadManager>();
		}

		private string NewGuestToken(Client client)
		{
			// The guest token sits inside the wrapper's result, under res.result.token.
			var guest = Call<OZResponseWrapper<GuestTokenResponse>>(cb => client.At("/user/guest").Body(new Dictionary<string, object> { { "lang", "en" } }).Post(cb));
			Assert.Null(guest.err);
			return guest.res.result.token;
		}

		[Fact]
		public void NewPlayer_GetsGuestAccountAndLogsIn()
		{
			Client client = new Client(_server.Url);
			string guestToken = NewGuestToken(client);

			var login = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/guest").Header("belneza-guest-token", guestToken).Post(cb));

			Assert.Null(login.err);
			Assert.False(string.IsNullOrEmpty(login.res.user.Id));
			Assert.NotNull(login.res.stat);
			Assert.False(string.IsNullOrEmpty(login.res.headers["token"]));
			// Once the login callback has run, the client has no requests still in flight.
			Assert.Equal(0, client.GetActiveRequestCount());
		}

		[Fact]
		public void ReturningPlayer_LogsInWithStoredToken()
		{
			Client client = new Client(_server.Url);
			string guestToken = NewGuestToken(client);
			var first = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/guest").Header("belneza-guest-token", guestToken).Post(cb));

			var again = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/token").Header("belneza-token", first.res.headers["token"]).Post(cb));
			// An unknown token gives the token-expiry status and is marked non-retriable.
			var stale = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/token").Header("belneza-token", "stale").Post(cb));

			Assert.Equal(first.res.user.Id, again.res.user.Id);
			Assert.Equal(ClientErrorCodes.TOKEN_EXPIRE_STATUS_CODE, stale.err.statusCode);
			Assert.False(stale.err.retriable);
		}

		[Fact]
		public void ErrorEnvelope_ComesBackAsResponseError()
		{
			Client client = new Client(_server.Url);
			ResponseError after = null;
			// The after-response middleware receives the same error object the caller gets.
			client.Middleware.AfterResponse((e, r) => after = e);

			var login = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/guest").Header("belneza-guest-token", "unknown").Post(cb));

			Assert.Null(login.res);
			Assert.Equal(404, login.err.statusCode);
			Assert.False(login.err.retriable);
			Assert.False(login.err.fatal);
			Assert.Same(login.err, after);
		}

		/// <summary>A 5xx is retried up to MAX_ATTEMPTS and ends fatal; a body that is not JSON is a parsing error.</summary>
		[Fact]
		public void TransportFailures_AreRetriedAsRequestBuilderSays()
		{
			// Binding port 0 lets the system pick a free port, which is then released so
			// HttpListener can take it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			int unavailableHits = 0;
			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				// A background thread answers /unavailable with 503 and every other path with 200,
				// always with an HTML body. Hits are counted with Interlocked because the counting
				// runs off the test thread.
				new Thread(() =>
				{
					while (listener.IsListening)
					{
						HttpListenerContext ctx;
						// GetContext throws once the listener is disposed, which ends the thread.
						try { ctx = listener.GetContext(); } catch (Exception) { return; }
						bool unavailable = ctx.Request.Url.AbsolutePath == "/unavailable";
						if (unavailable) Interlocked.Increment(ref unavailableHits);
						ctx.Response.StatusCode = unavailable ? 503 : 200;
						byte[] body = Encoding.UTF8.GetBytes("<html>busy</html>");
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				}) { IsBackground = true }.Start();
				Client client = new Client("http://127.0.0.1:" + port);

				var unavailableReply = Call<BaseResponseWrapper>(cb => client.At("/unavailable").Get(cb));
				// One attempt is enough here: the HTML body cannot be parsed, so the error is a
				// parsing error.
				var htmlReply = Call<BaseResponseWrapper>(cb => client.At("/html").MaxAttempts(1).Get(cb));

				Assert.Equal(503, unavailableReply.err.statusCode);
				Assert.True(unavailableReply.err.retriable && unavailableReply.err.fatal);
				// The 503 path is hit exactly MAX_ATTEMPTS times before the client gives up and
				// marks the error fatal.
				Assert.Equal(Client.MAX_ATTEMPTS, unavailableHits);
				Assert.Equal(ResponseError.ParsingError().message, htmlReply.err.message);
			}
		}

		[Fact]
		public void Socket_CarriesRequestsAndAnswersOnTheAck()
		{
			Client client = new Client(_server.Url);
			string guestToken = NewGuestToken(client);
			var login = Call<OZResponseWrapper<UserLoginResponse>>(cb => client.At("/user/login/guest").Header("belneza-guest-token", guestToken).Post(cb));
			// From here on, every request from this client carries the login token.
			client.Middleware.BeforeRequest(req => req.Header("belneza-token", login.res.headers["token"]));
			bool connected = false;
			// The connect handler is attached after Connect; the test then pumps until the
			// connection is reported.
			client.Connect(null);
			client.OnConnect((socket, packet, args) => connected = true);
			Assert.True(ServerFixture.Pump(() => connected), "socket did not connect");

			// ForceSocket sends the request over the socket; an unknown path still comes back as
			// 404 through that route.
			var stat = Call<BaseResponseWrapper>(cb => client.At("/user/stat").ForceSocket().Get(cb));
			var missing = Call<BaseResponseWrapper>(cb => client.At("/no/such/path").ForceSocket().Get(cb));
			client.Close();

			Assert.Null(stat.err);
			Assert.Equal(1, (int)stat.res.stat.Level);
			Assert.Equal(404, missing.err.statusCode);
		}
	}
}
